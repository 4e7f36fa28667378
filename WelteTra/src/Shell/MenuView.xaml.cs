/*
 * User control whose AddMenuButton property places radio buttons into its menu panel. Each
 * assignment through the property's setter stores the button and also appends it to MenuPanel, so
 * the panel can collect several buttons.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WelteTra.CustomControls;
using SelneTro.Common;
using SelneTro.Models;

namespace WelteTra.Shell
{
    /// <summary>
    /// MenuView.xaml 的交互逻辑
    /// </summary>
    public partial class MenuView : UserControl
    {
        public MenuView()
        {
            InitializeComponent();
        }

        public RadioButton AddMenuButton
        {
            get { return (RadioButton)GetValue(AddMenuButtonProperty); }
            // Reading AddMenuButton right after SetValue returns the button just stored, so that
            // newly assigned button is the one appended.
            set { SetValue(AddMenuButtonProperty, value);StackPanelAddBtn(AddMenuButton); }
        }
        public static readonly DependencyProperty AddMenuButtonProperty = DependencyProperty.Register("AddMenuButton", typeof(RadioButton), typeof(MenuView), new FrameworkPropertyMetadata());
        private void StackPanelAddBtn(RadioButton addBtn)
        {
            MenuPanel.Children.Add(addBtn);
        }
    }
}
