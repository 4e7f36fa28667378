/*
 * Lets XAML mark a ScrollViewer by setting the attached MyProperty on it; the change callback
 * keeps that viewer in the static ScrollViewer field, which ClipDisplayView reads.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelteTra.Modules.TemplateModule
{
	/// <summary>
	/// 滚动框的辅助类
	/// </summary>
	public class DpHelper : DependencyObject
	{
		public static ScrollViewer ScrollViewer;
		//DependencyProperty.RegisterAttacheed 注册附加属性  
		//PropertyChangedCallback 值改变事件  
		public static readonly DependencyProperty MyPropertyProperty =
				DependencyProperty.RegisterAttached("MyProperty",
				typeof(string), typeof(DpHelper), new FrameworkPropertyMetadata(PropertyChangedCall));

		//属性的访问器  
		public static string GetMyProperty(DependencyObject obj)
		{
			return (string)obj.GetValue(MyPropertyProperty);
		}
		public static void SetMyProperty(DependencyObject obj, string value)
		{
			obj.SetValue(MyPropertyProperty, value);
		}

		//记录附加了此属性的滚动框
		public static void PropertyChangedCall(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The string value itself is ignored and non-ScrollViewer targets are skipped. The
			// callback runs only when the value changes, so the last viewer to receive a new value
			// is the one kept.
			var value = d as ScrollViewer;
			if(value != null)
			{
				ScrollViewer = value;
			}
		}
	}

}
