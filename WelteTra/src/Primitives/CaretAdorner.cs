/*
 * Draws a blinking caret over the adorned element as a thin rectangle at the given offset and
 * height. The rectangle is filled with the given brush, or with the system window color when the
 * brush is null. It is held in the adorner's own visual collection, which the overrides below
 * expose to layout and rendering.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
namespace WelteTra.Primitives
{
    public class CaretAdorner : Adorner
    {
        
        private Brush lineBrush=null;
        private VisualCollection visualCollection = null;
        private Rectangle rect;
        private double width = 1;
        public CaretAdorner(UIElement richTextBox,Brush caretBrsuh,Point point,double height):base(richTextBox) 
        {
            
            this.lineBrush = caretBrsuh;
            if (this.lineBrush == null)
                this.lineBrush = new SolidColorBrush(SystemColors.WindowColor);
            this.visualCollection = new VisualCollection(this);
            Pen pen = new Pen(lineBrush, 1);
            this.rect = new Rectangle();
            this.rect.Fill = this.lineBrush;
            // Position comes only from this top-left margin plus the alignment, because
            // ArrangeOverride hands the rectangle the whole adorner area.
            rect.Margin = new Thickness(point.X,point.Y,0,0);
            rect.Width= this.width;
            rect.Height = height;
            rect.HorizontalAlignment = HorizontalAlignment.Left;
            rect.VerticalAlignment = VerticalAlignment.Top;
            // Each cycle fades opacity from 1 to 0 over 950 ms, then restarts at 1.
            rect.Loaded += (sender, e) =>
            {
                DoubleAnimation da = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(950)));
                da.From = 1;
                da.RepeatBehavior = RepeatBehavior.Forever;
                rect.BeginAnimation(Rectangle.OpacityProperty, da);
            };
            this.visualCollection.Add(rect);
            
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Passing the full size keeps the margin offset meaningful.
            this.rect.Arrange(new Rect(new Point(0,0) ,finalSize));
            return finalSize;
        }
        protected override Visual GetVisualChild(int index)
        {
            // Only index 0 exists, since the collection holds just the rectangle.
            return this.visualCollection[index];
        }
        protected override int VisualChildrenCount
        {
            get {
                return this.visualCollection.Count;
            }
        }
    }
}
