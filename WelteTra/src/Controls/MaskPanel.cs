/*
 * Shows a semi-transparent black window over the owner and, once it has been drawn, opens the
 * given window as a modal dialog on top of it. When the content window closes, the callback gets
 * true only for a true result. The mask then closes with the same DialogResult, so the mask itself
 * is meant to be opened with ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace WelteTra.Controls
{
    /// <summary>
    /// A dimmed, borderless window laid over the shell that shows a window modally on top of it;
    /// ShowDialog returns the content window's result, and the callback gets it as a bool.
    /// </summary>
    public class MaskPanel : Window
    {
        private readonly Window m_content;
        private readonly Action<bool> m_windowClosed;
        /// <summary>
        /// ContentRendered can fire more than once; the flag makes sure the content is shown only
        /// once.
        /// </summary>
        private bool m_shown;

        public MaskPanel(double width, double height, Window content, Action<bool> windowClosed)
        {
            m_content = content;
            m_windowClosed = windowClosed;
            Width = width;
            Height = height;
            WindowStyle = WindowStyle.None;
            // WPF allows a transparent window only when WindowStyle is None.
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
            ContentRendered += MaskPanel_ContentRendered;
        }

        private void MaskPanel_ContentRendered(object sender, EventArgs e)
        {
            if (m_shown)
                return;
            m_shown = true;
            // Posted to the dispatcher so the mask finishes drawing before the nested modal loop
            // of the content window starts.
            Dispatcher.BeginInvoke(new Action(ShowContent));
        }

        private void ShowContent()
        {
            bool? result = null;
            try
            {
                m_content.Owner = this;
                m_content.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                result = m_content.ShowDialog();
            }
            finally
            {
                // Runs even when ShowDialog throws; then result is still null and the callback
                // gets false.
                m_windowClosed?.Invoke(result == true);
                // Setting DialogResult closes the mask and passes the same value to the mask's own
                // ShowDialog; with no value the mask is only closed.
                if (result.HasValue)
                    DialogResult = result;
                else
                    Close();
            }
        }
    }
}
