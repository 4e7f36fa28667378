/*
 * Shows project entries in a ListView that switches between a thumbnail view and a sortable grid
 * view, filtered by name. The constructor sets up the view model, the Loaded and Unloaded
 * handlers, and Messenger handlers for switching views, searching and closing. Loaded selects the
 * image view, puts a name filter on the list's default collection view and caches the sort arrow
 * header templates. Sort_Click later uses those templates. Searching changes the text in that
 * filter and refreshes the view, so a search before Loaded finds no filter and does nothing.
 * Closing disposes the embedded browser, and unloading removes the message registrations.
 */
using WelteTra.AppStart;
using WelteTra.CustomControls;
using WelteTra.ViewModels;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models.Model;
using SelneTro.Models.Model.ProjectManagementModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using SelneTro.Models.Model.EnumType;

namespace WelteTra.Views {
    /// <summary>
    /// 项目模板选择界面
    /// </summary>
    public partial class ProjectWindow : Window {

        private ProjectWindowVM m_vm;

        /// <summary>
        /// Static, so it is shared by every window. InitTableHeaderMap writes the same keys each
        /// time, so opening more windows adds no entries. It maps the visible column header text to
        /// the property used for sorting: for example, header "Date Modified" sorts by
        /// LastEditTime.
        /// </summary>
        private static Dictionary<string, string> m_colHeaderMap = new Dictionary<string, string>();

        /// <summary>
        /// Set only in Loaded, and only when the default view is a ListCollectionView. While it is
        /// null, DoSearch returns without filtering.
        /// </summary>
        private ModelByNameFilter m_filter;

        public ProjectWindow() {
            InitializeComponent();
            // Layout stays suspended until OnContentRendered resumes it after the window's first
            // render.
            webBrowser.SuspendLayout();
            Owner =Application.Current.MainWindow;

            InitTableHeaderMap();

            Loaded += new RoutedEventHandler(ProjectWindow_Loaded);
            Unloaded += new RoutedEventHandler(ProjectWindow_Unloaded);

            // Both view tokens go to the same handler, and the message text is used as the
            // resource key of the view to show.
            Messenger.Default.Register<string>(this, "Token_DoDetails", DoReceviedCmd);
            Messenger.Default.Register<string>(this, "Token_DoThumbnial", DoReceviedCmd);
            Messenger.Default.Register<string>(this, "Token_DoSearch", DoSearch);
            Messenger.Default.Register<string>(this, "Token_Close_ProjectWindow", (s) => { Close(); });
            m_vm = new ProjectWindowVM(SingletonBase<AppContextManager>.Instance.GetAdAddress());
            DataContext = m_vm;
        }

        protected override void OnContentRendered(EventArgs e) {
            base.OnContentRendered(e);
            webBrowser.ResumeLayout();
        }

        private void InitTableHeaderMap() {
            m_colHeaderMap["Name"] = "Name";
            m_colHeaderMap["Date Modified"] = "LastEditTime";
            m_colHeaderMap["Size"] = "Size";
            m_colHeaderMap["Type"] = "Type";
        }

        private void ProjectWindow_Loaded(object sender, RoutedEventArgs e) {
            //初始默认显示缩略图
            lstProducts.ItemContainerStyle = null;
            // The window starts in thumbnail mode with the default item container style.
            lstProducts.View = (ViewBase)FindResource("ImageView");

            ListCollectionView view = CollectionViewSource.GetDefaultView(lstProducts.ItemsSource) as ListCollectionView;
            if (view != null) {
                // Live filtering on Name re-checks an item when its Name changes. The filter
                // starts with empty text, so every item passes.
                view.IsLiveFiltering = true;
                view.LiveFilteringProperties.Add("Name");
                m_filter = new ModelByNameFilter(string.Empty);
                view.Filter = m_filter.FilterItem;
            }

            // Cleared first so the two direction keys are written fresh each time Loaded runs.
            m_dataTpl.Clear();
            m_dataTpl[ListSortDirection.Ascending] = Resources["AscSortHeaderTemplate"] as DataTemplate;
            m_dataTpl[ListSortDirection.Descending] = Resources["DescSortHeaderTemplate"] as DataTemplate;
        }

