/*
 * Static helpers that load an XML file with XElement and pick elements or attributes through
 * XPath, mostly returning null when the file does not exist. Results come back as case-insensitive
 * string dictionaries, single tuples or elements. There is also an extension that searches an
 * XmlDocument node list with a predicate. No state is shared between calls; each method reloads
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System.Xml;


namespace SelneTro.Common.Utls
{
    public static class XmlUtil
    {

        /// <summary>
        /// get xml value
        /// </summary>
        /// <param name="path">xml path</param>
        /// <param name="xPath">xml element</param>
        public static List<Dictionary<string, string>> GetProprtyEntities(string path, string xPath = "element", bool isEffect = false)
        {
            if (!File.Exists(path))
                return null;

            // Errors from loading malformed XML or from an invalid XPath are not caught here and
            // reach the caller.
            IEnumerable<XElement> descendants =XElement.Load(path).XPathSelectElements(xPath);
            if (descendants == null || descendants.Count() == 0)
                return null;

            var list = new List<Dictionary<string, string>>();
            if (isEffect)
            {
                // Every match is merged into one dictionary keyed by its name attribute. For
                // example, name="Width" with text " 12 " followed by name="width" with text "14"
                // leaves a single entry whose value is "14", because keys ignore case and later
                // elements overwrite earlier ones.
                Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                foreach (var item in descendants)
                {
                    // Throws when a matched element has no name attribute.
                    dic[item.Attribute(XName.Get("name")).Value] = item.Value.Trim();
                }
                list.Add(dic);
            }
            else
            {
                foreach (var item in descendants)
                {
                    // Matches without attributes are skipped, so the returned list can be empty
                    // even though elements matched.
                    if (item.HasAttributes)
                    {
                        Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                        foreach (var attr in item.Attributes())
                        {
                            dic[attr.Name.LocalName] = attr.Value;
                        }
                        list.Add(dic);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 获取节点属性值
        /// </summary>
        public static Tuple<string, string> GetProperty(string path, string propertyName, string xPath = "")
        {
            if (!File.Exists(path))
                return null;
            var root = XElement.Load(path);
            // With no XPath, the attribute is read from the root element itself.
            if (string.IsNullOrEmpty(xPath))
            {
                XAttribute rootAttr = root.Attribute(XName.Get(propertyName));
                if (rootAttr == null)
                    return null;
                return Tuple.Create(propertyName, rootAttr.Value);
            }
            XElement node = root.XPathSelectElement(xPath);
            if (node == null)
                return null;
            XAttribute attr = node.Attribute(XName.Get(propertyName));
            if (attr == null)
                return null;
            return Tuple.Create(propertyName, attr.Value);
        }
        /// <summary>
        /// 获取节点
        /// </summary>
        public static XElement GetNodeByName(string xmlFile, string nodeName)
        {
            if (!File.Exists(xmlFile))
                return null;
            var xml= XElement.Load(xmlFile);
            try
            {
                // The name is prefixed with "//", so the first element with that name anywhere in
                // the document is returned. A name that forms an invalid XPath yields null, but a
                // load failure on the line above still throws.
                return xml.XPathSelectElement("//" + nodeName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获取需要save的节点
        /// </summary>
        /// <param name="path"></param>
        /// <param name="xPath"></param>
        public static Dictionary<string, string> GetNodeToDic(string path,string xPath= "//paths//property")
        {
            if (!File.Exists(path))
                return null;
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

            try
            {
                var xml = XElement.Load(path);
                IEnumerable<XElement> descendants = xml.XPathSelectElements(xPath);
                // Unlike GetProprtyEntities, no matches gives an empty dictionary, not null.
                if (descendants == null || descendants.Count() == 0)
                    return dic;
                foreach (var item in descendants)
                {
                    // An element without a name attribute throws here. The catch keeps the entries
                    // added before it, so the caller gets a partial dictionary.
                    dic[item.Attribute(XName.Get("name")).Value] = item.Value.Trim();
                }
            }
            catch (Exception)
            {

            }
            return dic;
        }

		/// <summary>
		/// Returns the first element accepted by the predicate, or null. The cast in the loop
		/// throws if the list holds non-element nodes such as text or comments.
		/// </summary>
		public static XmlNode SelectSingleNode(this XmlNodeList xmlNodeList,Func<XmlElement, bool> action)
        {
			foreach (XmlElement xmlNode in xmlNodeList)
			{
				if (action.Invoke(xmlNode))
				{
					return xmlNode;
				}
			}
            return null;
        }
    }
}
