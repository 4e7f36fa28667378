/*
 * Splits a media video item into two at a given time as an undoable command, merging them back on
 * undo.
 */
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.TimeLine.Unitity;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class SplitMediaVideoCommand : IExecuteCommand
    {
        private TimeLineItemPanel parentPanel;
        private TimeLineItemControl vItem;
        private TimeLineItemControl newItem;
        private double currentTime;
        MediaVideoUnitity unitity;

        /// <summary>
        /// Split mediaVideo
        /// </summary>
        /// <param name="parentPanel"></param>
        /// <param name="vItem">VideoItem</param>
        /// <param name="currentTime">The first cut point</param>
        public SplitMediaVideoCommand(TimeLineItemPanel parentPanel, TimeLineItemControl vItem, double currentTime)
        {
            this.parentPanel = parentPanel;
            this.vItem = vItem;
            this.currentTime = currentTime;
            unitity = new MediaVideoUnitity(this.parentPanel);
        }

        public void Execute()
        {
            // The first run creates the second item, moves the play line to the cut and places the
            // new item right after the first (Left plus Width). A redo passes that same item to
            // the other SplitMediaVideo overload, so no further item is created.
            if (newItem == null)
            {
                newItem = unitity.SplitMediaVideo(vItem, currentTime);
                parentPanel.GetTimeLinePanel().RefreshPlayLine((int)currentTime);
                newItem.Left = vItem.Left + vItem.Width;
            }
            else
            {
                unitity.SplitMediaVideo(vItem, newItem, currentTime);
            }
        }

        public void UnExecute()
        {
            if (newItem != null)
            {
                // Merging needs the item made by the first Execute, so an undo before any Execute
                // does nothing.
                unitity.MergeMediaVideo(vItem, newItem);
            }
        }
    }
}