        private void ProjectWindow_Unloaded(object sender, RoutedEventArgs e) {
            // Removes every registration for this window, including the close lambda.
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// 处理按钮传递过来变更显示模式
        /// </summary>
        /// <param name="param"></param>
        private void DoReceviedCmd(string param) {
            // The parameter must be a resource key naming a ViewBase. FindResource throws if the
            // key is missing, and the cast below needs a ViewBase.
            var rlt = FindResource(param);
            Brush compareBrushRlt = null;
            object backgroundRlt = null;
            // Only "GridView" gets the row container style. Any other key is treated as the image
            // view.
            if (param == "GridView") {
                lstProducts.ItemContainerStyle = (Style)FindResource("ListViewItemStyle");
                backgroundRlt = Application.Current.TryFindResource("ProjectWindowStyle_ListView_Background_GridView");
            } else {
                lstProducts.ItemContainerStyle = null;
                backgroundRlt = Application.Current.TryFindResource("ProjectWindowStyle_ListView_Background_ImageView");
            }

            // The background changes only when the resource exists and is a Brush. Otherwise the
            // current background stays.
            if (backgroundRlt != null) {
                compareBrushRlt = backgroundRlt as Brush;
                if (compareBrushRlt != null) {
                    lstProducts.Background = compareBrushRlt;
                }
            }

            lstProducts.View = (ViewBase)rlt;//缩略图和列表显示转换,通过button按钮传的值和资源匹对设定
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            // Tells other listeners the window is closing before it closes.
            Messenger.Default.Send<string>("ProjectWindow", MessageTokenType.Close_ProWindow);
            Close();
        }

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            webBrowser.DisposeBrowser();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e) {
            // Drags only while the left button is held. Otherwise the event is marked handled, and
            // any exception from DragMove is swallowed.
            if (e.LeftButton != MouseButtonState.Pressed) {
                e.Handled = true;
                return;
            }
            try {
                this.DragMove();
            } catch (System.Exception) {
            }
        }

        //列头排序后 sort箭头照亮
        GridViewColumnHeader _sortColumn=null;
        ListSortDirection _sortDirection;
        Dictionary<ListSortDirection, DataTemplate> m_dataTpl = new Dictionary<ListSortDirection, DataTemplate>();

        private void Sort_Click(object sender, RoutedEventArgs e) {
            GridViewColumnHeader column = e.OriginalSource as GridViewColumnHeader;
            if (column == null || column.Column == null) {
                return;
            }

            // Clicking "Name" gives Ascending, and clicking it again gives Descending. Then
            // clicking "Size" clears the arrow on Name and sorts Size Ascending.
            if (_sortColumn == column) {
                // toggle sorting direction
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            } else {
                if (_sortColumn != null && _sortColumn.Column != null) 
                {
                    _sortColumn.Column.HeaderTemplate = null;
                }

                _sortColumn = column;
                _sortDirection = ListSortDirection.Ascending;
            }
            
            // Shows the arrow for the current direction on the clicked header.
            column.Column.HeaderTemplate = m_dataTpl[_sortDirection];

            string sortBy = string.Empty;
            // The header text must match a map key exactly. If it doesn't, the miss is logged and
            // no sort is applied, although the arrow has already changed.
            if (!m_colHeaderMap.TryGetValue(_sortColumn.Column.Header.ToString(), out sortBy)) {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Debug, "Sorting failed，Column name not found:"+_sortColumn.Column.Header.ToString()+ " Corresponding properties", null);
                return;
            }

            // 排序
            ICollectionView dataView = CollectionViewSource.GetDefaultView((sender as ListView).ItemsSource);
            // Clearing first keeps at most one sort key, so only the last clicked column sorts.
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new SortDescription(sortBy, _sortDirection));
        }

        /// <summary>
        /// 搜索文本改变时刷新列表过滤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // The filter text is read from the view model's SearchTxt, not from the sender.
            DoSearch(m_vm.SearchTxt);
        }


        private void DoSearch(string keyWords) {
            ListCollectionView view = CollectionViewSource.GetDefaultView(lstProducts.ItemsSource) as ListCollectionView;
            if (view != null) {
                if (m_filter == null) {
                    return;
                }
                // Changing NameTxt doesn't notify the view, so Refresh is needed to run the filter
                // again.
                m_filter.NameTxt = keyWords;
                view.Refresh();
            }
        }

        /// <summary>
        /// Rlist选中项改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstProducts_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (lstProducts.SelectedItems.Count == 0) {
                return;
            }
            RecentProjectModel selectedItem = lstProducts.SelectedItems[0] as RecentProjectModel;

        }

    }
    /// <summary>
    /// 通过名称过滤
    /// </summary>
    class ModelByNameFilter {

        public string NameTxt { get; set; }

        public ModelByNameFilter(string nameTxt) {
            NameTxt = nameTxt;
        }

        /// <summary>
        /// Empty text lets every item through, even items that aren't RecentProjectModel. Otherwise
        /// the match is a case-insensitive substring test: "Demo" matches "my demo project", and
        /// items of other types are left out.
        /// </summary>
        public bool FilterItem(object item) {
            if (string.IsNullOrEmpty(NameTxt)) {
                return true;
            }
            RecentProjectModel modelItem = item as RecentProjectModel;
            if (modelItem == null) {
                return false;
            }

            return modelItem.Name.ToLower().Contains(NameTxt.ToLower());
        }
    }

    /// <summary>
    /// Its default styles are looked up by ComponentResourceKey on the runtime type, so resources
    /// keyed "TileView" and "TileViewItem" must exist for it to render.
    /// </summary>
    public class TileView : ViewBase {
        private DataTemplate itemTemplate;
        public DataTemplate ItemTemplate { get { return itemTemplate; } set { itemTemplate = value; } }
        protected override object DefaultStyleKey { get { return new ComponentResourceKey(GetType(), "TileView"); } }
        protected override object ItemContainerDefaultStyleKey { get { return new ComponentResourceKey(GetType(), "TileViewItem"); } }
    }
}
