/*
 * Shows a user control whose view model loads the text caption templates from the application's
 * Configs/Templates/Text/Caption folder once, when it is constructed. The templates are exposed
 * sorted by SortIndex, together with a selected index that starts at 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Utls;
using SelneTro.Models;

namespace WelteTra.Components.TextTemplate
{
    /// <summary>
    /// TextTemplateSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class TextTemplateSelectView:UserControl
    {
        public TextTemplateSelectView()
        {
            this.InitializeComponent();
            // Every view gets its own view model, so the templates load again each time a view is
            // created.
            this.DataContext = new TextTemplateSelectVM();
        }
    }

    class TextTemplateSelectVM : ViewModelBase
    {
        #region 公共属性
        List<MaterialModel> itemsInfoList;
        /// <summary>
        /// 模板元素集合类型
        /// </summary>
        public List<MaterialModel> ItemsInfoList
        {
            get { return itemsInfoList; }
            set
            {
                // Stores the list without calling SetProperty, unlike SelectedIndex below.
                itemsInfoList = value;
            }
        }
        int selectedIndex = 0;
        /// <summary>
        /// 选择的项数的索引
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            // Goes through SetProperty so that a change of selection reaches bindings.
            set { this.SetProperty(ref selectedIndex, value); }
        }
        #endregion

        public TextTemplateSelectVM()
        {
            this.InitData();
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            //初始化类型值
            itemsInfoList = new List<MaterialModel>();
            TextLoader textLoader = new TextLoader();
            //然后添加项数
            string captionPath = System.IO.Path.Combine(PathUtils.AppPath, "Configs", "Templates", "Text", "Caption");
            // The path is built from the application's own folder, so the templates come from the
            // install location.
            List<MaterialModel> result = textLoader.LoadMultipleMaterial(captionPath).ToList();
            // OrderBy is stable, so templates with equal SortIndex keep the order in which they
            // were loaded.
            var textTemp = from k in result
                           orderby k.SortIndex                  
                           select k;
            foreach (var temp in textTemp)
            {
                ItemsInfoList.Add(temp);
            }
        }
    }
}
