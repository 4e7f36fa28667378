namespace SelneTro.Models.Model.EnumType
{
    public enum FileType
    {
        /// <summary>
        /// None is the default value, so an unset file type is distinct from every real kind.
        /// </summary>
        None,
        /// <summary>
        /// 视频类型：包括 mp4, wmv, mkv, mpeg, dv, h264
        /// </summary>
        composite,

        /// <summary>
        /// 音频
        /// </summary>
        audio,

        /// <summary>
        /// 图片（jpg, png, bmp）
        /// </summary>
        picture,

        /// <summary>
        /// Capitalised names written into Property.FileType as text.
        /// </summary>
        Audio,
        Null,
        Picture,
        Video
    }
}
