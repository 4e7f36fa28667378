/*
 * Resolves transition materials from an XML file named after each material, turning the effect's
 * name, type and properties into model fields. Some properties hold file paths relative to the
 * XML; which ones is given per element by a JSON string array in its extras.
 * ProcessingElementExtra stores those keys in a shared list, and ResolveMaterialResource reads
 * that list, so it uses the keys of the element processed most recently.
 */
using SelneTro.ElementsManager.Entities;
using SelneTro.Common.Base;
using SelneTro.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SelneTro.ElementsManager
{
    [Obsolete("请使用 SelneTro.ElementsManager.Repositories.TransitionMaterialRepository")]
    public class TransitionElementRepository : ElementRepository
    {
        /// <summary>
        /// Extras key whose value is a JSON array of property names that should become full paths.
        /// </summary>
        private const string Extra_Path_Key = "ResourcePathKey";

        public override MaterialType Type
        {
            get
            {
                return MaterialType.Transition;
            }
        }

        /// <summary>
        /// Shared by all materials and refilled on every ProcessingElementExtra call, so its
        /// contents belong to the last element processed.
        /// </summary>
        private List<string> keys = new List<string>();

        public TransitionElementRepository(ILog in_logger) : base(in_logger)
        {
        }

        /// <summary>
        /// Returns false only when the XML is missing. Without an effect element the defaults stay
        /// in place: empty name, type "transition", and no properties. The thumbnail doubles as the
        /// preview.
        /// </summary>
        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");

            if (!File.Exists(materialModel.SourceFileAddress))
                return false;

            var effectName = string.Empty;
            var transitionType = "transition";
            var effectJson = LoadTransitionXml(materialModel.SourceFileAddress, keys, ref effectName, ref transitionType);

            materialModel.TransitionType = transitionType;
            materialModel.EffectName = effectName;
            materialModel.EffectJson = effectJson;
            materialModel.PreviewPath = materialModel.ThumImagePath;
            return true;
        }

        /// <summary>
        /// Once an effect element is present, its name and type attributes must exist or reading
        /// their values throws. Dictionary.Add throws on a repeated property name. Properties whose
        /// names are in keys are combined with the XML's folder: for C:\m\fade\fade.xml and value
        /// mask.png the result is C:\m\fade\mask.png, while a rooted value stays as it is.
        /// </summary>
        private Dictionary<string, string> LoadTransitionXml(string xmlPath, List<string> keys, ref string effect_name, ref string transition_type)
        {
            var effectJson = new Dictionary<string, string>();
            if (File.Exists(xmlPath))
            {
                var document = XElement.Load(xmlPath);

                var obj_effect = document.XPathSelectElement("effect");

                if (obj_effect != null)
                {
                    effect_name = obj_effect.Attribute("name").Value.Trim();
                    transition_type = obj_effect.Attribute("type").Value.Trim();

                    var effectPropertys = obj_effect.XPathSelectElements("property");

                    foreach (var effectProperty in effectPropertys)
                    {
                        var effectKey = effectProperty.Attribute("name");
                        if (effectKey != null)
                        {
                            string effectvalue = effectProperty.Value.Trim();
                            if (keys != null && keys.Contains(effectKey.Value.Trim()))
                            {
                                effectvalue = Path.Combine(new FileInfo(xmlPath).Directory.FullName, effectvalue);
                            }
                            effectJson.Add(effectKey.Value.Trim(), effectvalue);
                        }
                    }
                }
            }

            return effectJson;
        }

        /// <summary>
        /// Returns null when extras are absent or empty, lack the key, or hold null for it.
        /// Otherwise the value's string form must be a JSON string array such as
        /// ["mask","overlay"].
        /// </summary>
        private string[] GetReplacePathKeys(ElementEntity element)
        {
            if (element != null && element.Extra?.Count > 0)
            {
                if (element.Extra.ContainsKey(Extra_Path_Key))
                {
                    var obj = element.Extra[Extra_Path_Key];
                    if (obj != null)
                    {
                        return JsonConvert.DeserializeObject<string[]>(obj.ToString());
                    }
                }
            }
            return null;
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            var replacePathKeys = GetReplacePathKeys(element);

            // The list is cleared even when this element has no keys, so keys from the previous
            // element do not carry over; duplicates are skipped when adding.
            keys.Clear();

            if(replacePathKeys!=null)
            {
                foreach(var key in replacePathKeys)
                {
                    if(!keys.Contains(key))
                    {
                        keys.Add(key);
                    }
                }
            }

            return base.ProcessingElementExtra(element, materialModel);
        }
    }
}
