/*
 * A WPF user control that loads its XAML markup when constructed and exposes one image-valued
 * dependency property, FillImg, which styles, bindings or callers can set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelteTra.CustomControls.CusListBox
{
    /// <summary>
    /// TriangleControl.xaml 的交互逻辑
    /// </summary>
    public partial class TriangleControl : UserControl
    {
        /// <summary>
        /// The default is a single BitmapImage, created once from an application pack URI and
        /// shared by every instance that leaves FillImg unset.
        /// </summary>
        public static readonly DependencyProperty FillImgProperty =
        DependencyProperty.Register(
        "FillImg",
        typeof(System.Windows.Media.ImageSource),
        typeof(TriangleControl),
        new PropertyMetadata(new BitmapImage(new Uri("pack://application:,,,/Themes/LighterSkin/Resources/add.png", UriKind.Absolute))));

        public System.Windows.Media.ImageSource FillImg
        {
            get { return (System.Windows.Media.ImageSource)GetValue(FillImgProperty); }
            set { SetValue(FillImgProperty, value); }
        }
        public TriangleControl()
        {
            InitializeComponent();
        }
    }
}
