/*
 * Exercises material loading against files in a fresh temp folder for each test: the media
 * library's save and load, the size an imported picture reaches the model with, and the effect
 * loader reading item folders and catalogue entries. Each test writes its own files, and Dispose
 * removes the folder with everything in it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SelneTro.Bll.Services;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Model.ResourceUpdateModels;
using Xunit;

namespace WelteTra.Tests.Bll
{
    /// <summary>
    /// Shares a process-wide resource (MaterialCachePath) with tests of other areas: same collection, no overlap.
    /// </summary>
    [Collection("MaterialCachePath")]
    public class MaterialTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps repeated or concurrent runs from sharing a folder.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "bll-material-" + Guid.NewGuid().ToString("N"));

        public MaterialTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Writes a one-character placeholder so the path exists; these tests only need the file to
        /// be present, not to be valid media.
        /// </summary>
        private string Touch(string name)
        {
            string path = Path.Combine(m_dir, name);
            File.WriteAllText(path, "x");
            return path;
        }

        [Fact]
        public void MediaLibraryKeepsOnlyEntriesWhoseFilesStillExist()
        {
            var service = new MediaService();
            var kept = new MaterialModel { DisplayName = "kept", SourceFileAddress = Touch("kept.mp4"), ThumImagePath = Touch("kept.png") };
            // The thumbnail of gone is written but its source file never is, so only the missing
            // source can drop it from the library.
            var gone = new MaterialModel { DisplayName = "gone", SourceFileAddress = Path.Combine(m_dir, "gone.mp4"), ThumImagePath = Touch("gone.png") };
            try
            {
                Assert.True(service.SaveData(new List<MaterialModel> { kept, gone }));

                var loaded = service.LoadData();

                Assert.Equal(new[] { "kept" }, loaded.Select(m => m.DisplayName).ToArray());
                // After Clear the library has no saved data, so LoadData gives null rather than an
                // empty list.
                service.Clear();
                Assert.Null(service.LoadData());
            }
            finally
            {
                // Clear runs again in finally so a failed assertion does not leave saved data
                // behind for other tests that share MaterialCachePath.
                service.Clear();
            }
        }

        [Fact]
        public void ImportedPictureReachesTheClipAtItsOwnSize()
        {
            string picture = Path.Combine(m_dir, "photo.png");
            using (var bitmap = new Bitmap(320, 240))
                bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);

            // The 320 x 240 size is checked both on the preview file the import writes and on the
            // model's Width and Height.
            var model = FileOpration.GetModelByFileImport(picture, new ThumbManager());

            using (var image = Image.FromFile(model.PreviewPath))
                Assert.Equal(new Size(320, 240), image.Size);
            Assert.Equal(new Size(320, 240), new Size(model.Width, model.Height));
            File.Delete(model.ThumImagePath);
        }

        [Fact]
        public void EffectLoaderReadsEachItemFolderOfACategory()
        {
            // Blur is the category folder and Soft an item folder inside it, so the model takes
            // Category from the parent and DisplayName from the item folder.
            string item = Path.Combine(m_dir, "Blur", "Soft");
            Directory.CreateDirectory(item);
            File.WriteAllText(Path.Combine(item, "soft.jpg"), "x");
            File.WriteAllText(Path.Combine(item, "soft.xml"), "<root><effect name=\"boxblur\"><property name=\"hori\">2</property></effect></root>");

            var models = new EffectLoader().LoadMultipleMaterial(Path.Combine(m_dir, "Blur")).ToList();

            var model = Assert.Single(models);
            Assert.Equal("Blur", model.Category);
            Assert.Equal("Soft", model.DisplayName);
            Assert.Equal("boxblur", model.EffectName);
            Assert.Equal("2", model.EffectJson["hori"]);
            Assert.Equal(Path.Combine(item, "soft.mmp"), model.PreviewPath);
        }

        [Fact]
        public void CatalogueEntriesSkipMissingAndUndownloadedOnes()
        {
            string item = Path.Combine(m_dir, "Glow");
            Directory.CreateDirectory(item);
            File.WriteAllText(Path.Combine(item, "glow.jpg"), "x");
            // The null entry and the undownloaded one are skipped, so a single model, Glow,
            // remains.
            var entries = new List<ClientCategoryFile>
            {
                null,
                new ClientCategoryFile { Title = "later", CatePath = item, SurfaceDnldState = DownloadStates.未下载 },
                new ClientCategoryFile { Title = "Glow", CatePath = item, SurfaceDnldState = DownloadStates.已下载 }
            };

            var model = Assert.Single(new EffectLoader().LoadMultipleMaterial(entries));

            Assert.Equal("Glow", model.DisplayName);
        }
    }
}
