/*
 * Deletes a list of transition controls through DeleteCommandBase, which drives the two overrides
 * here. Removal and reinsertion both go through a TransitionUnitity bound to the panel's timeline.
 */
using SelneTro.StoryTimeline.TimeLine.Unitity;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    internal class DeleteTransitionCommand : DeleteCommandBase
    {
        private TransitionUnitity unitity;

        public  DeleteTransitionCommand(TimeLineItemPanel parentPanel, System.Collections.Generic.List<TimeLineItemControl> itemList)
            : base(parentPanel, itemList)
        {
            // The timeline must be set before the unitity is created, because the unitity is built
            // from it.
            this.timeLinePanel = parentPanel.GetTimeLinePanel();
            this.unitity = new TransitionUnitity(this.timeLinePanel);
        }
  
        /// <summary>
        /// Reinserts one removed transition control at the given index.
        /// </summary>
        protected override void UnExecute(TimeLineItemControl item, int index)
        {
            this.unitity.AddTransition(item, index);
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        protected override void Execute(System.Collections.Generic.List<TimeLineItemControl> itemList)
        {
            this.unitity.DeleteTransition(itemList);
        }
    }
}
