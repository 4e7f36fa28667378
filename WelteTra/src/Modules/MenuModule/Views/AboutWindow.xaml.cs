/*
 * Code-behind for an About dialog owned by the main window. It binds its content to the /About
 * element of Configs\About.xml in the application folder and shows the executing assembly's
 * version. Hyperlinks open in the system's default handler, and the user can drag the window by
 * its header row.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SelneTro.Common.Utls;

namespace WelteTra.Modules.MenuModule.Views
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;

            // The provider loads the file from an absolute path built on PathUtils.AppPath; XAML
            // bindings resolve against the /About node it selects.
            var dp = new System.Windows.Data.XmlDataProvider();
            string aboutPath = Path.Combine(PathUtils.AppPath, "Configs\\About.xml");
            dp.Source = new Uri(aboutPath, UriKind.Absolute);
            dp.XPath = "/About";
            this.DataContext = dp;
            SetVersion();
        }

        private void SetVersion()
        {
            txtVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        private void linkProduct_Click(object sender, RoutedEventArgs e)
        {
            string target = linkProduct.NavigateUri.AbsoluteUri;
            Process.Start(new ProcessStartInfo(target));
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.AbsoluteUri));
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void headerRow_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer down when it runs; the empty
                // catch swallows that and any other exception.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                    e.Handled = true;
                }
            }
            catch (System.Exception )
            {
            }
        }
    }
}
