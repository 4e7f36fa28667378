/*
 * Drives ElementsService against a loopback server that serves a category tree, a surface image
 * archive and a template file, with a stale local copy of the tree already on disk. The test
 * expects the served tree to replace the local file, only the proper transition end category to be
 * kept, and a ReloadTransition message to announce it once the transition module reports it has
 * loaded. Each file and folder it creates carries a short run id and is removed in the finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ResourceUpdateModels;
using Xunit;

namespace WelteTra.Tests.ElementsManager
{
    public class CatalogueTests
    {
        /// <summary>
        /// Builds one node of the served tree; url is set only on end categories, which point at a
        /// package to download.
        /// </summary>
        private static CategoryFile Cate(string id, string parent, string title, string path, bool end, ResourceTypes type, string url = null)
        {
            return new CategoryFile { Id = id, ParentId = parent, Title = title, RelativePath = path, IsEndCategory = end, CateType = type, DownloadUrl = url };
        }

        [Fact]
        public void ServedTreeIsMergedWithLocalFileAndTransitionCoversAreAnnounced()
        {
            // Eight hex characters of a GUID keep names unique per run, since the config folder is
            // shared with other tests and runs.
            string run = Guid.NewGuid().ToString("N").Substring(0, 8);
            string root = "t" + run;
            string fade = "Fade" + run;
            string tempDir = Path.Combine(Path.GetTempPath(), "cates" + run);
            string localName = "cates-" + run + ".json";
            using (var server = new LoopbackServer())
            {
                var templates = Cate("1", "0", "Templates", root + "/Templates", false, ResourceTypes.UnKnown);
                var transitions = Cate("2", "1", "TransitionNew", root + "/Templates/TransitionNew", false, ResourceTypes.UnKnown);
                transitions.Childs.Add(Cate("3", "2", fade, root + "/Templates/TransitionNew/Fade", true, ResourceTypes.Transition, server.BaseUrl + "pkgs/fade.gz"));
                transitions.Childs.Add(Cate("4", "2", "None", root + "/Templates/TransitionNew/None", true, ResourceTypes.Transition, server.BaseUrl + "pkgs/none.gz"));
                // An end category whose relative path climbs out of the config folder; the
                // assertions expect it not to be listed and its folder not to be created.
                transitions.Childs.Add(Cate("5", "2", "Escape", "../../" + root, true, ResourceTypes.Transition, server.BaseUrl + "pkgs/e.gz"));
                templates.Childs.Add(transitions);
                server.Files["cates.json"] = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new List<CategoryFile> { templates }));
                server.Files["TP.tpl"] = new byte[] { 1, 2, 3 };
                Directory.CreateDirectory(tempDir);
                // The only surface image is named after the Fade title; the announced entry is
                // expected to point at it once the archive is unpacked.
                File.WriteAllBytes(Path.Combine(tempDir, fade + ".png"), new byte[] { 9 });
                CompressUtl.CompressDirectory(tempDir, tempDir + ".gz");
                server.Files["SurfaceImages.gz"] = File.ReadAllBytes(tempDir + ".gz");
                LoopbackServer.SetAppSettings("CatesConfigUrl", server.BaseUrl + "cates.json", "LocalCatesConfig", localName,
                    "SurfaceImagesUrl", server.BaseUrl + "SurfaceImages.gz", "TpUrl", server.BaseUrl + "TP.tpl");
                // A local file from an earlier run: the served tree replaces it.
                Directory.CreateDirectory(PathUtils.LocalConfigsPath);
                string localFile = Path.Combine(PathUtils.LocalConfigsPath, localName);
                File.WriteAllText(localFile, "[{\"Id\":\"9\",\"Title\":\"Stale\",\"Childs\":[]}]");

                List<ClientCategoryFile> announced = null;
                var received = new ManualResetEventSlim();
                var recipient = new object();
                // The recipient object is what Unregister takes in the finally block; the handler
                // records the list and releases the wait below.
                Messenger.Default.Register<List<ClientCategoryFile>>(recipient, MessageTokenType.ReloadTransition, list => { announced = list; received.Set(); });
                try
                {
                    var service = new ElementsService();
                    // Construction is expected to fetch and save the served configuration before
                    // returning, so the flag is already set here.
                    Assert.True(ElementsService.IsNewConfigPrepared);
                    Messenger.Default.Send(ResourceTypes.Transition, MessageTokenType.ModuleLoadCompleted);
                    Assert.True(received.Wait(10000));
                    // Keeps the service reachable until after the wait; MvvmLight's Messenger
                    // holds recipients weakly, so a collected service would stop handling
                    // messages.
                    GC.KeepAlive(service);

                    var ends = ElementsService.GetElementsByRscType(ResourceTypes.Transition);
                    // None and the escaping entry are also Transition end categories, yet only the
                    // Fade one is expected back.
                    Assert.Equal(new[] { fade }, ends.Select(c => c.Title));
                    Assert.True(Directory.Exists(ends[0].CatePath));
                    Assert.EndsWith("fade.gz", ends[0].ElemStorePath);
                    Assert.Equal(fade, announced.Single().Title);
                    Assert.Equal(DownloadStates.Downloaded, announced[0].SurfaceDnldState);
                    Assert.True(File.Exists(announced[0].SurfaceStorePath));
                    Assert.True(File.Exists(Path.Combine(PathUtils.LocalConfigsPath, "TP.tpl")));
                    // GetFullPath resolves the two parent steps, giving the exact folder the
                    // escaping entry would have created.
                    Assert.False(Directory.Exists(Path.GetFullPath(Path.Combine(PathUtils.LocalConfigsPath, "../../" + root))));
                    string saved = File.ReadAllText(localFile);
                    Assert.DoesNotContain("Stale", saved);
                    Assert.Contains(fade, saved);
                }
                finally
                {
                    Messenger.Default.Unregister(recipient);
                    File.Delete(localFile);
                    File.Delete(Path.Combine(PathUtils.LocalConfigsPath, "TP.tpl"));
                    File.Delete(tempDir + ".gz");
                    Directory.Delete(tempDir, true);
                    if (Directory.Exists(Path.Combine(PathUtils.LocalConfigsPath, root)))
                        Directory.Delete(Path.Combine(PathUtils.LocalConfigsPath, root), true);
                    File.Delete(Path.Combine(PathUtils.LocalConfigsPath, "SurfaceImages", fade + ".png"));
                }
            }
        }
    }
}
