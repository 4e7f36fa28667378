/*
 * Move message for a composite clip, built from an AddMultClipContent together with the new index
 * and the sub clips to send.
 */
using SelneTro.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    // 调整组合特效内容
    [Serializable]
    [DataContract]
    public class AlterMultiClipContent : AddMultClipContent
    {
        /// <summary>
        /// 插入位置（单位：帧数）
        /// </summary>
        [DataMember(Name = "IndexNew")]
        public override int Index
        {
            get { return base.Index; }
            set { base.Index = value; }
        }

        [DataMember]
        public int IndexOld { get; set; }

        public AlterMultiClipContent()
        {
        }

        /// <summary>
        /// Copies the source's fields and keeps its Index as IndexOld. The base constructors have
        /// already set "producer0", "composite" and "webvfx", which these copies then overwrite.
        /// </summary>
        public AlterMultiClipContent(
            AddMultClipContent content,
            int indexNew,
            List<AddMultClipContent.SubClip> alterClips)
        {
            BlankLen = content.BlankLen;
            ID = content.ID;
            In = content.In;
            Index = indexNew;
            IndexOld = content.Index;
            Length = content.Length;
            MltService = content.MltService;
            Out = content.Out;
            Repeat = content.Repeat;
            RepeatHead = content.RepeatHead;
            RepeatTail = content.RepeatTail;
            Resource = content.Resource;
            // Takes the given sub clips, not content.SubClips. The list is new, but the SubClip
            // objects in it are shared with the caller, and a null alterClips throws.
            SubClips.Clear();
            alterClips.ForEach(a => SubClips.Add(a));
            Title = content.Title;
            TrackID = content.TrackID;
            Type = content.Type;
        }
    }
}
