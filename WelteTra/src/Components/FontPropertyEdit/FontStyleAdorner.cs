/*
 * Overlays a FontStyleView over the adorned element. The view is bound to a FontStyleVM that wraps
 * the given FontEditManagement, so edits in the view reach the selected text item.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WelteTra.Components.FontPropertyEdit
{
    /// <summary>
    /// Anchor
    /// </summary>
    internal class FontStyleAdorner : Adorner
    {
        #region Field
        private VisualCollection visualCollection; // 所有的元素

        private FontStyleView view;//ControlShowView
        #endregion

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public FontStyleAdorner(UIElement element, FontEditManagement fontEditManagement
            , Point point)
            : base(element)
        {
            this.visualCollection = new VisualCollection(this);

            this.view = new FontStyleView();
            view.HorizontalAlignment = HorizontalAlignment.Left;
            view.VerticalAlignment = VerticalAlignment.Top;
            // The view's left edge goes to point.X, and its bottom sits 10 units above point.Y,
            // because it is moved up by its own Height.
            view.Margin = new Thickness(point.X, -view.Height + point.Y - 10, 0, 0);

            var vm = new FontStyleVM(fontEditManagement);
            view.DataContext = vm;

            this.visualCollection.Add(view);
        }
        #endregion

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The view is given the whole adorner area, and its top/left alignment and margin
            // place it within that area.
            view?.Arrange(new Rect(new Point(0,0), finalSize));
            return finalSize;
        }

        /// <summary>
        /// WPF finds the view only through these two overrides; without them the adorner would
        /// render nothing.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return this.visualCollection[index];
        }

        protected override int VisualChildrenCount
        {
            get { return this.visualCollection.Count; }
        }
    }
}
