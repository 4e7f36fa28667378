/*
 * Holds a process-wide list of config version entries parsed from JSON and answers whether an item
 * has a newer version for a given app. ResolveConfigVersion must run first; until then both
 * lookups return false or null. NeedUpdate compares versions as System.Version values.
 */
namespace SelneTro.ElementsManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    using SelneTro.Common.Base;
    using SelneTro.ElementsManager.Entities;

    public class ConfigVersionService : SingletonBase<ConfigVersionService>
    {
        /// <summary>
        /// The config version.
        /// </summary>
        public List<ConfigVersionEntity> ConfigVersions { get; private set; }

        /// <summary>
        /// Prevents a default instance of the <see cref="ConfigVersionService"/> class from being created.
        /// </summary>
        private ConfigVersionService()
        {
        }

        /// <summary>
        /// Null, empty or whitespace input throws. Otherwise the whole list is replaced by the
        /// newly parsed one.
        /// </summary>
        public void ResolveConfigVersion(string jsonContent)
        {
            if (string.IsNullOrWhiteSpace(jsonContent))
            {
                throw new ArgumentNullException("jsonContent");
            }
            this.ConfigVersions = JsonConvert.DeserializeObject<List<ConfigVersionEntity>>(jsonContent);
        }

        /// <summary>
        /// 是否有新版本
        /// </summary>
        /// <param name="id">素材ID</param>
        /// <param name="version">当前素材版本</param>
        /// <returns></returns>
        public bool CheckNewVersion(Guid id, string version, string app_version)
        {
            if (ConfigVersions == null || ConfigVersions.Count == 0)
            {
                return false;
            }
            return this.ConfigVersions.Any(t => t.ID == id && NeedUpdate(t, id, version) && t.Suport_Apps.Contains(app_version));
        }

        /// <summary>
        /// 获取查找的数据
        /// </summary>
        /// <param name="id"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public ConfigVersionEntity CheckUpdateEntity(Guid id, string version, string app_version, string configType)
        {
            if (ConfigVersions == null || ConfigVersions.Count == 0)
            {
                return null;
            }
            // 查找版本信息，使用配置表类型
            var tempTypeId = Guid.Empty;
            // Guid.Empty with no version switches to lookup by configType, compared
            // case-insensitively, and here a null Suport_Apps matches any app. Example: configType
            // "categories" matches an entry whose Type is "Categories".
            if (tempTypeId.Equals(id) && string.IsNullOrEmpty(version))
            {
                if (string.IsNullOrEmpty(configType))
                    throw new ArgumentNullException(nameof(configType));

                SingletonBase<ConfigVersionService>.Instance.ConfigVersions
                    .FirstOrDefault(t => configType.Equals(t.Type, StringComparison.OrdinalIgnoreCase));
                return SingletonBase<ConfigVersionService>.Instance.ConfigVersions
                    .FirstOrDefault(t => configType.Equals(t.Type, StringComparison.OrdinalIgnoreCase) && (t.Suport_Apps == null || (t.Suport_Apps != null && t.Suport_Apps.Contains(app_version))));
            }
            // 查找 ID 信息
            return SingletonBase<ConfigVersionService>.Instance.ConfigVersions
                .FirstOrDefault(t => t.ID == id && NeedUpdate(t, id, version) && (t.Suport_Apps == null || t.Suport_Apps.Contains(app_version)));
        }

        private bool NeedUpdate(ConfigVersionEntity versionEntity, Guid id, string version)
        {
            if (versionEntity != null)
            {
                // Both strings must parse as System.Version, or the constructor throws. Components
                // compare numerically, so "1.10" is newer than "1.9". "1.2.0" also counts as newer
                // than "1.2", because a missing component ranks below 0.
                var configVersion = new Version(versionEntity.Version);
                var version1 = new Version(version);
                return configVersion > version1;
            }
            return false;
        }
    }
}
