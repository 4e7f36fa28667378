namespace SelneTro.Models.Model
{
    /// <summary>
    /// A pan-and-zoom preset of the presets xml.
    /// </summary>
    public class PanAndZoomItem
    {
        public string name { get; set; }
        public string ToolTip { get; set; }
        public string ImgFile { get; set; }
        public string EnumStr { get; set; }
    }
}
