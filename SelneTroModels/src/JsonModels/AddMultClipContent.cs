/*
 * Composite clip built from a list of sub clips. Every new instance starts with ID "producer0",
 * Type "composite" and MltService "webvfx", overwriting the GUID that ContentBase assigned.
 * SubClip reuses the clip model but renames members on the contract: ID is sent as "Name", and
 * TrackIn and TrackOut as "Start" and "End".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    [DataContract]
    public class AddMultClipContent : AddClipContent
    {
        [DataContract]
        [Serializable]
        public class SubClip : AddClipContent
        {
            [DataMember(Name = "Name")]
            public new string ID
            {
                // Reads and writes base.ID, so the value under "Name" is the same as the inherited
                // ID.
                get { return base.ID; }
                set { base.ID = value; }
            }
            /// <summary>
            /// 资源消息的类型
            /// </summary>
            [DataMember]
            public string Type { get; set; }
            [DataMember]
            public JProfile Profile { get; set; }
            [DataMember(Name="Start")]
            public string TrackIn { get; set; }
            [DataMember(Name="End")]
            public string TrackOut { get; set; }

            public SubClip()
            {
                // Each sub clip starts at 1280 by 720 and 25.0 frames per second until a caller
                // replaces Profile.
                this.Profile=new JProfile(){Width=1280,Height=720,FrameRate=25.0};
            }
        }

        [DataMember]
        public string Length { get; set; }

        [DataMember]
        public string BlankLen { get; set; }


        /// <summary>
        /// Hides the inherited Repeat with separate storage; code holding this object as
        /// AddClipContent reads the other property.
        /// </summary>
        [DataMember]
        public string  Repeat { get; set; }

        [DataMember]
        public string RepeatHead { get; set; }
        
        [DataMember]
        public string RepeatTail { get; set; }

        [DataMember]
        public List<SubClip> SubClips { get; set; }
        public AddMultClipContent()
        {
            ID = "producer0";
            Type = "composite";
            MltService = "webvfx";
            SubClips = new List<SubClip>();
        }

    }
}
