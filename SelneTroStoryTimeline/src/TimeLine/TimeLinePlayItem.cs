/*
 * Draws and drives the playhead. A change of the StartTime dependency property reruns Refresh,
 * which turns the frame into an x position on the media strip and centres the element there.
 * Dragging captures the mouse and calls SeekTo, which converts pixels to a frame, clamps it to the
 * last frame and asks the timeline to Seek. On release, SendToolMessage broadcasts through
 * MessengerHelper the single selected item and whether the playhead can split a clip. Nothing
 * moves or seeks until TimeLinePanel has been set.
 */
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.TimeLine.Interface;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// The playhead: a vertical line over the ruler and the tracks, placed at StartTime (frames).
    /// Dragging it seeks.
    /// </summary>
    public class TimeLinePlayItem : FrameworkElement
    {
        /// <summary>
        /// The callback runs on every change; before TimeLinePanel is set, Refresh puts the
        /// playhead at 0.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(double), typeof(TimeLinePlayItem),
                new PropertyMetadata(0d, (d, e) => ((TimeLinePlayItem)d).Refresh()));

        /// <summary>
        /// This is both the element's width and the head's width, and half of it centres the line
        /// on the target x.
        /// </summary>
        private const double HeadWidth = 12;
        private readonly Brush lineBrush = new SolidColorBrush(Color.FromRgb(0xE5, 0x3E, 0x3E));

        public TimeLinePlayItem()
        {
            Width = HeadWidth;
            IsHitTestVisible = true;
            Cursor = Cursors.SizeWE;
        }

        /// <summary>
        /// The timeline the playhead belongs to (set by TimeLineControl).
        /// </summary>
        public TimeLinePanel TimeLinePanel { get; set; }

        public double StartTime
        {
            get { return (double)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// Puts the playhead where StartTime lies on the media strip.
        /// </summary>
        public void Refresh()
        {
            double left = 0;
            // Without a timeline or a media strip, the playhead sits at the left edge.
            if (TimeLinePanel != null && TimeLinePanel.GetMediaPanel() != null)
            {
                left = TimeConverter.ConvertToDistance(StartTime, TimeLinePanel.UnitSize);
                // The plain frame-to-pixel conversion is then adjusted by CalcuateLocation through
                // ref.
                TimeLinePanel.CalcuateLocation(StartTime, ref left, true);
            }
            // Shifted by half the width, so the drawn line sits exactly on left.
            Canvas.SetLeft(this, left - HeadWidth / 2);
            InvalidateVisual();
        }

        /// <summary>
        /// Tells the toolbar what the selection and the playhead allow: the selected item (split,
        /// speed) and whether the playhead lies inside a clip (full split).
        /// </summary>
        public void SendToolMessage()
        {
            if (TimeLinePanel == null)
            {
                return;
            }
            var selection = TimeLinePanel.SelectionService.CurrentSelection.OfType<ITimeLineItem>().ToList();
            // Only an exact single selection is sent; zero or several selected items send null.
            ITimeLineItem item = selection.Count == 1 ? selection[0] : null;
            MessengerHelper.Send<ITimeLineItem>(TimeLineTokenType.CurrentSelectItem, item);
            MessengerHelper.Send<ITimeLineItem>(TimeLineTokenType.NotifySpeed, item);
            // The cast drops any fraction of the playhead frame before looking up the clip.
            var mItem = TimeLinePanel.GetMediaItemByTime((int)StartTime);
            // A split needs a filled clip with at least GetMinFPS() frames on each side. For
            // example, a clip starting at 100 with Duration 100 and the playhead at 150 leaves 50
            // and 50.
            bool canSplit = mItem != null && mItem.ContainElement
                && StartTime - mItem.StartTime >= TimeConverter.GetMinFPS()
                && mItem.StartTime + mItem.Duration - StartTime >= TimeConverter.GetMinFPS();
            MessengerHelper.Send<bool>(TimeLineTokenType.FullSplit, canSplit);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            double x = HeadWidth / 2;
            // The transparent full-height rectangle makes the whole 12-pixel strip hit-testable,
            // not just the 1-pixel line.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, HeadWidth, ActualHeight));
            drawingContext.DrawLine(new Pen(lineBrush, 1), new Point(x, 0), new Point(x, ActualHeight));
            var head = new StreamGeometry();
            using (var ctx = head.Open())
            {
                // The head is a five-point shape: a flat top, sides down to 8 and a tip at the
                // centre, 14 down.
                ctx.BeginFigure(new Point(0, 0), true, true);
                ctx.LineTo(new Point(HeadWidth, 0), true, false);
                ctx.LineTo(new Point(HeadWidth, 8), true, false);
                ctx.LineTo(new Point(x, 14), true, false);
                ctx.LineTo(new Point(0, 8), true, false);
            }
            head.Freeze();
            drawingContext.DrawGeometry(lineBrush, null, head);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Capture keeps the drag following the mouse outside the playhead's narrow strip.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed && TimeLinePanel != null)
            {
                SeekTo(e.GetPosition(TimeLinePanel).X);
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                // The toolbar is told once, after a drag, not on every move.
                SendToolMessage();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Seeks to the frame under a pixel position of the timeline.
        /// </summary>
        internal void SeekTo(double x)
        {
            // Negative x is clamped to 0 before converting to a frame.
            double left = Math.Max(x, 0);
            double time = TimeConverter.ConvertFromDistance(left, TimeLinePanel.UnitSize);
            // CalcuateTime may adjust both the pixel and the frame by ref.
            TimeLinePanel.CalcuateTime(ref left, ref time);
            // The cap is the last frame. For example, GetMaxTime 300 caps time at 299. An empty
            // timeline gives -1, and the Math.Max makes it 0.
            double max = TimeLinePanel.GetMaxTime() - 1;
            if (time > max)
            {
                time = Math.Max(max, 0);
            }
            // SeekTo uses TimeLinePanel without a check, so its callers test it first. The frame
            // is truncated to an int.
            TimeLinePanel.Seek((int)time);
        }
    }
}
