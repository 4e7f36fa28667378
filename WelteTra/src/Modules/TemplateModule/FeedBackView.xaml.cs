/*
 * A modal-style feedback dialog owned by the application's main window. Its close button simply
 * closes it, while the feedback button opens a feedback web page and then closes the dialog too.
 * The page address is built in, but a "feedback_url" entry in the executable's app settings
 * replaces it. Start and end are logged at info level, and any exception is logged as an error and
 * swallowed.
 */
using WelteTra.Views;
using System;
using System.Windows;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Base;
using System.Diagnostics;
using System.Configuration;
using System.Linq;

namespace WelteTra.Modules.TemplateModule
{
    /// <summary>
    /// FeedBackView.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackView : Window
    {
        public FeedBackView()
        {
            InitializeComponent();
            // Making the main window the owner keeps this dialog tied to it and lets WPF position
            // it relative to that owner.
            this.Owner = App.Current.MainWindow;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "template feedback start.", null);
                string url = "https://feedback.example/feedback/mm/user-feedback.html?en-from=mmm2.3-free";
                // ConfigurationUserLevel.None opens the executable's own configuration file, not a
                // per-user one.
                Configuration cf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // The key is checked before indexing because the indexer yields null for a missing
                // key, and reading Value on it would throw.
                if (cf != null && cf.AppSettings.Settings.AllKeys.Contains<string>("feedback_url"))
                    url = cf.AppSettings.Settings["feedback_url"].Value;
                // The URL string is passed straight to Process.Start, so the system decides which
                // application opens it.
                Process.Start(url);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "template feedback end.", null);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
            }
            // Close sits outside the try, so the dialog closes whether the page opened or the
            // launch threw.
            Close();
        }
    }
}
