/*
 * Starts the WPF application. The constructor sets up a multicore JIT startup profile, runs the
 * AppContextManager and DMPService startup checks, hooks the three process-wide exception events
 * and initializes the GeckoFX engine. OnStartup then forces English culture, loads resources,
 * records the run and launches the tracking helper. It also stores a LoadMainWindow callback that
 * shows ShellView and one follow-up window, then shows the start window modally. Every error path
 * ends in LogException.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Gecko;
using WelteTra.AppStart;
using SelneTro.Bll.Repostories;
using SelneTro.Bll.Services;
using SelneTro.Common;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Entities;
using WelteTra.Views;
using Action = System.Action;

namespace WelteTra
{
    public partial class App : Application
    {
        #region New Raw
        public App()
        {
            #region debug record             
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Debug, "SolreVio SelneTro App Construct");
            #region profile optimization 
            // Multicore JIT records the methods compiled during startup into Startup.Profile under
            // the cache path, and on later runs compiles them ahead of use on background threads;
            // the root must be set before StartProfile or profiling does nothing.
            ProfileOptimization.SetProfileRoot(PathUtils.CachePath);
            ProfileOptimization.StartProfile("Startup.Profile");
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Debug, "JIT complete");
            #endregion
            #region DataAdapter processing
            SingletonBase<AppContextManager>.Instance.CheckRun();
            DMPService dmpService = new DMPService();
            dmpService.StartupCheckLog();
            #endregion
            #region bind exception event
            // Handlers are attached here so that failures during GeckoFX setup and OnStartup are
            // already logged; the AppDomain event can only report, while the dispatcher and task
            // handlers below suppress the exception.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            #endregion
            #endregion
            #region 初始化geckofx
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Debug, "start init geckofx");
            try
            {
                // A failed initialization is only logged, so startup continues without the engine
                // ready.
                Xpcom.Initialize("GeckoFX");
                GeckoPreferences.User["privacy.donottrackheader.enabled"] = true;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Debug, "init geckofx complete");
            #endregion
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception observed keeps the runtime from escalating it when the faulted
            // task is finalized. Flatten unwraps nested AggregateExceptions so each inner
            // exception is logged separately, and returning true stops Handle from rethrowing.
            e.SetObserved();
            e.Exception.Flatten().Handle((ex) =>
            {
                LogException(ex);
                return true;
            });
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogException(e.Exception);
            // Marking it handled keeps the application running after any UI-thread exception; the
            // work that threw is abandoned.
            e.Handled = true;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed object, so a thrown value that is not an Exception is not
            // logged.
            if (e.ExceptionObject is Exception ee)
            {
                LogException(ee);
                if (e.IsTerminating)
                {
                    // Dump failures are swallowed so that log compression and the crash upload
                    // still run before the process ends.
                    try
                    {
                        DumpUtil.RecordDump();
                    }
                    catch (Exception ea)
                    { }
                    DMPService dmpService = new DMPService();
                    dmpService.Compress(PathUtils.LogPath);
                    SingletonBase<UserOperateDataService>.Instance.UploadCrashFile();

                    if (e.IsTerminating)
                        SingletonBase<AppContextManager>.Instance.Stop();
                }
            }

        }

        /// <summary>
        /// Logs through HandleException; if logging itself throws, a blocking message box shows the
        /// original exception's message and stack trace instead of the logging error.
        /// </summary>
        private void LogException(Exception ex)
        {
            try
            {
                HandleException(ex);
            }
            catch (Exception eex)
            {
                string message = string.Format("The program crashes unexpectedly, details:\n 1.Message:{0}\n 2.StackTrace:{1}",
                           ex.Message, ex.StackTrace);
                MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void HandleException(Exception ex)
        {
                SolreVioLoger.Instance.Log(LogType.Error, ex.Message, ex);
        }
        /// <summary>
        /// Level #1 - 窗口显示，并初始化加载下一级Window
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            SolreVioLoger.Instance.Log(LogType.Debug, "SolreVio SelneTro App OnStartup");
            #region 设置默认本地化资源为英文
            // Sets both the current thread and the defaults for threads created later to the
            // neutral English culture, so formatting and resource lookups use English whatever the
            // system locale is.
            System.Globalization.CultureInfo dift = new System.Globalization.CultureInfo("en");
            Thread.CurrentThread.CurrentCulture = dift;
            Thread.CurrentThread.CurrentUICulture = dift;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = dift;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = dift;
            #endregion
            base.OnStartup(e);
            #region 初始化应用程序相关素材
            SingletonBase<AppContextManager>.Instance.LoadResource();
            #endregion
            #region 记录程序启动
            SingletonBase<RunRecordService>.Instance.RecordRunStart();
            #endregion
            try
            {
                LaunchTracking();
                // The application exits when whichever window is Current.MainWindow at that moment
                // closes, so the start window holds that role only until the callback below
                // replaces it with ShellView.
                Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                // Stored for AppContextManager to call. Dispatcher.Invoke lets it be called from a
                // non-UI thread, since the window must be shown on the UI thread, and its errors
                // are logged instead of reaching the caller.
                SingletonBase<AppContextManager>.Instance.LoadMainWindow = new Action(() =>
                {
                    try
                    {


                        this.Dispatcher.Invoke(() =>
                        {
                            // If ShellView is not a Window, the cast yields null and Show throws,
                            // which the surrounding catch logs.
                            Current.MainWindow = SingletonBase<AppContextManager>.Instance.ShellView as Window;
                            Current.MainWindow.Show();
                            // Runs after Show so the follow-up window can take the now visible
                            // shell as its owner.
                            LoadWindowLogic();

                        });
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                    }
                });
                AppStartWindow appstart = new AppStartWindow();
                Current.MainWindow = appstart;

                SolreVioLoger.Instance.Log(LogType.Debug, "SolreVio SelneTro check version start");
                // CheckUpdate runs synchronously, so the start window appears only after it
                // returns. ShowDialog then blocks OnStartup in a nested message loop, in which the
                // callback's Dispatcher.Invoke can still run.
                SingletonBase<AppContextManager>.Instance.CheckUpdate();
                SolreVioLoger.Instance.Log(LogType.Debug, "SolreVio SelneTro check version end");
                appstart.ShowDialog();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }
        
        #region ProcessForm
        /// <summary>
        /// Opens at most one follow-up dialog. A recent project opens ProjectWindow and skips the
        /// advert check; with no recent project, the advert window opens only while ShowAD is true;
        /// otherwise nothing is shown.
        /// </summary>
        private void LoadWindowLogic()
        {
            Window window = null;
            string[] record = RecentProjectRepository.ExistRecentProject();
            if (record != null)
            {
                window = new ProjectWindow();
            }
            else
            {
                if (UserPreferencesService.ShowAD)
                {
                    window = new AdvertisingWindow(SingletonBase<AppContextManager>.Instance.GetAdAddress());
                }
            }
            if (window == null)
                return;
            window.Owner = Current.MainWindow;
            SingletonBase<AppContextManager>.Instance.ShowModalBox.ShowModalBox(window);
        }
        #endregion
        /// <summary>
        /// 上报启动信息
        /// </summary>
        private void LaunchTracking()
        {
            try
            {
                string url = "https://tracking.example/win-movie/mm-launch.php?en-from=mmm2.0-free";
                // A launch_url entry in the executable's appSettings overrides the built-in
                // default address.
                System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                string key = "launch_url";
                if (configuration.AppSettings.Settings.AllKeys.Contains(key))
                {
                    url = configuration.AppSettings.Settings[key].Value;
                }
                // The helper executable is looked up in a release folder one level above AppPath;
                // when it is absent, nothing is started.
                string directry = Directory.GetParent(PathUtils.AppPath).FullName;
                string fileloc = Path.Combine(directry, "release", "experience.exe");
                if (File.Exists(fileloc))
                {
                    System.Diagnostics.Process process = new Process();
                    process.StartInfo.FileName = fileloc;
                    process.StartInfo.Arguments = url;
                    // The URL is passed as the only argument, and the process is started hidden
                    // without waiting for it to finish.
                    process.StartInfo.UseShellExecute = false;//设置进程的环境
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;//设置进程运行参数，这里为隐藏方式
                    process.Start();//启动进程
                    SolreVioLoger.Instance.Log(LogType.Debug, "LaunchTracking End");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings only, so a tracking error does not stop startup.
                SolreVioLoger.Instance.Log(LogType.Warning, ex.Message, ex);
            }
        }
        #endregion
    }
}
