/*
 * Loads resource catalogues for each ResourceTypes value and combines the bundled JSON
 * configuration with an online copy when the server lists a newer one. InitiateOnlineVersion must
 * run first: it stores the app version, fetches the version list, caches it encrypted on disk and
 * hands it to ConfigVersionService, which DownloadOnlineResource later queries. LoadMaterials
 * loads the bundled file into a per-type MergeService. It then blocks while the online file and
 * its preview-icon archive are downloaded into that same instance, and returns what the instance
 * produces. DownLoadAsync fetches one material archive, checks its MD5, unpacks it and registers
 * it. InitOnlineTrendingConfig separately refreshes config_trending.json.
 */
namespace SelneTro.ElementsManager.Impl
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Common.Base;
    using Common.Utls;
    using Common.WebService;
    using ITF;
    using Entities;
    using MergeElement;
    using Models;
    using Models.Interfaces;
    using Common.Model;
    using Common.Log4Net;
    using Models.Model.ResourceUpdateModels;
    using Infrastructure.Interfaces;
    using System.Threading.Tasks;
    using Common.Factory;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class ElementsServiceImpl : IElementsService
    {
        HttpWebService httpService;
        string appVersion;
        /// <summary>
        /// Passed as the timeout to every HttpWebService.RequestAsync call here.
        /// </summary>
        int _httpTimeout = 3000;
        string m_strLocalConfigsPath;
        string  m_strConfigAppPath;
        ILog m_logger;
        IFileOpration m_fileOpration;
        /// <summary>
        /// Holds one MergeService per resource type, created lazily and then reused. The bundled
        /// config, the cached config and a freshly downloaded config all load into the same
        /// instance. Music and MyAlbumMusic get separate entries, each an AudioMergeService. An
        /// unmapped type is stored as null.
        /// </summary>
        Dictionary<ResourceTypes, MergeService> margeContainer;
        ConfigTrendingEntity configTrendingEntity;

        /// <param name="in_strLocalConfigsPath">处理下载下来的在线资源的application文件夹路径</param>
        /// <param name="in_strConfigAppPath">运行时application文件夹路径</param>
        public ElementsServiceImpl(string in_strLocalConfigsPath, string in_strConfigAppPath, ILog in_logger, IFileOpration in_fileOpration)
        {
            m_logger = in_logger;
            m_fileOpration = in_fileOpration;
            httpService= new HttpWebService(m_logger);
             m_strLocalConfigsPath= in_strLocalConfigsPath;
            m_strConfigAppPath = in_strConfigAppPath;

            // Makes sure the images folder exists; DownloadOnlinePreviewResource unpacks preview
            // icons into it.
            string onlineImagesPath = Path.Combine(m_strLocalConfigsPath, "images");
            if (!Directory.Exists(onlineImagesPath)){
                Directory.CreateDirectory(onlineImagesPath);
            }

            margeContainer = new Dictionary<ResourceTypes, MergeService>();


        }
        #region 版本配置
        /// <summary>
        /// Caches the fetched version list in the cache folder, encrypted through
        /// FTPUtl.DesEncrypt. Empty content is skipped, so a failed fetch never overwrites the last
        /// good copy. Write errors are logged and swallowed.
        /// </summary>
        private void SaveOnlineVersion(string config_version_content)
        {
            if (string.IsNullOrEmpty(config_version_content))
                return;

            try
            {
                string config_version_file = Path.Combine(PathUtils.CachePath, "config_version_content.json");
                string content = FTPUtl.DesEncrypt(config_version_content);
                File.WriteAllText(config_version_file, content, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.Error, "SaveOnlineVersion Error.", ex);
            }
        }

        /// <summary>
        /// Reads back the copy saved by SaveOnlineVersion. It returns an empty string when the file
        /// is missing or cannot be read or decrypted.
        /// </summary>
        private string LoadOnlineVersion()
        {
            string config_version_file = Path.Combine(PathUtils.CachePath, "config_version_content.json");
            if (File.Exists(config_version_file))
            {
                try
                {
                    return FTPUtl.DesDecrypt(File.ReadAllText(config_version_file, System.Text.Encoding.UTF8));
                }
                catch (Exception ex)
                {
                    m_logger.Log(LogType.Error, "LoadOnlineVersion Error.", ex);
                    return string.Empty;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Both arguments are required; otherwise nothing happens and appVersion stays unset.
        /// DownloadOnlineResource then queries ConfigVersionService with that unset value.
        /// </summary>
        public async Task InitiateOnlineVersion(string url,string app_version)
        {
            if (string.IsNullOrEmpty(url) ||
              string.IsNullOrEmpty(app_version))
                return;

            this.appVersion = app_version;
            
            // If the request task faulted, t.Result throws inside the continuation and the awaited
            // task faults. When the request returns empty, the cached copy is used instead. When
            // both are empty, nothing reaches ConfigVersionService.
            await this.httpService.RequestAsync(url,_httpTimeout).ContinueWith(t =>
            {
                string version_content = t.Result;
                SaveOnlineVersion(version_content);

                if (string.IsNullOrEmpty(version_content))
                {
                    version_content = LoadOnlineVersion();
                }
                ResolveConfigVersion(version_content);

            });


        }

        private void ResolveConfigVersion(string config_version)
        {
            if (string.IsNullOrEmpty(config_version))
                return;

            SingletonBase<ConfigVersionService>.Instance.ResolveConfigVersion(config_version);
        }
        #endregion 版本配置
        /// <summary>
        /// Returns null for a type with no resource file name, such as ResourceTypes.None. The
        /// false flag marks the bundled file from the runtime application folder. Any failure in
        /// the online step is logged at debug level, and the bundled config is still used.
        /// margeService and respository are the same cached instance, so a downloaded config loaded
        /// there is what LoadMaterials reads.
        /// </summary>
        public Tuple<List<ICategory>, List<MaterialModel>> LoadMaterials(ResourceTypes materialType)
        {
            MergeService margeService = GetOrCreateMargeInstance(materialType);
            string config_resource_file = GetResourceFilePath(m_strConfigAppPath, materialType);
            if (string.IsNullOrEmpty(config_resource_file))
            {
                return null;
            }
            margeService.LoadConfig(config_resource_file, false);

            try
            {
                MergeService respository = DownloadOnlineResource(materialType).GetAwaiter().GetResult();
   
                if (respository != null)
                    DownOnlineResourceThumbnail(respository).Wait();
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.DebugError, materialType.ToString()+ " online config :"+ ex.Message+".", null);
            } 
            return margeService.LoadMaterials(materialType);
        }

        public bool ResolveMaterialResource(MaterialModel materialModel, ResourceTypes materialType)
        {
            return GetOrCreateMargeInstance(materialType).ResolveMaterialResource(materialModel);
        }

        /// <summary>
        /// Clears the download state first and sets it again only when the preview icons are
        /// present or downloaded, or when the config has no preview URL. A failed preview download
        /// leaves the state false.
        /// </summary>
        async Task DownOnlineResourceThumbnail(MergeService respository)
        {
            respository.SetDownloadResourceState(false);
            if (!string.IsNullOrEmpty(respository.ConfigPreviewIcons_Url))
            {
                bool downImageSuccess = await DownloadOnlinePreviewResource(respository);
                if (downImageSuccess){
                    respository.SetDownloadResourceState(true);
                }
            }else{
                respository.SetDownloadResourceState(true);
            }
        }
        /// <summary>
        /// MyAlbumMusic is looked up under the Music type name.
        /// </summary>
        async Task<MergeService> DownloadOnlineResource(ResourceTypes materialType)
        {
            var _materialType = materialType.ToString();
            if (materialType == ResourceTypes.MyAlbumMusic)
            {
                _materialType = ResourceTypes.Music.ToString();
            }
            m_logger.Log(LogType.Debug, "DownloadOnlineResource:" + _materialType, null);
            ConfigVersionEntity updateEntity =
              SingletonBase<ConfigVersionService>.Instance.CheckUpdateEntity(Guid.Empty, string.Empty, this.appVersion, _materialType);

            // No matching entry or no URL returns null, and LoadMaterials then skips the preview
            // step.
            if (updateEntity == null || string.IsNullOrWhiteSpace(updateEntity.Url))
            {
                return null;
            }

            // The default is true, so a missing cache file, or a cached file that yields no
            // ConfigContent, forces a download.
            bool needDownloadResourceFile = true;

            // The cache file lives in the local configs folder. Music and MyAlbumMusic both
            // resolve to music.json there.
            string cache_resource_file = GetResourceFilePath(m_strLocalConfigsPath, materialType);
            m_logger.Log(LogType.Debug, "cache_resource_file:" + cache_resource_file, null);
            if (File.Exists(cache_resource_file))
            {
                // Loads the cached copy on top of the bundled one in the same instance, then reads
                // its version for comparison.
                MergeService oldMergeService = GetOrCreateMargeInstance(materialType);
                oldMergeService.LoadConfig(cache_resource_file, true);
                if (oldMergeService.ConfigContent != null)
                {
                    // Both strings must parse as System.Version, for example "1.2.0"; anything
                    // else throws and LoadMaterials logs it. A download happens only when the
                    // server version is strictly newer, e.g. 1.3 > 1.2.
                    Version serverVersion = new Version(updateEntity.Version);
                    Version currentVersion = new Version(oldMergeService.ConfigContent.Version);
                    needDownloadResourceFile = serverVersion > currentVersion;

                    m_logger.Log(LogType.Debug, string.Format("needDownloadResourceFile = {0} > {1} = {2}", serverVersion, currentVersion, needDownloadResourceFile), null);
                }
            }

            MergeService respository = GetOrCreateMargeInstance(materialType);
            if (needDownloadResourceFile)
            {
                bool downResourceSuccess =    await httpService.RequestDownLoadAsync(updateEntity.Url, cache_resource_file, null,null);
                m_logger.Log(LogType.Debug, string.Format("DownLoad = {0},downloadResource={1}", updateEntity.Url, downResourceSuccess), null);

                // On a failed download the instance is still returned with whatever config it
                // already holds, so the preview step still runs.
                if (!downResourceSuccess) {
                     return respository; 
                }


                respository.LoadConfig(cache_resource_file, true);
            }

            return respository;
        }

        /// <summary>
        /// Downloads the preview archive named by the URL's file name into the local configs
        /// folder. It unpacks the archive into the images folder and deletes it.
        /// </summary>
        async Task<bool> DownloadOnlinePreviewResource(MergeService respository)
        {
            bool success = false;

            var image_file = Path.Combine(m_strLocalConfigsPath, Path.GetFileName(respository.ConfigPreviewIcons_Url));
            var image_dir = Path.Combine(m_strLocalConfigsPath, "images");
            if (!Directory.Exists(image_dir)) { Directory.CreateDirectory(image_dir); }

            var needDownloadPreview = true;
            // The images folder is shared by all resource types. An empty folder always triggers a
            // download. Otherwise a download happens only if some element lacks images\{ID}.png;
            // for example, A.png present and B.png missing means downloading.
            if (Directory.GetFiles(image_dir).Length != 0)
            {
                needDownloadPreview = respository.ConfigContent.Elements.Exists(t => !File.Exists(Path.Combine(image_dir, $"{t.ID}.png")));
            }
            if (needDownloadPreview)
            {
                // Success requires both a true download result and the file existing on disk.
                if (await httpService.RequestDownLoadAsync(respository.ConfigPreviewIcons_Url, image_file,null,null) && File.Exists(image_file))
                {                  
                    CompressUtl.DeCompressDirectory(image_file, Path.Combine(m_strLocalConfigsPath, "images"));
                    File.Delete(image_file);
                    success = true;
                }
            }
            else {
                success = true;
            }
            return success;

          
        }

        /// <summary>
        /// Builds dir\name.json, for example dir\music.json for Music. Unmapped types return an
        /// empty string, which callers treat as "no resource file".
        /// </summary>
        string GetResourceFilePath(string dir, ResourceTypes materialType)
        {
            string resourceName = GetResourceFileName(materialType);
            if (!string.IsNullOrEmpty(resourceName))
            {
                return Path.Combine(dir, $"{resourceName}.json");
            }
            return string.Empty;
        }

  
        /// <summary>
        /// Returns null for types CreateMargeService does not map, and that null is cached too.
        /// </summary>
        MergeService GetOrCreateMargeInstance(ResourceTypes materialType)
        {
            if (!margeContainer.ContainsKey(materialType))
            {
                margeContainer[materialType] = CreateMargeService(materialType);
            }

            return margeContainer[materialType];

        }

        /// <summary>
        /// Only TextMergeService also takes the file-operation helper. Types without a case, such
        /// as None, yield null.
        /// </summary>
        MergeService CreateMargeService(ResourceTypes materialType)
        {
            MergeService service = null;
            switch (materialType)
            {
                case ResourceTypes.Music:
                case ResourceTypes.MyAlbumMusic:
                    service = new AudioMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Transition:
                    service = new TransitionMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Filter:
                    service = new FilterMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Text:
                    service = new TextMergeService(m_fileOpration, m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Motions:
                    service = new MotionMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Template:
                    service = new TemplateMergeService(m_logger, m_strConfigAppPath);

                    break;
                case ResourceTypes.Animation:
                    service = new AnimarionMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Effects:
                    service = new EffectMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.BubbleText:
                    service = new BubbleTextMergeService(m_logger, m_strConfigAppPath);
                    break;
            }
            return service;
        }

        /// <summary>
        /// The strings are the JSON file stems on disk. Filter uses "effect" while Effects uses
        /// "visual_effect", and Animation uses "elements", so these must not be swapped.
        /// </summary>
        string GetResourceFileName(ResourceTypes materialType)
        {
            string strType = string.Empty;
            switch (materialType)
            {
                case ResourceTypes.Music:
                case ResourceTypes.MyAlbumMusic:
                    strType = "music";
                    break;
                case ResourceTypes.Transition:
                    strType = "transition";

                    break;
                case ResourceTypes.Filter:
                    strType = "effect";
                    break;
                case ResourceTypes.Text:
                    strType = "text";
                    break;
                case ResourceTypes.Motions:
                    strType = "motion";
                    break;
                case ResourceTypes.Template:
                    strType = "Template";
                    break;
                case ResourceTypes.Animation:
                    strType = "elements";
                    break;
                case ResourceTypes.Effects:
                    strType = "visual_effect";
                    break;
                case ResourceTypes.BubbleText:
                    strType = "BubbleText";
                    break;
            }
            return strType;
        }


        ResourceTypes GetResourceType(MaterialModel material)
        {
            // The names the repositories stamp on _Type.
            switch (material._Type)
            {
                case MaterialType.Animation:
                    return ResourceTypes.Animation;
                case MaterialType.Transition:
                    return ResourceTypes.Transition;
                case MaterialType.Filter:
                    return ResourceTypes.Filter;
                case MaterialType.Text:
                    return ResourceTypes.Text;
                case MaterialType.Effect:
                    return ResourceTypes.Effects;
                case MaterialType.Audio:
                    return ResourceTypes.Music;
                case MaterialType.Motion:
                    return ResourceTypes.Motions;
                case MaterialType.MyAlbumMusic:
                    return ResourceTypes.MyAlbumMusic;
                case MaterialType.BubbleText:
                    return ResourceTypes.BubbleText;
                // MaterialType values without a case, such as Template, map to None. UnZip then
                // gets a null MergeService and skips registering the material.
                default:
                    return ResourceTypes.None;
            }
        }


        /// <summary>
        /// The &amp;&amp; chain runs in order: the hash is checked only after a successful
        /// download, and unpacking happens only after the hash matches. The archive goes to
        /// PathUtils.LocalConfigsPath under the file name taken from the URL.
        /// </summary>
        public async Task<bool> DownLoadAsync(IWebService webService, MaterialModel material, Action<int, int> progressAction, System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
        {
            var downFile = Path.Combine(PathUtils.LocalConfigsPath, Path.GetFileName(material.MaterialDownLoadUrl));

            return await webService.DownloadAsync(material.MaterialDownLoadUrl, downFile, progressAction,null, token)
              && ValidateCompleteByHashCode(downFile, material.FileHashCode)
              && UnZip(downFile, material);

        }

        /// <summary>
        /// A blank expected hash skips the check and returns true. Otherwise the computed MD5
        /// string must equal the expected one exactly, case included.
        /// </summary>
        bool ValidateCompleteByHashCode(string localFile, string resourceMD5)
        {
            bool success = true;
            string locaFileMd5 = string.Empty;

            if (!string.IsNullOrWhiteSpace(resourceMD5))
            {
                using (var stream = File.Open(localFile, FileMode.Open))
                {
                    locaFileMd5 = MD5Utl.ComputeHash(stream);
                }

                success = locaFileMd5 == resourceMD5;
            }

            return success;
        }

        /// <summary>
        /// Unpacks into LocalConfigsPath\{ID}, removes the archive, then registers the material
        /// with its type's MergeService. An ID that leads outside the configs folder, such as
        /// "..\x", is refused and returns false. A missing archive also returns false.
        /// </summary>
        bool UnZip(string downFile, MaterialModel material)
        {

            if (File.Exists(downFile))
            {
                string targetDir = Path.Combine(PathUtils.LocalConfigsPath, material.ID);
                if (!IsInsideFolder(PathUtils.LocalConfigsPath, targetDir))
                {
                    m_logger?.Log(LogType.Error, "UnZip target folder is outside the configs folder. id=" + material.ID, null);
                    return false;
                }
                CompressUtl.DeCompressDirectory(downFile, targetDir);
                if (File.Exists(downFile))
                {
                    File.Delete(downFile);
                }

                ResourceTypes materialType = GetResourceType(material);
                MergeService respository = GetOrCreateMargeInstance(materialType);
                respository?.ResolveMaterialResource(material);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both paths are made absolute, trimmed and given one trailing separator. This way C:\cfg2
        /// is not taken as inside C:\cfg, because "C:\cfg2\" does not start with "C:\cfg\". A
        /// target equal to the base passes. An empty path stands for the current folder, and the
        /// comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string target)
        {
            string sep = Path.DirectorySeparatorChar.ToString();
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + sep;
            string full = Path.GetFullPath(string.IsNullOrEmpty(target) ? "." : target)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + sep;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    

        public async Task InitOnlineTrendingConfig(string url, string app_version)
        {
            //checked hot resource
            JObject hot_entity =await FindTrendingOnlineVersion(url, app_version);

            // No local file means update whenever an online entry was found. With both present,
            // only a strictly newer online version updates, for example 2.1 over 2.0. Version
            // strings that System.Version cannot parse throw out of this method uncaught.
            bool need_update = false;

            //当前配置文件
            JObject local_entity = LoadLocalTrendingConfig();
            if(local_entity==null)
            {
                need_update = true;
            }
            else if(hot_entity!=null)
            {
                Version cls_version = new Version(hot_entity["Version"].ToObject<string>());
                Version older_version = new Version(local_entity["Version"].ToObject<string>());
                if (cls_version > older_version)
                {
                    need_update = true;
                }
            }

            if(need_update && hot_entity != null)
            {
                await DownloadTrendingConfig( hot_entity["Url"].ToString());
            }

        }

        /// <summary>
        /// Overwrites config_trending.json only with non-empty content. Request or write errors are
        /// logged and swallowed.
        /// </summary>
        async Task DownloadTrendingConfig(string url)
        {
            try
            {
                string version_content = await this.httpService.RequestAsync(url, _httpTimeout);
                if (!string.IsNullOrEmpty(version_content))
                {
                    File.WriteAllText(Path.Combine(PathUtils.LocalConfigsPath, "config_trending.json"), version_content, System.Text.Encoding.UTF8);
                }
            }
            catch(Exception ex)
            {
                m_logger?.Log(LogType.Error, "DownloadTrendingConfig fail.url=" + url + ",msg=" + ex.Message, ex);
            }
            
        }

        /// <summary>
        /// Returns null when the file is missing. JSON that cannot be parsed throws to the caller.
        /// </summary>
        JObject LoadLocalTrendingConfig()
        {
            JObject json_content = null;
            string config_trending_file = Path.Combine(PathUtils.LocalConfigsPath, "config_trending.json");
            if (File.Exists(config_trending_file))
            {
                json_content = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(config_trending_file, System.Text.Encoding.UTF8));
            }
            return json_content;
        }
 
        /// <summary>
        /// Expects a JSON array of objects, each with a "Suport_apps" array. It returns the first
        /// object listing app_version by exact string match, or null. Any request, parse or
        /// missing-key failure is logged and also gives null.
        /// </summary>
        async Task<JObject> FindTrendingOnlineVersion(string url, string app_version)
        {
            try
            {
                string content = await this.httpService.RequestAsync(url, _httpTimeout);
                JArray array = JsonConvert.DeserializeObject<JArray>(content);

                string max_version = string.Empty;
                foreach (JObject item in array)
                {
                    JArray suport_apps = item["Suport_apps"].ToObject<JArray>();
                    foreach (var tt in suport_apps)
                    {
                        if (tt.ToObject<string>() == app_version)
                        {
                            return item;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                m_logger?.Log(LogType.Error, "FindTrendingOnlineVersion fail.url=" + url +",app_version="+ app_version + ",msg="+ex.Message, ex);
                return null;
            }
        }
    }
}
