/*
 * Holds one resource configuration: its ID and version, a preview-icons string, the category tree,
 * the element list and free-form extra data. Json.NET builds it through the attributed
 * constructor, which chains to the private one, so the three collections start empty rather than
 * null when the JSON omits them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SelneTro.ElementsManager.Entities
{
    public class ConfigContentEntity
    {
        #region Constructors


        private ConfigContentEntity()
        {
            Categories = new List<ElementCategoryEntity>();
            Elements = new List<ElementEntity>();
            Extra = new Dictionary<string, object>();
        }

        [JsonConstructor]
        public ConfigContentEntity(Guid id, string version) : this()
        {
            this.ID = id;
            this.Version = version;
        }


        #endregion

        #region Properties


        /// <summary>
        /// ID and Version have private setters, so only the constructor assigns them.
        /// </summary>
        public Guid ID { get; private set; }

        public string Version { get; private set; }


        public string Preview_Icons { get; set; }

        public List<ElementCategoryEntity> Categories { get; set; }

        public List<ElementEntity> Elements { get; set; }

        /// <summary>
        /// 资源的额外信息
        /// </summary>
        public Dictionary<string, object> Extra { get; set; }


        #endregion

    }
}
