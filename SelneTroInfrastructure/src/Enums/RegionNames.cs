namespace SelneTro.Infrastructure.Enums
{
    /// <summary>
    /// Names of the shell's regions a view can be shown in.
    /// </summary>
    public static class RegionNames
    {
        public const string MainRegion = "MainRegion";
        public const string EditRegion = "EditRegion";
        public const string TextEditRegion = "TextEditRegion";
        public const string PlayerRegion = "PlayerRegion";
        public const string PreviewRegion = "PreviewRegion";
        public const string TimeLineRegion = "TimeLineRegion";
        /// <summary>
        /// The view is not shown in a region.
        /// </summary>
        public const string None = "None";
    }
}
