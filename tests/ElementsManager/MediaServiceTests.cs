/*
 * Saves two material entries through MediaService, one pointing at a real file and one at a file
 * that was never created, and checks that loading returns only the first with its fields intact.
 * After Clear, loading is expected to yield null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.ElementsManager.Impl;
using SelneTro.Models;
using Xunit;

namespace WelteTra.Tests.ElementsManager
{
    public class MediaServiceTests
    {
        [Fact]
        public void MediaLibraryIsWrittenAndReadBackWithoutEntriesWhoseFileIsGone()
        {
            string dir = Path.Combine(Path.GetTempPath(), "media" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string source = Path.Combine(dir, "clip.mp4");
            string thumb = Path.Combine(dir, "clip.png");
            File.WriteAllBytes(source, new byte[] { 1 });
            File.WriteAllBytes(thumb, new byte[] { 2 });
            var kept = new MaterialModel
            {
                DisplayName = "clip", Category = MediaType.Videos, SourceFileAddress = source, ThumImagePath = thumb,
                _Type = MaterialType.Video, EffectJson = new Dictionary<string, string> { { "k", "v" } }
            };
            // Its source file does not exist, so this entry is expected to be dropped on load even
            // though saving reports success.
            var gone = new MaterialModel { DisplayName = "gone", SourceFileAddress = Path.Combine(dir, "gone.mp4"), ThumImagePath = thumb };
            var service = new MediaService(SingletonBase<SolreVioLoger>.Instance);
            try
            {
                Assert.True(service.SaveData(new List<MaterialModel> { kept, gone }));
                var loaded = service.LoadData();
                var item = Assert.Single(loaded);
                Assert.Equal(kept.ID, item.ID);
                Assert.Equal("clip", item.DisplayName);
                Assert.Equal(MaterialType.Video, item._Type);
                Assert.Equal(MediaType.Videos, item.Category);

                service.Clear();
                Assert.Null(service.LoadData());
            }
            finally
            {
                // Clearing again in finally keeps a stored library from reaching other tests when
                // an assertion fails first.
                service.Clear();
                Directory.Delete(dir, true);
            }
        }
    }
}
