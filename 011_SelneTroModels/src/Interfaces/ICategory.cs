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
    }
}
