/*
 * Round-trips the media-library and project models through SerializerFactory's serializers and
 * pins down what each format keeps. A material list is written to one temporary file with the
 * binary provider, then with the XMLSerializer provider. A full project is written with the XML
 * provider and read back. The project holds a clip, a filter, an animation, a transition and an
 * audio clip. xUnit builds a new instance for each test, so each test has its own file, which
 * Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.ProjectManagementModel;
using SelneTro.Models.Model.ResourceUpdateModels;
using SelneTro.Models.PropertyEffects;
using Xunit;

namespace WelteTra.Tests.Models
{
    public class ModelSerializationTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests apart; the serializers are given this path directly,
        /// so no extension is needed.
        /// </summary>
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "models-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (File.Exists(m_file)) File.Delete(m_file);
        }

        /// <summary>
        /// Sets one member of each kind the formats treat differently: plain values, enums, a
        /// string dictionary and a nested catalogue entry.
        /// </summary>
        private static MaterialModel Material()
        {
            return new MaterialModel
            {
                DisplayName = "beach",
                Category = MediaType.Videos,
                PreviewPath = @"C:\media\beach.mp4",
                FpsLength = 250,
                Fps = 25,
                _Type = MaterialType.Video,
                DnldState = DownloadStates.Completed,
                EffectJson = new Dictionary<string, string> { { "mix", "1" } },
                ElementModel = new ClientCategoryFile { Id = "7", Title = "beach", SurfaceDnldState = DownloadStates.DownloadOvered }
            };
        }

        [Fact]
        public void MaterialListSurvivesTheMediaLibraryFileInBothFormats()
        {
            var source = Material();

            // SelneTro.Bll's media library writes a binary file: everything comes back.
            var binary = SerializerFactory.GetSerilizer(SerializerProviderType.QuartzBinaryFormatter);
            // The binary format brings back the enum, the dictionary entry and the nested
            // catalogue entry as well as the ID.
            Assert.True(binary.Serialize(new List<MaterialModel> { source }, m_file));
            var fromBinary = binary.DeSerialize<List<MaterialModel>>(m_file).Single();
            Assert.Equal(source.ID, fromBinary.ID);
            Assert.Equal(MaterialType.Video, fromBinary._Type);
            Assert.Equal("1", fromBinary.EffectJson["mix"]);
            Assert.Equal("7", fromBinary.ElementModel.Id);

            // SelneTro.ElementsManager's writes XML: the plain members come back, the catalogue link and effect map do not.
            var xml = SerializerFactory.GetSerilizer(SerializerProviderType.XMLSerializer);
            // Overwrites the same file; the binary contents play no part in this half.
            Assert.True(xml.Serialize(new List<MaterialModel> { source }, m_file));
            var fromXml = xml.DeSerialize<List<MaterialModel>>(m_file).Single();
            Assert.Equal(source.ID, fromXml.ID);
            Assert.Equal(source.PreviewPath, fromXml.PreviewPath);
            Assert.Equal(250, fromXml.FpsLength);
            // Written as Completed but read back as DownloadOk, so this format does not carry the
            // download state as set.
            Assert.Equal(DownloadStates.DownloadOk, fromXml.DnldState);
            Assert.Null(fromXml.ElementModel);
        }

        [Fact]
        public void ProjectFileKeepsClipsFiltersAnimationsTransitionsAndAudio()
        {
            // In "0" to Out "249" spans 250 frames, the same as the material's FpsLength of 250.
            var clip = new AddClipContent { In = "0", Out = "249", TrackID = "Track0", RawModel = Material() };
            clip.AttributeInfo = new EffectAttributeModel { Brightness = 0.5f, LUT3D = "None", CurrentState = new List<MyPoint> { new MyPoint(-1, 1, "A") } };
            var filter = new AddFilterContent { Title = "piceq", ParentID = clip.ID };
            filter.Property.Add("brightness", "0.5");
            var animationClip = new AddClipContent { TrackID = "Track1", In = "0", Out = "49" };
            // The animation carries its own clip on Track1 and a composite transition. The same
            // object is placed in the clip's EffectIds and in the log's _filters, so the project
            // graph reaches it twice.
            var animation = new AnimationModel(animationClip, new AddTransitionContent { Title = "composite" }) { Title = "stars" };
            clip.EffectIds.Add(filter);
            clip.EffectIds.Add(animation);
            var log = new OperationLog();
            log._videos.Add(clip);
            log._filters.Add(animation);
            // ClipAID ties the transition to the clip by the clip's ID.
            log._transitions.Add(new AddTransitionContent { ClipAID = clip.ID, Duration = 1.5, TransitionType = SelneTro.Models.Model.EnumType.TransitionType.Prefix });
            // The audio entry sets only the blank length and resource on its clip, plus a volume
            // of 80.
            log._Audios.Add(new AudioClipContent { ClipData = new AddClipContent { BlankLength = "10", Resource = "song.mp3" }, AudioVolume = 80 });
            var project = new ProjectManagementModel { Id = "p1", Name = "trip", Type = "Movie Template", Version = "1.0", _OperationLogs = new List<OperationLog> { log } };

            // The project uses the XML provider, a different provider from the XMLSerializer one
            // used for material lists.
            var xml = SerializerFactory.GetSerilizer(SerializerProviderType.XML);
            Assert.True(xml.Serialize(project, m_file));
            var read = xml.DeSerialize<ProjectManagementModel>(m_file);

            Assert.Equal(project.Id, read.Id);
            Assert.Equal("Movie Template", read.Type);
            var readLog = read._OperationLogs.Single();
            var readClip = readLog._videos.Single();
            Assert.Equal(clip.ID, readClip.ID);
            Assert.Equal("beach", readClip.RawModel.DisplayName);
            Assert.Equal(0.5f, readClip.AttributeInfo.Brightness);
            Assert.Equal(new MyPoint(-1, 1, "A"), readClip.AttributeInfo.CurrentState.Single());
            // Both the filter and the animation come back in the clip's effect list.
            Assert.Equal(2, readClip.EffectIds.Count);
            // The entry must come back as an AnimationModel, so the format keeps the element's
            // concrete type and its nested clip and transition.
            var readAnimation = Assert.IsType<AnimationModel>(readLog._filters.Single());
            Assert.Equal("Track1", readAnimation.ClipContent.TrackID);
            Assert.Equal("composite", readAnimation.TransitionContent.Title);
            Assert.Equal(SelneTro.Models.Model.EnumType.TransitionType.Prefix, readLog._transitions.Single().TransitionType);
            Assert.Equal(80, readLog._Audios.Single().AudioVolume);
            Assert.Equal("song.mp3", readLog._Audios.Single().ClipData.Resource);
        }
    }
}
