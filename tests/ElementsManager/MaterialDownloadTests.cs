/*
 * Runs a material download end to end against a LoopbackServer. It builds a gzip effect package
 * and serves it under two materials, one whose FileHashCode is the package's MD5 and one with an
 * altered hash. It checks that DownLoadAsync unpacks and resolves the first, refuses the second,
 * and also succeeds with a chunked response. It then checks that Helper.HttpDownload leaves an
 * existing target alone on a 404 and overwrites it with the full bytes on success. Unpacked
 * folders land under PathUtils.LocalConfigsPath, so the finally block removes them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Common.WebService;
using SelneTro.ElementsManager;
using SelneTro.ElementsManager.Impl;
using SelneTro.Models;
using Xunit;

namespace WelteTra.Tests.ElementsManager
{
    public class MaterialDownloadTests
    {
        /// <summary>
        /// Writes one effect XML into a run-specific temp folder and compresses the folder with
        /// CompressUtl. It deletes both the folder and the archive, so only the returned bytes
        /// survive.
        /// </summary>
        private static byte[] EffectPackage(string run)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pkg" + run);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Glow.xml"),
                "<root><effect name=\"glow_fx\"><property name=\"resource\">glow.png</property><property name=\"level\">3</property></effect></root>");
            CompressUtl.CompressDirectory(dir, dir + ".gz");
            byte[] bytes = File.ReadAllBytes(dir + ".gz");
            File.Delete(dir + ".gz");
            Directory.Delete(dir, true);
            return bytes;
        }

        /// <summary>
        /// Each call creates a new GUID, so every material gets its own target folder and download
        /// URL.
        /// </summary>
        private static MaterialModel Material(LoopbackServer server, string md5)
        {
            var material = new MaterialModel(Guid.NewGuid()) { DisplayName = "Glow", _Type = MaterialType.Effect };
            material.MaterialPath = Path.Combine(PathUtils.LocalConfigsPath, material.ID);
            material.MaterialDownLoadUrl = server.BaseUrl + "pkgs/" + material.ID + ".gz";
            material.FileHashCode = md5;
            return material;
        }

        [Fact]
        public async Task DownloadWithMatchingMd5IsUnpackedAndResolvedAndOneWithOtherMd5IsRefused()
        {
            string run = Guid.NewGuid().ToString("N");
            byte[] package = EffectPackage(run);
            string md5;
            using (var hash = MD5.Create())
                md5 = BitConverter.ToString(hash.ComputeHash(package)).Replace("-", "");
            ILog logger = SingletonBase<SolreVioLoger>.Instance;
            using (var server = new LoopbackServer())
            {
                var service = new ElementsServiceImpl(PathUtils.LocalConfigsPath, Path.GetTempPath(), logger, null);
                var good = Material(server, md5);
                // Dropping the first character and appending 0 keeps the length. This material
                // differs from good only in its expected hash.
                var bad = Material(server, md5.Substring(1) + "0");
                server.Files["pkgs/" + good.ID + ".gz"] = package;
                server.Files["pkgs/" + bad.ID + ".gz"] = package;
                try
                {
                    Assert.True(await service.DownLoadAsync(new HttpWebService(logger), good, null));
                    Assert.True(File.Exists(Path.Combine(good.MaterialPath, "Glow.xml")));
                    Assert.False(File.Exists(Path.Combine(PathUtils.LocalConfigsPath, good.ID + ".gz")));
                    Assert.Equal("glow_fx", good.EffectName);
                    Assert.Equal("3", good.EffectJson["level"]);

                    Assert.False(await service.DownLoadAsync(new HttpWebService(logger), bad, null));
                    Assert.False(Directory.Exists(bad.MaterialPath));
                    Assert.Null(bad.EffectName);

                    // A server that sends the package chunked names no length.
                    var chunked = Material(server, md5);
                    server.Files["pkgs/" + chunked.ID + ".gz"] = package;
                    // SendChunked stays set for the rest of the test, so the later HttpDownload
                    // calls also get chunked responses.
                    server.SendChunked = true;
                    Assert.True(await service.DownLoadAsync(new HttpWebService(logger), chunked, null));
                    Assert.Equal("glow_fx", chunked.EffectName);
                    Directory.Delete(chunked.MaterialPath, true);

                    // A file already at the target stays when its download fails, and is replaced by a whole one.
                    string kept = Path.Combine(Path.GetTempPath(), run + ".gz");
                    File.WriteAllText(kept, "old");
                    Assert.False(new Helper().HttpDownload(server.BaseUrl + "pkgs/missing.gz", kept));
                    Assert.Equal("old", File.ReadAllText(kept));
                    Assert.True(new Helper().HttpDownload(server.BaseUrl + "pkgs/" + good.ID + ".gz", kept));
                    Assert.Equal(package, File.ReadAllBytes(kept));
                    File.Delete(kept);
                }
                finally
                {
                    if (Directory.Exists(good.MaterialPath))
                        Directory.Delete(good.MaterialPath, true);
                    // File.Delete raises no error for an absent file, so this cleanup works
                    // whether or not the refused download left its archive.
                    File.Delete(Path.Combine(PathUtils.LocalConfigsPath, bad.ID + ".gz"));
                }
            }
        }
    }
}
