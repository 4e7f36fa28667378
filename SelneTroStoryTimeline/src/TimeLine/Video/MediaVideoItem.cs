using SelneTro.StoryTimeline.TimeLine.EnumType;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine.Video
{
    /// <summary>
    /// The sound separated from a video clip, on the back-video track under its clip (ParentID).
    /// Its Tag is its SeparationAudioClipContent.
    /// </summary>
    public class MediaVideoItem : AudioItemBase
    {
        private string videoImagePath;

        public MediaVideoItem()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x2B, 0x3A, 0x48));
        }

        public override TimeLineItemType TimeLineItemType
        {
            get { return TimeLineItemType.MediaVideo; }
        }

        /// <summary>
        /// Waveform image file.
        /// </summary>
        public string VideoImagePath
        {
            get { return videoImagePath; }
            set { videoImagePath = value; InvalidateVisual(); }
        }

        protected override string WaveImagePath
        {
            get { return videoImagePath; }
        }
    }
}
