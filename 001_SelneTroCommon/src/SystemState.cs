namespace SelneTro.Common
{
    public static class SystemState
    {
        public static bool IsExporting { get; set; }
    }
}
