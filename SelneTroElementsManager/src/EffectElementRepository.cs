/*
 * Resolves effect materials from an XML file named after the display name. ProcessingElementExtra
 * reads the video effect type and duration from the element's Extra map, adds any resource path
 * keys it declares to this instance's keys list, and marks AR stickers. LoadEffect, which
 * ResolveMaterialResource calls, then reads the effect name and properties and turns the values of
 * some listed keys into absolute paths beside the XML file. The keys list only grows and is used
 * by every later load, so a key declared by one element also affects other elements' XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager.Entities;
using SelneTro.Models;
using SelneTro.Common.Base;
using SelneTro.Models.Model.EnumType;

namespace SelneTro.ElementsManager
{
    public class EffectElementRepository : ElementRepository
    {
        /// <summary>
        /// 视频特效类型
        /// </summary>
        private const string Extra_Path_VideoEffectType = "EffectType";
        /// <summary>
        /// 时长key
        /// </summary>
        private const string Extra_Path_DurationKey = "Duration";
        /// <summary>
        /// 声明需要替换资源对应key
        /// </summary>
        private const string Extra_Path_ResourcePathKey = "ResourcePathKey";

        public override MaterialType Type
        {

            get
            {
                return MaterialType.Effect;
            }
        }

        /// <summary>
        /// Property names whose values may be converted to absolute paths; ProcessingElementExtra
        /// fills this list and nothing clears it.
        /// </summary>
        private List<string> keys = new List<string>();
        public EffectElementRepository(ILog in_logger) : base(in_logger)
        {

        }


        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return LoadEffect(materialModel);
        }

        public override bool LoadEffect(MaterialModel materialModel)
        {
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");
            string effect_name = string.Empty;
            Dictionary<string, string> jsonName = LoadEffectXml(materialModel.SourceFileAddress, keys, ref effect_name);
            materialModel.EffectName = effect_name;
            materialModel.EffectJson = jsonName;
            // The preview reuses the thumbnail path. Success means the XML file exists, even if it
            // has no effect element.
            materialModel.PreviewPath = materialModel.ThumImagePath;
            return File.Exists(materialModel.SourceFileAddress);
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
                    // The name attribute is required on the effect element; otherwise Value throws
                    // NullReferenceException.
                    effect_name = effectNode.Attribute("name").Value.Trim();
                    foreach (var itemNode in effectNode.XPathSelectElements("property"))
                    {
                        var attribute = itemNode.Attribute("name");
                        if (attribute != null)
                        {
                            var itemKey = attribute.Value.Trim();
                            var itemVal = itemNode.Value.Trim();
                            // Only listed keys with a non-blank value are candidates, and of those
                            // only resource, parameterjson and imagepath are converted. Imagepath
                            // values starting with ResCache are kept as they are. Example:
                            // imagepath img\a.png read from C:\m\fx\fx.xml becomes
                            // C:\m\fx\img\a.png.
                            if (keys != null && keys.Contains(itemKey) && !string.IsNullOrWhiteSpace(itemVal))
                            {
                                //需要要将路径转化为绝对路径, 包含:imagepath, 替换图文用的的路径的key
                                //imagepath特殊处理
                                if (itemKey == "resource" || (itemKey == "imagepath"
                                    && itemVal.IndexOf(@"ResCache") != 0)
                                    || itemKey == "parameterjson")
                                {
                                    itemVal = Path.Combine(new FileInfo(xmlPath).Directory.FullName, itemVal);
                                }
                            }
                            // Duplicate property names throw ArgumentException from
                            // Dictionary.Add.
                            jsonName.Add(attribute.Value.Trim(), itemVal);
                        }
                    }
                }

            }
            return jsonName;
        }


        /// <summary>
        /// 拆分视频特效、滤镜、AR贴纸
        /// </summary>
        /// <param name="element"></param>
        /// <param name="materialModel"></param>
        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // Normal is the result whenever Extra is empty or holds no parsable EffectType.
            materialModel.VideoEffectType = VideoEffectType.Normal;
            LoadVideoEffectExtra(element, materialModel);
            // Declared path keys are merged into the shared list without duplicates, so they take
            // effect in later LoadEffect calls.
            List<string> itemKeys = GetPathKeys(element);
            if (itemKeys != null && itemKeys.Any())
            {
                foreach (var key in itemKeys)
                {
                    if (!keys.Contains(key))
                    {
                        keys.Add(key);
                    }
                }
            }
            // The English title of the element's category is compared, so AR is set whatever the
            // UI language; the comparison is exact and case-sensitive.
            var category = GetCategoryElements(ConfigContent.Categories, element.ID, out _);
            // A null category or a missing "en" title leaves EffectType as it was.
            if (category?.Titles != null && category.Titles.TryGetValue("en", out var enTitle) && enTitle.Trim().Equals("AR Stickers"))
            {
                materialModel.EffectType = EffectType.AR;
            }
            return true;
        }

        /// <summary>
        /// 拆分视频特效
        /// </summary>
        /// <param name="element"></param>
        /// <param name="materialModel"></param>
        private void LoadVideoEffectExtra(ElementEntity element, MaterialModel materialModel)
        {
            if (element?.Extra == null || element.Extra.Count <= 0)
            {
                return;
            }
            materialModel.VideoEffectType = VideoEffectType.Normal;
            // Enum.TryParse is case-sensitive here and also accepts numeric strings; a missing or
            // unparsable value keeps Normal.
            if (element.Extra.TryGetValue(Extra_Path_VideoEffectType, out object effectTypeObj) && Enum.TryParse(effectTypeObj.ToString(), out VideoEffectType effectType))
            {
                materialModel.VideoEffectType = effectType;
            }

            // Normal effects keep whatever Duration the model already has.
            if (materialModel.VideoEffectType == VideoEffectType.Normal)
            {
                return;
            }

            if (element.Extra.ContainsKey(Extra_Path_DurationKey))
            {
                materialModel.Duration = element.Extra[Extra_Path_DurationKey]?.ToString();
            }
        }


        private List<string> GetPathKeys(ElementEntity element)
        {
            if (element?.Extra?.Count > 0 && element.Extra.ContainsKey(Extra_Path_ResourcePathKey))
            {
                var obj = element.Extra[Extra_Path_ResourcePathKey];
                if (obj != null)
                {
                    // The value's string form must be a JSON array of strings, such as
                    // ["imagepath","resource"]; invalid JSON throws from JsonConvert.
                    return JsonConvert.DeserializeObject<List<string>>(obj.ToString());
                }
            }
            return null;
        }
    }
}
