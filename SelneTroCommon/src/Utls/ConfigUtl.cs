/*
 * Reads settings from the executable's own configuration file. Port1 is always an empty string.
 */
namespace SelneTro.Common.Utls
{
    using Base;
    using System.Configuration;
    using System.Linq;

    public sealed class ConfigUtl : SingletonBase<ConfigUtl>
    {
        public string Port1 { get; }

        private ConfigUtl()
        {
            this.Port1 = "";
        }

        /// <summary>
        /// Reopens the configuration file on every call. Returns true only when the key IsDeBug
        /// exists and its value parses to the integer 1: "1" passes and "true" does not.
        /// </summary>
        public bool IsDebug()
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            string str = "IsDeBug";
            int num;
            if (configuration.AppSettings.Settings.AllKeys.Contains<string>(str) && (int.TryParse(configuration.AppSettings.Settings[str].Value, out num) && (num == 1)))
            {
                return true;
            }
            return false;
        }
    }
}
