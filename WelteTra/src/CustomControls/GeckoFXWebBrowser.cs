/*
 * Hosts a GeckoFX WinForms browser inside a WPF UserControl through a WindowsFormsHost and
 * navigates it whenever the UrlAddress dependency property changes. Layout suspension is passed
 * through to the browser, and DisposeBrowser releases the host and the browser, after which every
 * call does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Gecko;

namespace WelteTra.CustomControls
{
    /// <summary>
    /// WPF host of the GeckoFX WinForms browser control.
    /// </summary>
    public class GeckoFXWebBrowser : UserControl
    {
        /// <summary>
        /// The change callback navigates on each new value; the default is null, so nothing loads
        /// until an address is set.
        /// </summary>
        public static readonly DependencyProperty UrlAddressProperty =
            DependencyProperty.Register("UrlAddress", typeof(string), typeof(GeckoFXWebBrowser),
                new PropertyMetadata(null, (d, e) => ((GeckoFXWebBrowser)d).Navigate((string)e.NewValue)));

        private GeckoWebBrowser m_browser;

        public GeckoFXWebBrowser()
        {
            m_browser = new GeckoWebBrowser();
            Content = new WindowsFormsHost { Child = m_browser };
        }

        /// <summary>
        /// Setting the address navigates the browser to it.
        /// </summary>
        public string UrlAddress
        {
            get { return (string)GetValue(UrlAddressProperty); }
            set { SetValue(UrlAddressProperty, value); }
        }

        private void Navigate(string url)
        {
            // The browser is null after DisposeBrowser, and empty or blank addresses are ignored.
            if (m_browser != null && !string.IsNullOrWhiteSpace(url))
                m_browser.Navigate(url);
        }

        public void SuspendLayout()
        {
            m_browser?.SuspendLayout();
        }

        public void ResumeLayout()
        {
            m_browser?.ResumeLayout();
        }

        public void DisposeBrowser()
        {
            // A second call returns here, so disposing twice does no harm.
            if (m_browser == null)
                return;
            (Content as WindowsFormsHost)?.Dispose();
            m_browser.Dispose();
            // Clearing the field turns Navigate, SuspendLayout and ResumeLayout into no-ops from
            // now on.
            m_browser = null;
        }
    }
}
