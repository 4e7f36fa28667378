namespace SelneTro.Models.Model.EnumType
{
    /// <summary>
    /// 轨类型
    /// </summary>
    public enum ClipType
    {
        /// <summary>
        /// Lowercase member names; keep them if names are converted to strings.
        /// </summary>
        composite,
        audio,
        video,
        /// <summary>
        /// Further clip kinds written into a clip's Type as text.
        /// </summary>
        Audio,
        AudioClip,
        Blank,
        Image,
        Other,
        Standard,
        Vedio,
        Video,
        _AUDIO_VOLUME,
        _VIDEO,
        commentary,
        转场
    }
}
