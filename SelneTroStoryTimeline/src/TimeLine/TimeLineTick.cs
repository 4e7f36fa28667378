/*
 * Draws the time ruler and turns clicks on it into seeks through the playhead it creates. It sizes
 * itself to the timeline's desired width and draws tick marks at the timeline's UnitSize,
 * labelling each full unit with its time. Both the ruler and its PlayLine need TimeLinePanel set
 * before they react.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// The time ruler above the tracks; a click on it seeks. It owns the playhead (PlayLine).
    /// </summary>
    public class TimeLineTick : FrameworkElement
    {
        private readonly Pen tickPen = new Pen(new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88)), 1);
        private readonly Brush textBrush = new SolidColorBrush(Color.FromRgb(0xAA, 0xAA, 0xAA));

        public TimeLineTick()
        {
            Height = 24;
            // The ruler creates its own playhead, which still needs its own TimeLinePanel set
            // before it moves.
            PlayLine = new TimeLinePlayItem();
        }

        public TimeLinePlayItem PlayLine { get; set; }

        /// <summary>
        /// The timeline the ruler measures (set by TimeLineControl).
        /// </summary>
        public TimeLinePanel TimeLinePanel { get; set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The ruler is as wide as the timeline wants to be, or zero without one.
            double width = TimeLinePanel != null ? TimeLinePanel.DesiredSize.Width : 0;
            return new Size(width, Height);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            double unit = TimeLinePanel != null ? TimeLinePanel.UnitSize : TimeConverter.DefaultUnitSize;
            // Drawn across whichever is wider, the ruler or the timeline.
            double width = Math.Max(ActualWidth, TimeLinePanel != null ? TimeLinePanel.ActualWidth : 0);
            // The transparent fill makes the whole ruler, not only the ticks, receive clicks.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, width, ActualHeight));
            // A zero or negative unit would give a step that never advances the loop, so drawing
            // stops here.
            if (unit <= 0)
            {
                return;
            }
            // One unit of width covers TimeConverter.GetMinTick() frames; each unit has 5 small ticks.
            double step = unit / 5;
            int n = 0;
            for (double x = 0; x <= width; x += step, n++)
            {
                // Every fifth small tick is a major tick, one per unit. For example, unit 50 gives
                // a step of 10 and labelled majors at 0, 50 and 100.
                bool major = n % 5 == 0;
                // The half-pixel shift centres each 1-pixel line on a device pixel, so it renders
                // sharp.
                drawingContext.DrawLine(tickPen, new Point(x + 0.5, ActualHeight), new Point(x + 0.5, ActualHeight - (major ? 10 : 4)));
                if (major)
                {
                    double frames = TimeConverter.ConvertFromDistance(x, unit);
                    var text = new FormattedText(TimeConverter.ConvertToString(frames), CultureInfo.CurrentUICulture,
                        FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, textBrush, 1.0);
                    drawingContext.DrawText(text, new Point(x + 2, 0));
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Clicks before the ruler is wired to a timeline and a playhead pass through
            // unhandled.
            if (TimeLinePanel != null && PlayLine != null)
            {
                PlayLine.SeekTo(e.GetPosition(this).X);
                e.Handled = true;
            }
        }
    }
}
