/*
 * A dialog window bound to a ReplaceMusicVM for choosing replacement music. The constructor caps
 * the window to the current screen size. Play, pause and delete events from the clip display
 * controls are forwarded to the view model. When the window closes, it pauses the selected item
 * and then calls SaveUserImportMusic with whether the dialog result is true. That result comes
 * from the view model's close request or from the close button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using WelteTra.CustomControls;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models.CustomerListBoxModel;

namespace WelteTra.Components
{
    /// <summary>
    /// ReplaceMusicView.xaml 的交互逻辑
    /// </summary>
    public partial class ReplaceMusicView : Window
    {
        #region 构造函数

        /// <summary>
        /// Assigned only by the view-model constructor, and read by every handler below.
        /// </summary>
        ReplaceMusicVM _ViewModel = null;

        public ReplaceMusicView()
        {
            InitializeComponent();

            Closing += ReplaceMusicView_Closing;
            //规定最大宽高
            System.Drawing.Size size = ScreenUtil.GetCurrentScreenSize(Application.Current.MainWindow, includeTaskBar: true);
            // Runs after InitializeComponent, so the size from the XAML is already set. For
            // example, a window 900 high on a screen reported as 768 high, taskbar included,
            // shrinks to 768.
            if (size.Height < Height)
            {
                Height = size.Height;
            }
            if (size.Width < Width)
            {
                Width = size.Width;
            }
        }

        void ReplaceMusicView_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The selection is cast with as, so a selected item that is not a
                // MaterialModelProxy reaches PauseMusic as null.
                _ViewModel.PauseMusic(_ViewModel.SelectedItemInfo as MaterialModelProxy);
                // An unset DialogResult, for example when the window is closed by Alt+F4, counts
                // as false, the same as the close button.
                _ViewModel.SaveUserImportMusic(DialogResult == true);
            }
            catch (Exception ex)
            {
                SolreVioLoger.Instance.Log(LogType.FATAL, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Chains to this(), so initialization, the Closing subscription and the size cap all run
        /// before the view model is attached.
        /// </summary>
        public ReplaceMusicView(ReplaceMusicVM viewModel): this()
        {
            _ViewModel = viewModel;
            this.DataContext = _ViewModel;
            _ViewModel.OnRequestColse += (s, e) =>
                                         {
                                             // IsReplaced becomes the dialog result, which the
                                             // Closing handler then passes to SaveUserImportMusic.
                                             this.DialogResult = _ViewModel.IsReplaced;
                                             this.Close();
                                         };
        }

        #endregion

        #region 窗体拖动事件

        void headerRow_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // WPF's DragMove needs the left mouse button to be down, so the drag starts only
                // while it is pressed.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                SolreVioLoger.Instance.Log(LogType.FATAL, ex.StackTrace, ex);
            }
        }

        #endregion

        #region 关闭按钮

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            //独立关闭窗口，无返回值
            this.DialogResult = false;
            // A false result makes the Closing handler pass false to SaveUserImportMusic.
            this.Close();
        }

        #endregion

        #region 片段显示区域事件

        private void ClipDisplayControl_OnPlay(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast assumes the control raises ClipDisplayRoutedEventArgs; any exception
                // here is logged rather than rethrown.
                _ViewModel.PlayMusic((e as ClipDisplayRoutedEventArgs).CurrentModel);
            }
            catch (Exception ex)
            {
                SolreVioLoger.Instance.Log(LogType.FATAL, ex.StackTrace, ex);
            }
        }

        private void ClipDisplayControl_OnDelete(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same cast as in the play handler; deletion is left to the view model.
                _ViewModel.DeleteUserImportMusic((e as ClipDisplayRoutedEventArgs).CurrentModel);
            }
            catch (Exception ex)
            {
                SolreVioLoger.Instance.Log(LogType.FATAL, ex.StackTrace, ex);
            }
        }

        private void ClipDisplayControl_OnPause(object sender, RoutedEventArgs e)
        {
            try
            {
                _ViewModel.PauseMusic((e as ClipDisplayRoutedEventArgs).CurrentModel);
            }
            catch (Exception ex)
            {
                SolreVioLoger.Instance.Log(LogType.FATAL, ex.StackTrace, ex);
            }
        }

        #endregion
    }
}
