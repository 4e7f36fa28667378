/*
 * Code-behind for a clip preview tile that swaps clips dropped onto it, shows its tool panel only
 * while hovered, and shows or hides a progress bar. A drop goes ahead only when the dragged data
 * is a ClipViewModel that differs from the tile's own DataContext. The result, including whether
 * both clips are long enough, goes to the dragged clip's DropCompleted callback. The progress
 * handler scrolls the ScrollViewer stored in DpHelper, so that viewer must already be recorded.
 */
using WelteTra.Modules.TemplateModule.ViewModels;
using SelneTro.Models.JsonModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WelteTra.Modules.TemplateModule
{
	/// <summary>
	/// ClipDisplayView.xaml 的交互逻辑
	/// </summary>
	public partial class ClipDisplayView : UserControl
	{
		public ClipDisplayView()
		{
			InitializeComponent();
			this.Drop += ClipDisplayView_Drop;
		}

		/// <summary>
		/// 当素材拖放到预览区时，进行素材的交换处理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ClipDisplayView_Drop(object sender, DragEventArgs e)
		{
			bool isFPS = true;
			if (!this.AllowDrop)
			{
				e.Handled = true;
				return;
			}

			if (this.DataContext == null)
			{
				e.Handled = true;
				return;
			}

			object currentDragObject = e.Data.GetData(typeof(ClipViewModel));
			if (currentDragObject == null)
			{
				e.Handled = true;
				return;
			}

			var currentDragClip = currentDragObject as ClipViewModel;
			var curentTargetClip = this.DataContext as ClipViewModel;
			if (currentDragClip == null || curentTargetClip == null)
			{
				e.Handled = true;
				return;
			}

			if (currentDragClip == curentTargetClip)
			{
				e.Handled = true;
				return;
			}

			//判断素材是否符合FPS
			var targetLength = int.Parse(curentTargetClip.TpContentInfo.Out) - int.Parse(curentTargetClip.TpContentInfo.In) + 1;
			var currentLength = int.Parse(currentDragClip.TpContentInfo.Out) - int.Parse(currentDragClip.TpContentInfo.In) + 1;
			var sourceLength = targetLength > currentLength ? targetLength : currentLength;
			if (curentTargetClip.ContentInfo.RawModel.FpsLength < sourceLength)
			{
				e.Handled = true;
				isFPS = false;
			}

			// Both checks run, so either clip being too short clears isFPS. The callback below is
			// still invoked with that flag rather than skipped.
			if (currentDragClip.ContentInfo.RawModel.FpsLength < sourceLength)
			{
				e.Handled = true;
				isFPS = false;
			}

			//参照Timeline的做法，检查素材是否合法
			currentDragClip.DropCompleted?.Invoke(curentTargetClip, currentDragClip, isFPS);
		}

		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{

			// Mouse events before Loaded are ignored. After that, hovering shows the tool panels
			// and hides the time display, and leaving reverses it.
			if (!this.IsLoaded)
			{
				return;
			}
			SetDockPnlVisi(Visibility.Visible);
			SetDockTimeVisi(Visibility.Collapsed);
		}

		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!this.IsLoaded)
			{
				return;
			}
			SetDockPnlVisi(Visibility.Collapsed);
			SetDockTimeVisi(Visibility.Visible);
		}

		private void SetDockTimeVisi(Visibility visible)
		{
			if (optDockTime.Visibility != visible)
				optDockTime.Visibility = visible;
		}

		private void SetDockPnlVisi(Visibility visible)
		{
			if (optDock.Visibility != visible)
				optDock.Visibility = visible;
			if (gridTool.Visibility != visible)
				gridTool.Visibility = visible;
		}

		private void proBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var _scroll = DpHelper.ScrollViewer;
			// The bar is hidden at either end of its range and shown only while the value lies
			// strictly between Minimum and Maximum.
			if (e.NewValue >= proBar.Maximum || e.NewValue <= proBar.Minimum)
			{
				if (proBar.Visibility != Visibility.Collapsed)
					proBar.Visibility = Visibility.Collapsed;
			}
			else
			{
				if (proBar.Visibility != Visibility.Visible)
				{
					proBar.Visibility = Visibility.Visible;

					// Scrolling happens only at the moment the bar becomes visible, not on every
					// value change. The viewer scrolls to the transformed Y when it lies below the
					// viewport bottom or above its top.
					double verticalOffset = _scroll.VerticalOffset;

					Point point = new Point(0, verticalOffset);
					point = this.TransformToVisual(_scroll).Transform(point);

					if (point.Y > verticalOffset + _scroll.ViewportHeight) //位于下一行
					{
						_scroll.ScrollToVerticalOffset(point.Y);
					}
					else if (point.Y < _scroll.VerticalOffset)  //位于上一行
					{
						_scroll.ScrollToVerticalOffset(point.Y);
					}
				}
			}

		}
	}
}
