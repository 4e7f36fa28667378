using System.Windows;
using System.Windows.Input;

namespace WelteTra.CustomControls
{
    /// <summary>
    /// Borderless window the shell and its tool windows derive from. Its look (Themes/Generic.xaml)
    /// draws the minimise and close buttons: minimise is handled here, close raises
    /// SystemCommands.CloseWindowCommand for the window to handle (the shell asks to save first).
    /// </summary>
    public class BaseWindow : Window
    {
        static BaseWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseWindow), new FrameworkPropertyMetadata(typeof(BaseWindow)));
        }

        public BaseWindow()
        {
            WindowStyle = WindowStyle.None;
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (s, e) => SystemCommands.MinimizeWindow(this)));
        }
    }
}
