/*
 * Splits a separated-audio item on the timeline into two pieces at a chosen time, re-inserts a
 * previously split piece, and merges two pieces back into one. The first Split shortens the source
 * control to the offset, builds a new MaterialModel and clip/transition content for the tail,
 * inserts a new MediaVideoItem after the source in the same TimeLineItemPanel, and selects it.
 * Every path that changes the timeline collects JSON actions into one CommandModel and hands it to
 * the shared CommandFactory. New pieces are also registered in the panel operator's
 * _SeparationAudios log, which both insertion paths write to. Merge does the reverse by stretching
 * the first piece and removing the second.
 */
using System;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;
using System.Collections.Generic;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Common.Base;
using SelneTro.StoryTimeline.TimeLine.Video;
using SelneTro.StoryTimeline.Manage;
using SelneTro.Models.Model.EnumType;
using SelneTro.Common.Log4Net;

namespace SelneTro.StoryTimeline.Unitity
{

    /// <summary>
    /// 视频分离
    /// </summary>
    public sealed class MediaVideoSplit : UnitityLog, ISplit
    {
        /// <summary>
        /// 分割
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="currentTime"></param>
        public TimeLineItemControl Split(TimeLineItemControl itemControl, double currentTime)
        {
            // A null control or a Tag that is not SeparationAudioClipContent logs an error and
            // returns null before anything on the timeline is touched.
            if (itemControl == null)
            {
                Log(LogType.Error, "split timelineitemcontrol is empty.");
                return null;
            }
            var vpanel = itemControl.FindVisualParent<TimeLineItemPanel>();
            var timelinepanel = vpanel.GetTimeLinePanel();

            var content = itemControl.Tag as SeparationAudioClipContent;
            if (content == null)
            {
                Log(LogType.Error, string.Format("split timelineitemcontrol {0} is empty.", typeof(SeparationAudioClipContent).ToString()));
                return null;
            }

            CommandModel commandModel = new CommandModel();
            Log(LogType.Info, string.Format("start split {0}", itemControl.TimeLineItemType.ToString()));
            // Keeps the source's original end, in the unit used by ClipData, so it can be restored
            // if adding the tail piece fails.
            int srcOutTime = TimeConverter.GetOut((int)itemControl.EndTick);   //源 结束时间
            // The offset is relative to the item's own start: an item at StartTime 100 split at
            // 160 gives an offsetTime of 60.
            int offsetTime = (int)(currentTime - itemControl.StartTime);    //偏移量  = 当前时间点 - 元素开始时间

            //原视频
            int in1 = int.Parse(content.ClipData.In);
            int out1 = int.Parse(content.ClipData.Out);
            //新建一个分离后对象 
            MaterialModel newMModel = CreateMaterialModel(content, offsetTime);

            //更新原有的元素长度
            UpdateTimeLineItemControl(itemControl, offsetTime);
            //添加更新操作，命令
            CommandModel update_command = new MediaVideoUpdate(timelinepanel).GetOneUpdateCommand(itemControl, in1, in1 + offsetTime);
            if (update_command != null)
            {
                commandModel.Add(update_command.JsonContentList);
            }

            //获取背景层对象
            MediaItem mItem = timelinepanel.GetMediaPanel().GetMediaItemByID(itemControl.ParentID);
            // The tail piece goes directly after the source in the panel's child order.
            int index = vpanel.Children.IndexOf(itemControl) + 1;
          
            CommandModel commands = null;
            TimeLineItemControl tmpControl = AddSplitItem(newMModel, in1, itemControl, mItem, index,out commands);
            // On failure the source control is stretched back to srcOutTime, and null is returned
            // without recording any command.
            if (tmpControl == null || commands == null)
            {
                UpdateTimeLineItemControl(itemControl, srcOutTime);
                new MediaVideoUpdate(timelinepanel).GetUpdateCommand(itemControl);
                Log(LogType.Info, string.Format("end split {0} fail.", itemControl.TimeLineItemType.ToString()));
                return null;
            }

            //添加删除命令
            commandModel.Add(commands.JsonContentList);
            Log(LogType.Info, string.Format("end split {0}", itemControl.TimeLineItemType.ToString()));
            //保存操作命令
            if (commandModel.JsonContentList.Count > 0)
            {
                // The update and the add/transition actions are stored as one command, so they
                // form a single operation.
                SingletonBase<CommandFactory>.Instance.AddCommand(commandModel);
            }

            return tmpControl;
        }

