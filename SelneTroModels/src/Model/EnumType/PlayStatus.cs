namespace SelneTro.Models.Model.EnumType
{
    /// <summary>
    /// First member is Playing, so a default PlayStatus reads as Playing, not Stop.
    /// </summary>
    public enum PlayStatus
    {
        Playing,
        Pause,
        Stop,
        PlayCompleted,
        /// <summary>
        /// Other spellings of Playing, only compared.
        /// </summary>
        PLAYING = Playing,
        Play = Playing
    }
}
