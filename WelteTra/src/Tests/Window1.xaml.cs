/*
 * Window derived from BaseWindow whose constructor only loads its XAML-defined content by calling
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using WelteTra.CustomControls;
using SelneTro.Common;
using SelneTro.Models;

namespace WelteTra.Tests
{
    /// <summary>
    /// Window1.xaml 的交互逻辑
    /// </summary>
    public partial class Window1 : BaseWindow
    {
        public Window1()
        {
            InitializeComponent();
        }
    }
}
