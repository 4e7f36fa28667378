using System.Windows;
using System.Windows.Media;

namespace WelteTra.Helpers
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first element of type T named name under parent in the visual tree (depth first),
        /// or null.
        /// </summary>
        public static T FindVisualChildItem<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null)
                return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T element && element.Name == name)
                    return element;
                T found = child.FindVisualChildItem<T>(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
