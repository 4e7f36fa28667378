/*
 * Holds the shared state and commands of a material list box: the category list, the current
 * category, and two view flags that raise change notifications only when their value changes. The
 * constructor binds each command to a virtual handler, and three of them also to a Can...
 * predicate. Derived classes must implement LoadData and override the handlers they need, since
 * most base handlers only write a trace line or do nothing. The selection handlers work on the
 * items of CurrentSelected, so a category must be selected before mouse clicks reach them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SelneTro.Common.Base;
using SelneTro.Models.Base;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.CustomerListBoxModel
{
    public abstract class CustomerListBoxViewModelBase : ViewModelBase,ICustomerListBoxData
    {
        public ObservableCollection<ICategory> Categories { get; private set; }
        public ICommand CmdAdd { get; private set; }
        public ICommand CmdPreviewMouseLeftButtonDown { get; private set; }
        public ICommand CmdPreviewMouseLeftButtonUp { get; private set; }
        public ICommand CmdImport { get; private set; }
        public ICommand CmdDownload { get; private set; }
        public ICommand CmdMouseMove { get; private set; }
        public ICommand CmdDelete { get; private set; }
        public ICommand CmdSelectAll { get; private set; }
        public ICommand CmdDoubleClickDnld { get; private set; }
        public ICommand CmdDownloadAll { get; private set; }
        public ICommand CmdYoutubeDownload { get; private set; }

        private ICategory _currentSelected;
        /// <summary>
        /// Starts true, so a new view model is in video mode until a caller changes it.
        /// </summary>
        private bool _isVideoMedia = true;

        private bool  _isTimeLineSelected;
        
        public abstract void LoadData();
        public ICategory CurrentSelected
        {
            get { return _currentSelected; }
            set
            {
                // Assigning the same reference returns early, so listeners hear of a change only
                // when the category really differs.
                if (value == _currentSelected) return;
                _currentSelected = value;
                OnPropertyChanged(() => CurrentSelected);
            }
        }

        public bool IsVideoMedia
        {
            get { return _isVideoMedia; }
            set
            {
                if (value == _isVideoMedia)
                {
                    return;
                }
                _isVideoMedia = value;
                OnPropertyChanged(()=>IsVideoMedia);
            }
        }
        public bool IsTimeLineSelected
        {
            get { return _isTimeLineSelected; }
            set
            {
                if (value == _isTimeLineSelected)
                {
                    return;
                }
                _isTimeLineSelected = value;
                OnPropertyChanged(()=>IsTimeLineSelected);
            }
        }

        /// <summary>
        /// Commands exist from construction on, so bindings find them before any data is loaded;
        /// CmdMouseMove, CmdDoubleClickDnld and CmdDownloadAll also get a predicate that decides
        /// when they may run.
        /// </summary>
        public CustomerListBoxViewModelBase()
        {
            Categories = new ObservableCollection<ICategory>();

            CmdPreviewMouseLeftButtonDown = new CommandBase(DoCmdPreviewMouseLeftButtonDown);
            CmdPreviewMouseLeftButtonUp = new CommandBase(DoCmdPreviewMouseLeftButtonUp);
            CmdMouseMove = new CommandBase(DoMouseMove, CanDoMouseMove);
            CmdAdd = new CommandBase(DoCmdAdd);
            CmdImport = new CommandBase(DoImport);
            CmdDownload = new CommandBase(DoDownload);
            CmdDelete = new CommandBase(DoDelete);
            CmdSelectAll = new CommandBase(DoSelectAll);
            CmdDoubleClickDnld = new CommandBase(DoDoubleClickDnld, CanDoubleClickDnld);
            CmdDownloadAll = new CommandBase(DoDownloadAll, CanDownloadAll);
            CmdYoutubeDownload = new CommandBase(DoYoutubeDownload);
        }

        public virtual void DoDownloadAll(object obj)
        {
        }

        /// <summary>
        /// Enabled while at least one item is neither downloaded nor downloading; disabled with
        /// nothing selected.
        /// </summary>
        bool CanDownloadAll(object obj)
        {
            return CurrentSelected?.ItemsInfo?.Any(it => !it.IsDownload && !it.IsDownloading) == true;
        }

        public virtual void DoDoubleClickDnld(object obj)
        {
            Console.WriteLine(">>base DoDoubleClickDnld");
        }

        /// <summary>
        /// Enabled only for a MaterialModelProxy that is neither downloaded nor downloading; null
        /// or any other kind of item disables the command.
        /// </summary>
        bool CanDoubleClickDnld(object obj)
        {
            if (obj != null)
            {
                var imgObj = obj as MaterialModelProxy;
                if (imgObj != null)
                {
                    return !imgObj.IsDownload && !imgObj.IsDownloading;
                }
            }
            return false;
        }

        public virtual void DoYoutubeDownload(object obj)
        {
        }

        public virtual void DoCmdPreviewMouseLeftButtonUp(object obj)
        {
            Console.WriteLine(">>base DoCmdPreviewMouseLeftButtonUp");
        }

        public virtual void DoSelectAll(object obj)
        {
            Console.WriteLine(">>base DoSelectAll");
        }

        public virtual void DoDelete(object obj)
        {
            Console.WriteLine(">>base DoDelete");
        }

        public virtual void DoImport(object obj)
        {
            Console.WriteLine(">> base DoImport");
        }

        /// <summary>
        /// By default this writes the item's text, which for a MaterialModelProxy is its Name.
        /// </summary>
        public virtual void DoDownload(object obj)
        {
            if (obj!=null)
            {
                Console.WriteLine(obj.ToString());
            }
        }

        /// <summary>
        /// Marks the item selected and, unlike a left click, leaves the other items as they are; a
        /// non-null argument must be an IListBoxItemData.
        /// </summary>
        public virtual void DoCmdAdd(object obj)
        {
            if (obj == null)
            {
                return;
            }
            var imgObj = obj as IListBoxItemData;
            if (!imgObj.IsSelected)
            {
                imgObj.IsSelected = true;
            }
            Console.WriteLine(">> DoCmdAdd: " + obj.ToString());
        }

        private bool CanDoMouseMove(object obj)
        {
            // Needs a downloaded MaterialModelProxy; any other argument disables the command.
            return canMove == true && obj is MaterialModelProxy p && p.IsDownload;
        }
        private bool canMove = true;

        public virtual void DoMouseMove(object obj)
        {
            
        }

        /// <summary>
        /// Makes the clicked item the single selection: selected items of CurrentSelected are
        /// cleared first, then the clicked item is marked selected, remembered as last selected and
        /// stamped as last clicked. Arguments that are not list items are ignored.
        /// </summary>
        public virtual void DoCmdPreviewMouseLeftButtonDown(object obj)
        {
            if (obj==null)
            {
                return;
            }
            var imgObj = obj as IListBoxItemData;
            if (imgObj==null)
            {
                return;
            }

            // CurrentSelected must be set here. Only items that were selected are reset, so an
            // unselected item keeps its own IsLastClickItem and LastTimeSelectionStatus values.
            foreach (var item in CurrentSelected.ItemsInfo)
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                    item.IsLastClickItem = false;
                    item.LastTimeSelectionStatus = false;
                }
            }
            // For a MaterialModelProxy these setters also record SelectedTime and LastClickTime.
            imgObj.IsSelected = true;
            imgObj.LastTimeSelectionStatus = true;
            imgObj.IsLastClickItem = true;
        }
    }
}
