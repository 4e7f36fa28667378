/*
 * Reads pan-and-zoom presets from an XML file into a static, case-insensitive cache. The cache is
 * keyed by the name of each child of the root and holds one PanAndZoomItem per grandchild element.
 * LoadCache fills the cache only while it is empty. GetDataCache loads and then returns that same
 * dictionary instance. ClearCache empties it so the next call reads the file again.
 */
using SelneTro.Common.Utls;
using SelneTro.Models.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SelneTro.Bll.Services
{
    public static class PanAndZoomService
    {
        public static Dictionary<string, List<PanAndZoomItem>> GetDataCache(string configFile = null)
        {
            LoadCache(configFile);

            return m_dataCache;
        }

        public static void LoadCache(string configFile = null)
        {
            // Once anything is cached, later calls return at once and ignore configFile, so a
            // different file only takes effect after ClearCache.
            if (m_dataCache.Count != 0)
                return;

            if (String.IsNullOrEmpty(configFile))
                configFile = Path.Combine(PathUtils.AppPath, @"Configs\PanAndZoom\PanAndZoom.xml");

            // Image paths in the file are resolved against the config file's folder.
            string folder = Directory.GetParent(configFile).FullName;

            if (!File.Exists(configFile))
                return;

            try
            {
                XElement root = XElement.Load(configFile);

                if (root == null)
                    return;

                foreach (var rType in root.Elements())
                {
                    var temp = new List<PanAndZoomItem>();

                    // Each category gets an entry even with no children, so an empty section
                    // appears as an empty list. A repeated category name replaces the earlier
                    // list.
                    m_dataCache[rType.Name.LocalName] = temp;

                    if (!rType.HasElements)
                        continue;

                    foreach (var eType in rType.Elements())
                    {
                        var item = DealWithOneNode(eType, folder);
                        if (item != null)
                            temp.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Load errors are rethrown, but categories added before the failure stay cached.
                // Because the cache is then non-empty, the next LoadCache will not retry.
                throw ex;
            }

        }

        static PanAndZoomItem DealWithOneNode(XElement node, string baseDir)
        {
            var temp = new PanAndZoomItem();
            try
            {
                // A node missing the name, tootip, img or enumStr attribute throws here, so the
                // item becomes null and is skipped. The tooltip comes from the attribute named
                // tootip.
                temp.name = node.Attribute("name").Value;
                temp.ToolTip = node.Attribute("tootip").Value;
                temp.ImgFile = Path.Combine(baseDir, node.Attribute("img").Value);
                temp.EnumStr = node.Attribute("enumStr").Value;
            }
            catch (Exception)
            {
                temp = null;
            }

            return temp;
        }

        public static void ClearCache()
        {
            m_dataCache.Clear();
        }

        static Dictionary<string, List<PanAndZoomItem>> m_dataCache = new Dictionary<string, List<PanAndZoomItem>>(StringComparer.CurrentCultureIgnoreCase);
    }
}
