/*
 * Builds the application menu's view model: each menu command is bound to a handler, and most
 * handlers forward the request over the MvvmLight Messenger with a token from MessageTokenType
 * instead of doing the work here. Other handlers open modal windows, launch the help or feedback
 * address from the exe config, or switch the skin through the SkinManger singleton and then sync
 * the two skin-icon visibility flags. DoCmdExit is reached both from the exit command and from any
 * ExitApp message. It stops an active preview and asks whether to save a modified project. Cancel,
 * or a save that cancels, marks the incoming event args and skips teardown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using WelteTra.AppStart;
using WelteTra.Modules.MenuModule.Views;
using WelteTra.SkinManger;
using WelteTra.Utils;
using SelneTro.Bll.Services;
using SelneTro.Common;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Feedback;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Base;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline;
using SelneTro.StoryTimeline.Extensions;
using Application = System.Windows.Application;

namespace WelteTra.Modules.MenuModule.ViewModels
{
    public class MenuVM : ViewModelBase
    {
        /// <summary>
        /// Backing fields start as Visibility.Visible, the enum's default, until
        /// SetSelectedSkinIconImgVisibility assigns them in the constructor.
        /// </summary>
        private Visibility _skinDark;
        private Visibility _skinLighter;
        /// <summary>
        /// Kept so the exit save prompt and the update window can show dialogs through the same
        /// service.
        /// </summary>
        private readonly IDialogService m_dialogService;
        public Visibility SkinDark
        {
            get { return _skinDark; }
            set
            {
                // Returning early on an equal value means PropertyChanged is raised only on a real
                // change.
                if (value == _skinDark) return;
                _skinDark = value;
                OnPropertyChanged(() => SkinDark);
            }
        }

        public Visibility SkinLighter
        {
            get { return _skinLighter; }
            set
            {
                // Same guard as SkinDark: no notification when the value is unchanged.
                if (value == _skinLighter) return;
                _skinLighter = value;
                OnPropertyChanged(() => SkinLighter);
            }
        }

        /// <summary>
        /// All commands are assigned once in the constructor and never replaced, so bindings made
        /// after construction stay valid.
        /// </summary>
        public ICommand CmdExit { get; private set; }
        public ICommand CmdImportFromPC { get; private set; }
        public ICommand CmdManual { get; private set; }
        public ICommand CmdCheckForUpdate { get; private set; }
        public ICommand CmdAbout { get; private set; }
        public ICommand CmdFeedback { get; private set; }
        public ICommand CmdNewProject { get; private set; }
        public ICommand CmdOpenProject { get; private set; }
        public ICommand CmdSaveProject { get; private set; }
        public ICommand CmdSaveProjectAs { get; private set; }
        public ICommand CmdChangeSkin { get; private set; }

        public MenuVM(IDialogService dialogService)
        {
            m_dialogService = dialogService;
            CmdAbout = new CommandBase(DoCmdAbout);
            CmdExit = new CommandBase(DoCmdExit);
            CmdCheckForUpdate = new CommandBase(DoCmdCheckForUpdate);
            CmdImportFromPC = new CommandBase(DoCmdImportFormPC);
            CmdManual = new CommandBase(DoCmdManual);
            CmdNewProject = new CommandBase(DoCmdNewProject);
            CmdOpenProject = new CommandBase(DoCmdOpenProject);
            CmdSaveProject = new CommandBase(DoCmdSaveProject);
            CmdSaveProjectAs = new CommandBase(DoCmdSaveProjectAs);
            CmdChangeSkin = new CommandBase(DoCmdChangeSkin);
            CmdFeedback = new CommandBase(DoCmdFeedback);
            SetSelectedSkinIconImgVisibility();
            // The payload is passed to DoCmdExit unchanged, so a sender can hand in event args
            // that the exit flow may mark as handled or cancelled to stop the close.
            Messenger.Default.Register<object>(this, MessageTokenType.ExitApp, args => { DoCmdExit(args); });
        }

        private void SetSelectedSkinIconImgVisibility()
        {
            // A null or empty current skin counts as the lighter skin, so exactly one icon shows
            // on first start.
            if (string.IsNullOrEmpty(SingletonBase<SkinManger.SkinManger>.Instance.CurrentSkin))
            {
                SkinLighter = Visibility.Visible;
                SkinDark = Visibility.Hidden;
            }
            else
            {
                // Names are compared without regard to case; a name matching neither skin falls
                // through both branches and leaves both flags as they were.
                if (SingletonBase<SkinManger.SkinManger>.Instance.CurrentSkin.Equals("LighterSkin", StringComparison.OrdinalIgnoreCase))
                {
                    SkinLighter = Visibility.Visible;
                    SkinDark = Visibility.Hidden;
                }
                else if (SingletonBase<SkinManger.SkinManger>.Instance.CurrentSkin.Equals("DarkSkin", StringComparison.OrdinalIgnoreCase))
                {
                    SkinLighter = Visibility.Hidden;
                    SkinDark = Visibility.Visible;
                }
            }
        }

        private void DoCmdChangeSkin(object obj)
        {
            // A null parameter does nothing, so a menu item without a CommandParameter cannot
            // change the skin.
            if (obj == null)
            return;
            // Trimming lets a parameter such as " DarkSkin " still match "DarkSkin" in
            // SetSelectedSkinIconImgVisibility.
            string skinName = obj.ToString().Trim();
            SingletonBase<SkinManger.SkinManger>.Instance.SetSkin(skinName);
            // The new skin's menu style brings a fresh ContextMenu: the menu module binds it to this model again.
            Messenger.Default.Send<string>(skinName, MessageTokenType.RefreshMenuContext);
            // Runs after SetSkin so CurrentSkin already holds the new name when the icons are
            // chosen.
            SetSelectedSkinIconImgVisibility();
        }

        private void DoCmdSaveProjectAs(object obj)
        {
            Messenger.Default.Send<string>(string.Empty, MessageTokenType.SaveAsProject);
        }

        private void DoCmdSaveProject(object obj)
        {
            // The command parameter is forwarded as is; DoCmdExit sends the same token with its
            // event args when the user chooses to save.
            Messenger.Default.Send<object>(obj, MessageTokenType.SaveProject);
        }

        private void DoCmdOpenProject(object obj)
        {
            //first stop playing
            if (SystemState.IsEditState)
            {
                // The preview is stopped and edit state cleared before the modal file dialog
                // opens.
                MessengerHelper.Send<bool>(TimeLineTokenType.StopPreviewOnlyAudio, true);
                SystemState.IsEditState = false;
            }
            var result = FileOpration.GetFilesByCommDialog("(file)|*.mmm", false);
            // Only a selection of exactly one file opens a project; a null result or any other
            // count does nothing.
            if (result != null && result.Count == 1)
            {
                Messenger.Default.Send<Tuple<string, bool>>(Tuple.Create(result.First(), false), MessageTokenType.OpenProject);
            }
        }

        private void DoCmdNewProject(object obj)
        {
            Messenger.Default.Send<string>(string.Empty, MessageTokenType.NewProject);
        }

        private void DoCmdManual(object obj)
        {
            string url = "https://app.example/help-mm/overview.html?en-from=mmm2.0-free";
            // The exe config is reopened on every click, so an edited help_url is used on the next
            // click without a restart.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            string keyName = "help_url";
            // Without a help_url key the built-in default address is kept.
            if (config.AppSettings.Settings.AllKeys.Contains(keyName))
            {
                url = config.AppSettings.Settings[keyName].Value;
            }
            // Process.Start with an address hands it to the system's default handler, normally the
            // browser.
            Process.Start(url);
        }

        private void DoCmdImportFormPC(object obj)
        {
            Messenger.Default.Send<string>("DoCmdImportFormPC", MessageTokenType.ShowImportMedia);
        }

        private void DoCmdAbout(object obj)
        {
            var aboutWindow = new AboutWindow();
            aboutWindow.ShowDialog();
        }

        private void DoCmdFeedback(object obj)
        {
            string url = "https://app.example/feedback/mm/user-feedback.html?en-from=mmm2.3-free";
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            // A feedback_url entry replaces the default; an entry with an empty value is caught by
            // the check below.
            if (config != null && config.AppSettings.Settings.AllKeys.Contains("feedback_url"))
                url = config.AppSettings.Settings["feedback_url"].Value;
            if (string.IsNullOrEmpty(url))
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "feedback url is empty");
                return;
            }
            //is attach file
            bool attached = false;
            if (config.AppSettings.Settings.AllKeys.Contains("IsWriteUserData"))
            {
                var val = config.AppSettings.Settings["IsWriteUserData"].Value;
                // Only the exact string "1" turns on attachments; a missing key or any other value
                // leaves it off.
                attached = val == "1";
            }
            if (attached)
            {
                // The log and backup paths are passed to FeedbackManage together with the cache
                // path.
                string[] files = { PathUtils.LogPath, PathUtils.BackupPath };
                var feedback = new FeedbackManage(url)
                {
                    SoftwareSign = "mm",
                    FtpUrl = FTPUtl.Rpt_Url,
                    FtpUser = FTPUtl.Rpt_User,
                    FtpPwd = FTPUtl.Rpt_Pwd
                };
                try
                {
                    feedback.Feedback(PathUtils.CachePath, files);
                }
                catch (Exception ex)
                {
                    // A failed feedback request is logged and swallowed, so the menu command never
                    // throws from here.
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Exception, "request feedback fail", ex);
                }
            }
            else
            {
                string append = "?";
                // The flag is joined with '&' when the address already has a query, else with '?':
                // "page.html?a=1" becomes "page.html?a=1&attachid=false", "page.html" becomes
                // "page.html?attachid=false".
                if (url.Contains(append))
                    append = "&";
                string b = url + append + "attachid=false";
                Process.Start(b);
            }
        }

        /// <summary>
        /// 检测升级
        /// </summary>
        /// <param name="obj"></param>
        private void DoCmdCheckForUpdate(object obj)
        {
            // The dialog service is passed into the modal update window.
            var checkUpdate = new CheckUpdateWindowxaml(m_dialogService);
            checkUpdate.ShowDialog();
        }

        /// <summary>
        /// 退出应用程序
        /// </summary>
        private void DoCmdExit(object obj)
        {
            // A null argument is taken as the plain menu path and only logged; event args from a
            // command or close event skip the log.
            if (obj == null)
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "file exit menu close selnetro");

            // Stays false unless Cancel is chosen or a save sets the args' Handled or Cancel flag;
            // it decides whether the teardown at the end runs.
            var cancelValue = false;

            //first stop playing
            if (SystemState.IsEditState)
            {
                MessengerHelper.Send<bool>(TimeLineTokenType.StopPreviewOnlyAudio, true);
                SystemState.IsEditState = false;
                // Stopping the preview marks the project changed, so the save prompt below is
                // reached even when Saved is true.
                SingletonBase<ProjectManagerImpl>.Instance.Changed = true;
            }

            //提示用户保存没有保存的工程
            if (!SingletonBase<ProjectManagerImpl>.Instance.Saved || SingletonBase<ProjectManagerImpl>.Instance.Changed)
            {
                if (SingletonBase<ProjectManagerImpl>.Instance.CurrentProject != null)
                {
                    // Only the first operation log is checked; the prompt appears only if it holds
                    // at least one video or audio entry.
                    var operationLog = SingletonBase<ProjectManagerImpl>.Instance.CurrentProject._OperationLogs.FirstOrDefault();
                    if (operationLog != null)
                    {
                        var hasOperationLog = operationLog._videos.Count != 0 ||
                        operationLog._Audios.Count != 0;
                        if (hasOperationLog)//has operation
                        {
                            var tmp = m_dialogService.ShowMessageDialog(new DialogOptions()
                            {
                                Buttons = ButtonType.YesNoCancel,
                                DialogMessage = "The project has been modified. Do you want to save the changes?"
                            });
                            // A null result means Cancel: the caller's args are marked so it stops
                            // closing, and returning here skips the teardown.
                            if (tmp == null)//Cancel
                            {
                                //为了让main窗口继续执行CloseSafe
                                if (obj is ExecutedRoutedEventArgs)
                                {
                                    ExecutedRoutedEventArgs e = obj as ExecutedRoutedEventArgs;
                                    if (e != null)
                                    {
                                        //终止此cmd接下来的语句执行
                                        e.Handled = true;
                                        cancelValue = e.Handled;
                                    }

                                }
                                else if (obj is System.ComponentModel.CancelEventArgs)
                                {
                                    System.ComponentModel.CancelEventArgs e = obj as System.ComponentModel.CancelEventArgs;
                                    if (e != null)
                                    {
                                        //终止此cmd接下来的语句执行
                                        e.Cancel = true;
                                        cancelValue = e.Cancel;
                                    }
                                }
                                return;
                            }
                            // On Yes the save request goes out with the same args; Messenger.Send
                            // runs its handlers before returning, so reading Handled or Cancel
                            // afterwards sees any flag a save handler set to abort the exit.
                            if (tmp.HasValue && tmp.Value)
                            {
                                Messenger.Default.Send<object>(obj, MessageTokenType.SaveProject);
                                //判断是路线1：cmd 保存的cancelvalue是否为true
                                if (obj != null)
                                {
                                    cancelValue = obj is ExecutedRoutedEventArgs ?
                                        ((ExecutedRoutedEventArgs)obj).Handled : ((System.ComponentModel.CancelEventArgs)obj).Cancel;
                                }
                            }
                        }
                    }
                }
            }

            // Reached after No, after a save that left the flag unset, or when nothing needed
            // saving; the stories are cleared and thumbnail loading stopped before ProjectProcess
            // is cleared and the AppContextManager stopped.
            if (!cancelValue)
            {
                //清空资源列表
                Messenger.Default.Send<string>(string.Empty, MessageTokenType.RemoveAllStory);
                Messenger.Default.Send<string>("", MessageTokenType.StopAllThumbLoading);
                ProjectProcess.Instance.Clear();
                SingletonBase<AppContextManager>.Instance.Stop();
            }
        }
    }
}
