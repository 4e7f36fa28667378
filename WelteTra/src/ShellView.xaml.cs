/*
 * Main shell window behind IShellView. AddMenuItem turns each MenuCommand into a styled radio
 * button in the left or right menu view and records it by module name in m_menus;
 * ActiveModuleByName later reruns a recorded button's command and checks it. The first item added
 * is executed and checked at once, so a module is active as soon as the menus exist. The rest
 * handles dragging, an exit confirmation that closes all client contexts, and test buttons that
 * open dialogs and windows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using WelteTra.CustomControls;
using WelteTra.DialogViews;
using WelteTra.Properties;
using WelteTra.Tests;
using WelteTra.Views;
using SelneTro.Bll.CoreServices;
using SelneTro.Common;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using WelteTra.AppStart;
using System.Windows.Media.Imaging;

namespace WelteTra
{
    public partial class ShellView : BaseWindow, IShellView
    {
        /// <summary>
        /// Only stored here; nothing in this class sets or reads it.
        /// </summary>
        private string _activeModule;

        public string ActiveModule
        {
            get { return _activeModule; }
            set
            {
                _activeModule = value;
            }
        }

        private RadioButton firstModule = null;
        /// <summary>
        /// Stays true until the first AddMenuItem call, which makes that item the initially active
        /// module.
        /// </summary>
        private bool isFirstModule = true;
        /// <summary>
        /// Keyed by module name. Adding a second item with the same name replaces the entry, so
        /// only the newer button can be activated by name while both buttons stay in the menu.
        /// </summary>
        private readonly Dictionary<string, RadioButton> m_menus = new Dictionary<string, RadioButton>();
        #region New Raw
        public ShellView()
        {
            InitializeComponent();
            menu.DataContext = SingletonBase<SkinManger.SkinManger>.Instance;
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }
        #endregion
        #region IShellView
        public void AddMenuItem(MenuCommand info)
        {
            RadioButton btn = new RadioButton();
            // A shared group name makes the buttons mutually exclusive across both menu views
            // within this window.
            btn.GroupName = "MenuButton";
            Image img = new Image();
            BitmapImage im = new BitmapImage();
            img.Stretch = System.Windows.Media.Stretch.Fill;
            img.Tag = info.MenuCommandInfo.ImageTag;
            btn.Content = img;
            // A dynamic resource reference, so the style is looked up by key at run time and
            // follows later changes to that resource.
            btn.SetResourceReference(StyleProperty, info.MenuCommandInfo.BtnStyleKey);
            btn.Tag = info.MenuCommandInfo.MenuType.ToString();
            // Clicks pass MenuCommandInfo as the parameter, while the programmatic executions in
            // this class pass null.
            btn.Command = info.MenuDelegateCommand;
            btn.CommandParameter = info.MenuCommandInfo;
            if (info.MenuCommandInfo.MenuType == TopMenuType.Feedback)
            {
                RightMenuView.AddMenuButton = btn;
            }
            else
            {
                LeftMenuView.AddMenuButton = btn;
            }
            m_menus[info.MenuCommandInfo.ModuleName] = btn;
            if (isFirstModule)
            {
                firstModule = btn;
                firstModule.Command.Execute(null);
                firstModule.IsChecked = true;
            }
            isFirstModule = false;
        }

        /// <summary>
        /// Returns one entry with Width as the key and Height as the value; a 1280 by 720 window
        /// yields {1280: 720}.
        /// </summary>
        public Dictionary<double, double> GetSize()
        {
            Dictionary<double, double> size = new Dictionary<double, double>();
            size.Add(Width, Height);
            return size;
        }

        /// <summary>
        /// An unknown module name is ignored without error.
        /// </summary>
        public void ActiveModuleByName(string moduleName)
        {
            if (m_menus.TryGetValue(moduleName, out RadioButton btn))
            {
                btn.Command.Execute(null);
                btn.IsChecked = true;
            }
        }

        #endregion
        #region Minimize,Resize, Close
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove requires the left button to be held, so other moves are marked handled and
            // skipped; exceptions from DragMove are swallowed.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
            }
        }
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var closeWindowOption = new DialogOptions
            {
                Buttons = ButtonType.OKCancel,
                DialogMessage = "是否退出",
            };

            var result = SingletonBase<WelteTra.DialogViews.DialogService>.Instance.ShowMessageDialog(closeWindowOption);
            // Only an explicit confirmation closes; cancel or a null result keeps the window open.
            // Client contexts are closed before the window itself.
            if (result.HasValue && result.Value)
            {
                SelneTroClient.DefaultContext.CloseAll();
                this.Close();
            }
        }
        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            var option = new DialogOptions
            {
                Buttons = ButtonType.OkCancel,
                DialogMessage = "21323214124",
                DialogTitle = "提示"
            };
            var result = SingletonBase<DialogService>.Instance.ShowMessageDialog(option);
            // Null and false both return early, so the OK box appears only after confirmation.
            if (!result.HasValue || !result.Value)
                return;
            if (result.Value)
                System.Windows.MessageBox.Show("OK");
        }
        private void Button_Click_2(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shows a fixed test text in a dialog and ignores the result.
            SingletonBase<DialogService>.Instance.ShowView(new InfoMessageView(@"iuyfqwi ufyquwiyfiuqwfyiuqw fywiuqyf 12312312 321312315 uiqw yfuqiyf uqiwyfu 23213 421421 4结束"), new DialogOptions
            {
                Buttons = ButtonType.OkCancel
            });
        }
        private void Button_Click_3(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        #endregion

        private void debug1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void debug2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes whatever view the navigation service holds in the edit region.
            SingletonBase<AppContextManager>.Instance.NavService.CloseView(RegionNames.EditRegion);
        }

        private void debug3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each click creates and shows a new non-modal window.
            WelteTra.Views.ProjectWindow window = new WelteTra.Views.ProjectWindow();
            window.Show();
        }

        private void debug4_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each click creates and shows a new non-modal window.
            Window1 window = new Window1();
            window.Show();
        }
    }
}
