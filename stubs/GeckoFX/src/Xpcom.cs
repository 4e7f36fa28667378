// Stand-in for the GeckoFX browser engine (Gecko/XULRunner bindings), which is not served here.
// Only the members the application calls: Xpcom.Initialize, GeckoPreferences.User and a
// WinForms browser control that remembers the address it was sent to and shows it as text.
using System;
using System.Collections.Generic;

namespace Gecko
{
    public static class Xpcom
    {
        /// <summary>
        /// The real engine loads its runtime from this folder; the stand-in has none to load.
        /// </summary>
        public static void Initialize(string binDirectory)
        {
            if (binDirectory == null)
                throw new ArgumentNullException(nameof(binDirectory));
        }
    }

    public class GeckoPreferences
    {
        private static readonly GeckoPreferences m_user = new GeckoPreferences();
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public static GeckoPreferences User => m_user;

        public object this[string prefName]
        {
            get { lock (m_values) { return m_values.TryGetValue(prefName, out object v) ? v : null; } }
            set { lock (m_values) { m_values[prefName] = value; } }
        }
    }
}
