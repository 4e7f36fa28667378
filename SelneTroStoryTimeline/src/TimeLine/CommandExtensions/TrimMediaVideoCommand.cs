/*
 * Trims a media video item's left or right edge by a frame amount through MediaVideoTrim. Both
 * trim and undo queue the resulting command model with CommandFactory.
 */
using System.Windows;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.Common.Base;
using SelneTro.StoryTimeline.Manage;
using SelneTro.Models.JsonModels;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class TrimMediaVideoCommand : TrimCommandBase
    {
        ITrim trimUnitity = null;

        public TrimMediaVideoCommand(TimeLinePanel timeLinePanel, TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
            : base(timeLinePanel, itemControl, alignment, changed)
        {
            trimUnitity = new MediaVideoTrim();
        }

        protected override double Execute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            double value = changed;

            // The trimmer may change value through ref, so the amount actually applied is returned
            // rather than the one requested.
            CommandModel commandModel = trimUnitity.Trim(itemControl, alignment, ref value);
            if (commandModel != null)
            {
                CommandFactory.Instance.AddCommand(commandModel);
            }

            return value;
        }

        protected override void UnExecute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            double value = changed;

            // Undo runs the same trim with the amount it is given and reports nothing back.
            CommandModel commandModel = trimUnitity.Trim(itemControl, alignment, ref value);
            if (commandModel != null)
            {
                CommandFactory.Instance.AddCommand(commandModel);
            }
        }
    }
}
