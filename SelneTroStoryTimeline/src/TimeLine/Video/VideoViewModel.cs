using GalaSoft.MvvmLight;

namespace SelneTro.StoryTimeline.TimeLine.Video
{
    /// <summary>
    /// View model of an audio clip (music or separated sound).
    /// </summary>
    public class VideoViewModel : ObservableObject
    {
        private string imagePath;
        private string speedValue = string.Empty;
        private double sourceSpeed = 1;

        /// <summary>
        /// Waveform image file.
        /// </summary>
        public string ImagePath
        {
            get { return imagePath; }
            set { Set(ref imagePath, value); }
        }

        /// <summary>
        /// Engine speed parameter; empty at normal speed.
        /// </summary>
        public string SpeedValue
        {
            get { return speedValue; }
            set { Set(ref speedValue, value); }
        }

        public double SourceSpeed
        {
            get { return sourceSpeed; }
            set { Set(ref sourceSpeed, value); }
        }
    }
}
