/*
 * Splits a media item at a time point into the original and a new item, moves text items and
 * back-video items that start at or after that point onto the new item, and merges them back on
 * undo. A transition right after the item that holds an element is deleted before the split and
 * restored after the merge. The new item made on the first run is kept so redo splits into the
 * same object. Execute then refreshes related items, text, video, selection and start times, and
 * UnExecute re-parents the linked items before merging, while both items still exist.
 */
using SelneTro.Bll.Services;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Unitity;
using System.Linq;
using System.Windows;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// 媒体分割命令
    /// </summary>
    public class MediaSplitCommand : IExecuteCommand
    {
        /// <summary>
        /// 媒体面板
        /// </summary>
        private MediaPanel mediaPanel;

        /// <summary>
        /// 分割的媒体元素
        /// </summary>
        private MediaItem mItem;

        /// <summary>
        /// 分割的时间点
        /// </summary>
        private double currentTime;

        /// <summary>
        /// 分割的媒体元素
        /// </summary>
        private MediaItem newItem;

        /// <summary>
        /// 分割和合并相关的工具方法
        /// </summary>
        private MediaUnitity unitity;

        /// <summary>
        /// 在指定的轨道中插入转场后，删除转场的命令
        /// </summary>
        private DeleteTransitionCommand tranCommand;

        /// <summary>
        /// 媒体分割命令构造方法
        /// </summary>
        /// <param name="mPanel">媒体面板</param>
        /// <param name="mItem">分割的媒体元素</param>
        /// <param name="currentTime">当前时间位置</param>
        public MediaSplitCommand(MediaPanel mPanel, MediaItem mItem, double currentTime)
        {
            mediaPanel = mPanel;
            this.mItem = mItem;
            this.currentTime = currentTime;

            unitity = new MediaUnitity(mediaPanel);

            int index = mPanel.Children.IndexOf(mItem);
            // Looks at the child right after the item; the delete command runs only in Execute.
            TransitionItem tranItem = mPanel.Children[index + 1] as TransitionItem;
            if (tranItem != null && tranItem.ContainElement)
            {
                tranCommand = new DeleteTransitionCommand(mediaPanel, new System.Collections.Generic.List<TimeLineItemControl> { tranItem });
            }
        }

        public void Execute()
        {
            // 在分割前先删除转场
            if (tranCommand != null)
            {
                tranCommand.Execute();
            }

            // 执行分割操作
            if (newItem == null)
            {
                // The first split creates and stores the new item; redo passes it back so linked
                // items keep pointing at the same ID.
                newItem = unitity.SplitMedia(mItem, currentTime);
            }
            else
            {
                unitity.SplitMedia(mItem, newItem, currentTime);
            }

            TimeLinePanel panel = mediaPanel.GetTimeLinePanel();
            // Linked items are moved to the new item before the relation, text and video updates
            // below run.
            RefreshItems(mItem, newItem);
            unitity.UpdateReleationItem(mItem);

            TextUpdate textUpdate = new TextUpdate(panel);
            textUpdate.UpdateTextAndAnimation();

            MediaVideoUnitity mvUnitiy = new MediaVideoUnitity(panel);
            mvUnitiy.UpdateVideo();

            // 设置当前选择
            TimeLinePanel timeLinePanel = mediaPanel.GetTimeLinePanel();
            timeLinePanel.SelectionService.RemoveFromSelection(newItem);
            // Removing before adding leaves the new item selected whether or not it was selected
            // already.
            timeLinePanel.SelectionService.AddToSelection(newItem);


            mediaPanel.UpdateAllStartTime();

            mediaPanel.GetTimeLinePanel().GetVideoPanel().UpdateAllStartTime();
        }

        /// <summary>
        /// 更新分割后的相关项目
        /// </summary>
        /// <param name="srcItem"></param>
        /// <param name="newItem"></param>
        private void RefreshItems(MediaItem srcItem, MediaItem newItem)
        {
            // The same two methods serve both directions: Execute passes (original, new) and
            // UnExecute passes (new, original).
            UpdateTextReleationItem(srcItem, newItem);

            UpdateMediaVideoItem(srcItem, newItem);
        }

        /// <summary>
        /// 更新文本相关项目
        /// </summary>
        /// <param name="srcItem"></param>
        /// <param name="newItem"></param>
        private void UpdateTextReleationItem(MediaItem srcItem, MediaItem newItem)
        {
            var srcClipContent = srcItem.Tag as AddClipContent;
            var clipContent = newItem.Tag as AddClipContent;
            OptManager manager = mediaPanel.GetTimeLinePanel().Operator;
            // 查找所有字幕
            foreach (var tPanel in mediaPanel.GetTimeLinePanel().GetTextPanel())
            {
                foreach (var item in tPanel.Children)
                {
                    var textItem = item as TimeLineItemControl;
                    // Only text items linked to the source whose start is at or after the split
                    // time are moved.
                    if (textItem != null && textItem.ParentID == srcItem.ID && textItem.StartTime >= currentTime && currentTime < textItem.StartTime + textItem.Duration)
                    {
                        textItem.Left = newItem.Left;
                        textItem.ParentID = newItem.ID;

                        var filterContent = textItem.Tag as AddFilterContent;
                        if (filterContent != null)
                        {
                            if (srcItem == mItem)
                            {
                                // On split, ClipIn drops by the offset of the split inside the
                                // source plus one, never below 0; with ClipIn 100, source start 10
                                // and split 40, it becomes 100 - 30 - 1 = 69.
                                filterContent.ClipIn = System.Math.Max(filterContent.ClipIn - (int)(currentTime - srcItem.StartTime) - 1, 0);
                            }
                            else
                            {
                                // On undo the original item comes in as newItem, so the same
                                // offset plus one is added back: 69 + 30 + 1 = 100, unless the
                                // split clamped it at 0.
                                filterContent.ClipIn = System.Math.Max(filterContent.ClipIn + (int)(currentTime - newItem.StartTime) + 1, 0);
                            }
                        }

                        // The clip entries for both items are looked up in the operation log by
                        // clip ID; a missing entry skips its half of the move.
                        var srcClipContent1 = manager.OptData.Logs._videos.FirstOrDefault(a => a.ID == srcClipContent.ID);
                        var clipContent1 = manager.OptData.Logs._videos.FirstOrDefault(a => a.ID == clipContent.ID);

                        if (filterContent != null)
                        {
                            if (srcClipContent1 != null)
                            {
                                srcClipContent1.EffectIds.Remove(filterContent);
                                // When both entries exist, the effect is taken out of the source
                                // clip and the log's filter list and then added to the target, so
                                // the filter list still holds it.
                                manager.OptData.Logs._filters.Remove(filterContent);
                            }

                            if (clipContent1 != null)
                            {
                                clipContent1.EffectIds.Add(filterContent);
                                manager.OptData.Logs._filters.Add(filterContent);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 更新媒体视频项目
        /// </summary>
        /// <param name="srcItem"></param>
        /// <param name="newItem"></param>
        private void UpdateMediaVideoItem(MediaItem srcItem, MediaItem newItem)
        {
            foreach (var child in mediaPanel.GetTimeLinePanel().GetBackVideoPanel().Children)
            {
                TimeLineItemControl item = child as TimeLineItemControl;
                if (item != null)
                {
                    // Uses the same start-time test as the text case, applied to the back video
                    // panel's children.
                    if (item.ParentID == srcItem.ID && item.StartTime >= currentTime && currentTime < item.StartTime + item.Duration)
                    {
                        item.Left = newItem.Left;
                        item.ParentID = newItem.ID;
                        if (srcItem == mItem)
                        {
                            // The start time is copied from the new item only on split; undo
                            // leaves it as is.
                            item.StartTime = newItem.StartTime;
                        }
                        SeparationAudioClipContent separationAudio = item.Tag as SeparationAudioClipContent;
                        if (separationAudio != null)
                        {
                            if (srcItem == mItem)
                            {
                                // On split, ClipIn loses (split - source start) + 1; on undo the
                                // same amount is added back, as in the text case.
                                separationAudio.ClipIn = System.Math.Max(separationAudio.ClipIn - (int)(currentTime - srcItem.StartTime) - 1, 0);
                            }
                            else
                            {
                                separationAudio.ClipIn = System.Math.Max(separationAudio.ClipIn + (int)(currentTime - newItem.StartTime) + 1, 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linked items are moved back to the original first, while the new item is still on the
        /// panel; then the two items are merged and the transition is restored.
        /// </summary>
        public void UnExecute()
        {
            // 恢复相关项目位置
            RefreshItems(newItem, mItem);

            // 执行合并操作
            if (newItem != null)
            {
                unitity.MergeMedia(mItem, newItem);
            }

            // 将删除的视频转场恢复
            if (tranCommand != null)
            {
                tranCommand.UnExecute();
            }
        }
    }
}