        #region private
        /// <summary>
        /// 更新Timelineitemcontrol
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="outTime"></param>
        private void UpdateTimeLineItemControl(TimeLineItemControl itemControl, int outTime)
        {
            // Maximum and EndTick are both set to the new length, so the shortened piece cannot
            // later be trimmed past the split point. Duration is recomputed from StartTick.
            itemControl.Maximum = TimeConverter.GetFPSLength(outTime);
            itemControl.EndTick = TimeConverter.GetFPSLength(outTime);
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
        }

        /// <summary>
        /// 新建一个素材对象，复制一个声音出来
        /// </summary>
        /// <param name="mModel"></param>
        /// <param name="outTime"></param>
        private MaterialModel CreateMaterialModel(SeparationAudioClipContent content, int outTime)
        {
            // The new material starts where the kept part ends in source time (offset plus the old
            // In) and keeps the old Out as its length limit.
            MaterialModel srcModel = content.ClipData.RawModel;
            int prevIn = int.Parse(content.ClipData.In);
            int prevOut = int.Parse(content.ClipData.Out);

            MaterialModel tmpModel = new MaterialModel
            {
                In = TimeConverter.GetFPSLength(outTime + prevIn),
                Category = srcModel.Category,
                Duration = srcModel.Duration,
                EffectJson = srcModel.EffectJson,
                Fps = srcModel.Fps,
                FpsLength = TimeConverter.GetFPSLength(prevOut),
                ThumImagePath = srcModel.ThumImagePath,
                EffectName = srcModel.EffectName,
                Paths = srcModel.Paths,
                PreviewPath = srcModel.PreviewPath,
                _Type = srcModel._Type,
                PlayUrl = srcModel.PlayUrl,
            };
            // The cached audio of the source material is copied under the new material's ID, so
            // the tail piece has its own cache entry.
            SelneTro.StoryTimeline.TimeLine.Cache.AudioCache.Instance.Copy(srcModel.ID, tmpModel.ID);
            return tmpModel;
        }

        /// <summary>
        /// 创建素材
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        private AddClipContent CreateClipContent(MaterialModel data, int index, double startTime)
        {
            // Out is derived from the material's FpsLength through GetOut. BlankLength holds the
            // absolute timeline position where the clip starts.
            AddClipContent content = new AddClipContent
            {
                In = data.In.ToString(),
                Out = TimeConverter.GetOut(data.FpsLength).ToString(),
                Title = data.EffectName,
                Type = ClipType.commentary.ToString(),
                MltService = "avformat",
                Resource = data.PreviewPath,
                TrackID = "AudioTrack1",
                BlankLength = startTime.ToString(),
                Index = index
            };

            content.RawModel = data;
            return content;
        }

        /// <summary>
        /// 创建过渡
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private AddTransitionContent CreateTransition(MaterialModel data)
        {
            // Both the start and end properties of the mix are 0.5. In and Out here run over the
            // clip's own length and are shifted by the blank length in AddSplitItem.
            Dictionary<object, object> dicProperty = new Dictionary<object, object>();
            dicProperty.Add("start", "0.5");
            dicProperty.Add("end", "0.5");
            AddTransitionContent content = new AddTransitionContent()
            {
                ID = Guid.NewGuid().ToString("n"),
                In = "0",
                Out = data.FpsLength.ToString(),
                Index_A = 0,
                Index_B = 1,
                TrackID_A = "Track0",
                TrackID_B = "AudioTrack1",
                TrackType = TransitionCategory.Mix,
                Property = dicProperty,
                Title = "mix"
            };
            return content;
        }

