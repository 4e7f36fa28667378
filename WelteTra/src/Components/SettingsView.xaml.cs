/*
 * Dialog window for the export settings, with an ExportSettingVM as DataContext. It keeps no
 * settings itself. OK, Cancel and Close only set DialogResult (true for OK, false otherwise) and
 * close. The header row lets the borderless window be dragged.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models.Base;
using SelneTro.Models.Model.Export;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace WelteTra.Components
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : Window
    {
        ExportSettingVM viewModel;
        public SettingsView()
        {
            InitializeComponent();
            // Owns the dialog to the one active window; if none is active Owner stays null, and
            // SingleOrDefault would throw if more than one were active.
            this.Owner = System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
        }

        public SettingsView(ExportSettingVM viewModel) : this()
        {
            try
            {
                this.viewModel = viewModel;
                this.DataContext = viewModel;
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }

        }

        private void headerRow_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, so it is called only then; it
                // returns once the button is released.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult needs the window to have been opened with ShowDialog, otherwise
            // WPF throws; Close and Cancel both report false.
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
