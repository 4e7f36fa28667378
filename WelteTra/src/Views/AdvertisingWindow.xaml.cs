/*
 * Shows an advert web page in a draggable window. It holds off browser layout until the content is
 * first rendered, releases the browser on close and lets the user switch future adverts off.
 */
using WelteTra.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelteTra.Views
{
    /// <summary>
    /// AdvertisingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AdvertisingWindow : Window
    {
        /// <summary>
        /// Private, so every instance goes through the URI constructor; the owner is preset to the
        /// current main window.
        /// </summary>
        private AdvertisingWindow()
        {
            InitializeComponent();
            this.webBrowser.SuspendLayout();
            this.Owner = Application.Current.MainWindow;
        }
        /// <summary>
        /// 初始化广告窗口
        /// </summary>
        /// <param name="browserUri">广告网址</param>
        public AdvertisingWindow(string browserUri) : this()
        {
            // A null or blank address leaves the browser's address unchanged.
            if (!string.IsNullOrWhiteSpace(browserUri))
                this.webBrowser.UrlAddress = browserUri;
            this.Loaded += (sender, e) =>
            {
                this.UpdateLayout();
            };
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            this.webBrowser.ResumeLayout();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.webBrowser.DisposeBrowser();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void ch_messageChoose_Click(object sender, RoutedEventArgs e)
        {
            // Checking the box sets ShowAD to false, so LoadWindowLogic skips the advert on later
            // calls.
            SelneTro.Bll.Services.UserPreferencesService.ShowAD = !(bool)this.ch_messageChoose.IsChecked;
        }

        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
