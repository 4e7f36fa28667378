/*
 * Builds MaterialModel entries of type EFFECT from effect folders on disk, each holding a .jpg
 * thumbnail, an .xml settings file and optionally a .mmp preview. The two LoadMultipleMaterial
 * overloads pick folders, either by walking a directory tree or from ClientCategoryFile records,
 * and hand each one to LoadSingleMaterial, which returns a new model or null. ReLoadSingleMaterial
 * applies the same rules to refresh an existing model in place. Both parse the settings file
 * through LoadXml, reading the effect's name and its named property values into EffectJson.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Model.ResourceUpdateModels;

namespace SelneTro.Bll.Services
{
    public class EffectLoader : IMaterialLoader
    {
        /// <summary>
        /// 素材类型
        /// </summary>
        private string _materialTypeName;
        public EffectLoader()
        {
            // MaterialTypeName therefore always reports the EFFECT enum name.
            _materialTypeName = MaterialType.EFFECT.ToString();
        }

        public string MaterialTypeName
        {
            get
            {
                return _materialTypeName;
            }
        }
        /// <summary>
        /// Every directory at any depth below folderPath is tried on its own, so a category folder
        /// and the effect folders inside it are each checked and those that yield null are skipped.
        /// As an iterator, nothing touches the disk until enumeration starts, and a missing
        /// folderPath gives an empty sequence.
        /// </summary>
        public IEnumerable<MaterialModel> LoadMultipleMaterial(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                yield break;
            }

            string[] subDics = Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories);
            foreach (string dic in subDics)
            {
                MaterialModel model = LoadSingleMaterial(dic);
                if (model != null)
                    yield return model;
            }
        }

        public IEnumerable<MaterialModel> LoadMultipleMaterial(List<ClientCategoryFile> clientCates)
        {
            foreach (ClientCategoryFile cateElem in clientCates)
            {
                string catePath = null;
                // Old resources are located under PathUtils.ConfigAppPath with forward slashes
                // turned into backslashes; any other record is used only when its SurfaceDnldState
                // is 已下载, and null records are skipped.
                if (cateElem != null && cateElem.IsOldResource)
                {
                    catePath = Path.Combine(PathUtils.ConfigAppPath, cateElem.RelativePath.Replace('/', '\\'));
                }
                else
                {
                    if (cateElem == null || cateElem.SurfaceDnldState != DownloadStates.已下载)
                        continue;
                    catePath = cateElem.CatePath;
                }

                // A path that does not exist is skipped silently; the record is passed on so its
                // Title and SurfaceStorePath can be used.
                if (Directory.Exists(catePath))
                {
                    MaterialModel model = LoadSingleMaterial(catePath, cateElem);
                    if (model != null)
                        yield return model;
                }
            }
        }

        public MaterialModel LoadSingleMaterial(string singlePath, ClientCategoryFile clientElem = null)
        {
            if (!Directory.Exists(singlePath))
            {
                return null;
            }

            //缩略图文件
            string[] thumImages = Directory.GetFiles(singlePath, "*.jpg");
            // With no .jpg, the record's SurfaceStorePath stands in if that file exists; otherwise
            // the folder is rejected.
            if (thumImages.Length == 0)
            {
                //设置文件不正常的情况下
                if(clientElem != null && 
                    !string.IsNullOrEmpty(clientElem.SurfaceStorePath ) && 
                    File.Exists(clientElem.SurfaceStorePath))
                {
                    thumImages = new string[] { clientElem.SurfaceStorePath };
                }
                else
                {
                    return null;
                }
            }

            // Without a record the display name is the name of the folder holding the thumbnail,
            // which is singlePath itself; category is always the name of singlePath's parent.
            // Example: C:\fx\Blur\Soft gives category Blur and, with no record, display name Soft.
            string displayName = clientElem == null ? Directory.GetParent(thumImages[0]).Name : clientElem.Title;
            string category = Directory.GetParent(singlePath).Name;

            //特效配置文件
            string[] effectSetings = Directory.GetFiles(singlePath, "*.xml");
            // A folder with a thumbnail but no .xml still yields a model, marked 未下载 with
            // IsDownload false and empty effect data.
            if (effectSetings.Length == 0)
            {
                return new MaterialModel()
                {
                    Category = category,
                    DisplayName = displayName,
                    EffectJson = new Dictionary<string, string>(),
                    EffectName = "",
                    ThumImagePath = thumImages[0],
                    IsAdded = false,
                    IsDownload = false,
                    PreviewPath = "",
                    _Type = MaterialType.EFFECT,
                    SourceFileAddress = "",
                    DnldState = DownloadStates.未下载,
                    ElementModel = clientElem
                };
            }

            string[] views = Directory.GetFiles(singlePath, "*.mmp");
            if (views.Length == 0)
            {
                // With no .mmp, the preview path is made by replacing .xml in the settings path;
                // that file's existence is not checked.
                views = new string[] { effectSetings[0].Replace(".xml", ".mmp") };
            }

            // Only the first .xml file is parsed, and a parse error from LoadXml propagates to the
            // caller.
            XElement xdoc = LoadXml(effectSetings[0]);
            // The XPath is relative to the root element, so it finds an effect child of the root,
            // not the root itself; a missing effect element or name attribute rejects the folder.
            XElement node = xdoc.XPathSelectElement("effect");
            if (node == null)
            {
                return null;
            }

            XAttribute xname = node.Attribute("name");
            if (xname == null)
            {
                return null;
            }

            string effectName = xname.Value.Trim();

            IEnumerable<XElement> propNodes = node.XPathSelectElements("property");
            Dictionary<string, string> effectJson = new Dictionary<string, string>();
            if (propNodes != null)
            {
                foreach (XElement propNode in propNodes)
                {
                    XAttribute propAttr = propNode.Attribute("name");
                    if (propAttr == null)
                    {
                        continue;
                    }

                    // Names and values are trimmed, properties without a name attribute are
                    // skipped, and a repeated name keeps its last value.
                    effectJson[propAttr.Value.Trim()] = propNode.Value.Trim();
                }
            }

            return new MaterialModel()
            {
                Category = category,
                DisplayName = displayName,
                EffectJson = effectJson,
                EffectName = effectName,
                ThumImagePath = thumImages[0],
                IsAdded = false,
                IsDownload = true,
                PreviewPath = views[0],
                _Type = MaterialType.EFFECT,
                SourceFileAddress = effectSetings[0],
                DnldState = DownloadStates.已下载,
                ElementModel = clientElem
            };
        }

        /// <summary>
        /// Follows the same steps as LoadSingleMaterial but writes into materialModel, taking the
        /// record from its ElementModel; every early return leaves the model unchanged, while the
        /// no-.xml case resets it to the not-downloaded state.
        /// </summary>
        public void ReLoadSingleMaterial(MaterialModel materialModel, string singlePath)
        {
            if (!Directory.Exists(singlePath))
            {
                return ;
            }

            var clientElem = materialModel.ElementModel;

            //缩略图文件
            string[] thumImages = Directory.GetFiles(singlePath, "*.jpg");
            if (thumImages.Length == 0)
            {
                //设置文件不正常的情况下
                if (clientElem != null &&
                    !string.IsNullOrEmpty(clientElem.SurfaceStorePath) &&
                    File.Exists(clientElem.SurfaceStorePath))
                {
                    thumImages = new string[] { clientElem.SurfaceStorePath };
                }
                else
                {
                    return ;
                }
            }

            string displayName = clientElem == null ? Directory.GetParent(thumImages[0]).Name : clientElem.Title;
            string category = Directory.GetParent(singlePath).Name;

            //特效配置文件
            string[] effectSetings = Directory.GetFiles(singlePath, "*.xml");
            if (effectSetings.Length == 0)
            {
               materialModel.Category = category;
               materialModel.DisplayName = displayName;
               materialModel.EffectJson = new Dictionary<string, string>();
               materialModel.EffectName = "";
               materialModel.ThumImagePath = thumImages[0];
               materialModel.IsAdded = false;
               materialModel.IsDownload = false;
               materialModel.PreviewPath = "";
               materialModel._Type = MaterialType.EFFECT;
               materialModel.SourceFileAddress = "";
               materialModel.DnldState = DownloadStates.未下载;
               materialModel.ElementModel = clientElem;
                return ;
            }

            string[] views = Directory.GetFiles(singlePath, "*.mmp");
            if (views.Length == 0)
            {
                views = new string[] { effectSetings[0].Replace(".xml", ".mmp") };
            }

            XElement xdoc = LoadXml(effectSetings[0]);
            XElement node = xdoc.XPathSelectElement("effect");
            if (node == null)
            {
                return ;
            }

            XAttribute xname = node.Attribute("name");
            if (xname == null)
            {
                return ;
            }

            string effectName = xname.Value.Trim();

            IEnumerable<XElement> propNodes = node.XPathSelectElements("property");
            Dictionary<string, string> effectJson = new Dictionary<string, string>();
            if (propNodes != null)
            {
                foreach (XElement propNode in propNodes)
                {
                    XAttribute propAttr = propNode.Attribute("name");
                    if (propAttr == null)
                    {
                        continue;
                    }

                    effectJson[propAttr.Value.Trim()] = propNode.Value.Trim();
                }
            }

            // Fields are overwritten only after the whole settings file has been read, so a
            // rejected file leaves the model as it was.
            materialModel.Category= category;
            materialModel.DisplayName = displayName;
            materialModel.EffectJson =effectJson;
            materialModel.EffectName = effectName;
            materialModel.ThumImagePath = thumImages[0];
            materialModel.IsAdded = false;
            materialModel.IsDownload = true;
            materialModel.PreviewPath = views[0];
            materialModel._Type = MaterialType.EFFECT;
            materialModel.SourceFileAddress = effectSetings[0];
            materialModel.DnldState = DownloadStates.已下载;
            materialModel.ElementModel = clientElem;
        }

        private static XElement LoadXml(string path)
        {
            // DTDs are ignored and no XmlResolver is set, so DTD references and external entities
            // are not fetched; the returned element is the document root.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                return XElement.Load(reader);
            }
        }
    }
}
