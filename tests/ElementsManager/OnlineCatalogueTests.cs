/*
 * Tests the online catalogue side of the elements manager against a loopback server. The first
 * test gives the service a bundled transition catalogue at version 1.0, serves version 1.1 and a
 * trending list, then checks how bundled and online elements are merged, ordered, marked as
 * downloaded and grouped under a Trending category. The second checks how online version entries
 * map onto material types for one app version. Catalogue JSON is built by string concatenation in
 * two helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager;
using SelneTro.ElementsManager.Impl;
using SelneTro.Models;
using SelneTro.Models.Model.ResourceUpdateModels;
using Xunit;

namespace WelteTra.Tests.ElementsManager
{
    public class OnlineCatalogueTests
    {
        private static string Element(Guid id, string name, int order, string extra)
        {
            // The JSON opens with seven characters before the GUID, which follows in its default
            // 36-character form; Catalogue relies on this layout.
            return "{\"ID\":\"" + id + "\",\"Titles\":{\"en\":\"" + name + "\"},\"SortOrder\":" + order + ",\"Enable\":true,\"Extra\":{" + extra + "}}";
        }

        private static string Catalogue(Guid id, string version, string icons, params string[] elements)
        {
            // Cuts each element's ID back out of its JSON by skipping 7 characters and taking 36;
            // every element is listed under the single Basic category's Fades child.
            var ids = elements.Select(e => e.Substring(7, 36));
            return "{\"ID\":\"" + id + "\",\"Version\":\"" + version + "\",\"Preview_Icons\":" + icons +
                ",\"Categories\":[{\"Titles\":{\"en\":\"Basic\"},\"SortOrder\":1,\"Children\":[{\"Titles\":{\"en\":\"Fades\"},\"Elements\":[\"" + string.Join("\",\"", ids) + "\"]}]}]," +
                "\"Elements\":[" + string.Join(",", elements) + "]}";
        }

        [Fact]
        public async Task BundledAndNewerOnlineTransitionsAreMergedWithTheirTrendingList()
        {
            string run = Guid.NewGuid().ToString("N");
            Guid config = Guid.NewGuid(), fade = Guid.NewGuid(), cut = Guid.NewGuid(), wipe = Guid.NewGuid();
            string appConfigs = Path.Combine(Path.GetTempPath(), "cfg" + run);
            string icons = Path.Combine(Path.GetTempPath(), "icons" + run);
            string fadeDir = Path.Combine(PathUtils.LocalConfigsPath, fade.ToString());
            Directory.CreateDirectory(appConfigs);
            Directory.CreateDirectory(icons);
            // This folder, named after Fade's ID and holding Fade.xml, is what marks Fade as
            // already downloaded in the assertions below.
            Directory.CreateDirectory(fadeDir);
            File.WriteAllText(Path.Combine(appConfigs, "transition.json"), Catalogue(config, "1.0", "null",
                Element(fade, "Fade", 1, "\"ResourcePathKey\":[\"mask\"]"), Element(cut, "Cut", 2, "")));
            // The mask property holds the relative name m.png; Fade's ResourcePathKey names mask,
            // so the service is expected to turn it into a path under fadeDir.
            File.WriteAllText(Path.Combine(fadeDir, "Fade.xml"), "<root><effect name=\"fade\" type=\"overlap\"><property name=\"mask\">m.png</property></effect></root>");
            File.WriteAllBytes(Path.Combine(icons, fade + ".png"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(icons, wipe + ".png"), new byte[] { 2 });
            File.WriteAllBytes(Path.Combine(icons, cut + ".png"), new byte[] { 3 });
            CompressUtl.CompressDirectory(icons, icons + ".gz");
            using (var server = new LoopbackServer())
            {
                server.Files["icons.gz"] = File.ReadAllBytes(icons + ".gz");
                // The online catalogue, version 1.1, adds only Wipe and points its preview icons
                // at the archive, which holds icons for all three elements.
                server.Files["transition.json"] = Encoding.UTF8.GetBytes(Catalogue(config, "1.1", "\"" + server.BaseUrl + "icons.gz\"", Element(wipe, "Wipe", 0, "")));
                server.Files["versions.json"] = Encoding.UTF8.GetBytes("[{\"ID\":\"" + config + "\",\"Version\":\"1.1\",\"Url\":\"" + server.BaseUrl + "transition.json\",\"Type\":\"Transition\",\"Suport_apps\":[\"2.0\"]}]");
                server.Files["trending-list.json"] = Encoding.UTF8.GetBytes("[{\"Version\":\"1.0\",\"Url\":\"" + server.BaseUrl + "trending.json\",\"Suport_apps\":[\"2.0\"]}]");
                server.Files["trending.json"] = Encoding.UTF8.GetBytes("{\"Version\":\"1.0\",\"Materials\":[{\"MaterialType\":\"Transition\",\"Category\":\"Basic\",\"NoneId\":\"" + fade + "\",\"Trending\":[\"" + wipe + "\"]}]}");
                try
                {
                    var service = new ElementsServiceImpl(PathUtils.LocalConfigsPath, appConfigs, SingletonBase<SolreVioLoger>.Instance, null);
                    await service.InitiateOnlineVersion(server.BaseUrl + "versions.json", "2.0");
                    await service.InitOnlineTrendingConfig(server.BaseUrl + "trending-list.json", "2.0");
                    var result = service.LoadMaterials(ResourceTypes.Transition);

                    var basic = Assert.Single(result.Item1);
                    Assert.Equal(new[] { "Trending", "Fades" }, basic.Children.Select(c => c.CategoryName));
                    var fades = result.Item2.Where(m => m.Category == "Fades").ToList();
                    // Bundled and online elements are merged and ordered by SortOrder: Wipe 0,
                    // Fade 1, Cut 2.
                    Assert.Equal(new[] { "Wipe", "Fade", "Cut" }, fades.Select(m => m.DisplayName));
                    // Only Fade has a local folder, so only it counts as downloaded.
                    Assert.Equal(new[] { false, true, false }, fades.Select(m => m.IsDownload));
                    var trending = result.Item2.Where(m => m.Category == "Trending").ToList();
                    Assert.Equal(new[] { "Wipe", "Fade" }, trending.Select(m => m.DisplayName));
                    // The "none" item is resolved like the listed ones: its path keys are made absolute.
                    Assert.Equal(9999, trending[1].SortIndex);
                    Assert.Equal(Path.Combine(fadeDir, "m.png"), trending[1].EffectJson["mask"]);
                }
                finally
                {
                    Directory.Delete(appConfigs, true);
                    Directory.Delete(icons, true);
                    Directory.Delete(fadeDir, true);
                    File.Delete(icons + ".gz");
                    // Files the service is expected to write into the shared config folder: the
                    // saved catalogue, the trending config and one image per icon.
                    foreach (var name in new[] { "transition.json", "config_trending.json", "images/" + fade + ".png", "images/" + wipe + ".png", "images/" + cut + ".png" })
                        File.Delete(Path.Combine(PathUtils.LocalConfigsPath, name));
                    File.Delete(Path.Combine(PathUtils.CachePath, "config_version_content.json"));
                }
            }
        }

        [Fact]
        public async Task OnlineMaterialTypesTellWhichCatalogueOfThisAppVersionIsNew()
        {
            using (var server = new LoopbackServer())
            {
                // Both version entries point at this one file; only the Music entry lists app 2.0.
                server.Files["music.json"] = Encoding.UTF8.GetBytes("{\"Version\":\"1.3\",\"IsNew\":true}");
                server.Files["versions.json"] = Encoding.UTF8.GetBytes(
                    "[{\"Version\":\"1.3\",\"Url\":\"" + server.BaseUrl + "music.json\",\"Type\":\"Music\",\"Suport_apps\":[\"2.0\"]}," +
                    "{\"Version\":\"1.0\",\"Url\":\"" + server.BaseUrl + "music.json\",\"Type\":\"Text\",\"Suport_apps\":[\"1.0\"]}]");

                var types = await new OnlineMaterialTypeService(SingletonBase<SolreVioLoger>.Instance).LoadOnlineMaterialType(server.BaseUrl + "versions.json", "2.0");

                // Six types are expected although the server lists only Music and Text, so the
                // others come from the service itself.
                Assert.Equal(6, types.Count);
                var music = types.Single(t => t.MaterialType == MaterialType.Audio);
                Assert.True(music.IsNew);
                Assert.Equal("1.3", music.Version);
                // Text's only entry supports app 1.0, so for app 2.0 it is expected not to be new.
                Assert.False(types.Single(t => t.MaterialType == MaterialType.Text).IsNew);
            }
        }
    }
}
