/*
 * Reads text templates into MaterialModel entries. Each template is a folder holding an XML
 * description plus its video, HTML pages and picture. LoadSingleMaterial accepts a folder only if
 * it contains an XML file, and keeps the model only if ReLoadSingleMaterial found an effect name.
 * ReLoadSingleMaterial takes names, paths, type and properties from the first XML file and the
 * frame range from its in and out attributes. A .property file beside them can override the
 * length.
 */
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Model;
using SelneTro.Models.Model.ResourceUpdateModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Text templates: one folder per item with &lt;name&gt;.xml (&lt;effect name textType in
    /// out&gt; with &lt;property name&gt; children), &lt;name&gt;.webm, play/edit/fullscreen.html,
    /// a *.png/*.jpg picture and optionally &lt;name&gt;.property (PropertiesInfo JSON).
    /// </summary>
    public class TextLoader : IMaterialLoader
    {
        private readonly ISerializer _serilizer = SerializerFactory.GetSerilizer(SerializerProviderType.Json);

        public string MaterialTypeName
        {
            get { return MaterialType.Text.ToString(); }
        }

        public IEnumerable<MaterialModel> LoadMultipleMaterial(string folderPath)
        {
            if (!Directory.Exists(folderPath))
                yield break;
            // Every subfolder at any depth is tried. Folders without an XML file give null and are
            // skipped.
            foreach (string dir in Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories))
            {
                MaterialModel model = LoadSingleMaterial(dir);
                if (model != null)
                    yield return model;
            }
        }

        public IEnumerable<MaterialModel> LoadMultipleMaterial(List<ClientCategoryFile> clientCates)
        {
            if (clientCates == null)
                yield break;
            foreach (ClientCategoryFile cateElem in clientCates)
            {
                if (cateElem == null)
                    continue;
                string catePath = cateElem.IsOldResource ? Path.Combine(PathUtils.ConfigAppPath, cateElem.RelativePath.Replace('/', '\\')) : cateElem.CatePath;
                MaterialModel model = LoadSingleMaterial(catePath, cateElem);
                if (model != null)
                    yield return model;
            }
        }

        public MaterialModel LoadSingleMaterial(string singlePath, ClientCategoryFile clientElem = null)
        {
            if (!Directory.Exists(singlePath) || !Directory.GetFiles(singlePath, "*.xml").Any())
                return null;
            // Category is the name of the folder that contains the template folder.
            var model = new MaterialModel()
            {
                ElementModel = clientElem,
                Category = Directory.GetParent(singlePath).Name
            };
            ReLoadSingleMaterial(model, singlePath);
            return string.IsNullOrEmpty(model.EffectName) ? null : model;
        }

        public void ReLoadSingleMaterial(MaterialModel materialModel, string singlePath)
        {
            // When there are several XML files, the first one GetFiles returns is used.
            string xmlFile = Directory.Exists(singlePath) ? Directory.GetFiles(singlePath, "*.xml").FirstOrDefault() : null;
            if (xmlFile == null)
                return;
            // The XPath "effect" selects a child of the loaded root element, so a root element
            // named effect is not matched.
            XElement effect = XElement.Load(xmlFile).XPathSelectElement("effect");
            string effectName = effect?.Attribute("name")?.Value.Trim();
            if (string.IsNullOrEmpty(effectName))
                return;

            string name = Path.GetFileNameWithoutExtension(xmlFile);
            var effectJson = new Dictionary<string, string>();
            foreach (XElement prop in effect.XPathSelectElements("property"))
            {
                var key = prop.Attribute("name");
                if (key != null)
                    effectJson[key.Value.Trim()] = prop.Value.Trim();
            }

            // The ID is the MD5 of the template folder path.
            materialModel.ID = MD5Utl.GetMD5String(singlePath);
            materialModel.DisplayName = name;
            materialModel.MaterialPath = singlePath;
            materialModel.SourceFileAddress = xmlFile;
            materialModel.EffectName = effectName;
            materialModel.EffectJson = effectJson;
            materialModel.TextType = effect.Attribute("textType")?.Value.Trim() ?? string.Empty;
            materialModel.TextVideoPath = Path.Combine(singlePath, name + ".webm");
            // The preview is the file named by the "resource" property, relative to the folder, or
            // else <name>.webm. For example, resource p.mp4 in folder T gives T\p.mp4.
            materialModel.PreviewPath = effectJson.ContainsKey("resource") ? Path.Combine(singlePath, effectJson["resource"]) : materialModel.TextVideoPath;
            materialModel.PlayUrl = Path.Combine(singlePath, "play.html");
            materialModel.EditUrl = Path.Combine(singlePath, "edit.html");
            materialModel.FullScreenUrl = Path.Combine(singlePath, "fullscreen.html");
            // The thumbnail is the first *.png, or the first *.jpg when there is no png, and null
            // when there is neither.
            materialModel.ThumImagePath = Directory.GetFiles(singlePath, "*.png").Concat(Directory.GetFiles(singlePath, "*.jpg")).FirstOrDefault();
            materialModel._Type = MaterialType.Text;
            materialModel.IsDownload = true;
            materialModel.DnldState = DownloadStates.已下载;

            int inVal, outVal;
            // Example: in 0 and out 149 give In 0 and FpsLength 150, because out is inclusive. If
            // either attribute is missing or not an integer, In and FpsLength keep their values.
            if (int.TryParse(effect.Attribute("in")?.Value, out inVal) && int.TryParse(effect.Attribute("out")?.Value, out outVal))
            {
                materialModel.In = inVal;
                materialModel.FpsLength = outVal - inVal + 1;
            }
            string propFile = Path.Combine(singlePath, name + ".property");
            if (File.Exists(propFile))
            {
                var properties = _serilizer?.DeSerialize<PropertiesInfo>(propFile);
                // Video properties replace the in/out length and set Duration. Unlike MusicLoader,
                // the engine is never asked when the file is missing.
                if (properties?.Video != null)
                {
                    materialModel.FpsLength = properties.Video.Length;
                    materialModel.Duration = properties.Video.Time;
                }
            }
        }
    }
}
