/*
 * Wraps a MaterialModel for list display. Most properties read and write straight through to the
 * wrapped model and raise a change notification only on a real change. Download progress, playback
 * frame and some flags live on the wrapper itself. The constructor decides whether the material
 * exists locally from its source file and the wrapped element's download state. The selection and
 * click setters stamp the current time.
 */
using System;
using System.IO;
using SelneTro.Common.Base;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.CustomerListBoxModel
{
    [Serializable]
    public class MaterialModelProxy : ViewModelBase, IListBoxItemData, IDownload
    {
        /// <summary>
        /// Set only in the constructor; it must be non-null, since every pass-through property
        /// dereferences it.
        /// </summary>
        public MaterialModel RealData { get; private set; }

        public string ImgPath
        {
            get
            {
                return RealData.ThumImagePath;
            }
            set
            {
                if (value == RealData.ThumImagePath)
                {
                    return;
                }
                RealData.ThumImagePath = value;
                OnPropertyChanged(() => ImgPath);
            }
        }

        /// <summary>
        /// True when the wrapped category is exactly "Videos"; the comparison is case-sensitive.
        /// </summary>
        public bool IsVideo
        {
            get
            {
                return RealData.Category == "Videos";
            }
            set
            {

            }
        }

        /// <summary>
        /// 已添加至列表
        /// </summary>
        public bool IsAdded
        {
            get { return RealData.IsAdded; }
            set
            {
                if (value == RealData.IsAdded)
                {
                    return;
                }
                RealData.IsAdded = value;
                OnPropertyChanged(() => IsAdded);
            }
        }

        public bool IsDownload
        {
            get { return RealData.IsDownload; }
            set
            {
                if (value == RealData.IsDownload)
                {
                    return;
                }
                RealData.IsDownload = value;
                OnPropertyChanged(() => IsDownload);
            }
        }

        /// <summary>
        /// SelectedTime is refreshed on every assignment of true, even when the item is already
        /// selected; the notification fires only on a real change.
        /// </summary>
        public bool IsSelected
        {
            get { return RealData.IsSelected; }
            set
            {
                if (value == true)
                {
                    SelectedTime = DateTime.Now;
                }
                if (value == RealData.IsSelected)
                {
                    return;
                }
                RealData.IsSelected = value;
                OnPropertyChanged(() => IsSelected);
            }
        }

        public bool IsImport
        {
            get;
            set;
        }

        bool _isDownloading;
        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged; DnldProgress does the
        /// same.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }
            set
            {
                _isDownloading = value;
                OnPropertyChanged(() => IsDownloading);
            }
        }

        double _dnldProgress;
        public double DnldProgress
        {
            get
            {
                return _dnldProgress;
            }
            set
            {
                _dnldProgress = value;
                OnPropertyChanged(() => DnldProgress);
            }
        }

        /// <summary>
        /// 是否已存在
        /// </summary>
        private bool _isExist;
        /// <summary>
        /// An imported item always reports that it exists, whatever value is stored; the setter
        /// compares against the stored value, not against this result.
        /// </summary>
        public bool IsExist
        {
            get
            {
                if (IsImport)
                {
                    return true;
                }
                return _isExist;
            }
            set
            {
                if (value == _isExist)
                {
                    return;
                }
                _isExist = value;
                OnPropertyChanged(() => IsExist);
            }
        }

        public string Name
        {
            get
            {
                return RealData.DisplayName;
            }
            set
            {
                if (value == RealData.DisplayName)
                {
                    return;
                }
                RealData.DisplayName = value;
                OnPropertyChanged(() => Name);
            }
        }

        public bool IsSystem
        {
            get { return RealData.IsSystem; }
            set
            {
                if (RealData.IsSystem == value)
                {
                    return;
                }
                RealData.IsSystem = value;
                OnPropertyChanged(() => IsSystem);
            }
        }

        public string ID
        {
            get { return RealData.ID; }
            set
            {
                throw new NotImplementedException("RealData.ID");
            }
        }

        /// <summary>
        /// Writes through to the model without raising a change notification.
        /// </summary>
        public string CategoryName
        {
            get
            {
                return RealData.Category;
            }
            set
            {
                if (RealData.Category==value)
                {
                    return;
                }
                RealData.Category = value;
            }
        }

        private DateTime _selectedTime;
        /// <summary>
        /// Changes without notification; IsSelected sets it to the current time.
        /// </summary>
        public DateTime SelectedTime
        {
            get { return _selectedTime; }
            set
            {
                if (value == _selectedTime)
                {
                    return;
                }
                _selectedTime = value;
            }
        }

        public bool LastTimeSelectionStatus { get; set; }
        private bool _isLastClickItem;
        /// <summary>
        /// Assigning true stamps LastClickTime with the current time; neither property raises a
        /// notification.
        /// </summary>
        public bool IsLastClickItem
        {
            get { return _isLastClickItem; }
            set
            {
                if (value == true)
                {
                    LastClickTime = DateTime.Now;
                }

                _isLastClickItem = value;
            }
        }

        public DateTime LastClickTime { get; set; }

        public MaterialType DataType
        {
            // Notifies on every assignment, even when the value is unchanged.
            get { return RealData._Type; }
            set
            {
                RealData._Type = value;
                OnPropertyChanged(() => DataType);
            }
        }
        private bool isPlaying;

        /// <summary>
        /// Playback state kept only on the wrapper and set through the base class's SetProperty,
        /// like CurrentFrameNo, IsDeleted and IsImportAdd.
        /// </summary>
        public bool IsPlaying
        {
            get { return isPlaying; }
            set { this.SetProperty(ref isPlaying, value); }
        }

        /// <summary>
        /// Last zero-based frame index: an FpsLength of 250 gives 249, and an FpsLength of 0 gives
        /// -1.
        /// </summary>
        public int TotalFrameNo
        {
            get
            {
                return RealData.FpsLength - 1;
            }
        }

        private int currentFrameNo;

        public int CurrentFrameNo
        {
            get { return currentFrameNo; }
            set { this.SetProperty(ref currentFrameNo, value); }
        }

        private bool isDeleted;

        public bool IsDeleted
        {
            get { return isDeleted; }
            set { this.SetProperty(ref isDeleted, value); }
        }

        private bool isImportAdd;

        public bool IsImportAdd
        {
            get { return isImportAdd; }
            set { this.SetProperty(ref isImportAdd, value); }
        }

        /// <summary>
        /// The model must be non-null. Its SourceFileAddress is checked on disk here, so existence
        /// is a snapshot taken at construction and is not refreshed later.
        /// </summary>
        public MaterialModelProxy(MaterialModel model)
        {
            this.RealData = model;

            // IsImport is still false at this point, so IsExist reflects only the file check.
            this.IsExist = File.Exists(model.SourceFileAddress);
            if (!this.IsExist)
            {
                if (model.ElementModel!=null)
                {
                    // A material whose file is missing still counts as existing when its element's
                    // surface download finished but the element is not marked downloaded. It is
                    // then also marked not downloaded, which writes IsDownload back to the model.
                    if (model.ElementModel.SurfaceDnldState == Model.ResourceUpdateModels.DownloadStates.DownloadOk
                        && model.ElementModel.IsDownloaded == false)
                    {
                        this.IsExist = true;
                        this.IsDownload = false;
                    }
                }
            }
        }

        /// <summary>
        /// The item's text is its display name, which is what DoDownload in the list view model
        /// prints.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

    }
}
