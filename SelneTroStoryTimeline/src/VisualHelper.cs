using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SelneTro.StoryTimeline
{
    /// <summary>
    /// Walks the visual tree up and down.
    /// </summary>
    public static class VisualHelper
    {
        /// <summary>
        /// The nearest ancestor of type T (the element itself included), or null.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject obj) where T : class
        {
            while (obj != null)
            {
                if (obj is T t)
                {
                    return t;
                }
                obj = (obj is Visual || obj is System.Windows.Media.Media3D.Visual3D)
                    ? VisualTreeHelper.GetParent(obj)
                    : LogicalTreeHelper.GetParent(obj);
            }
            return null;
        }

        /// <summary>
        /// Every descendant of type T, depth first.
        /// </summary>
        public static List<T> FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
        {
            var list = new List<T>();
            if (obj == null)
            {
                return list;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T t)
                {
                    list.Add(t);
                }
                list.AddRange(FindVisualChild<T>(child));
            }
            return list;
        }
    }
}
