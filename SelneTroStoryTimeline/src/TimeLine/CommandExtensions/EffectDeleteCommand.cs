/*
 * Undoable command that removes the Transitions effect from one media item and rebuilds it on
 * undo.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// 特效删除命令
    /// </summary>
    public class EffectDeleteCommand : IExecuteCommand
    {
        /// <summary>
        /// 父面板
        /// </summary>
        private TimeLineItemPanel parentPanel;

        /// <summary>
        /// 视频项目
        /// </summary>
        private MediaItem mItem;

        /// <summary>
        /// 素材模型
        /// </summary>
        private MaterialModel data;

        /// <summary>
        /// 滤镜对象
        /// </summary>
        private AddFilterContent filterContent;

        /// <summary>
        /// 媒体类的工具类
        /// </summary>
        private MediaUnitity unitity;

        public EffectDeleteCommand(TimeLineItemPanel parentPanel, TimeLineItemControl mItem)
        {
            this.parentPanel = parentPanel;
            this.mItem = mItem as MediaItem;

            // Gathers the raw models of every Transitions effect on the item's clip; only the
            // first is kept in data, which UnExecute uses to rebuild the effect.
            List<MaterialModel> list = (this.mItem.Tag as AddClipContent).EffectIds.Where(n => n.RawModel._Type == MaterialType.Transitions).Select(n => n.RawModel).ToList();
            if (list != null && list.Count > 0)
            {
                data = list[0];
            }

            unitity = new MediaUnitity(parentPanel.GetTimeLinePanel());
        }

        public void Execute()
        {
            // When the clip had no Transitions effect, data stays null and both Execute and
            // UnExecute do nothing.
            if (data != null)
            {
                // DeleteEffect is given only the item, not which effect to remove.
                unitity.DeleteEffect(mItem);
            }
        }

        public void UnExecute()
        {
            if (data != null)
            {
                // The effect is re-added from the stored material model rather than from the
                // deleted effect object.
                unitity.AddEffect(data, mItem);
            }
        }
    }
}
