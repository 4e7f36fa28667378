namespace SelneTro.Common.Utls
{
    /// <summary>
    /// Folder names under the application folder: AppPath\Configs\Groups\&lt;MaterialType&gt;.xml.
    /// </summary>
    public static class ConfigInfo
    {
        public static string ConfigsFolderName = "Configs";

        public static string Groups = "Groups";
    }
}
