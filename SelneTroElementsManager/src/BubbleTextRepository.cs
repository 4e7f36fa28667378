/*
 * Resolves a bubble-text material from the XML file named after its display name. LoadEffectXml
 * reads the effect element's name, type and named properties. ResolveMaterialResource copies these
 * into the model and takes width and height from the properties; for video-type effects it also
 * takes a frame length and sets looping. SourceFileAddress starts as the XML path, then becomes
 * the effect's .webm or .png media path, which is also the preview. Success means a non-empty
 * effect name was read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using SelneTro.ElementsManager.Entities;
using SelneTro.Models;
using SelneTro.Common.Base;
using SelneTro.Models.Model.EnumType;

namespace SelneTro.ElementsManager
{
    class BubbleTextRepository : ElementRepository
    {
        public override MaterialType Type
        {
            get
            {
                return MaterialType.BubbleText;
            }
        }

        public BubbleTextRepository(ILog in_logger) : base(in_logger) { }


        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");
            string effect_name = string.Empty;
            string effect_type = string.Empty;
            if (File.Exists(materialModel.SourceFileAddress))
            {
                // root is the effect element, or null when none exists. In that case effect_type
                // stays empty, so the video branch below never touches it.
                var list = LoadEffectXml(materialModel.SourceFileAddress, ref effect_name, ref effect_type, out var root);
                materialModel.EffectName = effect_name;
                materialModel.EffectJson = list;
                // A missing or non-numeric "width" or "height" property leaves 0.
                list.TryGetValue("width", out var widthText);
                int.TryParse(widthText, out int width);
                materialModel.Width = width;
                list.TryGetValue("height", out var heightText);
                int.TryParse(heightText, out int height);
                materialModel.Height = height;
                if (effect_type == ClipType.Video.ToString())
                {
                    // The length attribute must exist on the effect element, or Value throws; a
                    // non-numeric value leaves 0.
                    int.TryParse(root.Attribute("length").Value.Trim(), out int length);
                    materialModel.FpsLength = length;
                    materialModel.Loop = true;
                }
            }
            // Example: effect name "pop" with type Video gives MaterialPath/pop.webm, and any
            // other type gives pop.png. With no XML file the name stays empty and the path is just
            // ".png" inside MaterialPath.
            if (effect_type == ClipType.Video.ToString())
            {
                materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, effect_name + ".webm");
            }
            else
            {
                materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, effect_name + ".png");
            }
            materialModel.PreviewPath = materialModel.SourceFileAddress;
            if (string.IsNullOrEmpty(materialModel.MaterialDownLoadUrl))
            {
                materialModel.ThumImagePath = Path.Combine(materialModel.MaterialPath, "thumbnail.png");
            }
            return !string.IsNullOrEmpty(materialModel.EffectName);
        }

        /// <summary>
        /// 加载effect xml
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <param name="effect_name"></param>
        /// <param name="effect_type"></param>
        /// <returns></returns>
        private Dictionary<string, string> LoadEffectXml(string xmlPath, ref string effect_name, ref string effect_type, out XElement effectNode)
        {
            effectNode = null;
            Dictionary<string, string> jsonDictionary = new Dictionary<string, string>();
            if (!File.Exists(xmlPath))
            {
                return jsonDictionary;
            }
            var doc = XElement.Load(xmlPath);
            // The path is relative to the loaded root, so it matches an effect element that is a
            // direct child of the root, not the root itself.
            effectNode = doc.XPathSelectElement("effect");
            if (effectNode == null)
            {
                return jsonDictionary;
            }
            // Both the name and type attributes are required; if either is missing, Value throws
            // NullReferenceException.
            effect_name = effectNode.Attribute("name").Value.Trim();
            effect_type = effectNode.Attribute("type").Value.Trim();
            foreach (var itemNode in effectNode.XPathSelectElements("property"))
            {
                var attribute = itemNode.Attribute("name");
                if (attribute != null)
                {
                    var itemVal = itemNode.Value.Trim();
                    // Duplicate property names throw ArgumentException from Dictionary.Add;
                    // properties without a name attribute are skipped.
                    jsonDictionary.Add(attribute.Value.Trim(), itemVal);
                }
            }
            return jsonDictionary;
        }
    }
}
