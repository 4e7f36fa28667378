/*
 * A category of materials with a name, an optional parent name and a list of items, plus bulk
 * operations that change the selection flags of all its items or drop the selected ones. Count is
 * derived from the items rather than stored. ItemsInfo is created once, in the parameterless
 * constructor that the other constructors chain to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using SelneTro.Common.Base;
using SelneTro.Models.Base;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.CustomerListBoxModel
{
    /// <summary>
    /// 素材  一级类 
    /// </summary>
    public class MaterialModelCategory : ViewModelBase, ICategory
    {
        private string _categoryName;

        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                if (value == _categoryName)
                {
                    return;
                }
                _categoryName = value;
                OnPropertyChanged(() => CategoryName);
            }
        }

        public ObservableCollection<IListBoxItemData> ItemsInfo { get; private set; }

        /// <summary>
        /// Counts only items not marked as imported: three items with one imported give 2.
        /// </summary>
        public int Count
        {
            get
            {
                if (ItemsInfo==null||ItemsInfo.Count==0)
                {
                    return 0;                    
                }
                else
                {
                    return ItemsInfo.Count(a => a.IsImport == false);
                }
                
            }
            // Assigning Count keeps no value; it only raises a change notification so that
            // bindings read the getter again.
            set
            {
                OnPropertyChanged(()=>Count);
            }
        }

        public List<ICategory> Children { get; set; }

        public string ParentCategoryName { get; set; }

        public int SortOrder { get; set; }

        /// <summary>
        /// Joins the parent name and own name with a dot: parent "Effects" and name "Blur" give
        /// "Effects.Blur", while a null or empty parent gives "Blur".
        /// </summary>
        public string PathName
        {
            get
            {
                return string.IsNullOrEmpty(ParentCategoryName) ? CategoryName : ParentCategoryName + "." + CategoryName;
            }
        }

        /// <summary>
        /// The category shown first when the library opens.
        /// </summary>
        public bool Default { get; set; }

        /// <summary>
        /// Key of the category's display name in the language resources.
        /// </summary>
        public string TranslationKey { get; set; }

        public MaterialModelCategory()
        {
            ItemsInfo = new ObservableCollection<IListBoxItemData>();
            Children = new List<ICategory>();
        }

        /// <summary>
        /// A category of the element catalogue; its icon and new-flag are not shown by the lists.
        /// </summary>
        public MaterialModelCategory(string name, bool isDefault, int sortOrder, string icon, int count, bool isNew)
            : this()
        {
            CategoryName = name;
            Default = isDefault;
            SortOrder = sortOrder;
            Count = count;
        }

        /// <summary>
        /// Chains with Default false, an empty icon and isNew false.
        /// </summary>
        public MaterialModelCategory(string name, int sortOrder, int count)
            : this(name, false, sortOrder, string.Empty, count, false)
        {
        }

        /// <summary>
        /// Removes every selected item in place.
        /// </summary>
        public void RemoveSelected()
        {
            for (int i = 0; i < this.ItemsInfo.Count; i++)
            {
                if (this.ItemsInfo[i].IsSelected)
                {
                    // Stepping i back after RemoveAt rechecks the slot that the next item moved
                    // into. With A and B selected and C not, A is removed at 0, B then moves to 0
                    // and is removed there, and C stays.
                    this.ItemsInfo.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Clears LastTimeSelectionStatus on every item and IsSelected on each selected one.
        /// </summary>
        public void UnSelectedAll()
        {
            foreach (var item in this.ItemsInfo)
            {
                item.LastTimeSelectionStatus = false;
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Selects every item that is not imported and sets its LastTimeSelectionStatus; imported
        /// items are left exactly as they were.
        /// </summary>
        public void SelectedAll()
        {
           foreach (var item in this.ItemsInfo)
            {
                if (item.IsImport == true)
                {
                    continue;
                }
                if (!item.IsSelected)
                {
                    item.IsSelected = true;
                }
                item.LastTimeSelectionStatus = true;
            }
        }

        public override string ToString()
        {
            return CategoryName;
        }
    }

}
