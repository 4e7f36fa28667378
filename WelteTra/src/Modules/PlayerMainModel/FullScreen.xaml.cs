/*
 * Runs a full-screen playback window whose embedded panel is handed to an external player, and
 * mirrors that player's progress, status and volume in a control bar that slides into view when
 * the pointer moves. Once loaded, the window sends a PRE_FULL_SCREEN command with true for the
 * panel; a close routed through the private Close sends it again with false before the window
 * shuts. PlayManager events are marshalled through a SynchronizationContext captured in the
 * constructor. Two Windows Forms timers share the f_show, gbPlayMove and isMouseMove flags: one
 * watches the pointer and the other animates the bar's bottom margin.
 */
using SelneTro.Bll;
using SelneTro.Bll.Factoty;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace WelteTra.Modules.PlayerMainModel
{
    /// <summary>
    /// FullScreen.xaml 的交互逻辑
    /// </summary>
    public partial class FullScreen : Window
    {
        #region 定义

        /// <summary>
        /// Taken from the shared singleton in the constructor, so it is null until then; it logs
        /// start-up time, command failures and play results.
        /// </summary>
        private SolreVioLoger f_loger = null;//日志
        [DllImport("user32.dll", EntryPoint = "ShowCursor", CharSet = CharSet.Auto)]
        public static extern void ShowCursor(int status);
        public static readonly string f_mlt_xmlfile = "TempFiles/fullscreen.mmp";
        public Double volume = 0;//声音值
        //显示控制
        private bool f_show = false;
        /// <summary>
        /// Current bottom margin of GdPlay; Timer_Tick moves it one unit per tick between
        /// BottomMove (hidden) and topMove (fully shown).
        /// </summary>
        private double gbPlayMove = -80;
        private double topMove = 0;//向上移动值
        /// <summary>
        /// With topMove at 0, a full slide in either direction takes 80 ticks of the animation
        /// timer.
        /// </summary>
        private double BottomMove = -80;//向下移动值

        //实时取控件值刷新播放情况
        private int f_realTime;
        private double oldplyaMove = 0;
        /// <summary>
        /// Last pointer position seen by the mouse check; it starts at (0,0), so the first check
        /// after opening normally counts as a move and shows the bar.
        /// </summary>
        private Point f_point = new Point();//判断鼠标是否移动
        /// <summary>
        /// Drives the slide animation in Timer_Tick; it is started and stopped repeatedly and only
        /// disposed in Window_Closed.
        /// </summary>
        private System.Windows.Forms.Timer f_animation_timer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer f_mouseCheck_timer = new System.Windows.Forms.Timer();
        //进程刷新同步上下文
        private SynchronizationContext f_synContext;
        //声音
        private int oldsliderVolum = 0, mainoldVolum = 10;
        /// <summary>
        /// Set while the pointer moves over GdPlay and cleared on mouse leave; while true,
        /// Timer_Tick never slides the bar down.
        /// </summary>
        private bool isMouseMove = false;
        /// <summary>
        /// While true, pointer movement does not reopen the bar; Grid_MouseLeave resets it to
        /// false.
        /// </summary>
        private bool timerShowStop = false;
        #endregion

        #region 事件
        /// <summary>
        /// Raised only from Window_Closed, carrying the volume slider's final value so the owner
        /// can take it over.
        /// </summary>
        public delegate void dgCloseFull(double volume);
        public event dgCloseFull CloseFull;


        #endregion
        public FullScreen()
        {
            InitializeComponent();
            //使窗口的所有者
            Owner = Application.Current.MainWindow;

            // Times the constructor only; the elapsed milliseconds are logged at its end.
            Stopwatch watch = Stopwatch.StartNew();

            //控制动画
            f_animation_timer.Tick += new EventHandler(Timer_Tick);
            // Asks for a 1 ms interval, but a Windows Forms timer ticks no faster than the system
            // timer resolution, so 80 ticks take visibly longer than 80 ms.
            f_animation_timer.Interval = 1;
            f_animation_timer.Start();

            //控制鼠标检查
            f_mouseCheck_timer.Tick += new EventHandler(F_mouseCheck_Timer_Tick);
            f_mouseCheck_timer.Interval = 200;
            f_mouseCheck_timer.Start();


            f_loger = SingletonBase<SolreVioLoger>.Instance;
            // Must be captured on the UI thread and before the next call, because both PlayManager
            // handlers Post through it to touch controls.
            f_synContext = SynchronizationContext.Current;
            //初始化播放状态
            this.PlayManager_OnPlayStatusChanged(null, PlayerMainVM.PlayManager.Status);
            //注册播放事件
            PlayerMainVM.PlayManager.OnPlayProgressChanged += F_playManager_OnPlayProgressChanged;
            PlayerMainVM.PlayManager.OnPlayStatusChanged += PlayManager_OnPlayStatusChanged;

            this.Loaded += new RoutedEventHandler(this.FullScreenForm_Load);
            // Registered with handledEventsToo set to true, so the handler still runs when the
            // progress bar has already marked MouseDown as handled.
            this.pBarPro.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(this.pBarPro_MouseDown), true);
            //输出时间分析进度条界面的建立起来的时间
            long longTime = watch.ElapsedMilliseconds;
            f_loger.Log(LogType.INFO, String.Format("During main interface initialization,FullScreenForm：{0}", longTime), null);
        }

        private void FullScreenForm_Load(object sender, EventArgs e)
        {
            // ResetDisplay runs on a worker task; it marshals onto the panel's own thread with
            // playPanel.Invoke before reading the handle and size.
            Task.Factory.StartNew(() =>
            {
                ResetDisplay(true);
            });
        }

        #region 鼠标检查控制音乐播放条显示
        /// <summary>
        /// Every 200 ms this compares the pointer to f_point; a changed position sets f_show and
        /// restarts the animation. f_point is updated only inside that branch, so while
        /// timerShowStop is true a move is still reported on a later tick.
        /// </summary>
        private void F_mouseCheck_Timer_Tick(object sender, EventArgs e)
        {
            if (f_point != Mouse.GetPosition(this))
            {
                if (!timerShowStop)
                {
                    f_show = true;
                    if (!f_animation_timer.Enabled)
                    {
                        f_animation_timer.Start();
                    }
                    f_point = Mouse.GetPosition(this);
                }
            }
        }

        /// <summary>
        /// While f_show is true the margin rises by one per tick until it equals topMove, then
        /// f_show clears. Each later tick lowers it by one until it reaches BottomMove and the
        /// timer stops. Example: from -80 it takes 80 ticks to reach 0, then 80 more to return.
        /// Exact equality works because the values stay whole numbers.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (this.f_show)
            {
                if (this.gbPlayMove != this.topMove)
                {
                    this.gbPlayMove++;
                    this.GdPlay.Margin = new Thickness(0, 0, 0, this.gbPlayMove);
                }
                else
                {
                    this.f_show = false;
                }
            }
            else
            {
                if (isMouseMove)
                {
                    // Leaves the bar where it is while the pointer is over it; the timer keeps
                    // ticking.
                    return;
                }
                if (this.gbPlayMove != this.BottomMove)
                {
                    this.gbPlayMove--;
                    this.GdPlay.Margin = new Thickness(0, 0, 0, this.gbPlayMove);
                }
                else
                {
                    // At the hidden position the timer stops; F_mouseCheck_Timer_Tick or
                    // Grid_MouseLeave restarts it.
                    this.f_animation_timer.Stop();
                }
            }
        }
        #endregion
        //重置显示
        private void ResetDisplay(Boolean powerSwith)
        {
            // Sends PRE_FULL_SCREEN with the flag, the panel's window handle, its size and the
            // current frame number. A failed send is only logged. If the player is playing
            // afterwards, Play(0) is called and its result logged.
            if (this.playPanel != null)
            {
                this.playPanel.Invoke(new Action(() =>
                {
                    if (PlayerMainVM.PlayManager != null)
                    {
                        FullScreenInstruction FullScreenInstruction = new FullScreenInstruction()
                        {
                            FullScreen = powerSwith,
                            Profile = "atsc_450p_25",
                            WindowID = this.playPanel.Handle.ToInt32(),
                            Width = this.playPanel.Width,
                            Height = this.playPanel.Height,
                            Position = PlayerMainVM.PlayManager.CurrentFrameNo
                        };
                        string command = CommandBuilder.BuildCommand(MovieCommand.PRE_FULL_SCREEN, FullScreenInstruction);

                        bool isSucced = PlayerMainVM.ClientProxy.PlayControl(command);
                        if (!isSucced)
                        {
                            f_loger.Log(LogType.ERROR, "Reset display error", null);
                        }
                        if (PlayerMainVM.PlayManager.Status == PlayStatus.Playing)
                        {
                            var playResult = PlayerMainVM.PlayManager.Play(0);
                            f_loger.Log(LogType.INFO, String.Format("PRE_FULL_SCREEN command {0} set play status result {1}", powerSwith, playResult), null);
                        }
                    }
                }));
            }
        }
        //同步控件读取播放进度
        public int RealTimePro
        {
            get
            {
                return f_realTime;
            }
            set
            {
                // The stored field changes only on a new value, but the bar's Value is assigned on
                // every set.
                if (value != f_realTime)
                {
                    f_realTime = value;
                }

                pBarPro.Value = value;
            }
        }
        #region 播放进度处理与更新
        private void F_playManager_OnPlayProgressChanged(object sender, PlayProgressInfo e)
        {
            // Runs on the captured UI context, so pBarPro and the text blocks are changed only on
            // their owning thread.
            f_synContext.Post((p) =>
            {
                if (pBarPro.Maximum != e.TotalFrameNo)
                {
                    pBarPro.Maximum = e.TotalFrameNo;
                }
                String current = e.CurrentTimeStr;
                String total = e.TotalTimeStr;
                // A total of exactly "00:00:00.01" is displayed as "00:00:00.00".
                if (total == "00:00:00.01")
                {
                    total = "00:00:00.00";
                }
                // The back button is disabled while the current time is empty or zero, since there
                // is nothing earlier to go back to.
                if (current == "" || current == "00:00:00.00")
                {
                    this.BtnOn.IsEnabled = false;
                }
                else
                {
                    if (!this.BtnOn.IsEnabled)
                    {
                        this.BtnOn.IsEnabled = true;
                    }
                }
                // When both strings are empty, the maximum and the back button may change above,
                // but the texts and bar position stay as they are.
                if (total == "" && current == "")
                {
                }
                else if (e.TotalFrameNo == 0)
                {
                    // With no total frame count the texts are still shown, but the bar is reset to
                    // 0.
                    this.tbCurrentTimeStr.Text = current;
                    this.tbTotalTimeStr.Text = total;
                    this.RealTimePro = 0;
                }
                else
                {
                    this.RealTimePro = e.CurrentFrameNo;
                    try
                    {
                        this.tbCurrentTimeStr.Text = current;
                        this.tbTotalTimeStr.Text = total;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }, null);
        }
        #endregion

        #region 播放状态处理时刷新界面
        private void PlayManager_OnPlayStatusChanged(object sender, PlayStatus e)
        {
            f_synContext.Post((state) =>
            {

                // Playing shows the stop button; Pause, Stop and PlayCompleted show the play
                // button. Any other status leaves both buttons unchanged.
                switch (e)
                {
                    case PlayStatus.Playing:
                        this.BtnStop.Visibility = Visibility.Visible;
                        this.BtnPlay.Visibility = Visibility.Hidden;
                        break;
                    case PlayStatus.Pause:
                        this.BtnStop.Visibility = Visibility.Hidden;
                        this.BtnPlay.Visibility = Visibility.Visible;
                        break;
                    case PlayStatus.Stop:
                    case PlayStatus.PlayCompleted:

                        this.BtnStop.Visibility = Visibility.Hidden;
                        this.BtnPlay.Visibility = Visibility.Visible;
                        break;
                }
            }, null);
        }
        #endregion

        #region 播放同步+ 声音同步
        /// <summary>
        /// Copies the main window's time texts, volume and progress into this window. The explicit
        /// sliderVolum_ValueChanged call applies the volume and updates the label even if setting
        /// Value raised no change event because the value was equal.
        /// </summary>
        public void SyncCurrentTime(string currentTime, string totalTime, double volume, int mainoldVolum, System.Windows.Controls.Slider prgressBar)
        {
            this.tbCurrentTimeStr.Text = currentTime;
            this.tbTotalTimeStr.Text = totalTime;
            this.sliderVolum.Value = volume;
            this.mainoldVolum = mainoldVolum;
            sliderVolum_ValueChanged(null, null);
            this.pBarPro.Maximum = prgressBar.Maximum;
            this.pBarPro.Value = prgressBar.Value;
            // The value is truncated first, so 0.7 gives 0 and leaves the back button disabled.
            this.BtnOn.IsEnabled = (int)prgressBar.Value > 0 ? true : false;
        }
        #endregion
        #region 控制栏命令与设置
        private void BtnShutDown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Swaps the buttons at once, toggles through CmdPlay on a worker task, and keeps the newly
        /// shown stop button disabled until the task ends. The continuation runs even if CmdPlay
        /// throws.
        /// </summary>
        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            this.BtnStop.Visibility = Visibility.Visible;
            this.BtnPlay.Visibility = Visibility.Hidden;
            this.BtnStop.IsEnabled = false;
            Task.Factory.StartNew(() => { CmdPlay(); }).ContinueWith((t) =>
            {
                this.BtnStop.Dispatcher.Invoke(() =>
                {
                    this.BtnStop.IsEnabled = true;
                });
            });
        }
        /// <summary>
        /// Same toggle as BtnPlay_Click with the roles reversed: CmdPlay pauses when playing, and
        /// the play button stays disabled until the worker finishes.
        /// </summary>
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {

            this.BtnStop.Visibility = Visibility.Hidden;
            this.BtnPlay.Visibility = Visibility.Visible;
            this.BtnPlay.IsEnabled = false;
            Task.Factory.StartNew(() => { CmdPlay(); }).ContinueWith((t) =>
            {
                this.BtnPlay.Dispatcher.Invoke(() => { this.BtnPlay.IsEnabled = true; });
            });
        }
        /// <summary>
        /// Steps back on a worker task; the button is re-enabled only if the player is not at frame
        /// 0 afterwards.
        /// </summary>
        private void BtnOn_Click(object sender, RoutedEventArgs e)
        {
            BtnOn.IsEnabled = false;
            Task.Factory.StartNew(() =>
            {
                PlayerMainVM.PlayManager.Back();
            }).ContinueWith((t) =>
            {
                BtnOn.Dispatcher.Invoke(() =>
                {
                    if (PlayerMainVM.PlayManager.CurrentFrameNo != 0) BtnOn.IsEnabled = true;
                });
            });
        }
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.IsEnabled = false;
            Task.Factory.StartNew(() =>
            {
                PlayerMainVM.PlayManager.Next();
            }).ContinueWith((t) =>
            {
                this.BtnNext.Dispatcher.Invoke(() => { this.BtnNext.IsEnabled = true; });
            });
        }
        private void BtnRST_Click(object sender, RoutedEventArgs e)
        {
            PlayerMainVM.PlayManager.Stop();
        }
        /// <summary>
        /// Stores the current volume before zeroing the slider; the resulting ValueChanged sets
        /// volume 0 on the player.
        /// </summary>
        private void BtnVoice_Click(object sender, RoutedEventArgs e)
        {
            this.BtnVoice.Visibility = Visibility.Hidden;
            this.BtnSilence.Visibility = Visibility.Visible;
            oldsliderVolum = (int)sliderVolum.Value;
            this.sliderVolum.Value = 0;
        }
        /// <summary>
        /// Restores the stored volume; if it was 0, mainoldVolum is used instead, which is 10
        /// unless SyncCurrentTime set another value.
        /// </summary>
        private void BtnSilence_Click(object sender, RoutedEventArgs e)
        {
            this.BtnVoice.Visibility = Visibility.Visible;
            this.BtnSilence.Visibility = Visibility.Hidden;
            if (this.oldsliderVolum == 0)
            {
                this.sliderVolum.Value = mainoldVolum;
            }
            else
            {
                this.sliderVolum.Value = this.oldsliderVolum;
            }
        }
        /// <summary>
        /// Converts the slider value to a fraction before SetVolume, e.g. 35 becomes 0.35. The
        /// label shows the raw value, and the mute and unmute buttons are swapped only when
        /// SetVolume returns true. Sender and args are not read, which lets SyncCurrentTime pass
        /// nulls.
        /// </summary>
        private void sliderVolum_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double a = sliderVolum.Value / 100;
            var result = PlayerMainVM.PlayManager.SetVolume(a);
            lblVolum.Content = sliderVolum.Value;
            if (result && a == 0)
            {
                BtnVoice.Visibility = Visibility.Hidden;
                BtnSilence.Visibility = Visibility.Visible;
            }
            else if (result && a > 0)
            {
                BtnVoice.Visibility = Visibility.Visible;
                BtnSilence.Visibility = Visibility.Hidden;
            }
        }
        private void pBarPro_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion
        #region 全屏事件处理
        /// <summary>
        /// Escape closes through the private Close. Space toggles play synchronously on the UI
        /// thread, unlike the buttons. Left and Right step back and forward, and Return stops.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    this.Close();
                    break;
                case Key.Space:
                    BtnPlay.Focus();
                    CmdPlay();
                    break;
                case Key.Left:
                    PlayerMainVM.PlayManager.Back();
                    break;
                case Key.Right:
                    PlayerMainVM.PlayManager.Next();
                    break;
                case Key.Return:
                    PlayerMainVM.PlayManager.Stop();
                    break;
            }
        }
        //播放与暂停切换
        private void CmdPlay()
        {
            // Playing pauses. Pause, Stop and PlayCompleted resume from CurrentFrameNo. Other
            // statuses do nothing.
            switch (PlayerMainVM.PlayManager.Status)
            {
                case PlayStatus.Playing:
                    PlayerMainVM.PlayManager.Pause();
                    break;
                case PlayStatus.Pause:
                    PlayerMainVM.PlayManager.Play(PlayerMainVM.PlayManager.CurrentFrameNo);
                    break;
                case PlayStatus.Stop:
                case PlayStatus.PlayCompleted:
                    PlayerMainVM.PlayManager.Play(PlayerMainVM.PlayManager.CurrentFrameNo);
                    break;
            }
        }
        //退出全屏播放
        private void Close()
        {
            // Unsubscribing first keeps late progress or status posts from touching this window
            // while it closes.
            PlayerMainVM.PlayManager.OnPlayProgressChanged -= F_playManager_OnPlayProgressChanged;
            PlayerMainVM.PlayManager.OnPlayStatusChanged -= PlayManager_OnPlayStatusChanged;
            // Called on the UI thread, so playPanel.Invoke runs the exit command synchronously
            // before base.Close. Closes that skip this method reach Window_Closed without sending
            // it.
            this.ResetDisplay(false);
            base.Close();
        }
        #endregion

        // 双击播放区域退出全屏
        private void playPanel_Click(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // CloseFull is raised once, by Window_Closed.
            this.Close();
        }
        private void playPanel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        private void GdPlay_MouseMove(object sender, MouseEventArgs e)
        {
            // Marks the pointer as over the bar; if the bar is not rising, the timer stops so it
            // stays where it is.
            isMouseMove = true;
            if (!f_show)
            {
                f_animation_timer.Stop();
            }
        }
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restarts the animation with isMouseMove cleared, so the bar slides back down from
            // its current position.
            f_animation_timer.Start();
            isMouseMove = false;
            timerShowStop = false;
        }
        private void pBarPro_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void GdPlay_MouseMove_1(object sender, MouseEventArgs e)
        {
            f_animation_timer.Stop();
        }

        private void GdPlay_MouseLeave(object sender, MouseEventArgs e)
        {
            f_animation_timer.Stop();
        }

        /// <summary>
        /// Seeks while the left button is held, using the truncated bar value, e.g. 123.8 seeks to
        /// frame 123.
        /// </summary>
        private void pBarPro_MouseMove(object sender, MouseEventArgs e)
        {
            if (PlayerMainVM.PlayManager == null)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            int position = (int)pBarPro.Value;
            PlayerMainVM.PlayManager.Seek(position, MovieCommand.SEEK);
        }

        /// <summary>
        /// Runs for every way the window closes. It stops and disposes both timers, removes the
        /// handlers again and raises CloseFull once with the final volume.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            f_animation_timer.Stop();
            f_animation_timer.Dispose();
            f_mouseCheck_timer.Stop();
            f_mouseCheck_timer.Dispose();
            PlayerMainVM.PlayManager.OnPlayProgressChanged -= F_playManager_OnPlayProgressChanged;
            PlayerMainVM.PlayManager.OnPlayStatusChanged -= PlayManager_OnPlayStatusChanged;
            if (this.CloseFull != null)
            {
                this.CloseFull(this.sliderVolum.Value);
            }
        }
        private void pBarPro_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Like pBarPro_MouseMove, but skips the seek when the player is already on that frame.
        /// </summary>
        private void pBarPro_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (PlayerMainVM.PlayManager == null)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            int position = (int)pBarPro.Value;
            if (PlayerMainVM.PlayManager.CurrentFrameNo != position)
            {
                PlayerMainVM.PlayManager.Seek(position, MovieCommand.SEEK);
            }
        }

        /// <summary>
        /// Seeks once more when a drag ends, whether or not the frame changed.
        /// </summary>
        private void sldProgress_DragCompleted(object sender, RoutedEventArgs e)
        {
            int position = (int)pBarPro.Value;
            PlayerMainVM.PlayManager.Seek(position, MovieCommand.SEEK);

        }
    }
}
