/*
 * Builds the list of online material types and flags which ones have new content. The version
 * manifest is fetched over HTTP, with an encrypted cache file as fallback when the response is
 * empty, and is parsed as a JSON array. For six fixed types, the manifest entry supporting the
 * given app version is located. For each entry found, the local config copy is used when its
 * version is at least the online one; otherwise the type's config is downloaded. Version and IsNew
 * are then copied from the chosen config onto the result.
 */
using SelneTro.Common.Utls;
using SelneTro.Common.WebService;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace SelneTro.ElementsManager
{
    /// <summary>
    /// 在线素材类型型服务
    /// </summary>
    public class OnlineMaterialTypeService
    {
        private ILog _logger;
        private HttpWebService _httpClient;
        /// <summary>
        /// 音乐
        /// </summary>
        private const string Music_Const_Key = "Music";
        /// <summary>
        /// 文字
        /// </summary>
        private const string Text_Const_Key = "Text";
        /// <summary>
        /// 转场
        /// </summary>
        private const string Transition_Const_Key = "Transition";
        /// <summary>
        /// 视觉特效
        /// </summary>
        private const string Effect_Const_Key = "VisualEffects";
        /// <summary>
        /// 滤境
        /// </summary>
        private const string Filter_Const_Key = "Effect";
        /// <summary>
        /// 动效
        /// </summary>
        private const string Animation_Const_Key = "Animation";

        /// <summary>
        /// 音乐
        /// </summary>
        private const string Music_Config_Name = "music.json";
        /// <summary>
        /// 字幕
        /// </summary>
        private const string Text_Config_Name = "text.json";
        /// <summary>
        /// 视觉特效
        /// </summary>
        private const string Transition_Config_Name = "transition.json";
        /// <summary>
        /// 图像滤镜
        /// </summary>
        private const string Effect_Config_Name = "visual_effect.json";
        /// <summary>
        /// 滤镜
        /// </summary>
        private const string Filter_Config_Name = "effect.json";
        /// <summary>
        /// 动效
        /// </summary>
        private const string Animation_Config_Name = "elements.json";

        /// <summary>
        /// This timeout is passed to every RequestAsync call, for the manifest and for each
        /// per-type config.
        /// </summary>
        private int _httpTimeout = 3000;

        public OnlineMaterialTypeService(ILog logger)
        {
            this._logger = logger;
            _httpClient = new HttpWebService(this._logger);
        }

        private string LoadOnlineVersion()
        {
            // The cached manifest, whose text is passed through FTPUtl.DesDecrypt before use.
            string cachePathConfig = System.IO.Path.Combine(PathUtils.CachePath, "config_version_content.json");

            string json;
            if (System.IO.File.Exists(cachePathConfig))
            {
                try
                {
                    json = FTPUtl.DesDecrypt(System.IO.File.ReadAllText(cachePathConfig, Encoding.UTF8));
                }
                catch (Exception ex)
                {
                    // A read or decrypt failure is logged and treated like a missing cache, giving
                    // an empty string.
                    _logger.Log(LogType.F, "LoadOnlineVersion Error.", ex);
                    json = string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
            return json;
        }

        /// <summary>
        /// 加载线上素材类型数据
        /// </summary>
        /// <param name="url">config_version</param>
        public async Task<List<OnlineMaterialType>> LoadOnlineMaterialType(string url, string appVersion)
        {
            List<OnlineMaterialType> result = new List<OnlineMaterialType>();
            string json = string.Empty;

            try
            {
                // The cache is consulted only for an empty or null response. An exception from the
                // request goes to the catch and returns an empty list without trying the cache.
                json = await _httpClient.RequestAsync(url, _httpTimeout);
                if (string.IsNullOrEmpty(json))
                {
                    json = LoadOnlineVersion();
                }

                if (string.IsNullOrEmpty(json))
                {
                    _logger?.Log(LogType.E, "LoadOnlineMaterialType fail response is empty or null. url=" + url, null);
                    // An empty list means the manifest could not be fetched, read from cache or
                    // parsed.
                    return result;
                }
            }
            catch (Exception ex)
            {
                _logger?.Log(LogType.F, "LoadOnlineMaterialType fail. url=" + url + ",msg:" + ex.Message, ex);

                return result;
            }

            JArray configversion;
            try
            {
                // The manifest must be a JSON array at the top level. An object or malformed text
                // is logged along with the raw JSON and yields an empty list.
                configversion = Newtonsoft.Json.JsonConvert.DeserializeObject<JArray>(json);
            }
            catch (Exception ex)
            {
                _logger?.Log(LogType.F, "LoadOnlineMaterialType convert configversionToJson  fail. json=" + json + ",msg:" + ex.Message, ex);
                return result;
            }

            //音乐
            var music = await CreateOnlineMaterialType(configversion, MaterialType.Audio, Music_Const_Key, Music_Config_Name, appVersion);
            // Each type is added even without a manifest entry, in which case neither IsNew nor
            // Version is set on it.
            result.Add(music);
            //字幕
            var rext = await CreateOnlineMaterialType(configversion, MaterialType.Text, Text_Const_Key, Text_Config_Name, appVersion);
            result.Add(rext);
            //转场
            var transition = await CreateOnlineMaterialType(configversion, MaterialType.Transition, Transition_Const_Key, Transition_Config_Name, appVersion);
            result.Add(transition);
            //视觉特效
            var effect = await CreateOnlineMaterialType(configversion, MaterialType.ImgEffect, Effect_Const_Key, Effect_Config_Name, appVersion);
            result.Add(effect);
            //滤镜
            var filter = await CreateOnlineMaterialType(configversion, MaterialType.Filter, Filter_Const_Key, Filter_Config_Name, appVersion);
            result.Add(filter);
            //动效
            var animation = await CreateOnlineMaterialType(configversion, MaterialType.Element, Animation_Const_Key, Animation_Config_Name, appVersion);
            result.Add(animation);

            return result;
        }

        private async Task<OnlineMaterialType> CreateOnlineMaterialType(JArray configversion, MaterialType materialType, string typeConstKey, string typeConfigName, string appVersion)
        {
            OnlineMaterialType onlineMaterial = new OnlineMaterialType
            {
                MaterialType = materialType
            };
            // Null when no entry for this type lists appVersion; this is logged and the type is
            // returned unflagged.
            var config = GetCurrentVersionMaterial(configversion, appVersion, typeConstKey);
            if (config == null)
            {
                _logger?.Log(LogType.E, "LoadOnlineMaterialType->CreateOnlineMaterialType->GetCurrentVersionMaterial version[" + appVersion + "] " + typeConstKey + " fali.", null);
            }
            else
            {
                await CheckIsNew(config, typeConfigName, onlineMaterial);
            }
            return onlineMaterial;
        }

        /// <summary>
        /// 检测是否有新素材
        /// </summary>
        private async Task CheckIsNew(JObject materialConfig, string configName, OnlineMaterialType onlineMaterial)
        {
            string url = string.Empty;

            try
            {
                JObject configObject = null;
                // Reset first, so an exception below leaves the type marked as not new.
                onlineMaterial.IsNew = false;
                string localPath = System.IO.Path.Combine(PathUtils.LocalConfigsPath, configName);
                if (System.IO.File.Exists(localPath))
                {
                    JObject json = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(System.IO.File.ReadAllText(localPath, Encoding.UTF8));
                    // Both sides are parsed with System.Version, which compares each component as
                    // a number: local 1.10 against online 1.9 keeps the local file. A missing or
                    // non-numeric Version throws and lands in the catch.
                    Version local = new Version(json["Version"].ToObject<string>());
                    Version online = new Version(materialConfig["Version"].ToObject<string>());

                    // The local copy is used only when it is at least as new as the manifest
                    // entry; otherwise the config comes from the entry's Url.
                    if (local >= online)
                    {
                        configObject = json;
                    }
                }

                if (configObject == null)
                {
                    url = materialConfig["Url"].ToObject<string>();
                    // The downloaded config is only read here; this method does not save it to
                    // localPath.
                    configObject = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(await _httpClient.RequestAsync(url, _httpTimeout));
                }

                // Version and IsNew are copied only when present, taken from the local file or the
                // download depending on the branch above.
                if (configObject.ContainsKey("Version"))
                {
                    onlineMaterial.Version = configObject["Version"].ToObject<string>();
                }


                if (configObject.ContainsKey("IsNew"))
                {
                    onlineMaterial.IsNew = configObject["IsNew"].ToObject<bool>();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. The url in the message is empty when the
                // error occurred before a download was attempted.
                _logger?.Log(LogType.F, "CheckIsNew fail. url:" + url + "," + ex.Message, ex);
            }
        }


        /// <summary>
        /// 获得当前版本的素材,若当前版本没有返回null
        /// <para>materialType 素材类别  音乐  文字  视觉特效</para>
        /// </summary>
        private JObject GetCurrentVersionMaterial(JArray configversion, string appVersion, string materialType)
        {
            JObject result = null;
            // Returns the first entry whose Type equals materialType and whose Suport_apps list
            // contains appVersion as an exact string. Example: ["2.1"] matches appVersion "2.1"
            // but not "2.1.0".
            foreach (JToken item in configversion)
            {
                JObject jobject = (JObject)item;
                if (jobject["Type"].ToObject<string>() == materialType)
                {
                    foreach (var suport_app in jobject["Suport_apps"].ToObject<JArray>())
                    {
                        if (suport_app.ToObject<string>() == appVersion)
                        {
                            return jobject;
                        }
                    }
                }
            }

            // Reached only when no entry matched, so null is returned.
            return result;
        }

    }
}
