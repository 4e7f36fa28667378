/*
 * Adjusts a timeline clip's trimmed source range when its left or right edge is dragged by a tick
 * delta, and builds the engine command that applies the new range. Left trims move StartTick and
 * shift the clip's timeline StartTime by the same amount; right trims move only EndTick. Both
 * sides keep at least GetMinFPS ticks between StartTick and EndTick, recompute Duration, and then
 * have the panel recompute its items' start times.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using System;

namespace SelneTro.StoryTimeline.Unitity
{
    public sealed class VideoTrim : TrimBase
    {
        /// <summary>
        /// For example, StartTick 100 and changed 50 give StartTick 150 and StartTime +50.
        /// StartTick 150 and changed -200 stop at StartTick 0 and StartTime -150.
        /// </summary>
        protected override void TrimSizeLeft(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, int changed)
        {
            GetMediaItem(parentPanel, itemControl);
            var item = itemControl.Tag as Models.JsonModels.AudioClipContent;
            // The trim is recorded on every call, even when changed is 0.
            SingletonBase<UserOperateDataService>.Instance.GeneralOperate("trim",
                          "Music Trim:" + item?.ClipData?.RawModel?.SourceFileAddress,false);
            if (changed > 0)
            {
                double initCheckOut = itemControl.StartTick;
                var p = (int)Math.Min(itemControl.StartTick + changed, itemControl.EndTick);
                // The second cap keeps at least GetMinFPS ticks before EndTick, so a trim past the
                // right edge cannot give a zero or negative Duration.
                itemControl.StartTick = Math.Min(p, itemControl.EndTick - TimeConverter.GetMinFPS());
                var left = itemControl.Left;

                // StartTime moves by the distance StartTick actually moved after clamping, not by
                // the raw changed value.
                var diff = Math.Max(itemControl.StartTick - initCheckOut, 0);
                itemControl.StartTime = (int)(itemControl.StartTime + diff);
            }
            else
            {
                var abs = -changed;
                var inP = itemControl.StartTick;
                // StartTick cannot go below the start of the source.
                itemControl.StartTick = Math.Max(itemControl.StartTick - abs, 0);
                itemControl.StartTime -= Math.Max(inP - itemControl.StartTick, 0);
            }
            // Duration is always rederived from the two ticks, so both branches leave it
            // consistent.
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;

            parentPanel.UpdateAllStartTime();
        }
        /// <summary>
        /// Growing is capped by the source length and the timeline end. Shrinking stops GetMinFPS
        /// ticks after StartTick.
        /// </summary>
        protected override void TrimSizeRight(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, int changed)
        {
            var item = itemControl.Tag as Models.JsonModels.AudioClipContent;
            SingletonBase<UserOperateDataService>.Instance.GeneralOperate("trim",
                             "Music Trim:" + item?.ClipData?.RawModel?.SourceFileAddress,false);

            // The timeline's maximum time, converted by GetOut into the same units as the tick
            // values.
            var max = TimeConverter.GetOut((int)parentPanel.GetTimeLinePanel().GetMaxTime());
            if (changed > 0)
            {
                itemControl.EndTick = Math.Min(itemControl.EndTick + changed, itemControl.Maximum);
                // EndTick is bounded both by the source length (Maximum) and by the room left on
                // the timeline after StartTime (EndTick counts from the source start, so StartTick
                // is added).
                itemControl.EndTick = Math.Min(itemControl.EndTick, max - itemControl.StartTime + itemControl.StartTick);
            }
            else
            {
                var abs = -changed;
                // The second Max raises this floor to StartTick plus GetMinFPS.
                var p = Math.Max(itemControl.EndTick - abs, itemControl.StartTick);
                itemControl.EndTick = Math.Max(p, itemControl.StartTick + TimeConverter.GetMinFPS());
            }
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
            parentPanel.UpdateAllStartTime();

        }

        /// <summary>
        /// Tag must be an AudioClipContent and the control must sit inside a TimeLineItemPanel.
        /// </summary>
        public override CommandModel GetUpdateTrimCommand(TimeLineItemControl itemControl)
        {
            var container = VisualHelper.FindVisualParent<TimeLineItemPanel>(itemControl);
            var timelinePanel = container.GetTimeLinePanel();
            var item = itemControl.Tag as Models.JsonModels.AudioClipContent;
            // The trimmed start is offset by the raw model's In, and the end is that start plus
            // the converted Duration.
            var startIn = (int)itemControl.StartTick + item.ClipData.RawModel.In;
            var endOut = startIn + TimeConverter.GetOut((int)itemControl.Duration);
            VideoUpdate vu = new VideoUpdate(timelinePanel);
            return vu.GetOneUpdateCommand(itemControl, startIn, endOut);
        }
    }
}
