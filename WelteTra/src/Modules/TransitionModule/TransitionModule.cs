/*
 * Plugs the transition view into the application's navigation. Initialize creates the view once,
 * publishes a child menu entry whose command loads that view, and attaches a view model that has
 * already loaded its data. Initialize must run before the menu command executes, because the
 * command handler passes m_view, which only Initialize assigns.
 */
namespace WelteTra.Modules.TransitionModule
{
    using System;
    using WelteTra.Modules.TransitionModule.ViewModels;
    using SelneTro.Infrastructure.Attributes;
    using SelneTro.Infrastructure.Interfaces;
    using SelneTro.Models.Base;
    using SelneTro.Common.Base;
    using SelneTro.Infrastructure.Commands;
    using SelneTro.Models.Interfaces;
    using SelneTro.Infrastructure.Entities;



    public class TransitionModule : IModule
    {
        public int SortIndex
        {
            get { return 1; }
        }

        readonly INavigationService m_navService;
        readonly ILog m_loger;
        readonly IUserOperateData m_userOptData;
        readonly IDialogService m_dialogService;
        /// <summary>
        /// Created once in Initialize and handed to the navigation service on every menu click, so
        /// the same view and view model are shown on every visit.
        /// </summary>
        IView m_view;
        [Setup]
        public TransitionModule(INavigationService navService, ILog loger, IUserOperateData userOptData, IDialogService dialogService)
        {
            this.m_navService = navService;
            this.m_loger = loger;
            this.m_userOptData = userOptData;
            this.m_dialogService = dialogService;
        }

        public void Initialize()
        {
            m_view = new TranMainWindow();
            MenuCommand menuCommond = new MenuCommand();
            menuCommond.MenuDelegateCommand = new CommandBase(ShowModuleExecute_EventHandler, CanShowModuleExecute_EventHandler);
            // The module name comes from the view, which ties the menu entry to the view's
            // ModuleName.
            menuCommond.MenuCommandInfo = new MenuInfo(90, 90, "子系统", null, "TransitionMainWindowStyle_MenuStyle", this.m_view.ModuleName) { MenuType = TopMenuType.child };
            this.m_navService.SetNavigationMetadata(new MenuCommand[] { menuCommond });
            // LoadData is called before the view model is set as DataContext, so the view is first
            // bound to an already loaded model.
            TranMainWindowVM vm = new TranMainWindowVM();
            vm.LoadData();
            (m_view as TranMainWindow).DataContext = vm;
            Console.WriteLine(">> TransitionModule Initialize Complete.");
        }

        /// <summary>
        /// Always true, so the menu entry is always enabled.
        /// </summary>
        private bool CanShowModuleExecute_EventHandler(object obj)
        {
            return true;
        }

        private void ShowModuleExecute_EventHandler(object obj)
        {
            this.m_navService.LoadModuleView(m_view);
        }
    }
}
