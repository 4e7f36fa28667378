/*
 * Code-behind for the player area. It hosts the shared caption canvas over the video, starts the
 * play manager once on first load, and forwards panel resizes to the view model. Key-ups come in
 * through the messenger and drive play, step and stop. A RenameHtmlAfter_Token message opens a
 * modal full-screen window, whose close handler restores the button state and volume. Progress-bar
 * handlers seek the shared PlayManager.
 */
using WelteTra.Properties;
using SelneTro.Bll.Services;
using SelneTro.Common;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline;
using SelneTro.StoryTimeline.Extensions;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Input;

namespace WelteTra.Modules.PlayerMainModel
{
    /// <summary>
    /// Interaction logic for PlayerMainView.xaml
    /// </summary>
    public partial class PlayerMainView : IView
    {
        #region Field

        private PlayerMainVM _ViewModel;
        /// <summary>
        /// Loaded can fire again when the view is re-added to the visual tree; this keeps the play
        /// manager from being set up twice.
        /// </summary>
        private bool isFirst = true;
        #endregion

        #region Constructor

        public PlayerMainView()
        {
            this.InitializeComponent();
            // The caption editing overlay lies over the video.
            this.diagramCanvas.Content = DiagramCanvasManagement.Get_Instance.DiagramCanvas;
            Loaded += new RoutedEventHandler(PlayerMainView_Loaded);
            // Key-ups arrive by message rather than as routed events, so they still pass through
            // the IsVisible and IsEditFont checks.
            Messenger.Default.Register<KeyEventArgs>(this, MessageTokenType.Token_KeyUp, t => this.UserControl_PreviewKeyUp(t));
            // ShowDialog blocks until the full-screen window closes, so RenameHtmlBefore_Token and
            // the focus move happen only after it is gone.
            Messenger.Default.Register<bool>(this, TimeLineTokenType.RenameHtmlAfter_Token, isFulleScreen =>
            {

                SingletonBase<SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Info, "Play Get RenameHtmlAfter_Token");
                var fullscreen = new FullScreen();
                fullscreen.SyncCurrentTime(_ViewModel.CurrentTimeStr, _ViewModel.TotalTimeStr, _ViewModel.Soundvolume, _ViewModel.oldsliderVolum, this.pBarPro);
                // The window reports its slider volume on close, which FullScreen_Closed writes
                // back.
                fullscreen.CloseFull += FullScreen_Closed;
                fullscreen.ShowDialog();
                Messenger.Default.Send<bool?>(false, TimeLineTokenType.RenameHtmlBefore_Token);
                this.BtnPlay.Focus();
                SingletonBase<SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Info, "btnPlayPause Focused is " + this.BtnPlay.IsFocused.ToString());
            });

