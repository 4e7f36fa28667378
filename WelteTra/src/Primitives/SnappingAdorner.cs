/*
 * Draws snapping guide lines on an adorner laid over a canvas, for an element being edited on that
 * canvas. The constructor picks the brush, then CalculateGrid compares the element's position with
 * the canvas's center and edges once and adds at most one vertical and one horizontal Line.
 * CreateGrid turns each alignment pair into endpoints. Lines show the position at construction
 * time and are never recomputed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WelteTra.Primitives
{
    /// <summary>
    /// 吸附辅助线适配器
    /// </summary>
    public class SnappingAdorner : Adorner
    {
        private Brush lineBrush;
        private VisualCollection visualCollection;
        private FrameworkElement editElement;

        public SnappingAdorner(UIElement canvas, FrameworkElement currentElement, Brush lineBrush) : base(canvas)
        {
            this.lineBrush = lineBrush;
            // A null brush falls back to a solid brush in the system window color.
            if (this.lineBrush == null) this.lineBrush = new SolidColorBrush(SystemColors.WindowColor);

            visualCollection = new VisualCollection(this);

            editElement = currentElement;

            this.CalculateGrid();

        }

        /// <summary>
        /// Maps an alignment pair to a line spanning a canvas of the given width and height: Center
        /// puts both ends on the middle, Right or Bottom runs from zero to the far side, and any
        /// other alignment keeps that axis at zero. isHorizontal settles the Right plus Bottom
        /// pair, which would otherwise be a diagonal: true gives (0,height)-(width,height), the
        /// bottom edge, and false gives (width,0)-(width,height), the right edge.
        /// </summary>
        private Line CreateGrid(HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment,
            double width, double height, bool isHorizontal)
        {
            double x1, x2;
            double y1 = 0, y2 = 0;

            var hw = width / 2;
            var hh = height / 2;

            if (verticalAlignment == VerticalAlignment.Center)
            {
                y1 = hh;
                y2 = hh;
            }
            else if (verticalAlignment == VerticalAlignment.Bottom)
            {
                y1 = 0;
                if (horizontalAlignment == HorizontalAlignment.Right && isHorizontal)
                    y1 = height;

                y2 = height;
            }
            else
            {
                y1 = 0;
                y2 = 0;
            }

            if (horizontalAlignment == HorizontalAlignment.Center)
            {
                x1 = hw;
                x2 = hw;
            }
            else if (horizontalAlignment == HorizontalAlignment.Right)
            {
                x1 = 0;
                if (verticalAlignment == VerticalAlignment.Bottom && !isHorizontal)
                    x1 = width;

                x2 = width;
            }
            else
            {
                x1 = 0;
                x2 = 0;
            }

            Line line = new Line();
            line.Stroke = lineBrush;
            line.StrokeThickness = 1;
            line.X1 = x1;
            line.Y1 = y1;
            line.X2 = x2;
            line.Y2 = y2;

            return line;
        }

        /// <summary>
        /// canvasTop holds the element's Canvas.Left and height its Width, so the first chain tests
        /// the horizontal span and adds vertical lines. canvasBottom holds Canvas.Top and width its
        /// Height, so the second chain adds horizontal lines. Each chain stops at its first match,
        /// testing center, then the near edge, then the far edge.
        /// </summary>
        private void CalculateGrid()
        {
            var canvasTop = Canvas.GetLeft(editElement);
            var canvasBottom = Canvas.GetTop(editElement);
            var height = editElement.Width;
            var width = editElement.Height;

            //偏差值
            var dis = 1;

            // Canvas size comes from DesiredSize, so it reflects the last measure pass, and dis
            // pads the element's span by one unit on each side.
            var canvasWidth = AdornedElement.DesiredSize.Width;
            var canvasHeight = AdornedElement.DesiredSize.Height;

            // A target is hit when it lies strictly inside the padded span: on a canvas 800 wide,
            // Left 350 and Width 100 give 349 < 400 < 451, adding the line (400,0)-(400,height).
            if (canvasTop - dis < canvasWidth / 2 && canvasWidth / 2 < canvasTop + dis + height)
            {
                var line = CreateGrid(HorizontalAlignment.Center,VerticalAlignment.Bottom,canvasWidth,canvasHeight, false);

                visualCollection.Add(line);
            }
            else if (canvasTop - dis < 0 && 0 < canvasTop + dis + height)
            {
                var line = CreateGrid(HorizontalAlignment.Left, VerticalAlignment.Bottom, canvasWidth, canvasHeight, false);

                visualCollection.Add(line);
            }
            else if (canvasTop-dis <canvasWidth && canvasWidth < canvasTop + dis + height)
            {
                var line = CreateGrid(HorizontalAlignment.Right, VerticalAlignment.Bottom, canvasWidth, canvasHeight, false);

                visualCollection.Add(line);
            }

            if (canvasBottom - dis < canvasHeight / 2 && canvasHeight / 2 < canvasBottom + dis + width)
            {
                var line = CreateGrid(HorizontalAlignment.Right, VerticalAlignment.Center, canvasWidth, canvasHeight, true);

                visualCollection.Add(line);
            }
            else if (canvasBottom - dis < 0 && 0 < canvasBottom + dis + width)
            {
                var line = CreateGrid(HorizontalAlignment.Right, VerticalAlignment.Top, canvasWidth, canvasHeight, true);

                visualCollection.Add(line);
            }
            else if (canvasBottom - dis < canvasHeight && canvasHeight < canvasBottom + dis + width)
            {
                var line = CreateGrid(HorizontalAlignment.Right, VerticalAlignment.Bottom, canvasWidth, canvasHeight, true);

                visualCollection.Add(line);
            }

        }

        /// <summary>
        /// Every child is a Line from CalculateGrid, so the cast holds; each is arranged at the
        /// origin with the full size, which is returned unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (visualCollection != null)
            {
                foreach (Line item in visualCollection)
                {
                    item.Arrange(new Rect(new Point(0, 0), finalSize));
                }
            }

            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualCollection[index];
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return visualCollection.Count;
            }
        }
    }
}
