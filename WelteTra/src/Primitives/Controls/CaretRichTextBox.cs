/*
 * Hides the built-in RichTextBox caret and draws a replacement CaretAdorner in the adorner layer
 * of the nearest Canvas ancestor, so the caret is positioned in canvas coordinates and can extend
 * past the box. The caret rectangle comes from non-public WPF text members read through
 * reflection. It is scaled by the template Viewbox and by any ScaleTransform on the enclosing
 * CanvasItem, then offset by that item's Canvas.Left and Top. Focus sets the showCaret flag that
 * gates drawing, and render, text, selection, brush and Viewbox size changes each redraw the caret
 * after removing the existing CaretAdorner instances. Rendering and text changes also force
 * no-wrap layout with zero page padding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Ink;

namespace WelteTra.Primitives.Controls
{
	/// <summary>
	/// A RichTextBox that draws its caret as an adorner on the parent canvas
	/// </summary>
	public class CaretRichTextBox : RichTextBox
	{
		/// <summary>
		/// Nearest Canvas ancestor, found in OnApplyTemplate; its adorner layer hosts the caret,
		/// and while it is null nothing is drawn or cleared.
		/// </summary>
		private Canvas caretCanvas;
		private Viewbox viewbox;
		/// <summary>
		/// Enclosing CanvasItem whose Canvas.Left/Top and ScaleTransform map caret coordinates onto
		/// caretCanvas.
		/// </summary>
		private ContentControl canvasItem;

		/// <summary>
		/// caret brush
		/// </summary>
		public Brush CaretLineBrush
		{
			get { return (Brush)this.GetValue(CaretLineBrushProperty); }
			set { this.SetValue(CaretLineBrushProperty, value); }
		}
		/// <summary>
		/// CaretLineBrushProperty
		/// </summary>
		public static readonly DependencyProperty CaretLineBrushProperty =
				DependencyProperty.Register("CaretLineBrush", typeof(Brush), typeof(CaretRichTextBox),
			new PropertyMetadata(new SolidColorBrush(System.Windows.SystemColors.WindowColor), new PropertyChangedCallback(CaretLineBrushChangedCallback)));

		/// <summary>
		/// caretの色変更時に呼び出されます。
		/// </summary>
		/// <param name="d">呼び出されたオブジェクト</param>
		/// <param name="e">イベントの引数</param>
		private static void CaretLineBrushChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var textBox = d as CaretRichTextBox;
			if (textBox != null)
			{
				// Redraws only when initialized and focused; otherwise the new brush is used at
				// the next redraw.
				if (textBox.IsInitialized && textBox.showCaret)
				{
					textBox.AddCaretLayout();
				}
			}
		}
		/// <summary>
		/// Set on focus gain and cleared on focus loss; both add methods return early while it is
		/// false.
		/// </summary>
		private bool showCaret = false;

		/// <summary>
		/// initialize
		/// </summary>
		public CaretRichTextBox()
		{
			// Makes the native caret invisible so that only the adorner caret shows.
			this.CaretBrush = System.Windows.Media.Brushes.Transparent;
		}

		private void CaretCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			AddCaretLayout();
		}

		#region override method

		/// <summary>
		/// on apply template
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.caretCanvas = FindParent<Canvas>(this);
			this.canvasItem = FindParent<CanvasItem>(this);

			viewbox = FindControl<Viewbox>("contentViewBox");
			if (viewbox != null)
			{
				// Removing the handler before adding it keeps a single subscription if the
				// template is applied more than once.
				viewbox.SizeChanged -= CaretCanvas_SizeChanged;
				viewbox.SizeChanged += CaretCanvas_SizeChanged;
			}
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			AddCaretLayout();
			UpdateWrap();
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			showCaret = true;

			AddCaretAdornerLayout();
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			showCaret = false;
			ClearCaretLayout();
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			AddCaretAdornerLayout();
			UpdateWrap();
		}

		protected override void OnSelectionChanged(RoutedEventArgs e)
		{
			base.OnSelectionChanged(e);

			TextPointer TextStart = Selection.Start;
			TextPointer TextEnd = Selection.End;

			TextRange currentSelection = new TextRange(TextStart, TextEnd);
			// Redraws only for an empty selection; while text is selected, the caret adorner is
			// left as it was.
			if (string.IsNullOrEmpty(currentSelection.Text))
			{
				this.AddCaretLayout();
			}
		}
		#endregion


		/// <summary>
		/// 内容を左右スクロールを削除
		/// </summary>
		protected void UpdateWrap()
		{
			try
			{
				// If the property is not found, prop is null and SetValue throws; the catch
				// ignores that, and the padding below is still reset.
				PropertyInfo prop = GetPrivateProperty(this.Document, "TextWrapping");
				prop.SetValue(this.Document, System.Windows.TextWrapping.NoWrap);
			}
			catch (Exception) { }

			this.Document.PagePadding = new System.Windows.Thickness(0);
		}

		#region utilities

		/// <summary>
		/// プロパティ取得
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private PropertyInfo GetPrivateProperty(object obj, string name)
		{
			BindingFlags flag = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty;
			return obj.GetType().GetProperty(name, flag);
		}

		/// <summary>
		/// メソッド取得
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private MethodInfo GetPrivateMethod(object obj, string name)
		{
			BindingFlags flag = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
			return obj.GetType().GetMethod(name, flag);
		}

		/// <summary>
		/// フィールド取得
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private FieldInfo GetPrivateField(object obj, string name)
		{
			BindingFlags flag = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField;
			return obj.GetType().GetField(name, flag);
		}

		/// <summary>
		/// 文字カーソル位置を取得
		/// </summary>
		/// <returns>pointXY, width*1, height</returns>
		private Rect GetPoint()
		{
			// Has WPF's internal selection calculate the caret rectangle for CaretPosition. Any
			// missing member or failed call leaves Rect.Empty, which callers treat as nothing to
			// draw.
			Rect point = Rect.Empty;
			try
			{
				var caret = this.GetPrivateProperty(this, "TextSelectionInternal").GetValue(this, null) as TextSelection;
				var method1 = this.GetPrivateMethod(caret, "IdentifyCaretPosition");
				TextPointer position = (TextPointer)method1.Invoke(caret, new object[] { caret });

				var method2 = this.GetPrivateMethod(caret, "CalculateCaretRectangle");
				var pointCaret = (TextPointer)this.CaretPosition;
				// GetPrivateMethod also searches static members, and the selection is passed both
				// as the invoke target and as the first argument.
				point = (Rect)method2.Invoke(caret, new object[] { caret, pointCaret });
			}
			catch (Exception) { }

			return point;
		}

		/// <summary>
		/// Instead of calculating a rectangle, reads the position and height stored in the existing
		/// caret element's fields, with the width fixed at 1.
		/// </summary>
		private Rect GetCaretPoint()
		{
			var document = this.GetPrivateProperty(this, "TextContainer")?.GetValue(this, null);
			var caret = this.GetPrivateProperty(this, "TextSelectionInternal")?.GetValue(this, null) as TextSelection;

			var element = this.GetPrivateProperty(caret, "CaretElement")?.GetValue(caret, null) as Adorner;

			Rect point = Rect.Empty;
			try
			{
				if (element != null)
				{
					object left = this.GetPrivateField(element, "_left")?.GetValue(element);
					object top = this.GetPrivateField(element, "_top")?.GetValue(element);
					object height = this.GetPrivateField(element, "_win32Height")?.GetValue(element);

					// If a field is missing, unboxing its null value throws inside the try, and
					// Rect.Empty is returned.
					point = new Rect((double)left, (double)top, 1, (double)height);
				}
			}
			catch (Exception) { }

			return point;
		}

		/// <summary>
		/// 指定する型を査定して、目的の親を返す
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="element"></param>
		/// <returns></returns>
		private T FindParent<T>(FrameworkElement element) where T : class
		{
			// Walks the logical Parent chain and counts the element itself. It returns null at the
			// root or when a parent is not a FrameworkElement.
			if (element == null)
				return null;
			else if (element is T)
				return (T)(object)element;

			FrameworkElement parent = element.Parent as FrameworkElement;
			return FindParent<T>(parent);
		}
		#endregion

		#region Layout

		/// <summary>
		/// caretを追加
		/// </summary>
		public void AddCaretLayout()
		{
			if (this.caretCanvas == null || !showCaret)
				return;

			AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.caretCanvas);
			if (layer != null)
			{
				// Clearing first means a redraw replaces the earlier caret instead of stacking
				// another one.
				this.ClearCaretLayout();
				try
				{
					// Keeps the layer from clipping the caret to its bounds.
					layer.ClipToBounds = false;
					var rect = this.GetPoint();
					if (rect != Rect.Empty)
					{
						UpdateAdorner(layer, rect);
					}
				}
				catch (Exception) { }
			}
		}
		private void AddCaretAdornerLayout()
		{
			if (this.caretCanvas == null || !showCaret)
				return;

			AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.caretCanvas);
			if (layer != null)
			{
				this.ClearCaretLayout();
				try
				{
					layer.ClipToBounds = false;
					var rect = this.GetCaretPoint();
					if (rect != Rect.Empty)
					{
						UpdateAdorner(layer, rect);
					}
				}
				catch (Exception) { }
			}
		}

		private void UpdateAdorner(AdornerLayer layer, Rect rect)
		{
			double scaleX, scaleY;
			CalculateScale(out scaleX, out scaleY);

			var left = Canvas.GetLeft(this.canvasItem);
			var top = Canvas.GetTop(this.canvasItem);

			var point = new Point(rect.X, rect.Y);
			// The caret rect is local to the box, so it is scaled and then shifted by the item's
			// canvas position. For example, with X 10.6, scaleX 2 and Left 50, this gives
			// (int)21.2 + 50 = 71. X is truncated before the offset is added, but Y is not.
			point.X = (int)(point.X*scaleX) + left;
			point.Y = point.Y*scaleY + top;

			var height = rect.Height*scaleY;

			var adorner = new CaretAdorner(this.caretCanvas, this.CaretLineBrush, point, height);

			layer.Add(adorner);
		}

		/// <summary>
		/// caretを削除
		/// </summary>
		private void ClearCaretLayout()
		{
			if (this.caretCanvas == null)
				return;

			AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.caretCanvas);
			if (layer != null)
			{
				var adorners = layer.GetAdorners(this.caretCanvas);
				if (adorners != null && adorners.Length != 0)
				{
					foreach (var adorner in adorners)
					{
						// Only CaretAdorner instances are removed; other adorners on the canvas
						// stay.
						if (adorner is CaretAdorner)
							layer.Remove(adorner);
					}
				}
			}
		}
		#endregion

		private T FindControl<T>(string name) where T : FrameworkElement
		{
			try
			{
				// Looks the name up in the parent ContentControl's template, not in this control's
				// template. A non-ContentControl parent, a null template or a wrong type ends in
				// the catch and returns null.
				ContentControl contentControl = (ContentControl)this.Parent;
				object result = contentControl.Template.FindName(name, contentControl);
				return (T)result;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// 表示倍率を算出
		/// </summary>
		/// <param name="scaleX"></param>
		/// <param name="scaleY"></param>
		private void CalculateScale(out double scaleX, out double scaleY)
		{
			scaleX = 1;
			scaleY = 1;

			if (this.viewbox != null)
			{
				// Ratio of the Viewbox's displayed size to the box's own size. For example, a
				// 200-wide Viewbox around a 100-wide box gives scaleX 2.
				scaleX = this.viewbox.ActualWidth / this.ActualWidth;
				scaleY = this.viewbox.ActualHeight / this.ActualHeight;
			}

			var transformGroup = this.canvasItem?.RenderTransform as TransformGroup;
			if (transformGroup != null && transformGroup.Children.Any(t => t is ScaleTransform))
			{
				// Only the first ScaleTransform in the group counts; its factors multiply the
				// Viewbox ratio, so 2 × 1.5 gives 3. Other transform types are ignored.
				var scale = (transformGroup.Children.FirstOrDefault(t => t is ScaleTransform) as ScaleTransform);
				scaleX *= scale.ScaleX;
				scaleY *= scale.ScaleY;
			}
		}
	}
}