        /// <summary>
        /// 将视频添加到时间线上
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private TimeLineItemControl AddSplitItem(MaterialModel data,
            double clipIn,
            TimeLineItemControl srcVideoItem,
            TimeLineItemControl mItem,
            int index,out CommandModel commandModel) 
        {

            SeparationAudioClipContent audioContent = srcVideoItem.Tag as SeparationAudioClipContent;
            // Position of the tail piece: the source's StartTime plus the ClipData length (Out
            // minus In) as read at this point, converted with GetFPSLength.
            int startTime = TimeConverter.GetFPSLength((int)srcVideoItem.StartTime + int.Parse(audioContent.ClipData.Out) - int.Parse(audioContent.ClipData.In));
            AddClipContent clipContent = CreateClipContent(data, index, startTime);
            AddTransitionContent tranContent = this.CreateTransition(data);

            int blanktime = int.Parse(clipContent.BlankLength);
            // Moves the transition window onto the timeline so that it lines up with where the
            // clip sits after its blank gap.
            tranContent.In = (int.Parse(clipContent.In) + blanktime).ToString();
            tranContent.Out = (int.Parse(clipContent.Out) + blanktime).ToString();

            //action
            AddClipContent prevContent = mItem.Tag as AddClipContent;

            SeparationAudioClipContent content = new SeparationAudioClipContent();
            content.RelationClipContentID = prevContent.ID;
            content.ClipData = clipContent;
            content.TranContent = tranContent;
            // ClipIn stores the tail's start relative to the parent media item, not absolutely.
            // RefreshMediaVideoLocation in the trim code rebuilds positions from this value.
            content.ClipIn = (int)(startTime - mItem.StartTime);

            TimeLineItemPanel vpanel = srcVideoItem.FindVisualParent<TimeLineItemPanel>();
            //获取panel
            TimeLinePanel panel = vpanel.GetTimeLinePanel();
            // Registering the content in _SeparationAudios happens before the control is inserted.
            panel.Operator.OptData.Logs._SeparationAudios.Add(content);

            //添加到panel上
            TimeLineItemControl tmpControl = AddAudio(vpanel, content, index, mItem);
            // 自动选中
            panel.SelectionService.AddToSelection(tmpControl);

            JsonActionBase addClip = new JsonActionBase(MovieCommand.AddClip, content.ClipData);
            JsonActionBase addTran = new JsonActionBase(MovieCommand.AddTransition, content.TranContent);

            commandModel = new CommandModel();
            commandModel.Add(addClip);
            commandModel.Add(addTran);
            // The out parameter carries the AddClip and AddTransition actions. The caller merges
            // them with the update action.
            return tmpControl;
        }

        /// <summary>
        /// 添加视频
        /// </summary>
        /// <param name="vPanel"></param>
        /// <param name="item"></param>
        /// <param name="index"></param>
        private TimeLineItemControl AddAudio(TimeLineItemPanel vPanel,SeparationAudioClipContent content, int index, TimeLineItemControl mItem)
        {
            MediaVideoItem aItem = new MediaVideoItem();

            aItem.Tag = content;
            aItem.Title = content.ClipData.RawModel.DisplayName;

            aItem.DataContext = content.ClipData.RawModel;

            aItem.Title = content.ClipData.RawModel.DisplayName;
            aItem.ParentID = mItem.ID;
            aItem.UnitSize = vPanel.UnitSize;
            // ClipIn plus the parent's StartTime gives back the absolute start computed in
            // AddSplitItem.
            aItem.StartTime = content.ClipIn + mItem.StartTime;
            // The control's length and trim limit both equal the clip's Out minus In, converted
            // with GetFPSLength.
            aItem.Maximum = TimeConverter.GetFPSLength(int.Parse(content.ClipData.Out) - int.Parse(content.ClipData.In));
            aItem.EndTick = aItem.Maximum;
            aItem.Duration = aItem.EndTick - aItem.StartTick;
            aItem.VideoImagePath = content.ClipData.RawModel.BarFile;
            vPanel.InsertItem(index, aItem);
            return aItem;
        }
        #endregion


        #region public

        /// <summary>
        /// 分割
        /// </summary>
        /// <param name="srcItemControl"></param>
        /// <param name="newItemControl"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public CommandModel Split(TimeLineItemControl srcItemControl, TimeLineItemControl newItemControl, double currentTime)
        {
            // Uses an existing second control instead of creating one. The source Tag must be a
            // SeparationAudioClipContent and both Tags must be AudioClipContent, or null is
            // returned.
            if (srcItemControl == null)
            {
                Log(LogType.Error, "split timelineitemcontrol is empty.");
                return null;
            }
            var content = srcItemControl.Tag as SeparationAudioClipContent;
            if (content == null)
            {
                Log(LogType.Error, string.Format("split timelineitemcontrol {0} is empty.", typeof(SeparationAudioClipContent).ToString()));
                return null;
            }

            Log(LogType.Info, string.Format("start split {0}", srcItemControl.TimeLineItemType.ToString()));
            var vpanel = srcItemControl.FindVisualParent<TimeLineItemPanel>();
            var timelinepanel = vpanel.GetTimeLinePanel();

            var srcContent = srcItemControl.Tag as AudioClipContent;
            if (srcContent == null)
                return null;
            var trgContent = newItemControl.Tag as AudioClipContent;
            if (trgContent == null)
                return null;
            // Same offset rule as the first Split: the split time minus the source's StartTime.
            int offsetTime = (int)(currentTime - srcItemControl.StartTime);    //偏移量  = 当前时间点 - 元素开始时间
                                                                                         //源视频
            int in1 = int.Parse(srcContent.ClipData.In);

            //更新原有的
            UpdateTimeLineItemControl(srcItemControl, offsetTime);
            //添加更新操作，命令
            CommandModel update_command = new MediaVideoUpdate(timelinepanel).GetOneUpdateCommand(srcItemControl, in1, offsetTime + in1);

            // 添加新加的
            newItemControl.StartTime = srcItemControl.StartTime + srcItemControl.Duration;
            //获取panel
            var videoPanel = srcItemControl.FindVisualParent<TimeLineItemPanel>();
            // The second control is inserted right after the source, and its StartTime is placed
            // at the source's new end.
            var position = videoPanel.Children.IndexOf(srcItemControl);

            var commands = AddVideoItem(videoPanel, newItemControl, position + 1);

            Log(LogType.Info, string.Format("end split {0}", srcItemControl.TimeLineItemType.ToString()));

            CommandModel modelCommand = new CommandModel();
            // Both command lists are dereferenced without checks, and the combined command is
            // stored whether or not it is empty.
            modelCommand.Add(update_command.JsonContentList);
            modelCommand.Add(commands.JsonContentList);

            //保存操作命令
            SingletonBase<CommandFactory>.Instance.AddCommand(modelCommand);

            return modelCommand;
        }

