/*
 * Adds, reloads, moves, trims, splits, merges and deletes animation items that sit on text tracks,
 * each tied to one media item through ParentID, and keeps each animation's clip and transition
 * models in step with the editing service by sending JSON action batches through a transmitter.
 * Adding goes from the public AddAnimation through the service's AddFilterAsync, then back onto
 * the UI thread, where the private AddAnimation places the control on a track. Move, Trim, Split
 * and Merge first change the control's StartTime, StartTick, EndTick and Duration, then turn those
 * values into new In/Out strings on the model. Most methods reach the track through parentPanel,
 * so they need the constructor that takes a TimeLineItemPanel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Interfaces;
using SelneTro.Bll.Services;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;

namespace SelneTro.StoryTimeline.TimeLine.Unitity
{
    /// <summary>
    /// Works on animation controls of one timeline; the media panel, text panels, selection service
    /// and OptManager are all reached through the TimeLinePanel.
    /// </summary>
    class AnimationUnitity
    {
        /// <summary>
        /// Track this instance acts on; it stays null when the TimeLinePanel constructor is used on
        /// its own.
        /// </summary>
        private TimeLineItemPanel parentPanel;
        private TimeLinePanel timeLinePanel;
        /// <summary>
        /// Taken from timeLinePanel.Operator at construction; it supplies the animation service,
        /// transmitter, logger and OptData with the _filters and _videos logs.
        /// </summary>
        private OptManager operatorManage;
        public AnimationUnitity(TimeLinePanel timeLinePanel)
        {
            this.timeLinePanel = timeLinePanel;
            this.operatorManage = timeLinePanel.Operator;
        }
        /// <summary>
        /// Chains to the other constructor with the panel's own TimeLinePanel, so all three fields
        /// are set.
        /// </summary>
        public AnimationUnitity(TimeLineItemPanel parentPanel) : this(parentPanel.GetTimeLinePanel())
        {
            this.parentPanel = parentPanel;
        }
        /// <summary>
        /// Returns a plain null, not a Task, when the drop is rejected, so callers must check for
        /// null before awaiting.
        /// </summary>
        public Task<TimeLineItemControl> AddAnimation(MaterialModel data, int index)
        {
            if (index < 0)
                return null;
            // The index refers to the media panel's children, not to this text track, and must be
            // within range there.
            var item = parentPanel.GetTimeLinePanel().GetMediaPanel().Children[index] as TimeLineItemControl;
            // Only media items that contain an element and are not text effects can carry an
            // animation; any other control, or a non-control child, ends the drop.
            if (item == null 
                || item.TimeLineItemType != EnumType.TimeLineItemType.Media
                || !((IContainElement)item).ContainElement
                || ((ITextEffect)item).IsTextEffect)
                return null;
            var mItem = item;
            var clip = mItem.Tag as AddClipContent;
            if (clip == null)
                return null;
            // Rejects the drop when every text track already holds an animation for this media
            // item.
            if (!this.CanAddTextAnimation(mItem))
                return null;
            // The edit view is closed before the filter request is sent.
            MessengerHelper.Send(TimeLineTokenType.CloseEdit, false);
            // The continuation runs off the UI thread; Dispatcher.Invoke moves the control work
            // onto the panel's thread, and the Task's result is the new control.
            return parentPanel.GetTimeLinePanel().Operator.DefaultAnimationService.AddFilterAsync(clip.ID, data, "")
                .ContinueWith(t =>
                {
                    if (t.IsCompleted)
                        return parentPanel.Dispatcher.Invoke(() =>
                        {
                            var result = t.Result;
                            parentPanel.GetTimeLinePanel().Operator.Loger.Log(LogType.Behavior, $"Drag add:{""}>{data.Category}>{data.DisplayName}");                           
                            return this.AddAnimation(result, mItem);
                        });
                    return null;
                });
        }

        /// <summary>
        /// Returns true as soon as one text track has no control whose ParentID matches the media
        /// item. It returns false when there are no text tracks or each one already has such a
        /// child, which limits a media item to one animation per track.
        /// </summary>
        private bool CanAddTextAnimation(TimeLineItemControl mItem)
        {
            bool result = false;
            var textPanels = timeLinePanel.GetTextPanel();
            if (textPanels != null && textPanels.Count > 0)
            {
                foreach (var item in textPanels)
                {
                    var child = item.Children.OfType<TimeLineItemControl>()
                        .FirstOrDefault(t => t.ParentID == mItem.ID);
                    if (child == null)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the control from the service's result and places it on a track. It starts the
        /// control at the media item's StartTime, then selects it and seeks to that time.
        /// </summary>
        private TimeLineItemControl AddAnimation(AddFilterContent content, TimeLineItemControl mItem)
        {
            var item = new AnimationItem();
            item.ParentID = mItem.ID;
            item.StartTime = mItem.StartTime;
            // When In or Out is empty, length stays at MaxValue, so the Min and the comparison
            // below fall back to the media item's Duration.
            double length = double.MaxValue;
            if (!string.IsNullOrEmpty(content.In) && !string.IsNullOrEmpty(content.Out))
            {
                 length = double.Parse(content.Out) - double.Parse(content.In);
            }

            // Maximum records the media item's length; TrimSize later uses it to bound left-edge
            // moves.
            item.Maximum = mItem.Duration;
            item.EndTick = Math.Min(length, mItem.Duration);
            // With In "10" and Out "60", length is 50. On a 40-long media item, Duration and
            // EndTick both become 40.
            item.Duration = length > mItem.Duration ? mItem.Duration : length;
            item.Title = content.Title;
            item.DataContext = content.RawModel;
            item.Tag = content;
            item.Left = mItem.Left;
            item.UnitSize = parentPanel.UnitSize;
            // ClipIn keeps the raw material's In, which later becomes the base offset for
            // ClipContent.In.
            content.ClipIn = content.RawModel.In;
            var textPanels = parentPanel.GetTimeLinePanel().GetTextPanel();
            // If this track has no animation for the media item, the control goes here. Otherwise
            // the text tracks are scanned in order for the first one without one.
            var hasItem = parentPanel.Children.OfType<TimeLineItemControl>()
                .FirstOrDefault(t => t.ParentID == mItem.ID);
            if (hasItem == null)
            {
                int index = textPanels.IndexOf(parentPanel as TextPanel);
                // TrackIndex is the position of this track within the text-track list.
                content.TrackIndex = index;
                parentPanel.AddItem(item);
            }
            else
            {
                // index counts the tracks already passed, so TrackIndex ends up as the position of
                // the track that took the control. If every track already has one, the control is
                // not added and TrackIndex is left as it was.
                int index = 0;
                foreach (var child in textPanels)
                {
                    var hasChild = child.Children.OfType<TimeLineItemControl>()
                        .FirstOrDefault(t => t.ParentID == mItem.ID);
                    if (hasChild == null)
                    {
                        content.TrackIndex = index;
                        child.AddItem(item);
                        break;
                    }
                    index++;
                }
            }
            // The selection is cleared first, so the new control is the only item selected.
            parentPanel.GetTimeLinePanel().SelectionService.ClearSelection();
            parentPanel.GetTimeLinePanel().SelectionService.AddToSelection(item);
            parentPanel.GetTimeLinePanel().Seek((int)mItem.StartTime, true);
            return item;
        }
        /// <summary>
        /// Registers an existing control's raw model again as a filter on mItem's clip. When the
        /// request ends, the control's Tag and DataContext are replaced with the returned content
        /// and the control is inserted. The method returns before any of that happens.
        /// </summary>
        public void AddAnimation(TimeLineItemControl item, TimeLineItemControl mItem)
        {
            var animationModel = mItem.Tag as AddClipContent;
            var content = (item.Tag as AddFilterContent).RawModel;
            var  task = parentPanel.GetTimeLinePanel().Operator.DefaultAnimationService
                            .AddFilterAsync(animationModel.ID, content, "");
            task
                .ContinueWith(t =>
                {
                    if (t.IsCompleted)
                    {
                        parentPanel.Dispatcher.Invoke(() =>
                        {
                            item.Tag = task.Result;
                            item.DataContext = task.Result.RawModel;
                            // The insert position comes from the text track, based on the media
                            // item's Left.
                            var index = (parentPanel as TextPanel).GetItemPanelIndex(mItem.Left);
                            parentPanel.InsertItem(index, item);
                        });
                    }
                });            
        }
        #region 加载模版动画
        /// <summary>
        /// 加载动画
        /// </summary>
        /// <param name="content"></param>
        /// <param name="mItem"></param>
        public  void LoadAnimation(AddFilterContent content, TimeLineItemControl mItem)
        {
            // Rebuilds a control from saved content. Unlike AddAnimation, it takes StartTime from
            // content.In and keeps the offset into the media item in StartTick. With the media
            // item at 100, In "130" and Out "160", StartTime is 130, StartTick 30, Duration 30 (if
            // the media item is at least 30 long) and EndTick 60.
            var item = new AnimationItem();
            item.ParentID = mItem.ID;
            // content.In must hold a number here, because it is parsed before the empty check
            // below.
            item.StartTime = double.Parse(content.In);
            item.StartTick = item.StartTime - mItem.StartTime;
            double length = double.MaxValue;
            if (!string.IsNullOrEmpty(content.In) && !string.IsNullOrEmpty(content.Out))
            {
                length = double.Parse(content.Out) - double.Parse(content.In);
            }
            item.Maximum = mItem.Duration;
            item.Duration = length > mItem.Duration ? mItem.Duration : length;
            item.EndTick = item.Duration + item.StartTick;
            item.Title = content.Title;
            // DataContext here is the media item, whereas AddAnimation uses the raw model.
            item.DataContext = mItem;
            item.Tag = content;
            item.Left = mItem.Left;
            var textPanels = parentPanel.GetTimeLinePanel().GetTextPanel();
            var hasItem = parentPanel.Children.OfType<TimeLineItemControl>()
                .FirstOrDefault(t => t.ParentID == mItem.ID);
            // Track placement follows the same rule as in AddAnimation, but nothing is selected
            // and no seek is made.
            if (hasItem == null)
            {
                int index = textPanels.IndexOf(parentPanel as TextPanel);
                content.TrackIndex = index;
                parentPanel.AddItem(item);
            }
            else
            {
                int index = 0;
                foreach (var child in textPanels)
                {
                    var hasChild = child.Children.OfType<TimeLineItemControl>()
                        .FirstOrDefault(t => t.ParentID == mItem.ID);
                    if (hasChild == null)
                    {
                        content.TrackIndex = index;
                        child.AddItem(item);
                        break;
                    }
                    index++;
                }
            }
        }
        #endregion
        /// <summary>
        /// 删除动画
        /// </summary>
        public void DeleteAnimation(TimeLineItemControl item)
        {
            // The control leaves the track and the selection at once. Deleting on the service side
            // is asynchronous, and its outcome is only logged.
            if (parentPanel != null) parentPanel.Remove(item);
            parentPanel.GetTimeLinePanel().SelectionService.RemoveFromSelection(item);
            var content = item.Tag as AddFilterContent;
            var awaiter = parentPanel.GetTimeLinePanel().Operator.DefaultAnimationService.DeleteFilterAsync(content.ID)
                .GetAwaiter();
            awaiter.OnCompleted(() =>
                {
                    // GetResult gives the service's success flag; it throws again if the delete
                    // task faulted.
                    bool result = awaiter.GetResult();
                    // BeginInvoke queues the log call on the panel's dispatcher without waiting
                    // for it.
                    parentPanel.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        parentPanel.GetTimeLinePanel().Operator.Loger.Log(LogType.Operational, "Delete animation" + (result ? "success" : "fail"));
                    }));
                });
        }
        #region move
        /// <summary>
        /// 同轨道移动
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="mItem"></param>
        /// <param name="changed"></param>
        public void Move(TimeLineItemControl itemControl, TimeLineItemControl mItem, double changed)
        {
            // changed is a horizontal pixel offset; it becomes a time distance through the track's
            // UnitSize. Left and StartTime are each held at or after the media item's Left and
            // StartTime, so an animation cannot move before its media item starts.
            var distance = TimeConverter.ConvertFromDistance(changed, parentPanel.UnitSize);
            itemControl.Left = Math.Max(changed + itemControl.Left, mItem.Left);
            itemControl.StartTime =Math.Max(itemControl.StartTime + distance, mItem.StartTime) ;
            timeLinePanel.Seek((int)itemControl.StartTime, true);
            // UpdateIn sends the new position to the service, but only when the Tag is an
            // AnimationModel.
            UpdateIn(itemControl);
        }
        /// <summary>
        /// 跨轨道移动
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="mItem"></param>
        public void Move(TimeLineItemPanel srcPanel, TimeLineItemPanel desPanel, TimeLineItemControl itemControl, TimeLineItemControl mItem)
        {
            // Moves the control to another track and, possibly, another media item. It is aligned
            // to the new parent's Left while StartTime stays as it is, and no command is sent
            // here.
            srcPanel.Remove(itemControl);
            itemControl.ParentID = mItem.ID;
            itemControl.Left = mItem.Left;
            var mediaPanel = VisualHelper.FindVisualParent<MediaPanel>(mItem);
            // The insert position in the destination track is taken from the control's new Left.
            int index = (desPanel as TextPanel).GetItemPanelIndex(itemControl.Left);
            desPanel.InsertItem(index, itemControl);
            timeLinePanel.Seek((int)itemControl.StartTime, true);
        }
        public void UpdateIn(TimeLineItemControl itemControl)
        {
            // A Tag of any other type means nothing is updated or sent.
            if(itemControl.Tag is AnimationModel content)
                Update(itemControl, content);
        }
        /// <summary>
        /// Batch form of the private Update. For each control it gets the delete actions for its
        /// current filter, then adds a fresh AddClip and AddTransition built from the control's new
        /// timing. Every action goes out in one command.
        /// </summary>
        public void Update(List<TimeLineItemControl> itemList)
        {
            if (itemList == null || itemList.Count == 0)
                return;
            var actionList = new List<IAction>();
            foreach (var item in itemList)
            {
                var content = item.Tag as AnimationModel;
                // Controls whose Tag is not an AnimationModel are skipped.
                if (content == null) continue;
                var actions =
                    ClipHelper.GetDelFilterAction(content.ID, this.operatorManage.OptData);
                // A missing filter ends the whole call, so nothing is sent, even for controls
                // already handled in this loop.
                if (actions == null)
                {
                    this.operatorManage.Loger.Log(LogType.Error, $"Failed to delete animation,No effects found with id={content.ID}");
                    return;
                }
                // Out is the last frame, counted inclusively. A StartTime of 120.7 and Duration of
                // 30 give newIn 120, newOut (int)149.7 = 149 and newLength 29.
                int newIn = (int)item.StartTime;
                int newOut = (int)(item.StartTime + item.Duration - 1);
                // ClipContent.In is the offset into the source material: the raw model's In plus
                // the part trimmed off the left edge.
                var inTrack = content.RawModel.In + item.StartTick;
                var newLength = newOut - newIn;
                content.In = newIn.ToString();
                content.Out = newOut.ToString();
                // BlankLength positions the clip on its track, so it gets the same track frame as
                // the transition's In.
                content.ClipContent.BlankLength = newIn.ToString();
                content.ClipContent.In = inTrack.ToString();
                content.ClipContent.Out = newLength.ToString();
                content.TransitionContent.In = newIn.ToString();
                content.TransitionContent.Out = newOut.ToString();
                var newClip = new JsonActionBase((MovieCommand.AddClip),
                    content.ClipContent);

                actions.Add(newClip);
                var newTransition = new JsonActionBase((MovieCommand.AddTransition),
                    content.TransitionContent);
                actions.Add(newTransition);
                // The model is appended to the filter log and to its clip's effect list for each
                // control in the batch.
                this.operatorManage.OptData.Logs._filters.Add(content);
                content.ClipContent.EffectIds.Add(content);
                actionList.AddRange(actions);


            }
            // The command is built and sent on a thread-pool task, so the method returns before
            // sending.
            Task.Factory.StartNew(() =>
            {
                string str = CommandBuilder.BuildMultActionCommand(actionList);
                operatorManage.DefaultAnimationService.Transmitter.SendContent(str);
            });

        }
        /// <summary>
        /// Single-control form used after a move. It replaces the filter by deleting it and adding
        /// the clip and transition again with In/Out computed from StartTime and Duration, as in
        /// the list form.
        /// </summary>
        private void Update(TimeLineItemControl itemControl, AnimationModel content)
        {
            var actions =
                ClipHelper.GetDelFilterAction(content.ID, this.operatorManage.OptData);
            // When no existing filter matches the ID, only an error is logged; the model is left
            // unchanged and nothing is sent.
            if (actions == null)
            {
                this.operatorManage.Loger.Log(LogType.Error, $"Failed to delete animation,No effects found with id={content.ID}");
                return;
            }
            int newIn = (int)itemControl.StartTime;
            int newOut = (int)(itemControl.StartTime + itemControl.Duration - 1);
            var inTrack = content.RawModel.In + itemControl.StartTick;
            var newLength = newOut - newIn;
            content.In = newIn.ToString();
            content.Out = newOut.ToString();
            content.ClipContent.BlankLength = newIn.ToString();
            content.ClipContent.In = inTrack.ToString();
            content.ClipContent.Out = newLength.ToString();
            content.TransitionContent.In = newIn.ToString();
            content.TransitionContent.Out = newOut.ToString();
            var newClip = new JsonActionBase((MovieCommand.AddClip),
                content.ClipContent);

            actions.Add(newClip);
            var newTransition = new JsonActionBase((MovieCommand.AddTransition),
                content.TransitionContent);
            actions.Add(newTransition);
            // The model is registered on the calling thread, as in the list form; only sending
            // happens on the background thread.
            this.operatorManage.OptData.Logs._filters.Add(content);
            content.ClipContent.EffectIds.Add(content);
            Task.Factory.StartNew(() =>
            {
                var str = CommandBuilder.BuildMultActionCommand(actions);
                operatorManage.DefaultAnimationService.Transmitter.SendContent(str);
            });
        }
        #endregion

        #region trim
        /// <summary>
        /// 切割
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="changed"></param>
        public double Trim(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            // Resizes from one edge and returns the change in Duration, negative for a shrink. It
            // returns 0 when the limits in TrimSize left the Duration unchanged, and in that case
            // no command is sent.
            var oldDuration = itemControl.Duration;
            TrimSize(itemControl, alignment, changed);
            var duration = itemControl.Duration;
            if (duration != oldDuration)
            {
                // Duration 40 from StartTime 100 gives newIn 100 and newOut 139.
                int newIn = (int)itemControl.StartTime;
                int newOut = (int)(itemControl.StartTime + itemControl.Duration - 1);
                TrimAnimation(itemControl, newIn, newOut);
                return duration - oldDuration;
            }
            return 0;
        }
        /// <summary>
        /// Sends the control's current timing to the service without changing its geometry.
        /// </summary>
        public void UpdateAnimation(TimeLineItemControl itemControl)
        {
            var mediaItem = timeLinePanel.GetMediaPanel().GetMediaItemByID(itemControl.ParentID);
            int newIn = (int)itemControl.StartTime;
            int newOut = (int)(itemControl.StartTime + itemControl.Duration - 1);
            TrimAnimation(itemControl, newIn, newOut);
        }
        /// <summary>
        /// 切割Animation大小
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="alignment"></param>
        /// <param name="changed"></param>
        private void TrimSize(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            // Smallest gap kept between StartTick and EndTick, so a trim never shrinks the control
            // to zero length.
            double minLeft = 0.1;
            // The parent media item must be among the media panel's children; its Left and Width
            // bound the edges.
            var mItem = timeLinePanel.GetMediaPanel().Children.OfType<MediaItem>()
                .FirstOrDefault(t => t.ID == itemControl.ParentID);
            var mLeft = mItem.Left;
            int inLimit = 0;
            switch (alignment)
            {
                // StartTick and EndTick are offsets inside the media item. Dragging the left edge
                // changes StartTick, and StartTime moves by the same amount.
                case HorizontalAlignment.Left:
                    if (changed > 0)
                    {
                        var distance = TimeConverter.ConvertFromDistance(changed, itemControl.UnitSize);

                        var oldStartTick = itemControl.StartTick;
                        // Shrinking from the left stops 0.1 before EndTick.
                        itemControl.StartTick =  Math.Min(itemControl.StartTick + distance,
                            itemControl.EndTick - minLeft);
                        if (oldStartTick != itemControl.StartTick)
                            itemControl.StartTime =itemControl.StartTime + (itemControl.StartTick - oldStartTick);
                            // Left moves only while StartTick is above zero. The move is limited
                            // by the width that Maximum converts to, less MinWidth, and Left stays
                            // at least MinWidth inside the media item's right edge.
                            if (itemControl.StartTick > 0)
                        {
                            var itemLeft = itemControl.Left;
                            var recordLeft = TimeConverter.ConvertToDistance(itemControl.Maximum, itemControl.UnitSize);
                            var left = itemLeft + Math.Min(changed, recordLeft - itemControl.MinWidth);
                            left = Math.Min(mLeft + mItem.Width - itemControl.MinWidth, left);
                            itemControl.Left = left;
                        }
                        // Duration never falls below the 0.1 floor.
                        itemControl.Duration = Math.Max(itemControl.EndTick - itemControl.StartTick, minLeft);
                    }
                    else
                    {
                        // A changed value of 0 also comes here, with a distance of 0.
                        var distance = TimeConverter.ConvertFromDistance(-changed, itemControl.UnitSize);
                        double recordStart = itemControl.StartTick;
                        double newStart = itemControl.StartTick - distance;
                        var oldStartTick = itemControl.StartTick;
                        // Extending left stops at StartTick 0, the media item's start. With
                        // StartTick 10 and a drag worth 15, newStart is -5, StartTick becomes 0
                        // and StartTime drops by 10.
                        itemControl.StartTick = Math.Max(newStart, inLimit);
                        if (oldStartTick != itemControl.StartTick)
                            itemControl.StartTime = itemControl.StartTime + (itemControl.StartTick - oldStartTick);
                        if (itemControl.StartTick >= 0)
                        {
                            var itemLeft = itemControl.Left;
                            var recordLeft = TimeConverter.ConvertToDistance(itemControl.Maximum, itemControl.UnitSize);
                            // Left shifts by the pixel length of the tick change actually applied,
                            // not the raw drag. It is held at 0 or more and at the media item's
                            // Left or more.
                            var left = Math.Max(
                                itemLeft - TimeConverter.ConvertToDistance( recordStart - itemControl.StartTick, itemControl.UnitSize),
                                0);
                            if (left >= mLeft)
                            {
                                itemControl.Left = left;
                            }
                            else
                            {
                                itemControl.Left = mLeft;
                            }
                        }
                        itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
                    }
                    break;
                // Dragging the right edge changes only EndTick; StartTick and StartTime stay
                // fixed.
                case HorizontalAlignment.Right:
                    if (changed > 0)
                    {
                        var distance = TimeConverter.ConvertFromDistance(changed, itemControl.UnitSize);
                        var left = itemControl.Left;
                        // others is the room left before the media item ends. With media Duration
                        // 100, control Duration 30 and a 20-tick offset from the media item's
                        // Left, others is 50, so a drag worth 70 adds only 50.
                        var others = mItem.Duration - itemControl.Duration - TimeConverter.ConvertFromDistance(left - mLeft, itemControl.UnitSize);
                        // EndTick is also capped at the media item's Duration.
                        itemControl.EndTick = Math.Min(itemControl.EndTick + Math.Min(distance, others)
                            , mItem.Duration);
                        itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
                    }
                    else
                    {
                        var distance = TimeConverter.ConvertFromDistance(-changed, itemControl.UnitSize);
                        // Shrinking from the right keeps EndTick at least 0.1 past StartTick.
                        itemControl.EndTick = Math.Max(itemControl.EndTick - distance, itemControl.StartTick + minLeft);
                        itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
                    }
                    break;
                default:
                    break;
            }
            // The track redraws the control after each change.
            parentPanel.UpdateBackTimeLineItem(itemControl);
        }
        /// <summary>
        /// 更改Clip in out 和 transition in out
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="newIn"></param>
        /// <param name="newOut"></param>
        private void TrimAnimation(TimeLineItemControl itemControl, int newIn, int newOut)
        {
            // Edits the existing clip and transition rather than replacing them. AlterClip and
            // AlterTransition go out in one command, sent on the calling thread.
            var content = itemControl.Tag as AnimationModel;
            if (content == null)
                return;
            // As in Update, the source offset is the raw In plus StartTick, so trimming the left
            // edge skips that many frames of the material.
            var inTrack = content.RawModel.In + itemControl.StartTick;
            var newLength = newOut - newIn;
            var action = operatorManage.DefaultAnimationService;
            // Without an animation service, neither the model nor the service is changed.
            if (action != null)
            {
                content.In = newIn.ToString();
                content.Out = newOut.ToString();
                content.ClipContent.BlankLength = newIn.ToString();
                content.ClipContent.In = inTrack.ToString();
                content.ClipContent.Out = newLength.ToString();
                // The alter-clip action gets -1 as its index argument, and its IndexOld is set to
                // -1 as well.
                var clip = content.ClipContent.ToAlterClip(inTrack.ToString(), newLength.ToString(), -1);
                clip.IndexOld = -1;
                content.TransitionContent.In = newIn.ToString();
                content.TransitionContent.Out = newOut.ToString();
                var list = new List<IAction>();
                var m1 = new JsonActionBase((MovieCommand.AlterClip), clip);
                var m2 = new JsonActionBase((MovieCommand.AlterTransition), content.TransitionContent);
                list.Add(m1);
                list.Add(m2);
                string str = CommandBuilder.BuildMultActionCommand(list);
                action.Transmitter.SendContent(str);
            }
        }
        #endregion

        #region Split; Split Animation should new a model
        /// <summary>
        /// 在指定位置分割
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="currentTime"></param>
        public Task<TimeLineItemControl> SplitAnimation(TimeLineItemControl itemControl, double currentTime)
        {
            // Splits at currentTime. The control is trimmed to end there, and a second animation
            // is created from a copy of its material. With StartTime 100 and currentTime 140,
            // newOut is 40, EndTick becomes 41 and TrimAnimation gets In 100 and Out 140.
            var newOut = (int)(currentTime - itemControl.StartTime);
            var content = itemControl.Tag as AddFilterContent;
            // A Tag that is not an AddFilterContent gives a null Task, not a Task holding null.
            if (content == null)
            {
                return null;
            }
            // DataContext must be a MaterialModel, because its fields are copied into the new
            // model.
            var data = itemControl.DataContext as MaterialModel;
            // fpsLength is the original span taken from In/Out before the trim. It becomes the
            // copy's FpsLength, which CreateAnimationModel then caps to the clip's span.
            var fpsLength = int.Parse(content.Out) - int.Parse(content.In);
            //获取in点 //获取内部out点
            var newIn = (int)itemControl.StartTime;
            itemControl.EndTick = newOut + 1;
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
            TrimAnimation(itemControl, newIn, newOut + newIn);

            // The copy starts at In 0 and leaves out the display name, so the new clip's title
            // comes from an unset DisplayName.
            var dataCopy = new MaterialModel()
            {
                In = 0,
                Category = data.Category,
                Duration = data.Duration,
                FpsLength = fpsLength,
                Fps = data.Fps,
                ThumImagePath = data.ThumImagePath,
                EffectName = data.EffectName,
                EffectJson = data.EffectJson,
                Paths = data.Paths,
                PreviewPath = data.PreviewPath,
                _Type = data._Type,
                EditUrl = data.EditUrl,
                PlayUrl = data.PlayUrl
            };
            var mItem = timeLinePanel.GetMediaPanel().GetMediaItemByID(itemControl.ParentID);
            // The second part is placed by the private AddAnimation, which starts it at the media
            // item's StartTime.
            return AddSplitAnimation(dataCopy, mItem);
        }
        /// <summary>
        /// The model is built on a thread-pool task. When that succeeds, the command is sent on a
        /// separate task while the control is added on the UI thread, so the send and the UI insert
        /// are not ordered against each other.
        /// </summary>
        public Task<TimeLineItemControl> AddSplitAnimation(MaterialModel data, MediaItem mItem)
        {
            var animationModel = mItem.Tag as AddClipContent;
            string clipID = animationModel.ID;
            return Task<AnimationModel>.Factory.StartNew(() =>CreateAnimationModel(data, clipID))
                .ContinueWith(t =>
                {
                    // A null model, meaning no clip was found, gives a Task whose result is null.
                    if (t.IsCompleted && t.Result != null)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            SendAnimationCommand(t.Result);
                        });

                        return parentPanel.Dispatcher.Invoke(() =>
                        {
                            return this.AddAnimation(t.Result, mItem);
                        });
                    }
                    return null;
                });
        }

        /// <summary>
        /// Builds a clip plus a composite transition that overlays the material on the media clip.
        /// It returns null when no clip in the video log has clipID.
        /// </summary>
        private AnimationModel CreateAnimationModel(MaterialModel data, string clipID)
        {
            var track = this.operatorManage.OptData.Logs._videos.FirstOrDefault(a => a.ID == clipID);
            if (track == null)
            {
                ((IOperitional) operatorManage.DefaultAnimationService).Loger.Log(LogType.Error,
                    $"Failed to delete animation,No clip found with id={clipID}");
                return null;
            }
            // GetInOutInTrack gives the clip's start and end positions on its track, and the
            // animation is placed relative to that start.
            var inOutIn = ClipHelper.GetInOutInTrack(track, operatorManage.OptData.Logs._videos);
            var fpsLength = inOutIn.Item2 - inOutIn.Item1;
            // With the clip at 200..500, data.In 0 and FpsLength 120: length is 120, BlankLength
            // "200", clip In "0" and Out "120", and the transition runs 200 to 320.
            var length = data.FpsLength > fpsLength ? fpsLength : data.FpsLength;
            var trackInLocal = inOutIn.Item1 + data.In;
            var trackOutLocal = inOutIn.Item1 + length;
            var clipModel = new AddClipContent()
            {
                BlankLength = trackInLocal.ToString(),
                In = data.In.ToString(),
                Out = length.ToString(),
                Index = -1,
                MltService = "avformat",
                Resource = data.PreviewPath,
                Title = data.DisplayName,
                Type = ClipType.Other.ToString(),
                TrackID = "Track1",
                RawModel = data
            };
            var transitionModel = new AddTransitionContent()
            {
                In = trackInLocal.ToString(),
                Out = trackOutLocal.ToString(),
                TrackID_A = track.TrackID,
                TrackID_B = clipModel.TrackID,
                TrackType = TransitionCategory.Avfilter,
                Title = "composite"
            };
            // The clip stores the transition's ID, which links the pair.
            clipModel.TransitionId = transitionModel.ID;
            var animationModel = new AnimationModel(clipModel, transitionModel);
            animationModel.In = trackInLocal.ToString();
            animationModel.Out = trackOutLocal.ToString();
            animationModel.RawModel = data;
            animationModel.Title = data.DisplayName;
            animationModel.TrackID = clipModel.TrackID;
            animationModel.Index = clipModel.Index;

            // The model is registered in the filter log and in the clip's effect list before any
            // command is sent; this runs on the worker thread.
            this.operatorManage.OptData.Logs._filters.Add(animationModel);
            track.EffectIds.Add(animationModel);
            return animationModel;
        }

        /// <summary>
        /// Sends AddClip followed by AddTransition in one command through the text-filter service's
        /// transmitter, not the animation service's.
        /// </summary>
        private void SendAnimationCommand(AnimationModel animationModel)
        {
            var actions = new List<IAction>();
            var m1 = new JsonActionBase((MovieCommand.AddClip), animationModel.ClipContent);
            actions.Add(m1);
            var m2 = new JsonActionBase((MovieCommand.AddTransition), animationModel.TransitionContent);
            actions.Add(m2);
            string str = CommandBuilder.BuildMultActionCommand(actions);
            operatorManage.TextFilterService.Transmitter.SendContent(str);
        }
        /// <summary>
        /// 分离item
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="newItem"></param>
        public void SplitAnimation(TimeLineItemControl itemControl, TimeLineItemControl newItem, double currentTime)
        {
            // Trims itemControl to end at currentTime; only itemControl is changed here. With
            // StartTime 100 and currentTime 140, EndTick becomes 40 (without the +1 of the Task
            // form) and the commands carry In 100 and Out 140.
            var newOut = (int)(currentTime - itemControl.StartTime);
            var animation = itemControl.Tag as AddFilterContent;
            if (animation == null) return;
            //获取in点 //获取内部out点
            var newIn = (int)itemControl.StartTime;
            itemControl.EndTick = newOut;
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
            TrimAnimation(itemControl, newIn, newOut + newIn);
        }
        /// <summary>
        /// 合并item
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="newItem"></param>
        public void MergeAnimation(TimeLineItemControl itemControl, TimeLineItemControl newItem)
        {
            // Stretches itemControl to end where newItem ends, keeping its start. Here, newItem
            // itself is left unchanged and no delete is sent for it. With itemControl at 100 and
            // newItem at 140 with Duration 30, newOut is 70, EndTick becomes 70 and the commands
            // carry In 100 and Out 170.
            var newOut = (int)(newItem.StartTime + newItem.Duration - itemControl.StartTime);
            var clip = itemControl.Tag as AddFilterContent;
            if (clip == null) return;
            //trim current  
            var newIn = (int)itemControl.StartTime;
            itemControl.EndTick = newOut;
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
            TrimAnimation(itemControl, newIn, newOut + newIn);
        }
        #endregion
    }
}
