using SelneTro.Models.Model.EnumType;
using System;
using System.Collections.Generic;

namespace SelneTro.ElementsManager.Entities
{
    /// <summary>
    /// One element of a downloaded catalog.
    /// </summary>
    public class ElementEntity
    {
        public ElementEntity()
        {
            Extra = new Dictionary<string, object>();
        }

        public Guid ID { get; set; }

        /// <summary>
        /// 多语言名称列表
        /// </summary>
        public Dictionary<string, string> Titles { get; set; }

        public int SortOrder { get; set; }

        public bool Enable { get; set; }

        public bool IsLocalElement { get; set; }

        public bool IsNewElement { get; set; }

        public string Local_File { get; set; }

        public string File_Url { get; set; }

        public string File_MD5 { get; set; }

        public string Preview_Url { get; set; }

        public EffectType EffectType { get; set; }

        /// <summary>
        /// 素材的额外信息
        /// </summary>
        public Dictionary<string, object> Extra { get; set; }

        /// <summary>
        /// The element's name: the UI language title, then the English one (as ElementCategoryEntity).
        /// </summary>
        public override string ToString()
        {
            return ElementCategoryEntity.TitleOf(Titles);
        }
    }
}
