/*
 * Carries out clip edits on the media strip and keeps three things in step: the strip's children,
 * the project log's video list (Videos) and the engine commands. Children alternate between a clip
 * at even index 2k and a transition slot at 2k + 1, and a clip's Index is its child index / 2,
 * which is also its place in Videos. Each edit changes the children and Videos, collects the
 * MediaUpdate or PanAndZoomUpdate pieces into one CommandModel and usually finishes in
 * AfterStripChanged. That step renumbers the clips, relays start times, appends the media update,
 * queues everything through CommandFactory and moves hanging text and animation items back under
 * their clips. Paired methods undo each other: add and delete, split and merge, quick split and
 * merge list, and save and unsave trim.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.ProjectManagementModel;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.Unitity.PanAndZoom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SelneTro.StoryTimeline.TimeLine.Unitity
{
    /// <summary>
    /// Clip edits on the media strip (Track0): add, delete, move, split, trim, effects, pan and
    /// zoom, sound separation. Each changes the strip and the project log and queues the engine
    /// commands (built by MediaUpdate / PanAndZoomUpdate) through CommandFactory.
    /// </summary>
    public class MediaUnitity : UnitityLog
    {
        /// <summary>
        /// Each constructor finds the other object from the one it gets, so both fields are always
        /// set.
        /// </summary>
        private readonly TimeLinePanel timeLinePanel;
        private readonly MediaPanel parentPanel;

        public MediaUnitity(TimeLinePanel timeLinePanel)
        {
            this.timeLinePanel = timeLinePanel;
            this.parentPanel = timeLinePanel.GetMediaPanel();
        }

        public MediaUnitity(MediaPanel mediaPanel)
        {
            this.parentPanel = mediaPanel;
            this.timeLinePanel = mediaPanel.GetTimeLinePanel();
        }

        private OptManager Operator
        {
            get { return timeLinePanel.Operator; }
        }

        /// <summary>
        /// The project log's video list, kept in the same order as the clips on the strip.
        /// </summary>
        private TrackVideos Videos
        {
            get { return Operator.OptData.Logs._videos; }
        }

        #region add / delete

        /// <summary>
        /// Puts new clips of the materials at the child index, one after another.
        /// </summary>
        public List<TimeLineItemControl> AddMediaList(List<MaterialModel> modelList, int index)
        {
            var update = new MediaUpdate(timeLinePanel);
            var items = new List<TimeLineItemControl>();
            foreach (var data in modelList)
            {
                // Every content in the batch gets the same clip number index / 2; RefreshIndex in
                // AfterStripChanged renumbers them once they are placed.
                AddClipContent clipContent = update.GetClipContent(data, index / 2);
                MediaItem item = MediaItem.CreateMediaItem(clipContent, parentPanel.UnitSize, false);
                items.Add(item);
            }
            AddMediaList(items, index);
            return items;
        }

        /// <summary>
        /// Puts the clips at the child index, one after another (also the redo of an add).
        /// </summary>
        public void AddMediaList(List<TimeLineItemControl> itemList, int index)
        {
            var update = new MediaUpdate(timeLinePanel);
            var command = new CommandModel();
            foreach (var item in itemList)
            {
                // InsertClip may move the index, for example to the first empty slot. The index it
                // returns plus 2 makes the next clip follow directly, so index 4 on a strip with
                // no empty slot before it gives clips at 4, 6 and 8.
                index = InsertClip(index, item);
                var add = update.GetAddCommand(item.Tag as AddClipContent);
                command.Add(add.JsonContentList);
                index += 2;
            }
            // The whole batch goes to the engine as one queued command.
            AfterStripChanged(command);
        }

        /// <summary>
        /// Puts deleted clips back at the child indexes they had.
        /// </summary>
        public Task AddMediaItemBatch(Dictionary<int, TimeLineItemControl> itemsDictionary)
        {
            var update = new MediaUpdate(timeLinePanel);
            var command = new CommandModel();
            // Indexes are restored in ascending order, so an earlier reinsertion does not shift
            // the later recorded positions. For example, keys 2 and 6 insert at 2 and then at 6.
            foreach (var pair in itemsDictionary.OrderBy(t => t.Key))
            {
                InsertClip(pair.Key, pair.Value);
                command.Add(update.GetAddCommand(pair.Value.Tag as AddClipContent).JsonContentList);
            }
            AfterStripChanged(command);
            // All work is done synchronously; the returned Task is already complete.
            return Task.FromResult(true);
        }

        public void DeleteMediaList(List<TimeLineItemControl> itemList)
        {
            var update = new MediaUpdate(timeLinePanel);
            var command = new CommandModel();
            foreach (var item in itemList)
            {
                // Items no longer on the strip are skipped, so deleting the same item twice adds
                // nothing the second time.
                if (!parentPanel.Children.Contains(item))
                {
                    continue;
                }
                // The delete command is built while the item is still on the strip and in Videos.
                command.Add(update.GetDeleteCommand(item).JsonContentList);
                Videos.Remove(item.Tag as AddClipContent);
                parentPanel.Remove(item);
                // A deleted item is also dropped from the selection.
                timeLinePanel.SelectionService.RemoveFromSelection(item);
            }
            AfterStripChanged(command);
        }

        /// <summary>
        /// Builds the strip of a loaded project (clips in order; no engine command).
        /// </summary>
        public List<MediaItem> LoadMediaData(TrackVideos trackVideos)
        {
            // A loaded project's clips are appended in order. No engine command is queued, and
            // renumbering and relayout happen once at the end.
            var items = new List<MediaItem>();
            foreach (AddClipContent clipContent in trackVideos)
            {
                MediaItem item = MediaItem.CreateMediaItem(clipContent, parentPanel.UnitSize, false);
                parentPanel.AddItem(item);
                items.Add(item);
            }
            RefreshIndex();
            parentPanel.UpdateAllStartTime();
            return items;
        }

        /// <summary>
        /// A filled transition at the child index, else null.
        /// </summary>
        public TimeLineItemControl GetTransition(int index)
        {
            // An out-of-range index or an empty transition slot both give null.
            if (index < 0 || index >= parentPanel.Children.Count)
            {
                return null;
            }
            var item = parentPanel.Children[index] as TransitionItem;
            return item != null && item.ContainElement ? item : null;
        }

        #endregion

        #region move

        /// <summary>
        /// Moves the clip (with the slot after it) from one child index to another; the items
        /// hanging on clips follow. When recorded, returns the steps that moved them.
        /// </summary>
        public List<IExecuteCommand> MoveMedia(int oldIndex, int newIndex, bool isRecord)
        {
            // oldIndex must be a valid child index; a non-clip child or an unchanged index returns
            // null without any change.
            var mItem = parentPanel.Children[oldIndex] as MediaItem;
            if (mItem == null || oldIndex == newIndex)
            {
                return null;
            }
            // The slot after the clip travels with it, so the alternating clip and slot layout
            // survives the move.
            var slot = parentPanel.Children[oldIndex + 1] as TransitionItem;
            parentPanel.Children.Remove(mItem);
            if (slot != null)
            {
                parentPanel.Children.Remove(slot);
            }
            // newIndex counts children after the clip and its slot are removed, and is clamped to
            // that range. For example, with 6 children, moving the clip at 0 to 4 leaves 4
            // children, so the pair goes to the end at 4 and 5.
            int target = Math.Max(Math.Min(newIndex, parentPanel.Children.Count), 0);
            parentPanel.Children.Insert(target, mItem);
            if (slot != null)
            {
                parentPanel.Children.Insert(target + 1, slot);
            }
            // The slots' neighbours change with the move, so their parent IDs are recomputed
            // before the command is built.
            RefreshTransitionParents();

            // The move command gets the old index and the clamped target; the clips' Index values
            // still hold the old numbering at this point.
            var command = new MediaUpdate(timeLinePanel).GetMoveCommand(mItem, oldIndex, target);
            RefreshIndex();
            parentPanel.UpdateAllStartTime();
            // The move is queued on its own, without the media update or the RefreshPosition that
            // AfterStripChanged adds.
            CommandFactory.Instance.AddCommand(command);
            var follow = FollowParents();
            // Hanging items are always moved; the steps that moved them are returned only when the
            // move is recorded.
            return isRecord ? follow : null;
        }

        #endregion

        #region split / merge

        /// <summary>
        /// Cuts the clip at the timeline frame; the second part becomes a new clip after it.
        /// </summary>
        public MediaItem SplitMedia(MediaItem mItem, double currentTime)
        {
            var clipContent = mItem.Tag as AddClipContent;
            // The copy shares RawModel and Resource but not EffectIds, so the second part starts
            // without effects.
            var newContent = CopyClip(clipContent);
            var newItem = MediaItem.CreateMediaItem(newContent, parentPanel.UnitSize, mItem.IsTextEffect);
            SplitMedia(mItem, newItem, currentTime);
            return newItem;
        }

        /// <summary>
        /// Cuts the clip at the timeline frame and puts the given clip (its second part) after it.
        /// </summary>
        public void SplitMedia(MediaItem mItem, MediaItem newItem, double currentTime)
        {
            var clipContent = mItem.Tag as AddClipContent;
            var newContent = newItem.Tag as AddClipContent;
            int clipIn = int.Parse(clipContent.In);
            int clipOut = int.Parse(clipContent.Out);
            // The offset is the timeline frame minus the clip's start, truncated. For example, In
            // 200, Out 399, StartTime 1000 and currentTime 1050 give offset 50 and splitFrame 250,
            // leaving parts 200–249 and 250–399.
            int offset = (int)(currentTime - mItem.StartTime);
            int splitFrame = clipIn + offset;
            // Both parts must be at least GetMinFPS() frames long; otherwise nothing changes and
            // the new item stays off the strip.
            if (offset < TimeConverter.GetMinFPS() || clipOut - splitFrame + 1 < TimeConverter.GetMinFPS())
            {
                return;
            }
            newContent.In = splitFrame.ToString();
            newContent.Out = clipOut.ToString();
            // The second part's range is set before it is inserted, so its width is already right
            // when it lands.
            newItem.RefreshStartEndTick();

            var update = new MediaUpdate(timeLinePanel);
            // The first part keeps In through splitFrame - 1, and its item re-reads the range
            // right after the command is built.
            var command = update.GetUpdateCommand(mItem, clipIn, splitFrame - 1, clipContent.Index);
            mItem.RefreshStartEndTick();
            int index = parentPanel.Children.IndexOf(mItem);
            // index + 2 is the position after the clip's transition slot.
            InsertClip(index + 2, newItem);
            // The update and the add go to the engine as one command.
            command.Add(update.GetAddCommand(newContent).JsonContentList);
            AfterStripChanged(command);
        }

        /// <summary>
        /// Joins the second part back onto the clip (undo of a split).
        /// </summary>
        public void MergeMedia(MediaItem mItem, MediaItem newItem)
        {
            MergeMediaList(mItem, new List<MediaItem> { newItem });
        }

        /// <summary>
        /// Splits the clip into the given source ranges (In, Out): the clip keeps the first, new
        /// clips after it take the others.
        /// </summary>
        public List<MediaItem> QucikSplitMedia(MediaItem mItem, List<Tuple<int, int, string, string>> splitList)
        {
            var clipContent = mItem.Tag as AddClipContent;
            var newItems = new List<MediaItem>();
            // One new item is made for each range after the first; the first range stays with the
            // original clip.
            for (int i = 1; i < splitList.Count; i++)
            {
                var newItem = MediaItem.CreateMediaItem(CopyClip(clipContent), parentPanel.UnitSize, mItem.IsTextEffect);
                newItems.Add(newItem);
            }
            QucikSplitMedia(mItem, newItems, splitList);
            return newItems;
        }

        public void QucikSplitMedia(MediaItem mItem, List<MediaItem> newItemList, List<Tuple<int, int, string, string>> splitList)
        {
            // A null or empty list leaves the clip untouched.
            if (splitList == null || splitList.Count == 0)
            {
                return;
            }
            var clipContent = mItem.Tag as AddClipContent;
            var update = new MediaUpdate(timeLinePanel);
            // The original clip takes the first (In, Out) range.
            var command = update.GetUpdateCommand(mItem, splitList[0].Item1, splitList[0].Item2, clipContent.Index);
            mItem.RefreshStartEndTick();
            int index = parentPanel.Children.IndexOf(mItem);
            // New items are paired with ranges from the second onward; the loop stops at whichever
            // list runs out first.
            for (int i = 0; i < newItemList.Count && i + 1 < splitList.Count; i++)
            {
                var newItem = newItemList[i];
                var newContent = newItem.Tag as AddClipContent;
                newContent.In = splitList[i + 1].Item1.ToString();
                newContent.Out = splitList[i + 1].Item2.ToString();
                newItem.RefreshStartEndTick();
                // Each part goes after the previous one. For example, a clip at 2 with ranges
                // (0,99), (100,149) and (150,299) keeps 0–99, and new parts land at 4 and 6.
                index += 2;
                index = InsertClip(index, newItem);
                command.Add(update.GetAddCommand(newContent).JsonContentList);
            }
            AfterStripChanged(command);
        }

        /// <summary>
        /// Removes the split parts and gives the clip their whole source range again.
        /// </summary>
        public void MergeMediaList(MediaItem mItem, List<MediaItem> newItemList)
        {
            var clipContent = mItem.Tag as AddClipContent;
            var update = new MediaUpdate(timeLinePanel);
            var command = new CommandModel();
            // The merged range runs from the smallest In to the largest Out. For example, 200–249
            // and 250–399 give 200–399, and any gap between parts is filled in.
            int clipIn = int.Parse(clipContent.In);
            int clipOut = int.Parse(clipContent.Out);
            foreach (var item in newItemList)
            {
                var content = item.Tag as AddClipContent;
                clipIn = Math.Min(clipIn, int.Parse(content.In));
                clipOut = Math.Max(clipOut, int.Parse(content.Out));
                // A part already off the strip still widens the range but gets no delete command.
                if (parentPanel.Children.Contains(item))
                {
                    command.Add(update.GetDeleteCommand(item).JsonContentList);
                    Videos.Remove(content);
                    parentPanel.Remove(item);
                }
            }
            // The clip's update is appended after the deletes, in the same command.
            command.Add(update.GetUpdateCommand(mItem, clipIn, clipOut, clipContent.Index).JsonContentList);
            mItem.RefreshStartEndTick();
            AfterStripChanged(command);
        }

        /// <summary>
        /// Puts the items hanging on the clip (and on every clip after it) under their clips again.
        /// </summary>
        public void UpdateReleationItem(MediaItem mItem)
        {
            FollowParents();
        }

        #endregion

        #region trim

        /// <summary>
        /// Moves one edge of the clip by the given pixels (Left: positive shortens, Right: positive
        /// lengthens) within its source; returns the pixels actually applied.
        /// </summary>
        public double Trim(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            var mItem = itemControl as MediaItem;
            var clipContent = itemControl.Tag as AddClipContent;
            if (mItem == null || clipContent == null)
            {
                return 0;
            }
            // The pixel change is turned into whole frames by GetChangedTime.
            int frames = itemControl.GetChangedTime(alignment, changed);
            int minFps = TimeConverter.GetMinFPS();
            double startTick = itemControl.StartTick;
            double endTick = itemControl.EndTick;
            if (alignment == HorizontalAlignment.Left)
            {
                // The left edge stays between 0 and endTick - GetMinFPS(). For example, StartTick
                // 10 with a change of -30 frames stops at 0, so 10 frames are applied.
                startTick = Math.Max(Math.Min(startTick + frames, endTick - minFps), 0);
            }
            else if (alignment == HorizontalAlignment.Right)
            {
                // The right edge stays between startTick + GetMinFPS() and Maximum. For example,
                // EndTick 100, Maximum 120 and a change of +50 stop at 120, so 20 frames are
                // applied.
                endTick = Math.Min(Math.Max(endTick + frames, startTick + minFps), itemControl.Maximum);
            }
            double applied = alignment == HorizontalAlignment.Left ? startTick - itemControl.StartTick : endTick - itemControl.EndTick;
            if (applied == 0)
            {
                // A trim already at its limit queues no command.
                return 0;
            }
            int rawIn = clipContent.RawModel != null ? clipContent.RawModel.In : 0;
            // Ticks go back to source frames with an inclusive Out. For example, rawIn 10 with
            // ticks 10–50 gives In 20 and Out 59.
            SaveQucikTrim(itemControl, rawIn + (int)startTick, rawIn + (int)endTick - 1);
            // The result is the pixels actually applied, which can be smaller than the change
            // asked for.
            return TimeConverter.ConvertToDistance(applied, itemControl.UnitSize);
        }

        /// <summary>
        /// Trim, then the items hanging on the clip are fitted into it.
        /// </summary>
        public double TrimReleation(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            double applied = Trim(itemControl, alignment, changed);
            if (itemControl is MediaItem mItem)
            {
                // The clip's own hanging items are fitted into its new span first; FollowParents
                // then shifts the items of every clip whose start moved.
                mItem.TrimReleation(timeLinePanel, alignment, applied);
            }
            FollowParents();
            return applied;
        }

        /// <summary>
        /// Gives the clip a new source range (In, Out inclusive).
        /// </summary>
        public void SaveQucikTrim(TimeLineItemControl itemControl, int newIn, int newOut)
        {
            var clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null)
            {
                return;
            }
            // The command is built before the item re-reads its range from the content.
            var command = new MediaUpdate(timeLinePanel).GetUpdateCommand(itemControl, newIn, newOut, clipContent.Index);
            (itemControl as MediaItem)?.RefreshStartEndTick();
            AfterStripChanged(command);
        }

        public void UnSaveQucikTrim(TimeLineItemControl itemControl, int srcIn, int srcOut)
        {
            // Undo restores the earlier range by the same route as the trim.
            SaveQucikTrim(itemControl, srcIn, srcOut);
        }

        #endregion

        #region effect

        public Task<AddFilterContent> AddEffect(MaterialModel data, MediaItem mItem)
        {
            // When no command can be built, this returns null rather than a Task, so callers must
            // check for it.
            var command = new MediaUpdate(timeLinePanel).GetEffectAddCommand(mItem, data);
            if (command == null)
            {
                return null;
            }
            CommandFactory.Instance.AddCommand(command);
            mItem.ApplyEffect = true;
            // The result is the last entry of the clip's EffectIds, or null when the list is
            // empty.
            return Task.FromResult((mItem.Tag as AddClipContent).EffectIds.LastOrDefault());
        }

        public void DeleteEffect(MediaItem mItem)
        {
            var command = new MediaUpdate(timeLinePanel).GetEffectDeleteCommand(mItem);
            if (command != null)
            {
                CommandFactory.Instance.AddCommand(command);
            }
            // The flag is cleared even when no delete command was built.
            mItem.ApplyEffect = false;
        }

        public void AddEffectBatch(Dictionary<MediaItem, AddFilterContent> itemModuleDictionary, Task task)
        {
            // The adds wait for the given task and run on the current synchronization context;
            // they run at once when the task is null or already done.
            AfterTask(task, () =>
            {
                var update = new MediaUpdate(timeLinePanel);
                var command = new CommandModel();
                foreach (var pair in itemModuleDictionary)
                {
                    var add = update.GetEffectAddCommand(pair.Key, pair.Value);
                    if (add != null)
                    {
                        command.Add(add.JsonContentList);
                        pair.Key.ApplyEffect = true;
                    }
                }
                // The combined command is queued even when no pair produced an add.
                CommandFactory.Instance.AddCommand(command);
            });
        }

        public void DeleteEffectBatch(Dictionary<MediaItem, AddFilterContent> itemModuleDictionary)
        {
            var update = new MediaUpdate(timeLinePanel);
            var command = new CommandModel();
            foreach (var pair in itemModuleDictionary)
            {
                var delete = update.GetEffectDeleteCommand(pair.Key);
                if (delete != null)
                {
                    command.Add(delete.JsonContentList);
                }
                // The flag is cleared for every item, whether or not a delete command was built
                // for it.
                pair.Key.ApplyEffect = false;
            }
            CommandFactory.Instance.AddCommand(command);
        }

        public Task<AddFilterContent> AddPanAndZoomEffect(MaterialModel data, MediaItem mItem)
        {
            // The single add is built from the timeline, the clip content and the material; the
            // batch form below builds it from the item and an existing filter.
            var command = new PanAndZoomUpdate().GetAddCommand(timeLinePanel, mItem.Tag as AddClipContent, data);
            if (command == null)
            {
                return null;
            }
            CommandFactory.Instance.AddCommand(command);
            mItem.ApplyPanAndZoomEffect = true;
            return Task.FromResult((mItem.Tag as AddClipContent).EffectIds.LastOrDefault());
        }

        public void DeletePanAndZoomEffect(MediaItem mItem)
        {
            var command = new PanAndZoomUpdate().GetDeleteCommand(timeLinePanel, mItem.Tag as AddClipContent);
            if (command != null)
            {
                CommandFactory.Instance.AddCommand(command);
            }
            // The flag is cleared even when no delete command was built.
            mItem.ApplyPanAndZoomEffect = false;
        }

        public void AddPanAndZoomEffectBatch(Dictionary<MediaItem, AddFilterContent> itemModuleDictionary, Task task)
        {
            AfterTask(task, () =>
            {
                var update = new PanAndZoomUpdate();
                var command = new CommandModel();
                foreach (var pair in itemModuleDictionary)
                {
                    var add = update.GetAddCommand(pair.Key, pair.Value);
                    if (add != null)
                    {
                        command.Add(add.JsonContentList);
                        pair.Key.ApplyPanAndZoomEffect = true;
                    }
                }
                CommandFactory.Instance.AddCommand(command);
            });
        }

        public void DeletePanAndZoomEffectBatch(Dictionary<MediaItem, AddFilterContent> itemModuleDictionary)
        {
            var update = new PanAndZoomUpdate();
            var command = new CommandModel();
            foreach (var pair in itemModuleDictionary)
            {
                var delete = update.GetDeleteCommand(timeLinePanel, pair.Key.Tag as AddClipContent);
                if (delete != null)
                {
                    command.Add(delete.JsonContentList);
                }
                pair.Key.ApplyPanAndZoomEffect = false;
            }
            CommandFactory.Instance.AddCommand(command);
        }

        #endregion

        #region separation

        /// <summary>
        /// The material of the sound of the clip's used range, for the back-video track.
        /// </summary>
        public MaterialModel GetMediaVideoMaterialModel(MediaItem mItem)
        {
            // RawModel must be set. The material copies it but limits the range to the clip's use.
            // For example, In 200 and Out 399 give In 200 and FpsLength 400, so MediaItem's
            // FpsLength - In works out to exactly 200 frames.
            var clipContent = mItem.Tag as AddClipContent;
            var raw = clipContent.RawModel;
            return new MaterialModel
            {
                ID = raw.ID,
                Category = raw.Category,
                DisplayName = raw.DisplayName,
                EffectName = raw.DisplayName,
                FileName = raw.FileName,
                FileSize = raw.FileSize,
                PreviewPath = raw.PreviewPath,
                SourceFileAddress = raw.SourceFileAddress,
                ThumImagePath = raw.ThumImagePath,
                BarFile = raw.BarFile,
                PlayUrl = raw.PlayUrl,
                _Type = raw._Type,
                In = int.Parse(clipContent.In),
                FpsLength = int.Parse(clipContent.Out) + 1,
            };
        }

        /// <summary>
        /// Mutes the clip: its sound goes to the back-video track.
        /// </summary>
        public void Separation(MediaItem mItem)
        {
            // GetAudioAddCommand gets false here and true in UnSeparation; each method sets
            // IsCloseAudio to match, even when no command was built.
            var command = new MediaUpdate(timeLinePanel).GetAudioAddCommand(mItem, false);
            if (command != null)
            {
                CommandFactory.Instance.AddCommand(command);
            }
            mItem.IsCloseAudio = true;
        }

        public void UnSeparation(MediaItem mItem)
        {
            var command = new MediaUpdate(timeLinePanel).GetAudioAddCommand(mItem, true);
            if (command != null)
            {
                CommandFactory.Instance.AddCommand(command);
            }
            mItem.IsCloseAudio = false;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Inserts the clip at the child index (the first empty slot fills in place); returns the
        /// child index it got.
        /// </summary>
        private int InsertClip(int index, TimeLineItemControl item)
        {
            item.UnitSize = parentPanel.UnitSize;
            // A clip cannot be placed past the first empty slot. For example, with [A, slot, B,
            // slot, empty], asking for index 8 places it at 4.
            var firstEmpty = parentPanel.Children.OfType<MediaItem>().FirstOrDefault(t => !t.ContainElement);
            int firstEmptyIndex = parentPanel.Children.IndexOf(firstEmpty);
            if (index > firstEmptyIndex && firstEmptyIndex >= 0)
            {
                index = firstEmptyIndex;
            }
            // An odd index is rounded down to the clip position before it, so 5 becomes 4, and a
            // negative index becomes 0.
            index = Math.Max(index - index % 2, 0);
            parentPanel.InsertItem(index, item);
            var clipContent = item.Tag as AddClipContent;
            // The content joins Videos at its clip number, capped at the list's end; content
            // already in Videos is not added twice.
            if (clipContent != null && !Videos.Contains(clipContent))
            {
                Videos.Insert(Math.Min(index / 2, Videos.Count), clipContent);
            }
            RefreshTransitionParents();
            // The returned index can differ from the one asked for.
            return parentPanel.Children.IndexOf(item);
        }

        /// <summary>
        /// Relays the strip out, renumbers the clips and queues the command with the clip updates.
        /// </summary>
        private void AfterStripChanged(CommandModel command)
        {
            // The clips are renumbered and relaid first, so the media update is built from the new
            // layout before the command is queued and the hanging items follow.
            RefreshIndex();
            parentPanel.UpdateAllStartTime();
            var update = new MediaUpdate(timeLinePanel).GetMediaUpdateCommand();
            if (update != null)
            {
                command.Add(update.JsonContentList);
            }
            CommandFactory.Instance.AddCommand(command);
            FollowParents();
            timeLinePanel.RefreshPosition();
        }

        /// <summary>
        /// A clip's Index is its number on the strip (child index / 2).
        /// </summary>
        private void RefreshIndex()
        {
            for (int i = 0; i < parentPanel.Children.Count; i++)
            {
                if (parentPanel.Children[i] is MediaItem mItem && mItem.ContainElement && mItem.Tag is AddClipContent clipContent)
                {
                    // Only filled clips are numbered; empty slots and transitions keep whatever
                    // Index they had.
                    clipContent.Index = i / 2;
                }
            }
        }

        /// <summary>
        /// Every transition slot joins the clips on its two sides.
        /// </summary>
        private void RefreshTransitionParents()
        {
            // Every odd child is a transition slot between the clips beside it. At the end of the
            // strip both parent IDs are the left clip, so a final slot after clip C has Left =
            // Right = C.
            for (int i = 1; i < parentPanel.Children.Count; i += 2)
            {
                if (parentPanel.Children[i] is TransitionItem slot)
                {
                    var left = parentPanel.Children[i - 1] as MediaItem;
                    var right = i + 1 < parentPanel.Children.Count ? parentPanel.Children[i + 1] as MediaItem : null;
                    if (left != null)
                    {
                        slot.LeftParentID = left.ID;
                        slot.RightParentID = right != null ? right.ID : left.ID;
                    }
                }
            }
        }

        /// <summary>
        /// Puts every text, animation and separated sound at its clip's start plus its offset;
        /// returns the steps that moved them.
        /// </summary>
        private List<IExecuteCommand> FollowParents()
        {
            var commands = new List<IExecuteCommand>();
            var panels = new List<TimeLineItemPanel>(timeLinePanel.GetTextPanel());
            foreach (var panel in panels)
            {
                foreach (var item in panel.Children.OfType<TimeLineItemControl>().ToList())
                {
                    // Items whose ParentID matches no clip on the strip stay where they are.
                    var mItem = parentPanel.GetMediaItemByID(item.ParentID);
                    if (mItem == null)
                    {
                        continue;
                    }
                    // Each item goes to its parent's start plus its Offset. For example, a parent
                    // moved from 100 to 300 with Offset 20 puts the item at 320.
                    double start = mItem.StartTime + item.Offset;
                    if (start != item.StartTime)
                    {
                        var command = new ItemStateCommand(item, start, item.Duration, item.StartTick, item.EndTick, item.Offset);
                        command.Execute();
                        commands.Add(command);
                    }
                }
            }
            var backList = new List<TimeLineItemControl>();
            // The back-video panel, when present, is refreshed against the strip; its changes are
            // not part of the returned steps.
            timeLinePanel.GetBackVideoPanel()?.RefreshItemControl(parentPanel, ref backList);
            return commands;
        }

        private static AddClipContent CopyClip(AddClipContent clipContent)
        {
            // Index is copied but renumbered by RefreshIndex once the copy is on the strip.
            // EffectIds is not copied.
            return new AddClipContent
            {
                In = clipContent.In,
                Out = clipContent.Out,
                Title = clipContent.Title,
                RawModel = clipContent.RawModel,
                Type = clipContent.Type,
                MltService = clipContent.MltService,
                Resource = clipContent.Resource,
                TrackID = clipContent.TrackID,
                BlankLength = clipContent.BlankLength,
                Index = clipContent.Index,
            };
        }

        private static void AfterTask(Task task, Action action)
        {
            // A finished task runs the action right away. Otherwise the continuation runs on the
            // caller's synchronization context whether the task succeeded, failed or was
            // cancelled, which needs a caller that has such a context.
            if (task == null || task.IsCompleted)
            {
                action();
            }
            else
            {
                task.ContinueWith(t => action(), TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        #endregion
    }
}
