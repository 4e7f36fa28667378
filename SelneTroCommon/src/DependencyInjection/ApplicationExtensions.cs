using System;
using System.Windows;

namespace SelneTro.DependencyInjection
{
    /// <summary>
    /// Looks services up in the application's registry, which the application hands in as
    /// Resolver at start (type registered under -> service, or null).
    /// </summary>
    public static class ApplicationExtensions
    {
        public static Func<Type, object> Resolver { get; set; }

        public static T GetService<T>(this Application application) where T : class
        {
            return Resolver?.Invoke(typeof(T)) as T;
        }
    }
}
