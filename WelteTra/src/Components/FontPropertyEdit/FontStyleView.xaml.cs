/*
 * Code-behind for a WPF user control; its constructor only builds the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelteTra.Components.FontPropertyEdit
{
    /// <summary>
    /// FontStyleView.xaml 的交互逻辑
    /// </summary>
    public partial class FontStyleView : UserControl
    {
        public FontStyleView()
        {
            // Without this call the control shows none of its markup content.
            InitializeComponent();
        }
    }
}
