/*
 * Round-trips a small serializable object through each serializer the factory hands out. It also
 * checks the failure behaviour the tests expect: a failed XML write leaves the earlier file as it
 * was and adds no other file, and reading a missing file gives null. The binary formatter gives
 * null for a Holder whose object-typed Payload holds a Sample. Each test instance creates its own
 * temp directory in the constructor and deletes it with its contents in Dispose, so tests do not
 * share files.
 */
using System;
using System.IO;
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using Xunit;

namespace WelteTra.Tests.Common
{
    public class SerializerTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name keeps runs from colliding inside the shared temp path.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "serializer_" + Guid.NewGuid().ToString("N"));

        public SerializerTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Theory]
        [InlineData(SerializerProviderType.XML)]
        [InlineData(SerializerProviderType.JSON)]
        [InlineData(SerializerProviderType.QuartzBinaryFormatter)]
        public void ObjectComesBackFromItsFile(SerializerProviderType type)
        {
            string path = Path.Combine(m_dir, "sample.dat");
            var serializer = SerializerFactory.GetSerilizer(type);

            Assert.True(serializer.Serialize(new Sample { Name = "clip 1", Count = 3 }, path));
            Sample copy = serializer.DeSerialize<Sample>(path);

            Assert.Equal("clip 1", copy.Name);
            Assert.Equal(3, copy.Count);
        }

        [Fact]
        public void FailedXmlWriteKeepsTheOldFileAndReadFailuresGiveNull()
        {
            string path = Path.Combine(m_dir, "project.xml");
            var serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XMLSerializer);
            Assert.True(serializer.Serialize(new Sample { Name = "saved" }, path));

            // The test expects this write to fail; the type only has a constructor that takes an
            // argument.
            Assert.False(serializer.Serialize(new NoDefaultConstructor(1), path));

            Assert.Equal("saved", serializer.DeSerialize<Sample>(path).Name);
            // Only project.xml may remain, so the failed write must leave no partial or temporary
            // file beside it.
            Assert.Single(Directory.GetFiles(m_dir));
            Assert.Null(serializer.DeSerialize<Sample>(Path.Combine(m_dir, "missing.xml")));
        }

        [Fact]
        public void BinaryFileHoldingATypeThatNoFieldNamesIsNotReadBack()
        {
            string path = Path.Combine(m_dir, "holder.dat");
            var serializer = SerializerFactory.GetSerilizer(SerializerProviderType.QuartzBinaryFormatter);
            Assert.True(serializer.Serialize(new Holder { Payload = new Sample { Name = "other" } }, path));

            Assert.Null(serializer.DeSerialize<Holder>(path));
        }

        [Serializable]
        public class Holder
        {
            public object Payload { get; set; }
        }

        [Serializable]
        public class Sample
        {
            public string Name { get; set; }

            public int Count { get; set; }
        }

        public class NoDefaultConstructor
        {
            public NoDefaultConstructor(int value)
            {
            }
        }
    }
}
