/*
 * Draws simple vector shapes on a canvas held in a Viewbox, which stretches the canvas to fill its
 * space without keeping proportions. SetSize sets the canvas margins, and the Viewbox scales those
 * margins along with the shapes. Ellipses, rectangles and path data are added as children of the
 * canvas. Each shape uses half the given pen value as its stroke thickness, so pen 4 draws a 2
 * unit stroke.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WelteTra.Components.FontPropertyEdit
{
    public class SvgViewbox : Viewbox
    {
        private Canvas canvas;
        public SvgViewbox()
        {
            // Fill scales width and height separately, so a drawing can stretch out of shape.
            this.Stretch = Stretch.Fill;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            canvas = new Canvas();
            this.Child = canvas;
        }
        internal void SetSize(double left, double top, double right, double bottom)
        {
            canvas.Margin = new Thickness(left, top, right, bottom);
        }
        /// <summary>
        /// radius is used as both width and height, so radius 10 gives a circle 10 units across.
        /// Its bounding box starts at left, top.
        /// </summary>
        internal void CreateEllipse(double left, double top, double radius, double pen, Brush strokeBrush, Brush fillBrush)
        {
            Ellipse ellipse = new Ellipse();
            Canvas.SetLeft(ellipse, left);
            Canvas.SetTop(ellipse, top);
            ellipse.Width = radius;
            ellipse.Height = radius;
            ellipse.StrokeThickness = pen / 2;
            ellipse.Stroke = strokeBrush;
            ellipse.Fill = fillBrush;
            this.canvas.Children.Add(ellipse);
        }
        internal void CreatePath(string data, double pen, Brush strokeBrush, Brush fillBrush)
        {
            Path path = new Path();
            path.Fill = fillBrush;
            // Geometry.Parse reads WPF path markup and throws on text it cannot parse.
            path.Data = Geometry.Parse(data);
            path.StrokeThickness = pen / 2;
            path.Stroke = strokeBrush;//外边框画刷。
            this.canvas.Children.Add(path);
        }
        /// <summary>
        /// left and top place the rectangle's top-left corner on the canvas, in the canvas's own
        /// units before the Viewbox scales them.
        /// </summary>
        internal void CreateRectangle(double left, double top, double width, double height, double pen, Brush strokeBrush, Brush fillBrush)
        {
            Rectangle rectangle = new Rectangle();
            Canvas.SetLeft(rectangle, left);
            Canvas.SetTop(rectangle, top);
            rectangle.Width = width;
            rectangle.Height = height;
            rectangle.StrokeThickness = pen / 2;
            rectangle.Stroke = strokeBrush;
            rectangle.Fill = fillBrush;
            this.canvas.Children.Add(rectangle);
        }
    }
}
