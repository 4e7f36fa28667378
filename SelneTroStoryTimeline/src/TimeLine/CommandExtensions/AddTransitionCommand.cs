/*
 * Adds a transition between timeline items as an undoable command, handing the actual insert and
 * removal to a TransitionUnitity bound to the item panel's timeline. The first Execute builds the
 * transition control from the material, type and duration. Later redos reinsert that same cached
 * control at the stored index, and UnExecute deletes it.
 */
using SelneTro.Models;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    class AddTransitionCommand : IExecuteCommand
    {
        protected TimeLinePanel timeLinePanel;
        protected TimeLineItemPanel timeLineItemPanel;
        private int index;
        private MaterialModel model;
        private TimeLineItemControl itemControl;
        private TransitionUnitity unitity;
        private TransitionType tranType;
        private double duration;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddTransitionCommand" /> class.
        /// </summary>
        public AddTransitionCommand(TimeLineItemPanel parentPanel, MaterialModel model, int index, TransitionType tranType, double duration)
        {
            timeLineItemPanel = parentPanel;
            this.model = model;
            this.index = index;
            this.tranType = tranType;
            this.duration = duration;
            timeLinePanel = timeLineItemPanel.GetTimeLinePanel();
            unitity = new TransitionUnitity(timeLinePanel);
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public void Execute()
        {
            // Only the first run creates a control, so UnExecute and every redo act on one control
            // instance.
            if (this.itemControl == null)
            {
                itemControl = unitity.AddTransition(model, index, tranType, duration);
            }
            else
            {
                unitity.AddTransition(itemControl, index);
            }
        }

        public void UnExecute()
        {
            // Nothing to remove if Execute has not produced a control.
            if (this.itemControl != null)
            {
                unitity.DeleteTransition(itemControl);
            }
        }
    }
}
