/*
 * Moves an animation between panels by pairing a delete on the source panel with an add on the
 * destination panel, both built in the constructor. Execute runs the delete and then the add, and
 * UnExecute undoes them in reverse order so that each undo sees the state its own Execute left.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.UndoRedo;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class MoveAnimationCommand : IExecuteCommand
    {
        private TimeLineItemPanel srcPanel;
        private TimeLineItemPanel desPanel;
        private IExecuteCommand deleteCommand;
        private IExecuteCommand addCommand;

        public MoveAnimationCommand(TimeLineItemPanel srcPanel, TimeLineItemPanel desPanel, TimeLineItemControl animationItem, TimeLineItemControl mItem)
        {
            this.srcPanel = srcPanel;
            this.desPanel = desPanel;
            // The media item's index is captured before anything is deleted; AddAnimationCommand
            // later uses it to find the target media item.
            var index = this.srcPanel.GetTimeLinePanel().GetMediaPanel().Children.IndexOf(mItem);
            // Tag is expected to be an AddFilterContent, whose RawModel feeds the new animation.
            var model = (animationItem.Tag as AddFilterContent).RawModel;
            deleteCommand = new DeleteAnimationCommand(srcPanel, new List<TimeLineItemControl>() { animationItem });
            addCommand = new AddAnimationCommand(desPanel, model, index);
        }

        public void Execute()
        {
            deleteCommand.Execute();
            addCommand.Execute();
        }

        public void UnExecute()
        {
            addCommand.UnExecute();
            deleteCommand.UnExecute();
        }
    }
}
