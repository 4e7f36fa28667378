/*
 * Trims text items from either edge. Both trims change tick values on the control and set Duration
 * to EndTick minus StartTick. RefreshTextLocation then recomputes StartTime from the parent clip's
 * start plus StartTick plus ClipIn and moves the control on the canvas. A left trim may move the
 * text onto the clip found at its new start, and GetUpdateTrimCommand leaves command building to
 * TextUpdate.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Models;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;
using System;
using JsonModels = SelneTro.Models.JsonModels;

namespace SelneTro.StoryTimeline.Unitity
{
    public sealed class TextTrim : TrimBase
    {
        /// <summary>
        /// A clip start of 1000, StartTick 0 and ClipIn 250 give StartTime 1250; GetMediaItem must
        /// find a clip and the Tag must be AddFilterContent.
        /// </summary>
        private void RefreshTextLocation(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl)
        {
            var mItem = GetMediaItem(parentPanel, itemControl);
            var filterContent = itemControl.Tag as JsonModels.AddFilterContent;

            double clipStart = itemControl.StartTick + filterContent.ClipIn;
            itemControl.StartTime = mItem.StartTime + clipStart;
            var left = itemControl.Left;
            parentPanel.GetTimeLinePanel().CalcuateLocation(itemControl.StartTime, ref left, false);
            itemControl.Left = left;
            itemControl.PlaceOnCanvas();
        }

        protected override void TrimSizeLeft(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, int changed)
        {
            var filterContent = itemControl.Tag as JsonModels.AddFilterContent;
            if (filterContent == null) return;
            SingletonBase<UserOperateDataService>.Instance.GeneralOperate("trim", "Text Trim:" + filterContent.RawModel.SourceFileAddress, false);

            var oldStart = itemControl.StartTime;
            var oldEnd = itemControl.StartTime + itemControl.Duration;

            // The start is clamped so at least GetMinFPS stays before the old end: with oldStart
            // 100, duration 50, changed 40 and a minimum of 25, 150 - 140 = 10 < 25, so the start
            // becomes 125.
            var startTime = oldStart + changed;
            if (oldEnd - startTime < TimeConverter.GetMinFPS())
            {
                startTime = oldEnd - TimeConverter.GetMinFPS();
            }
            // With no clip at the new start, ClipIn, ParentID and EndTick stay unchanged.
            var newParentmItem = parentPanel.GetTimeLinePanel().GetMediaItemByTime((int)startTime);
            if (newParentmItem != null)
            {
                filterContent.ClipIn = (int)(startTime - newParentmItem.StartTime);

                if (changed > 0)
                {
                    itemControl.EndTick -= (startTime - oldStart);
                }
                else
                {
                    itemControl.EndTick -= (startTime - oldStart);
                }
                itemControl.ParentID = newParentmItem.ID;
            }
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
            this.RefreshTextLocation(parentPanel, itemControl);
        }

        /// <summary>
        /// Growth to the right is unbounded, while shrinking keeps EndTick at least StartTick plus
        /// minDuration: StartTick 0, EndTick 100, changed -90 and minDuration 30 give EndTick 30.
        /// </summary>
        protected override void TrimSizeRight(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, int changed)
        {
            var filterContent = itemControl.Tag as JsonModels.AddFilterContent;
            SingletonBase<UserOperateDataService>.Instance.GeneralOperate("trim", "Text Trim:" + filterContent.RawModel.SourceFileAddress, false);
            if (changed > 0)
            {
                var end = itemControl.EndTick + changed;
                itemControl.EndTick = end;
            }
            else
            {
                var end = itemControl.EndTick + changed;
                var len = itemControl.StartTick + this.minDuration;
                itemControl.EndTick = Math.Max(end, len);
            }
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
            this.RefreshTextLocation(parentPanel, itemControl);
        }

        public override CommandModel GetUpdateTrimCommand(TimeLineItemControl itemControl)
        {
            // The command is built from the control's current state by a TextUpdate on the
            // enclosing timeline.
            var panel = itemControl.FindVisualParent<TimeLineItemPanel>();
            var textUpdate = new TextUpdate(panel.GetTimeLinePanel());
            return textUpdate.GetUpdateCommand(itemControl);
        }
    }
}
