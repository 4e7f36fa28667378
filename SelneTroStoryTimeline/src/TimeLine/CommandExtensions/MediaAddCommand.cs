/*
 * Undoable insertion of media into a timeline panel at a child index, built on AddCommandBase. The
 * first Execute creates items from material models, later Executes re-insert the same controls,
 * and UnExecute removes them. A transition just before the insertion point that holds an element
 * is deleted first, and it is restored after the media is removed on undo.
 */
using SelneTro.Models;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    ///媒体添加命令
    /// </summary>
    internal class MediaAddCommand : AddCommandBase
    {
        /// <summary>
        /// 媒体添加组件
        /// </summary>
        private MediaUnitity unitity;

        /// <summary>
        /// 在元素前插入元素时，用于删除以前元素的转场
        /// </summary>
        private DeleteTransitionCommand command;

        /// <summary>
        /// 媒体添加命令
        /// </summary>
        /// <param name="parentPanel">父级容器</param>
        /// <param name="modelList">需要添加的Model集合</param>
        /// <param name="index">需要插入的位置相对于 TimeLineItemPanel</param>
        public MediaAddCommand(TimeLineItemPanel parentPanel, List<MaterialModel> modelList, int index) : base(parentPanel, modelList, index)
        {
            var tpanel = parentPanel.GetTimeLinePanel();

            unitity = new MediaUnitity(tpanel);
        }

        protected override List<TimeLineItemControl> Execute(List<MaterialModel> modelList, int index)
        {
            // 当在当前元素前插入新元素时，要先删除相关轨道的的转场
            if (index > 0)
            {
                // The child just before the insertion point is checked; only a TransitionItem that
                // holds an element is removed, and the command is kept so redo and undo can replay
                // it.
                var tranItem = timeLineItemPanel.Children[index - 1] as TransitionItem;
                if (tranItem != null && tranItem.ContainElement)
                {
                    command = new DeleteTransitionCommand(timeLineItemPanel, new List<TimeLineItemControl>() { tranItem });
                    command.Execute();
                }
            }

            var list = unitity.AddMediaList(modelList, index);
            // AddMediaList's result is filtered to TimeLineItemControl entries; anything else is
            // dropped from the list later used for redo and undo.
            return ((IEnumerable)list).OfType<TimeLineItemControl>().ToList();
        }

        protected override void Execute(List<TimeLineItemControl> itemList, int index)
        {
            //当在当前元素前插入新元素时，要先删除相关轨道的的转场
            if (command != null)
            {
                command.Execute();
            }
            unitity.AddMediaList(itemList, index);
        }

        protected override void UnExecute(List<TimeLineItemControl> itemList)
        {
            // 撤销时，删除此轨道，
            unitity.DeleteMediaList(itemList);
            // 在还原当前转场之前的转场
            if (command != null)
            {
                // The transition comes back only after the media is removed, the reverse of
                // Execute's order.
                command.UnExecute();
            }
        }
    }
}
