/*
 * Groups several shapes into one item that can be moved and resized as a whole. The group keeps
 * the same base-frame geometry as a single shape, 800 by 450 units with a percentage position. It
 * holds its shapes on an inner canvas whose size is bound to the group's own Width and Height.
 * Whenever the group is laid out, moved, resized or changes size, it calls UpdateChildElement on
 * each child, so each child keeps its share of the group. Every child on the inner canvas has to
 * be an SvgCanvasItem, because each of these loops casts its children to that type.
 */
using WelteTra.Primitives.Controls;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace WelteTra.Components.FontPropertyEdit
{
    public class SvgGroupCanvasItem : CanvasItem
    {
        #region Fields
        private double svgWidth;
        private double svgHeight;
        private double svgTopPercent;
        private double svgLeftPercent;
        private string svgID;
        private string initialStyle;
        private string retainScript;
        #endregion

        #region Properties
        public double BasicWidth
        {
            get { return basicsWidth; }
        }
        public double BasicHeight
        {
            get { return basicsHeight; }
        }
        public string InitialStyle
        {
            get { return initialStyle; }
        }
        public double SvgWidth
        {
            get { return svgWidth; }
        }
        public double SvgHeight
        {
            get { return svgHeight; }
        }
        public double SvgTopPercent
        {
            get { return svgTopPercent; }
        }
        public double SvgLeftPercent
        {
            get { return svgLeftPercent; }
        }
        public string SvgID
        {
            get { return svgID; }
        }
        public string RetainScript
        {
            get { return retainScript; }
        }
        public double SkewAngleX
        {
            get { return skewAngleX; }
        }
        public double SkewAngleY
        {
            get { return skewAngleY; }
        }
        #endregion

        #region private variable

        private double basicsWidth = 800;
        private double basicsHeight = 450;
        private double heightScale = 1;
        private double widthScale = 1;
        private double skewAngleX = 0;
        private double skewAngleY = 0;

        #endregion

        /// <summary>
        /// The children live on this inner canvas, so a child's Parent is this canvas and not the
        /// diagram.
        /// </summary>
        private Canvas canvas;
        public SvgGroupCanvasItem()
        {
            canvas = new Canvas();
            Content = canvas;
            canvas.VerticalAlignment = VerticalAlignment.Stretch;
            canvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Binding the inner canvas size to the group's size lets UpdateChildElement read the
            // group's current pixel size through parent.Width and parent.Height.
            Binding bind_width = new Binding("Width");
            bind_width.Source = this;
            Binding bind_height = new Binding("Height");
            bind_height.Source = this;
            canvas.SetBinding(WidthProperty, bind_width);
            canvas.SetBinding(HeightProperty, bind_height);
            // Every size change, including one that layout causes, rescales every child. This
            // handler has no try/catch, unlike the overrides below.
            SizeChanged += (sender, e) =>
            {

                DiagramCanvas diagramCanvas = this.Parent as DiagramCanvas;

                foreach (SvgCanvasItem item in canvas.Children.Cast<SvgCanvasItem>())
                {
                    item.UpdateChildElement(diagramCanvas);
                }
            };
        }
        /// <summary>
        /// The child's UpdateLayoutLocation runs right after it is added. For an SvgCanvasItem, the
        /// parent is then the plain inner canvas, so that call only applies rotation again, and the
        /// sizing waits for UpdateChildElement.
        /// </summary>
        internal void AddSvgElement(CanvasItem svgCanvasItem)
        {
            canvas.Children.Add(svgCanvasItem);

            svgCanvasItem.UpdateLayoutLocation();
        }

        /// <summary>
        /// Does the same as the single-item overload for each item, in list order. Children with
        /// equal z-index draw in the order they were added.
        /// </summary>
        internal void AddSvgElement(IList<CanvasItem> svgCanvasItemList)
        {
            foreach (CanvasItem item in svgCanvasItemList)
            {
                canvas.Children.Add(item);
                item.UpdateLayoutLocation();
            }
        }
        /// <summary>
        /// Uses the same percentage-to-base conversion as a single shape: originalWidth 50 gives
        /// 400 units.
        /// </summary>
        internal void Setlocation(double originalWidth, double originalHeight, double topPercent, double leftPercent, double rotate)
        {
            svgWidth = originalWidth / 100 * basicsWidth;
            svgHeight = originalHeight / 100 * basicsHeight;

            svgTopPercent = topPercent;
            svgLeftPercent = leftPercent;
            this.Rotate = rotate;
        }

        internal void SetSkew(double skewX, double skewY)
        {
            this.skewAngleX = skewX;
            this.skewAngleY = skewY;

            var tempSkewTransform = this.GetSkewTransform();
            tempSkewTransform.AngleX = skewX;
            tempSkewTransform.AngleY = skewY;

        }
        internal void SetIndex(int index)
        {
            Panel.SetZIndex(this, index);
        }

        internal void SetOpacity(double opacity)
        {
            this.SetValue(OpacityProperty, opacity);
        }

        public void SetBackground(Brush brush)
        {
            this.SetValue(BackgroundProperty, brush);
        }
        internal void SetSvgID(string value)
        {
            svgID = value;
        }

        internal void SetRetainScript(string value)
        {
            retainScript = value;
        }

        internal void SetInitialStyle(string value)
        {
            initialStyle = "position: absolute;" + value;
        }

        /// <summary>
        /// Stores the new position as percentages of the diagram canvas, then lays out the children
        /// again. The children are updated even without a DiagramCanvas parent; a null argument
        /// makes each child only apply rotation again.
        /// </summary>
        protected override internal void OnMoveCompleted()
        {
            try
            {
                DiagramCanvas diagramCanvas = VisualTreeHelper.GetParent(this) as DiagramCanvas;

                if (diagramCanvas != null)
                {
                    svgTopPercent = Canvas.GetTop(this) / diagramCanvas.Height * 100;
                    svgLeftPercent = Canvas.GetLeft(this) / diagramCanvas.Width * 100;

                }
                foreach (SvgCanvasItem item in canvas.Children.Cast<SvgCanvasItem>())
                {
                    item.UpdateChildElement(diagramCanvas);
                }
                base.OnMoveCompleted();
            }
            catch (Exception ex) { SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex); return; }
        }

        /// <summary>
        /// Turns the group's new size back into base units with the last layout's scales, so 400 px
        /// at scale 2 gives 200. Each child then resizes to keep its share: a 200 unit child in an
        /// 800 px wide group is 200 px wide.
        /// </summary>
        protected override internal void OnSizeCompleted()
        {
            try
            {
                DiagramCanvas diagramCanvas = VisualTreeHelper.GetParent(this) as DiagramCanvas;

                if (diagramCanvas != null)
                {
                    svgWidth = this.Width / widthScale;
                    svgHeight = this.Height / heightScale;
                }
                foreach (SvgCanvasItem item in canvas.Children.Cast<SvgCanvasItem>())
                {
                    item.UpdateChildElement(diagramCanvas);
                }
                base.OnSizeCompleted();
            }
            catch (Exception ex) { SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex); return; }
        }

        /// <summary>
        /// Sizes the group before updating the children, since they read the group size from the
        /// bound inner canvas. The SizeChanged handler may update them again after layout. The
        /// group's own position is set last.
        /// </summary>
        internal protected override void UpdateLayoutLocation()
        {
            try
            {
                var diagramCanvas = this.Parent as DiagramCanvas;
                if (diagramCanvas != null)
                {
                    widthScale = diagramCanvas.Width / basicsWidth;
                    heightScale = diagramCanvas.Height / basicsHeight;
                    this.Width = svgWidth * widthScale;
                    this.Height = svgHeight * heightScale;

                    foreach (SvgCanvasItem item in canvas.Children.Cast<SvgCanvasItem>())
                    {
                        item.UpdateChildElement(diagramCanvas);
                    }
                    Canvas.SetLeft(this, (diagramCanvas.Width * svgLeftPercent / 100));
                    Canvas.SetTop(this, (diagramCanvas.Height * svgTopPercent / 100));
                }
                SetRotate(this.Rotate);
            }
            catch (Exception ex) { SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex); return; }

        }
    }
}
