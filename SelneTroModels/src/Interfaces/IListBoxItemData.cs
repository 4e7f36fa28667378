/*
 * Per-item state that ICategory.ItemsInfo holds. It has eight settable flags, identity and display
 * strings, and the owning category's name as text. It also keeps a selection time plus
 * last-selection and last-click state.
 */
using System;

namespace SelneTro.Models.Interfaces
{
    public interface IListBoxItemData
    {
        bool IsVideo { get; set; }
        bool IsSystem { get; set; }
        bool IsSelected { get; set; }
        bool IsAdded { get; set; }
        bool IsDownload { get; set; }
        bool IsImport { get; set; }
        bool IsDownloading { get; set; }
        bool IsExist { get; set; }

        string ID { get; set; }
        string Name { get; set; }
        string ImgPath { get; set; }
        string CategoryName { get; set; }
        DateTime SelectedTime { get; set; }

        bool LastTimeSelectionStatus { get; set; }
        bool IsLastClickItem { get; set; }
        DateTime LastClickTime { get; set; }
    }
}
