/*
 * Registers one menu entry with the navigation service that opens the music settings dialog. Each
 * time the entry runs, it builds a new MusicSetView with no clip data and shows it modally. After
 * the dialog closes, it sends navigation back to the previous module.
 */
using SelneTro.Common.Base;
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Base;
using System;
using System.Windows.Input;
using SelneTro.Infrastructure.Entities;

namespace WelteTra.Modules.MusicSetModule
{
    public class MusiceSetModule 
    {
        private readonly INavigationService m_navService;
        private readonly ILog m_loger;
        private readonly IUserOperateData m_userOptData;
        private readonly IDialogService m_dialogService;
        private MusicSetView m_view;

        /// <summary>
        /// A fixed sort position of 7.
        /// </summary>
        public int SortIndex
        {
            get
            {
                return 7;
            }
        }

        public MusiceSetModule(INavigationService navService, ILog loger, IUserOperateData userOptData, IDialogService dialogService)
        {
            m_navService = navService;
            m_loger = loger;
            m_userOptData = userOptData;
            m_dialogService = dialogService;
        }



        public void Initialize()
        {
            // The command pairs the handler that opens the dialog with a check that decides
            // whether the menu entry can run.
            MenuCommand exportgifcommand = new MenuCommand()
            {
                MenuDelegateCommand = new CommandBase(ShowModuleExecute_EventHandler, CanShowModuleExecute_EventHandler),
                MenuCommandInfo = new MenuInfo(90, 90, "子系统", (KeyGesture)null, "ExportMainWindowStyle_MenuStyle", "ExportModule") { MenuType = TopMenuType.Empty }
            };
            // The navigation service gets its metadata as an array that holds only this one
            // command.
            m_navService.SetNavigationMetadata(new MenuCommand[] { exportgifcommand });
            Console.WriteLine(">> ExportModule Initialize Complete.");

        }

        #region 执行子窗口方法


        /// <summary>
        /// Always true, so the menu entry can always run.
        /// </summary>
        private bool CanShowModuleExecute_EventHandler(object obj)
        {

            return true;
        }

        private void ShowModuleExecute_EventHandler(object obj)
        {
           
            // The parameterless constructor leaves Volume unset, so the Loaded handler creates it
            // and the time starts at 00:00:00.
            this.m_view = new MusicSetView();
            // ShowDialog blocks until the window closes, so the redirect below runs only
            // afterwards.
            m_view.ShowDialog();
            m_navService.RedirectToLastModule();
        }
        #endregion
    }
}
