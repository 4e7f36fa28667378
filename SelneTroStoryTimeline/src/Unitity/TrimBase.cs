/*
 * Provides the shared trim workflow for timeline items and a small logging base. Trim converts the
 * requested change, then TrimSize finds the item's TimeLineItemPanel and calls the subclass's left
 * or right edge routine. Trim then compares the durations before and after to decide whether a
 * command is produced. Subclasses supply both edge routines and GetUpdateTrimCommand, which Trim
 * calls only after the duration has actually changed. UnitityLog forwards messages to the
 * SolreVioLoger singleton and is also the base of VideoSplit.
 */
using System;
using System.Windows;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;

namespace SelneTro.StoryTimeline.Unitity
{
    public abstract class TrimBase:UnitityLog,ITrim
    {
        /// <summary>
        /// When true, Trim uses the incoming value, truncated to int, as the change instead of
        /// converting it with GetChangedTime; only this class can read it.
        /// </summary>
        public bool IsTime { private get; set; }
        /// <summary>
        /// Shortest item length, read once from TimeConverter.GetMinFPS when an instance is created
        /// and available to subclasses.
        /// </summary>
        protected int minDuration = TimeConverter.GetMinFPS();
        protected abstract void TrimSizeLeft(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, int changed);
        protected abstract void TrimSizeRight(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, int changed);

        public abstract CommandModel GetUpdateTrimCommand(TimeLineItemControl itemControl);

        /// <summary>
        /// changed is both input and output: on return it holds the duration difference actually
        /// applied, or 0 when nothing changed. Example: a duration of 120 trimmed to 90 gives
        /// changed = -30 and the command from GetUpdateTrimCommand.
        /// </summary>
        public CommandModel Trim(TimeLineItemControl itemControl, HorizontalAlignment alignment, ref double changed)
        {
            Log(LogType.Info, $"start execute trim operate [type:{itemControl.TimeLineItemType.ToString()},alignment:{alignment.ToString()},value:{changed}].");
            var oldDuration = itemControl.Duration;
            int oldChanged = itemControl.GetChangedTime(alignment, changed);
            if (IsTime)
            {
                oldChanged = (int)changed;
            }
            Log(LogType.Info, $"trim forward control:{itemControl.TimeLineItemType.ToString()} starttick:{itemControl.StartTick} endtick:{itemControl.EndTick} starttime:{itemControl.StartTime} left:{itemControl.Left}");
            TrimSize(itemControl, alignment, oldChanged);
            Log(LogType.Info, $"trim back control:{itemControl.TimeLineItemType.ToString()} starttick:{itemControl.StartTick} endtick:{itemControl.EndTick} starttime:{itemControl.StartTime} left:{itemControl.Left}");
            double newDuration = itemControl.Duration;
            if (newDuration == oldDuration)
            {
                // No effective change, which also covers an item with no TimeLineItemPanel parent:
                // the caller gets 0 and no command.
                changed = 0;
                Log(LogType.Info, "end execute trim operate fail.");
                return null;
            }
            // Built after the subclass has resized the item, so the command is taken from the new
            // state.
            CommandModel cmdModel = GetUpdateTrimCommand(itemControl);
            var realTrimValue = newDuration - oldDuration;
            Log(LogType.Info, $"end execute trim operate [real trim value:{realTrimValue}].");
            // Fractions of the duration difference are dropped by the cast.
            changed = (int)realTrimValue;
            return cmdModel;
        }
        private void TrimSize(TimeLineItemControl itemControl, HorizontalAlignment alignment, int changed)
        {
            var parentPanel = VisualHelper.FindVisualParent<TimeLineItemPanel>(itemControl);
            // Without a TimeLineItemPanel ancestor neither edge routine runs.
            if (parentPanel == null)
            {
                return;
            }
            var tPanel = parentPanel.GetTimeLinePanel();
            // Left goes to TrimSizeLeft and Right to TrimSizeRight; Center and Stretch leave the
            // item unchanged.
            switch (alignment)
            {
                case HorizontalAlignment.Left:
                    TrimSizeLeft(parentPanel, itemControl, changed);
                    break;
                case HorizontalAlignment.Right:
                    TrimSizeRight(parentPanel, itemControl, changed);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Walks from the item's panel up to the TimeLinePanel, then into its media panel, and
        /// looks up the item whose ID matches this item's ParentID; the result is whatever that
        /// lookup returns.
        /// </summary>
        protected TimeLineItemControl GetMediaItem(TimeLineItemPanel parentPanel,TimeLineItemControl itemControl)
        {
            TimeLinePanel tPanel = parentPanel.GetTimeLinePanel();
            var mPanel = tPanel.GetMediaPanel();
            var mediaItem = mPanel.GetMediaItemByID(itemControl.ParentID);
            return mediaItem;
        }
    }

    

    public class UnitityLog
    {
        public UnitityLog()
        {
        }
        protected void Log(LogType logType, string message)
        {
            // The two-argument form passes no exception to the logger.
            SingletonBase<SolreVioLoger>.Instance.Log(logType, message, null);
        }
        protected void Log(LogType logType,string message, Exception ex)
        {
            SingletonBase<SolreVioLoger>.Instance.Log(logType, message,ex);
        }
    }
}
