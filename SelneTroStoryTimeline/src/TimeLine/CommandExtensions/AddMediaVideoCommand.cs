/*
 * Wraps adding a video clip to a timeline item panel as an undoable command. The first Execute
 * builds the control through MediaVideoUnitity and selects it. Later Executes reinsert that same
 * control, and UnExecute removes and deselects it.
 */
using SelneTro.Models;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    class AddMediaVideoCommand : IExecuteCommand
    {
        protected TimeLinePanel timeLinePanel;
        protected TimeLineItemPanel timeLineItemPanel;
        private MaterialModel model;
        private TimeLineItemControl itemControl;
        private int index;

        private MediaVideoUnitity unitity;

        private TimeLineItemControl mItem;

        public AddMediaVideoCommand(TimeLineItemPanel parentPanel, MaterialModel model, TimeLineItemControl mItem)
        {
            timeLineItemPanel = parentPanel;
            this.model = model;
            this.mItem = mItem;

            timeLinePanel = timeLineItemPanel.GetTimeLinePanel();
            // The insert position is fixed here as the panel's child count at construction. A redo
            // therefore reinserts at the end position the panel had when the command was built.
            index = timeLineItemPanel.Children.Count;

            unitity = new MediaVideoUnitity(timeLineItemPanel);
        }

        public void Execute()
        {
            // A null control means this is the first run. Once set, the control is kept, so a redo
            // reuses it without building a new one or selecting it again.
            if (itemControl == null)
            {
                itemControl = unitity.AddVideo(model, mItem);

                timeLinePanel.SelectionService.AddToSelection(itemControl);
            }
            else
            {
                unitity.AddVideoList(new List<TimeLineItemControl>() { itemControl }, index);
            }
        }

        public void UnExecute()
        {
            unitity.DeleteVideoList(new List<TimeLineItemControl>() { itemControl });
            timeLinePanel.SelectionService.RemoveFromSelection(itemControl);
        }
    }
}
