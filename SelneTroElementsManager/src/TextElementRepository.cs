/*
 * Fills in text material details from files in each material's folder. ResolveMaterialResource
 * requires a .webm and an .xml named after DisplayName, reads the effect name, text type and
 * properties from the XML, then branches: video head and tail types get their preview video and
 * timing from a .property JSON file or from probing the video, and text templates get size and
 * frame range from the effect data. A "resource" entry in config extras, read in
 * ProcessingConfigExtra, moves where head/tail preview videos are looked up.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager.Entities;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Model;
using SelneTro.Models.Model.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SelneTro.ElementsManager
{
    [Obsolete("请使用 SelneTro.ElementsManager.Repositories.TextMaterialRepository")]
    public class TextElementRepository : ElementRepository
    {
        /// <summary>
        /// Folder for head/tail preview videos, relative to PathUtils.AppPath; stays null until
        /// config extras supply one.
        /// </summary>
        private string _textResourcePath;

        private ISerializer _serilizer;
        /// <summary>
        /// Probes a video file for its properties when no .property file exists.
        /// </summary>
        private IFileOpration m_fileOpration;

        public override MaterialType Type
        {
            get
            {
                return MaterialType.Text;
            }
        }

        public TextElementRepository(ILog in_logger, IFileOpration in_fileOpration) : base(in_logger)
        {
            m_fileOpration = in_fileOpration;
            _serilizer = SerializerFactory.GetSerilizer(SerializerProviderType.JSON, in_logger);
        }

        /// <summary>
        /// Returns false if the .webm, the effect element, its name attribute or a head/tail
        /// preview video is missing. The .xml is not checked beforehand, so XElement.Load throws
        /// rather than returning false when it is absent.
        /// </summary>
        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            var file = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".webm");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return false;
            // The HTML page paths are only built by name and never checked for existence.
            materialModel.TextVideoPath = file;
            materialModel.PlayUrl = Path.Combine(materialModel.MaterialPath, "play.html");
            materialModel.EditUrl = Path.Combine(materialModel.MaterialPath, "edit.html");
            materialModel.FullScreenUrl = Path.Combine(materialModel.MaterialPath, "fullscreen.html");

            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");

            XElement document = XElement.Load(materialModel.SourceFileAddress);
            // Searches only the root's direct children for the effect element.
            XElement effect = document.XPathSelectElement("effect");

            if (effect == null)
                return false;
            var effectName = effect.Attribute("name");
            if (effectName == null)
                return false;
            materialModel.EffectName = effectName.Value.Trim();

            var qrTextType = effect.Attribute("textType");
            if (qrTextType != null)
            {
                materialModel.TextType = qrTextType.Value.Trim();
            }
            var effectPropertys = effect.XPathSelectElements("property");
            var effectProsDict = new Dictionary<string, string>();
            if (effectPropertys != null)
            {
                foreach (var effectProperty in effectPropertys)
                {
                    var effectKey = effectProperty.Attribute("name");
                    if (effectKey != null)
                    {
                        // The indexer means a repeated property name keeps its last value instead
                        // of throwing.
                        effectProsDict[effectKey.Value.Trim()] = effectProperty.Value.Trim();
                    }
                }
            }

            materialModel.EffectJson = effectProsDict;

            // Head and tail types are compared case-insensitively, whereas HandelTemplateText
            // compares the template type with case-sensitive Equals.
            if (materialModel.TextType.Equals(TextConstant._VideoHead, StringComparison.OrdinalIgnoreCase) || materialModel.TextType.Equals(TextConstant._VideoTail, StringComparison.OrdinalIgnoreCase))
            {
                //视频头/视频尾  处理视频信息
                var previewFile = Path.Combine(materialModel.MaterialPath, "resource", materialModel.DisplayName + ".webm");

                // A configured resource folder replaces the default resource subfolder under
                // MaterialPath.
                if (!string.IsNullOrWhiteSpace(_textResourcePath))
                {
                    previewFile = Path.Combine(PathUtils.AppPath, _textResourcePath, materialModel.DisplayName + ".webm");
                }

                if (!File.Exists(previewFile))
                    return false;

                var propertyPath = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".property");

                PropertiesInfo properties = null;
                // A saved .property JSON file takes precedence over probing the video, which skips
                // reading the media file.
                if (File.Exists(propertyPath))
                {
                    properties = _serilizer.DeSerialize<PropertiesInfo>(propertyPath);
                }
                else
                {
                    properties = m_fileOpration.GetProperties(previewFile, "");
                }
                materialModel.FpsLength = properties.Video.Length;
                materialModel.Fps = properties.Video.FrameRate/*fps*/;
                materialModel.Duration = properties.Video.Time/*totalSenconds*/;
                materialModel.PreviewPath = previewFile;
                // BarFile only flags whether audio exists: "NoEmpty" when Audio is set, empty
                // otherwise.
                materialModel.BarFile = properties.Audio == null ? string.Empty : "NoEmpty";
            }
            else
            {
                HandelTemplateText(materialModel, effect);
            }

            return true;
        }

        /// <summary>
        /// Applies only to the text template type. When a "resource" property exists, "width" and
        /// "height" must also exist and parse as integers, or an exception is thrown. The effect
        /// element must also carry numeric "in" and "out" attributes.
        /// </summary>
        private void HandelTemplateText(MaterialModel materialModel, XElement effect)
        {
            if(materialModel.TextType.Equals(TextConstant._TextTemplate))
            {
                if(materialModel.EffectJson.ContainsKey("resource"))
                {
                    var previewFile = Path.Combine(materialModel.MaterialPath, materialModel.EffectJson["resource"]);
                    materialModel.PreviewPath = previewFile;
                    materialModel.Width = int.Parse(materialModel.EffectJson["width"]);
                    materialModel.Height = int.Parse(materialModel.EffectJson["height"]);
                }
                materialModel.In = int.Parse(effect.Attribute("in").Value.ToString());
                // The frame range includes both ends: in 10 and out 59 give a length of 50.
                materialModel.FpsLength = int.Parse(effect.Attribute("out").Value.ToString()) - materialModel.In + 1;
            }
        }

        /// <summary>
        /// Reads the first extra whose key is "resource", ignoring case, before the base processing
        /// runs.
        /// </summary>
        protected override void ProcessingConfigExtra()
        {
            var extraItem = ConfigContent.Extra.FirstOrDefault(t => t.Key.Equals("resource", StringComparison.OrdinalIgnoreCase));
            // A null value leaves the previously stored folder unchanged.
            if (extraItem.Value != null)
            {
                _textResourcePath = extraItem.Value.ToString();
            }
            base.ProcessingConfigExtra();
        }
    }
}
