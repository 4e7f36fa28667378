/*
 * Identifies a filter to delete by its filter ID, its track and its index.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    [DataContract]
    public class DeleteFilterContent
    {
        [DataMember]
        public string FilterID { get; set; }
        [DataMember]
        public String TrackID { get; set; }
        [DataMember]
        public Int32 Index { get; set; }

        /// <summary>
        /// A field with [DataMember], sent like the properties; it defaults to "2".
        /// </summary>
        [DataMember]
        public string Type = "2";
    }
}
