/*
 * Lays out a timeline track of clips as a row of MediaItem children with a TransitionItem slot
 * between each pair, and pads the row with empty placeholder pairs. On its first Loaded event the
 * panel starts clearing the timeline cache folder in the background, builds a 15-child placeholder
 * row, fills the status-to-handler table and subscribes to the owning TimeLinePanel's story
 * timeline event. Each handler finds the affected MediaItem through the clip-ID dictionary and
 * changes it. It then re-lays the whole row with UpdateAllStartTime, shifting text and back-video
 * items that belong to a moved clip. Last, it moves the play line and sends messenger refreshes to
 * the clip edit panels. Positions are computed as clip index times two, so code that changes
 * Children must keep media and transition children alternating.
 */
using GalaSoft.MvvmLight.Messaging;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Helpers;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.OperationFlow;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.TimeLine.Video;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static SelneTro.StoryTimeline.TimeLine.TimeLinePanel;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Unitity;

namespace SelneTro.StoryTimeline.TimeLine.Media
{
    /// <summary>
    /// A Canvas-style track whose Children are read by index. A clip with index n is expected at
    /// child 2n, and the transition after it at 2n + 1. Empty MediaItems (ContainElement false) pad
    /// the row, and an empty TransitionItem with zero duration sits between each pair.
    /// </summary>
    public class MediaPanel : TimeLineItemPanel
    {
        /// <summary>
        /// Subscribers receive the panel and the child position the deleted clip had before it was
        /// removed from Children.
        /// </summary>
        public delegate void DeleteClipAfterDelegate(MediaPanel mediaPanel, int index);

        /// <summary>
        /// Maps clip content ID strings to their MediaItem. Entries are added only by
        /// OnMedisAddEvent and removed by OnMedisDeleteEvent and Clear. The dictionary is created
        /// only outside design mode, so lookups in the designer would hit a null field.
        /// </summary>
        private Dictionary<string, MediaItem> _dicMediaItem = null;
        /// <summary>
        /// Dispatch table from project operation status to handler. It is filled in the Loaded
        /// handler before the panel subscribes to the timeline event, so no event arrives while it
        /// is still null.
        /// </summary>
        private Dictionary<ProjectOperStatus, Action<ProjectOperEntity>> _dicProjectOperEvent = null;

        /// <summary>
        /// Width of the first placeholder media item that SetPlaceholderMedia sees. Zero means not
        /// captured yet. After capture, every placeholder is given this width.
        /// </summary>
        private double _defWidth = 0;
        /// <summary>
        /// Duration captured together with _defWidth. The tail reset assigns it to placeholders,
        /// but then overwrites it with the time converted from the width.
        /// </summary>
        private double _defDuration = 0;

        public event DeleteClipAfterDelegate DeleteClipAfter;

        /// <summary>
        /// Pushes the new scale only to media items that hold content. Empty slots and transitions
        /// keep their old UnitSize. The full relayout afterwards recomputes each content item's
        /// Width from its Duration at the new scale.
        /// </summary>
        protected override void SetUnitSize(double size)
        {
            IEnumerable<MediaItem> mediaItems = Children.OfType<MediaItem>();
            if (mediaItems != null)
            {
                foreach (MediaItem mediaItem in mediaItems)
                {
                    if (mediaItem.ContainElement)
                    {
                        mediaItem.UnitSize = size;
                    }
                }

                UpdateAllStartTime();
            }
        }

        /// <summary>
        /// Raising the event with no subscribers would throw, so the method returns early in that
        /// case.
        /// </summary>
        private void OnDeleteClipAfter(int index)
        {
            if (DeleteClipAfter == null)
            {
                return;
            }

            DeleteClipAfter(this, index);
        }

        #region 刷新数据
        /// <summary>
        /// Each ProjectOperStatus maps to one handler. AfterPicTrim reuses the clip trim handler. A
        /// status with no entry is ignored by SetStoryTimelineEvent, so a new operation has no
        /// visible effect on this track until it is registered here.
        /// </summary>
        private void InitProjectOperEvent()
        {
            _dicProjectOperEvent = new Dictionary<ProjectOperStatus, Action<ProjectOperEntity>>();

            _dicProjectOperEvent[ProjectOperStatus.MedisAdd] = OnMedisAddEvent;
            _dicProjectOperEvent[ProjectOperStatus.MedisDelete] = OnMedisDeleteEvent;
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisReverse] = OnAfterMedisReverseEvent;

            _dicProjectOperEvent[ProjectOperStatus.MedisEffectChange] = OnMedisEffectChangeEvent;
            _dicProjectOperEvent[ProjectOperStatus.MedisMotionChange] = OnMedisMotionChangeEvent;
            _dicProjectOperEvent[ProjectOperStatus.MedisSpeedChange] = OnMedisSpeedChangeEvent;
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisRotationChange] = OnAfterMedisRotationChangeEvent;

            _dicProjectOperEvent[ProjectOperStatus.AfterMedisBscApplyAll] = OnAfterMedisBscApplyAllEvent;
            _dicProjectOperEvent[ProjectOperStatus.MedisBscChange] = OnAfterMedisBscChangeEvent;

            _dicProjectOperEvent[ProjectOperStatus.AfterPicBscChange] = OnAfterPicBscChangeEvent;
            _dicProjectOperEvent[ProjectOperStatus.AfterPicBscApplyAll] = OnAfterPicBscApplyAllEvent;

            _dicProjectOperEvent[ProjectOperStatus.MedisBscAudioChange] = OnMedisBscAudioChange;

