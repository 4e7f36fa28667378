/*
 * Concrete delete command for media video items, where both removal and restoration go through a
 * fresh MediaVideoUnitity on the parent panel. Delete takes the whole list at once, while undo
 * reinserts one item per call at the index the base class recorded.
 */
using System.Collections.Generic;
using SelneTro.StoryTimeline.TimeLine.Unitity;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    class DeleteMediaVideoCommand : DeleteCommandBase
    {
        public DeleteMediaVideoCommand(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
            : base(parentPanel, itemList)
        {
        }

        protected override void UnExecute(TimeLineItemControl item, int index)
        {
            MediaVideoUnitity unitity = new MediaVideoUnitity(parentPanel);

            unitity.AddVideoList(new List<TimeLineItemControl>() { item }, index);
        }

        protected override void Execute(List<TimeLineItemControl> itemList)
        {
            MediaVideoUnitity unitity = new MediaVideoUnitity(parentPanel);

            unitity.DeleteVideoList(itemList);
        }
    }
}
