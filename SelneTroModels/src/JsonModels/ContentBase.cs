/*
 * Shared base for clip, filter and transition message content. Its [DataMember] properties ID, In,
 * Out, Title and TrackID are sent with every derived contract. RawModel, OperationFlag, BeginTime
 * and EndTime are plain properties kept out of the contract. It derives from ViewModelBase, which
 * supplies OnPropertyChanged to subclasses.
 */
using System;
using SelneTro.Common.Base;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 一些JSON消息中共有属性的声明
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ContentBase : ViewModelBase
    {
        /// <summary>
        /// 片段ID
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String ID { get; set; }
        /// <summary>
        /// 片段入点位置
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String In { get; set; }
        /// <summary>
        ///  片段出点位置
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String Out { get; set; }
        /// <summary>
        /// 片段标题
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String Title { get; set; }

        public MaterialModel RawModel { get; set; }
        [Obsolete("待删除")]
        public Boolean OperationFlag { get; set; }

        #region Queue Attribute
        /// <summary>
        /// Frame positions with no change notification; AddClipContent.Duration reads them as an
        /// inclusive range.
        /// </summary>
        private Int32 beginTime;
        private Int32 endTime;

        public Int32 BeginTime
        {
            get
            {
                return this.beginTime;
            }
            set
            {
                this.beginTime = value;
            }
        }
        public Int32 EndTime
        {
            get
            {
                return this.endTime;
            }
            set
            {
                this.endTime = value;
            }
        }
        #endregion

        /// <summary>
        /// 轨道ID
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String TrackID { get; set; }
        public ContentBase()
            : base()
        {
            // Runs before any derived constructor, so each instance gets a unique ID of 32 hex
            // digits without hyphens, unless a subclass replaces it as AddMultClipContent does.
            this.ID = System.Guid.NewGuid().ToString("n");

        }
    }
}
