using System.Windows;

namespace WelteTra.Modules.TemplateModule
{
    /// <summary>
    /// Interaction logic for TPPhotoText.xaml
    /// </summary>
    public partial class TPPhotoText : Window
    {
        public TPPhotoText()
        {
            // Named elements such as t_memoEdit stay null until InitializeComponent runs.
            this.InitializeComponent();
        }
    }
}
