using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SelneTro.Models.Interfaces
{
    public interface ICategory
    {
        /// <summary>
        /// Count is settable independently of ItemsInfo, so it need not equal the collection size.
        /// </summary>
        string CategoryName { get; set; }
        ObservableCollection<IListBoxItemData> ItemsInfo { get; }
        void UnSelectedAll();
        void SelectedAll();
        void RemoveSelected();
        int Count { get; set; }
        /// <summary>
        /// Sub-categories, the parent's name and the place among siblings.
        /// </summary>
        List<ICategory> Children { get; set; }
        string ParentCategoryName { get; set; }
        int SortOrder { get; set; }
        /// <summary>
        /// "Parent.Name" for a sub-category, the name alone at the top; materials name it as CategoryPathName.
        /// </summary>
        string PathName { get; }
    }
}
