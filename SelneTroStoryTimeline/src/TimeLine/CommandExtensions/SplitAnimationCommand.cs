/*
 * Splits an animation at currentTime and keeps undo and redo in step. The first Execute splits
 * asynchronously and then, on the UI thread, positions the new second piece and prepares a
 * DeleteTextCommand for it. UnExecute merges the pieces and runs that delete to take the second
 * piece away. Redo splits again with the stored piece and reverses the delete to put it back.
 */
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// 特效分割command
    /// </summary>
    public class SplitAnimationCommand : IExecuteCommand
    {
        TimeLineItemPanel textPanel;
        TimeLineItemControl animationItem;
        private double currentTime;
        TimeLineItemControl newItem;
        AnimationUnitity unitity;
        IExecuteCommand delCommand;

        public SplitAnimationCommand(TimeLineItemPanel mPanel, TimeLineItemControl tItem, double currentTime)
        {
            textPanel = mPanel;
            animationItem = tItem;
            this.currentTime = currentTime;
            unitity = new AnimationUnitity(textPanel);
        }

        public void Execute()
        {
            if (newItem == null)
            {
                var task = unitity.SplitAnimation(animationItem, currentTime);
                if (task != null)
                {
                    task.ContinueWith((t) =>
                    {
                        if (t.IsCompleted)
                        {
                            // The continuation may run off the UI thread, so the control is
                            // updated through the panel's Dispatcher.
                            textPanel.Dispatcher.Invoke(() =>
                            {
                                newItem = t.Result;
                                newItem.StartTime = currentTime;
                                // Places the new piece at the first piece's current right edge;
                                // for example, Left 100 and Width 40 give 140.
                                newItem.Left = animationItem.Left + animationItem.Width;
                                delCommand = new DeleteTextCommand(textPanel, new List<TimeLineItemControl>() { newItem });
                            });
                        }
                    });
                }
            }
            else
            {
                unitity.SplitAnimation(animationItem, newItem, currentTime);
                if (delCommand != null)
                {
                    // Reverses the delete done by UnExecute, bringing the second piece back into
                    // the panel.
                    delCommand.UnExecute();
                }
            }
        }

        public void UnExecute()
        {
            if (newItem != null)
            {
                unitity.MergeAnimation(animationItem, newItem);
                if (delCommand != null)
                {
                    delCommand.Execute();
                }
            }
        }
    }
}
