/*
 * Registers a top-level 子系统 menu entry with the navigation service. When the entry's Tag turns out
 * to be a RadioButton, the module binds a MenuVM to that button's context menu and uses the menu
 * as the entry's content. The command opens the menu only while the button is checked, and
 * right-click opening is suppressed. Closing the menu sends navigation back to the last module. A
 * messenger token lets other code re-apply the view model on the button's UI thread.
 */
using WelteTra.Modules.MenuModule.ViewModels;
using SelneTro.Common.Base;
using SelneTro.Infrastructure.Attributes;
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Base;
using SelneTro.Models.Model;
using System;
using System.Windows.Controls;
using SelneTro.Common.Utls;

namespace WelteTra.Modules.MenuModule
{
    public class MenuModule : IModule
    {
        #region member field
        private readonly INavigationService m_navService;
        private readonly ILog m_loger;
        private readonly IUserOperateData m_userOptData;
        private readonly IDialogService m_dialogService;

        /// <summary>
        /// Both are set in Initialize only when the menu Tag is a RadioButton; otherwise they stay
        /// null, and the command and the refresh message then do nothing.
        /// </summary>
        private MenuVM m_menuVm;
        private RadioButton m_radio;
        #endregion

        #region public Method
        /// <summary>
        /// 模块载入排序索引
        /// </summary>
        public int SortIndex { get { return 7; } }
        #endregion

        #region Construct Method
        [SetupAttribute]
        public MenuModule(INavigationService navService, ILog loger, IUserOperateData userOptData,
                                IDialogService dialogService)
        {
            m_navService = navService;
            m_loger = loger;
            m_userOptData = userOptData;
            m_dialogService = dialogService;

            // Runs for every RefreshMenuContext string message, ignoring its payload. Invoke moves
            // the assignment onto the button's dispatcher thread, because WPF controls may only be
            // touched on the thread that owns them.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(this, SelneTro.Models.Model.EnumType.MessageTokenType.RefreshMenuContext, args =>
            {
                if (m_radio != null)
                {
                    m_radio.Dispatcher.Invoke(new Action(() =>
                    {
                        m_radio.ContextMenu.DataContext = m_menuVm;
                    }));
                }
            });
        }
        #endregion

        #region InterFace Realize
        /// <summary>
        /// initialize
        /// </summary>
        public void Initialize()
        {
            var menu = new MenuCommand();
            menu.MenuDelegateCommand = new CommandBase(this.ShowModuleExecute_EventHandler, this.CanShowModuleExecute_EventHandler);
            menu.MenuCommandInfo = new MenuInfo(90, 90, "子系统", null, "MenuMainWindowStyle_MenuStyle", "Menu")
            { MenuType = TopMenuType.Menu };
            m_navService.SetNavigationMetadata(menu);

            Console.WriteLine(">> MenuModule Initialize Complete.");

            // The Tag is read only after SetNavigationMetadata has been given the menu. If it is
            // not a RadioButton, no view model or handlers are attached.
            m_radio = menu.MenuCommandInfo.Tag as RadioButton;
            if (m_radio != null)
            {
                m_menuVm = new MenuVM(this.m_dialogService);
                this.m_radio.ContextMenu.DataContext = this.m_menuVm;
                m_radio.ContextMenuOpening += Radio_ContextMenuOpening;
                m_radio.ContextMenu.Closed += ContextMenu_Closed;
            }
        }
        #endregion

        #region 事件
        private void ContextMenu_Closed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Whenever the context menu closes, navigation is sent back to the module shown
            // before.
            m_navService.RedirectToLastModule();
        }

        private void Radio_ContextMenuClosing(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            m_navService.RedirectToLastModule();
        }

        private void Radio_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Marking the event handled stops WPF from opening the menu on right-click, so it
            // opens only through ShowModuleExecute_EventHandler.
            e.Handled = true;
        }

        #region Command 响应
        private bool CanShowModuleExecute_EventHandler(object obj)
        {
            return true;
        }

        private void ShowModuleExecute_EventHandler(object obj)
        {
            // Opens the menu only while the button is checked; with no button found in Initialize,
            // the command does nothing.
            if (m_radio == null || !m_radio.IsChecked.Value) { return; }
            m_radio.ContextMenu.IsOpen = true;
        }

        #endregion
        #endregion
    }
}
