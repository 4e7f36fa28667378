using System;

namespace SelneTro.Models.Model
{
    /// <summary>
    /// Media properties as the engine answers GetInfo and as the &lt;name&gt;.property files hold them (JSON).
    /// </summary>
    [Serializable]
    public class PropertiesInfo
    {
        public VideoProperty Video { get; set; }
        public AudioProperty Audio { get; set; }
        public PictureProperty Picture { get; set; }
    }

    [Serializable]
    public class VideoProperty
    {
        /// <summary>
        /// Length in frames.
        /// </summary>
        public int Length { get; set; }
        public double FrameRate { get; set; }
        public string Time { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string CodecName { get; set; }
    }

    [Serializable]
    public class AudioProperty
    {
        /// <summary>
        /// Length in frames.
        /// </summary>
        public int Length { get; set; }
        public string Time { get; set; }
    }

    [Serializable]
    public class PictureProperty
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
