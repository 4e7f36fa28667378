/*
 * Collects, for a batch of timeline items, the first Transitions-type effect attached to each
 * media item's clip content, and later deletes or re-adds those effects together through
 * MediaUnitity. The item-to-effect map is filled once in the constructor and not changed
 * afterwards, so DeleteBatch and AddBatch act on the same pairs. MediaDeleteCommand builds it
 * before removing media, calls DeleteBatch on execute, and on undo calls AddBatch with the task
 * returned by re-adding the media.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// 批量删除特效命令
    /// </summary>
    public class EffectBatchDeleteControl
    {
        /// <summary>
        /// 父元素
        /// </summary>
        private TimeLineItemPanel parentPanel;

        /// <summary>
        /// 项目与模型的字典
        /// </summary>
        private Dictionary<MediaItem, AddFilterContent> itemModuleDictionary;

        /// <summary>
        /// 设置相关的方法的类
        /// </summary>
        private MediaUnitity unitity;

        public EffectBatchDeleteControl(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
        {
            this.parentPanel = parentPanel;
            // 获取项目与效果的对应关系
            itemModuleDictionary = new Dictionary<MediaItem, AddFilterContent>();
            foreach (var item in itemList)
            {
                MediaItem mItem = item as MediaItem;
                // Items whose Tag is not an AddClipContent contribute nothing to the map.
                AddClipContent content = mItem.Tag as AddClipContent;
                if (content != null)
                {
                    var results = content.EffectIds.ToArray();
                    // The ContainsKey check keeps one entry per media item when the same item
                    // appears twice in the list.
                    if (results != null && results.Count() > 0 && !itemModuleDictionary.ContainsKey(mItem))
                    {
                        // Only the first matching effect is kept; further Transitions effects on
                        // the same clip are left out of the batch.
                        AddFilterContent module = results.FirstOrDefault(t => t != null && t.RawModel != null && t.RawModel._Type == MaterialType.Transitions);
                        if (module != null)
                        {
                            itemModuleDictionary.Add(mItem, module);
                        }
                    }
                }
            }

            unitity = new MediaUnitity(parentPanel.GetTimeLinePanel());
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        public void DeleteBatch()
        {
            // With no collected effects the MediaUnitity call is skipped, both here and in
            // AddBatch.
            if (itemModuleDictionary.Count > 0)
            {
                unitity.DeleteEffectBatch(itemModuleDictionary);
            }
        }

        /// <summary>
        /// 批量添加
        /// </summary>
        /// <param name="task"></param>
        public void AddBatch(Task task)
        {
            if (itemModuleDictionary.Count > 0)
            {
                unitity.AddEffectBatch(itemModuleDictionary, task);
            }
        }
    }
}
