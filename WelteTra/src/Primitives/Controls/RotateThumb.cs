/*
 * Rotates the CanvasItem bound as DataContext around its RenderTransformOrigin while the thumb is
 * dragged. DragStarted records the rotation centre, the starting mouse vector in the parent
 * canvas's coordinates and the starting angle. Each DragDelta measures the signed angle from the
 * start vector to the current mouse vector and applies the start angle plus that rounded value.
 * DragCompleted raises the item's rotate-complete event with the final angle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace WelteTra.Primitives.Controls
{
    /// <summary>
    /// 用于DesignerItem的旋转的Thumb
    /// </summary>
    public class RotateThumb : Thumb
    {
        double initalAngle;

        double currentAngle;

        RotateTransform rotateTransform;

        Vector startVector;

        Point centerPoint;

        CanvasItem designerItem;

        Canvas canvas;


        public RotateThumb()
        {
            //注册事件
            DragDelta += new DragDeltaEventHandler(RotateThumb_DragDelta);
            DragStarted += new DragStartedEventHandler(RotateThumb_DragStarted);
            DragCompleted += new DragCompletedEventHandler(RotateThumb_DragCompleted);

            //设置光标形状
            System.Windows.Resources.StreamResourceInfo sri = System.Windows.Application.GetResourceStream(new Uri("Resources/Cursors/rotating.cur", UriKind.Relative));
            this.Cursor = new System.Windows.Input.Cursor(sri.Stream);
        }

        private void RotateThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            designerItem = DataContext as CanvasItem;

            if (designerItem != null)
            {
                currentAngle = designerItem.GetRotateTransform().Angle;

                // Only a direct visual parent that is a Canvas is used; otherwise canvas stays
                // null and DragDelta does nothing.
                canvas = VisualTreeHelper.GetParent(designerItem) as Canvas;

                if (canvas != null)
                {
                    //得到旋转中心点(相对画布而言)
                    centerPoint = designerItem.TranslatePoint(
                        new Point(designerItem.Width * designerItem.RenderTransformOrigin.X, designerItem.Height * designerItem.RenderTransformOrigin.Y), canvas);

                    Point startPoint = Mouse.GetPosition(canvas);//起始拖动点(相对画布而言)

                    startVector = Point.Subtract(startPoint, centerPoint);//向量化

                    rotateTransform = designerItem.GetRotateTransform();

                    initalAngle = rotateTransform.Angle;
                }
            }
        }

        //旋转正在进行
        private void RotateThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (designerItem != null && canvas != null)
            {
                //当前点相对于画布的坐标
                Point currentPoint = Mouse.GetPosition(canvas);

                //向量化
                Vector deltaVector = Point.Subtract(currentPoint, centerPoint);

                //角度差
                double angle = Vector.AngleBetween(startVector, deltaVector);

                currentAngle = initalAngle + Math.Round(angle, 0);

                currentAngle = initalAngle + Math.Round(angle, 0);
                designerItem.SetRotate(currentAngle);
            }
        }
        //旋转结束
        private void RotateThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {

            RotateCompletedEventArgs evtArgs = new RotateCompletedEventArgs(CanvasItem.RotateCompleteEvent, designerItem, currentAngle);

            designerItem.OnRotateCompleted(evtArgs);
        }
    }
}
