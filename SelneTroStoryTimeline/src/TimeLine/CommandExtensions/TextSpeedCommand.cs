/*
 * Adjusts the text items that overlap a media item after that item's playback speed changes, as an
 * undoable command. The constructor widens the media span by its in and out transition frames,
 * collects every TextItem on any text panel that overlaps it, and snapshots each one's start,
 * duration and ClipIn. Execute rescales offsets and durations by the old-to-new speed ratio,
 * repositions each text and gathers update commands for UpdateCommand. UnExecute restores the
 * snapshots and gathers commands again.
 */
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Unitity;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class TextSpeedCommand : IExecuteCommand
    {
        private TimeLinePanel timeLinePanel;
        private TimeLineItemControl mItem;
        private double mItem_StartTime;
        private double mItem_Duration;
        private int inFrame;
        private int outFrame;
        private double srcSpeedValue;
        private double speedValue;
        private List<TextSpeedData> textItemList;
        private List<CommandModel> textCommandList;
        /// <summary>
        /// Holds the commands from the latest Execute or UnExecute only, since each clears the list
        /// first.
        /// </summary>
        public List<CommandModel> UpdateCommand
        {
            get { return textCommandList; }
        }

        public TextSpeedCommand(TimeLinePanel timeLinePanel, TimeLineItemControl mItem, double srcSpeedValue,
            double speedValue)
        {
            this.timeLinePanel = timeLinePanel;
            this.mItem = mItem;
            // Fills inFrame and outFrame from the media item's transitions and widens its span by
            // them, e.g. StartTime 100, Duration 50, inFrame 10 and outFrame 5 give a span of 90
            // to 155.
            TransitionUtil.GetTransitionFrame(mItem, ref inFrame, ref outFrame);
            mItem_StartTime = mItem.StartTime - inFrame;
            mItem_Duration = mItem.Duration + inFrame + outFrame;
            this.srcSpeedValue = srcSpeedValue;
            this.speedValue = speedValue;
            var textPanels = timeLinePanel.GetTextPanel();
            textItemList = new List<TextSpeedData>();
            foreach (var textPanel in textPanels)
            {
                var textItems = textPanel.Children.OfType<TimeLineItemControl>();
                for (int j = 0; j < textItems.Count(); j++)
                {
                    var child = textItems.ElementAt(j) as TextItem;
                    if (child == null) continue;
                    var textStart = child.StartTime;
                    var textEnd = textStart + child.Duration;
                    // A text counts when it starts at or before the span start and ends after it,
                    // or starts inside the span. With the span 90 to 155, a text from 80 to 95 and
                    // one starting at 150 both qualify; one starting at 155 does not.
                    if ((textStart <= mItem_StartTime && textEnd > mItem_StartTime) ||
                        (textStart >= mItem_StartTime && textStart < mItem_StartTime + mItem_Duration))
                    {
                        var content = child.Tag as AddFilterContent;
                        // Texts without AddFilterContent are skipped because their ClipIn must be
                        // saved and restored.
                        if (content == null) continue;
                        var data = new TextSpeedData(child, child.StartTime, child.Duration, content.ClipIn);
                        textItemList.Add(data);
                    }
                }
            }
            textCommandList = new List<CommandModel>();
        }

        public void Execute()
        {
            textCommandList.Clear();
            if (textItemList?.Count == 0)
            {
                return;
            }
            foreach (var speedData in textItemList)
            {
                CalculateSignleText(speedData);
            }

        }

        private void CalculateSignleText(TextSpeedData speedData)
        {
            TextItem tItem = speedData.TextItem;
            AddFilterContent content = tItem.Tag as AddFilterContent;
            if (content == null)
            {
                return;
            }
            var unitSize = tItem.EndTick - tItem.StartTick;
            var tItemEndTime = tItem.StartTime + unitSize;
            var mItemEndTime = mItem_StartTime + mItem_Duration;
            // Offset of the text from the media start after its in transition. Only a positive
            // offset is rescaled, e.g. an offset of 20 with speed changed from 1 to 2 becomes 10,
            // so StartTime moves to media start plus 10 and ClipIn becomes 10, with fractions
            // truncated.
            var changedTime = tItem.StartTime - (mItem_StartTime + inFrame);
            if (changedTime > 0)
            {
                var newTime = changedTime * srcSpeedValue / speedValue;
                tItem.StartTime = mItem_StartTime + inFrame + newTime;
                content.ClipIn = (int)newTime;
            }
            // Text starts inside the span but runs past its end: its duration changes by the
            // media's current end, minus the text's new start, minus the part that lay before the
            // out transition.
            if (speedData.StartTime >= mItem_StartTime && speedData.StartTime < mItemEndTime &&
                tItemEndTime > mItemEndTime)
            {
                var changedDuration = (mItem_StartTime + mItem_Duration - outFrame) - speedData.StartTime;
                var tempTime = mItem.StartTime + mItem.Duration - tItem.StartTime - changedDuration;
                tItem.Duration = tItem.Duration + tempTime;
                tItem.EndTick = tItem.StartTick + tItem.Duration;
            }
            else if (speedData.StartTime >= mItem_StartTime &&
                speedData.StartTime + speedData.Duration <= mItemEndTime)
            {
                // Text fits wholly inside the span: its duration scales by the speed ratio, e.g.
                // 30 frames with speed changed from 1 to 2 gives 15.
                var duration = speedData.Duration * srcSpeedValue / speedValue;
                tItem.Duration = duration;
                tItem.EndTick = tItem.StartTick + tItem.Duration;
            }
            else if (speedData.StartTime < mItem_StartTime &&
                speedData.StartTime + speedData.Duration <= mItemEndTime)
            {
                // Text starts before the span and ends inside it: only the part after the in
                // transition rescales, so 20 frames there at a ratio of 0.5 shorten the text by
                // 10.
                var timeValue = tItemEndTime - (mItem_StartTime + this.inFrame);
                var duration = timeValue * srcSpeedValue / speedValue - timeValue;
                tItem.Duration = tItem.Duration + duration;
                tItem.EndTick = tItem.StartTick + tItem.Duration;
            }
            else if (speedData.StartTime < mItem_StartTime)
            {
                // Text covers the whole span: it grows by the difference between the media item's
                // current Duration and the duration captured at construction, which equals
                // mItem_Duration minus both transition frames.
                var changedDuration = mItem_Duration - inFrame - outFrame;
                double duration = mItem.Duration - changedDuration;
                tItem.Duration = tItem.Duration + duration;
                tItem.EndTick = tItem.StartTick + tItem.Duration;
            }
            var location = tItem.Left;
            // CalcuateLocation turns the new StartTime into a canvas position through the ref
            // argument before the item is placed.
            timeLinePanel.CalcuateLocation(tItem.StartTime, ref location, false);
            tItem.Left = location;
            tItem.PlaceOnCanvas();
            TextUpdate update = new TextUpdate(timeLinePanel);
            var command = update.GetUpdateCommand(tItem);
            if (command != null)
            {
                textCommandList.Add(command);
            }
        }

        public void UnExecute()
        {
            // Restores from the snapshots rather than inverting the speed ratio, so truncated
            // ClipIn values are recovered exactly.
            textCommandList.Clear();
            foreach (var speedData in textItemList)
            {
                TextItem item = speedData.TextItem;
                AddFilterContent content = item.Tag as AddFilterContent;
                if (content != null)
                {
                    item.StartTime = speedData.StartTime; ;
                    item.Duration = speedData.Duration;
                    item.EndTick = item.StartTick + speedData.Duration;
                    content.ClipIn = speedData.ClipIn;
                    var location = item.Left;
                    timeLinePanel.CalcuateLocation(item.StartTime, ref location, false);
                    item.Left = location;
                    item.PlaceOnCanvas();
                    TextUpdate update = new TextUpdate(timeLinePanel);
                    var command = update.GetUpdateCommand(item);
                    if (command != null)
                    {
                        textCommandList.Add(command);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unchanging record of a text item's start, duration and ClipIn at command construction;
    /// UnExecute and the rescale branches read these originals.
    /// </summary>
    public class TextSpeedData
    {
        public TextItem TextItem { get; private set; }

        public double StartTime { get; private set; }

        public double Duration { get; private set; }

        public int ClipIn { get; private set; }

        public TextSpeedData(TextItem textItem, double startTime, double duration, int clipIn)
        {
            this.TextItem = textItem;
            this.StartTime = startTime;
            this.Duration = duration;
            this.ClipIn = clipIn;

        }
    }
}
