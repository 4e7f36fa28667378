/*
 * Undoable removal of animation items on top of DeleteCommandBase. Execute deletes each item
 * through an AnimationUnitity bound to the panel that visually holds it. The per-item UnExecute
 * re-attaches the item to its parent media item.
 */
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    internal class DeleteAnimationCommand : DeleteCommandBase
    {
        public DeleteAnimationCommand(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
            : base(parentPanel, itemList)
        {
            this.timeLinePanel = base.parentPanel.GetTimeLinePanel();
        }

        protected override void UnExecute(TimeLineItemControl item, int index)
        {
            var mPanel = timeLinePanel.GetMediaPanel();
            var mItem = mPanel.GetMediaItemByID(item.ParentID);
            // The index passed in is replaced by the current position of the media item whose ID
            // equals the animation's ParentID.
            index = mPanel.Children.IndexOf(mItem);
            var fItemModel = (item.Tag as AddFilterContent).RawModel;
            var parent = item.DataContext as TimeLineItemPanel;
            if (parent != null)
            {
                var unitity = new AnimationUnitity(parent);
                unitity.AddAnimation(item, mItem);
            }
        }

        protected override void Execute(List<TimeLineItemControl> itemList)
        {
            foreach (var item in itemList)
            {
                var itemPanel = item.FindVisualParent<TimeLineItemPanel>();
                if (itemPanel != null)
                {
                    var unitity = new AnimationUnitity(itemPanel);
                    // Stores the owning panel in DataContext because the removed item no longer
                    // has a visual parent; UnExecute reads it back to rebuild the
                    // AnimationUnitity.
                    item.DataContext = itemPanel;
                    unitity.DeleteAnimation(item);
                }
            }
        }
    }
}
