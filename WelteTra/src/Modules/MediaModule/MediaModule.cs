/*
 * A plug-in module that adds a top menu entry which shows the media view. The constructor only
 * stores the injected services. Initialize creates the view, registers the menu command, and
 * attaches a view model that has already loaded its data. It must run before the menu command
 * executes, because m_view is assigned there.
 */
using WelteTra.Modules.MediaModule.ViewModels;
using SelneTro.Common.Base;
using SelneTro.Infrastructure.Attributes;
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Base;
using System;
using System.Windows;

namespace WelteTra.Modules.MediaModule
{
    public class MediaModule : IModule
    {
        private readonly INavigationService m_navService;
        private readonly ILog m_loger;
        private readonly IUserOperateData m_userOptData;
        private readonly IDialogService m_dialogService;

        private IView m_view;

		public int SortIndex
		{
			get { return 0; }
		}
		#region Initialize logic

		[Setup]
		public MediaModule(
			INavigationService navService,
			ILog loger,
			IUserOperateData userOptData,
			IDialogService dialogService)
		{
			this.m_navService = navService;
			this.m_loger = loger;
			this.m_userOptData = userOptData;
			this.m_dialogService = dialogService;
		}

		public void Initialize()
		{
			m_view = new MediaMainWindow();
			// The menu entry is tied to the view's ModuleName, "MediaModule".
			var menuCommon = new MenuCommand
			{
				MenuDelegateCommand = new CommandBase(ShowModuleExecute_EventHandler, CanShowModuleExecute_EventHandler),
				MenuCommandInfo = new MenuInfo(
					90,
					90,
					"子系统",
					null,
					"MediaMainWindowStyle_MenuStyle",
					m_view.ModuleName)
				{
					MenuType = TopMenuType.CommonType
				}
			};

			m_navService.SetNavigationMetadata(new[] { menuCommon });

			MediaMainWindowVM vm = new MediaMainWindowVM(m_loger);
			// Data is loaded before the view model becomes the DataContext, so bindings see the
			// loaded items when they attach.
			vm.LoadData();
			(m_view as MediaMainWindow).DataContext = vm;

			Console.WriteLine(">> MediaModule Initialize Complete.");
		}

		private bool CanShowModuleExecute_EventHandler(object obj)
		{
			// The entry is always enabled.
			return true;
		}
		private void ShowModuleExecute_EventHandler(object obj)
		{
			// The same view instance is handed to navigation each time the menu entry is used.
			m_navService.LoadModuleView(m_view);
		}

		#endregion
	}
}
