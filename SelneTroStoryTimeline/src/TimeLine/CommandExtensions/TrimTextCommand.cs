/*
 * Trims a text item through TextTrim in time units and queues any resulting update command on the
 * shared CommandFactory. The amount is fixed at construction, either as given or converted by the
 * item from a distance. UnExecute trims by the negation of the amount the base recorded after
 * Execute.
 */
using SelneTro.Common.Base;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Unitity;
using System.Windows;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class TrimTextCommand : TrimCommandBase
    {
        private ITrim trimUnitity;

        public TrimTextCommand(TimeLinePanel timeLinePanel, TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed, bool isTime = false)
            : base(timeLinePanel, itemControl, alignment, changed)
        {
            this.trimUnitity = new TextTrim()
            {
                IsTime = true
            };
            if (isTime)
            {
                realChanged = changed;
            }
            else
            {
                this.realChanged = itemControl.GetChangedTime(alignment, changed);
            }
        }

        protected override double Execute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            double realChanged = this.realChanged;
            // Trim may adjust the amount through ref, and the adjusted value is returned so the
            // base can record what was really applied.
            CommandModel command = this.trimUnitity.Trim(itemControl, alignment, ref realChanged);
            if (command != null)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(command);
            }
            return realChanged;
        }

        protected override void UnExecute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed)
        {
            double changedTime = changed;
            // The base argument is replaced by the negated realChanged, so undo reverses exactly
            // the applied amount.
            changedTime = -this.realChanged;
            CommandModel command = this.trimUnitity.Trim(itemControl, alignment, ref changedTime);
            if (command != null)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(command);
            }
        }
    }
}
