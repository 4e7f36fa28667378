/*
 * Moves the CanvasItem bound as DataContext when the thumb is dragged. DragStarted caches the item
 * and its rotation. DragDelta shifts the item's Canvas Left and Top by the mouse change, turned
 * through that rotation, and asks a DiagramCanvas parent to show snapping guides. DragCompleted
 * tells the item the move is done and clears the guides. DragStarted must run first, since the
 * other handlers use the cached fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace WelteTra.Primitives.Controls
{
    /// <summary>
    /// 用于DesignerItem的拖动的Thumb
    /// </summary>
    public class MoveThumb : Thumb
    {
        RotateTransform rotateTransform;

        CanvasItem designerItem;

        public MoveThumb()
        {
            DragStarted += new DragStartedEventHandler(MoveThumb_DragStarted);
            DragDelta += new DragDeltaEventHandler(MoveThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(MoveThumb_DragCompleted);
        }
        //拖动完成，清理辅助线
        private void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            designerItem.OnMoveCompleted();

            if (designerItem.Parent is DiagramCanvas)
            {
                DiagramCanvas canvas = designerItem.Parent as DiagramCanvas;
                canvas.ClearSnapping(designerItem);
            }
        }

        private void MoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            designerItem = DataContext as CanvasItem;

            if (designerItem != null)
            {
                rotateTransform = designerItem.GetRotateTransform();

            }
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (designerItem != null)
            {
                //designerItem can't move
                if (!designerItem.SelectEnable)
                    return;

                Point dragDelta = new Point(e.HorizontalChange, e.VerticalChange);

                if (rotateTransform != null)
                {
                    // The drag change is measured in the item's rotated frame, so rotating it maps
                    // it onto canvas axes; e.g. at 90 degrees a change of (10,0) becomes (0,10).
                    dragDelta = rotateTransform.Transform(dragDelta);
                }

                // Canvas.GetLeft and GetTop return NaN when never set, so the item needs Left and
                // Top values already for the move to take effect.
                Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + dragDelta.X);
                Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + dragDelta.Y);

                if (designerItem.Parent is DiagramCanvas)
                {
                    DiagramCanvas canvas = designerItem.Parent as DiagramCanvas;
                    canvas.ShowSnapping(designerItem);
                }
            }

        }
    }
}
