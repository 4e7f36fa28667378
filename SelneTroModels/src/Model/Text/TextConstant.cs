namespace SelneTro.Models.Model.Text
{
    /// <summary>
    /// Values of a text element's textType attribute.
    /// </summary>
    public static class TextConstant
    {
        public const string _VideoHead = "VideoHead";
        public const string _VideoTail = "VideoTail";
        public const string _TextTemplate = "TextTemplate";
    }
}
