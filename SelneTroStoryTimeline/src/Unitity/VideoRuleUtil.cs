/*
 * Resolves overlaps on a video panel after an item has been placed. Neighbours that overlap its
 * start are cut back from the right or removed, and neighbours that start inside it are cut from
 * the left or removed. The placed item itself is then shortened to fit before the panel's maximum
 * time. Each change is executed immediately as a VideoDeleteCommand or VideoTrimCommand and
 * collected, in execution order, in the returned list.
 */
using SelneTro.StoryTimeline.Manage;

namespace SelneTro.StoryTimeline.Unitity
{
    using SelneTro.StoryTimeline.TimeLine;
    using SelneTro.StoryTimeline.TimeLine.CommandExtensions;
    using SelneTro.StoryTimeline.TimeLine.Helper;
    using SelneTro.StoryTimeline.TimeLine.Video;
    using SelneTro.StoryTimeline.UndoRedo;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public static class VideoRuleUtil
    {
        /// <summary>
        /// Caps duration so that time + duration stays within GetMaxTime, but never below
        /// TimeConverter.GetMinFPS. Example: max 1000, time 950 and duration 100 give 50; if the
        /// minimum is larger than 50, the minimum wins even though it runs past the end.
        /// </summary>
        private static void GetVideoDuration(TimeLinePanel timeLinePanel, int time, ref int duration)
        {
            int maxTime = (int)timeLinePanel.GetMaxTime();
            if (time + duration > maxTime)
            {
                duration = System.Math.Max((maxTime - time), TimeConverter.GetMinFPS());
            }
        }

        public static List<IExecuteCommand> GetVideoUpdateCommandOfMove(TimeLinePanel timeLinePanel, VideoItem currentItem)
        {
            // Returns null, not an empty list, when the item has no VideoPanel parent.
            VideoPanel videoPanel = VisualHelper.FindVisualParent<VideoPanel>(currentItem);
            if (videoPanel == null)
            {
                return null;
            }
            List<IExecuteCommand> list = new List<IExecuteCommand>();
            int minDuration = TimeConverter.GetMinFPS();
            List<VideoItem> otherItems = videoPanel.Children.OfType<VideoItem>().ToList();
            otherItems.Remove(currentItem);
            int startTime = (int)currentItem.StartTime;
            int toTime = (int)(currentItem.StartTime + currentItem.Duration);
            foreach (var item in otherItems)
            {
                int itemStartTime = (int)item.StartTime;
                int itemToTime = (int)(item.StartTime + item.Duration);
                // The item starts before the current item and runs past its start. This test and
                // the one below are exclusive, since one needs itemStartTime < startTime and the
                // other startTime <= itemStartTime.
                if (itemToTime > startTime && itemStartTime < startTime)
                {
                    // The part of the item left before the current start, counting both ends; when
                    // that is under the minimum, the whole item is deleted.
                    var itemDuration = startTime - itemStartTime + 1;
                    //check whether video item is little for laster video item;
                    if (itemDuration < minDuration)
                    {
                        //create and save a delete command
                        VideoDeleteCommand deleteCommand = new VideoDeleteCommand(videoPanel, new List<TimeLineItemControl> { item });
                        deleteCommand.Execute();
                        list.Add(deleteCommand);
                    }
                    else
                    {
                        //create and save a trim command
                        itemDuration = itemToTime - startTime;
                        // itemToTime - itemDuration equals startTime, so this is the negated width
                        // of the overlap. Example: item 0–500 with the current item starting at
                        // 300: 301 remains, the overlap is 200, and the right edge is pulled back
                        // by the width of 300–500.
                        double changed = -timeLinePanel.CalcuateWidth(itemToTime - itemDuration, itemDuration);
                        VideoTrimCommand trimCommand = new VideoTrimCommand(timeLinePanel, item, HorizontalAlignment.Right, changed, false);
                        trimCommand.Execute();
                        list.Add(trimCommand);
                    }
                }
                // The item starts inside the current item, at or after its start and before its
                // end.
                if (toTime > itemStartTime && startTime <= itemStartTime)
                {
                    //check whether video item is little for laster video item;
                    var itemDuration = itemToTime - toTime;
                    // What would remain after the current end; this is negative when the item ends
                    // inside the current one, so it falls below any positive minimum and the item
                    // is deleted.
                    if (itemDuration < minDuration)
                    {
                        //create and save a delete command
                        VideoDeleteCommand deleteCommand = new VideoDeleteCommand(videoPanel, new List<TimeLineItemControl> { item });
                        deleteCommand.Execute();
                        list.Add(deleteCommand);
                    }
                    else
                    {
                        //create and save a trim command
                        itemDuration = toTime - itemStartTime;
                        // Positive width of the overlap from the item's start to the current end,
                        // applied from the left. Example: current 300–600 and item 500–900: 300
                        // remains, and the width of 500–600 is trimmed.
                        double changed = timeLinePanel.CalcuateWidth(itemStartTime, itemDuration);
                        VideoTrimCommand trimCommand = new VideoTrimCommand(timeLinePanel, item, HorizontalAlignment.Left, changed, false);
                        trimCommand.Execute();
                        list.Add(trimCommand);
                    }
                }
            }
            int itemMaxTime = (int)currentItem.Duration;
            // Clamps the current item so it does not run past the panel's maximum time.
            GetVideoDuration(timeLinePanel, startTime, ref itemMaxTime);
            if (itemMaxTime < currentItem.Duration)
            {
                //create and save a trim command
                var changed = itemMaxTime - (int)currentItem.Duration;
                // Here changed is a difference in duration units, not a width, and the last
                // argument is true, unlike the neighbour trims. Example: max 1000, start 900 and
                // duration 200 give 100 (with a minimum no larger than 100), so changed is -100.
                VideoTrimCommand trimCommand = new VideoTrimCommand(timeLinePanel, currentItem, HorizontalAlignment.Right, changed, true);
                trimCommand.Execute();
                list.Add(trimCommand);
            }
            return list;
        }
    }
}
