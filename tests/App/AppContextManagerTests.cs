using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Utls;
using SelneTro.DependencyInjection;
using WelteTra.AppStart;
using Xunit;

namespace WelteTra.Tests.App
{
    /// <summary>
    /// The start-up's service container and single-instance guard (AppContextManager, plain
    /// logic; no WPF type is loaded).
    /// </summary>
    public class AppContextManagerTests
    {
        private interface IGreeter { }
        private class Greeter : IGreeter { }
        private interface IOther { }
        private class Other : IOther { }
        private interface INeverRegistered { }

        private static AppContextManager Manager => SingletonBase<AppContextManager>.Instance;

        [Fact]
        public void ServiceIsFoundUnderItsRegisteredTypeByModulesAndByGetService()
        {
            var greeter = new Greeter();
            Manager.RegisterService<IGreeter>(greeter);

            Assert.Same(greeter, Manager.Resolve<IGreeter>());
            // Keyed by the type it was registered under, not by its runtime type.
            Assert.Null(Manager.Resolve<Greeter>());
            // Application.Current.GetService<T>() of the other assemblies asks the same container.
            Assert.Same(greeter, ApplicationExtensions.Resolver(typeof(IGreeter)));
            Assert.Null(ApplicationExtensions.Resolver(typeof(INeverRegistered)));
        }

        [Fact]
        public void NullOrSecondRegistrationOfATypeThrowsAndKeepsTheFirst()
        {
            var first = new Other();
            Assert.Throws<Exception>(() => Manager.RegisterService<IOther>(null));
            Manager.RegisterService<IOther>(first);

            var ex = Assert.Throws<Exception>(() => Manager.RegisterService<IOther>(new Other()));
            Assert.Contains("Already exist", ex.Message);
            Assert.Same(first, Manager.Resolve<IOther>());
        }

        [Fact]
        public void FirstInstanceHoldsTheProcessMutexAndShowsTheAdOnFirstRun()
        {
            UserPreferencesService.ShowAD = false;

            Manager.CheckRun();

            // A second start of this program would now find the mutex taken (and exit).
            using (var probe = new Mutex(false, Process.GetCurrentProcess().ProcessName, out bool createdNew))
                Assert.False(createdNew);
            Assert.Equal(HelpMediaService.IsFirstRun(), UserPreferencesService.ShowAD);
        }

        [Fact]
        public void StartCleanupOfOldCachedXmlKeepsTheUserPreferences()
        {
            UserPreferencesService.ShowAD = true;
            string leftover = Path.Combine(PathUtils.CachePath, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(leftover, "<a/>");
            File.SetLastWriteTimeUtc(leftover, DateTime.UtcNow.AddDays(-2));
            File.SetLastWriteTimeUtc(PathUtils.UserPreferencesCachePath, DateTime.UtcNow.AddDays(-2));

            PathUtils.DeleteTempXmlFile();

            Assert.False(File.Exists(leftover));
            Assert.True(UserPreferencesService.ShowAD);
        }
    }
}
