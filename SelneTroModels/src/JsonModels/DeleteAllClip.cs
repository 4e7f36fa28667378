/*
 * Message content naming one track by TrackID, its only member.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    [DataContract]
    public class DeleteAllClip
    {
        [DataMember]
        public String TrackID { get; set; }
    }
}
