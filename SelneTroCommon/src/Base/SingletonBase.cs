using System;

namespace SelneTro.Common.Base
{
    /// <summary>
    /// Lazily created single instance of T, built through T's non-public parameterless constructor.
    /// </summary>
    public abstract class SingletonBase<T> where T : class
    {
        private static readonly Lazy<T> m_instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        public static T Instance
        {
            get { return m_instance.Value; }
        }
    }
}
