/*
 * Registers one top-level module menu entry with the navigation service and makes that entry
 * return navigation to the last module. The constructor keeps the injected services, and
 * Initialize must then run to build the command and hand it to the navigation service. The click
 * and can-execute handlers are joined to the menu through a CommandBase.
 */
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Models.Base;
using System.Windows.Controls;
using System;

namespace WelteTra.Modules.SplitTrim
{
    public class SplitTrimmoduleIModule
    {
        readonly INavigationService m_navService;

        readonly ILog m_loger;

        readonly IUserOperateData m_userOptData;

        readonly IDialogService m_dialogService;

        SplitTrimView m_view;

        public int SortIndex
        {
            get {return 6;}
        }

        /// <summary>
        /// No null checks here, so a null navigation service only fails later, when Initialize or
        /// the click handler uses it.
        /// </summary>
        public SplitTrimmoduleIModule(INavigationService navService,ILog loger, IUserOperateData userOptData, IDialogService dialogService)
        {
            this.m_navService = navService;
            this.m_loger = loger;
            this.m_userOptData = userOptData;
            this.m_dialogService = dialogService;
        }

        public void Initialize()
        {
            //注册菜单命令
            MenuCommand exportMenuCommand = new MenuCommand();
            // The can-execute handler always returns true, so the menu command is never disabled.
            exportMenuCommand.MenuDelegateCommand = new CommandBase(ShowModuleExecute_EventHandler, CanShowModuleExecute_EventHandler);
            exportMenuCommand.MenuCommandInfo = new MenuInfo(90, 90, "子系统", null
     , "ExportMainWindowStyle_MenuStyle", "ExportModule") { MenuType = TopMenuType.ModuleMenu };
            // The metadata goes in as a single-element array holding only this module's menu
            // command.
            this.m_navService.SetNavigationMetadata(new MenuCommand[] { exportMenuCommand });
            System.Console.WriteLine(">> ExportModule Initialize Complete.");
        }

        #region 菜单命令点击事件处理
        private bool CanShowModuleExecute_EventHandler(object obj)
        {
            return true;
        }

        /// <summary>
        /// The command parameter is ignored, and every click calls RedirectToLastModule.
        /// </summary>
        private void ShowModuleExecute_EventHandler(object obj)
        {
            this.m_navService.RedirectToLastModule();
        }
        #endregion
    }

}
