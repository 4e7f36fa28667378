/*
 * Undoable command that attaches an animation, built from a material model, to the media item at a
 * given index in the media panel, using AnimationUnitity. The first Execute creates the animation
 * control asynchronously and keeps it once the task finishes. Later Executes (redo) re-attach that
 * same control to whatever media item now sits at the index. UnExecute removes it again.
 */
using SelneTro.Models;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    class AddAnimationCommand : IExecuteCommand
    {
        protected TimeLinePanel timeLinePanel;

        protected TimeLineItemPanel timeLineItemPanel;

        int index;
        MaterialModel model;
        TimeLineItemControl itemControl;
        AnimationUnitity unitity;

        public AddAnimationCommand(TimeLineItemPanel parentPanel, MaterialModel model, int index)
        {
            timeLineItemPanel = parentPanel;
            this.model = model;
            this.index = index;
            timeLinePanel = timeLineItemPanel.GetTimeLinePanel();
            unitity = new AnimationUnitity(timeLineItemPanel);
        }

        public void Execute()
        {
            // The first run has no control yet, so one is created; every later run reuses the
            // stored control so that redo restores the same element.
            if (itemControl == null)
            {
                var task = unitity.AddAnimation(model, index);
                if (task != null)
                {
                    task.ContinueWith((t) =>
                    {
                        if (t.IsCompleted)
                        {
                            // Until this continuation runs, itemControl stays null and UnExecute
                            // has nothing to remove.
                            itemControl = t.Result;
                        }
                    });
                }
            }
            else
            {
                // index is a position in the media panel's Children; if the child at that slot is
                // not a TimeLineItemControl, redo does nothing.
                var mItem = timeLinePanel.GetMediaPanel().Children[index] as TimeLineItemControl;
                if (mItem != null)
                {
                    unitity.AddAnimation(itemControl, mItem);
                }
            }
        }

        public void UnExecute()
        {
            if (itemControl != null)
            {
                unitity.DeleteAnimation(itemControl);
            }
        }
    }
}
