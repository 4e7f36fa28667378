/*
 * Shows a window listing templates whose visible items are narrowed by a case-insensitive name
 * search. The constructor binds a view model, subscribes to messenger tokens for searching and
 * closing, pauses the resolved IPlay service and shrinks the window to fit the current screen.
 * Once the window has loaded, SetFilter attaches a NameFilter to the list's default collection
 * view. DoSearch then updates that filter's text, refreshes the view and tells the view model
 * whether nothing matched. DoSearch does nothing until SetFilter has created the filter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WelteTra.AppStart;
using WelteTra.Modules.TemplateModule.ViewModels;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls;
using System.Windows.Data;
using SelneTro.Common.Base;
using SelneTro.Common.Utls;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.Templates;
using cm = WelteTra.AppStart.AppContextManager;

namespace WelteTra.Modules.TemplateModule
{
    /// <summary>
    /// Predicate holder for a collection view: empty text accepts every item, otherwise only
    /// TemplateModel items whose Name contains the text, ignoring case; for example, text "ab"
    /// keeps "Cabin".
    /// </summary>
    class NameFilter
    {
        public string NameTxt { get; set; }
        public NameFilter(string nameTxt)
        {
            NameTxt = nameTxt;
        }

        public bool FilterItem(object item)
        {
            if (string.IsNullOrEmpty(NameTxt))
            {
                return true;
            }
            var item1 = item as TemplateModel;
            if (item1 == null)
            {
                return false;
            }
            return item1.Name.ToLower().Contains(NameTxt.ToLower());
        }
    }
    /// <summary>
    /// Interaction logic for TemplateMainWindow.xaml
    /// </summary>
    public partial class TemplateMainWindow : IView
    {
        private NameFilter m_filter;
        TemplateMainWindowVM m_vm;
        /// <summary>
        /// When true, the close buttons also broadcast CloseTemplateMsg before closing.
        /// </summary>
        private bool m_sendMsgFlag = false;

        public TemplateMainWindow(bool sendMsgFlag = true)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            m_sendMsgFlag = sendMsgFlag;
            m_vm = new TemplateMainWindowVM();
            m_vm.View = this;
            DataContext = m_vm;
            Messenger.Default.Register<string>(this, ViewModels.TokenMsg.Tpl_Token_DoSearch.ToString(), DoSearch);
            Messenger.Default.Register<string>(this,
                ViewModels.TokenMsg.Tpl_Token_CloseTemplateMainWindow.ToString(), (agrs) =>
                    {
                        Close();
                    });
            // Unregisters every messenger subscription of this window so later messages no longer
            // reach it.
            Unloaded += (s, e) =>
            {
                Messenger.Default.Unregister(this);
            };
            // The filter is attached only after loading; selection changes before that are
            // ignored.
            Loaded += (s, e) =>
            {
                SetFilter();
            };

            AppContextManager.Instance.Resolve<IPlay>().Pause();
            UseTheScrollViewerScrolling(DetailList);
            // Example: a screen height of 768 with a window Height of 900 sets Height to 768;
            // width is clamped the same way.
            System.Drawing.Size size = ScreenUtil.GetCurrentScreenSize(Application.Current.MainWindow, true);
            if (size.Height < Height)
            {
                Height = size.Height;
            }
            if (size.Width < Width)
            {
                Width = size.Width;
            }
        }
        private void DoSearch(string keyWords)
        {
            // Leaves the view untouched when the items source has no ListCollectionView or no
            // filter exists yet.
            var lcv = (CollectionViewSource.GetDefaultView(DetailList.ItemsSource) as ListCollectionView);
            if (lcv == null)
            {
                return;
            }
            if (m_filter == null)
            {
                return;
            }

            m_filter.NameTxt = keyWords;
            lcv.Refresh();
            // Shows the no-result indicator only when no item passes the filter.
            m_vm.SearchResult = lcv.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (m_sendMsgFlag)
            {
                Messenger.Default.Send(string.Empty, MessageTokenType.CloseTemplateMsg);
            }
            Close();
        }

        /// <summary>
        /// Behaves exactly like the close button.
        /// </summary>
        private void btnFullFeatureMode_Click(object sender, RoutedEventArgs e)
        {
            if (m_sendMsgFlag)
            {
                Messenger.Default.Send(string.Empty, MessageTokenType.CloseTemplateMsg);
            }
            Close();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Dragging starts only while the left button is down; any exception from DragMove
                // is swallowed.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    e.Handled = true;
                    return;
                }

                DragMove();
            }
            catch (Exception)
            {
                
            }
        }

        private void txtBxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Searches with the view model's text rather than the TextBox's own value.
            DoSearch(m_vm.SearchTxt);
        }


        #region iview
        public string ModuleName => nameof(TemplateModule);
        public string RegionName => SelneTro.Infrastructure.Enums.RegionNames.None;
        void IView.Activate()
        {
        }
        #endregion

        private void NavList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                e.Handled = true;
                return;
            }
            // Replaces the filter and reapplies the current search text to the refreshed view.
            SetFilter();
        }

        private void SetFilter()
        {
            var lcv = CollectionViewSource.GetDefaultView(DetailList.ItemsSource) as ListCollectionView;
            if (lcv != null)
            {
                // Live filtering re-evaluates an item when its Name changes, without a manual
                // Refresh.
                lcv.IsLiveFiltering = true;
                lcv.LiveFilteringProperties.Add("Name");
                m_filter = new NameFilter(string.Empty);
                lcv.Filter = m_filter.FilterItem;
                DoSearch(m_vm.SearchTxt);
            }
        }

        /// <summary>
        /// 使控件上的滚轮消息冒泡，产生容器的滚动事件
        /// </summary>
        public void UseTheScrollViewerScrolling(FrameworkElement fElement)
        {
            fElement.PreviewMouseWheel += (sender, e) =>
            {
                MouseWheelEventArgs wheelEvent =
                    new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                // The copy is raised as the bubbling MouseWheelEvent so an enclosing ScrollViewer
                // receives it.
                wheelEvent.RoutedEvent = MouseWheelEvent;
                wheelEvent.Source = sender;
                fElement.RaiseEvent(wheelEvent);
            };
        }

    }
}
