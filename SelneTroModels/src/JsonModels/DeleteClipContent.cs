/*
 * Identifies a clip to delete by its track, its index and its clip ID.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    [DataContract]
    public class DeleteClipContent
    {
        [DataMember]
        public String TrackID { get; set; }
        [DataMember]
        public Int32 Index { get; set; }
        [DataMember]
        public string ClipID { get; set; }
        /// <summary>
        /// This is a public field, but it is still sent because it has [DataMember]; it defaults to
        /// "1".
        /// </summary>
        [DataMember]
        public string Type = "1";
    }
}
