/*
 * Puts one ResizeRotateChrome over a ContentControl as its adorner. The adorned control becomes
 * the chrome's DataContext, so bindings inside the chrome resolve against it. The VisualCollection
 * holding the chrome backs both visual-child overrides, and ArrangeOverride stretches the chrome
 * over the whole arranged area.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace WelteTra.Primitives
{
    public class ResizeRotateAdorner : Adorner
    {
        private VisualCollection visuals;
        private ResizeRotateChrome chrome;

        protected override int VisualChildrenCount => visuals.Count;

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            chrome.Arrange(new Rect(finalSize));
            return base.ArrangeOverride(finalSize);
        }

        public ResizeRotateAdorner(ContentControl adornedElement) : base(adornedElement)
        {
            SnapsToDevicePixels = true;
            visuals = new VisualCollection(this);
            chrome = new ResizeRotateChrome();
            chrome.DataContext = adornedElement;

            visuals.Add(chrome);
        }

    }
}
