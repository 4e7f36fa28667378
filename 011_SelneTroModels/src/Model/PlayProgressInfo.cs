namespace SelneTro.Models.Model
{
    /// <summary>
    /// Payload of IPlay.OnPlayProgressChanged.
    /// </summary>
    public class PlayProgressInfo
    {
        /// <summary>
        /// Frame position being reported.
        /// </summary>
        public int Position { get; set; }
        public bool IsPure { get; set; }
    }
}