            // _ViewModel is assigned only after this handler is attached, hence the
            // null-conditional; resizes are ignored while exporting.
            this.playPanel.SizeChanged += (a, b) =>
            {
                if (!SystemState.IsExporting)
                    _ViewModel?.ResizePlayPanel(this.playPanel.Width, this.playPanel.Height);
            };
            _ViewModel = new PlayerMainVM();
            DataContext = _ViewModel;
        }

        private void PlayerMainView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isFirst)
            {
                return;
            }
            isFirst = false;
            try
            {
                // The panel's native handle is passed so the play manager can render into it.
                _ViewModel.InitiPlayManager(playPanel.Handle.ToInt32(), playPanel.Width, playPanel.Height);
                // The panel is unhidden on a background thread 50 ms after setup.
                System.Threading.Tasks.Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(50);
                    _ViewModel.IsHiddenPlayPanel = false;
                });
            }
            catch (Exception ex)
            {
                // A failure is logged, and isFirst is already false, so setup is not retried on a
                // later Loaded.
                SingletonBase<SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Error, ex.StackTrace, ex);
            }
        }

        #endregion

        #region Interface Implement

        public string ModuleName => "PlayerMainModule";

        public string RegionName => RegionNames.PlayerRegion;

        public void Activate()
        {
        }

        #endregion

        #region Method Private

        /// <summary>
        /// Swaps the full and shut-down buttons, then flags full screen and saves the caption font.
        /// </summary>
        private void BtnFull_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnShutDown.Visibility = Visibility.Visible;
                BtnFull.Visibility = Visibility.Hidden;
                ShowFullScreen();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Debug, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Only restores the buttons; IsFullScreen is left unchanged.
        /// </summary>
        private void BtnShutDown_Click(object sender, RoutedEventArgs e)
        {
            BtnShutDown.Visibility = Visibility.Hidden;
            BtnFull.Visibility = Visibility.Visible;
        }

        private void ShowFullScreen()
        {
            _ViewModel.IsFullScreen = true;
            _ViewModel.SaveEditFont();
        }

        private void FullScreen_Closed(double sliderVolum)
        {
            _ViewModel.IsFullScreen = false;
            // Truncates toward zero: a slider volume of 42.7 becomes 42.
            _ViewModel.Soundvolume = (int)sliderVolum;
            BtnShutDown.Visibility = Visibility.Hidden;
            BtnFull.Visibility = Visibility.Visible;
        }

        public void UserControl_PreviewKeyUp(KeyEventArgs e)
        {
            // Keys are ignored while hidden or while a caption font is being edited, so typing
            // does not control playback.
            if (!this.IsVisible || _ViewModel.IsEditFont)
                return;
            switch (e.Key)
            {
                case Key.Space:
                    // Space goes through PlayCommand only when PlayEnable allows it; the arrow
                    // keys and Enter call the static PlayManager directly.
                    if (_ViewModel.PlayEnable)
                    {
                        _ViewModel.PlayCommand.Execute(null);
                    }
                    break;
                case Key.Left:
                    PlayerMainVM.PlayManager.Back();
                    break;
                case Key.Right:
                    PlayerMainVM.PlayManager.Next();
                    break;
                case Key.Enter:
                    PlayerMainVM.PlayManager.Stop();
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Event Handler
        //双击操作预览区，立即显示全屏画面
        private void playPanel_DoubleClick(object sender, EventArgs e)
        {
            // Unlike BtnFull_Click, this does not swap the button visibility.
            if (BtnFull.IsEnabled)
            {
                ShowFullScreen();
            }
        }

        /// <summary>
        /// 解决当slider鼠标移至slider的最右边和最左边，进度条变为满时不能响应MouseLeft事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pBarPro_MouseLeave(object sender, MouseEventArgs e)
        {
            // These end-point seeks happen even with no button pressed; with the left button down
            // the seek below runs as well, so an end point is sought twice.
            if (this.pBarPro.Value == this.pBarPro.Maximum)
            {
                PlayerMainVM.PlayManager.Seek(PlayerMainVM.PlayManager.TotalFrameNo, MovieCommand.Seek);
            }
            //解决当value==0的时候无法seek
            else if (this.pBarPro.Value == 0)
            {
                PlayerMainVM.PlayManager.Seek(0, MovieCommand.Seek);
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            PlayerMainVM.PlayManager.Seek((int)this.pBarPro.Value, MovieCommand.Seek);
        }

        /// <summary>
        /// 解决slider响应Up和Down[图片透明逻辑错误]
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pBarPro_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // Marking the key handled keeps the slider from changing its value on Up or Down.
                e.Handled = true;
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Uses the host's actual size, so the overlay follows the rendered area rather
                // than the requested size.
                double height = wfHost.ActualHeight;
                double width = wfHost.ActualWidth;

                var normalBounds = WindowCalculation.GetControlBounds(new System.Drawing.Rectangle(0, 0, (int)width, (int)height));
                DiagramCanvasManagement.Get_Instance.DiagramCanvas.SetBounds(normalBounds.Width, normalBounds.Height);
            }
            catch (Exception ex)
            {
                // A sizing failure is logged at Debug level and the previous canvas bounds stay.
                SingletonBase<SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Debug, ex.StackTrace, ex);
            }
        }
        #endregion
    }
}
