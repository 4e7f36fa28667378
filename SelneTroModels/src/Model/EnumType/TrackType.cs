namespace SelneTro.Models.Model.EnumType
{
    /// <summary>
    /// 轨类型
    /// </summary>
    public enum TrackType
    {
        /// <summary>
        /// video and audio
        /// </summary>
        composite,
        /// <summary>
        /// Unlike ClipType, this also separates video-only from audio-only tracks.
        /// </summary>
        video_only,
        audio_only,
        audio,
        /// <summary>
        /// Spellings the callers give when they add a video track.
        /// </summary>
        V,
        video
    }
}
