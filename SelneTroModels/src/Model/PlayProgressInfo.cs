/*
 * Payload of IPlay.OnPlayProgressChanged: a position, an IsPure flag, and current and total frames
 * and times.
 */
namespace SelneTro.Models.Model
{
    public class PlayProgressInfo
    {
        public int Position { get; set; }
        public bool IsPure { get; set; }
        public int CurrentFrameNo { get; set; }
        public string CurrentTimeStr { get; set; }
        public int TotalFrameNo { get; set; }
        public string TotalTimeStr { get; set; }
    }
}
