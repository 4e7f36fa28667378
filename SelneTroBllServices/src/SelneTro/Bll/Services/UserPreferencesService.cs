/*
 * Keeps a single preference, ShowAD, in a small XML file. The getter reads the file fresh on every
 * call and the setter rewrites the whole file.
 */
using SelneTro.Common.Utls;
using System;
using System.IO;
using System.Xml.Linq;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// User choices kept across runs in PathUtils.UserPreferencesCachePath.
    /// </summary>
    public static class UserPreferencesService
    {
        /// <summary>
        /// Whether the advertising window opens at start-up.
        /// </summary>
        public static bool ShowAD
        {
            get
            {
                try
                {
                    // A missing file, a missing element, any text other than "true" in any case,
                    // or a load error all give false.
                    if (!File.Exists(PathUtils.UserPreferencesCachePath))
                        return false;
                    var value = XDocument.Load(PathUtils.UserPreferencesCachePath).Root?.Element("ShowAD")?.Value;
                    return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                // Overwrites the file, so any other elements in it are lost. The bool is written
                // as "true" or "false", which the getter matches. Exceptions from Save are not
                // caught here.
                new XDocument(new XElement("UserPreferences", new XElement("ShowAD", value))).Save(PathUtils.UserPreferencesCachePath);
            }
        }
    }
}
