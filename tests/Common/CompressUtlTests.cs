/*
 * Round-trips files through CompressUtl's two gzip formats, a whole folder tree and a loose list
 * of files, and checks what comes out in the target folder. A hand-built archive also checks that
 * DeCompressMulti refuses an entry whose name leads outside its target. Each test writes under its
 * own temporary root, which Dispose deletes afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using SelneTro.Common.Utls;
using Xunit;

namespace WelteTra.Tests.Common
{
    public class CompressUtlTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID gives every test a separate root
        /// and repeated runs cannot see each other's files.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "compress_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // A test may fail before creating anything, so the root may not exist; the recursive
            // delete removes the whole tree.
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }

        [Fact]
        public void FolderTreeUnpacksInPlaceThreeLevelsDeep()
        {
            string src = Path.Combine(m_root, "src");
            Write(Path.Combine(src, "top.txt"), "top");
            Write(Path.Combine(src, "a", "one.txt"), "one");
            Write(Path.Combine(src, "a", "CefLog.txt"), "browser log");
            Write(Path.Combine(src, "a", "b", "two.txt"), "two");
            Write(Path.Combine(src, "a", "b", "c", "three.txt"), "three");
            string gz = Path.Combine(m_root, "tree.gz");
            string dst = Path.Combine(m_root, "dst");

            CompressUtl.CompressDirectory(src, gz);
            CompressUtl.DeCompressDirectory(gz, dst);

            Assert.Equal("top", File.ReadAllText(Path.Combine(dst, "top.txt")));
            Assert.Equal("one", File.ReadAllText(Path.Combine(dst, "a", "one.txt")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(dst, "a", "b", "two.txt")));
            Assert.Equal("three", File.ReadAllText(Path.Combine(dst, "a", "b", "c", "three.txt")));
            // A file named CefLog.txt is expected not to survive the round trip, while its sibling
            // one.txt does.
            Assert.False(File.Exists(Path.Combine(dst, "a", "CefLog.txt")));
            // Nested folders must keep their place: b may appear only under a, not flattened into
            // the root of dst.
            Assert.False(Directory.Exists(Path.Combine(dst, "b")));
        }

        [Fact]
        public void FilesPackedTogetherUnpackIntoTheTarget()
        {
            byte[] video = { 0, 1, 2, 250, 255 };
            Write(Path.Combine(m_root, "in", "project.xml"), "<project />");
            File.WriteAllBytes(Path.Combine(m_root, "in", "clip.bin"), video);
            string gz = Path.Combine(m_root, "project.gz");
            string dst = Path.Combine(m_root, "out");

            // The third path does not exist; packing is still expected to succeed and leave it
            // out, which the count of two files below confirms.
            Assert.True(CompressUtl.CompressMulti(new[] { Path.Combine(m_root, "in", "project.xml"), Path.Combine(m_root, "in", "clip.bin"), Path.Combine(m_root, "missing.txt") }, gz));
            Exception ex;
            Assert.True(CompressUtl.DeCompressMulti(gz, dst, out ex));

            Assert.Null(ex);
            Assert.Equal("<project />", File.ReadAllText(Path.Combine(dst, "project.xml")));
            Assert.Equal(video, File.ReadAllBytes(Path.Combine(dst, "clip.bin")));
            Assert.Equal(2, Directory.GetFiles(dst).Length);
        }

        [Fact]
        public void EntryNamingAPlaceOutsideTheTargetIsRefused()
        {
            Directory.CreateDirectory(m_root);
            string gz = Path.Combine(m_root, "evil.gz");
            byte[] name = Encoding.UTF8.GetBytes("../escaped.txt");
            using (var file = File.Create(gz))
            using (var zip = new GZipStream(file, CompressionMode.Compress))
            {
                // This is the layout DeCompressMulti is expected to read: a 4-byte name length in
                // machine byte order, the UTF-8 name, a 4-byte content length, then the content,
                // here a single byte.
                zip.Write(BitConverter.GetBytes(name.Length), 0, 4);
                zip.Write(name, 0, name.Length);
                zip.Write(BitConverter.GetBytes(1), 0, 4);
                zip.WriteByte(42);
            }

            Exception ex;
            Assert.False(CompressUtl.DeCompressMulti(gz, Path.Combine(m_root, "out"), out ex));

            // The refusal is reported through the out parameter as InvalidDataException rather
            // than thrown, and no file may appear one level above the target.
            Assert.IsType<InvalidDataException>(ex);
            Assert.False(File.Exists(Path.Combine(m_root, "escaped.txt")));
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
