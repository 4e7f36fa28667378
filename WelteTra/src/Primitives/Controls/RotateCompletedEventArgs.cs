/*
 * Routed event data carrying a rotation angle, plus the matching handler delegate.
 */
using System.Windows;

namespace WelteTra.Primitives.Controls
{
    public class RotateCompletedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Set once by the constructor; RotateThumb passes the item's final absolute angle here,
        /// not the difference from the start.
        /// </summary>
        double angleChange;

        public double AngleChange
        {
            get { return angleChange; }
        }

        public RotateCompletedEventArgs(RoutedEvent routedEvent, object source, double anglechange)
            : base(routedEvent, source)
        {
            angleChange = anglechange;
        }
    }
}

namespace WelteTra.Primitives.Controls
{
    public delegate void RotateCompletedEventHandler(object sender, RotateCompletedEventArgs e);
}