            _dicProjectOperEvent[ProjectOperStatus.MedisTrim] = OnMedisTrimEvent;
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisTrim] = OnAfterMedisTrimEvent;
            _dicProjectOperEvent[ProjectOperStatus.AfterPicTrim] = OnAfterMedisTrimEvent;

            _dicProjectOperEvent[ProjectOperStatus.TransitionAdd] = OnTransitionAddEvent;
            _dicProjectOperEvent[ProjectOperStatus.TransitionDelete] = OnTransitionDeleteEvent;

            _dicProjectOperEvent[ProjectOperStatus.AfterMedisSplit] = OnAfterMedisSplitEvent;
            _dicProjectOperEvent[ProjectOperStatus.AfterMotionEffectDel] = OnAfterMotionEffectDeleteEvent;

            _dicProjectOperEvent[ProjectOperStatus.MedisMove] = OnMedisMoveEvent;
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisMove] = OnAfterMedisMoveEvent;
            _dicProjectOperEvent[ProjectOperStatus.AfterTransitionMove] = OnAfterTransitionMoveEvent;

            _dicProjectOperEvent[ProjectOperStatus.TransitionEdit] = OnTransitionEditEvent;

            _dicProjectOperEvent[ProjectOperStatus.AfterMedisCropEdit] = OnAfterMedisCropEditEvent;

            _dicProjectOperEvent[ProjectOperStatus.AfterMedisAudioEdit] = OnAfterMedisAudioEditEvent;

            _dicProjectOperEvent[ProjectOperStatus.AfterSetSetSelection] = OnSetSetSelectionEvent;
        }

        /// <summary>
        /// Entry point for every story timeline event from the TimeLinePanel. Unknown statuses are
        /// dropped without error.
        /// </summary>
        private void SetStoryTimelineEvent(ProjectOperEntity projectOperEntity)
        {
            Action<ProjectOperEntity> action;
            if (_dicProjectOperEvent.TryGetValue(projectOperEntity.Status, out action))
            {
                action(projectOperEntity);
            }
        }

        /// <summary>
        /// Clip index is doubled to reach the media child position. For example, Index 3 maps to
        /// child 6, with transitions at 5 and 7. Insert may hand the item to AddItem, which fills
        /// the first empty slot. AutoAddEmptyItem then makes sure an empty slot is left at the end.
        /// A repeated clip ID overwrites the earlier dictionary entry.
        /// </summary>
        private void OnMedisAddEvent(ProjectOperEntity operEntity)
        {
            AddClipContent clipContent = operEntity.ClipContent;

            MediaItem mediaItem = MediaItem.CreateMediaItem(clipContent, UnitSize, false);
            _dicMediaItem[clipContent.ID] = mediaItem;

            int child_index = clipContent.Index * 2;
            Insert(child_index, mediaItem);

            AutoAddEmptyItem();
        }

        /// <summary>
        /// The position is read before Remove so that DeleteClipAfter receives where the clip was.
        /// Remove goes through DeleteItem, which also trims neighbouring transitions, tops up
        /// placeholders and removes selected items parented to the clip. An unknown ID does nothing
        /// and raises no event.
        /// </summary>
        private void OnMedisDeleteEvent(ProjectOperEntity operEntity)
        {
            AddClipContent clipContent = operEntity.ClipContent;

            MediaItem mediaItem = FindMediaItem(clipContent.ID);
            if (mediaItem != null)
            {
                int index = Children.IndexOf(mediaItem);
                Remove(mediaItem);
                _dicMediaItem.Remove(clipContent.ID);
                OnDeleteClipAfter(index);
            }
        }

        /// <summary>
        /// Only acts when the clip is registered. The item's reversed look is refreshed before the
        /// play line moves and the edit panels are told to reload.
        /// </summary>
        private void OnAfterMedisReverseEvent(ProjectOperEntity medisStatusEntity)
        {
            AddClipContent clipContent = medisStatusEntity.ClipContent;

            MediaItem mediaItem = FindMediaItem(clipContent.ID);
            if (mediaItem != null)
            {
                mediaItem.UpdateUIReverse();

                UpdatePlayLine(medisStatusEntity.SeekTime);
                RefreshMedisEditPanelParam(clipContent);
            }
        }

        /// <summary>
        /// Tag must hold a boxed bool. The cast runs before the lookup, so a wrong Tag throws even
        /// when the clip is not found.
        /// </summary>
        private void OnMedisEffectChangeEvent(ProjectOperEntity operEntity)
        {
            AddClipContent clipContent = operEntity.ClipContent;

            bool isApply = (bool)operEntity.Tag;

            MediaItem mediaItem = FindMediaItem(clipContent.ID);
            if (mediaItem != null)
            {
                mediaItem.ApplyEffect = isApply;
            }
        }

        /// <summary>
        /// Same pattern as the effect handler, but it toggles the pan-and-zoom flag instead.
        /// </summary>
        private void OnMedisMotionChangeEvent(ProjectOperEntity operEntity)
        {
            AddClipContent clipContent = operEntity.ClipContent;

            bool isApply = (bool)operEntity.Tag;

            MediaItem mediaItem = FindMediaItem(clipContent.ID);
            if (mediaItem != null)
            {
                mediaItem.ApplyPanAndZoomEffect = isApply;
            }
        }

        /// <summary>
        /// A split changes clip durations and positions, so all tracks are re-laid out before the
        /// play line is placed at the seek time.
        /// </summary>
        private void OnAfterMedisSplitEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            UpdateAllTrackItem(timeLinePanel);
            UpdatePlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// No layout work is done here. Only the play line and the clip's edit panels are
        /// refreshed.
        /// </summary>
        private void OnAfterMotionEffectDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            AddClipContent clipContent = medisStatusEntity.ClipContent;

            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// Tag is read with 'as', so a Tag that is not a Tuple&lt;double, bool&gt; skips only the
        /// speed update on the item. The new maximum play time is sent first. Then every track is
        /// re-laid out, because a speed change alters the clip's duration and the start times of
        /// everything after it.
        /// </summary>
        private void OnMedisSpeedChangeEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            AddClipContent clipContent = medisStatusEntity.ClipContent;

            MediaItem mediaItem = FindMediaItem(clipContent.ID);
            if (mediaItem != null)
            {
                Tuple<double, bool> tuple = medisStatusEntity.Tag as Tuple<double, bool>;
                if (tuple != null)
                {
                    mediaItem.UpdateVMSpeedValue(tuple.Item1, tuple.Item2);
                }
            }

            SendPlayViewMaxTime(medisStatusEntity.SeekTime, medisStatusEntity.TotalTime);

            UpdateAllTrackItem(timeLinePanel);
            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// Tag is the copy-speed flag. Tracks are re-laid out only when it is true; otherwise just
        /// the play line and edit panels are refreshed. The max-time message is sent in both cases.
        /// </summary>
        private void OnAfterPicBscApplyAllEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            bool is_copyspeed = (bool)medisStatusEntity.Tag;

            SendPlayViewMaxTime(medisStatusEntity.SeekTime, medisStatusEntity.TotalTime);

            if (is_copyspeed)
            {
                UpdateAllTrackItem(timeLinePanel);
            }

            UpdatePlayLine(medisStatusEntity.SeekTime);

            AddClipContent clipContent = medisStatusEntity.ClipContent;
            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// Same steps as the apply-all variant, for a change to a single picture clip.
        /// </summary>
        private void OnAfterPicBscChangeEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            bool is_copyspeed = (bool)medisStatusEntity.Tag;

            SendPlayViewMaxTime(medisStatusEntity.SeekTime, medisStatusEntity.TotalTime);

            if (is_copyspeed)
            {
                UpdateAllTrackItem(timeLinePanel);
            }

            UpdatePlayLine(medisStatusEntity.SeekTime);

            AddClipContent clipContent = medisStatusEntity.ClipContent;
            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// Sends a (current, total) tuple to the play view. Nothing is sent when either value is
        /// null.
        /// </summary>
        private void SendPlayViewMaxTime(int? currentTime, int? totalTime)
        {
            if (currentTime != null && totalTime != null)
            {
                MessengerHelper.Send(MessageTokenType.PlayViewMaxTImeChanged, Tuple.Create((int)currentTime, (int)totalTime));
            }
        }

        /// <summary>
        /// Basic-settings changes applied to all clips only need the play line moved and the panels
        /// refreshed; no relayout is done.
        /// </summary>
        private void OnAfterMedisBscApplyAllEvent(ProjectOperEntity medisStatusEntity)
        {
            AddClipContent clipContent = medisStatusEntity.ClipContent;

            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// Same as the apply-all handler, for one clip.
        /// </summary>
        private void OnAfterMedisBscChangeEvent(ProjectOperEntity medisStatusEntity)
        {
            AddClipContent clipContent = medisStatusEntity.ClipContent;

            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// A rotation does not change timing, so only the play line and the panels are refreshed.
        /// </summary>
        private void OnAfterMedisRotationChangeEvent(ProjectOperEntity medisStatusEntity)
        {
            AddClipContent clipContent = medisStatusEntity.ClipContent;

            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// A null clip or an unregistered ID is skipped. The bool Tag is cast only after the item
        /// is found, and it becomes the item's IsCloseAudio flag.
        /// </summary>
        private void OnMedisBscAudioChange(ProjectOperEntity medisStatusEntity)
        {
            AddClipContent clipContent = medisStatusEntity.ClipContent;
            if (clipContent != null)
            {
                MediaItem mediaItem = FindMediaItem(clipContent.ID);
                if (mediaItem != null)
                {
                    bool is_mute = (bool)medisStatusEntity.Tag;

                    mediaItem.IsCloseAudio = is_mute;
                    RefreshMedisEditPanelParam(clipContent);
                }
            }
        }

        /// <summary>
        /// Handles both video and picture trims once they finish. Trimming changes a clip's
        /// duration, so all tracks are re-laid out before the play line and panels are refreshed.
        /// </summary>
        private void OnAfterMedisTrimEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            UpdateAllTrackItem(timeLinePanel);
            UpdatePlayLine(medisStatusEntity.SeekTime);

            AddClipContent clipContent = medisStatusEntity.ClipContent;
            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// Fires while a trim is in progress. Only the one item's start and end ticks are redrawn,
        /// and a full relayout waits for the After event.
        /// </summary>
        private void OnMedisTrimEvent(ProjectOperEntity medisStatusEntity)
        {
            AddClipContent clipContent = medisStatusEntity.ClipContent;
            if (clipContent != null)
            {
                MediaItem mediaItem = FindMediaItem(clipContent.ID);
                if (mediaItem != null)
                {
                    mediaItem.RefreshStartEndTick();
                }
            }
        }

        /// <summary>
        /// Tag.ToString() supplies the thumbnail path, so a null Tag throws. ChangeTransition fills
        /// the slot when it is empty and replaces the content when it already holds a transition.
        /// </summary>
        private void OnTransitionAddEvent(ProjectOperEntity medisStatusEntity)
        {
            AddTransitionContent transitionContent = medisStatusEntity.TransitionContent;

            int index;
            TransitionItem transitionItem = FindTransitionItem(transitionContent, out index);
            if (transitionItem != null)
            {
                string thumbImagePath = medisStatusEntity.Tag.ToString();
                ChangeTransition(index, transitionItem, transitionContent, thumbImagePath);
            }
        }

        /// <summary>
        /// Both clip IDs must be registered. The result is the child just after the from clip; the
        /// to clip's position is not compared. For example, a from clip at child 4 gives index 5.
        /// The result is null when that child is not a TransitionItem. The out index is 0 whenever
        /// nothing is found.
        /// </summary>
        public TransitionItem FindTransitionItem(AddTransitionContent transitionContent, out int index)
        {
            index = 0;
            if (transitionContent != null)
            {
                MediaItem fromItem = FindMediaItem(transitionContent.ClipAID);
                MediaItem toItem = FindMediaItem(transitionContent.ClipBID);
                if (fromItem != null && toItem != null)
                {
                    index = Children.IndexOf(fromItem);
                    ++index;
                    return Children[index] as TransitionItem;
                }
            }

            return null;
        }

        /// <summary>
        /// ChangedDuration runs while the transition is still in Children and receives the text
        /// items it may need to shift. ContainElement is cleared only after Remove, because Remove
        /// swaps in an empty slot only for a transition that still has the flag set.
        /// </summary>
        private void OnTransitionDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            AddTransitionContent transitionContent = medisStatusEntity.TransitionContent;

            int index;
            TransitionItem transitionItem = FindTransitionItem(transitionContent, out index);
            if (transitionItem != null)
            {
                TimeLinePanel timeLinePanel = GetTimeLinePanel();

                TransitionUtil.ChangedDuration(this, transitionItem, timeLinePanel.GetTimeLineItemControlOfText());

                Remove(transitionItem);
                transitionItem.ContainElement = false;
            }
        }

        /// <summary>
        /// Tag holds the old and new clip indexes, and both are doubled into child positions.
        /// new_item is read before anything is removed, so it is the child at that position in the
        /// original order. The two RemoveAt calls at the same position drop the clip and the
        /// transition that followed it. When the target is the DefaultFirst item, the clip is
        /// reinserted two children earlier.
        /// </summary>
        private void OnMedisMoveEvent(ProjectOperEntity medisStatusEntity)
        {
            Tuple<int, int> tuple = medisStatusEntity.Tag as Tuple<int, int>;
            int oldItemIndex = tuple.Item1 * 2;
            int newItemIndex = tuple.Item2 * 2;

            MediaItem old_item = Children[oldItemIndex] as MediaItem;
            MediaItem new_item = Children[newItemIndex] as MediaItem;

            Children.RemoveAt(oldItemIndex);
            Children.RemoveAt(oldItemIndex);

            if (new_item.DefaultFirst)
            {
                InsertItem(newItemIndex - 2, old_item);
            }
            else
            {
                InsertItem(newItemIndex, old_item);
            }
        }

        /// <summary>
        /// The move itself was done by OnMedisMoveEvent. This step recomputes start times on all
        /// tracks, moves the play line and refreshes the moved clip's panels.
        /// </summary>
        private void OnAfterMedisMoveEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            UpdateAllTrackItem(timeLinePanel);
            UpdatePlayLine(medisStatusEntity.SeekTime);

            AddClipContent clipContent = medisStatusEntity.ClipContent;
            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// A transition move changes overlaps between clips, so every track is re-laid out and the
        /// play line is moved. The edit panels are not refreshed.
        /// </summary>
        private void OnAfterTransitionMoveEvent(ProjectOperEntity medisStatusEntity)
        {

            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            UpdateAllTrackItem(timeLinePanel);
            UpdatePlayLine(medisStatusEntity.SeekTime);

        }

        /// <summary>
        /// Tag carries the previous transition content. ChangedDuration receives it together with
        /// the text items before the item's data is replaced. AppTransition then applies the new
        /// content at the found index.
        /// </summary>
        private void OnTransitionEditEvent(ProjectOperEntity medisStatusEntity)
        {
            AddTransitionContent transitionContent = medisStatusEntity.TransitionContent;

            int index;
            TransitionItem transitionItem = FindTransitionItem(transitionContent, out index);
            if (transitionItem != null)
            {
                TimeLinePanel timeLinePanel = GetTimeLinePanel();

                AddTransitionContent oldTransitionContent = medisStatusEntity.Tag as AddTransitionContent;

                IList<TimeLineItemControl> textItems = timeLinePanel.GetTimeLineItemControlOfText();
                TransitionUtil.ChangedDuration(this, transitionItem, textItems, oldTransitionContent);

                transitionItem.UpdateTransitonData(transitionContent);
                TransitionUtil.AppTransition(this, transitionItem, index, textItems);
            }
        }

        /// <summary>
        /// Crop does not affect timing. The play line and panels are refreshed only when the clip
        /// is registered here.
        /// </summary>
        private void OnAfterMedisCropEditEvent(ProjectOperEntity medisStatusEntity)
        {
            AddClipContent clipContent = medisStatusEntity.ClipContent;
            MediaItem mediaItem = FindMediaItem(clipContent.ID);
            if (mediaItem != null)
            {
                UpdatePlayLine(medisStatusEntity.SeekTime);
                RefreshMedisEditPanelParam(clipContent);
            }
        }

        /// <summary>
        /// No item lookup happens here. RefreshMedisEditPanelParam itself ignores null content.
        /// </summary>
        private void OnAfterMedisAudioEditEvent(ProjectOperEntity medisStatusEntity)
        {
            AddClipContent clipContent = medisStatusEntity.ClipContent;
            UpdatePlayLine(medisStatusEntity.SeekTime);
            RefreshMedisEditPanelParam(clipContent);
        }

        /// <summary>
        /// Adds each listed clip and transition to the timeline selection. IDs not found on this
        /// track are skipped, and a missing panel or selection service makes every add a no-op.
        /// </summary>
        private void OnSetSetSelectionEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            foreach (AddClipContent clipContent in medisStatusEntity.Selection.AddClips)
            {
                MediaItem mediaItem = FindMediaItem(clipContent.ID);
                if (mediaItem != null)
                {
                    timeLinePanel?.SelectionService?.AddToSelection(mediaItem);
                }
            }

            foreach (AddTransitionContent transitionContent in medisStatusEntity.Selection.AddTransitions)
            {
                int index;
                TransitionItem transitionItem = FindTransitionItem(transitionContent, out index);
                if (transitionItem != null)
                {
                    timeLinePanel?.SelectionService?.AddToSelection(transitionItem);
                }
            }
        }

        /// <summary>
        /// 添加转换特效
        /// </summary>
        /// <param name="index"></param>
        /// <param name="transItem"></param>
        /// <param name="in_stClipContent"></param>
        /// <param name="in_strThumbImage"></param>
        public void ChangeTransition(int index, TransitionItem transItem, AddTransitionContent in_stClipContent, string in_strThumbImage, IList<TimeLineItemControl> textItems = null)
        {
            // Text items are fetched only in the add branch, and only when the caller did not pass
            // them. The ContainElement flag tells an empty slot to fill apart from a filled one to
            // replace.
            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            if (!transItem.ContainElement)//加
            {
                if (textItems == null)
                {
                    textItems = timeLinePanel.GetTimeLineItemControlOfText();
                }

                TransitionItem.CreateTransition(transItem, in_stClipContent, in_strThumbImage);
                transItem.ContainElement = true;
                TransitionUtil.AppTransition(this, transItem, index, textItems);
            }
            else//修改的时候
            {
                TransitionItem.ReplaceTransition(transItem, in_stClipContent, in_strThumbImage);
            }
        }

        /// <summary>
        /// 刷新所有轨道数据
        /// </summary>
        private void UpdateAllTrackItem(TimeLinePanel timeLinePanel)
        {
            if (timeLinePanel == null)
            {
                return;
            }

            UpdateAllStartTime();

            UpdateTextPanel(timeLinePanel);
            UpdateAudioPanel(timeLinePanel);

            timeLinePanel.TimeLineTick.InvalidateVisual();
        }
        /// <summary>
        /// Re-lays out whatever GetVideoPanel returns, and skips it when that is null.
        /// </summary>
        private void UpdateAudioPanel(TimeLinePanel timeLinePanel)
        {
            VideoPanel videoPanel = timeLinePanel.GetVideoPanel();
            if (videoPanel != null)
            {
                videoPanel.UpdateAllStartTime();
            }
        }

        /// <summary>
        /// Each text panel recomputes its own start times after the clip row has moved.
        /// </summary>
        private void UpdateTextPanel(TimeLinePanel timeLinePanel)
        {
            foreach (TextPanel textPanel in timeLinePanel.GetTextPanel())
            {
                textPanel.UpdateAllStartTime();
            }
        }

        /// <summary>
        /// 刷新播放条
        /// </summary>
        private void UpdatePlayLine(int seekTime)
        {
            if (seekTime < 0)
            {
                return;
            }

            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            TimeLinePlayItem playLine = timeLinePanel.GetPlayLine();
            if (playLine.StartTime == seekTime)
            {
                playLine.Refresh();
            }
            else
            {
                playLine.StartTime = seekTime;
            }

            timeLinePanel.AutoScroll(seekTime);
        }

        /// <summary>
        /// 跟新视频片段参数面板
        /// </summary>
        internal void RefreshMedisEditPanelParam(AddClipContent clipContent)
        {
            if (clipContent != null)
            {
                MessengerHelper.Send(TimeLineTokenType.EditMedisVolumnPanelRefresh, clipContent);
                MessengerHelper.Send(TimeLineTokenType.EditMedisAudioPanelRefresh, clipContent);
                MessengerHelper.Send(TimeLineTokenType.EditMedisColrPanelRefresh, clipContent);
                MessengerHelper.Send(TimeLineTokenType.EditMedisPanelRefresh, clipContent);
            }
        }
        #endregion

        /// <summary>
        /// Returns null for an ID with no entry. A null ID throws, because Dictionary.TryGetValue
        /// rejects null keys.
        /// </summary>
        internal MediaItem FindMediaItem(string id)
        {
            MediaItem findMediaItem = null;
            _dicMediaItem.TryGetValue(id, out findMediaItem);

            return findMediaItem;
        }

        /// <summary>
        /// Creates the cache folder when it is missing. The folder's subdirectories and files are
        /// listed synchronously, then deleted on two background tasks that are not awaited. A
        /// failure on one entry writes a console message and the loop moves on to the next.
        /// </summary>
        private void DeleteTimeLineCache()
        {
            string path = PathUtils.TimeLineCachePath;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string[] dirs = Directory.GetDirectories(path);
            if (dirs != null && dirs.Length > 0)
            {
                Task.Factory.StartNew(() =>
                {
                    foreach (string dir in dirs)
                    {
                        try
                        {
                            Directory.Delete(dir, true);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("删除时间轨道上的视频帧切片失败");
                        }
                    }
                });
            }

            string[] fils = Directory.GetFiles(path);
            if (fils != null && fils.Length > 0)
            {
                Task.Factory.StartNew(() =>
                {
                    foreach (string fil in fils)
                    {
                        try
                        {
                            File.Delete(fil);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("删除时间轨道上的音乐频谱图失败");
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 自动补一组占位空素材
        /// </summary>
        /// <param name="preItem"></param>
        private void AddEmptyItem(MediaItem preItem)
        {
            TransitionItem transitionItem = CreateEmptyTransitionItem();
            MediaItem mediaItem = CreateEmptyMediaItem();
            transitionItem.LeftParentID = preItem.ID;
            transitionItem.RightParentID = mediaItem.ID;

            transitionItem.Left = preItem.Left + preItem.Width;
            transitionItem.StartTime = mediaItem.StartTime;

            Children.Add(transitionItem);

            mediaItem.Left = transitionItem.Left + transitionItem.Width;
            Children.Add(mediaItem);
        }

        /// <summary>
        /// Maximum is the time a distance of 156 converts to at the current UnitSize, so it depends
        /// on the zoom level when the slot is created.
        /// </summary>
        private MediaItem CreateEmptyMediaItem()
        {
            MediaItem mediaItem = new MediaItem();

            double dMaximum = TimeConverter.ConvertFromDistance(156, UnitSize);
            mediaItem.SetValue(MediaItem.MaximumProperty, dMaximum);

            return mediaItem;
        }

        /// <summary>
        /// Zero Maximum and Duration let an empty transition take up no time in the layout passes.
        /// </summary>
        private TransitionItem CreateEmptyTransitionItem()
        {
            return new TransitionItem() { Maximum = 0, Duration = 0 };
        }

        #region 重写各种基础操作
        /// <summary>
        /// A media item replaces the first empty media slot in place and takes its Left position;
        /// if no empty slot exists, nothing is added. After the swap AutoAddEmptyItem appends a
        /// fresh pair if needed. Any other item updates each selected transition that sits before a
        /// content clip, copying the dropped item's Title and ImagePath.
        /// </summary>
        internal override void AddItem(TimeLineItemControl itemControl)
        {
            MediaItem mItem = itemControl as MediaItem;
            if (mItem != null)
            {
                MediaItem firstItem = Children.OfType<MediaItem>().FirstOrDefault(t => !t.ContainElement);
                if (firstItem != null)
                {
                    double left = Canvas.GetLeft(firstItem);
                    Canvas.SetLeft(mItem, left);
                    mItem.Left = left;

                    int index = Children.IndexOf(firstItem);
                    Children.Remove(firstItem);
                    Children.Insert(index, mItem);

                    AutoAddEmptyItem();
                }
            }
            else
            {
                TimeLinePanel timeLinePanel = GetTimeLinePanel();
                if (timeLinePanel != null)
                {
                    IEnumerable<ISelectable> currentSelection = timeLinePanel.SelectionService.CurrentSelection;

                    var transitionItems = currentSelection.Where(t => t.IsSelected && t is TransitionItem);
                    if (transitionItems != null)
                    {
                        foreach (TransitionItem transitionItem in transitionItems)
                        {
                            int transIndex = Children.IndexOf(transitionItem);
                            if (Children.Count > transIndex + 1)
                            {
                                mItem = Children[transIndex + 1] as MediaItem;
                                if (mItem != null && mItem.ContainElement)
                                {
                                    transitionItem.Title = itemControl.Title;
                                    transitionItem.ImagePath = (itemControl as TransitionItem).ImagePath;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one empty pair after the last media item, but only when no empty media slot
        /// remains. Both parent IDs of the new transition are the last media item's ID.
        /// </summary>
        private void AutoAddEmptyItem()
        {
            var items = Children.OfType<MediaItem>();
            if (items != null)
            {
                MediaItem emptyItem = items.FirstOrDefault(t => !t.ContainElement);
                if (emptyItem == null)
                {
                    MediaItem preItem = items.LastOrDefault();

                    TransitionItem transitionItem = CreateEmptyTransitionItem();
                    MediaItem mediaItem = CreateEmptyMediaItem();
                    transitionItem.LeftParentID = preItem.ID;
                    transitionItem.RightParentID = preItem.ID;

                    transitionItem.Left = preItem.Left + preItem.Width;

                    Children.Add(transitionItem);

                    mediaItem.Left = transitionItem.Left + transitionItem.Width;
                    Children.Add(mediaItem);
                }
            }
        }

        /// <summary>
        /// WPF raises Loaded again whenever the panel re-enters the visual tree. This flag keeps
        /// the cache cleanup, the row build and the event subscription to the first time.
        /// </summary>
        bool isFirst = true;
        /// <summary>
        /// Target child count for the placeholder row. Half of it, 7 with integer division, gives
        /// the number of pairs appended after the first empty media item, so 1 + 2 × 7 = 15
        /// children.
        /// </summary>
        int minNum = 15;

        /// <summary>
        /// In design mode nothing is set up, and the dictionary stays null. Otherwise the first
        /// Loaded starts cache cleanup, builds the placeholder row, fills the dispatch table and
        /// only then subscribes to the timeline events.
        /// </summary>
        public MediaPanel()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                _dicMediaItem = new Dictionary<string, MediaItem>();

                Loaded += (sender, e) =>
                {
                    if (!isFirst)
                    {
                        return;
                    }
                    isFirst = false;

                    DeleteTimeLineCache();

                    MediaItem mediaItem = CreateEmptyMediaItem();
                    mediaItem.Left = 0;
                    Children.Add(mediaItem);

                    int lineNum = minNum / 2;
                    for (int i = 0; i < lineNum; i++)
                    {
                        MediaItem preItem = Children[Children.Count - 1] as MediaItem;
                        AddEmptyItem(preItem);
                    }

                    TimeLinePanel timeLinePanel = GetTimeLinePanel();

                    InitProjectOperEvent();
                    timeLinePanel.OnStoryTimelineEvent += SetStoryTimelineEvent;
                };
            }
        }

        /// <summary>
        /// Uses the half-open range Left ≤ X &lt; Left + Width and returns the first match, or
        /// null. Point X must be in the panel's own coordinates.
        /// </summary>
        public MediaItem GetMediaItemByPoint(Point point)
        {
            MediaItem hitMediaItem = Children.OfType<MediaItem>().FirstOrDefault(i => point.X >= i.Left && point.X < i.Left + i.Width);
            return hitMediaItem;
        }

        /// <summary>
        /// A media item inserted at the position of the DefaultFirst item is handed to AddItem,
        /// which fills an empty slot. Otherwise the child at index must be a MediaItem. The new
        /// clip goes in at index and a new empty transition goes at index + 1. For example, at
        /// index 4 the new clip lands at 4, the transition at 5 and the old clip at 6, and the
        /// transition at 3 is marked empty. A transition item is accepted only when a content clip
        /// sits at index + 2, and it takes the Left of the slot it replaces at index + 1.
        /// </summary>
        public void Insert(int index, TimeLineItemControl itemControl)
        {
            MediaItem mItem = itemControl as MediaItem;
            if (mItem != null)
            {
                MediaItem firstItem = Children.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);
                int firstIndex = Children.IndexOf(firstItem);
                if (index == firstIndex)
                {
                    AddItem(mItem);
                    return;
                }

                MediaItem rightItemControl = Children[index] as MediaItem;
                if (rightItemControl != null)
                {
                    if (index > 0)
                    {
                        TransitionItem t = Children[index - 1] as TransitionItem;
                        if (t != null) t.ContainElement = false;
                    }


                    Children.Insert(index, mItem);

                    TransitionItem tItem = CreateEmptyTransitionItem();
                    tItem.LeftParentID = rightItemControl.ID;
                    tItem.RightParentID = mItem.ID;
                    Children.Insert(index + 1, tItem);
                }
            }
            else if (itemControl is TransitionItem)
            {
                if (index + 2 < Children.Count)
                {
                    MediaItem item = Children[index + 2] as MediaItem;
                    if (item != null && item.ContainElement)
                    {
                        TransitionItem transitionItem = Children[index + 1] as TransitionItem;
                        if (transitionItem != null)
                        {
                            itemControl.Left = transitionItem.Left;
                            Children.Remove(transitionItem);
                        }
                        Children.Insert(index + 1, itemControl);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the same rules as Insert with the branches in the opposite order. OnMedisMoveEvent
        /// calls it to put a moved clip back.
        /// </summary>
        internal override void InsertItem(int index, TimeLineItemControl itemControl)
        {
            if (itemControl is TransitionItem && index + 2 < Children.Count)
            {
                MediaItem item = Children[index + 2] as MediaItem;
                if (item != null && item.ContainElement)
                {
                    TransitionItem transitionItem = Children[index + 1] as TransitionItem;
                    if (transitionItem != null)
                    {
                        itemControl.Left = transitionItem.Left;
                        Children.Remove(transitionItem);
                    }
                    Children.Insert(index + 1, itemControl);
                }
            }
            else
            {
                MediaItem mItem = itemControl as MediaItem;
                if (mItem != null)
                {
                    MediaItem firstItem = Children.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);
                    int firstIndex = Children.IndexOf(firstItem);
                    if (index == firstIndex)
                    {
                        AddItem(mItem);
                        return;
                    }

                    MediaItem rightItemControl = Children[index] as MediaItem;
                    if (rightItemControl != null)
                    {
                        if (index > 0)
                        {
                            TransitionItem t = Children[index - 1] as TransitionItem;
                            if (t != null) t.ContainElement = false;
                        }


                        Children.Insert(index, mItem);

                        TransitionItem tItem = CreateEmptyTransitionItem();
                        tItem.LeftParentID = rightItemControl.ID;
                        tItem.RightParentID = mItem.ID;
                        Children.Insert(index + 1, tItem);
                    }
                }
            }
        }

        /// <summary>
        /// A transition with content is swapped for an empty one at the same position, keeping its
        /// parent IDs. At position 0 the replacement is not inserted. An empty transition is left
        /// as it is. Media items go through DeleteItem.
        /// </summary>
        internal override void Remove(TimeLineItemControl itemControl)
        {
            TransitionItem transItem = itemControl as TransitionItem;
            if (transItem != null)
            {
                if (transItem.ContainElement)
                {
                    int index = Children.IndexOf(itemControl);
                    Children.Remove(itemControl);

                    TransitionItem tItem = CreateEmptyTransitionItem();
                    tItem.LeftParentID = transItem.LeftParentID;
                    tItem.RightParentID = transItem.RightParentID;
                    if (index > 0)
                    {
                        Children.Insert(index, tItem);
                    }
                }
            }
            else
            {
                MediaItem mItem = itemControl as MediaItem;
                if (mItem != null)
                {
                    DeleteItem(mItem);
                }
            }
        }

        /// <summary>
        /// Applies the same per-item rules in list order. Each item's position is found with
        /// IndexOf at the time it is removed, so earlier removals do not leave stale indexes.
        /// </summary>
        public void Remove(List<TimeLineItemControl> itemList)
        {
            if (itemList != null && itemList.Count > 0)
            {
                for (int i = 0; i < itemList.Count; i++)
                {
                    TimeLineItemControl itemControl = itemList[i];
                    TransitionItem transItem = itemControl as TransitionItem;
                    if (transItem != null)
                    {
                        if (transItem.ContainElement)
                        {
                            int index = Children.IndexOf(itemControl);
                            Children.Remove(itemControl);

                            TransitionItem tItem = CreateEmptyTransitionItem();
                            tItem.LeftParentID = transItem.LeftParentID;
                            tItem.RightParentID = transItem.RightParentID;
                            if (index > 0)
                            {
                                Children.Insert(index, tItem);
                            }
                        }
                    }
                    else
                    {
                        MediaItem mItem = itemControl as MediaItem;
                        if (mItem != null)
                        {
                            DeleteItem(mItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the same 15-child placeholder row that the first Loaded creates. _defWidth and
        /// _defDuration keep their captured values.
        /// </summary>
        internal override void Clear()
        {
            _dicMediaItem.Clear();
            Children.Clear();

            MediaItem mediaItem = CreateEmptyMediaItem();
            mediaItem.Left = 0;
            Children.Add(mediaItem);

            int lineNum = minNum / 2;
            for (int i = 0; i < lineNum; i++)
            {
                MediaItem preItem = Children[Children.Count - 1] as MediaItem;
                AddEmptyItem(preItem);
            }
        }

        /// <summary>
        /// For the first child, the clip and the transition after it are both removed at position
        /// 0. Otherwise Remove first empties the transition before the clip, then the clip and the
        /// transition after it are removed. If the count drops below minNum, one empty pair is
        /// appended. For example, 15 children minus 2 gives 13, and a pair brings it back to 15.
        /// Items parented to the clip are then removed as well.
        /// </summary>
        private void DeleteItem(MediaItem mItem)
        {
            int index = Children.IndexOf(mItem);
            if (index == 0)
            {
                Children.RemoveAt(index);
                Children.RemoveAt(index);

                if (Children.Count < minNum)
                {
                    MediaItem preItem = Children[Children.Count - 1] as MediaItem;
                    AddEmptyItem(preItem);
                }
            }
            else if (index > 0)
            {
                TransitionItem tiPre = Children[index - 1] as TransitionItem;
                TransitionItem tiNext = Children[index + 1] as TransitionItem;
                Remove(tiPre);
                Children.Remove(mItem);
                // The transition after the clip is removed outright; no empty slot takes its place.
                Children.Remove(tiNext);

                if (Children.Count < minNum)
                {
                    MediaItem preItem = Children[Children.Count - 1] as MediaItem;
                    AddEmptyItem(preItem);
                }
            }

            //删除带的素材关联的数据
            DeleteRelationItem(mItem);
        }

        /// <summary>
        /// Only items in the current selection whose ParentID matches the clip are removed, each
        /// through the TimeLineItemPanel that is its visual parent. Related items that are not
        /// selected stay where they are.
        /// </summary>
        private void DeleteRelationItem(MediaItem mItem)
        {
            IEnumerable<ISelectable> selectables = GetTimeLinePanel().SelectionService.CurrentSelection.Where(t => (t as TimeLineItemControl).ParentID == mItem.ID);
            if (selectables != null)
            {
                for (int i = 0; i < selectables.Count(); i++)
                {
                    TimeLineItemControl item = selectables.ElementAt(i) as TimeLineItemControl;
                    TimeLineItemPanel itemPanel = VisualTreeHelper.GetParent(item) as TimeLineItemPanel;
                    if (itemPanel != null)
                    {
                        itemPanel.Remove(item);
                    }
                }
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Linear search by the item's Guid ID. FindMediaItem instead uses the string clip-content
        /// ID through the dictionary.
        /// </summary>
        internal MediaItem GetMediaItemByID(Guid id)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                MediaItem mItem = Children[i] as MediaItem;
                if (mItem != null && mItem.ID == id)
                {
                    return mItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns at once while a transaction is open or when the range is empty. Children
        /// startIndex to endIndex, inclusive, are laid out from the start item's StartTime and
        /// Left. Content items advance time by their Duration and get a width of at least 1. Empty
        /// items get the current start time, keep their width and add no time. Related text and
        /// back-video items move by each clip's start-time shift.
        /// </summary>
        internal void Update(int startIndex, int endIndex, IList<TimeLineItemControl> textItems)
        {
            if (transaction)
            {
                return;
            }

            if (startIndex > endIndex)
            {
                return;
            }

            TimeLineItemControl startItem = Children[startIndex] as TimeLineItemControl;
            double StartTime = startItem.StartTime;
            double Left = startItem.Left;

            for (int i = startIndex; i <= endIndex; i++)
            {
                TimeLineItemControl mItem = Children[i] as TimeLineItemControl;

                double oldStartTime = mItem.StartTime;
                mItem.StartTime = StartTime;

                IContainElement containElement = mItem as IContainElement;
                if (containElement.ContainElement)
                {
                    RefreshReleation(mItem.ID, StartTime - oldStartTime, textItems);

                    double width = TimeConverter.ConvertToDistance(mItem.Duration, mItem.UnitSize);
                    mItem.Width = Math.Max(width, 1);

                    StartTime += mItem.Duration;
                }

                mItem.Left = Left;
                Left += mItem.Width;
            }
        }

        /// <summary>
        /// Skipped while a transaction is open. The walk runs until start time reaches the panel's
        /// max time. When max time is 0, it stops at the end of Children or once i reaches minNum;
        /// that last item gets its StartTime but no Left. If Children run out before max time,
        /// empty pairs are appended. Content items advance time by Duration, empty media become
        /// placeholders, and empty transitions add no time. Children after the stopping point are
        /// then reset as placeholders, and surplus placeholders past max time are trimmed.
        /// </summary>
        internal override void UpdateAllStartTime()
        {
            if (transaction)
            {
                return;
            }

            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            double startTime = 0;
            double maxTime = timeLinePanel.GetMaxTime();
            double left = 0;

            IList<TimeLineItemControl> textItems = GetAllText(timeLinePanel);

            int i = 0;
            while (startTime < maxTime || maxTime == 0)
            {
                if (i >= Children.Count)
                {
                    if (maxTime == 0)
                    {
                        break;
                    }
                    else
                    {
                        AddEmptyItem();
                    }
                }

                TimeLineItemControl mItem = Children[i] as TimeLineItemControl;
                mItem.ContainTime = false;

                double oldStartTime = mItem.StartTime;
                mItem.StartTime = startTime;

                IContainElement containElement = mItem as IContainElement;
                if (containElement.ContainElement)
                {
                    mItem.ContainTime = true;
                    mItem.PlaceholderMedia = false;

                    RefreshReleation(mItem.ID, startTime - oldStartTime, textItems);

                    double width = TimeConverter.ConvertToDistance(mItem.Duration, mItem.UnitSize);
                    mItem.Width = Math.Max(width, 1);

                    startTime += mItem.Duration;
                }
                else if (mItem is MediaItem)
                {
                    startTime = SetPlaceholderMedia(mItem, startTime, maxTime, maxTime > 0);
                }

                // Checked after StartTime is set but before Left and i advance, so the tail reset
                // that follows rewrites this same item as well.
                if (i >= minNum && maxTime == 0)
                {
                    break;
                }

                mItem.Left = left;
                left += mItem.Width;
                i++;
            }

            SetPlaceholderMedia(i, left, startTime);
            RemovePlaceholderMedia();
        }

        /// <summary>
        /// Does nothing while Children hold minNum or fewer. Scanning starts three children past
        /// the last real clip with time, skipping its transition and the next slot. An item is a
        /// candidate only when it ends after max time and does not straddle it. For example, with
        /// max time 10000, an item at 12000 lasting 2000 is removed, while one at 9000 lasting 2000
        /// is kept. Each candidate media item is removed together with the child before it, from
        /// the end backwards, until the count falls to minNum.
        /// </summary>
        public void RemovePlaceholderMedia()
        {
            int lineCount = Children.Count;
            if (lineCount <= minNum)
            {
                return;
            }

            double maxTime = GetTimeLinePanel().GetMaxTime();

            MediaItem lastSetItem = Children.OfType<MediaItem>().LastOrDefault(m =>
            {
                AddClipContent clipContent = m.Tag as AddClipContent;

                return clipContent != null && !clipContent.PlaceholderMedia && m.ContainTime;
            });

            int startIndex = Children.IndexOf(lastSetItem) + 3;

            List<TimeLineItemControl> timeLineItemControls = new List<TimeLineItemControl>();
            for (int i = startIndex; i < lineCount; i++)
            {
                TimeLineItemControl item = Children[i] as TimeLineItemControl;
                double sub = maxTime - item.StartTime;
                if (item.StartTime + item.Duration <= maxTime)
                {
                    continue;
                }
                if (sub > 0 && sub < item.Duration)
                {
                    continue;
                }
                if (item is MediaItem)
                {
                    if (i > 0 && i - 1 < Children.Count)
                    {
                        timeLineItemControls.Add(Children[i - 1] as TimeLineItemControl);
                    }
                    timeLineItemControls.Add(item);
                }
            }

            lineCount = timeLineItemControls.Count;
            for (int i = lineCount - 1; i >= 0; i--)
            {
                if (Children.Count <= minNum)
                {
                    break;
                }
                TimeLineItemControl item = timeLineItemControls[i];
                Children.Remove(item);
            }
        }

        private void RemovePlaceholderMedia(List<TimeLineItemControl> timeLineItemControls)
        {
            int lineCount = timeLineItemControls.Count;
            if (lineCount <= 0)
            {
                return;
            }

            for (int i = lineCount - 1; i < lineCount; i--)
            {
                if (Children.Count <= minNum)
                {
                    return;
                }

                TimeLineItemControl item = timeLineItemControls[i];
                if (item is MediaItem && i == 1)
                {
                    return;
                }

                Children.Remove(item);
                if (i > 0 && i - 1 < Children.Count)
                {
                    i--;
                    item = timeLineItemControls[i];
                    Children.Remove(item);
                }
            }
        }

        /// <summary>
        /// Used by UpdateAllStartTime when Children run out before max time. It appends an empty
        /// transition and media item after the last media item, and both parent IDs of the
        /// transition are that item's ID.
        /// </summary>
        private void AddEmptyItem()
        {
            var items = Children.OfType<MediaItem>();
            if (items == null)
            {
                return;
            }

            MediaItem preItem = items.LastOrDefault();

            TransitionItem transitionItem = CreateEmptyTransitionItem();
            MediaItem mediaItem = CreateEmptyMediaItem();
            transitionItem.LeftParentID = preItem.ID;
            transitionItem.RightParentID = preItem.ID;

            transitionItem.Left = preItem.Left + preItem.Width;

            Children.Add(transitionItem);

            mediaItem.Left = transitionItem.Left + transitionItem.Width;
            Children.Add(mediaItem);
        }

        /// <summary>
        /// The first call captures _defWidth and _defDuration from this item. Every placeholder
        /// then gets that width and the duration converted from it. Its Tag becomes a new content
        /// marked PlaceholderMedia whose BeginTime is the truncated start time. The return value is
        /// the start time advanced by the placeholder's duration, so the layout pass continues from
        /// there.
        /// </summary>
        private double SetPlaceholderMedia(TimeLineItemControl item, double startTime, double maxTime, bool containTime = false)
        {
            if (_defWidth == 0)
            {
                _defWidth = item.Width;
                _defDuration = item.Duration;
            }

            item.Width = _defWidth;
            item.Duration = TimeConverter.ConvertFromDistance(item.Width, item.UnitSize);
            item.ContainTime = containTime;

            AddClipContent clipContent = new AddClipContent
            {
                BeginTime = (int)startTime,
                PlaceholderMedia = true
            };

            startTime += item.Duration;
            clipContent.EndTime = clipContent.BeginTime + TimeConverter.GetOut((int)item.Duration);
            item.Tag = clipContent;

            item.PlaceholderMedia = clipContent.PlaceholderMedia;

            return startTime;
        }

        /// <summary>
        /// Resets every child from index to the end. Media items lose their Tag and take the
        /// default width, with their duration converted from that width. Transitions keep their own
        /// width and duration. ContainTime is cleared on all of them, and StartTime and Left are
        /// chained from the given values.
        /// </summary>
        private List<TimeLineItemControl> SetPlaceholderMedia(int index, double left, double startTime)
        {
            List<TimeLineItemControl> timeLineItemControls = new List<TimeLineItemControl>();

            int lineCount = Children.Count;
            for (int i = index; i < lineCount; i++)
            {
                TimeLineItemControl item = Children[i] as TimeLineItemControl;
                timeLineItemControls.Add(item);
                if (item is MediaItem)
                {
                    if (_defWidth == 0)
                    {
                        _defWidth = item.Width;
                        _defDuration = item.Duration;
                    }
                    item.Tag = null;
                    item.Width = _defWidth;
                    item.Duration = _defDuration;
                }
                item.ContainTime = false;
                item.StartTime = startTime;

                if (item is MediaItem)
                {
                    item.Duration = TimeConverter.ConvertFromDistance(item.Width, item.UnitSize);
                }

                startTime += item.Duration;
                item.Left = left;
                left += item.Width;
            }

            return timeLineItemControls;
        }

        private double CalcMediaDuration(double startTime, double maxTime)
        {
            if (startTime < maxTime)
            {
                double duration = TimeConverter.ConvertFromDistance(_defWidth, UnitSize);
                if (startTime + duration > maxTime)
                {
                    duration = maxTime - startTime + 1;
                }

                return duration;
            }

            return 0;
        }

        private IList<TimeLineItemControl> GetAllText(TimeLinePanel timeLinePanel)
        {
            return timeLinePanel.GetTimeLineItemControlOfText();
        }

        /// <summary>
        /// Moves text items and back-video items whose ParentID is the clip by timeSub. For
        /// example, a clip that moves from 5000 to 3000 shifts its children by -2000. For
        /// back-video items with an AudioClipContent tag, the new start time is also written as a
        /// string into BlankLength.
        /// </summary>
        private void RefreshReleation(Guid mItemID, double timeSub, IList<TimeLineItemControl> textItemsList)
        {
            if (textItemsList.Count > 0)
            {
                foreach (TimeLineItemControl textControl in textItemsList.Where(t => t.ParentID == mItemID))
                {
                    if (textControl != null && textControl.ParentID == mItemID)
                    {
                        textControl.StartTime += timeSub;
                    }
                }
            }

            TimeLinePanel timeLinePanel = GetTimeLinePanel();

            VideoPanel audioPanel = timeLinePanel.GetBackVideoPanel();
            if (audioPanel != null && audioPanel.Children.Count > 0)
            {
                foreach (object obj in audioPanel.Children)
                {
                    TimeLineItemControl item = obj as TimeLineItemControl;
                    if ((item != null) && item.ParentID == mItemID)
                    {
                        item.StartTime += timeSub;

                        AudioClipContent audioClip = (item as FrameworkElement).Tag as AudioClipContent;
                        if (audioClip != null)
                        {
                            audioClip.ClipData.BlankLength = item.StartTime.ToString();
                        }
                    }
                }
            }
        }
        #endregion

        #region 播放速度…
        /// <summary>
        /// Returns the position of the first selected child if it is a MediaItem, and -1 if the
        /// selection is some other item. With nothing selected it returns the DefaultFirst item's
        /// position, or 0 when no such item exists.
        /// </summary>
        internal int GetMediaIndex()
        {
            int curIndex = 0;
            IEnumerable<ISelectable> selectabledItems = Children.OfType<ISelectable>();
            if (selectabledItems != null)
            {
                ISelectable iSelectedItem = selectabledItems.FirstOrDefault(t => t.IsSelected);
                if (iSelectedItem != null)
                {
                    if (iSelectedItem is MediaItem)
                    {
                        curIndex = Children.IndexOf(iSelectedItem as MediaItem);
                    }
                    else
                    {
                        curIndex = -1;
                    }
                }
                else
                {
                    MediaItem firstItem = selectabledItems.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);
                    if (firstItem != null)
                    {
                        curIndex = Children.IndexOf(firstItem);
                    }
                }
            }

            return curIndex;
        }

        /// <summary>
        /// Adds up the widths of all children, empty placeholders and transitions included, so the
        /// result is the full row width rather than the content width.
        /// </summary>
        public double GetContentItemWidth()
        {
            double width = 0;

            foreach (TimeLineItemControl item in Children)
            {
                width += item.Width;
            }

            return width;
        }

        /// <summary>
        /// Returns the first content child whose span covers the given time, or null. A media
        /// item's end is exclusive by one extra unit, so start 1000 and duration 500 match 1000 to
        /// 1498. A transition with the same values matches up to 1499.
        /// </summary>
        public TimeLineItemControl GetMediaPanelItem(double time)
        {
            TimeLineItemControl contentItem = null;
            foreach (var item in Children)
            {
                if (item is MediaItem)
                {
                    MediaItem mediaItem = item as MediaItem;
                    if ((mediaItem != null) && mediaItem.ContainElement && (mediaItem.StartTime <= time) && ((mediaItem.StartTime + mediaItem.Duration - 1) > time))
                    {
                        contentItem = mediaItem;
                        break;
                    }
                }
                else if (item is TransitionItem)
                {
                    TransitionItem transItem = item as TransitionItem;
                    if ((transItem != null) && transItem.ContainElement && (transItem.StartTime <= time) && ((transItem.StartTime + transItem.Duration) > time))
                    {
                        contentItem = transItem;
                        break;
                    }
                }
            }

            return contentItem;
        }

        #endregion
    }
}
