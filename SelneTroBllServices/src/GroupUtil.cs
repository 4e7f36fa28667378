/*
 * Builds, once per process, a map from each MaterialType name to a tree of groups read from that
 * type's XML file in the configs groups folder. The static constructor does the loading. Each
 * matched element with a name attribute becomes a GroupNode tagged with that file's MaterialType.
 * Its named child elements become sub-nodes, recursively. Types with no file get no entry in the
 * map.
 */
using SelneTro.Models;
using SelneTro.Models.Groups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using SelneTro.Common.Utls;
using System.IO;

namespace SelneTro.Bll.Services
{
    public static class GroupUtil
    {
        /// <summary>
        /// Keys are MaterialType names and lookups ignore case. After a load error the map is
        /// replaced by an empty dictionary with the default comparer.
        /// </summary>
        public static Dictionary<string,List<GroupNode>> TemplateSubGroup{ get; private set; }

        static GroupUtil()
        {
            InitGroup();
        }

        static void InitGroup()
        {
            try
            {
                TemplateSubGroup = new Dictionary<string, List<GroupNode>>(StringComparer.CurrentCultureIgnoreCase);
                string[] mTypes = Enum.GetNames(typeof(MaterialType));

                foreach (var item in mTypes)
                {
                    // A member named X is read from X.xml under AppPath, then ConfigsFolderName,
                    // then Groups.
                    string xmlPath = Path.Combine(PathUtils.AppPath, ConfigInfo.ConfigsFolderName, ConfigInfo.Groups, item+".xml");

                    if (File.Exists(xmlPath))
                    {
                        var root = XElement.Load(xmlPath);

                        // Only elements matched by /group become top-level nodes. Matches without
                        // a name attribute are skipped together with their children.
                        var mainGroupItems = root.XPathSelectElements("/group");
                        List<GroupNode> groups = new List<GroupNode>();
                        foreach (var node in mainGroupItems)
                        {
                            var AttrName = node.Attribute("name");
                            if (AttrName != null)
                            {
                                // The enum value is parsed from the same name that chose the file,
                                // so it matches a MaterialType member.
                                GroupNode model = new GroupNode { GroupName = AttrName.Value, MaterialType = (MaterialType)Enum.Parse(typeof(MaterialType), item) };
                                AddSubGroup(node, model);
                                groups.Add(model);
                            }
                        }

                        TemplateSubGroup[item] = groups;
                    }
                }
            }
            catch (Exception)
            {

                // An error in any file discards everything read so far, leaving an empty map
                // rather than a partial one.
                TemplateSubGroup = new Dictionary<string, List<GroupNode>>();
            }
           
            

           
        }

        static void AddSubGroup( XElement mainGroupItem, GroupNode model)
        {
            // Leaf elements end the recursion. The depth follows the XML nesting.
            if (!mainGroupItem.HasElements) return;
            var subGroupItems = mainGroupItem.Elements();

            if (subGroupItems != null && subGroupItems.Count() != 0)
            {
                // Elements() returns only child elements, so text and comment nodes in the group
                // files are ignored.
                foreach (XElement item in subGroupItems)
                {
                    var AttrName = item.Attribute("name");
                    if (AttrName != null)
                    {
                        // Sub-nodes inherit the top-level node's MaterialType. Unnamed children
                        // and everything beneath them are skipped.
                        GroupNode submodel = new GroupNode { GroupName = AttrName.Value, MaterialType =model.MaterialType };
                        model.SubGroupNodes.Add(submodel);
                        AddSubGroup(item, submodel);
                    }
                }
            }
        }
    }
}
