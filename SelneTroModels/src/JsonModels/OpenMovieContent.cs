/*
 * Message content for opening a movie: a profile string, a window ID, a width and height, and a
 * cache directory, each sent under its own name.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    [DataContract]
    public class OpenMovieContent
    {
        [DataMember]
        public String Profile { get; set; }
        [DataMember]
        public Int32 WindowID { get; set; }
        [DataMember]
        public Int32 Width { get; set; }
        [DataMember]
        public Int32 Height { get; set; }
        /// <summary>
        /// 缓存目录
        /// </summary>
        [DataMember]
        public String CachePath { get; set; }
    }
}
