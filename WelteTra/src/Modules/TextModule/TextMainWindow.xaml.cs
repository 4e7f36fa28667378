/*
 * View for the text module that turns a messenger notice into a WPF drag.
 * TextMainWindowVM.DoMouseMove sends the selected materials under Text_Token_MouseMove.
 * DouMouseMove logs each one and starts DoDragDrop with the list as the drag data.
 */
using GalaSoft.MvvmLight.Messaging;
using WelteTra.Modules.TextModule.Models;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WelteTra.Modules.TextModule
{
	/// <summary>
	/// TextMainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class TextMainWindow : UserControl, IView
	{
		public TextMainWindow()
		{
			this.InitializeComponent();
			Messenger.Default.Register<List<MaterialModel>>(this, TextMsgTokenType.Text_Token_MouseMove, DouMouseMove);
		}

		/// <summary>
		/// 模拟DragDrop事件
		/// </summary>
		/// <param name="obj"></param>
		private void DouMouseMove(IEnumerable<MaterialModel> obj)
		{
			foreach (MaterialModel a in obj)
			{
				SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "Drop Text name(" + a.DisplayName + ") category(" + a.Category + ")", null);
			}
			// DoDragDrop returns only when the drag ends.
			DragDrop.DoDragDrop(this, obj, DragDropEffects.All);
		}

		public string ModuleName
		{
			// This string is also the menu key passed to MenuInfo in TextModule.Initialize.
			get { return "TextMoudel"; }
		}

		public string RegionName
		{
			get { return SelneTro.Infrastructure.Enums.RegionNames.MainRegion; }
		}

		public void Activate()
		{
		}
	}
}
