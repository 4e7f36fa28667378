/*
 * Routed event data that carries the selected object, set once through the constructor and
 * read-only afterwards.
 */
using System.Windows;

namespace WelteTra.Primitives.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        object selectItem;

        public object SelectItem
        {
            get { return selectItem; }
        }

        public SelectionChangedEventArgs(RoutedEvent routedEvent, object source, object value)
            : base(routedEvent, source)
        {
            selectItem = value;
        }
    }
}
