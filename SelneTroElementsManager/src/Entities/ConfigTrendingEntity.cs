/*
 * Describes a trending configuration. Each entry names a material type, a category, an optional
 * insert index, an optional ID for the "none" element and an ordered list of trending element IDs.
 */
using SelneTro.Models;
using System;
using System.Collections.Generic;

namespace SelneTro.ElementsManager.Entities
{
    public class ConfigTrendingEntity
    {
        #region Constructs
        public ConfigTrendingEntity()
        {
            // The list starts empty so callers can add to it without a null check.
            Materials = new List<MaterialTrending>();
        }
        #endregion
        #region Properties

        /// <summary>
        /// 列表
        /// </summary>
        public List<MaterialTrending> Materials
        {
            get;
            set;
        }
        #endregion
    }

    public class MaterialTrending
    {
        #region Constructs
        public MaterialTrending()
        {
            // The list starts empty so callers can add to it without a null check.
            // InsertCategoryIndex and NoneId are nullable, so "not given" stays distinct from 0 or
            // Guid.Empty.
            Trending = new List<Guid>();
        }
        #endregion
        #region Properties 
        /// <summary>
        /// 素材类型
        /// </summary>
        public MaterialType MaterialType
        {
            get;
            set;
        }
        /// <summary>
        /// 类别
        /// </summary>
        public string Category
        {
            get;
            set;
        }
        /// <summary>
        /// 选择index插入
        /// </summary>
        public int? InsertCategoryIndex
        {
            get;
            set;
        }
        /// <summary>
        /// 无效果的ID
        /// </summary>
        public Guid? NoneId
        {
            get;
            set;
        }
        /// <summary>
        /// 列表
        /// </summary>
        public List<Guid> Trending
        {
            get;
            set;
        }
        #endregion
    }
}
