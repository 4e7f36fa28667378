/*
 * Registers a Pan and Zoom menu entry with the navigation service and prepares the view that entry
 * shows. Initialize builds the view, wraps the show handler in a menu command, and gives the view
 * a view model whose data loads on a background task. The view is shown only later, when the menu
 * command runs, so Initialize must come first.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Infrastructure.Interfaces;
using WelteTra.Modules.PanAndZoomModule.ViewModels;
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Attributes;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure;
using SelneTro.Models.Base;
using SelneTro.Infrastructure.Enums;

namespace WelteTra.Modules.PanAndZoomModule
{
    public class PanAndZoomModule : IModule
    {
        #region Field
        private readonly INavigationService m_navService;
        private readonly ILog m_loger;
        private readonly IUserOperateData m_userOptData;
        private readonly IDialogService m_dialogService;

        /// <summary>
        /// Created in Initialize and reused by every execution of the menu command, so the same
        /// view instance is loaded each time.
        /// </summary>
        private IView m_view = null;
        #endregion

        #region Constructor
        [SetupAttribute]
        public PanAndZoomModule(INavigationService navService, ILog loger, IUserOperateData userOptData, IDialogService dialogService)
        {
            m_navService = navService;
            m_loger = loger;
            m_userOptData = userOptData;
            m_dialogService = dialogService;
        }
        #endregion
        public int SortIndex => 5;

        public void Initialize()
        {
            m_view = new PanAndZoomView();

            MenuCommand command = new MenuCommand();
            command.MenuDelegateCommand = new CommandBase(ShowModuleExecute_EventHandler, CanShowModuleExecute_EventHandler);
            // The last argument ties the menu entry to the view's ModuleName, "PanAndZoomModule".
            command.MenuCommandInfo = new MenuInfo(90, 90, "子系统", null, "PanAndZoomViewStyle_MenuStyle", m_view.ModuleName)
            {
                MenuType = TopMenuType.CircleImagedMenu
            };

            m_navService.SetNavigationMetadata(new MenuCommand[] { command });

            PanAndZoomVM viewModel = new PanAndZoomVM();
            // LoadData starts a background task and returns at once, so Initialize finishes before
            // any categories exist.
            viewModel.LoadData();
            (m_view as PanAndZoomView).DataContext = viewModel;
        }

        #region Event Handler
        private bool CanShowModuleExecute_EventHandler(object obj)
        {
            // The menu entry is never disabled.
            return true;
        }

        private void ShowModuleExecute_EventHandler(object obj)
        {
            m_navService.LoadModuleView(m_view);
        }
        #endregion
    }
}
