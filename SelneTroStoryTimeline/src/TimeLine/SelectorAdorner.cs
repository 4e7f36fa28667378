/*
 * Draws a dashed rubber-band rectangle between StartPoint and EndPoint, and works in one of two
 * modes chosen by the adorned element. Over a TimeLinePanel, the constructor opens a drag
 * selection on the panel's SelectionService. Each move with the button held then captures the
 * mouse, stretches the rectangle and reselects the items it touches. Mouse up removes the adorner
 * from its layer, ends the drag selection and calls SelectedClipContent. Over any other element
 * the adorner ignores hit tests and only draws what its owner passes to UpdateVisual.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// Rubber-band rectangle over an element. Over a TimeLinePanel it follows the mouse itself and
    /// selects the items it touches until the button is released; elsewhere the owner feeds it
    /// through UpdateVisual and reads StartPoint/EndPoint.
    /// </summary>
    public class SelectorAdorner : Adorner
    {
        private readonly Pen rubberbandPen;
        private readonly Brush rubberbandBrush;
        /// <summary>
        /// Null in the owner-driven mode; every mouse handler checks it first and otherwise defers
        /// to the base class.
        /// </summary>
        private readonly TimeLinePanel timeLinePanel;

        public Point? StartPoint { get; set; }

        public Point? EndPoint { get; set; }

        public SelectorAdorner(UIElement adornedElement, Point? dragStartPoint)
            : base(adornedElement)
        {
            StartPoint = dragStartPoint;
            rubberbandPen = new Pen(new SolidColorBrush(Color.FromRgb(0x3D, 0x8B, 0xE0)), 1);
            rubberbandPen.DashStyle = new DashStyle(new double[] { 2 }, 1);
            rubberbandBrush = new SolidColorBrush(Color.FromArgb(0x30, 0x3D, 0x8B, 0xE0));
            timeLinePanel = adornedElement as TimeLinePanel;
            if (timeLinePanel != null)
            {
                // This BeginDragSelection is paired with the EndDragSelection in OnMouseUp, which
                // closes the pair only if the adorner receives the release.
                timeLinePanel.SelectionService.BeginDragSelection();
            }
            else
            {
                // The owner follows the mouse itself, so the rectangle must not take its events.
                IsHitTestVisible = false;
            }
        }

        public void UpdateVisual(Point point)
        {
            // EndPoint is in the adorner's own coordinates, so an owner must pass points in the
            // same space as StartPoint.
            EndPoint = point;
            InvalidateVisual();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (timeLinePanel == null)
            {
                base.OnMouseMove(e);
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The mouse is captured on the first move with the button down, so the drag keeps
                // updating outside the adorner.
                if (!IsMouseCaptured)
                {
                    CaptureMouse();
                }
                UpdateVisual(e.GetPosition(this));
                UpdateSelection();
            }
            else if (IsMouseCaptured)
            {
                // A release seen only during a move just drops the capture; the selection is
                // finished only in OnMouseUp.
                ReleaseMouseCapture();
            }
            // Marking the event handled keeps the panel beneath from reacting to the same moves.
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (timeLinePanel == null)
            {
                base.OnMouseUp(e);
                return;
            }
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
            // The adorner removes itself from its layer, so each drag selection needs a new
            // adorner.
            AdornerLayer.GetAdornerLayer(AdornedElement)?.Remove(this);
            timeLinePanel.SelectionService.EndDragSelection();
            timeLinePanel.SelectedClipContent();
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (timeLinePanel != null)
            {
                // A transparent background keeps the adorner hit-testable while it follows the mouse.
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            }
            // Rect built from two points normalises them, so dragging left or up also draws a
            // proper rectangle.
            if (StartPoint.HasValue && EndPoint.HasValue)
            {
                dc.DrawRectangle(rubberbandBrush, rubberbandPen, new Rect(StartPoint.Value, EndPoint.Value));
            }
        }

        /// <summary>
        /// Selects every element-carrying item that the rectangle touches, on every track.
        /// </summary>
        private void UpdateSelection()
        {
            // Nothing is selected until the first move has given EndPoint a value.
            if (!StartPoint.HasValue || !EndPoint.HasValue)
            {
                return;
            }
            Rect rubberBand = new Rect(StartPoint.Value, EndPoint.Value);
            var selection = timeLinePanel.SelectionService;
            var items = new List<TimeLineItemControl>();
            // Items are gathered from every TimeLineItemPanel under the timeline, so one drag can
            // select across all tracks.
            foreach (var panel in timeLinePanel.FindVisualChild<TimeLineItemPanel>())
            {
                items.AddRange(panel.Children.OfType<TimeLineItemControl>());
            }
            foreach (var item in items)
            {
                // Empty slots are never selected; items that do not implement IContainElement are
                // always considered.
                if (item is Interface.IContainElement contain && !contain.ContainElement)
                {
                    continue;
                }
                if (!item.IsVisible || item.ActualWidth <= 0)
                {
                    continue;
                }
                Rect itemRect = VisualTreeHelper.GetDescendantBounds(item);
                // Item bounds are turned into TimeLinePanel coordinates; the adorner covers the
                // panel, so these match the rubber band's points.
                Rect itemBounds = item.TransformToAncestor(timeLinePanel).TransformBounds(itemRect);
                if (rubberBand.IntersectsWith(itemBounds))
                {
                    if (!item.IsSelected)
                    {
                        selection.AddToSelection(item);
                    }
                }
                else if (item.IsSelected && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                {
                    // Items outside the rectangle are deselected unless Ctrl is held. For example,
                    // with A selected and a Ctrl-drag over B, both end up selected.
                    selection.RemoveFromSelection(item);
                }
            }
        }
    }
}
