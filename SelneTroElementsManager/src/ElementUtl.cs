using System.IO;
using System.Linq;

namespace SelneTro.ElementsManager
{
    public static class ElementUtl
    {
        /// <summary>
        /// True when the element's material folder exists and holds its files.
        /// </summary>
        public static bool IsDownloadOfElement(string materialPath)
        {
            return !string.IsNullOrEmpty(materialPath) && Directory.Exists(materialPath)
                && Directory.EnumerateFileSystemEntries(materialPath).Any();
        }
    }
}
