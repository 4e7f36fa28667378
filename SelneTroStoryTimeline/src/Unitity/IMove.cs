using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.Manage;

namespace SelneTro.StoryTimeline.Unitity
{
    /// <summary>
    /// 移动接口
    /// </summary>
    public interface IMove
    {
        /// <summary>
        /// 移动
        /// </summary>
        CommandModel Move(int oldIndex, int newIndex);
        /// <summary>
        /// 移动
        /// </summary>
        CommandModel Move(TimeLineItemControl itemControl);

        /// <summary>
        /// 移动
        /// </summary>
        /// <param name="srcPanel"></param>
        /// <param name="desPanel"></param>
        /// <param name="itemControl"></param>
        /// <param name="mItem"></param>
        /// <param name="changed"></param>
        /// <returns></returns>
        CommandModel Move(TimeLineItemPanel srcPanel, TimeLineItemPanel desPanel, TimeLineItemControl itemControl, TimeLineItemControl mItem, double changed);
    }
}
