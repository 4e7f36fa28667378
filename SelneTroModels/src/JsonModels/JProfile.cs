/*
 * Frame width, height and rate sent with a clip; SubClip starts with 1280, 720 and 25.0.
 */
using System;
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    [DataContract]
    public class JProfile
    {
        [DataMember]
        public int Width { get; set; }
        [DataMember]
        public int Height { get; set; }
        [DataMember]
        public double FrameRate { get; set; }
    }
}
