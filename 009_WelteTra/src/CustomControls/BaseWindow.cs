using System.Windows;

namespace WelteTra.CustomControls
{
    /// <summary>
    /// Borderless window the shell and its tool windows derive from.
    /// </summary>
    public class BaseWindow : Window
    {
        public BaseWindow()
        {
            WindowStyle = WindowStyle.None;
        }
    }
}
