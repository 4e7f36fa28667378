/*
 * Plugs the effect view into the application's navigation. The constructor receives its services,
 * and Initialize creates the view, publishes a left-navbar menu entry whose command shows that
 * view, and attaches a freshly loaded view model. Initialize must run before the menu command is
 * used, because the command loads the view instance created there.
 */
using System.Windows;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Attributes;
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Interfaces;
using WelteTra.Modules.EffectModule.ViewModels;
using SelneTro.Models.Base;

namespace WelteTra.Modules.EffectModule
{
    public class EffectModule : IModule
    {
        readonly INavigationService m_navService;
        readonly ILog m_loger;
        readonly IUserOperateData m_userOptData;
        readonly IDialogService m_dialogService;
        IView m_view;

        public int SortIndex
        {
            get { return 2; }
        }

        [Setup]
        public EffectModule(INavigationService navService,
            ILog loger, IUserOperateData userOptData, IDialogService dialogService)
        {
            this.m_navService = navService;
            this.m_loger = loger;
            this.m_userOptData = userOptData;
            this.m_dialogService = dialogService;
        }

        public void Initialize()
        {
            this.m_view = new EffectMainWindow();

            MenuCommand subLeftNavCmd = new MenuCommand();
            subLeftNavCmd.MenuDelegateCommand = new CommandBase(ShowModuleExecute_EventHandler, CanShowModuleExecute_EventHandler);

            // The menu entry is keyed by the view's ModuleName, so the view has to exist before
            // this line.
            subLeftNavCmd.MenuCommandInfo = new MenuInfo(90, 90, "子系统", null, "EffectMainWindowStyle_MenuStyle", this.m_view.ModuleName)
            {
                MenuType = TopMenuType.LeftNavbar
            };

            this.m_navService.SetNavigationMetadata(subLeftNavCmd);

            var vm = new EffectMainWindowVM();
            // LoadData fills the categories on a background task, so the view may be bound before
            // any effects are listed.
            vm.LoadData();
            (this.m_view as EffectMainWindow).DataContext = vm;
        }

        bool CanShowModuleExecute_EventHandler(object obj)
        {
            return true;
        }

        void ShowModuleExecute_EventHandler(object obj)
        {
            // The same view instance is loaded on every click, so its list and selection persist
            // between visits.
            this.m_navService.LoadModuleView(this.m_view);
        }
    }

}
