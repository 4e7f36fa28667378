/*
 * Hosts the application's main shell window and a small helper that runs code once an element has
 * loaded. The shell adds a radio-button menu entry for each module and activates the first one
 * added. It shows modal dialogs inside a MaskPanel over itself. maskPanel and currentElement, set
 * by ShowModalBox, tell the minimize and restore logic which dialog to hide or show again. Closing
 * goes through a project save-state check that picks which close message to send. A restart path
 * stops services and launches a helper executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Infrastructure.Commands;
using WelteTra.Utils;
using System.ComponentModel;
using System.Windows.Threading;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Entities;

using GalaSoft.MvvmLight.Messaging;

using SelneTro.Common;
using SelneTro.Common.Utls; 

using SelneTro.Common.Log4Net;
using SelneTro.Models.Model;

using System.Threading.Tasks;
using SelneTro.Common.Base;
using System.Diagnostics;

using SelneTro.Bll.Services;
using SelneTro.Bll.Repostories;
using SelneTro.Bll.CoreServices;
using SelneTro.Models;

using WelteTra.Tests;
using WelteTra.Modules.TemplateModule;
using WelteTra.CustomControls;
using WelteTra.Controls;
using WelteTra.Views;
using SelneTro.Models.Model.EnumType;
using SelneTro.Bll;
using WelteTra.AppStart;
using WelteTra.DialogViews;
using System.Windows.Interop;

namespace WelteTra
{
    public static class FrameworkElementExtensionMethods
    {
        /// <summary>
        /// Allows you to specify code that will be run when a FrameworkElement is loaded.
        /// If the element is alread loaded then the code executes immediately.
        /// </summary>
        /// <typeparam name="T">Any FrameworkElement type (e.g. Button, StackPanel)</typeparam>
        /// <param name="element">The element</param>
        /// <param name="action">The handler that should be run when the control is loaded</param>
        public static void DoWhenLoaded<T>(this T element, Action<T> action)
            where T : FrameworkElement
        {

            if (element.IsLoaded)
            {
                action(element);
            }
            else
            {
                // The handler starts as null so the lambda can refer to itself and unsubscribe on
                // first run; without this, action would run again each time WPF raised Loaded, for
                // example after the element is re-added to the visual tree.
                RoutedEventHandler handler = null;
                handler = (sender, e) =>
                {
                    element.Loaded -= handler;
                    action(element);
                };
                element.Loaded += handler;
            }
        }
    }


    /// <summary>
    /// Interaction logic for ShellView2.xaml
    /// </summary>
    public partial class ShellView2 : BaseWindow, IShellView, IShowModalBox
    {
        private string _activeModule;
        RadioButton firstModule;
        private bool isFirstModule = true;
        /// <summary>
        /// Keyed by module name; adding a second menu item with the same name replaces the earlier
        /// button here, and ActiveModuleByName uses the replacement.
        /// </summary>
        private readonly Dictionary<string, RadioButton> m_menus = new Dictionary<string, RadioButton>();
        /// <summary>
        /// Handed to EventQueue together with PreviewHandler in the constructor.
        /// </summary>
        private readonly int m_delay = 1000; // 运行间隔1秒
        private EventQueue m_previewEventQueue;
        /// <summary>
        /// Set on mouse-enter and cleared on mouse-leave or click of the PanAndZoomModule button;
        /// PreviewHandler checks it, so a leave while the queued delay is pending suppresses the
        /// preview.
        /// </summary>
        private volatile bool m_isMouseOver = false;
        public string ActiveModule
        {
            get
            {
                return _activeModule;
            }
            set
            {
                _activeModule = value;
            }
        }

        public ShellView2()
        {
            InitializeComponent();
            // 首页是否最下载
            Messenger.Default.Register<object>(this, MessageTokenType.FristPageSize, (t) =>
            {

                // Only when a Window dialog was shown through ShowModalBox are the dialog and the
                // active window hidden, so they do not stay on screen over the minimized shell;
                // the shell is re-enabled because the modal MaskPanel keeps it disabled while
                // open.
                if (maskPanel != null && currentElement is Window)
                {

                    Window element = currentElement as Window;
                    // SingleOrDefault throws if more than one window reports IsActive, and yields
                    // null if none does. The null case is skipped just below.
                    minWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);

                    if (element.IsVisible)
                        element.Visibility = Visibility.Collapsed;

                    if (minWindow != null && minWindow.IsVisible)
                        minWindow.Visibility = Visibility.Collapsed;

                    IntPtr hwnd = new WindowInteropHelper(this).Handle;

                    UnsafeMethodNative.EnableWindow(hwnd, true);


                }

                // Minimizes the shell whether or not a dialog was open.
                WindowState = WindowState.Minimized;
            });

            // The StateChanged handler shows the hidden windows again when the shell is restored.
            StateChanged += new EventHandler(ShellView2_StateChanged);
            this.ContentRendered += new EventHandler(ShellView2_ContentRendered);


            Loaded += (sender, e) =>
            {

                ProjectProcess.Instance.Start();
            };

            m_previewEventQueue = new EventQueue(PreviewHandler, m_delay);

            // Width and Height come from the screen size reported for the application's main
            // window.
            System.Drawing.Size size = ScreenUtil.GetCurrentScreenSize(Application.Current.MainWindow, false);

            Width = size.Width;
            Height = size.Height;
        }


        /// <summary>
        /// Window that was active when the FristPageSize message minimized the shell; StateChanged
        /// shows it again on restore and then clears it.
        /// </summary>
        private Window minWindow;

        /// <summary>
        /// Guards the one-time startup work in ShellView2_ContentRendered.
        /// </summary>
        private bool isFrist = true;

        /// <summary>
        /// Set by Restartup before it calls Close, so BaseWindow_Closing skips the save-check close
        /// path.
        /// </summary>
        private bool isRestarting = false;

        private MaskPanel maskPanel = null;

        /// <summary>
        /// Last element passed to ShowModalBox, stored even when it is not a Window.
        /// </summary>
        private FrameworkElement currentElement = null;


        /// <summary>
        /// Stops ProjectProcess, queues a restart notice on the UI thread, and polls every 200 ms
        /// until the notice returns or 60 s pass. It then closes all client services. Finally, on
        /// the UI thread, it closes this window and starts RestartupApplication.exe with this
        /// assembly's path as a quoted argument.
        /// </summary>
        private void Restartup()
        {

            bool? msgResult;

            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "current system collspse,must restartup.");


            ProjectProcess.Instance.Stop();

            int timeout = 60 * 1000; //一分钟后重启动

            var starttime = Environment.TickCount;
            int count = 0;

            msgResult = null;

            do
            {

                // count stays 0 until the loop condition first stores the elapsed milliseconds, so
                // the notice is queued once; after a 200 ms poll count is nonzero.
                if (count == 0)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SingletonBase<DialogService>.Instance.ShowMessageDialog(this, new
                        DialogOptions()
                        {

                            DialogMessage = "This application has encountered a critical problem and will restart automatically in one minute.",
                            Buttons = ButtonType.YesNo
                        });

                        // Set as soon as ShowMessageDialog returns, whichever button was pressed,
                        // which ends the wait.
                        msgResult = true;

                    }));
                }


                if (msgResult.HasValue)
                {
                    break;
                }
                Task.Delay(200).Wait();
            }
            // timeout is fixed at 60000, so the -1 test never holds here; if msgResult stays null
            // the loop ends after about 300 polls of 200 ms.
            while (timeout == -1 ||
            (count = Environment.TickCount - starttime) < timeout);


            //dispose all services
            SelneTroClient.DefaultContext.CloseAll();


            this.Dispatcher.Invoke(new Action(() =>
            {

                var location = Application.ResourceAssembly.Location;
                var restartHelperPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RestartupApplication.exe");
                isRestarting = true;
                // isRestarting must be true before Close, or the Closing handler would run the
                // save-check close again.
                this.Close();

                // UseShellExecute must be false for the standard input and output redirection to
                // be allowed.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = restartHelperPath,
                    Arguments = "\"" + location + "\"",
                    UseShellExecute = false,
                    CreateNoWindow = true, //不显示controller的dos窗口
                    RedirectStandardInput = true, // 把需要再dos窗口下执行的命令用流的方式重定向到本dotnet窗体的命令输入
                    RedirectStandardOutput = true
                };

                Process.Start(startInfo);

                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "running application restartup.");


            }));


        }




        void ShellView2_ContentRendered(object sender, EventArgs e)
        {

            if (AppContextManager.Instance.CloseLoadingWindow != null) AppContextManager.Instance.CloseLoadingWindow();

            // Runs once: a null recent-project list sends EmptyView, while an empty array does
            // not. Device info is recorded on every first render.
            if (isFrist)
            {
                isFrist = false;

                //recent project
                string[] recentProject = RecentProjectRepository.ExistRecentProject();
                if (recentProject == null)
                {
                    Messenger.Default.Send("shellView", MessageTokenType.EmptyView);
                }

                //每次打开自动记录设备信息
                new DMPService().RecordDeviceInfoSyn();
            }


        }

        /// <summary>
        /// On restore, shows the collapsed dialog again, then the window hidden at minimize, and
        /// clears minWindow. A minimize from elsewhere, such as the taskbar, hides only the dialog.
        /// </summary>
        void ShellView2_StateChanged(object sender, EventArgs e)
        {

            if (WindowState != WindowState.Minimized)
            {
                if (maskPanel != null && currentElement is Window)
                {

                    Window element = currentElement as Window;

                    if (element.Visibility == Visibility.Collapsed)
                    {
                        element.Visibility = Visibility.Visible;
                    }

                    if (minWindow != null && minWindow.Visibility == Visibility.Collapsed)
                    {
                        minWindow.Visibility = Visibility.Visible;
                        minWindow = null;
                    }
                }
            }
            else
            {
                if (maskPanel != null && currentElement is Window)
                {

                    Window element = currentElement as Window;

                    if (element.IsVisible)
                        element.Visibility = Visibility.Collapsed;
                }
            }
        }

        #region 预览事件


        /// <summary>
        /// Callback of m_previewEventQueue. It ignores any arg that is not the point, visibility
        /// and video tuple queued on mouse-enter. While the pointer is still over the button, it
        /// resends that tuple's items on the Preview token from the UI thread.
        /// </summary>
        private void PreviewHandler(object sender, object arg)
        {
            if (m_isMouseOver)
            {
                var agrs = arg as Tuple<System.Windows.Point, Visibility, HelpVideoEnum>;
                if (agrs is null)
                {
                    return;
                }
                this.Dispatcher.Invoke(() =>
                {
                    Messenger.Default.Send(Tuple.Create(agrs.Item1, agrs.Item2, agrs.Item3), MessageTokenType.Preview);
                });
            }
        }

        #endregion


        #region 事件

        /// <summary>
        /// The command's routed args are passed on to the shared close logic.
        /// </summary>
        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, string.Format("closecommand selnetro {0}", e.OriginalSource));

            this.Close(e);
        }

        private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
           

            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "closing selnetro");

            // Passes the CancelEventArgs on, so listeners of the close messages receive either
            // these or the command's ExecutedRoutedEventArgs.
            if (!isRestarting)this.Close(e);
        }


        /// <summary>
        /// Folds edit state into Changed before deciding. For example, Saved true, Changed false
        /// and IsEditState true make Changed true, so WindowClosed is sent with the args. Only a
        /// saved and unchanged project sends EditedState and CloseAppWindow, then stops
        /// AppContextManager and clears ProjectProcess.
        /// </summary>
        private void Close(object routedEvent)
        {

            Messenger.Default.Send(string.Empty, MessageTokenType.RootWindow);

            SingletonBase<ProjectManagerImpl>.Instance.Changed = SingletonBase<ProjectManagerImpl>.Instance.Changed || SystemState.IsEditState;

            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info,string.Format("close selnetro saved:{0} changed:{1} editstate:{2}" ,
                SingletonBase<ProjectManagerImpl>.Instance.Saved,
                SingletonBase<ProjectManagerImpl>.Instance.Changed,
                SystemState.IsEditState));

            if (!SingletonBase<ProjectManagerImpl>.Instance.Saved || SingletonBase<ProjectManagerImpl>.Instance.Changed)
            {
                Messenger.Default.Send<object>(routedEvent, MessageTokenType.WindowClosed);
            }
            else
            {
                Messenger.Default.Send(string.Empty, MessageTokenType.EditedState);
                Messenger.Default.Send<object>(routedEvent, MessageTokenType.CloseAppWindow);
                // 清除所有的图片打开进程
                AppContextManager.Instance.Stop();
                ProjectProcess.Instance.Clear();
            }
        }


        #endregion

        /// <summary>
        /// 新增菜单栏
        /// </summary>
        public void AddMenuItem(MenuCommand info)
        {
            RadioButton myBtn = new RadioButton();
            myBtn.GroupName = "MenuButton";
            myBtn.Name = "rdo" + info.MenuCommandInfo.ModuleName;

            Image img = new Image();

            BitmapImage myBitmapImage = new BitmapImage();
            img.Stretch = Stretch.Fill;
            // The image gets only a tag and Fill stretch here; its look comes from the style
            // looked up by BtnStyleKey.
            img.Tag = info.MenuCommandInfo.ImageTag;
            myBtn.Content = img;

            // A resource reference resolves the style by key when it becomes available and follows
            // later changes to that resource.
            myBtn.SetResourceReference(RadioButton.StyleProperty, info.MenuCommandInfo.BtnStyleKey);
            myBtn.Tag = info.MenuCommandInfo.MenuType.ToString();
            myBtn.Command = info.MenuDelegateCommand;
            myBtn.CommandParameter = info.MenuCommandInfo;
            // Back-reference from the menu info to its button.
            info.MenuCommandInfo.Tag = myBtn;
            if (info.MenuCommandInfo.MenuType == TopMenuType.Right)
            {
                RightMenuView.AddMenuButton = myBtn;
            }
            else
            {
                LeftMenuView.AddMenuButton = myBtn;
            }
            m_menus[info.MenuCommandInfo.ModuleName] = myBtn;

            // Only the first button ever added is executed and checked; its command gets a null
            // parameter, not CommandParameter.
            if (isFirstModule)
            {
                firstModule = myBtn;
                firstModule.Command.Execute(null);
                firstModule.IsChecked = true;
            }
            isFirstModule = false;

            // Only the PanAndZoomModule button gets the hover preview.
            if (info.MenuCommandInfo.ModuleName == "PanAndZoomModule")
            {
                myBtn.MouseEnter += (sender, e) =>
                {
                    m_isMouseOver = true;
                    // Screen position of the button's bottom-right corner, sent as the preview
                    // anchor.
                    System.Windows.Point arg = myBtn.PointToScreen(new System.Windows.Point(myBtn.ActualWidth, myBtn.ActualHeight));
                    m_previewEventQueue.OnHandler(e, Tuple.Create(arg, Visibility.Visible, HelpVideoEnum.BeginDynamics));
                };
                myBtn.MouseLeave += (sender, e) =>
                {
                    // Pending queued previews are dropped before the flag is cleared, then a
                    // Collapsed tuple with a default point hides any preview shown.
                    m_previewEventQueue.Clear();
                    m_isMouseOver = false;
                    Messenger.Default.Send(Tuple.Create(new System.Windows.Point(), Visibility.Collapsed, HelpVideoEnum.BeginDynamics), MessageTokenType.Preview);
                };
                myBtn.Click += (sender, e) =>
                {
                    m_previewEventQueue.Clear();
                    m_isMouseOver = false;
                    Messenger.Default.Send(Tuple.Create(new System.Windows.Point(), Visibility.Collapsed, HelpVideoEnum.BeginDynamics), MessageTokenType.Preview);
                };
            }
        }

        /// <summary>
        /// Returns one entry keyed by width with the height as value; a 1920 by 1080 window gives
        /// {1920: 1080}.
        /// </summary>
        public Dictionary<double, double> GetSize()
        {

            Dictionary<double, double> dis = new Dictionary<double, double>();

            Double heit = this.Height;
            Double wid = this.Width;

            dis.Add(wid, heit);

            return dis;
        }

        /// <summary>
        /// An unknown module name does nothing; a known one is executed with a null parameter and
        /// checked, like the first module in AddMenuItem.
        /// </summary>
        public void ActiveModuleByName(string moduleName)
        {
            RadioButton btn;
            if (m_menus.TryGetValue(moduleName, out btn))
            {
                btn.Command.Execute(null);
                btn.IsChecked = true;
            }
        }



        public bool? ShowModalBox(FrameworkElement contentElement)
        {
            return ShowModalBox(contentElement, null);
        }

        /// <summary>
        /// Returns false when the element is null, is not a Window, or showing throws (the error is
        /// logged). Otherwise it returns the MaskPanel's ShowDialog result, with the panel sized to
        /// the shell's actual size and given windowClosed.
        /// </summary>
        public bool? ShowModalBox(FrameworkElement contentElement, Action<bool> windowClosed)
        {


            bool? result = false;

            currentElement = contentElement;

            try
            {

                if (contentElement != null && contentElement is Window)
                {
                    maskPanel = new MaskPanel(ActualWidth, ActualHeight, contentElement as Window, windowClosed);
                    maskPanel.Owner = this;

                    result = maskPanel.ShowDialog();
                }

            }
            catch (Exception ex)
            {

                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
            }



            return result;

        }




        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var result = SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions()
            {

                Buttons = ButtonType.YesNo,
                DialogMessage = "21323214124",
                DialogTitle = "提示"
            });

            // Returns on a null or false result, so the check below only sees true.
            if (!result.HasValue || !result.Value) return;

            if (result.Value)
            {

                MessageBox.Show("OK");
            }



        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

            SingletonBase<DialogService>.Instance.ShowView(new InfoMessageView("iuyfqwi ufyquwiyfiuqwfyiuqw fywiuqyf 12312312 321312315 uiqw yfuqiyf uqiwyfu 23213 421421 4结束"), new DialogOptions()
            {

                Buttons = ButtonType.YesNo
            });
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            var dlg = new TemplateEditWindow();
            dlg.InitTplCreateInfo();
            dlg.ShowDialog();
        }

        private void debug1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void debug2_Click(object sender, RoutedEventArgs e)
        {
            AppContextManager.Instance.NavService.CloseView(RegionNames.EditRegion);
        }

        private void debug3_Click(object sender, RoutedEventArgs e)
        {
            ProjectWindow d = new ProjectWindow();
            d.Show();
        }

        private void debug4_Click(object sender, RoutedEventArgs e)
        {
            Window1 win = new Window1();
            win.Show();
        }

        private void TextBlock_DragEnter(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// Handles only a List of MaterialModel payload. The text becomes the count line followed
        /// by one DisplayName per line, so two items A and B give "2:", "A、", "B、".
        /// </summary>
        private void TextBlock_Drop(object sender, DragEventArgs e)
        {
            TextBlock b = sender as TextBlock;
            if (b is null)
            {
                return;
            }
            var listFile = e.Data.GetData(typeof(List<MaterialModel>)) as List<MaterialModel>;
            if (listFile != null)
            {
                StringBuilder files = new StringBuilder();
                files.AppendLine(listFile.Count.ToString() + ":");
                foreach (MaterialModel str in listFile)
                {
                    files.AppendLine(str.DisplayName + "、");
                }
                b.Text = files.ToString();
                e.Handled = true;
            }
        }

        private void debug5_Click(object sender, RoutedEventArgs e)
        {

        }

        private void debug6_Click(object sender, RoutedEventArgs e)
        {
            AppContextManager.Instance.NavService.CloseView(RegionNames.TextEditRegion);
        }

        private void debug7_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {

        }

        private void BaseWindow_KeyUp(object sender, KeyEventArgs e)
        {

        }




        /// <summary>
        /// Key-ups for Space, Left, Right and Return anywhere in the window send SkipCurrentView;
        /// the event is not marked handled, so child elements still receive it.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            if (e.Key == Key.Space || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Return)
                Messenger.Default.Send(e, MessageTokenType.SkipCurrentView);
        }

        /// <summary>
        /// Same as Button_Click_3 except that the template window is set up with
        /// InitTplCreateInfo2.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new TemplateEditWindow();
            dlg.InitTplCreateInfo2();
            dlg.ShowDialog();
        }
    }
}
