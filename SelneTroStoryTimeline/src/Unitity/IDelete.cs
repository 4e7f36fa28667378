using System.Collections.Generic;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.Manage;

namespace SelneTro.StoryTimeline.Unitity
{
    /// <summary>
    /// 删除接口
    /// </summary>
    public interface IDelete
    {
        /// <summary>
        /// 删除项
        /// </summary>
        CommandModel Delete(List<TimeLineItemControl> itemControlList, bool isBatch);
    }
}
