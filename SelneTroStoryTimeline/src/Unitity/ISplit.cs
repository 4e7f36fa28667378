using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.Manage;

namespace SelneTro.StoryTimeline.Unitity
{
	/// <summary>
	/// 分割接口
	/// </summary>
	public interface ISplit
    {
        /// <summary>
        /// 分割
        /// </summary>
        TimeLineItemControl Split(TimeLineItemControl itemControl, double currentTime);
        /// <summary>
        /// 分割
        /// </summary>
        CommandModel Split(TimeLineItemControl srcItemControl, TimeLineItemControl newItemControl, double currentTime);

        /// <summary>
        /// 合并
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="newItem"></param>
        void Merge(TimeLineItemControl itemControl, TimeLineItemControl newItem);
    }
}
