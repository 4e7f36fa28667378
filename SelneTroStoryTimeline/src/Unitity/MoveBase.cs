/*
 * Base for move strategies: every IMove overload is a virtual method that returns null, so a
 * subclass overrides only the form it handles.
 */
using SelneTro.Common.Log4Net;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;

namespace SelneTro.StoryTimeline.Unitity
{
    /// <summary>
    /// 移动基类
    /// </summary>
    public abstract class MoveBase : UnitityLog, IMove
    {
        public virtual CommandModel Move(int oldIndex, int newIndex) { return null; }
        public virtual CommandModel Move(TimeLineItemControl itemControl) { return null; }
        public virtual CommandModel Move(TimeLineItemPanel srcPanel, TimeLineItemPanel desPanel, TimeLineItemControl itemControl, TimeLineItemControl mItem, double changed) { return null; }
    }
}
