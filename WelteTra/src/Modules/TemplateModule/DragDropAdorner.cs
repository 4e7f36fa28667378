/*
 * Adorner that draws a copy of the adorned element at the mouse cursor while a drag is in
 * progress.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WelteTra.Modules.TemplateModule
{
	/// <summary>
	/// 设置拖动的素材在拖动时出现一个相同的背景片段
	/// </summary>
	public class DragDropAdorner : Adorner
	{
		private FrameworkElement mDraggedElement = null;  //拖动的元素

		public DragDropAdorner(UIElement parent)
			: base(parent)
		{
			// Not hit-testable, so the drawn copy never takes the drag-over and drop events meant
			// for elements beneath it.
			this.IsHitTestVisible = false;

			mDraggedElement = parent as FrameworkElement;
		}

		//每次鼠标移动的时候，都会调用OnRender
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);


			if (mDraggedElement != null)
			{
				Win32.POINT point = default(Win32.POINT);
				// The screen cursor position is converted into this adorner's coordinates; if it
				// cannot be read, nothing is drawn. A highlight rectangle is drawn first when the
				// system highlight brush resolves. A VisualBrush copy of the element is drawn on
				// top of it. Both are sized to the element's ActualWidth and ActualHeight.
				if (Win32.GetCursorPos(ref point))//获取鼠标位置
				{
					//转换坐标点
					Point finalP = this.PointFromScreen(new System.Windows.Point(point.X, point.Y));
					//获取矩形区域
					var rect = new Rect(finalP.X, finalP.Y, mDraggedElement.ActualWidth, mDraggedElement.ActualHeight);
					drawingContext.PushOpacity(1);      //设置不透明度

					//填充的内容为高亮显示（选中发亮部分）
					var brush = mDraggedElement.TryFindResource(SystemColors.HighlightBrushKey) as Brush;
					if (brush != null) drawingContext.DrawRectangle(brush, new Pen(Brushes.Red, 0), rect);  //用红色框显示选不选中的情况			
					drawingContext.DrawRectangle(new VisualBrush(mDraggedElement), new Pen(Brushes.Transparent, 0), rect);  //显示一个镜像效果在鼠标上
					drawingContext.Pop();
				}

			}
		}
	}
}
