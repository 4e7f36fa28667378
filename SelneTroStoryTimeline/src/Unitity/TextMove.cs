/*
 * Moves a text item along a text track or between text tracks and produces the update command for
 * its new place. Move closes any open edit and chooses a path. In the same-panel path the last
 * argument is a horizontal offset; in the cross-panel path it is the new left position. Move then
 * submits the result to CommandFactory. Both paths convert the left position to a start time and
 * attach the text to the media item under that time. They store the text's offset within that item
 * as ClipIn, reinsert the control at the index its left position gives, and seek the timeline to
 * the new start.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using System;

namespace SelneTro.StoryTimeline.Unitity
{
    /// <summary>
    /// 文本移动
    /// </summary>
    public sealed class TextMove : MoveBase
    {
        /// <summary>
        /// 素材入点
        /// </summary>
        int clipIn;
        /// <summary>
        /// 条目开始点(缩放后）
        /// </summary>
        double startTick;
        /// <summary>
        /// 条目长度(缩放后）
        /// </summary>
        double duration;
        public TextMove() { }
        /// <summary>
        /// The captured startTick restores the control's StartTick when it moves to another panel.
        /// </summary>
        public TextMove(int clipIn, double startTick, double duration)
        {
            this.clipIn = clipIn;
            this.startTick = startTick;
            this.duration = duration;
        }
        public override CommandModel Move(TimeLineItemPanel srcPanel, TimeLineItemPanel desPanel, TimeLineItemControl itemControl, TimeLineItemControl mItem, double changed)
        {
            Log(LogType.INFO, string.Format("start move {0}.", itemControl.TimeLineItemType.ToString()));
            // CloseEdit is sent synchronously, so any open editor is closed before the control
            // changes.
            MessengerHelper.SendSyn<bool>(TimeLineTokenType.CloseEdit, true);
            CommandModel cmdModel = null;
            // On the same panel the argument is an offset; otherwise it is an absolute left.
            if (srcPanel == desPanel)
            {
                cmdModel = MoveText(srcPanel, itemControl, mItem, changed);
            }
            else
            {
                cmdModel = MoveText(srcPanel, desPanel, itemControl, mItem, changed);
            }

            if (cmdModel != null)
            {
                // A null command from either path is not submitted.
                SingletonBase<CommandFactory>.Instance.AddCommand(cmdModel);
            }
            Log(LogType.INFO, string.Format("end move {0}.", itemControl.TimeLineItemType.ToString()));
            return cmdModel;
        }
        //同一个面板
        private CommandModel MoveText(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, TimeLineItemControl mItem, double changed)
        {
            var timeLinePanel = parentPanel.GetTimeLinePanel();
            // The time must be computed before Left changes, because CalculateChangedTime adds
            // changed to the current Left itself; in the other order the offset would be applied
            // twice.
            int newTime = CalculateChangedTime(itemControl, changed);
            itemControl.Left = itemControl.Left + changed;
            itemControl.StartTime = newTime;
            //mItem 为null表示轨道后边的空白区域
            if (mItem == null)
            {
                // When dropped past the last item, the parent media item is found from the new
                // time.
                mItem = parentPanel.GetTimeLinePanel().GetMediaItemByTime(newTime);
            }
            if (mItem != null)
            {
                //媒体下标为父
                itemControl.ParentID = mItem.ID;
                var textContent = itemControl.Tag as AddFilterContent;
                if (textContent != null)
                {
                    // ClipIn is the offset into the parent media item: text at 500 over media
                    // starting at 300 gets 200.
                    textContent.ClipIn = (int)(itemControl.StartTime - mItem.StartTime);
                }
            }
            itemControl.EndTick = itemControl.StartTick + itemControl.Duration;
            // EndTick is recomputed from StartTick and Duration and capped at the control's
            // Maximum.
            itemControl.EndTick = Math.Min(itemControl.EndTick, itemControl.Maximum);

            // Removing and then reinserting places the control at the index GetItemPanelIndex
            // gives for its new Left.
            parentPanel.Children.Remove(itemControl);
            //获得新的index
            //插入新的素材
            int desIndex = (parentPanel as TimeLine.Text.TextPanel).GetItemPanelIndex(itemControl.Left);
            parentPanel.Children.Insert(desIndex, itemControl);
            //需重置improtingprogress
            timeLinePanel.Seek((int)itemControl.StartTime, true);
            //seek后需刷新所有starttime
            parentPanel.UpdateAllStartTime();
            // The command reflects the control's state after reinsertion, seek and start-time
            // refresh.
            TextUpdate update = new TextUpdate(timeLinePanel);
            return update.GetUpdateCommand(itemControl);
        }

        /// <summary>
        /// 移动文字，跨panel
        /// </summary>
        /// <param name="srcPanel"></param>
        /// <param name="desPanel"></param>
        /// <param name="itemControl"></param>
        /// <param name="mItem"></param>
        /// <param name="newLeft"></param>
        /// <returns></returns>
        private CommandModel MoveText(TimeLineItemPanel srcPanel, TimeLineItemPanel desPanel, TimeLineItemControl itemControl, TimeLineItemControl mItem, double newLeft)
        {
            var timeLinePanel = srcPanel.GetTimeLinePanel();
            //计算起始时间
            double newTime = 0;
            // Here the argument is an absolute left, which CalcuateStartTime converts to a start
            // time through the ref argument.
            timeLinePanel.CalcuateStartTime(newLeft, ref newTime);
            //mItem 为null表示轨道后边的空白区域
            if (mItem == null)
            {
                mItem = timeLinePanel.GetMediaItemByTime((int)newTime);
            }
            // The control leaves the source panel before its content is retargeted.
            srcPanel.Remove(itemControl);
            var textContent = itemControl.Tag as AddFilterContent;
            if (textContent != null)
            {
                if (mItem != null)
                {
                    textContent.ClipIn = (int)(newTime - mItem.StartTime);
                }
                var textPanes = timeLinePanel.GetTextPanel();
                // TrackIndex is the destination panel's position in the timeline's list of text
                // panels.
                textContent.TrackIndex = textPanes.IndexOf(desPanel as TimeLine.Text.TextPanel);
            }
            // StartTick is reset to the value captured when this mover was constructed.
            itemControl.StartTick = startTick;
            //媒体为父
            if (mItem != null)
            {
                itemControl.ParentID = mItem.ID;
            }
            itemControl.Left = newLeft;
            itemControl.StartTime = newTime;
            var mediaPanel = mItem != null ? VisualHelper.FindVisualParent<TimeLine.Media.MediaPanel>(mItem) : null;
            //插入新的素材
            int desIndex = (desPanel as TimeLine.Text.TextPanel).GetItemPanelIndex(itemControl.Left);
            desPanel.InsertItem(desIndex, itemControl);
            //需重置improtingprogress
            timeLinePanel.Seek((int)itemControl.StartTime, true);

            TextUpdate update = new TextUpdate(timeLinePanel);
            return update.GetUpdateCommand(itemControl);
        }

        /// <summary>
        /// 计算改变的开始时间
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="changed"></param>
        /// <returns></returns>
        private int CalculateChangedTime(TimeLineItemControl itemControl, double changed)
        {
            double startTime = 0;
            //计算改变之后的left
            double newLeft = itemControl.Left + changed;
            // Without a TimeLinePanel ancestor, no conversion happens and the result is 0.
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);
            if (timeLinePanel != null)
            {
                timeLinePanel.CalcuateStartTime(newLeft, ref startTime);
            }
            return (int)startTime;
        }
    }
}
