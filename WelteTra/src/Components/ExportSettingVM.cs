/*
 * Holds the export settings for one dialog: a chosen video decoder, one of its resolutions, a
 * bit-rate item from that resolution, and three quality flags. Setting a decoder replaces the
 * resolution list. That picks a resolution, which refills the bit-rate collection and picks the
 * default item of the quality named by the flags. Setting a bit-rate item sets the flags to the
 * quality whose range holds its bit rate. The constructor writes the backing fields directly, so
 * this chain does not run at startup. DefaultCommand resets to defaults, and
 * QualitySelectionChangedCommand re-picks the bit rate after the flags change.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models.Base;
using SelneTro.Models.Model.Export;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace WelteTra.Components
{
    public class ExportSettingVM : ViewModelBase
    {
        #region private member
        /// <summary>
        /// SetQualityChooseByName sets all three together, so at most one is true after it runs;
        /// when none is true GetQualityName reports "best".
        /// </summary>
        private bool isBest;
        private bool isBetter;
        private bool isGood;

        private List<ExportConfigVideoDecoder> videoDecoderList;
        private ExportConfigVideoDecoder selectedVideoDecoder;

        private List<VideoDecoderResolution> resolutionList;
        private VideoDecoderResolution selectedResolution;

        private ObservableCollection<ExportConfigDecoderItem> decoderBitList;
        private ExportConfigDecoderItem selectedDecoderBit;
        #endregion

        #region public member
        public bool IsBest
        {
            get { return isBest; }
            set
            {
                SetProperty(ref isBest, value);
              
            }
        }
        public bool IsBetter
        {
            get { return isBetter; }
            set
            {
                SetProperty(ref isBetter, value);
              
            }
        }
        public bool IsGood
        {
            get { return isGood; }
            set
            {
                SetProperty(ref isGood, value);
               
            }
        }
        public List<ExportConfigVideoDecoder> VideoDecoderList
        {
            get { return videoDecoderList; }
            set { SetProperty(ref videoDecoderList, value); }
        }

        public ExportConfigVideoDecoder SelectedVideoDecoder
        {
            get { return selectedVideoDecoder; }
            set
            {
                // Only a real change replaces the resolution list; a null decoder sets the list to
                // null.
                if (SetProperty(ref selectedVideoDecoder, value))
                {
                    ResolutionList = value?.Resolutions;
                }
            }
        }
        public List<VideoDecoderResolution> ResolutionList
        {
            get { return resolutionList; }
            set
            {
                // A new non-null list selects its first IsDefault resolution, else its first
                // entry, e.g. [720p, 1080p default] gives 1080p; an empty list gives null, and a
                // null list leaves the old selection as it was.
                if (SetProperty(ref resolutionList, value))
                {
                    if (value != null)
                        SelectedResolution = value.Any(t => t.IsDefault) ? value.FirstOrDefault(t => t.IsDefault) : value.FirstOrDefault();
                }
            }
        }
        public VideoDecoderResolution SelectedResolution
        {
            get { return selectedResolution; }
            set
            {
                if (SetProperty(ref selectedResolution, value))
                {
                    // The same collection instance is cleared and refilled with every item of
                    // every quality, in order, so anything bound to it sees the changes; the bit
                    // rate is then chosen for the quality the flags name.
                    DecoderBitList.Clear();
                    value?.Qualities.ForEach(q => q.Items.ForEach(t => DecoderBitList.Add(t)));
                    UpdateSelectedBitRate();
                }
            }
        }

        public ObservableCollection<ExportConfigDecoderItem> DecoderBitList
        {
            get { return decoderBitList; }
            set { SetProperty(ref decoderBitList, value); }
        }
        public ExportConfigDecoderItem SelectedDecoderBit
        {
            get { return selectedDecoderBit; }
            set
            {
                if (SetProperty(ref selectedDecoderBit, value))
                {
                    if (value != null)
                    {
                        // The first quality whose min..max range holds the bit rate wins, e.g.
                        // 5000 with ranges 2000–4000 and 4000–8000 picks the second; with no match
                        // all three flags are cleared.
                        var selqua = selectedResolution.Qualities.FirstOrDefault(t => t.GetMaxBitRate() >= value.BitRate && t.GetMinBitRate() <= value.BitRate);
                        SetQualityChooseByName(selqua?.Name);
                    }

                }
            }
        }
        /// <summary>
        /// These two supply the starting state and are read only by InitialSelectList: decoder name
        /// and resolution from the platform item, bit rate from the decoder item.
        /// </summary>
        public TypeItem PlatFormTypeItem { get; private set; }
        public ExportConfigDecoderItem VideoDecoderItem { get; private set; }

        #endregion

        #region Constructor
        public ExportSettingVM(List<ExportConfigVideoDecoder> videoDecoderList, TypeItem platFormTypeItem,
            ExportConfigDecoderItem videoDecoderItem)
        {
            try
            {
                this.videoDecoderList = videoDecoderList;
                this.PlatFormTypeItem = platFormTypeItem;
                this.VideoDecoderItem = videoDecoderItem;

                // The commands are created before the lists; any failure is logged and swallowed,
                // leaving whatever state was set before it.
                this.InitialCommand();
                this.InitialSelectList();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }
        }
        #endregion

        #region public command
        /// <summary>
        /// 默认菜单命令
        /// </summary>
        public ICommand DefaultCommand { get; private set; }

        public ICommand QualitySelectionChangedCommand { get; private set; }

        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)//如果本对象不是通过GC清理，那么该参数true
            {
                // These clears empty the caller's decoder list and the selected decoder's
                // Resolutions list, since the fields hold those same instances.
                if (videoDecoderList != null)
                {
                    videoDecoderList.Clear();
                    videoDecoderList = null;
                }
                if (resolutionList != null)
                {
                    resolutionList.Clear();
                    resolutionList = null;
                }
                if (decoderBitList != null)
                {
                    decoderBitList.Clear();
                    decoderBitList = null;
                }
                DefaultCommand = null;
                QualitySelectionChangedCommand = null;
            }

        }
        #endregion

        #region private method
        /// <summary>
        /// 初始化命令请求
        /// </summary>
        private void InitialCommand()
        {
            this.DefaultCommand = new CommandBase(ExecuteDefault);
            this.QualitySelectionChangedCommand = new CommandBase(ExecuteQualitySelectionChanged);
        }
        /// <summary>
        /// 初始化下拉列表
        /// </summary>
        private void InitialSelectList()
        {
            try
            {
                this.decoderBitList = new ObservableCollection<ExportConfigDecoderItem>();

                // A decoder matches on either DecodeAccelName or Name; if none matches, the
                // dereference on the next line throws, which is caught and logged, leaving the
                // later fields unset.
                this.selectedVideoDecoder = this.VideoDecoderList.FirstOrDefault(t => t.DecodeAccelName == PlatFormTypeItem.VideoDecoder || t.Name == PlatFormTypeItem.VideoDecoder);

                this.resolutionList = this.selectedVideoDecoder.Resolutions;

                this.selectedResolution = this.ResolutionList.FirstOrDefault(t => t.value == PlatFormTypeItem.Resolution);

                // The quality is found by range from the saved bit rate, while the item below
                // needs an exact BitRate match, so the flags can be set while selectedDecoderBit
                // stays null.
                var qualilyname = this.selectedResolution.Qualities.FirstOrDefault(t => t.GetMaxBitRate() >= VideoDecoderItem.BitRate && t.GetMinBitRate() <= VideoDecoderItem.BitRate);

                this.selectedResolution.Qualities.ForEach(q => q.Items.ForEach(t => this.decoderBitList.Add(t)));

                this.selectedDecoderBit = this.DecoderBitList?.FirstOrDefault(t => t.BitRate == VideoDecoderItem.BitRate);

                this.SetQualityChooseByName(qualilyname?.Name);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }
        }

        private void ExecuteDefault(object parameter)
        {
            try
            {
                // Clearing the fields first makes each setter below see a change even when the
                // default decoder is the one already chosen, so the whole
                // decoder→resolutions→resolution→bit-list chain reruns.
                this.resolutionList = null;
                this.decoderBitList.Clear();
                this.selectedVideoDecoder = null;
                this.selectedResolution = null;
                this.selectedDecoderBit = null;

                if (this.VideoDecoderList.Any(t => t.IsDefault))
                {
                    this.SelectedVideoDecoder = this.VideoDecoderList.FirstOrDefault(t => t.IsDefault);
                }
                else
                {
                    this.SelectedVideoDecoder = this.VideoDecoderList.FirstOrDefault();
                }
                // The chain above already picked an item for the current flags; this overrides it
                // with the default item of the default quality, which also moves the flags there
                // through the setter.
                this.SelectedDecoderBit = this.SelectedResolution?.Qualities?.FirstOrDefault(t => t.IsDefault)?.Items?.FirstOrDefault(t => t.IsDefault);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Runs after the user changes a quality flag, to pick the default item of the newly named
        /// quality.
        /// </summary>
        private void ExecuteQualitySelectionChanged(object parameter)
        {
            this.UpdateSelectedBitRate();
        }

        /// <summary>
        /// 获取导出类型
        /// </summary>
        /// <returns></returns>
        public string GetQualityName()
        {
            // IsBetter is checked before IsGood, and any other case, including all flags false,
            // gives "best".
            if (this.IsBetter) return "better";
            else if (this.IsGood) return "good";
            else return "best";
        }
        #endregion

        #region private method
        /// <summary>
        /// Null or any other name clears all three flags.
        /// </summary>
        private void SetQualityChooseByName(string qualityName)
        {
            this.IsBest = qualityName == "best";
            this.IsBetter = qualityName == "better";
            this.IsGood = qualityName == "good";
        }

        private void UpdateSelectedBitRate()
        {
            try
            {
                // No resolution, no quality of that name, or no default item gives null. A null
                // clears SelectedDecoderBit and leaves the flags as they are, since the setter
                // skips null.
                this.SelectedDecoderBit = this.SelectedResolution?.Qualities?.FirstOrDefault(t => t.Name == GetQualityName())?.Items?.FirstOrDefault(t => t.IsDefault);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }
        }
        #endregion


    }
}
