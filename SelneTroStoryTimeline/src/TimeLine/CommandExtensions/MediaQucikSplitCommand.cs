/*
 * Splits one media item into several pieces from a list of tuples and merges them back on undo. A
 * transition right after the item that holds an element is found in the constructor, deleted
 * before each split and restored after the merge. The first Execute keeps the pieces MediaUnitity
 * creates, and redo splits into those same pieces. After splitting, Execute refreshes the start
 * times of the media and video panels, related items, text with its animation, and the video; undo
 * only refreshes start times.
 */
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Unitity;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    ///媒体快速分割命令
    /// </summary>
    public class MediaQucikSplitCommand : IExecuteCommand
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
        /// 时间分割列表
        /// </summary>
        private List<Tuple<int, int, string, string>> splitList;

        /// <summary>
        /// 新创建的列表
        /// </summary>
        private List<MediaItem> newItemList;

        /// <summary>
        /// 分割和合并相关的工具方法
        /// </summary>
        private MediaUnitity unitity;

        /// <summary>
        /// 在指定的轨道中插入转场后，删除转场的命令
        /// </summary>
        private DeleteTransitionCommand tranCommand;

        public MediaQucikSplitCommand(MediaPanel mPanel, MediaItem mItem, List<Tuple<int, int, string, string>> tupleList)
        {
            mediaPanel = mPanel;
            this.mItem = mItem;
            this.splitList = tupleList;

            unitity = new MediaUnitity(mediaPanel);

            int index = mPanel.Children.IndexOf(mItem);
            // Reads the child right after the item; the delete command is only prepared here and
            // runs in Execute.
            TransitionItem tranItem = mPanel.Children[index + 1] as TransitionItem;
            if (tranItem != null && tranItem.ContainElement)
            {
                tranCommand = new DeleteTransitionCommand(mediaPanel, new List<TimeLineItemControl> { tranItem });
            }
        }

        public void Execute()
        {
            // 在分割前先删除转场
            if (tranCommand != null)
            {
                tranCommand.Execute();
            }

            // 执行快速分割操作
            if (newItemList == null)
            {
                // The pieces created on the first run are stored so redo reuses the same objects
                // instead of building new ones.
                newItemList = unitity.QucikSplitMedia(mItem, splitList);
            }
            else
            {
                unitity.QucikSplitMedia(mItem, newItemList, splitList);
            }

            mediaPanel.UpdateAllStartTime();
            mediaPanel.GetTimeLinePanel().GetVideoPanel().UpdateAllStartTime();
            
            unitity.UpdateReleationItem(mItem);
            // 更新文本相关
            TextUpdate textUpdate = new TextUpdate(mediaPanel.GetTimeLinePanel());
            textUpdate.UpdateTextAndAnimation();

            // 更新新视频
            MediaVideoUnitity mvUnitiy = new MediaVideoUnitity(mediaPanel.GetTimeLinePanel());
            mvUnitiy.UpdateVideo();
        }

        public void UnExecute()
        {
            // 执行快速合并操作
            if (newItemList != null)
            {
                // Merging is skipped if Execute never ran and no pieces exist.
                unitity.MergeMediaList(mItem, newItemList);
            }

            // 将删除的视频转场恢复
            if (tranCommand != null)
            {
                tranCommand.UnExecute();
            }

            // Start times are recomputed after the transition is back in the panel.
            mediaPanel.UpdateAllStartTime();
            mediaPanel.GetTimeLinePanel().GetVideoPanel().UpdateAllStartTime();
        }
    }
}
