/*
 * Builds MaterialModel entries for transition resources from folders on disk. A folder counts as a
 * material when it holds a .png or .jpg thumbnail, or when its server entry points at an existing
 * stored thumbnail. If the folder also has an .xml settings file, the effect name and properties
 * are read from it and the material is marked downloaded; otherwise a thumbnail-only model is
 * made. The two LoadMultipleMaterial overloads feed folders to LoadSingleMaterial, and
 * ReLoadSingleMaterial applies the same rules to an existing model in place.
 */
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Model.ResourceUpdateModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SelneTro.Bll.Services
{
    public class TransitionLoader : IMaterialLoader
    {
        /// <summary>
        /// Returned by MaterialTypeName. The parameterless constructor sets it to the name of
        /// MaterialType.Effect, and the other constructor sets whatever string it is given.
        /// </summary>
        string _materialTypeName = null;
        public TransitionLoader()
        {
            this._materialTypeName = MaterialType.Effect.ToString();
        }
        public TransitionLoader(string materialType)
        {
            this._materialTypeName = materialType;
        }
        public string MaterialTypeName
        {
            get
            {
                return this._materialTypeName;
            }
        }

        /// <summary>
        /// 加载指定路劲下的特效资源
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public IEnumerable<MaterialModel> LoadMultipleMaterial(string folderPath)
        {
            // This is an iterator, so nothing runs until enumeration starts. A missing folder then
            // shows up only as an empty sequence.
            if (!Directory.Exists(folderPath))
            {
                yield break;
            }
            // Every subfolder at any depth is tried, including category folders. Subfolders with
            // no thumbnail give null and are skipped.
            string[] categories = Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories);
            foreach (string path in categories)
            {
                MaterialModel model = LoadSingleMaterial(path);
                if (model != null)
                {
                    yield return model;
                }
            }
        }

        /// <summary>
        /// 加载指定特效资源列表
        /// </summary>
        /// <param name="clientCates"></param>
        /// <returns></returns>
        public IEnumerable<MaterialModel> LoadMultipleMaterial(List<ClientCategoryFile> clientCates)
        {
            foreach (ClientCategoryFile cCategory in clientCates)
            {
                string basePath = null;
                // Old resources sit under the app config path, and their forward-slash relative
                // paths become Windows separators. A null entry falls through to the null
                // check below.
                if (cCategory != null && cCategory.IsOldResource)
                    basePath = Path.Combine(PathUtils.ConfigAppPath, cCategory.RelativePath.Replace('/', '\\'));
                else
                {
                    // Entries that are not old resources are loaded only once their surface
                    // download has finished, and then from their own CatePath.
                    if (cCategory==null || cCategory.SurfaceDnldState != DownloadStates.FinishDownload ) 
                        continue;
                    basePath = cCategory.CatePath;
                }
                // Folders missing on disk are skipped without any log.
                if (!Directory.Exists(basePath))
                    continue;
                // Passing the entry makes its Title the display name and lets its SurfaceStorePath
                // stand in for a missing thumbnail.
                MaterialModel model = LoadSingleMaterial(basePath, cCategory);
                if (model != null)
                {
                    yield return model;
                }
            }
        }

        /// <summary>
        /// 加载单个特效资源
        /// </summary>
        /// <param name="singlePath"></param>
        /// <param name="clientElem">是否是服务器集合中的一个元素</param>
        /// <returns></returns>
        public MaterialModel LoadSingleMaterial(string singlePath, ClientCategoryFile clientElem = null)
        {
            if (!Directory.Exists(singlePath))
            {
                return null;
            }
            // PNG files are preferred, and JPG files are searched only when no PNG exists.
            string[] thumPaths = Directory.GetFiles(singlePath, "*.png");
            if (thumPaths.Length == 0)
            {
                thumPaths = Directory.GetFiles(singlePath, "*.jpg");
            }
            // With no local image, the server entry's stored thumbnail is used if that file
            // exists. Without a server entry, such a folder is not a material.
            if (thumPaths.Length == 0){
                if (clientElem != null && !string.IsNullOrEmpty(clientElem.SurfaceStorePath) && File.Exists(clientElem.SurfaceStorePath))
                    thumPaths = new string[] { clientElem.SurfaceStorePath };//如果是重新获取目录名称
                else
                    return null;
            }
            // Without a server entry, the display name is the thumbnail's folder, which is
            // singlePath itself, and the category is its parent. For ...\Transitions\Fade\Cross
            // this gives category Fade and display name Cross.
            string dis = clientElem == null ? Directory.GetParent(thumPaths[0]).Name : clientElem.Title;
            string cat = Directory.GetParent(singlePath).Name;//Category 特性值
            string[] setPaths = Directory.GetFiles(singlePath, "*.xml");
            // No settings XML means only the thumbnail is present. The model is then marked not
            // downloaded, with ThumDownload state and empty effect fields.
            if (setPaths.Length == 0)
            {
                return new MaterialModel
                {
                    Category = cat,
                    DisplayName = dis,
                    EffectJson = new Dictionary<string, string>(),
                    EffectName = "",
                    ThumImagePath = thumPaths[0],
                    IsAdded = false,
                    IsDownload = false,
                    DnldState = DownloadStates.ThumDownload,
                    PreviewPath = "",
                    _Type = MaterialType.Transition,
                    SourceFileAddress = "",
                    ElementModel = clientElem
                };
            }
            string[] mPaths = Directory.GetFiles(singlePath, "*.mmp");
            if (mPaths.Length == 0)
            {
                // Without an .mmp file, the preview path is derived from the XML name, for example
                // cross.xml becomes cross.mmp in the same folder. The derived file is not checked
                // for existence.
                mPaths = new string[] { setPaths[0].Replace(".xml", ".mmp") };
            }
            //加载EffectName和EffectJson
            XElement srcTree = XElement.Load(setPaths[0]).XPathSelectElement("effect");
            if (srcTree == null)
            {
                return null;
            }
            XAttribute nameAttr = srcTree.Attribute("name");
            if (nameAttr == null)
            {
                return null;
            }
            string ename = nameAttr.Value.Trim();
            IEnumerable<XElement> properties = srcTree.XPathSelectElements("property");
            Dictionary<string, string> eJson = new Dictionary<string, string>();
            if (properties != null)
            {
                // Each property element with a name attribute becomes one entry, with name and
                // text trimmed. A repeated name keeps the last value, and elements without a name
                // are ignored.
                foreach (XElement elem in properties)
                {
                    XAttribute pNameAttr = elem.Attribute("name");
                    if (pNameAttr != null)
                    {
                        eJson[pNameAttr.Value.Trim()] = elem.Value.Trim();
                    }
                }
            }
            return new MaterialModel
            {
                Category = cat,
                DisplayName = dis,
                EffectJson = eJson,
                EffectName = ename,
                ThumImagePath = thumPaths[0],
                IsAdded = false,
                IsDownload = true,
                PreviewPath = mPaths[0],
                _Type = MaterialType.Transition,
                SourceFileAddress = setPaths[0],
                DnldState = DownloadStates.FinishDownload,
                ElementModel = clientElem
            };
        }

        /// <summary>
        /// Applies LoadSingleMaterial's rules to materialModel in place, taking the server entry
        /// from its ElementModel. Early exits (missing folder, no image, no effect element or name)
        /// leave the model unchanged.
        /// </summary>
        public void ReLoadSingleMaterial(MaterialModel materialModel, string singlePath)
        {
            if (!Directory.Exists(singlePath))
            {
                return;
            }
            ClientCategoryFile clientElem =  materialModel.ElementModel;
            string[] thumPaths = Directory.GetFiles(singlePath, "*.png");
            if (thumPaths.Length == 0)
            {
                thumPaths = Directory.GetFiles(singlePath, "*.jpg");
            }
            if (thumPaths.Length == 0)
            {
                if (clientElem != null && !string.IsNullOrEmpty(clientElem.SurfaceStorePath) && File.Exists(clientElem.SurfaceStorePath))
                    thumPaths = new string[] { clientElem.SurfaceStorePath };//如果是重新获取目录名称
                else
                    return;
            }
            string dis = clientElem == null ? Directory.GetParent(thumPaths[0]).Name : clientElem.Title;
            string cat = Directory.GetParent(singlePath).Name;//Category 特性值
            string[] setPaths = Directory.GetFiles(singlePath, "*.xml");
            // Unlike LoadSingleMaterial, this branch leaves EffectJson, EffectName, PreviewPath
            // and SourceFileAddress at their previous values.
            if (setPaths.Length == 0)
            {
                materialModel.Category =cat;
                materialModel.DisplayName =dis;
                materialModel.ThumImagePath =thumPaths[0];
                materialModel.IsAdded =false;
                materialModel.IsDownload=false;
                materialModel._Type = MaterialType.Transition;
                materialModel.DnldState= DownloadStates.ThumDownload;
                materialModel.ElementModel =clientElem;
                return;
            }
            string[] mPaths = Directory.GetFiles(singlePath, "*.mmp");
            if (mPaths.Length == 0)
            {
                mPaths = new string[] { setPaths[0].Replace(".xml", ".mmp") };
            }
            //加载EffectName和EffectJson
            XElement srcTree = XElement.Load(setPaths[0]).XPathSelectElement("effect");
            if (srcTree == null)
            {
                return;
            }
            XAttribute nameAttr = srcTree.Attribute("name");
            if (nameAttr == null)
            {
                return;
            }
            string ename = nameAttr.Value.Trim();
            IEnumerable<XElement> properties = srcTree.XPathSelectElements("property");
            Dictionary<string, string> eJson = new Dictionary<string, string>();
            if (properties != null)
            {
                foreach (XElement elem in properties)
                {
                    XAttribute pNameAttr = elem.Attribute("name");
                    if (pNameAttr != null)
                    {
                        eJson[pNameAttr.Value.Trim()] = elem.Value.Trim();
                    }
                }
            }
            materialModel.Category = cat;
            materialModel.DisplayName = dis;
            materialModel.EffectJson = eJson;
            materialModel.EffectName = ename;
            materialModel.ThumImagePath = thumPaths[0];
            // IsDownload is set here as in a fresh load.
            materialModel.IsAdded = false;
            materialModel.IsDownload = true;
            materialModel.PreviewPath = mPaths[0];
            materialModel._Type = MaterialType.Transition;
            materialModel.SourceFileAddress = setPaths[0];
            materialModel.DnldState = DownloadStates.FinishDownload;
            materialModel.ElementModel = clientElem;
        }
    }
}
