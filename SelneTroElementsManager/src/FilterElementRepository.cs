/*
 * Resolves filter materials from an XML file named after the display name, like the effect
 * repository but with a simpler path rule. ProcessingElementExtra adds the path keys an element
 * declares to this instance's shared keys list, then defers to the base class.
 * ResolveMaterialResource then loads the effect name and properties, making every listed key's
 * value absolute relative to the XML file's folder. Success means a non-empty effect name was
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using SelneTro.ElementsManager.Entities;
using SelneTro.Models;
using SelneTro.Common.Base;


namespace SelneTro.ElementsManager
{
    [Obsolete("请使用 SelneTro.ElementsManager.Repositories.EffectMaterialRepository")]
    public class FilterElementRepository : ElementRepository
    {
        private const string Extra_Path_Key = "ResourcePathKey";

        public override MaterialType Type
        {
            get
            {
                return MaterialType.Filter;
            }
        }

        /// <summary>
        /// Shared by every element this instance processes; keys are added but never removed.
        /// </summary>
        private List<string> keys = new List<string>();
        public FilterElementRepository(ILog in_logger) : base(in_logger)
        {

        }

        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");
            string effect_name = string.Empty;
            Dictionary<string, string> jsonName = LoadEffectXml(materialModel.SourceFileAddress, keys, ref effect_name);
            materialModel.EffectName = effect_name;
            materialModel.EffectJson = jsonName;
            materialModel.PreviewPath = materialModel.ThumImagePath;
            // A missing XML file or a missing effect element leaves the name empty, so this
            // returns false.
            return !string.IsNullOrEmpty(materialModel.EffectName);
        }

        /// <summary>
        /// 加载effect xml
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <param name="effect_name"></param>
        /// <returns></returns>
        private Dictionary<string, string> LoadEffectXml(string xmlPath, List<string> keys, ref string effect_name)
        {
            Dictionary<string, string> jsonName = new Dictionary<string, string>();
            if (File.Exists(xmlPath))
            {
                var doc = XElement.Load(xmlPath);
                var effectNode = doc.XPathSelectElement("effect");
                if (effectNode != null)
                {
                    effect_name = effectNode.Attribute("name").Value.Trim();
                    foreach (var itemNode in effectNode.XPathSelectElements("property"))
                    {
                        var attribute = itemNode.Attribute("name");
                        if (attribute != null)
                        {
                            var itemVal = itemNode.Value.Trim();
                            // Unlike the effect repository, every listed key is converted, blank
                            // values included. An empty value becomes the XML folder itself, and
                            // Path.Combine returns a rooted value unchanged.
                            if (keys != null && keys.Contains(attribute.Value.Trim()))
                            {
                                //需要要将路径转化为绝对路径, 包含:imagepath, 替换图文用的的路径的key
                                itemVal = Path.Combine(new FileInfo(xmlPath).Directory.FullName, itemVal);
                            }
                            // Duplicate property names throw ArgumentException; properties without
                            // a name attribute are skipped.
                            jsonName.Add(attribute.Value.Trim(), itemVal);
                        }
                    }
                }

            }
            return jsonName;
        }

        /// <summary>
        /// 得到需要处理成绝对路径的key, 一般是图片和视频素材
        /// </summary>
        /// <returns></returns>
        private string[] GetReplacePathKeys(ElementEntity element)
        {
            if (element?.Extra?.Count > 0 && element.Extra.ContainsKey(Extra_Path_Key))
            {
                var obj = element.Extra[Extra_Path_Key];
                if (obj != null)
                {
                    // Expects a JSON array of strings in the value's string form; invalid JSON
                    // throws.
                    return JsonConvert.DeserializeObject<string[]>(obj.ToString());
                }
            }
            return null;
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // Keys are merged before the base call, so they apply to later ResolveMaterialResource
            // calls on this instance.
            string[] itemKeys = GetReplacePathKeys(element);
            if (itemKeys != null)
            {
                foreach (var key in itemKeys)
                {
                    if (!keys.Contains(key))
                    {
                        keys.Add(key);
                    }
                }
            }

            return base.ProcessingElementExtra(element, materialModel);
        }
    }
}
