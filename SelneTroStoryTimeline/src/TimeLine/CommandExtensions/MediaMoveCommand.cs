/*
 * Moves one media item between child indices of a timeline panel as an undoable command. Execute
 * first deletes, in a single DeleteTransitionCommand, the transitions next to the old position and
 * the one next to the new position. It then moves the media through MediaUnitity and keeps the
 * follow-up update commands it returns. UnExecute moves the media back, restores the transitions
 * and undoes those update commands.
 */
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// 媒体移动命令
    /// </summary>
    public class MediaMoveCommand : IExecuteCommand
    {
        /// <summary>
        /// 时间轴面板
        /// </summary>
        private TimeLinePanel timeLinePanel;

        /// <summary>
        /// 父级元素
        /// </summary>
        private TimeLineItemPanel parentPanel;

        /// <summary>
        /// 原索引
        /// </summary>
        private int oldIndex;

        /// <summary>
        /// 当前索引
        /// </summary>
        private int newIndex;

        /// <summary>
        /// 视频转场工具
        /// </summary>
        private MediaUnitity unitity;

        /// <summary>
        /// 在指定的轨道中插入转场后，删除转场的命令
        /// </summary>
        private IExecuteCommand tranCommand;

        /// <summary>
        /// 根据ID更新 
        /// 所有时间轴：媒体区，字幕区，特效区
        /// 辅助视频：动态贴图(动态贴图的关联ID与媒体区关联的ID不相同)
        /// 年表文本的开始时间的命令
        /// </summary>
        private List<IExecuteCommand> commandList;

        public MediaMoveCommand(TimeLineItemPanel parentPanel, int oldIndex, int newIndex)
        {
            this.parentPanel = parentPanel;
            this.oldIndex = oldIndex;
            this.newIndex = newIndex;

            timeLinePanel = parentPanel.GetTimeLinePanel();

            // The item now at newIndex decides the adjustment; when it is marked DefaultFirst the
            // target moves two children earlier, so a newIndex of 6 becomes 4.
            MediaItem mItem = this.parentPanel.Children[newIndex] as MediaItem;
            if (mItem.DefaultFirst)
            {
                this.newIndex -= 2;
            }

            unitity = new MediaUnitity(timeLinePanel);
        }

        public void Execute()
        {
            List<TimeLineItemControl> tranList = new List<TimeLineItemControl>();
            // 获取前后的转场项目
            if (oldIndex > 0)
            {
                TimeLineItemControl tranItem = unitity.GetTransition(oldIndex - 1);
                if (tranItem != null)
                {
                    tranList.Add(tranItem);
                }
            }

            // The right neighbour is checked only when oldIndex + 1 is below the last child index;
            // with 10 children, oldIndex 8 skips it.
            if (oldIndex + 1 < parentPanel.Children.Count - 1)
            {
                TimeLineItemControl tranItem = unitity.GetTransition(oldIndex + 1);
                // Contains keeps a transition that borders both positions from being deleted
                // twice.
                if (tranItem != null && !tranList.Contains(tranItem))
                {
                    tranList.Add(tranItem);
                }
            }

            // 获取插入位置前后的转场项目
            if (oldIndex < newIndex && newIndex >= 0)
            {
                // Moving forward checks the child after the target; moving backward checks the one
                // before it, and only when newIndex is at least 2. For oldIndex 2 and newIndex 6
                // in 10 children, indices 1, 3 and 7 are checked.
                TimeLineItemControl tranItem = unitity.GetTransition(newIndex + 1);
                if (tranItem != null && !tranList.Contains(tranItem))
                {
                    tranList.Add(tranItem);
                }
            }

            if (oldIndex > newIndex && newIndex - 1 > 0)
            {
                TimeLineItemControl tranItem = unitity.GetTransition(newIndex - 1);
                if (tranItem != null && !tranList.Contains(tranItem))
                {
                    tranList.Add(tranItem);
                }
            }

            // All collected transitions are deleted by one command, so a single UnExecute restores
            // them.
            if (tranList.Count > 0)
            {
                tranCommand = new DeleteTransitionCommand(parentPanel, tranList);
                tranCommand.Execute();
            }

            // 移动媒体项目
            commandList = unitity.MoveMedia(oldIndex, newIndex, true);
        }

        public void UnExecute()
        {
            // 移动媒体项目
            unitity.MoveMedia(newIndex, oldIndex, false);

            // 将删除的转场复原回来
            if (tranCommand != null)
            {
                // Transitions are restored after the media is back at oldIndex, the reverse of
                // Execute's order.
                tranCommand.UnExecute();
            }

            // 将更新的媒体信息和相关项目撤销
            if (commandList != null)
            {
                foreach (var command in commandList)
                {
                    command.UnExecute();
                }
                // Cleared so the update commands are not undone a second time.
                commandList = null;
            }
        }
    }
}
