/*
 * Drives the timeline's split, speed and reverse controls from selection messages. Two
 * MessengerHelper subscriptions keep a clip to split and a separate speed target. Each is set only
 * for video clips without a TextType or for music clips, and SpeedVisibility follows whichever
 * message arrived last. Quick split opens a modal split/trim dialog and reports the outcome back
 * through a QuickSplit or QuickTrim message. The speed and reverse commands forward the speed
 * target together with the command parameter.
 */
using SelneTro.Common.Base;
using SelneTro.Models;
using SelneTro.Models.Base;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.StoryTimeline;
using SelneTro.StoryTimeline.TimeLine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using WelteTra.AppStart;
using WelteTra.Modules.SplitTrim;
using SelneTro.Bll.Services;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Unitity.Speed;

namespace WelteTra.Modules.StoryModule
{
    public class TimeLineVM : ViewModelBase
    {
        #region propertys
        private bool showSlipMenu = false;
        public bool ShowSlipMenu
        {
            get { return showSlipMenu; }
            set
            {
                this.showSlipMenu = value;               
                this.OnPropertyChanged("ShowSlipMenu");
            }
        }

        private bool splitEnabled = false;
        public bool SplitEnabled
        {
            get { return splitEnabled; }
            set
            {
                this.splitEnabled = value;
                this.OnPropertyChanged("SplitEnabled");
            }
        }

        /// <summary>
        /// Holds the last eligible selection for quick split; it is cleared only when a null
        /// selection arrives, so selecting an ineligible item keeps the previous value.
        /// </summary>
        ITimeLineItem _currentSelectedMedia ;
        /// <summary>
        /// Target of the speed and reverse commands; it is set by NotifySpeed rather than
        /// CurrentSelectItem, so it can differ from the split selection.
        /// </summary>
        ITimeLineItem _speedSelectedItem ;
        private Visibility speedVisibility = Visibility.Collapsed;

        public ICommand SplitCommand { get; set; }
        public ICommand  QucikSplitCommand { get; set; }

        public Visibility SpeedVisibility
        {
            get { return speedVisibility; }
            set
            {
                speedVisibility = value;
                OnPropertyChanged(() => SpeedVisibility);
            }
        }

        public ICommand SpeedCommand { get; set; }
        public ICommand ReverseCommand { get; set; }

        #endregion

        #region Constructor
        public TimeLineVM()
        {

            SplitCommand = new CommandBase(this.ExecuteSplit);
            QucikSplitCommand = new CommandBase(this.ExecuteQucikSplit, OnCanQucikSplit);

            SpeedCommand = new CommandBase(this.ExecuteSpeed, this.OnCanSpeed);
            ReverseCommand = new CommandBase(this.ExecuteReverse, this.OnCanReverse);

            // A video clip counts only when its TextType is empty, which keeps text clips out.
            // Music clips set the selection and show the speed control but leave SplitEnabled
            // untouched.
            MessengerHelper.Register<ITimeLineItem>(this, TimeLineTokenType.CurrentSelectItem, (t) =>
            {
                if(t!=null)
                {
                    if(t.ContentData is AddClipContent)
                    {
                        if(((AddClipContent)t.ContentData).RawModel.Category==MediaType.Videos && string.IsNullOrEmpty(((AddClipContent)t.ContentData).RawModel.TextType))
                        {
                            SplitEnabled = t != null;
                            _currentSelectedMedia = t;
                            SpeedVisibility = Visibility.Visible;
                        }
                    }

                    if(t.ContentData is AudioClipContent)
                    {
                        if(((AudioClipContent)t.ContentData).ClipData.RawModel.Category == MediaType.Music)
                        {
                            _currentSelectedMedia = t;
                            SpeedVisibility = Visibility.Visible;
                        }
                    }
                   
                }
                else
                {
                    SplitEnabled = false;
                    _currentSelectedMedia = null;
                    SpeedVisibility = Visibility.Collapsed;
                }
            });

            // FullSplit only changes SplitEnabled while no clip is held, so a held clip keeps
            // splitting enabled whatever this message says.
            MessengerHelper.Register<bool>(this, TimeLineTokenType.FullSplit, (fullSplit) => {
                if (_currentSelectedMedia == null)
                    SplitEnabled = fullSplit;
            });

            // Applies the same eligibility test as the selection handler, but it updates only the
            // speed target and SpeedVisibility.
            MessengerHelper.Register<ITimeLineItem>(this, TimeLineTokenType.NotifySpeed, (t) =>
            {
                if (t != null)
                {
                    if (t.ContentData is AddClipContent)
                    {
                        if (((AddClipContent)t.ContentData).RawModel.Category == MediaType.Videos && string.IsNullOrEmpty(((AddClipContent)t.ContentData).RawModel.TextType))
                        {                            
                            _speedSelectedItem = t;
                            SpeedVisibility = Visibility.Visible;
                        }
                    }

                    if (t.ContentData is AudioClipContent)
                    {
                        if (((AudioClipContent)t.ContentData).ClipData.RawModel.Category == MediaType.Music)
                        {                            
                            _speedSelectedItem = t;
                            SpeedVisibility = Visibility.Visible;
                        }
                    }

                }
                else                
                {
                    _speedSelectedItem = null;
                    SpeedVisibility = Visibility.Collapsed;
                }
            });
        }
        #endregion

