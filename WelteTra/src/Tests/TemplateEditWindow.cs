using System.Windows;

namespace WelteTra.Tests
{
    /// <summary>
    /// Debug window of the shell's test buttons for creating a template.
    /// </summary>
    public class TemplateEditWindow : Window
    {
        public TemplateEditWindow()
        {
            Width = 800;
            Height = 450;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;
        }

        public void InitTplCreateInfo()
        {
            Title = "Create template";
        }

        public void InitTplCreateInfo2()
        {
            Title = "Create template (2)";
        }
    }
}
