/*
 * Drives the separated-audio lane that sits under the timeline's media clips. It builds clip and
 * mix-transition records for an audio source, wraps them in commands registered with
 * CommandFactory, records them in the operator's _SeparationAudios log, and inserts matching
 * MediaVideoItem controls into the parent item panel. Each new audio item is tied to a media-panel
 * clip through RelationClipContentID and ParentID, and its position comes from that clip's
 * StartTime. Deletion, trimming, splitting, merging, volume and per-clip updates are passed to
 * MediaVideoUpdate, MediaVideoTrim and MediaVideoSplit, and any command they return is registered
 * the same way.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Cache;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Video;
using SelneTro.StoryTimeline.Unitity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine.Unitity
{
    /// <summary>
    /// Holds no state beyond the three references set by the constructors; each operation creates a
    /// fresh MediaVideoUpdate, MediaVideoTrim or MediaVideoSplit helper over them.
    /// </summary>
    public class MediaVideoUnitity
    {
        /// <summary>
        /// 父容器
        /// </summary>
        TimeLineItemPanel parentPanel;

        /// <summary>
        /// 时间线容器
        /// </summary>
        TimeLinePanel timeLinePanel;

        /// <summary>
        /// Operator of the timeline panel; its OptData.Logs holds the _SeparationAudios and
        /// _filters lists that the add and volume methods keep in step with the commands they
        /// register.
        /// </summary>
        OptManager operatorManage;



        /// <summary>
        /// Leaves all three fields null, so members that read the panels or the operator cannot be
        /// used on such an instance; Trim, SplitMediaVideo and MergeMediaVideo do not read them.
        /// </summary>
        public MediaVideoUnitity()
        {

        }

        /// <summary>
        /// Uses the timeline's back video panel as the parent into which audio items are inserted.
        /// </summary>
        public MediaVideoUnitity(TimeLinePanel timeLinePanel)
        {
            this.timeLinePanel = timeLinePanel;
            parentPanel = this.timeLinePanel.GetBackVideoPanel();
            operatorManage = this.timeLinePanel.Operator;
        }

        /// <summary>
        /// Runs the timeline-panel constructor first, which sets the timeline panel and operator,
        /// then replaces its back video panel with the given panel.
        /// </summary>
        public MediaVideoUnitity(TimeLineItemPanel parentPanel)
            : this(parentPanel.GetTimeLinePanel())
        {

            this.parentPanel = parentPanel;

        }

        #region 添加视频

        /// <summary>
        /// 添加视频
        /// </summary>
        /// <param name="itemList"></param>
        /// <param name="index"></param>
        public void AddVideoList(List<TimeLineItemControl> itemList, int index)
        {
            // A null list is ignored; items go to consecutive positions, so three items with index
            // 4 are inserted at 4, 5 and 6.
            if (itemList != null)
            {
                int _index = index;
                foreach (var item in itemList)
                {

                    AddVideoItem(item, _index);
                    _index++;
                }
            }

        }

        /// <summary>
        /// Re-adds an existing audio item: its Tag must be a SeparationAudioClipContent, whose
        /// stored clip and transition are turned into an add command and logged again before the
        /// control is inserted. Unlike AddVideo, no new content is built.
        /// </summary>
        private void AddVideoItem(TimeLineItemControl item, int index)
        {
            var content = item.Tag as SeparationAudioClipContent;

            MediaVideoUpdate videoUpdate = new MediaVideoUpdate(timeLinePanel);
            CommandModel commAdd = videoUpdate.GetAddCommand(content.ClipData, content.TranContent);
            CommandFactory.Instance.AddCommand(commAdd);
            this.parentPanel.GetTimeLinePanel().Operator.OptData.Logs._SeparationAudios.Add(content);
            parentPanel.InsertItem(index, item);

        }

        /// <summary>
        /// Places a new audio item under the media clip mItem; the insertion slot is looked up from
        /// mItem's Left position in the parent, which must be a VideoPanel, and a negative slot is
        /// clamped to the first one.
        /// </summary>
        public TimeLineItemControl AddVideo(MaterialModel data, TimeLineItemControl mItem)
        {
            VideoPanel videoPanel = this.parentPanel as VideoPanel;
            var videoIndex = this.timeLinePanel.GetMediaPanel().Children.IndexOf(mItem) / 2;
            var index = videoPanel.GetItemPanelIndex(mItem.Left);
            if (index < 0)
            {
                index = 0;
            }
            return AddVideo(data, mItem, index);
        }

        /// <summary>
        /// Builds the clip and the mix transition, registers them as one add command and logs the
        /// record before creating the UI item, so the log and command history already hold the
        /// record when the control appears.
        /// </summary>
        private TimeLineItemControl AddVideo(MaterialModel data, TimeLineItemControl mItem, int index)
        {
            var timeStart = mItem.StartTime;
            AddClipContent videoCOntent = CreateClipContent(data, index, timeStart);

            AddTransitionContent audioTransition = CreateTransition(data);
            //wipe图片的长度为 剪辑长度 - 转场待时间的长度
            //为了转场调用
            int bloccEnd = int.Parse(videoCOntent.Out) - int.Parse(videoCOntent.In);
            int blcokStart = int.Parse(videoCOntent.BlankLength);

            // The transition starts at the clip's timeline start and lasts the clip's source span:
            // with data.In 10 and FpsLength 100, Out is 99 and the span is 89, so a start of 50
            // gives a transition from 50 to 139.
            audioTransition.In = blcokStart.ToString();
            audioTransition.Out = (blcokStart + bloccEnd).ToString();


            SeparationAudioClipContent actionContent = new SeparationAudioClipContent();
            // mItem's Tag must be the media clip's AddClipContent; its ID is what LoadAudioItem
            // later searches for to reattach this audio.
            actionContent.RelationClipContentID = (mItem.Tag as AddClipContent).ID;
            actionContent.ClipData = videoCOntent;
            actionContent.TranContent = audioTransition;
            MediaVideoUpdate videoUpdate = new MediaVideoUpdate(timeLinePanel);
            CommandModel commAdd = videoUpdate.GetAddCommand(actionContent.ClipData, actionContent.TranContent);


            CommandFactory.Instance.AddCommand(commAdd);
            operatorManage.OptData.Logs._SeparationAudios.Add(actionContent);
            var ids = data.ID;

            TimeLineItemControl item = AddAudio(actionContent, index, mItem);
            return item;
        }

        /// <summary>
        /// 加载视频
        /// </summary>
        /// <param name="audioClipContent"></param>
        public void LoadAudioItem(SeparationAudioClipContent audioClipContent)
        {
            // Rebuilds the UI item for an already-logged record; neither a command nor a log entry
            // is added here or in AddAudio.
            var id = audioClipContent.ClipData.RawModel.ID;

            var mediaPanel = this.timeLinePanel.GetMediaPanel();
            TimeLineItemControl mItem = null;


            // Scans every media-panel child for the clip whose AddClipContent ID equals
            // RelationClipContentID; the loop does not stop at a match, so if several share that
            // ID the last one wins.
            foreach (UIElement element in mediaPanel.Children)
            {
                TimeLineItemControl baseItem = element as TimeLineItemControl;
                if (baseItem != null)
                {
                    AddClipContent obj = baseItem.Tag as AddClipContent;
                    if (obj != null && obj.ID == audioClipContent.RelationClipContentID)
                    {
                        mItem = baseItem;
                    }
                }
            }

            VideoPanel videoPanel = this.parentPanel as VideoPanel;
            // When no matching media clip is found, nothing is added.
            if (mItem != null)
            {
                var index = videoPanel.GetItemPanelIndex(mItem.Left);
                if (index < 0)
                {
                    index = 0;
                }
                AddAudio(audioClipContent, index, mItem);
            }
        }
        #endregion

        #region private

        /// <summary>
        /// 构建添加视频过滤器
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        private AddClipContent CreateClipContent(MaterialModel data, int index, double startTime)
        {
            // Out is FpsLength - 1 because Out is an inclusive last frame, and AddAudio adds the 1
            // back when computing the item length. The clip goes on AudioTrack1 with BlankLength
            // set to its timeline start.
            return new AddClipContent()
            {
                In = data.In.ToString(),
                Out = (data.FpsLength - 1).ToString(),
                Title = data.EffectName,
                Type = ClipType.AudioClip.ToString(),
                
                MltService = "avformat",
                Resource = data.PreviewPath,
                
                TrackID = "AudioTrack1",
                BlankLength = startTime.ToString(),
                Index = index,
                RawModel = data,
            };
        }
        /// <summary>
        /// 构建转场
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private AddTransitionContent CreateTransition(MaterialModel data)
        {
            // Builds a mix transition from Track0 to AudioTrack1 with start and end both 0.5; the
            // In and Out set here are overwritten by AddVideo to match the clip's position. The ID
            // is a new GUID written as 32 hex digits without hyphens.
            var property = new Dictionary<object, object>();
            property.Add("start", "0.5");
            property.Add("end", "0.5");
            AddTransitionContent transitionContent = new AddTransitionContent()
            {
                ID = Guid.NewGuid().ToString("n"),
                In = "0",
                Out = data.FpsLength.ToString(),
                Index_A = 0,
                Index_B = 1,
                TrackID_A = "Track0",
                TrackID_B = "AudioTrack1",
                TrackType = TransitionCategory.Audio,
                Property = property,
                Title = "mix"
            };
            return transitionContent;
        }
        /// <summary>
        /// 创建添加视频命令组
        /// </summary>
        /// <param name="audioContent"></param>
        /// <returns></returns>
        private List<IAction> GetAudioActions(AudioClipContent audioContent)
        {
            // Returns the clip action followed by the transition action, in that order, as a plain
            // list rather than a registered command.
            List<IAction> actions = new List<IAction>();
            #region 创建过滤器的命令
            JsonActionBase addClipAction = new JsonActionBase(MovieCommand.AddBackVedioClip, audioContent.ClipData);
            actions.Add(addClipAction);

            JsonActionBase addTransAction = new JsonActionBase(MovieCommand.AddImageTransition, audioContent.TranContent);
            actions.Add(addTransAction);
            #endregion

            return actions;
        }

        private TimeLineItemControl AddAudio(SeparationAudioClipContent content, int index, TimeLineItemControl mItem)
        {
            // Creates the lane control for a record; mItem.ID is stored as ParentID so
            // UpdateMediaVideo can find the media clip again.
            MediaVideoItem audioItem = new MediaVideoItem();
            audioItem.Tag = content;
            audioItem.Title = content.ClipData.RawModel.DisplayName;
            audioItem.DataContext = content.ClipData.RawModel;
            audioItem.Title = content.ClipData.RawModel.DisplayName;

            audioItem.ParentID = mItem.ID;
            audioItem.UnitSize = parentPanel.UnitSize;
            audioItem.StartTime = content.ClipIn + mItem.StartTime;//进入剪辑源文件开始点 + 前待后的长度
            // The length counts both ends of the inclusive range: In 10 and Out 99 give Maximum
            // 90, which also becomes EndTick, and Duration is EndTick minus the new item's
            // StartTick.
            audioItem.Maximum = int.Parse(content.ClipData.Out) - int.Parse(content.ClipData.In) + 1;
            audioItem.EndTick = audioItem.Maximum;
            audioItem.Duration = audioItem.EndTick - audioItem.StartTick;
            audioItem.VideoImagePath = content.ClipData.RawModel.BarFile;

            parentPanel.InsertItem(index, audioItem);
            return audioItem;
        }
        #endregion



        #region 删除视频

        /// <summary>
        /// 删除视频
        /// </summary>
        /// <param name="itemList"></param>
        public void DeleteVideoList(List<TimeLineItemControl> itemList)
        {
            // Null or empty lists are ignored.
            if (itemList != null && itemList.Count > 0)
            {
                foreach (var item in itemList)
                {
                    DeleteVideo(item);
                }
            }
        }

        private void DeleteVideo(TimeLineItemControl item)
        {
            var content = item.Tag as SeparationAudioClipContent;
            // Items whose Tag is not a SeparationAudioClipContent are skipped, as is every item
            // when no parent panel is set.
            if (content != null)
            {
                if (this.parentPanel == null)
                {
                    return;
                }
                // The control leaves the panel and the selection before the delete command is
                // built from it, and a null command is simply not registered.
                this.parentPanel.Remove(item);

                this.parentPanel.GetTimeLinePanel().SelectionService.RemoveFromSelection(item);

                MediaVideoUpdate videoUpdate = new MediaVideoUpdate(timeLinePanel);
                CommandModel commAdd = videoUpdate.GetDeleteCommand(item);
                if (commAdd != null)
                {
                    CommandFactory.Instance.AddCommand(commAdd);
                }
            }
        }

        #endregion

        #region 音频


        #region 视频更新

        /// <summary>
        /// 视频更新
        /// </summary>
        public void UpdateVideo()
        {
            // Each call uses a new MediaVideoUpdate over the timeline panel.
            MediaVideoUpdate videoUpdate = new MediaVideoUpdate(timeLinePanel);
            videoUpdate.UpdateVideo();
        }

        #endregion

        #region 视频裁剪

        /// <summary>
        /// changed is passed by reference to MediaVideoTrim, which may alter it; the returned value
        /// is that possibly adjusted pixel change, and a command is registered only when one is
        /// produced.
        /// </summary>
        public double Trim(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            double changedPX = changed;
            MediaVideoTrim videoTrim = new MediaVideoTrim();
            CommandModel commandUpdate = videoTrim.Trim(itemControl, alignment, ref changedPX);
            if (commandUpdate != null)
            {
                CommandFactory.Instance.AddCommand(commandUpdate);
            }
            return changedPX;
        }

        #endregion

        #region 单剪辑更新
        public void UpdateMediaVideo(TimeLineItemControl itemControl)
        {
            MediaPanel mediaPanel = this.timeLinePanel.GetMediaPanel();
            TimeLineItemControl backVideo = mediaPanel.GetMediaItemByID(itemControl.ParentID);
            // The item's Tag must be an AudioClipContent; its raw model's In point is the source
            // offset for the item's ticks.
            var audioContent = itemControl.Tag as AudioClipContent;
            // StartTick is added to the raw model's In point to get the first source frame. If trimming
            // pushes this below zero, the range is shifted rather than cut, so its length stays
            // the same. For example, a start of -5 and an end of 95 become 0 and 100.
            int startIndex = audioContent.ClipData.RawModel.In + (int)itemControl.StartTick;
            // The end is inclusive, hence the -1: with In 0, StartTick 10 and EndTick 90, frames
            // 10 to 89 are used.
            int endIndex = (int)itemControl.EndTick + audioContent.ClipData.RawModel.In - 1;
            if (startIndex < 0)
            {
                endIndex -= startIndex;
                startIndex = 0;
            }
            MediaVideoUpdate videoUpdate = new MediaVideoUpdate(timeLinePanel);
            CommandModel updateCommand = videoUpdate.GetOneUpdateCommand(itemControl, startIndex, endIndex);
            if (updateCommand != null)
            {
                CommandFactory.Instance.AddCommand(updateCommand);
            }

            //更新时间线时间

            timeLinePanel.Seek(startIndex, true);
        }
        #endregion

        public void GetAudioImage(MediaVideoItem itemControl)
        {
            // Requests an image for the clip's In to Out frame range from AudioCache, coloured
            // with the MediaVideoBrush application resource.
            var content = (itemControl.Tag as AudioClipContent).ClipData;
            MaterialModel mater = content.RawModel;
            var brush = Application.Current.FindResource("MediaVideoBrush") as SolidColorBrush;

            int In = int.Parse(content.In);
            int Out = int.Parse(content.Out);
            AudioCache.Instance.GetAudioImage(content.ID, mater.ID, mater.PreviewPath, In, Out, brush,
                              (img) =>
                              {
                                  // The callback goes through the item's Dispatcher because WPF
                                  // controls may only be changed on the thread that owns them.
                                  itemControl.Dispatcher.BeginInvoke(new Action(() =>
                                  {
                                      itemControl.VideoImagePath = img;
                                  }));
                              });
        }

        /// <summary>
        /// 音频音量调节
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="isVolum"></param>
        public void ControlAudioVolum(TimeLineItemControl itemControl, bool isVolum)
        {
            var tempContent = itemControl.Tag as SeparationAudioClipContent;
            MediaVideoUpdate updater = new MediaVideoUpdate(timeLinePanel);
            // isVolum is passed unchanged to MediaVideoUpdate, which builds the command; nothing
            // is registered when it returns null.
            CommandModel comm = updater.GetAudioAddCommand(itemControl, isVolum);

            if (comm != null)
            {
                CommandFactory.Instance.AddCommand(comm);
            }

        }

        /// <summary>
        /// 增加音量过滤器
        /// </summary>
        /// <param name="clipContent"></param>
        /// <param name="gain"></param>
        private void StartAudio(AddClipContent clipContent, int gain)
        {
            MaterialModel mater = clipContent.RawModel;
            // Works only for clips present in the _SeparationAudios log; otherwise nothing
            // changes.
            var audioContent = operatorManage.OptData.Logs._SeparationAudios.FirstOrDefault(a => a.ClipData.ID == clipContent.ID);
            if (audioContent == null)
            {
                return;
            }
            List<IAction> actions = new List<IAction>();
            //把音量还原到默认音量 0DB 上
            var volumContent = audioContent.ClipData.EffectIds.FirstOrDefault(a => a.RawModel._Type == SelneTro.Models.MaterialType.Filter);
            // Only the first filter-type effect on the clip is removed, and only when it is also
            // in the _filters log; it is dropped from both lists and a DelFilter action is queued
            // ahead of the new filter.
            if (volumContent != null)
            {
                var temp = operatorManage.OptData.Logs._filters.FirstOrDefault(a => a.ID == volumContent.ID);
                if (temp != null)
                {
                    DeleteFilterContent delVolumContent = new DeleteFilterContent()
                    {
                        TrackID = temp.TrackID,
                        Index = temp.Index,
                        FilterID = temp.ID
                    };
                    JsonActionBase deleteVolum = new JsonActionBase(MovieCommand.DelFilter, delVolumContent);
                    actions.Add(deleteVolum);
                    operatorManage.OptData.Logs._filters.Remove(temp);
                    audioContent.ClipData.EffectIds.Remove(volumContent);
                }

            }

            int start = int.Parse(clipContent.BlankLength);

            // Filter bounds are the clip's In and Out shifted by its timeline start: BlankLength
            // 50, In 10 and Out 99 give a filter from 60 to 149, while BeginTime and EndTime keep
            // the unshifted 10 and 99.
            int inVal = start + int.Parse(clipContent.In);
            int outEnd = start + int.Parse(clipContent.Out);
            Dictionary<object, object> property = new Dictionary<object, object>();
            property.Add("gain", gain.ToString());
            property.Add("window", "75");
            property.Add("max_gain", "20dB");
            property.Add("mlt_service", "volume");
            AddFilterContent content = new AddFilterContent()
            {

                In = inVal.ToString(),
                Out = outEnd.ToString(),
                Title = "volume",
                TrackID = audioContent.ClipData.TrackID,
                Property = property,
                Index = -1,
                BeginTime = int.Parse(clipContent.In),
                EndTime = int.Parse(clipContent.Out),
                RawModel = mater,
                ParentID = clipContent.EffectIds.Count.ToString()

            };
            // ParentID above is the effect count before this filter is added. The delete and add
            // actions share one CommandModel, so they are registered as a single command, and the
            // logs are updated only afterwards.
            JsonActionBase add = new JsonActionBase(MovieCommand.AddFilter, content);
            actions.Add(add);
            CommandModel commandAdd = new CommandModel();
            commandAdd.Add(actions);
            CommandFactory.Instance.AddCommand(commandAdd);

            operatorManage.OptData.Logs._filters.Add(content);
            audioContent.ClipData.EffectIds.Add(content);
        }
        #endregion

        #region 视频分割 合并 删除

        /// <summary>
        /// 剪辑分割
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="currentTime"></param>
        public TimeLineItemControl SplitMediaVideo(TimeLineItemControl itemControl, double currentTime)
        {
            MediaVideoSplit mediaVideoSplit = new MediaVideoSplit();
            // Splits at currentTime and returns the new control produced by MediaVideoSplit.
            var newItemComtrol = mediaVideoSplit.Split(itemControl, currentTime);
            return newItemComtrol;
        }

        /// <summary>
        /// 剪辑分割
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="newItem"></param>
        /// <param name="currentTime"></param>
        public void SplitMediaVideo(TimeLineItemControl itemControl, TimeLineItemControl newItem, double currentTime)
        {
            MediaVideoSplit mediaVideo = new MediaVideoSplit();
            // This overload splits into a control supplied by the caller, and the result of Split
            // is not returned.
            var newItemComtrol = mediaVideo.Split(itemControl, newItem, currentTime);
        }

        public void MergeMediaVideo(TimeLineItemControl itemControl, TimeLineItemControl newItem)
        {
            MediaVideoSplit mediaVideo = new MediaVideoSplit();
            // Hands both controls to MediaVideoSplit.Merge; no command is registered in this
            // method.
            mediaVideo.Merge(itemControl, newItem);
        }
        #endregion
    }
}