        /// <summary>
        /// 添加视频
        /// </summary>
        /// <param name="vPanel"></param>
        /// <param name="item"></param>
        /// <param name="index"></param>
        private CommandModel AddVideoItem(TimeLineItemPanel vPanel, TimeLineItemControl item, int index)
        {
            // The item's Tag must be a SeparationAudioClipContent carrying ClipData and
            // TranContent. These become the AddClip and AddTransition actions, in that order.
            SeparationAudioClipContent content = item.Tag as SeparationAudioClipContent;
            JsonActionBase addClip = new JsonActionBase(MovieCommand.AddClip, content.ClipData);
            JsonActionBase addTran = new JsonActionBase(MovieCommand.AddTransition, content.TranContent);

            var commandModel = new CommandModel();
            commandModel.Add(addClip);
            commandModel.Add(addTran);

            // 添加到cache
            vPanel.GetTimeLinePanel().Operator.OptData.Logs._SeparationAudios.Add(content);
            vPanel.InsertItem(index, item);
            return commandModel;
        }
        #endregion

        #region Merge
        /// <summary>
        /// Joins two pieces by stretching the first control over both and removing the second. Both
        /// Tags must be AudioClipContent, or nothing happens.
        /// </summary>
        public void Merge(TimeLineItemControl itemControl,TimeLineItemControl newItem)
        {
            AudioClipContent srcContent = itemControl.Tag as AudioClipContent;
            AudioClipContent trgContent = newItem.Tag as AudioClipContent;

            if (srcContent == null || trgContent == null) return;
            var itemPanel = itemControl.FindVisualParent<TimeLineItemPanel>();
            TimeLinePanel panel = itemPanel.GetTimeLinePanel();

            // The merged length spans from the first piece's In to the second piece's Out. With In
            // 20 and Out 140 the first piece becomes 120 long.
            int srcDuration = int.Parse(trgContent.ClipData.Out) - int.Parse(srcContent.ClipData.In);

            int offsetTime = srcDuration;
                                             //源视频
            int in1 = int.Parse(srcContent.ClipData.In);
            //更新原有的
            UpdateTimeLineItemControl(itemControl, offsetTime);
            //添加更新操作，命令
            var updateCommand = new MediaVideoUpdate(panel);
            CommandModel commandModel = updateCommand.GetOneUpdateCommand(itemControl, in1, offsetTime + in1);

            // The second control is removed and the delete action is added only when an update
            // command is produced. Otherwise only the first control's length has changed.
            if (commandModel != null)
            {
                panel.Seek(in1, true);
                itemPanel.Children.Remove(newItem);
                panel.SelectionService.RemoveFromSelection(newItem);
                // Start times of all children are recalculated after the removal, so the remaining
                // items close up.
                itemPanel.UpdateAllStartTime(); 
                //添加删除命令
                var deleteCommands = updateCommand.GetDeleteCommand(newItem);
                if (deleteCommands != null)
                {
                    commandModel.Add(deleteCommands.JsonContentList);
                }
                //保存操作命令
                SingletonBase<CommandFactory>.Instance.AddCommand(commandModel);
            }
        }
        #endregion
    }
}
