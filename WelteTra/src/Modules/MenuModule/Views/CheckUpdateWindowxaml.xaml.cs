/*
 * Runs a software update check through the shared CheckingUpdateLogic singleton and shows one of
 * five panels by switching Visibility properties, which the window binds to itself by setting
 * DataContext to this. Once loaded, it runs the check on a worker task and then shows either the
 * found-update panel, with version text and a description, or the no-update panel. Accepting
 * starts the download, and the singleton reports progress, completion and errors back through
 * events. Handlers are attached in the constructor and removed on Unloaded. The buttons either
 * cancel the download or call CleanUp before closing, and applying the update launches the
 * downloaded file and ends the process.
 */
using WelteTra.Modules.MenuModule.Service;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelteTra.Modules.MenuModule.Views
{
    /// <summary>
    /// CheckUpdateWindowxaml.xaml 的交互逻辑
    /// </summary>
    public partial class CheckUpdateWindowxaml : Window, INotifyPropertyChanged
    {
        private string m_updateVersion;
        private string m_currentVersion;

        public bool ApplyUpdates { get; private set; }

        private string _versionInfo;//"We found new version for 2.4"
        private string _checkingError;//"Checking error"

        //Descreption of version update
        private string _updateDescreption;
        /// <summary>
        /// Holds the download percentage exposed through UpdateProgress, fed only by ReportProcess.
        /// </summary>
        private int _updateProgress;
        /// <summary>
        /// These five fields choose the visible panel; the Show helpers below make exactly one of
        /// them Visible at a time.
        /// </summary>
        private Visibility _findUpdateVisible;
        private Visibility _noUpdateVisible;
        private Visibility _downLoadUpdateVisible;
        private Visibility _checkingUpdateVisible;
        private Visibility _DownLoadFullVisible;
        public Visibility FindUpdateVisible
        {
            get { return _findUpdateVisible; }
            set
            {
                // Returning early on an equal value avoids raising PropertyChanged when nothing
                // changed; the other Visibility setters and UpdateProgress use the same guard.
                if (value == _findUpdateVisible)
                    return;
                _findUpdateVisible = value;
                OnPropertyChanged("FindUpdateVisible");
            }
        }
        public Visibility NoUpdateVisible
        {
            get { return _noUpdateVisible; }
            set
            {
                if (value == _noUpdateVisible)
                    return;
                _noUpdateVisible = value;
                OnPropertyChanged("NoUpdateVisible");
            }
        }
        public Visibility DownLoadUpdateVisible
        {
            get { return _downLoadUpdateVisible; }
            set
            {
                if (value == _downLoadUpdateVisible)
                    return;
                _downLoadUpdateVisible = value;
                OnPropertyChanged("DownLoadUpdateVisible");
            }
        }
        public Visibility CheckingUpdateVisible
        {
            get { return _checkingUpdateVisible; }
            set
            {
                if (value == _checkingUpdateVisible)
                    return;
                _checkingUpdateVisible = value;
                OnPropertyChanged("CheckingUpdateVisible");
            }
        }

        public Visibility DownLoadFullVisible
        {
            get { return _DownLoadFullVisible; }
            set
            {
                if (value == _DownLoadFullVisible)
                    return;
                _DownLoadFullVisible = value;
                OnPropertyChanged("DownLoadFullVisible");
            }
        }

        //Update Progress (0 - 100):
        public int UpdateProgress
        {
            get { return _updateProgress; }
            set
            {
                // Repeated reports of the same percentage, such as 42 and then 42 again, raise
                // only one notification.
                if (value == _updateProgress)
                    return;
                _updateProgress = value;
                OnPropertyChanged("UpdateProgress");
            }
        }

        //Update descreption
        public string UpdateDescription
        {
            get { return _updateDescreption; }
            set
            {
                // Unlike the Visibility setters, the string setters raise a notification on every
                // assignment, even when the text is unchanged.
                _updateDescreption = value;
                OnPropertyChanged("UpdateDescription");
            }
        }

        //Version Info
        public string VersionInfo
        {
            get { return _versionInfo; }
            set
            {
                _versionInfo = value;
                OnPropertyChanged("VersionInfo");
            }
        }

        //CheckingError
        public string CheckingError
        {
            get { return _checkingError; }
            set
            {
                _checkingError = value;
                OnPropertyChanged("CheckingError");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // If nothing has subscribed yet, as during the constructor before DataContext is set,
            // the event is null and the call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private readonly IDialogService m_dialogService;
        public CheckUpdateWindowxaml(IDialogService dialogService)
        {
            InitializeComponent();

            // The owner is the one active application window; SingleOrDefault gives null when no
            // window is active, which leaves the dialog without an owner.
            this.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);

            this.m_dialogService = dialogService;
            this.Loaded += CheckUpdateWindowxaml_Loaded;
            this.Unloaded += CheckUpdateWindowxaml_Unloaded;
            // Only the checking panel starts visible, and it stays that way until CheckUpdate
            // picks a result panel.
            this.FindUpdateVisible = Visibility.Collapsed;
            this.NoUpdateVisible = Visibility.Collapsed;
            this.DownLoadUpdateVisible = Visibility.Collapsed;
            this.DownLoadFullVisible = Visibility.Collapsed;
            this.CheckingUpdateVisible = Visibility.Visible;

            // Subscribing to the singleton ties its events to this instance; the matching removals
            // are in the Unloaded handler, so the order of attach and detach must stay paired.
            SingletonBase<CheckingUpdateLogic>.Instance.ReportProcess += Instance_ReportProcess;
            SingletonBase<CheckingUpdateLogic>.Instance.FullyDownloaded += Instance_FullyDownloaded;
            SingletonBase<CheckingUpdateLogic>.Instance.DownLoadError += Instance_DownLoadError;

            // Binding the window to itself lets the XAML read these properties directly, and
            // OnPropertyChanged keeps those bindings current.
            this.DataContext = this;
        }

        private void Instance_DownLoadError(Exception exception)
        {
            // A null exception is ignored. Otherwise the dialog is shown through
            // Dispatcher.Invoke, so it is created on the window's own thread whichever thread
            // raised the event.
            if (exception != null)
            {
                this.Dispatcher.Invoke(()=>
                {
                    m_dialogService?.ShowMessageDialog(new DialogOptions()
                    {
                        Buttons = ButtonType.Ok,
                        DialogMessage = "Download Failed" + Environment.NewLine + "An error occurred while downloading the selected updates. "
                    });
                });
            }
        }

        private void Instance_FullyDownloaded(object sender, EventArgs e)
        {
            // Switches to the downloaded panel, reusing VersionInfo for the display string and
            // UpdateDescription for an install prompt built from UpdateInfo.LatestVersion.
            this.ShowDownLoadFullyWindow(SingletonBase<CheckingUpdateLogic>.Instance.UpdateVersionDisPlayStr, "SolreVio SelneTro version "
                + SingletonBase<CheckingUpdateLogic>.Instance.UpdateInfo.LatestVersion + " is fully downloaded. Wolud you like to install now?");
        }

        private void CheckUpdateWindowxaml_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here stops the singleton, which outlives this window, from calling back
            // into a window that has been unloaded.
            SingletonBase<CheckingUpdateLogic>.Instance.ReportProcess -= Instance_ReportProcess;
            SingletonBase<CheckingUpdateLogic>.Instance.FullyDownloaded -= Instance_FullyDownloaded;
            SingletonBase<CheckingUpdateLogic>.Instance.DownLoadError -= Instance_DownLoadError;
        }

        private void Instance_ReportProcess(int Percentage)
        {
            // The value is passed straight through without clamping, so the shown progress is
            // exactly what ReportProcess sends.
            this.UpdateProgress = Percentage;
        }

        private void CheckUpdateWindowxaml_Loaded(object sender, RoutedEventArgs e)
        {
            // The check runs on a thread-pool task so the checking panel can render while
            // IsCheckUpdate works; the task is not awaited, so CheckUpdate handles its own
            // exceptions.
            Task.Run(()=>{ CheckUpdate(); });
        }

        public void CheckUpdate()
        {
            try
            {
                // When IsCheckUpdate returns true, the display string and description are read
                // from the same singleton after the call returns.
                if (SingletonBase<CheckingUpdateLogic>.Instance.IsCheckUpdate())
                {
                    ShowFindUpdateWindow(SingletonBase<CheckingUpdateLogic>.Instance.UpdateVersionDisPlayStr, SingletonBase<CheckingUpdateLogic>.Instance.UpdateDescription);
                }
                else
                {
                    ShowNoUpdateWindow();
                }
            }
            catch (Exception)
            {
                // This runs on the thread-pool thread started in the Loaded handler, so the dialog
                // has to be marshalled to the UI thread; the panels are left as they were, so the
                // checking panel stays visible.
                this.Dispatcher.Invoke(()=>
                {
                    m_dialogService?.ShowMessageDialog(new DialogOptions(){
                        Buttons = ButtonType.Ok,
                        DialogMessage = "Unable to Check for Update" + Environment.NewLine + "An error occurred while checking for a software update. "});
                });
            }
        }

        private void ShowFindUpdateWindow(string versionDis, string updateDes)
        {
            // Each Show helper sets all five Visibility properties, so the result is the same
            // whatever panel was showing before.
            this.FindUpdateVisible = Visibility.Visible;
            this.DownLoadUpdateVisible = Visibility.Collapsed;
            this.CheckingUpdateVisible = Visibility.Collapsed;
            this.NoUpdateVisible = Visibility.Collapsed;
            DownLoadFullVisible = Visibility.Collapsed;

            VersionInfo = versionDis;
            UpdateDescription = updateDes;
        }

        private void ShowNoUpdateWindow()
        {
            this.FindUpdateVisible = Visibility.Collapsed;
            this.DownLoadUpdateVisible = Visibility.Collapsed;
            this.CheckingUpdateVisible = Visibility.Collapsed;
            DownLoadFullVisible = Visibility.Collapsed;
            this.NoUpdateVisible = Visibility.Visible;
        }

        private void ShowDownLoadFullyWindow(string versionDis, string updateDes)
        {
            this.FindUpdateVisible = Visibility.Collapsed;
            this.DownLoadUpdateVisible = Visibility.Collapsed;
            this.CheckingUpdateVisible = Visibility.Collapsed;
            this.NoUpdateVisible = Visibility.Collapsed;
            DownLoadFullVisible = Visibility.Visible;

            VersionInfo = versionDis;
            UpdateDescription = updateDes;
        }

        private void btn_Close_Click(object sender, MouseButtonEventArgs e)
        {
        }

        private void gridHeader_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove needs the left button held, so without it the move is marked handled and
            // skipped.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }
            try
            {
                // Lets the header drag the borderless window; any exception is logged instead of
                // being passed on to the caller.
                this.DragMove();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
            }
        }

        private void btnDownloadCancel_Click(object sender, RoutedEventArgs e)
        {
            // The download is cancelled before Close, so the singleton stops the transfer before
            // Unloaded removes the progress handlers.
            SingletonBase<CheckingUpdateLogic>.Instance.CancelDownLoad();
            this.Close();
        }

        //Applay Update 
        private void btnApplayOK_Click(object sender, RoutedEventArgs e)
        {
            // Only two panels are switched here; the other three were already collapsed when the
            // found-update panel was shown.
            FindUpdateVisible = Visibility.Collapsed;
            DownLoadUpdateVisible = Visibility.Visible;

            try
            {
                // Exceptions thrown directly by this call end up in the catch below and are
                // logged; progress, completion and later failures arrive through the
                // ReportProcess, FullyDownloaded and DownLoadError handlers.
                SingletonBase<CheckingUpdateLogic>.Instance.HttpDownLoadFile();
            }
            catch (Exception ex)
            {
                m_dialogService?.ShowMessageDialog(new DialogOptions()
                {
                    Buttons = ButtonType.Ok,
                    DialogMessage = "Download Failed" + Environment.NewLine + "An error occurred while downloading the selected updates. "
                });

                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error,ex.Message,ex);
            }
        }

        private void btnApplayCancel_Click(object sender, RoutedEventArgs e)
        {
            SingletonBase<CheckingUpdateLogic>.Instance.CancelDownLoad();
            this.Close();
        }

        private void btnNoUseUpdateOK_Click(object sender, RoutedEventArgs e)
        {
            // The no-update OK, checking OK and close buttons all call CleanUp before closing
            // rather than CancelDownLoad.
            SingletonBase<CheckingUpdateLogic>.Instance.CleanUp();
            this.Close();
        }

        private void btnCheckingOK_Click(object sender, RoutedEventArgs e)
        {
            SingletonBase<CheckingUpdateLogic>.Instance.CleanUp();
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            SingletonBase<CheckingUpdateLogic>.Instance.CleanUp();
            this.Close();
        }

        private void BtnApplayUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The downloaded file is started only when FullyDownLoadPath holds text; a null or
            // empty path leaves the window open and does nothing.
            if (!string.IsNullOrEmpty(SingletonBase<CheckingUpdateLogic>.Instance.FullyDownLoadPath))
            {
                ProcessStartInfo Info = new ProcessStartInfo
                {
                    FileName = SingletonBase<CheckingUpdateLogic>.Instance.FullyDownLoadPath
                };
                // The file is launched first, and then Environment.Exit(0) ends the whole
                // application at once, without the normal window closing or Unloaded handling.
                Process.Start(Info);
                Environment.Exit(0);
            }
        }

        private void BtnCancelUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(SingletonBase<CheckingUpdateLogic>.Instance.FullyDownLoadPath))
            {
                // Declining the install opens PathUtils.DownLoadPath in Explorer when a download
                // exists, and the window closes either way.
                Process.Start("explorer.exe", PathUtils.DownLoadPath);
            }
            this.Close();
        }
    }
}
