namespace SelneTro.Models.Model.EnumType
{
    /// <summary>
    /// First member is Playing, so a default PlayStatus reads as Playing, not Stop.
    /// </summary>
    public enum PlayStatus
    {
        Playing,
        Pause,
        Stop
    }
}
