/*
 * Resolves motion materials by reading an XML description stored in the material folder and
 * copying the effect name and its named properties onto the model. A missing file, effect element
 * or name attribute makes resolution fail. Everything else comes from the base repository.
 */
using SelneTro.Common.Utls;
using SelneTro.Common.Base;
using SelneTro.Models;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SelneTro.ElementsManager
{
    /// <summary>
    /// 动效仓库
    /// </summary>
    [System.Obsolete("请使用 SelneTro.ElementsManager.Repositories.MotionMaterialRepository")]
    public class MotionElementRepository : ElementRepository
    {
        /// <summary>
        /// 实现类型
        /// </summary>
        public override MaterialType Type => MaterialType.Motion;

        public MotionElementRepository(ILog in_logger) : base(in_logger)
        {

        }

        /// <summary>
        /// 解析素材资源
        /// </summary>
        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            // The path is stored before the existence check, so it stays set even when resolution
            // fails.
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");
            if (!File.Exists(materialModel.SourceFileAddress))
            {
                return false;
            }
            var xmlDoc = XElement.Load(materialModel.SourceFileAddress);
            // Only an effect element directly under the root counts. Example: <root><effect
            // name="Fade"><property name="speed"> 2 </property></effect></root> gives EffectName
            // Fade and EffectJson {speed: 2}.
            var ele_effect = xmlDoc.XPathSelectElement("effect");
            if (ele_effect == null)
            {
                return false;
            }
            var temp_atttribute = ele_effect.Attribute("name");
            if (temp_atttribute == null)
            {
                return false;
            }
            materialModel.EffectName = temp_atttribute.Value.Trim();
            var lists = ele_effect.XPathSelectElements("property");

            var dic = new Dictionary<string, string>();
            if (lists != null)
            {
                foreach (var item in lists)
                {
                    var att = item.Attribute("name");
                    if (att != null)
                    {
                        // Names and values are trimmed, and a repeated property name keeps the
                        // last value. Properties without a name attribute are ignored.
                        dic[att.Value.Trim()] = item.Value.Trim();
                    }
                }
            }
            materialModel.EffectJson = dic;
            return true;
        }
    }
}
