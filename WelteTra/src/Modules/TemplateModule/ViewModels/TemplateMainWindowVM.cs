using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SelneTro.Common.Base;
using SelneTro.ElementsManager;
using SelneTro.Models.Model.ResourceUpdateModels;
using SelneTro.Models.Model.Templates;

namespace WelteTra.Modules.TemplateModule.ViewModels
{
    /// <summary>
    /// String tokens of the template browser (sent as ToString()).
    /// </summary>
    public enum TokenMsg
    {
        Tpl_Token_DoSearch,
        Tpl_Token_CloseTemplateMainWindow
    }

    /// <summary>
    /// Template browser: template groups (left list) and the templates of the selected group
    /// (right list, filtered by the search text in the view).
    /// </summary>
    public class TemplateMainWindowVM : ViewModelBase
    {
        string _searchTxt = string.Empty;
        Visibility _searchResult = Visibility.Collapsed;
        TpGroup _selectedGroup;

        public TemplateMainWindowVM()
        {
            Groups = new ObservableCollection<TpGroup>();
            // Templates are the downloaded template elements, one group per parent category.
            if (ElementsService.IsNewConfigPrepared)
            {
                var elements = ElementsService.GetElementsByRscType(ResourceTypes.Template) ?? new System.Collections.Generic.List<ClientCategoryFile>();
                foreach (var group in elements.GroupBy(e => e.ParentId ?? string.Empty))
                {
                    var tpGroup = new TpGroup { GroupName = group.Key };
                    foreach (var element in group.OrderBy(e => e.DisplayOrder))
                        tpGroup.Items.Add(new TemplateModel { Name = element.Title });
                    Groups.Add(tpGroup);
                }
            }
            SelectedGroup = Groups.FirstOrDefault();
        }

        public TemplateMainWindow View { get; set; }

        public ObservableCollection<TpGroup> Groups { get; private set; }

        public TpGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set { _selectedGroup = value; OnPropertyChanged("SelectedGroup"); }
        }

        public string SearchTxt
        {
            get { return _searchTxt; }
            set { _searchTxt = value; OnPropertyChanged("SearchTxt"); }
        }

        /// <summary>
        /// Visible when the search finds no template.
        /// </summary>
        public Visibility SearchResult
        {
            get { return _searchResult; }
            set { _searchResult = value; OnPropertyChanged("SearchResult"); }
        }
    }
}
