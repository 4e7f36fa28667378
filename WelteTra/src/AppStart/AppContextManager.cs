/*
 * Runs application start-up as a singleton. It launches local engine connections on ports 9090,
 * 9099 and 9091, plus a hardware probe on 9100, in background tasks. While those run, it builds
 * the shell window and navigation on the UI dispatcher and registers services in a type-keyed
 * dictionary that ApplicationExtensions.Resolver also reads. It then finds module types by
 * reflection, builds them from those services and initializes them in SortIndex order.
 * LoadResource has to be called before Start, because Start waits on the resource task that
 * LoadResource creates. CheckRun guards against a second instance and Stop closes the engine
 * connections and ends the process.
 */
using WelteTra.DialogViews;
using WelteTra.Modules.MenuModule.Service;
using WelteTra.Modules.MenuModule.Views;
using WelteTra.Services;
using WelteTra.SkinManger;
using WelteTra.ViewModels;
using SelneTro.Bll;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Services;
using SelneTro.DependencyInjection;
using SelneTro.ElementsManager;
using SelneTro.Models.Interfaces;
using SelneTro.StoryTimeline.Manage;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure;
using SelneTro.Infrastructure.Attributes;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.RatioModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace WelteTra.AppStart
{
    /// <summary>
    /// One shared instance is reached through SingletonBase, and the private constructor keeps
    /// other code from making a second one.
    /// </summary>
    public class AppContextManager : SingletonBase<AppContextManager>
    {
        #region Property

        public ViewModels.ShellVM ShellViewModel { get; private set; }
        public ConfigurationProxy AppConfig { get; private set; }
        public IShellView ShellView { get; private set; }
        public INavigationService NavService { get; private set; }
        public IShowModalBox ShowModalBox { get; private set; }
        /// <summary>
        /// Stays null until the hardware probe on port 9100 returns a non-empty JSON answer;
        /// ShowHardwareMessage reads it afterwards.
        /// </summary>
        public HwaccelAbility DecodeAccelInfo { get; private set; }

        #endregion Property

        #region 服务容器

        /// <summary>
        /// Holds one instance per exact type key; lookups match the key exactly, so a service
        /// registered as an interface is not found by its concrete type, nor the reverse.
        /// </summary>
        private readonly Dictionary<System.Type, object> m_services = new Dictionary<System.Type, object>();
        /// <summary>
        /// Filled by LoadModules on a background task and only read by InitModules after Start has
        /// waited for that task.
        /// </summary>
        private List<IModule> m_modules = new List<IModule>();

        #endregion 服务容器

        #region ctor

        private AppContextManager()
        {
            // Reads the configuration file of the running executable; GetAdAddress later takes its
            // URLs from this proxy.
            AppConfig = new ConfigurationProxy(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));
            // Application.Current.GetService<T>() of every assembly looks services up here.
            ApplicationExtensions.Resolver = type => this.m_services.TryGetValue(type, out object service) ? service : null;
        }

        /// <summary>
        /// Must run after Init, since NavService is only assigned there; if Init logged an
        /// exception instead, NavService is null and RegisterService throws, which Start's catch
        /// turns into a false result. These registrations also have to exist before LoadModules
        /// runs, because module constructor arguments are looked up here.
        /// </summary>
        private void InitContainerService()
        {
            // T is inferred from the property type, so the navigation service is keyed by
            // INavigationService rather than by NavigationService.
            this.RegisterService(this.NavService);
            this.RegisterService<ILog>(SingletonBase<SolreVioLoger>.Instance);
            this.RegisterService<IUserOperateData>(SingletonBase<UserOperateDataService>.Instance);
        }

        /// <summary>
        /// Window objects are created on the dispatcher thread; Invoke blocks until the delegate
        /// finishes, so the properties are set when Init returns.
        /// </summary>
        private void Init()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ShellView2 shellView2 = new ShellView2();

                    ShellViewModel = new ShellVM();
                    shellView2.DataContext = ShellViewModel;
                    // The same window object serves as both the shell view and the modal box host.
                    this.ShellView = shellView2;
                    this.ShowModalBox = shellView2;
                    // Navigation gets the shell view and a new RegionManager of its own.
                    this.NavService = new NavigationService(this.ShellView, new RegionManager());
                    RegisterService<IDialogService>(SingletonBase<DialogService>.Instance);
                }
                catch (System.Exception ex)
                {
                    // The exception is logged but not rethrown, so the properties assigned after
                    // the failing step stay null.
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, ex.StackTrace, ex);
                }
            });
        }

        /// <summary>
        /// Writes the file and product version of the executing assembly to the log at start-up.
        /// </summary>
        private void RecordVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo verion = FileVersionInfo.GetVersionInfo(assembly.Location);

            SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "file version:" + verion.FileVersion);
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "product version:" + verion.ProductVersion);
        }

        #endregion ctor
        /// <summary>
        /// Stores the resource and skin tasks in fields that Start waits on later; the clean-up
        /// task below is not kept and nothing waits for it.
        /// </summary>
        public void LoadResource()
        {
            resourceTask = InitResource();
            skinTask = Task.Factory.StartNew(() =>
            {
                SingletonBase<SkinManger.SkinManger>.Instance.SetSkin("");
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "SetSkin Complete");
            });

            //delete temporary xml file
            Task.Run(() =>
            {
                // Runs in the background with the system log handling that follows, in parallel
                // with start-up.
                PathUtils.DeleteTempXmlFile();
                new DMPService().ManageSystemLog();
            });
        }

        #region 程序启动， 务必先StartService服务

        /// <summary>
        /// 应用程序启动入口
        /// </summary>
        /// <returns>true成功</returns>
        public bool Start()
        {
            // Measures the whole start sequence; the elapsed time is logged just before returning
            // true.
            Stopwatch startWatch = Stopwatch.StartNew();
            // Starts the engine connections first so they open in parallel with the UI and service
            // set-up below; this call and the two after it sit outside the try, so their
            // exceptions leave Start instead of returning false.
            StartService();
            // The hardware probe also runs in the background; WaitHardwareServer collects its
            // result near the end of Start.
            StartCheckHardware();
            RecordVersion();
            try
            {

                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "Start");
                // The project side answers the timeline's Project.* requests before any module builds the timeline.
                var projectBridge = SelneTro.Bll.Bridge.ProjectApi.Register();
                // The timeline reads the project's current edit services from it (music settings).
                RegisterService(projectBridge);
                // The edit panels answer ModulesStatus.* with the project's current edit services.
                WelteTra.Modules.PropertyEffectModule.ModulesStatusApi.Register(() => projectBridge.Opt);
                // The shell, view model and navigation must exist before InitContainerService
                // registers them.
                Init();  // 初始化主要模块
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "InitialService Complete");
                InitContainerService();
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "InitContainerService Complete");

                // Started only after all registrations above, so module constructors can find
                // their arguments in m_services.
                Task initModules = Task.Factory.StartNew(() =>
                {
                    LoadModules();
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "LoadModules Complete");
                });

                // The compound OR keeps ShowAD true if it was already set; a first run forces it
                // to true.
                UserPreferencesService.ShowAD |= HelpMediaService.IsFirstRun();

                // Blocks for up to 120 seconds; on timeout the process shows a message and exits,
                // so the lines below run only once all three engine connections finished.
                WaitServiceComplete();

                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "InitCppService Complete");

                // 等待初始化功能模块完成
                Task.WaitAll(resourceTask, initModules);

                // Runs after the wait, because m_modules is filled by the initModules task; if
                // LoadModules rethrew, the wait above throws and Start returns false.
                InitModules();
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "InitModules Complete");

                // The NEW command carries no window handle and zero size, only the cache path.
                OpenMovieContent movieContent = new OpenMovieContent
                {
                    Profile = string.Empty,
                    WindowID = 0,
                    Width = 0,
                    Height = 0,
                    CachePath = PathUtils.CachePath
                };
                string defaultCommand = CommandBuilder.BuildCommand(MovieCommand.NEW, movieContent);

                // Sends the NEW command over the default connection on port 9090.
                SelneTroClient.DefaultContext.CreateService(defaultCommand);
                // The program starts with its unnamed project.
                projectBridge.CreateProject(new AspectRatioModel());
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "OpenMove Complete");
                // The timeline's commands go to the connected engine from here on.
                SingletonBase<CommandFactory>.Instance.BuildCommand(SelneTroClient.DefaultContext, this.Resolve<IPlay>());
                // The null check lets this wait pass when no skin task was started.
                skinTask?.Wait();

                // Waits up to 5 seconds for the hardware probe and may end the process if the user
                // declines the driver warning.
                WaitHardwareServer();

                // 启动成功 将shell窗体设置为main窗体
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // The as-cast gives null when the shell view is not a Window, leaving
                        // MainWindow null.
                        Application.Current.MainWindow = this.ShellView as Window;
                    }
                    catch (System.Exception ex)
                    {
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, ex.StackTrace, ex);
                    }
                });

                startWatch.Stop();
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, $"appcontextmanager start {startWatch.ElapsedMilliseconds}");
                return true;
            }
            catch (System.Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, "Start exception:" + ex.Message, ex);
                // Any exception inside the try is logged and reported as false.
                return false;
            }
        }

        /// <summary>
        /// 检查并安装更新
        /// </summary>
        public void CheckUpdate()
        {
            // The update window is shown modally on the dispatcher, so this call blocks until it
            // closes; failures are logged, not thrown.
            try
            {
                // 启动时检查应用程序更新
                if (SingletonBase<CheckingUpdateLogic>.Instance.IsCheckUpdate())
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CheckUpdateWindowxaml checkUpdateWindow = new CheckUpdateWindowxaml(SingletonBase<DialogService>.Instance);
                        checkUpdateWindow.ShowDialog();
                    });
                }
            }
            catch (System.Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, "Check Update exception:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The key is the generic argument, not the runtime type, so
        /// RegisterService&lt;ILog&gt;(logger) is found by Resolve&lt;ILog&gt;() only.
        /// </summary>
        public void RegisterService<T>(T t) where T : class
        {
            // A null instance throws at once, so a service can never be stored as null.
            if (t == null)
                throw new System.Exception(string.Format("Object not instantiated, object name：{0}.", typeof(T).Name));

            // A second registration under the same type throws instead of replacing the first.
            if (this.m_services.ContainsKey(typeof(T)))
                throw new System.Exception(string.Format("Failed to register service, object name：{0} Already exist", typeof(T).Name));

            this.m_services.Add(typeof(T), t);
        }

        /// <summary>
        /// Returns default(T) when nothing is registered, which is null for interfaces, so callers
        /// such as LoadModules depend on ILog having been registered.
        /// </summary>
        public T Resolve<T>()
        {
            if (this.m_services.ContainsKey(typeof(T)))
                return (T)this.m_services[typeof(T)];
            return default(T);
        }

        /// <summary>
        /// 关闭应用
        /// </summary>
        public void Stop()
        {
            // The finally block ends the process whether or not closing the connections throws; a
            // failure only goes to the console.
            try
            {
                // 关闭预览和剪切服务连接
                SelneTroClient.DefaultContext.CloseAll();
                // After clearing, Resolve returns default for every type.
                m_services.Clear();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(">> Stop error:" + ex.StackTrace);
            }
            finally
            {
                System.Environment.Exit(0);
            }
        }

        #endregion 程序启动， 务必先StartService服务

        #region httpapi

        /// <summary>
        /// Brings the main window of the first process found under this name to the front; when
        /// none is found, it only logs.
        /// </summary>
        private void ActiveProcess(string processName)
        {
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "process task manage query process[" + processName + "]");
            Process[] procedures = System.Diagnostics.Process.GetProcessesByName(processName);
            if (procedures != null && procedures.Length > 0)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "process[" + processName + "] active start");
                try
                {
                    //提到窗口最前
                    System.IntPtr panelHwnd = procedures[0].MainWindowHandle;
                    // Uses that process's main window handle, switching to it through a native
                    // call.
                    UnsafeMethodNative.SwitchToThisWindow(panelHwnd, true);
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "process[" + processName + "] active end");
                }
                catch (System.Exception e)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, "process[" + processName + "] active fail", e);
                }
            }
            else
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "process task manage process[" + processName + "] not found");
            }
        }

        /// <summary>
        /// Enforces a single running instance through a named mutex that carries the process name.
        /// </summary>
        public void CheckRun()
        {
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "start SolreVio SelneTro check software running status");
            System.Boolean bRun = false;
            System.String currentProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // initiallyOwned is true, so bRun reports whether this call created the mutex; false
            // means another process already holds that name.
            m_mutex = new Mutex(true, currentProcessName, out bRun);
            if (!bRun)
            {
                // The running instance is brought forward before this one exits with code 0.
                ActiveProcess(currentProcessName);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "SolreVio SelneTro check software running,close current startup.");
                System.Environment.Exit(0);
            }

            SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "SolreVio SelneTro check software running");
            // On a first run the advert or help video is turned on.
            if (HelpMediaService.IsFirstRun())
                UserPreferencesService.ShowAD = true;
        }

        /// <summary>
        /// 换肤
        /// </summary>
        public void SetSkinConfig(string skinName)
        {
            // Skin changes are passed straight to the skin manager.
            SingletonBase<SkinManger.SkinManger>.Instance.UpdateSkin(skinName);
        }

        /// <summary>
        /// 广告地址
        /// </summary>
        /// <returns></returns>
        public string GetAdAddress()
        {
            // The help media URL is tried first and only on a first run; AdUrl is the fallback
            // whenever that gives null or empty. For example, a first run with an empty
            // HelpMediaUrl falls back to AdUrl.
            string ad = string.Empty;
            // 如果是首次运行，引导视频在没弹出行销对话框的前提下播放
            if (HelpMediaService.IsFirstRun())
            {
                ad = AppConfig["HelpMediaUrl"];
            }

            if (string.IsNullOrEmpty(ad))
            {
                ad = AppConfig["AdUrl"];
            }
            // Only non-empty values are passed to DesDecrypt; when both entries are empty, the
            // empty string is returned as is.
            if (!string.IsNullOrEmpty(ad))
            {
                ad = FTPUtl.DesDecrypt(ad);
            }

            return ad;
        }
        
        #endregion httpapi

        #region tool
        /// <summary>
        /// Called from the resource task, so the elements service is created on a background thread
        /// before Start's wait on that task ends.
        /// </summary>
        private void InitResourceDnldService()
        {
            // The element catalogue: category tree, templates and covers.
            m_elementsService = new ElementsService();
        }

        private void SetSkin()
        {
            SingletonBase<SkinManger.SkinManger>.Instance.SetSkin("");
        }

        /// <summary>
        /// 关闭服务
        /// </summary>
        private void KillService()
        {
            // Finds every process with this name, including ones left over from an earlier run.
            System.Diagnostics.Process[] serverProc = System.Diagnostics.Process.GetProcessesByName("WelteTraServer");
            foreach (var item in serverProc)
            {
                // Processes that have already exited are skipped and not disposed.
                if (item.HasExited == false)
                {
                    try
                    {
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, string.Format("close WelteTraServer process id {0} start.", item.Id));
                        // A failure to kill one process is logged and the loop goes on with the
                        // next.
                        ProccessUtil.KillProccess(item.Handle.ToInt32());
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, string.Format("close WelteTraServer process id {0} end.", item.Id));
                    }
                    catch (System.Exception ex)
                    {
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, string.Format("close WelteTraServer process id {0} exception.", item.Id), ex);
                    }
                    finally
                    {
                        // The Process object is disposed after each attempt, whether or not the
                        // kill succeeded.
                        item.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a connection to a local engine on the given port and reports whether it opened. On
        /// success it sends a LOG command pointing the engine's log at the cache path. On failure
        /// with isCheck set, the user is told and the process exits with code 1; only the 9090
        /// connection passes true.
        /// </summary>
        private bool StartCppService(ISelneTroClient client, int port, bool isCheck)
        {
            Stopwatch watch = Stopwatch.StartNew();
            var isStart = client.OpenNew("127.0.0.1", port);
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, $"{port} service run {(isStart ? "success" : "fail")} usedTime : {watch.ElapsedMilliseconds} ");
            if (isStart)
            {
                LOGDirectoryContent loginContent = new LOGDirectoryContent
                {
                    LogPath = PathUtils.CachePath
                };
                string cmd = CommandBuilder.BuildCommand(MovieCommand.LOG, loginContent);
                // The result of the log-path command is only logged and does not change the return
                // value.
                var result = client.SendCommand(cmd);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, $"set {port} server log path {(result ? "success" : "fail")} : {cmd}");
            }
            else if (isCheck)
            {
                // The message and the exit both run inside the dispatcher delegate, so the process
                // ends once the user closes the dialog.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions()
                    {
                        Buttons = ButtonType.OK,
                        DialogMessage = "The request has timed out. Please try again later."
                    });
                    System.Environment.Exit(1);
                });
            }

            return isStart;
        }

        private void StartService()
        {
            // The stopwatch started here is read by WaitServiceComplete to log how long the
            // connections took.
            serviceWatch = Stopwatch.StartNew();
            // Old WelteTraServer processes are cleared before new services are started, so the
            // ports 9090, 9099 and 9091 are not held by a previous run.
            KillService();

            // The three connections open concurrently on separate tasks that WaitServiceComplete
            // waits on together.
            defaultServiceTask = Task.Factory.StartNew(() =>
            {
                StartCppService(SelneTroClient.DefaultContext, 9090, true);
            });

            previewServiceTask = Task.Factory.StartNew(() =>
            {
                StartCppService(SelneTroClient.PreviewContext, 9099, false);
            });

            cutServiceTask = Task.Factory.StartNew(() =>
            {
                StartCppService(SelneTroClient.CutContext, 9091, false);
            });
        }

        private void WaitServiceComplete()
        {
            // Returns at once when StartService has not run, since the three tasks are then unset.
            if (defaultServiceTask == null || previewServiceTask == null || cutServiceTask == null)
                return;

            // 120000 ms is two minutes for all three connections together.
            int timeout = 120000;
            bool isCompletion = Task.WaitAll(new Task[] { defaultServiceTask, previewServiceTask, cutServiceTask }, timeout);
            if (!isCompletion)
            {
                try
                {
                    // 初始化服务失败 进程用户主动结束可能会出现这种情况
                    KillService();

                    // Send priority puts the timeout message ahead of other queued dispatcher
                    // work.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "Start timeout, close the program");
                            SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions()
                            {
                                Buttons = ButtonType.OK,
                                DialogMessage = "SolreVio SelneTro startup timeout."
                            });
                        }
                        catch (System.Exception ex)
                        {
                            SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, ex.StackTrace, ex);
                        }
                        finally
                        {
                            // The exit is in finally, so the process ends with code 1 even if
                            // showing the dialog throws.
                            System.Environment.Exit(1);
                        }
                    }, DispatcherPriority.Send);
                }
                catch (System.Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, ex.StackTrace, ex);
                    // Exits as well when the kill or the dispatcher call itself throws.
                    System.Environment.Exit(1);
                }
            }

            // Reached only when all three tasks completed within the timeout.
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, string.Format("InitCppService usedTime：{0}", serviceWatch.ElapsedMilliseconds));
        }

        /// <summary>
        /// Probes hardware acceleration through a separate connection on port 9100. Every exception
        /// is caught and logged, so the task always completes normally and DecodeAccelInfo simply
        /// stays null on failure.
        /// </summary>
        private void StartCheckHardware()
        {
            this.checkHardwareTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    var isStart = StartCppService(SelneTroClient.ExportContext, 9100, false);
                    if (isStart)
                    {
                        string cmd = CommandBuilder.BuildCommand(MovieCommand.HWACCEL, null);
                        string resultJson = SelneTroClient.ExportContext.GetHwaccelAbility(cmd);
                        if (!string.IsNullOrEmpty(resultJson))
                        {
                            DecodeAccelInfo = resultJson.FromJSON<HwaccelAbility>();
                        }
                        // Only the outcome of the query is logged; an empty answer leaves the
                        // previous value in place.
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "Check System HwaccelAbility Complete,get decodeaccelinfo " + (string.IsNullOrEmpty(resultJson) ? "fail" : "success"));
                    }
                }
                catch (System.Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.FATAL, "check system hardware exception.", ex);
                }
            });
        }

        /// <summary>
        /// Waits at most 5 seconds. When the probe finished in time, the driver warning may be
        /// shown and the export connection is closed. When it timed out, or no probe task exists
        /// (the null check yields no value), the export engine process is killed instead.
        /// </summary>
        private void WaitHardwareServer()
        {
            int timeout = 5000;
            bool? isCompletion = checkHardwareTask?.Wait(timeout);
            if (isCompletion.HasValue && isCompletion.Value)
            {
                ShowHardwareMessage();
                SelneTroClient.ExportContext.Close();
            }
            else
            {
                SelneTroClient.ExportContext.KillProcess();
            }
        }

        private void ShowHardwareMessage()
        {
            // Does nothing when no probe result exists or its device list is empty.
            if (DecodeAccelInfo != null && DecodeAccelInfo.HwList != null && DecodeAccelInfo.HwList.Count > 0)
            {
                // A single device with IsEnable false is enough to show the warning; for example,
                // with two devices where only one is disabled, the warning appears.
                var isNotAvaiable = DecodeAccelInfo.HwList.Exists(t => t.IsEnable == false);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "directx drive " + (isNotAvaiable ? "not " : "") + "avaiable.");
                if (isNotAvaiable)
                {
                    string msg = "Unsupported graphics card or driver. Please quit SelneTro, update your graphics driver to the latest version, and relaunch.";
                    msg += Environment.NewLine + Environment.NewLine + "If you choose to continue now you may experience poor performance or instability.";

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        var result = SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions()
                        {
                            Buttons = ButtonType.OkCancel,
                            DialogMessage = msg
                        });

                        // Cancel (false) or a closed dialog (null) stops the engine servers and
                        // exits with code 0; OK continues start-up.
                        if (result is false || result == null)
                        {
                            KillService();
                            System.Environment.Exit(0);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Copies four resource folders from the application data paths into the cache, one after
        /// another, then creates the elements service. Start waits on this task before initializing
        /// modules.
        /// </summary>
        private Task InitResource()
        {
            return Task.Factory.StartNew(() =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                // 把appdata的资源转移到fileCache中
                FileSystem.CopyFolder(PathUtils.TplMaterialAppPath, PathUtils.TplMaterialCachPath);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, PathUtils.TplMaterialAppPath + " Copy Fully Successful");

                FileSystem.CopyFolder(PathUtils.TempFilesAppPath, PathUtils.TempFilesCachPath);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, PathUtils.TempFilesAppPath + " Copy Fully Successful");

                FileSystem.CopyFolder(PathUtils.PhotoalbumAppPath, PathUtils.PhotoalbumCachePath);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, PathUtils.PhotoalbumCachePath + " Copy Fully Successful");

                FileSystem.CopyFolder(PathUtils.ResCacheAppPath, PathUtils.ResCachePath);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, PathUtils.ResCacheAppPath + " Copy Fully Successful");

                InitResourceDnldService();
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "InitResourceDnldService Complete");

                var usetime = $"t4 usedTime：{watch.ElapsedMilliseconds}";
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, usetime);
            });
        }

        /// <summary>
        /// Scans every assembly loaded at this moment for non-abstract types implementing IModule.
        /// Each is built through its first public constructor marked with SetupAttribute, with
        /// arguments taken from m_services by exact parameter type. Types without such a
        /// constructor are logged and skipped.
        /// </summary>
        private void LoadModules()
        {
            try
            {
                Assembly[] assemblyArr = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var item in assemblyArr)
                {
                    // GetTypes can throw for an assembly whose types fail to load; the outer catch
                    // handles that.
                    Type[] types = item.GetTypes();
                    foreach (Type type in types)
                    {
                        if (type.IsAbstract || !type.GetInterfaces().Contains(typeof(IModule)))
                            continue;

                        ConstructorInfo[] constructorInfos = type.GetConstructors();
                        ConstructorInfo constructorInfo = constructorInfos.FirstOrDefault(a => a.GetCustomAttribute(typeof(SetupAttribute)) != null);
                        if (constructorInfo == null)
                        {
                            this.Resolve<ILog>().Log(LogType.ERROR, "Failed to get module constructor, constructor without setupAttribute attribute:" + type.AssemblyQualifiedName);
                            continue;
                        }

                        List<object> arglist = new List<object>();
                        ParameterInfo[] parameterInfos = constructorInfo.GetParameters();
                        foreach (ParameterInfo attr in parameterInfos)
                        {
                            object objInstance;
                            // The key must equal the parameter type exactly; a parameter declared
                            // as a concrete class will not match a service registered under its
                            // interface.
                            if (!this.m_services.TryGetValue(attr.ParameterType, out objInstance))
                            {
                                this.Resolve<ILog>().Log(LogType.ERROR, "Failed to get module constructor argument:" + attr.ParameterType?.ToString());
                                break;
                            }
                            arglist.Add(objInstance);
                        }

                        // Activator picks the constructor whose parameters fit the collected
                        // argument list.
                        IModule module = (IModule)Activator.CreateInstance(type, arglist.ToArray());
                        m_modules.Add(module);
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.Resolve<ILog>().Log(LogType.FATAL, "LoadModules exception:" + ex.Message, ex);
                // Rethrowing makes the initModules task fault, so Start's wait on it throws and
                // Start returns false.
                throw ex;
            }
        }

        /// <summary>
        /// Initializes the modules in ascending SortIndex order, one at a time, each one
        /// synchronously on the dispatcher. For example, indexes 2, 0, 1 run as 0, 1, 2, and
        /// modules with equal indexes keep the order they were loaded in.
        /// </summary>
        private void InitModules()
        {
            if (m_modules.Count == 0)
                return;

            m_modules.OrderBy(a => a.SortIndex).ToList().ForEach(m =>
            {
                Application.Current.Dispatcher.Invoke(() => m.Initialize());
            });
        }

        /// <summary>
        /// Runs the same acceleration query as StartCheckHardware, but over the default connection
        /// instead of the export one.
        /// </summary>
        private Task CheckSystemHwaccelAbility()
        {
            return Task.Factory.StartNew(() =>
            {
                string cmd = CommandBuilder.BuildCommand(MovieCommand.HWACCEL, null);
                string resultJson = SelneTroClient.DefaultContext.GetHwaccelAbility(cmd);
                if (!string.IsNullOrEmpty(resultJson))
                {
                    DecodeAccelInfo = resultJson.FromJSON<HwaccelAbility>();
                }
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "Check System HwaccelAbility Complete,get decodeaccelinfo " + (string.IsNullOrEmpty(resultJson) ? "fail" : "success"));
            });
        }

        private ElementsService m_elementsService;
        private Task resourceTask;
        private Task skinTask;
        /// <summary>
        /// Keeps a reference to the single-instance mutex created in CheckRun for as long as this
        /// object lives.
        /// </summary>
        private Mutex m_mutex;
        /// <summary>
        /// Started in StartService and read in WaitServiceComplete.
        /// </summary>
        Stopwatch serviceWatch;
        private Task defaultServiceTask;
        private Task previewServiceTask;
        private Task cutServiceTask;
        /// <summary>
        /// Set by StartCheckHardware; stays null if that was never called, which WaitHardwareServer
        /// handles.
        /// </summary>
        private Task checkHardwareTask;

        public System.Action CloseLoadingWindow;
        public System.Action LoadMainWindow;

        #endregion
    }
}
