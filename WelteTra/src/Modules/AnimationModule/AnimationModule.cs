/*
 * Registers the animation module with the application's navigation. Initialize creates one
 * AnimationMainWindow, gives it a loaded AnimationMainWindowVM as DataContext, and publishes a
 * left navbar menu command. Executing that command loads the stored view into its region. The
 * constructor only stores the injected services, so Initialize must run before the command
 * executes; until then m_view is null.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Attributes;

using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Interfaces;
using WelteTra.Modules.AnimationModule.ViewModels;
using SelneTro.Models.Base;

namespace WelteTra.Modules.AnimationModule
{
    public class AnimationModule : IModule
    {
        readonly INavigationService m_navService;
        readonly ILog m_loger;
        readonly IUserOperateData m_userOptData;
        readonly IDialogService m_dialogService;
        IView m_view;

        public int SortIndex
        {
            // Order of this module relative to others; EffectModule uses 2.
            get { return 4; }
        }

        [Setup]
        public AnimationModule(INavigationService navService,
            ILog loger, IUserOperateData userOptData, IDialogService dialogService)
        {
            this.m_navService = navService;
            this.m_loger = loger;
            this.m_userOptData = userOptData;
            this.m_dialogService = dialogService;
        }

        public void Initialize()
        {
            // One view instance is kept and shown again on each navigation.
            this.m_view = new AnimationMainWindow();

            MenuCommand subLeftNavCmd = new MenuCommand();
            subLeftNavCmd.MenuDelegateCommand = new CommandBase(ShowModuleExecute_EventHandler, CanShowModuleExecute_EventHandler);

            // The view's ModuleName is the last argument, which ties this menu entry to the view
            // it opens.
            subLeftNavCmd.MenuCommandInfo = new MenuInfo(90, 90, "子系统", null, "AnimationMainWindowStyle_MenuStyle", this.m_view.ModuleName)
            {
                MenuType = TopMenuType.LeftNavbar
            };

            this.m_navService.SetNavigationMetadata(subLeftNavCmd);

            // Loading here is synchronous, so categories are filled before the DataContext is set.
            var vm = new AnimationMainWindowVM();
            vm.LoadData();
            (this.m_view as AnimationMainWindow).DataContext=vm;
        }

        bool CanShowModuleExecute_EventHandler(object obj)
        {
            // The menu entry is always enabled, so the view can be shown at any time.
            return true;
        }

        void ShowModuleExecute_EventHandler(object obj)
        {
            // The same view and view model come back on each navigation, so category and item
            // selection carry over.
            this.m_navService.LoadModuleView(this.m_view);
        }
    }

}
