/*
 * Registers the text module with the host. Dependencies arrive through the [Setup] constructor.
 * Initialize builds the view and adds a top-level menu entry whose command loads that view through
 * the navigation service. It then binds a TextMainWindowVM to the view and starts its loading.
 */
using WelteTra.Modules.TextModule.ViewModels;
using SelneTro.Common.Base;
using SelneTro.Infrastructure.Attributes;
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Base;
using System;

namespace WelteTra.Modules.TextModule
{
	/// <summary>
	/// 文字子程序
	/// </summary>
	public class TextModule : IModule
	{
		private IView m_view;
		private readonly INavigationService m_navService;
		private readonly ILog m_loger;
		private readonly IUserOperateData m_userOptData;
		private readonly IDialogService m_dialogService;

		/// <summary>
		/// 排序 -1仅内部排序
		/// </summary>
		public int SortIndex
		{
			get
			{
				return 3;
			}
		}

		/// <summary>
		/// WelteTra模块构造函数
		/// </summary>
		/// <param name="navService"></param>
		/// <param name="loger"></param>
		[Setup]
		public TextModule(INavigationService navService, ILog loger, IUserOperateData userOptData, IDialogService dialogService)
		{
			m_navService = navService;
			m_loger = loger;
			m_userOptData = userOptData;
			m_dialogService = dialogService;
		}

		public void Initialize()
		{
			// The view must exist before the menu is built, because MenuInfo takes
			// m_view.ModuleName.
			m_view = new TextMainWindow();
			var menuCommand = new MenuCommand
			{
				MenuDelegateCommand = new CommandBase(
				ShowModuleExecute_EventHandler,
				CanShowModuleExecute_EventHandler),
				MenuCommandInfo = new MenuInfo(90, 90, "子系统", null, "TextMainWindowStyle_MenuStyle", m_view.ModuleName)
				{
					MenuType = TopMenuType.PrimarySystem
				}
			};
			m_navService.SetNavigationMetadata(menuCommand);

			var tvm = new TextMainWindowVM();
			// LoadData starts a background task and returns at once, so DataContext is assigned
			// while categories may still be filling.
			tvm.LoadData();
			(m_view as TextMainWindow).DataContext = tvm;
			Console.WriteLine(">> TextModule Initialize Complete.");
		}

		/// <summary>
		/// 判断是否能触发此事件
		/// 功能测试：规则1：true
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		private bool CanShowModuleExecute_EventHandler(object obj)
		{
			// Always true, so the menu command is never disabled.
			return true;
		}

		/// <summary>
		/// 命令执行
		/// </summary>
		/// <param name="obj"></param>
		private void ShowModuleExecute_EventHandler(object obj)
		{
			// Each menu invocation loads the same view instance created in Initialize.
			m_navService.LoadModuleView(m_view);
		}
	}
}
