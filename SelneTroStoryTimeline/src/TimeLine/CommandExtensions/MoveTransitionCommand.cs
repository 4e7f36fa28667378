/*
 * Moves a transition from one child index of an item panel to another as an undoable command. If
 * the target slot already holds a transition that contains an element, Execute first deletes it
 * with a DeleteTransitionCommand and keeps that command. UnExecute reverses Execute's order: it
 * moves the transition back using the type and duration recorded in Execute, then undoes the
 * deletion.
 */
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class MoveTransitionCommand : IExecuteCommand
    {
        private TimeLinePanel timeLinePanel;
        private TimeLineItemPanel parentPanel;
        private int oldIndex;
        private int newIndex;
        private TransitionUnitity unitity;
        private IExecuteCommand tranCommand;

        /// <summary>
        /// The sRC tran type
        /// </summary>
        private TransitionType srcTranType;

        /// <summary>
        /// The sRC duration
        /// </summary>
        private double srcDuration;

        public MoveTransitionCommand(TimeLineItemPanel parentPanel, int oldIndex, int newIndex)
        {
            this.parentPanel = parentPanel;
            this.oldIndex = oldIndex;
            this.newIndex = newIndex;
            this.timeLinePanel = parentPanel.GetTimeLinePanel();
            this.unitity = new TransitionUnitity(timeLinePanel);
        }

        public void Execute()
        {
            List<TimeLineItemControl> itemList = new List<TimeLineItemControl>();
            var tranItem = parentPanel.Children[oldIndex] as TransitionItem;
            var content = tranItem.Tag as AddTransitionContent;
            // Captured before the move so UnExecute can rebuild the transition with its original
            // type and duration.
            srcTranType = content.TransitionType;
            srcDuration = content.Duration;
            var item = this.parentPanel.Children[newIndex] as TransitionItem;
            // Only an occupied transition slot is cleared; a non-transition child or an empty
            // transition leaves tranCommand null.
            if (item != null && item.ContainElement)
            {
                itemList.Add(item);
            }
            if (itemList.Count > 0)
            {
                this.tranCommand = new DeleteTransitionCommand(this.parentPanel, itemList);
                this.tranCommand.Execute();
            }
            unitity.MoveTransition(oldIndex, newIndex);
        }

        public void UnExecute()
        {
            unitity.UnMoveTransition(newIndex, oldIndex, this.srcTranType, this.srcDuration);
            if (this.tranCommand != null)
            {
                this.tranCommand.UnExecute();
            }
        }
    }
}
