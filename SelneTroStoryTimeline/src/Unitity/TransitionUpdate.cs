/*
 * Builds the JSON action lists for transitions on the timeline. A transition's data sits in its
 * timeline control's Tag as an AddTransitionContent. A delete is addressed by that content's ID
 * and TrackID, and an update is a DeleteTransition followed by an AddTransition of the same
 * content. The list overload gathers the delete actions of several controls into one CommandModel
 * marked as a batch delete.
 */
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models.JsonModels;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.Unitity
{
    using SelneTro.Models;
    using SelneTro.StoryTimeline.Manage;
    using SelneTro.StoryTimeline.TimeLine;
    using System.Collections.Generic;

    public class TransitionUpdate : UnitityLog
    {
        /// <summary>
        /// 生成更新转场转场的命令
        /// </summary>
        /// <param name="itemControl"></param>
        public CommandModel GetUpdateCommand(TimeLineItemControl itemControl)
        {
            // Both actions come from the same Tag. The delete is merged first and the add second,
            // so the engine removes the transition before receiving its current content.
            AddTransitionContent transitionContent = itemControl.Tag as AddTransitionContent;
            CommandModel deleteCommand = GetDeleteCommand(itemControl);
            CommandModel addCommand = GetAddCommand(transitionContent);

            CommandModel commandModel = new CommandModel();
            commandModel.Add(deleteCommand.JsonContentList);
            commandModel.Add(addCommand.JsonContentList);

            return commandModel;

        }

        /// <summary>
        /// 添加转场命令
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public CommandModel GetAddCommand(AddTransitionContent content)
        {
            // Wraps the whole content, including In, Out and Property, in a single AddTransition
            // action.
            JsonActionBase jsonAction = new JsonActionBase(MovieCommand.AddTransition, content);
            CommandModel jactions = new CommandModel();
            jactions.Add(jsonAction);
            return jactions;

        }

        /// <summary>
        /// 删除转场命令
        /// </summary>
        /// <param name="itemControl"></param>
        /// <returns></returns>
        public CommandModel GetDeleteCommand(TimeLineItemControl itemControl)
        {
            AddTransitionContent transitionContent = itemControl.Tag as AddTransitionContent;
            return GetDeleteCommand(transitionContent);
        }

        /// <summary>
        /// 删除转场命令
        /// </summary>
        /// <param name="transitionContent"></param>
        /// <returns></returns>
        public CommandModel GetDeleteCommand(AddTransitionContent transitionContent)
        {
            // Only the transition's ID and TrackID are carried. The delete needs none of the In or
            // Out values.
            DeleteTransitionContent content = new DeleteTransitionContent() { TransitionID = transitionContent.ID, TrackID = transitionContent.TrackID };

            JsonActionBase jsonAction = new JsonActionBase(MovieCommand.DeleteTransition, content);
            CommandModel jactions = new CommandModel();
            jactions.Add(jsonAction);
            return jactions;

        }

        /// <summary>
        /// 删除多个转场命令
        /// </summary>
        /// <param name="itemList"></param>
        /// <returns></returns>
        public CommandModel GetDeleteCommand(List<TimeLineItemControl> itemList)
        {
            // Null or empty input yields null rather than an empty model. IsBatchDelete marks the
            // result as a multi-item delete.
            if (itemList == null || itemList.Count == 0)
            {
                return null;
            }
            CommandModel commandModel = new CommandModel();
            commandModel.IsBatchDelete = true;

            foreach (TimeLineItemControl item in itemList)
            {

                CommandModel jactions = GetDeleteCommand(item);
                // Only non-empty results are merged, so the batch holds one delete action per
                // control, in list order.
                if (jactions != null && jactions.JsonContentList.Count > 0)
                {
                    commandModel.Add(jactions.JsonContentList);
                }
            }

            return commandModel;
        }
    }
}
