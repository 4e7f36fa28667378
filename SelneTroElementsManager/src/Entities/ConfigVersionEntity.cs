/*
 * Describes one entry of the online version configuration: a resource ID, its version string, a
 * download URL, a type name and the app versions it supports.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SelneTro.ElementsManager.Entities
{
    /// <summary>
    /// 资源版本配置实体
    /// </summary>
    public class ConfigVersionEntity
    {
        #region Constructors

        private ConfigVersionEntity() {
            Suport_Apps = new List<string>();
        }

        /// <summary>
        /// This constructor does not chain to the private one, so Suport_Apps is null unless the
        /// JSON supplies it.
        /// </summary>
        [JsonConstructor]
        public ConfigVersionEntity(Guid id,string version,string url,string type)
        {
            this.ID = id;
            this.Version = version;
            this.Url = url;
            this.Type = type;
        }
      
        #endregion

        #region Properties


        public Guid ID { get; private set; }

        public string Version { get; private set; }

        public string Url { get; private set; }

        public string Type { get; private set; }

        public List<string> Suport_Apps { get; set; }

        #endregion
    }
}
