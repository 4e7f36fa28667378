/*
 * Turns edits on the media track into CommandModel batches of clip and filter actions. The same
 * calls keep the clip and filter models and the project logs in step with those actions; the logs
 * are the _videos, _filters and _transitions lists under timeLinePanel.Operator.OptData.Logs. Clip
 * data travels on each item control's Tag as an AddClipContent, whose EffectIds hold its attached
 * filters. Methods here only build and return commands, and the caller submits them. Several
 * builders nest: adding an effect or deleting a clip first gathers the delete-filter actions from
 * GetEffectDeleteCommand, and each per-clip refresh first re-aligns transitions.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ProjectManagementModel;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.Unitity
{
    /// <summary>
    /// 媒体图层刷新
    /// </summary>
    public class MediaUpdate : UnitityLog
    {
        /// <summary>
        /// Owning timeline: its media panel supplies the items to refresh, and its
        /// Operator.OptData.Logs holds the project lists these methods edit.
        /// </summary>
        private TimeLinePanel timeLinePanel;
        public MediaUpdate(TimeLinePanel timeLinePanel)
        {
            this.timeLinePanel = timeLinePanel;
        }

        #region command

        /// <summary>
        /// 获得所有媒体刷新命令
        /// </summary>
        /// <returns></returns>
        public CommandModel GetMediaUpdateCommand()
        {
            // Starting at child 0 covers every media item on the panel.
            return GetMediaUpdateCommand(0);
        }

        /// <summary>
        /// 获得所有媒体刷新命令
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public CommandModel GetMediaUpdateCommand(int index)
        {

            TimeLineItemPanel itemPanel = timeLinePanel.GetMediaPanel();
            if (itemPanel == null)
            {
                // With no media panel, callers get null rather than an empty command.
                return null;
            }
            CommandModel cmdModel = new CommandModel();
            int count = itemPanel.Children.Count;
            // Children before index are skipped; if index is at or past the count, the loop does
            // nothing and an empty CommandModel is returned.
            for (var i = index; i < count; i++)
            {
                MediaItem mediaItem = itemPanel.Children[i] as MediaItem;
                if (mediaItem != null)
                {
                    // Only items flagged ContainElement that carry a clip model contribute, and
                    // each item's actions are appended in child order.
                    if (mediaItem.ContainElement)
                    {
                        var command = GetOneUpdateCommand(mediaItem);
                        if (command != null)
                        {
                            cmdModel.Add(command.JsonContentList);
                        }
                    }
                }
            }
            return cmdModel;
        }
        /// <summary>
        /// Re-aligns every logged transition that touches the clip to the clip's current Index. As
        /// first clip (ClipAID) the transition spans Index and Index+1; as second clip (ClipBID) it
        /// spans Index-1 and Index. A clip now at 4 gives 4/5 for a transition it starts and 3/4
        /// for one it ends. The transition objects are changed in place and no command is produced.
        /// </summary>
        private void UpdateTransition(AddClipContent clipContent)
        {
            TrackTransitions transitions = timeLinePanel.Operator.OptData.Logs._transitions;
            if (transitions != null && transitions.Count > 0)
            {
                foreach (AddTransitionContent content in transitions)
                {
                    if (content.ClipAID == clipContent.ID)
                    {
                        content.Index_A = clipContent.Index;
                        content.Index_B = clipContent.Index + 1;
                    }
                    else if (content.ClipBID == clipContent.ID)
                    {
                        content.Index_A = clipContent.Index - 1;
                        content.Index_B = clipContent.Index;
                    }
                }
            }
        }
        /// <summary>
        /// 获得一个媒体刷新命令
        /// </summary>
        /// <param name="itemControl"></param>
        /// <returns></returns>
        public CommandModel GetOneUpdateCommand(TimeLineItemControl itemControl)
        {
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null) { return null; }
            // Transitions are re-indexed before the filter actions are built, so the log matches
            // the clip's present index.
            UpdateTransition(clipContent);
            // In and Out are stored as strings; int.Parse throws FormatException if either is not
            // a whole number.
            int startIn = int.Parse(clipContent.In);
            int endOut = int.Parse(clipContent.Out);
            int clipStartTime = (int)itemControl.StartTime;
            // Timeline end is start plus the clip's used length: StartTime 100 with In 20 and Out
            // 70 gives 100 + 50 = 150.
            int clipEndTime = clipStartTime + (endOut - startIn);

            CommandModel cmdModel = new CommandModel();

            foreach (AddFilterContent content in clipContent.EffectIds)
            {
                //更新音量图层
                if (content.Title == "volume")
                {
                    // The volume filter is timed by timeline position rather than by the clip's
                    // own In/Out, and it is altered in place instead of being re-added.
                    content.In = clipStartTime.ToString();
                    content.Out = clipEndTime.ToString();
                    content.BeginTime = clipStartTime;
                    content.EndTime = clipEndTime;
                    cmdModel.Add(MovieCommand.ALTER_FILTER, content);
                }
                else
                {
                    // Filters and simple masks follow the clip's In, Out and Index; any other
                    // effect type is left untouched and produces no action.
                    if (content.RawModel._Type == MaterialType.filter || content.RawModel._Type == MaterialType.mask_simple)
                    {
                        var oldIndex = content.Index;

                        content.In = clipContent.In;
                        content.Out = clipContent.Out;
                        content.Index = clipContent.Index;
                        content.BeginTime = clipStartTime;
                        content.EndTime = clipEndTime;
                        if (oldIndex != -1)
                        {
                            oldIndex = content.Index;
                        }
                        DeleteFilterContent deleteFilter = new DeleteFilterContent()
                        {
                            FilterID = content.ID,
                            Index = oldIndex,
                            TrackID = content.TrackID
                        };
                        // The delete is queued before the add, so the filter with this ID is first
                        // taken off and then applied again with the new timing.
                        cmdModel.Add(MovieCommand.DELETE_FILTER, deleteFilter);
                        cmdModel.Add(MovieCommand.ADD_FILTER, content);
                    }
                }
            }
            return cmdModel;
        }

        /// <summary>
        /// 获得移动素材命令
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="oldIndex"></param>
        /// <param name="newIndex"></param>
        /// <returns></returns>
        public CommandModel GetMoveCommand(TimeLineItemControl itemControl, int oldIndex, int newIndex)
        {
            AddClipContent clipContent = itemControl.Tag as AddClipContent;

            //是因为ButtonPanel和media video都要刷index，所以需要除以2
            int oldTrackIndex = oldIndex / 2;
            int newTrackIndex = newIndex / 2;
            // The alter action carries both positions, so the clip can be moved from IndexOld to
            // Index; a move from panel position 6 to 2 becomes track 3 to track 1.
            AlertClip alertClip = new AlertClip()
            {
                ID = clipContent.ID,
                In = clipContent.In,
                Out = clipContent.Out,
                Title = clipContent.Title,
                Type = clipContent.Type,
                MltService = clipContent.MltService,
                Resource = clipContent.Resource,
                TrackID = clipContent.TrackID,
                Index = newTrackIndex,
                IndexOld = oldTrackIndex
            };
            // The model takes the new index at once, so later refreshes read it.
            clipContent.Index = newTrackIndex;

            CommandModel cmdModel = new CommandModel();
            cmdModel.Add(new JsonActionBase(MovieCommand.ALTER_CLIP, alertClip));

            //update json
            timeLinePanel.Operator.OptData.Logs._videos.RemoveAt(oldTrackIndex);
            // Insert runs after RemoveAt, so newTrackIndex counts positions in the shortened list.
            // Moving 1 to 3 in [a,b,c,d] gives [a,c,d] and then [a,c,d,b].
            timeLinePanel.Operator.OptData.Logs._videos.Insert(newTrackIndex, clipContent);
            // Clips between the two positions have shifted by one, so effect actions are requested
            // from ClipHelper for the span bounded by the lower and higher index; moving 3 to 1
            // gives the bounds 1 and 3.
            var minT = oldTrackIndex > newTrackIndex ? newTrackIndex : oldTrackIndex;
            var maxT = oldTrackIndex > newTrackIndex ? oldTrackIndex : newTrackIndex;
            List<IAction> mulCliplist = ClipHelper.GetMediaUpdateEffectAction(minT, maxT, timeLinePanel.Operator.OptData);
            // ClipHelper may return null, in which case only the alter action is returned.
            if (mulCliplist != null)
            {
                cmdModel.Add(mulCliplist);
            }
            return cmdModel;
        }

        /// <summary>
        /// 获得刷新素材命令
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="newIn"></param>
        /// <param name="newOut"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public CommandModel GetUpdateCommand(TimeLineItemControl itemControl, int newIn, int newOut, int index)
        {
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null) { return null; }
            // ToAlterClip builds the alter action from the new values, which are then written back
            // to the model so it matches what was sent.
            AlertClip alertClip = clipContent.ToAlterClip(newIn.ToString(), newOut.ToString(), index);

            clipContent.In = alertClip.In;
            clipContent.Out = alertClip.Out;
            clipContent.Index = alertClip.Index;
            CommandModel cmdModel = new CommandModel();
            cmdModel.Add(MovieCommand.ALTER_CLIP, alertClip);
            return cmdModel;
        }

        /// <summary>
        /// 获得添加命令
        /// </summary>
        /// <param name="clipContent"></param>
        public CommandModel GetAddCommand(AddClipContent clipContent)
        {
            // Only the action is built; the clip is not added to the _videos log here.
            JsonActionBase actionBase = new JsonActionBase(MovieCommand.ADD_CLIP, clipContent);
            CommandModel cmdModel = new CommandModel();
            cmdModel.Add(actionBase);
            return cmdModel;
        }

        /// <summary>
        /// 获得删除素材命令
        /// </summary>
        /// <param name="itemControl"></param>
        /// <returns></returns>
        public CommandModel GetDeleteCommand(TimeLineItemControl itemControl)
        {
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            CommandModel cmdModel = new CommandModel();
            //1.先删除素材的滤镜
            CommandModel effectCommand = GetEffectDeleteCommand(itemControl);
            // Null means the clip had no filter-type effect, so only the clip delete is sent.
            if (effectCommand != null)
            {
                cmdModel.Add(effectCommand.JsonContentList);
            }

            //2.再删除素材
            DeleteClipContent deleteClip = new DeleteClipContent()
            {
                ClipID = clipContent.ID,
                TrackID = clipContent.TrackID,
                Index = -1
            };
            JsonActionBase actionBase = new JsonActionBase(MovieCommand.DELETE_CLIP, deleteClip);
            cmdModel.Add(actionBase);
            return cmdModel;
        }

        /// <summary>
        /// Builds a clip model from a library item without registering it anywhere. Pictures use
        /// the freeimage service and other categories avformat. Out comes from TimeConverter.GetOut
        /// on the item's FpsLength, and the clip is placed on Track0 at the given index.
        /// </summary>
        public AddClipContent GetClipContent(MaterialModel data, int index)
        {
            string service = data.Category == MediaType.Pictures ? "freeimage" : "avformat";
            AddClipContent clip = new AddClipContent()
            {
                In = data.In.ToString(),
                Out = TimeConverter.GetOut(data.FpsLength).ToString(),
                Index = index,
                MltService = service,
                Resource = data.PreviewPath,
                Title = data.DisplayName,
                Type = ClipType._VIDEO.ToString(),
                TrackID = "Track0",
                RawModel = data
            };
            return clip;
        }
        /// <summary>
        /// 获得素材特效命令
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public CommandModel GetEffectAddCommand(TimeLineItemControl itemControl, MaterialModel data)
        {
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null) { return null; }
            // Returns null when the control carries no clip model; otherwise delegates to the
            // model overload.
            return GetEffectAddCommand(clipContent, data);
        }
        public CommandModel GetEffectAddCommand(AddClipContent clipContent, MaterialModel data)
        {
            // Existing filter-type effects are collected for removal before the new effect is
            // attached. The delete list therefore cannot include the effect added below, and
            // earlier filter-type effects are replaced by it.
            CommandModel deleteEffectCommand = GetEffectDeleteCommand(clipContent);
            // Begin and end times come from the clip's position among the logged videos, not from
            // its own In/Out.
            Tuple<int, int> startEndTick = ClipHelper.GetInOutInTrack(clipContent, timeLinePanel.Operator.OptData.Logs._videos);

            // The effect's parameters are copied into an object-keyed dictionary used as the
            // filter's Property.
            var dic = data.EffectJson.ToDictionary(a => (object)a.Key, a => (object)a.Value);

            AddFilterContent effectContent = new AddFilterContent()
            {
                In = clipContent.In,
                Out = clipContent.Out,
                Title = data.EffectName,
                TrackID = clipContent.TrackID,
                Property = dic,
                Index = clipContent.Index,
                BeginTime = startEndTick.Item1,//in
                EndTime = startEndTick.Item2,//out
                RawModel = data,
                ParentID = "0"
            };

            // The effect is recorded both on the clip and in the project filter log, the same two
            // lists GetEffectDeleteCommand removes from.
            clipContent.EffectIds.Add(effectContent);
            timeLinePanel.Operator.OptData.Logs._filters.Add(effectContent);

            CommandModel cmdModel = new CommandModel();
            // Deletes are placed ahead of the add, so the old filters go before the new one is
            // applied.
            if (deleteEffectCommand != null)
            {
                cmdModel.Add(deleteEffectCommand.JsonContentList);
            }
            cmdModel.Add(MovieCommand.ADD_FILTER, effectContent);
            return cmdModel;
        }
        /// <summary>
        /// 获得素材特效命令
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="filterContent"></param>
        /// <returns></returns>
        public CommandModel GetEffectAddCommand(TimeLineItemControl itemControl, AddFilterContent filterContent)
        {
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null) { return null; }
            //interval
            Tuple<int, int> interval = ClipHelper.GetInOutInTrack(clipContent, timeLinePanel.Operator.OptData.Logs._videos);
            // The supplied filter takes the clip's In, Out and Index; its BeginTime and EndTime
            // are left as the caller set them.
            filterContent.In = clipContent.In;
            filterContent.Out = clipContent.Out;
            filterContent.Index = clipContent.Index;

            // Built before the add, so the supplied filter is not itself deleted.
            CommandModel deleteEffectCommand = GetEffectDeleteCommand(itemControl);
            clipContent.EffectIds.Add(filterContent);
            timeLinePanel.Operator.OptData.Logs._filters.Add(filterContent);

            CommandModel cmdModel = new CommandModel();
            if (deleteEffectCommand != null)
            {
                cmdModel.Add(deleteEffectCommand.JsonContentList);
            }
            cmdModel.Add(MovieCommand.ADD_FILTER, filterContent);
            return cmdModel;
        }

        /// <summary>
        /// 移除素材特效命令
        /// </summary>
        /// <param name="itemControl"></param>
        /// <returns></returns>
        public CommandModel GetEffectDeleteCommand(TimeLineItemControl itemControl)
        {
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null) { return null; }
            return GetEffectDeleteCommand(clipContent);
        }

        /// <summary>
        /// 移除素材特效命令
        /// </summary>
        /// <param name="clipContent"></param>
        /// <returns></returns>
        public CommandModel GetEffectDeleteCommand(AddClipContent clipContent)
        {
            // Returning null when the clip has no filter-type effect lets callers skip an empty
            // delete batch.
            var effects = clipContent.EffectIds.FirstOrDefault(t => t.RawModel._Type == MaterialType.filter);
            if (effects == null)
                return null;
            CommandModel cmdModel = new CommandModel();
            List<AddFilterContent> effectContentList = new List<AddFilterContent>();
            // Each filter-type effect yields one DELETE_FILTER action keyed by its ID, track and
            // current index; effects of other material types stay on the clip.
            foreach (AddFilterContent filter in clipContent.EffectIds)
            {
                if (filter.RawModel._Type == MaterialType.filter)
                {
                    effectContentList.Add(filter);
                    DeleteFilterContent deleteFilter = new DeleteFilterContent()
                    {
                        FilterID = filter.ID,
                        TrackID = filter.TrackID,
                        Index = filter.Index
                    };
                    cmdModel.Add(MovieCommand.DELETE_FILTER, deleteFilter);
                }
            }
            // Removal happens after the loop because changing EffectIds while enumerating it would
            // throw; the clip list and the project filter log drop the same objects.
            clipContent.EffectIds.RemoveAll(t => effectContentList.Contains(t));
            timeLinePanel.Operator.OptData.Logs._filters.RemoveAll(t => effectContentList.Contains(t));
            return cmdModel;
        }

        /// <summary>
        /// Switches the clip between the audio-volume type and plain video. The alter action keeps
        /// the clip in place because Index and IndexOld are both its current index.
        /// </summary>
        private CommandModel GetAudioUpdateCommand(AddClipContent clipContent, bool isVolumn)
        {
            clipContent.Type = isVolumn ? ClipType._AUDIO_VOLUME.ToString() : ClipType._VIDEO.ToString();

            AlertClip alertClip = new AlertClip()
            {
                ID = clipContent.ID,
                In = clipContent.In,
                Out = clipContent.Out,
                Index = clipContent.Index,
                IndexOld = clipContent.Index,
                MltService = clipContent.MltService,
                Resource = clipContent.Resource,
                Title = clipContent.Title,
                TrackID = clipContent.TrackID,
                BlankLength = clipContent.BlankLength,
                Type = clipContent.Type
            };

            JsonActionBase actionBase = new JsonActionBase(MovieCommand.ALTER_CLIP, alertClip);
            CommandModel cmdModel = new CommandModel();
            cmdModel.Add(actionBase);
            return cmdModel;
        }

        public CommandModel GetAudioAddCommand(TimeLineItemControl itemControl, bool isVolum)
        {
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null) { return null; }
            // The flag is inverted before the call: isVolum true sets the clip to _VIDEO, false
            // sets _AUDIO_VOLUME.
            return GetAudioUpdateCommand(clipContent, !isVolum);
        }
        #endregion
    }
}
