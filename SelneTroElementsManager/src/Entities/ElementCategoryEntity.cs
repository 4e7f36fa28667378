/*
 * Describes one category node: localized titles, a default flag, a sort order, an icon, child
 * categories, the IDs of its elements and a "new" flag. Only Elements is created in the
 * constructor, so Titles and Children stay null until set. ToString shows the title for the
 * current UI language through TitleOf.
 */
namespace SelneTro.ElementsManager.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class ElementCategoryEntity
    {
        #region Constructors
        public ElementCategoryEntity()
        {
            Elements = new List<Guid>();
        }

        #endregion

        #region Properties


        /// <summary>
        /// 多语言名称列表
        /// </summary>
        public Dictionary<String, string> Titles
        {
            get;
            set;
        }

        /// <summary>
        /// 默认选中
        /// </summary>
        public bool Default
        {
            get;
            set;
        }

        /// <summary>
        /// 排序号
        /// </summary>
        public int SortOrder
        {
            get;
            set;
        }

        public string Icon
        {
            get;
            set;
        }


        /// <summary>
        /// 子分类列表
        /// </summary>
        public List<ElementCategoryEntity> Children
        {
            get;
            set;
        }

        /// <summary>
        /// 素材列表
        /// </summary>
        public List<Guid> Elements
        {
            get;
            set;
        }

        /// <summary>
        /// 是否为New素材
        /// </summary>
        public bool IsNew
        {
            get;
            set;
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            return TitleOf(Titles);
        }

        /// <summary>
        /// Picks the title for the current UI language, falling back to English. With UI culture
        /// fr-FR the key "fr" is tried. If no such key exists, FirstOrDefault yields a default pair
        /// whose Value is null. A null or blank value then moves the lookup to "en". If neither key
        /// is present, or titles is null, the result is null. Keys are matched without regard to
        /// case.
        /// </summary>
        internal static string TitleOf(Dictionary<string, string> titles)
        {
            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            var title = titles?.FirstOrDefault(t => t.Key.Equals(language, StringComparison.OrdinalIgnoreCase)).Value;
            if (string.IsNullOrWhiteSpace(title))
            {
                title = titles?.FirstOrDefault(t => t.Key.Equals("en", StringComparison.OrdinalIgnoreCase)).Value;
            }
            return title;
        }
        #endregion
    }
}
