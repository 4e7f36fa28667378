/*
 * Deletes a transition from the media track by giving the shared DeleteBase flow its
 * transition-specific steps. Those steps restore the neighbouring items' lengths, build the
 * DeleteTransition command through TransitionUpdate, and remove the content from the operation
 * log's transition collection.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models.JsonModels;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.Unitity
{
    using SelneTro.Bll.Services;
    using SelneTro.Common.Log4Net;
    using SelneTro.Models;
    using SelneTro.StoryTimeline.Manage;
    using SelneTro.StoryTimeline.TimeLine;
    using SelneTro.StoryTimeline.TimeLine.Media;
    using System.Collections.Generic;
    using System.Windows;

    public sealed class TransitionDelete : DeleteBase<AddTransitionContent>
    {
        /// <summary>
        /// 删除转场
        /// </summary>
        /// <param name="parentPanel"></param>
        /// <param name="itemControl"></param>
        protected override void Delete(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl)
        {
            MediaPanel mPanel = parentPanel as MediaPanel;
            TransitionItem transitionItem = itemControl as TransitionItem;
            
            // ChangedDuration locates the transition by its index among the panel's children, so
            // it runs before base.Delete.
            TransitionUtil.ChangedDuration(mPanel, transitionItem);
          
            base.Delete(parentPanel, itemControl);

        }

        protected override CommandModel GetCommandModel(AddTransitionContent content)
        {
            return new TransitionUpdate().GetDeleteCommand(content);
        }

        protected override bool Remove(OptManager optManager, AddTransitionContent content)
        {
            MaterialModel material = content.RawModel;

            // Passes back the result of Remove on the log's transition collection.
            return optManager.OptData.Logs._transitions.Remove(content);

        }


    }
}
