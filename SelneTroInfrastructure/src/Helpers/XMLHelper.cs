/*
 * Reads application configuration from XML: effect parameter lists, font style and animation
 * entries with their preview images, and video export settings. Effect lookups load the given file
 * on each call and filter effect elements by name, and XmlToDic flattens the matches into
 * name/value pairs. Font configuration is read with XmlDocument from a fixed file under the
 * application folder and split into two lists. Export settings go through a serializer from
 * SerializerFactory, with the fixed export path as the default file.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Model;
using SelneTro.Models.Model.Export;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SelneTro.Infrastructure.Helpers
{
    public class XMLHelper
    {
		//效果路径
		private static string _Path = "Configs\\Effect.xml";

		//转场模板路径
		public static Dictionary<string, List<MaterialModel>> templateDic = new Dictionary<string, List<MaterialModel>>();

		public static IEnumerable<XElement> GetXElement(string path, string name)
		{
			// A missing file gives null rather than an empty sequence; a relative path is resolved
			// against the current directory.
			if (!File.Exists(path))
			{
				return null;
			}
			// The file is loaded on every call, but the name filter is deferred and runs when the
			// caller enumerates; any effect element without a name attribute then throws.
			return XElement.Load(path).Elements("effect").Where(el => el.Attribute("name").Value == name);
		}

		public static Dictionary<string, string> XmlToDic(string path, string name)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			var xlist = GetXElement(path, name);
			if (xlist != null)
			{
				// Children of every matching effect are merged, keyed by their own name attribute:
				// <effect name="blur"><param name="radius">5</param></effect> gives {radius: 5},
				// and a repeated name throws from Dictionary.Add.
				xlist.Elements().ToList().ForEach(fe =>
				{
					dic.Add(fe.Attribute("name").Value, fe.Value);
				});
			}
			return dic;
		}

        /// <summary>
        /// 获取字体样式配置信息
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, List<FontConfigModel>> GetFontConfig()
        {
            Dictionary<string, List<FontConfigModel>> fontConfigs = new Dictionary<string, List<FontConfigModel>>();
            List<FontConfigModel> fontStyles = new List<FontConfigModel>();
            List<FontConfigModel> fontAnimations = new List<FontConfigModel>();

            XmlDocument doc = new XmlDocument();
            // Read from the application folder. A missing or malformed file throws.
            doc.Load(Path.Combine(PathUtils.AppPath, "Configs\\Font\\StyleAndAnimation.xml"));

            foreach (var item in doc.SelectNodes("StylesAndAnimations/Styles/Style"))
            {
                if (item is XmlElement)
                {
                    XmlElement xe = item as XmlElement;
                    FontConfigModel fontConfig = new FontConfigModel();
                    fontConfig.FunName = xe.GetAttribute("funName");
                    string styleName = xe.GetAttribute("name");
                    // Styles with a missing or empty name are dropped, since GetAttribute returns
                    // an empty string for an absent attribute; animations below are kept
                    // regardless of name.
                    if (!string.IsNullOrEmpty(styleName))
                    {
                        fontConfig.Name = styleName;
                        string imagePath = xe.GetAttribute("imagePath");

                        if (!string.IsNullOrEmpty(imagePath))
                        {
                            string styleImagePath = Path.Combine(PathUtils.AppPath, string.Format("Configs\\Font\\Styles\\{0}", imagePath));

                            if (File.Exists(styleImagePath))
                            {
                                // Image.FromFile keeps the file locked while the image is alive; a
                                // missing preview file is skipped without error.
                                fontConfig._Image = Image.FromFile(styleImagePath);
                            }
                        }

                        fontStyles.Add(fontConfig);
                    }
                }
            }

            foreach (var item in doc.SelectNodes("StylesAndAnimations/Animations/Animation"))
            {
                if (item is XmlElement)
                {
                    XmlElement xe = item as XmlElement;
                    FontConfigModel fontConfig = new FontConfigModel();
                    fontConfig.Name = xe.GetAttribute("name");
                    fontConfig.FunName = xe.GetAttribute("funName");
                    string imagePath = xe.GetAttribute("imagePath");

                    if (!string.IsNullOrEmpty(imagePath))
                    {
                        string animationtImagePath = Path.Combine(PathUtils.AppPath, string.Format("Configs\\Font\\Animations\\{0}", imagePath));

                        if (File.Exists(animationtImagePath))
                        {
                            fontConfig._Image = Image.FromFile(animationtImagePath);
                        }
                    }

                    fontAnimations.Add(fontConfig);
                }
            }

            // Both keys are present whenever loading succeeds, each possibly with an empty list.
            fontConfigs.Add("styles", fontStyles);
            fontConfigs.Add("animations", fontAnimations);

            return fontConfigs;
        }

        /// <summary>
        /// Anchored to the application path, like the font config above.
        /// </summary>
        private static string _ExportConfigPath = Path.Combine(PathUtils.AppPath, @"Configs\Export\ExportConfig.xml");

        /// <summary>
        /// 获取视频导出配置信息
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static ExportConfig GetExportConfig(ILog in_logger)
        {
            // Without a serializer from the factory this returns null; otherwise the result is
            // whatever DeSerialize produces for the fixed export path.
            ISerializer _serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XML, in_logger);

            if (_serializer == null)
            {
                return null;
            }          

            return _serializer.DeSerialize<ExportConfig>(_ExportConfigPath);
        }

        /// <summary>
        /// 获取视频导出配置信息
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static ExportConfig GetExportConfig(ILog in_logger,string exportConfigFile)
        {
            ExportConfig exportConfig = null;
            ISerializer _serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XML, in_logger);

            if (_serializer != null)
            {
                // File.Exists is false for a null, empty or missing path, so any of them falls
                // back to the default export file.
                string importFile = File.Exists(exportConfigFile) ? exportConfigFile : _ExportConfigPath;
                exportConfig = _serializer.DeSerialize<ExportConfig>(importFile);
            }

            return exportConfig;
        }
    }
}
