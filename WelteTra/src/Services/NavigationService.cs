/*
 * Shows views in named regions through IRegionManager and keeps the shell in step. LoadModuleView
 * places a view and reveals the shell's TempPlaySpace for the edit region. For the main region
 * only, it also records the view and its module as active. CloseView hides that space again and
 * empties the region. RedirectToLastModule reactivates the module of the last main-region view.
 */
using SelneTro.Infrastructure;
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using System.Windows;

namespace WelteTra.Services
{
    public class NavigationService : INavigationService
    {
        private readonly IRegionManager _regionManager;
        private readonly IShellView _shellView;
        private IView _activeView;

        #region 构造函数

        public NavigationService(IShellView shellView, IRegionManager regionManager)
        {
            _shellView = shellView;
            _regionManager = regionManager;
        }
        #endregion

        public string GetActiveModule()
        {
            if(_shellView==null)
                return null;

            return _shellView.ActiveModule;
        }

        public bool LoadModuleView(IView view)
        {
            lock (syncLock)
            {
                // Only main-region views are kept in _activeView, so false comes back only when
                // the current main view is reloaded; views for other regions are placed again on
                // every call.
                if (view == _activeView)
                    return false;

                if (view.RegionName == RegionNames.EditRegion)
                {
                    var temp = _shellView as ShellView2;
                    if (temp != null)
                    {
                        temp.TempPlaySpace.Visibility = Visibility.Visible;
                    }
                }

                _regionManager.AddViewToRegion(view.RegionName, view as object);
                if (view.RegionName == RegionNames.MainRegion)
                {
                    _shellView.ActiveModule = view.ModuleName;
                    _activeView = view;
                }


                return true;
            }
        }

        public bool CloseView(string regionName)
        {
            if (regionName == RegionNames.EditRegion)
            {
                var temp = _shellView as ShellView2;
                if (temp != null)
                {
                    // Collapsing the play space pairs with the Visible set in LoadModuleView, and
                    // focus then returns to the shell.
                    temp.TempPlaySpace.Visibility = Visibility.Collapsed;
                    temp.Focus();
                }
            }
           
            return  _regionManager.RemoveViewFromRegion(regionName);
        }

        /// <summary>
        /// 导航数据
        /// </summary>
        /// <param name="shellMenuItems"></param>
        public void SetNavigationMetadata(params MenuCommand[] shellMenuItems)
        {
            foreach (var item in shellMenuItems)
            {
                _shellView.AddMenuItem(item);
            }
        }

        public void RedirectToLastModule()
        {
            _shellView?.ActiveModuleByName(_activeView.ModuleName);
        }

        /// <summary>
        /// Serializes LoadModuleView only; the other methods run without taking it.
        /// </summary>
        private object syncLock = new object();
    }
}
