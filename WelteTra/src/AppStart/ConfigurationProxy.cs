using System.Configuration;

namespace WelteTra.AppStart
{
    /// <summary>
    /// appSettings of the exe's configuration by key; null for a key that is not there.
    /// </summary>
    public class ConfigurationProxy
    {
        private readonly Configuration m_configuration;

        public ConfigurationProxy(Configuration configuration)
        {
            m_configuration = configuration;
        }

        public string this[string key]
        {
            get
            {
                KeyValueConfigurationElement element = m_configuration?.AppSettings.Settings[key];
                return element?.Value;
            }
        }
    }
}