        #region methods

        void ExecuteSplit(object sender)
        {
            ShowSlipMenu = true;
        }

        bool OnCanQucikSplit(object sender)
        {
            // A held music clip also enables quick split, but ExecuteQucikSplit acts only on
            // AddClipContent, so for audio the command does nothing.
            return _currentSelectedMedia != null;
        }

        void ExecuteQucikSplit(object sender)
        {
            if(_currentSelectedMedia!=null)
            {
                var addContent = _currentSelectedMedia.ContentData as AddClipContent;
                if(addContent!=null)
                {
                    //using split view need pause
                    var play = AppContextManager.Instance.Resolve<SelneTro.Models.Interfaces.IPlay>();
                    if (play != null) play.Pause();

                    var slipTrim = new SplitTrimService();
                    var viewSplit = new SplitTrimView(addContent, slipTrim);

                    // ShowModalBox returns a nullable bool; a null result is treated the same as
                    // false, and nothing is sent.
                    var showResult = AppContextManager.Instance.ShowModalBox.ShowModalBox(viewSplit);
                    if (showResult ?? false)
                    {
                        // Split takes priority over trim. A confirmed split that produced at least
                        // one slice sends QuickSplit with the whole slice list and the clip.
                        if (viewSplit.Splited && slipTrim.VideoSliceSource != null && slipTrim.VideoSliceSource.Count > 0)
                        {
                            MessengerHelper.Send<Tuple<ITimeLineItem, List<Tuple<int, int, string, string>>>>(TimeLineTokenType.QuickSplit,
                                Tuple.Create(_currentSelectedMedia, slipTrim.VideoSliceSource));
                        }
                        else if (viewSplit.IsTrim == 0 && slipTrim.VideoTrim != null)
                        {
                            // The trim branch runs only when IsTrim equals 0 and a trim range
                            // exists; the In and Out strings are sent with the clip as QuickTrim.
                            var startTime = slipTrim.VideoTrim.In;
                            var endTime = slipTrim.VideoTrim.Out;

                            MessengerHelper.Send<Tuple<ITimeLineItem, string, string>>(TimeLineTokenType.QuickTrim,
                                Tuple.Create(_currentSelectedMedia, startTime, endTime));
                        }
                    }
                }
            }
        }

        bool OnCanSpeed(object sender)
        {
            bool isExcute = false;
            // Requires a video or music target first and then SpeedUtil's check on the item and
            // command parameter; text clips never get here because NotifySpeed filters them out.
            if (_speedSelectedItem != null)
            {
                var addContent = _speedSelectedItem.ContentData as AddClipContent;
                if (addContent != null)
                {
                    isExcute = addContent.RawModel.Category == MediaType.Videos;
                }
                else
                {
                    var audioContent = _speedSelectedItem.ContentData as AudioClipContent;
                    if (audioContent != null)
                        isExcute = audioContent.ClipData.RawModel.Category == MediaType.Music;
                }

                if (isExcute)
                {
                    isExcute = SpeedUtil.CanExecutedSpeed(this._speedSelectedItem, sender);
                }
            }
            return isExcute;
        }

        void ExecuteSpeed(object sender)
        {
            // The command parameter travels untouched alongside the speed target for the receiver
            // to apply.
            MessengerHelper.Send<Tuple<ITimeLineItem, object>>(TimeLineTokenType.CurrentSpeed, Tuple.Create(_speedSelectedItem, sender));
        }

        bool OnCanReverse(object sender)
        {
            bool isExcute = false;
            // Applies the same media test as OnCanSpeed without the SpeedUtil check, so reverse is
            // available for any video or music target.
            if (_speedSelectedItem != null)
            {
                var addContent = _speedSelectedItem.ContentData as AddClipContent;
                if (addContent != null)
                {
                    isExcute = addContent.RawModel.Category == MediaType.Videos;
                }
                else
                {
                    var audioContent = _speedSelectedItem.ContentData as AudioClipContent;
                    if (audioContent != null)
                        isExcute = audioContent.ClipData.RawModel.Category == MediaType.Music;
                }

            }
            return isExcute;
        }

        void ExecuteReverse(object sender)
        {
            MessengerHelper.Send<Tuple<ITimeLineItem, object>>(TimeLineTokenType.CurrentReverse, Tuple.Create(_speedSelectedItem, sender));
        }
        #endregion
    }
}
