/*
 * Moves a separated video item from one media item to another as an undoable command. The
 * constructor snapshots the item's start time, position, duration, start tick, clip-in and Out
 * frame, along with the media item it belongs to. Execute snaps the item onto the destination, and
 * UnExecute puts those snapshots back. Each queues the move built by MediaVideoMove.
 */
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.Common.Base;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class MoveMediaVideoCommand : IExecuteCommand
    {
        private TimeLineItemPanel parentPanel;
        private TimeLineItemControl mediaVideoItem;
        private TimeLineItemControl srcMItem;
        private TimeLineItemControl desMItem;
        private double srcDuration;

        private double dis;
        private double srcStartTime;
        private double srcLeft;
        private int srcClipIn;
        private int srcStartTick;
        private int srcOut;

        public MoveMediaVideoCommand(TimeLineItemPanel parentPanel, TimeLineItemControl vItem, TimeLineItemControl mItem)
        {
            this.parentPanel = parentPanel;
            mediaVideoItem = vItem;
            desMItem = mItem;

            srcDuration = vItem.Duration;

            TimeLinePanel timeLinePanel = this.parentPanel.GetTimeLinePanel();
            var parentID = vItem.ParentID;
            // The source parent is found through the media panel by ParentID at construction time,
            // and that is the media item undo returns to.
            srcMItem = timeLinePanel.GetMediaPanel().GetMediaItemByID(parentID);
            dis = vItem.Left - srcMItem.Left;
            srcStartTime = vItem.StartTime;
            srcLeft = vItem.Left;

            srcClipIn = (vItem.Tag as SeparationAudioClipContent).ClipIn;
            srcStartTick = (int)vItem.StartTick;

            var data = (vItem.Tag as SeparationAudioClipContent).ClipData;
            srcOut = int.Parse(data.Out);
        }

        public void Execute()
        {
            mediaVideoItem.StartTime = desMItem.StartTime;
            mediaVideoItem.ParentID = desMItem.ID;
            mediaVideoItem.Left = desMItem.Left;

            // The item is clamped to the destination's length: a 150-frame item moved onto a
            // 100-frame media item ends up 100 frames long. EndTick is then set to Duration,
            // matching the zero offsets passed to MediaVideoMove.
            if (mediaVideoItem.Duration > desMItem.Duration)
            {
                mediaVideoItem.Duration = desMItem.Duration;
            }

            mediaVideoItem.EndTick = mediaVideoItem.Duration;

            CommandModel moveModel = new MediaVideoMove(0, 0).Move(mediaVideoItem);

            if (moveModel != null)
            {
                CommandFactory.Instance.AddCommand(moveModel);
            }
        }

        public void UnExecute()
        {
            mediaVideoItem.StartTime = srcStartTime;
            mediaVideoItem.ParentID = srcMItem.ID;
            mediaVideoItem.Left = srcLeft;
            mediaVideoItem.Duration = srcDuration;
            // Restoring Out as well as the ticks undoes any clamping Execute did. The original
            // clip-in and start tick are passed back to MediaVideoMove.
            mediaVideoItem.EndTick = srcStartTick + srcDuration;

            var data = (mediaVideoItem.Tag as SeparationAudioClipContent).ClipData;
            data.Out = srcOut.ToString();

            CommandModel moveModel = new MediaVideoMove(srcClipIn, srcStartTick).Move(mediaVideoItem);

            if (moveModel != null)
            {
                CommandFactory.Instance.AddCommand(moveModel);
            }
        }
    }
}
