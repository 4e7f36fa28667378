/*
 * Message content carrying one log directory path, sent as LogPath.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    [DataContract]
    public class LOGDirectoryContent
    {
        [DataMember]
        public String LogPath { get; set; }
    }
}
