/*
 * A control with no logic of its own: the static constructor keys its default style to its own
 * type, so a theme style under that key supplies its look.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelteTra.Primitives
{
    public class ResizeRotateChrome : Control
    {
        #region Static Contructor
        static ResizeRotateChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeRotateChrome), new FrameworkPropertyMetadata(typeof(ResizeRotateChrome)));
        }
        #endregion
    }
}
