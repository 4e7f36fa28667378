/*
 * Message content naming a source file and an output file, each sent under its own property name.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    [DataContract]
    public class AudioThumbContent
    {
        [DataMember(Name = "FileName")]
        public string FileName { get; set; }

        [DataMember(Name = "OutFile")]
        public string OutFile { get; set; }
    }
}
