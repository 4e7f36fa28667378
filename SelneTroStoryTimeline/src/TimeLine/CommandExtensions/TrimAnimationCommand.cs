/*
 * Trims an animation's start or end edge, chosen by alignment, by the amount changed, delegating
 * both directions to AnimationUnitity.Trim. The arguments each call receives come from
 * TrimCommandBase.
 */
using SelneTro.StoryTimeline.TimeLine.Unitity;
using System.Windows;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class TrimAnimationCommand : TrimCommandBase
    {
        AnimationUnitity unitity;
        public TrimAnimationCommand(TimeLinePanel timeLinePanel, TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
            : base(timeLinePanel, itemControl, alignment, changed)
        {
            unitity = new AnimationUnitity(parentPanel);
        }

        protected override double Execute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            // Trim's return value is handed back to the base class; UnExecute discards it.
            return unitity.Trim(itemControl, alignment, changed);
        }

        protected override void UnExecute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            unitity.Trim(itemControl, alignment, changed);
        }
    }
}
