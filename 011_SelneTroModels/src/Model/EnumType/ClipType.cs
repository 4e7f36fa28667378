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
        video
    }
}
