/*
 * Adds, restores and deletes audio clips on one timeline track panel, keeping the on-panel items,
 * the operator's clip and transition log lists, and the command history in step. New materials go
 * through AddVideoList and AddVideo, which fit each clip into the gap between its neighbours,
 * build clip and mix-transition content, log it, create the control through AddAudio and register
 * one command. Existing controls are reinserted with AddVideoItem, and logged content is rebuilt
 * with LoadAudioItem. DeleteVideoList removes items, registers a single command for them and
 * broadcasts material IDs that no longer appear on the panel. Each control's Tag holds its
 * AudioClipContent, which links it to the logged content.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.TimeLine.Unitity
{
    using System;
    using System.IO;

    using SelneTro.Bll.Services;
    using SelneTro.Common.Base;
    using SelneTro.Common.Utls;
    using SelneTro.Models;
    using SelneTro.Models.Interfaces;
    using SelneTro.Models.JsonModels;
    using SelneTro.Models.Model;
    using SelneTro.StoryTimeline.Extensions;
    using SelneTro.StoryTimeline.Manage;
    using SelneTro.StoryTimeline.Unitity;
    using SelneTro.StoryTimeline.Unitity.Speed;
    using SelneTro.StoryTimeline.TimeLine.Video;

    internal class VideoUnitity
    {
        /// <summary>
        /// All three references are resolved once in the constructor, so an instance stays bound to
        /// one track panel, its timeline and that timeline's operator.
        /// </summary>
        private TimeLinePanel timeLinePanel;
        private TimeLineItemPanel parentPanel;
        private OptManager optManager;
        public VideoUnitity(TimeLineItemPanel parentPanel)
        {
            this.parentPanel = parentPanel;
            this.timeLinePanel = this.parentPanel.GetTimeLinePanel();
            this.optManager = this.timeLinePanel.Operator;
        }
        /// <summary>
        /// This is a lazy iterator: nothing is added until the result is enumerated, and
        /// enumerating it twice adds the materials twice. The index advances for every material,
        /// including ones skipped because their gap was too small.
        /// </summary>
        public IEnumerable<TimeLineItemControl> AddVideoList(List<MaterialModel> dataList, int index)
        {
            if (dataList != null)
            {
                var startIndex = index;
                foreach (var item in dataList)
                {
                    var addItem = AddVideo(item, startIndex);
                    if (addItem != null)
                    {
                        yield return addItem;
                    }

                    startIndex++;
                }
            }
        }
        /// <summary>
        /// Reinserts existing controls in order from index, then recomputes start times for the
        /// whole panel once, after all inserts.
        /// </summary>
        public void AddVideoList(List<TimeLineItemControl> itemList, int index)
        {
            if (itemList!=null)
            {
                var startIndex = index;
                foreach (var item in itemList)
                {
                    AddVideoItem(item, startIndex);
                    startIndex++;
                }

                parentPanel.UpdateAllStartTime();
            }
        }
        private void AddVideoItem(TimeLineItemControl item, int index)
        {
            // Every item must carry an AudioClipContent Tag; with any other Tag, data is null and
            // the next line throws.
            var data = item.Tag as AudioClipContent;
            CommandModel command = new VideoUpdate(timeLinePanel).GetAddCommand(data.ClipData, data.TranContent);
            parentPanel.InsertItem(index, item);
            (optManager.OptData.Logs._Audios).Add(data);
            ((List<AddTransitionContent>)optManager.OptData.Logs._transitions).Add(data.TranContent);


            // Update entries for the insertion point are merged into the add command, so both are
            // registered as one command.
            var update = new VideoUpdate(timeLinePanel);
            CommandModel updateCommand = update.GetBackUpdateCommand(item, index);
            if (updateCommand != null && updateCommand.JsonContentList.Count > 0)
            {
                command.Add(updateCommand.JsonContentList);
            }
            SingletonBase<CommandFactory>.Instance.AddCommand(command);

            // Listeners keyed on VideoPositionChange1 receive the raw material ID of the inserted
            // clip.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new List<string> { data.ClipData.RawModel.ID }, Models.Model.EnumType.MessageTokenType.VideoPositionChange1);
        }

        private TimeLineItemControl AddVideo(MaterialModel data, int index)
        {
            // Any open edit is closed synchronously before positions are read.
            MessengerHelper.SendSyn(Extensions.TimeLineTokenType.CloseEdit, true);
            // Without a following item, the clip may extend up to the timeline's maximum time.
            var maxLength = this.parentPanel.GetTimeLinePanel().GetMaxTime();
            double preOutTime = 0;
            if (index > 0)
            {
                // The new clip starts where the previous item ends; a non-VideoItem in that slot
                // leaves the start at 0.
                var pre = this.parentPanel.Children[index - 1] as TimeLine.Video.VideoItem;
                if (pre != null)
                {
                    preOutTime = pre.StartTime + pre.Duration;
                }
            }

            // An item already at index will follow the new clip, so its start time becomes the
            // upper bound unless it is 0.
            if (this.parentPanel.Children.Count > index)
            {
                var next = 0.0;
                var curItem = this.parentPanel.Children[index] as TimeLine.Video.VideoItem;
                if (curItem != null)
                {
                    next = curItem.StartTime;
                }

                if (next != 0)
                {
                    maxLength = next;
                }
            }

            // Example: previous end 100 and next start 101 give a gap of 1, so nothing is added
            // and null is returned.
            if (maxLength - preOutTime <= 1)
            {
                return null;
            }

            SingletonBase<UserOperateDataService>.Instance.MeterialOperate(Models.Model.UserOperateLogType.MeterialUse, data.DisplayName, OperateCommand.Add, "Use Music:" + data.DisplayName);

            // Example: previous end 100, next start 400 and FpsLength 250 give a gap of 300,
            // capped to maxTime 250.
            var maxTime = (int)(maxLength - preOutTime);
            if (maxTime > data.FpsLength)
            {
                maxTime = data.FpsLength;
            }


            AddClipContent content = this.CreateClipContent(data, index, (int)preOutTime, maxTime);
            // The transition gets maxTime - 1, so with In 0, start 100 and maxTime 250 its Out is
            // 0 + 249 + 100 = 349.
            AddTransitionContent transition = this.CreateTransition(data, (int)preOutTime, maxTime - 1);
            // The content is added to both log lists before the control exists, so the logs
            // already include it when AddAudio inserts the item.
            AudioClipContent audioClipContent = new AudioClipContent
            {
                ClipData = content,
                TranContent = transition
            };
            (this.optManager.OptData.Logs._Audios).Add(audioClipContent);
            ((List<AddTransitionContent>)this.optManager.OptData.Logs._transitions).Add(transition);

            CommandModel command = new VideoUpdate(this.timeLinePanel).GetAddCommand(audioClipContent.ClipData, audioClipContent.TranContent);
            var id = data.ID;

            var thumPath = string.Format("{0}\\ThumbCache\\temp_{1}.bmp", PathUtils.CachePath, id);

            TimeLineItemControl res = null;
            
            // Both branches build the item the same way; only an existing cached bitmap is
            // assigned as BarFile.
            if (File.Exists(thumPath))
            {
                content.RawModel.BarFile = thumPath;
                // The whole gap is passed, and AddAudio caps Duration to the clip's In..Out
                // length, 250 in the example above.
                res = this.AddAudio(audioClipContent, (int)(maxLength - preOutTime), index);
            }
            else
            {
                res = this.AddAudio(audioClipContent, (int)(maxLength - preOutTime), index);
            }

            var update = new VideoUpdate(timeLinePanel);
            CommandModel updateCommand = update.GetBackUpdateCommand(res, index);
            if (updateCommand != null && updateCommand.JsonContentList.Count > 0)
            {
                command.Add(updateCommand.JsonContentList);
            }
            SingletonBase<CommandFactory>.Instance.AddCommand(command);
            
            return res;
        }

        #region 撤销除视频的操作
        /// <summary>
        /// Rebuilds a control from already-logged content without creating commands or log entries.
        /// Unlike AddVideo it ignores the following item and passes the full timeline maximum, so
        /// the stored In and Out decide the duration.
        /// </summary>
        public void LoadAudioItem(AudioClipContent audioClipContent, int index)
        {
            var maxLength = this.parentPanel.GetTimeLinePanel().GetMaxTime();
            double preOutTime = 0;
            if (index > 0)
            {
                var pre = this.parentPanel.Children[index - 1] as TimeLine.Video.VideoItem;
                if (pre != null)
                {
                    preOutTime = pre.StartTime + pre.Duration;
                }
            }

            if (maxLength - preOutTime <= 1)
            {
                return;
            }


            AddClipContent content = audioClipContent.ClipData;
            var id = content.RawModel.ID;

            var thumPath = string.Format("{0}\\ThumbCache\\temp_{1}.bmp", PathUtils.CachePath, id);

            TimeLineItemControl res = null;

            if (File.Exists(thumPath))
            {
                content.RawModel.BarFile = thumPath;
                res = this.AddAudio(audioClipContent, (int)(maxLength), index);
            }
            else
            {
                res = this.AddAudio(audioClipContent, (int)(maxLength), index);
                // Without a cached thumbnail, the timeline is also seeked to the clip's In value.
                this.parentPanel.GetTimeLinePanel().Seek(int.Parse(content.In), true);
            }

            if (res != null)
            {
                // Reverse and timewarp speed are read back from the Resource string so that the
                // rebuilt control matches the stored clip.
                var ai = res as VideoItem;
                if (ai != null)
                {
                    var clipData = audioClipContent.ClipData;
                    ai.ApplyReverseEffect = SpeedUtil.GetIsReverse(clipData.Resource);

                    var dataContext = ai.DataContext as VideoViewModel;
                    if (dataContext != null)
                    {
                        if (clipData.MltService == "timewarp")
                        {
                            dataContext.SpeedValue = SpeedUtil.GetSpeedParam(clipData.Resource);
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Out is inclusive. Example: In 0 and maxTime 250 give Out 249, but a positive Width of
        /// 200 clamps it to Out 199. BlankLength stores the clip's start position on the track.
        /// </summary>
        private AddClipContent CreateClipContent(MaterialModel data, int index, int preOutTime, int maxTime)
        {
            var outValue = data.In + maxTime;
            if (data.Width > 0 && outValue > data.Width)
            {
                outValue = data.Width;
            }
            return new AddClipContent()
            {
                In = data.In.ToString(),
                Out = (outValue - 1).ToString(),
                Title = data.EffectName,
                Type = Models.Model.EnumType.ClipType.Audio.ToString(),
                MltService = "avformat",
                Resource = data.PreviewPath,
                TrackID = "AudioTrack0",
                BlankLength = preOutTime.ToString(),
                Index = index,
                RawModel = data
            };
        }
        
        /// <summary>
        /// Builds a mix transition between Track0 and AudioTrack0 that spans from the clip's start
        /// position to data.In + maxTime + blankLength.
        /// </summary>
        private AddTransitionContent CreateTransition(MaterialModel data, int blankLength, int maxTime)
        {
            Dictionary<object, object> pro = new Dictionary<object, object>();
            pro.Add("start", "1");
            pro.Add("sum", "1");
            pro.Add("end", "1");

            var transition = new AddTransitionContent() 
            {
                ID = Guid.NewGuid().ToString("n"),
                In = blankLength.ToString(),
                Out = (data.In + maxTime + blankLength).ToString(),
                Index_A = 0,
                Index_B = 0,
                TrackID_A = "Track0",
                TrackID_B = "AudioTrack0",
                TrackType = Models.Model.EnumType.TransitionCategory.AddAudio,
                Property = pro,
                Title = "mix"
            };
            return transition;
        }

        /// <summary>
        /// 获取添加视频的相关命令参数
        /// </summary>
        private List<IAction> GetAudioActions(AudioClipContent audioContent)
        {
            // The clip is appended before its transition is added.
            List<IAction> actions = new List<IAction>();
            JsonActionBase action = new JsonActionBase(MovieCommand.AppendNewClip, audioContent.ClipData);
            actions.Add(action);

            JsonActionBase action1 = new JsonActionBase(MovieCommand.AddTransition, audioContent.TranContent);
            actions.Add(action1);

            return actions;
        }
        
        public TimeLineItemControl AddAudio(AudioClipContent content, int maxTime, int index)
        {
            // The Tag links the control back to its content; the delete and reinsert paths rely on
            // it.
            VideoItem res = new VideoItem() { Tag = content};
            res.Title = content.ClipData.RawModel.DisplayName;
            res.Title = content.ClipData.RawModel.DisplayName;
            // Maximum is the material length remaining after In.
            res.Maximum = content.ClipData.RawModel.FpsLength - content.ClipData.RawModel.In;
            // Both ends are inclusive, so In 0 and Out 249 give 250 ticks.
            res.EndTick = int.Parse(content.ClipData.Out) - int.Parse(content.ClipData.In) + 1;
            res.StartTime = int.Parse(content.ClipData.BlankLength);

            // When In or Out is empty, the track length falls back to double.MaxValue, so maxTime
            // alone decides Duration.
            double trackDuration = double.MaxValue;
            if (!string.IsNullOrEmpty(content.ClipData.In) && !string.IsNullOrEmpty(content.ClipData.Out))
            {
                trackDuration = double.Parse(content.ClipData.Out) - double.Parse(content.ClipData.In) + 1;
            }

            // Duration is the smaller of the allowed space and the clip length.
            res.Duration = maxTime > trackDuration ? trackDuration : maxTime;

            VideoViewModel vm = new VideoViewModel();
            vm.ImagePath = content.ClipData.RawModel.BarFile;
            res.DataContext = vm;

            this.parentPanel.InsertItem(index, res);

            
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new List<string> { content.ClipData.RawModel.ID }, Models.Model.EnumType.MessageTokenType.VideoPositionChange1);

            // The playhead is moved to the new item's start.
            this.timeLinePanel.Seek((int)res.StartTime, true);
            return res;
        }
        #region 删除视频的相关操作
        /// <summary>
        /// Deletes every item whose Tag is an AudioClipContent and registers one command that
        /// combines all their delete entries.
        /// </summary>
        public void DeleteVideoList(List<TimeLineItemControl> itemList)
        {
            if (itemList!=null && itemList.Count>0)
            {
                CommandModel list = new CommandModel();
                List<string> ids = new List<string>();
                foreach (TimeLineItemControl item in itemList)
                {
                    AudioClipContent tag = item.Tag as AudioClipContent;
                    if (tag != null)
                    {
                        var command = this.DeleteVideo(item);
                        if (command!=null)
                        {
                            list.Add(command.JsonContentList);
                            ids.Add(tag.ClipData.RawModel.ID);
                        }
                    }
                }

                if (list.JsonContentList.Count > 0)
                {
                    // The command is flagged as a batch delete when it holds more than one content
                    // entry.
                    list.IsBatchDelete = list.JsonContentList.Count > 1;
                    SingletonBase<CommandFactory>.Instance.AddCommand(list);
                }

                VideoUpdate videoUpdate = new VideoUpdate(this.timeLinePanel);


                videoUpdate.UpdateVideo();

                // IDs that still belong to an item on the panel are dropped, so the removal
                // message lists only materials with no clip left. Remove drops one occurrence per
                // remaining item.
                foreach (var item in this.parentPanel.Children)
                {
                    var tempItem = item as TimeLineItemControl;
                    if (tempItem!=null)
                    {
                        var tag = tempItem.Tag as AudioClipContent;
                        if (tag != null && ids.Contains(tag.ClipData.RawModel.ID))
                        {
                            ids.Remove(tag.ClipData.RawModel.ID);
                        }
                    }
                }


                if (ids.Count>0)
                {
                    MessengerHelper.Send(SelneTro.Models.Model.EnumType.MessageTokenType.VideoRemove1, ids);
                }

                
            }
            
        }

        private CommandModel DeleteVideo(TimeLineItemControl item)
        {
            // Returns null, with no change, when the Tag is not an AudioClipContent.
            AudioClipContent content = item.Tag as AudioClipContent;
            if (content != null)
            {
                // 需要上层容器存在
                if (this.parentPanel == null)
                {
                    return null;
                }

                // The item is removed from the panel and the selection before the delete command
                // is built from it.
                this.parentPanel.Remove(item);
                this.parentPanel.GetTimeLinePanel().SelectionService.RemoveFromSelection(item);

                CommandModel command = new VideoUpdate(this.timeLinePanel).GetDeleteCommand(item);
                (this.optManager.OptData.Logs._Audios).Remove(content);
                ((List<AddTransitionContent>)this.optManager.OptData.Logs._transitions).Remove(content.TranContent);
                
                return command;
            }

            return null;
        }
       

        #endregion
    }
}
