/*
 * Places one shape on a diagram canvas and keeps its geometry in a fixed 800 by 450 base frame, so
 * the shape follows the canvas as the canvas is resized. Setlocation turns percentage input into
 * base units and stores the position as percentages. UpdateLayoutLocation scales those values to
 * the current canvas. OnMoveCompleted and OnSizeCompleted read the user's drag and resize back
 * into base units, using the scale factors from the last layout. Inside a group,
 * UpdateChildElement does the sizing against the group's canvas instead. The getters give the
 * stored values to the HTML writer.
 */
using WelteTra.Primitives.Controls;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace WelteTra.Components.FontPropertyEdit
{
    public class SvgCanvasItem : CanvasItem
    {
        #region Fields
        /// <summary>
        /// Sizes are in base-frame units, not pixels. For example, 200 is a quarter of the 800 unit
        /// base width.
        /// </summary>
        private double svgWidth;
        private double svgHeight;
        /// <summary>
        /// The position is a percentage of the parent canvas height and width, so it needs no
        /// scaling.
        /// </summary>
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

        /// <summary>
        /// This is the base frame that svgWidth and svgHeight are measured against. Every scale
        /// factor is the canvas size divided by these values.
        /// </summary>
        private double basicsWidth = 800;
        private double basicsHeight = 450;
        /// <summary>
        /// These are the canvas-to-base ratios from the latest layout. They start at 1, so a size
        /// edit before any layout divides by 1.
        /// </summary>
        private double heightScale = 1;
        private double widthScale = 1;
        private double skewAngleX = 0;
        private double skewAngleY = 0;

        #endregion
        public SvgCanvasItem()
        {

        }

        internal void SetSvgElement(FrameworkElement element)
        {
            this.Content = element;
        }
        /// <summary>
        /// Input sizes are percentages of the base frame. originalWidth 25 gives 25 / 100 * 800 =
        /// 200 units, and originalHeight 50 gives 225. The position percentages are stored
        /// unchanged, and nothing is laid out until UpdateLayoutLocation or UpdateChildElement
        /// runs.
        /// </summary>
        internal void Setlocation(double originalWidth, double originalHeight, double topPercent, double leftPercent, double rotate)
        {
            svgWidth = originalWidth / 100 * basicsWidth;
            svgHeight = originalHeight / 100 * basicsHeight;
            svgTopPercent = topPercent;
            svgLeftPercent = leftPercent;
            this.Rotate = rotate;
        }

        /// <summary>
        /// The angles are kept for the HTML export. They are also applied to the skew transform the
        /// base class returns, so the shape on screen skews at once.
        /// </summary>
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

        /// <summary>
        /// The value gets an absolute-position rule in front. 'color:red' becomes 'position:
        /// absolute;color:red'.
        /// </summary>
        internal void SetInitialStyle(string value)
        {
            initialStyle = "position: absolute;" + value;
        }

        /// <summary>
        /// Turns the dragged pixel position back into percentages: top 90 on a 900 px high canvas
        /// gives 10. Without a DiagramCanvas parent, the old percentages stay. An exception is
        /// logged, and then the base call is skipped.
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
                base.OnMoveCompleted();
            }
            catch (Exception ex) { SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex); return; }
        }

        /// <summary>
        /// Divides the new pixel size by the scale from the last layout, so a width of 400 px at
        /// widthScale 2 stores 200 base units. This only gives the right size while the scales
        /// match the current canvas.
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
                base.OnSizeCompleted();
            }
            catch (Exception ex) { SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex); return; }
        }

        /// <summary>
        /// Recomputes the scales from the parent canvas, then sets size and position. A 1600 by 900
        /// canvas gives scales 2 and 2, so 200 by 225 units become 400 by 450 px, and left 10%
        /// becomes 160 px. When Parent is not a DiagramCanvas, as on a group's plain inner canvas,
        /// only the rotation is applied again.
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
                    Canvas.SetLeft(this, (diagramCanvas.Width * svgLeftPercent / 100));
                    Canvas.SetTop(this, (diagramCanvas.Height * svgTopPercent / 100));
                }
                SetRotate(this.Rotate);
            }
            catch (Exception ex) { SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex); return; }

        }

        /// <summary>
        /// Used for a shape that sits inside a group. The size is the group canvas size times this
        /// item's share of the base frame. For example, svgWidth 200 gives 0.25, so a 400 px group
        /// gives a 100 px child. The scales are set to the group canvas-to-base ratios, and
        /// OnSizeCompleted uses them later.
        /// </summary>
        internal void UpdateChildElement(DiagramCanvas canvas)
        {
            try
            {
                Canvas parent = this.Parent as Canvas;
                if (canvas != null)
                {
                    double scaleX = svgWidth / basicsWidth;
                    double scaleY = svgHeight / basicsHeight;
                    widthScale = parent.Width / basicsWidth;
                    heightScale = parent.Height / basicsHeight;
                    this.Width = parent.Width * scaleX;
                    this.Height = parent.Height * scaleY;
                    // The percentages are taken against the group canvas, not the diagram: top 20%
                    // of a 225 px high group is 45 px.
                    double posi_top = parent.Height * svgTopPercent / 100;
                    double posi_left = parent.Width * svgLeftPercent / 100;
                    Canvas.SetLeft(this, posi_left);
                    Canvas.SetTop(this, posi_top);
                }
                // Rotation is applied again even when the argument is null and the sizing was
                // skipped.
                SetRotate(this.Rotate);
            }
            catch (Exception ex) { SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex); return; }
        }

    }
}
