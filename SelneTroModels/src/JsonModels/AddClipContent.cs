/*
 * Describes one clip, both for the add-clip message and for the editor's own clip state. Under
 * data-contract serialization only the [DataMember] members are sent: those declared here, plus
 * ID, In, Out, Title and TrackID from ContentBase. EffectIds, Property, Start, End and the other
 * members stay local. Start and End notify listeners when they change, Duration is derived from
 * the inherited BeginTime and EndTime, and ToAlterClip turns the clip into a move message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.PropertyEffects;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 添加剪辑
    /// </summary>
    [Serializable]
    [DataContract]
    public class AddClipContent : ContentBase
    {
        /// <summary>
        /// Filters on the clip. The constructor creates this list empty, so code can add to it
        /// without a null check.
        /// </summary>
        public List<AddFilterContent> EffectIds { get; set; }
        /// <summary>
        /// 非顶层过渡特效节点ID
        /// </summary>
        public String TransitionId { get; set; }
        public PropertyModel Property { get; set; }
        public ContentBase FilterContent { get; set; }
        public EffectAttributeModel AttributeInfo { get; set; }
        /// <summary>
        /// An empty slot the media track shows after the last clip, not a clip of the project.
        /// </summary>
        public bool PlaceholderMedia { get; set; }
        /// <summary>
        /// Frames from BeginTime to EndTime, both included.
        /// </summary>
        public int Duration
        {
            // Both ends are counted: BeginTime 10 and EndTime 14 give 14 - 10 + 1 = 5 frames, and
            // equal times give 1.
            get { return this.EndTime - this.BeginTime + 1; }
        }
        /// <summary>
        /// 插入片段入点位置（单位：帧数）
        /// </summary>
        private int _start;
        /// <summary>
        /// 插入片段出点位置（单位：帧数）
        /// </summary>
        private int _end;
        /// <summary>
        /// 此属性在1.3版本中已废除，但为兼容之前版本依然保存，以避免影响符合之前版本xml的规则
        /// </summary>
        private ProgressModel _progressModel;


        #region DataContract
        [DataMember]
        public String Type { get; set; }
        [DataMember]
        public string MltService { get; set; }
        [DataMember]
        public string Resource { get; set; }
        [DataMember]
        public string BlankLength { get; set; }
        /// <summary>
        /// 插入位置（单位：帧数）
        /// </summary>
        [DataMember]
        public virtual int Index { get; set; }
        [DataMember]
        public string Repeat { get; set; }
        public int Start
        {
            get { return _start; }

            set
            {
                // An unchanged value returns early, so setting the same frame again raises no
                // change notification.
                if (value == _start) return;
                _start = value;
                base.OnPropertyChanged(() => Start);
            }

        }
        public int End
        {
            get { return _end; }

            set
            {
                if (_end == value) return;
                _end = value;
                base.OnPropertyChanged(() => End);
            }

        }
        [Obsolete("1.3版本中已废弃")]
        public ProgressModel ProgressModel
        {
            get { return _progressModel; }
            set
            {
                // Unlike Start and End, this setter notifies on every assignment, even when the
                // value is the same.
                _progressModel = value;
                base.OnPropertyChanged("ProgressModel");
            }
        }
        #endregion
        public AddClipContent()
        {
            this.EffectIds = new List<AddFilterContent>();
        }

        /// <summary>
        /// Number n of the track "Track{n}" the clip lies on; -1 when its TrackID names none.
        /// </summary>
        public int GetTrackLevel()
        {
            int level;
            // Null is checked first so StartsWith cannot throw. The code then parses what follows
            // the five characters of "Track": "Track12" gives 12, while "Track", "TrackA" or
            // "Video1" fall through to -1.
            if (this.TrackID != null && this.TrackID.StartsWith("Track") && int.TryParse(this.TrackID.Substring(5), out level))
            {
                return level;
            }
            return -1;
        }

        /// <summary>
        /// Builds the move message. Index takes newIndex while IndexOld keeps this clip's current
        /// Index, and In and Out are replaced by the given strings. Only the listed members are
        /// copied, so effects, Repeat and the Start and End positions are not carried over.
        /// </summary>
        public AlertClip ToAlterClip(string newIn, string newOut, int newIndex)
        {
            return new AlertClip
            {
                ID = this.ID,
                In = newIn,
                Out = newOut,
                Index = newIndex,
                IndexOld = this.Index,
                MltService = this.MltService,
                Resource = this.Resource,
                Title = this.Title,
                TrackID = this.TrackID,
                BlankLength = this.BlankLength,
                Type = this.Type
            };
        }
    }
}
