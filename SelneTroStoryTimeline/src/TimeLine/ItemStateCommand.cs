/*
 * Undo/redo step for moving or resizing one timeline item. The constructor saves the item's
 * current values as the old state, and Execute and UnExecute apply the new or the old set through
 * Apply. Apply writes the five values, mirrors start and length into the item's content when its
 * Tag is a ContentBase, then recomputes the item's left edge and places it again. The command must
 * therefore be built before the item itself changes. Otherwise the saved old state already equals
 * the new one and undo does nothing.
 */
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.UndoRedo;

namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// Undoable change of one item's place and length (start, duration, ticks, offset), also
    /// written to its content's BeginTime/EndTime.
    /// </summary>
    internal class ItemStateCommand : IExecuteCommand
    {
        private readonly TimeLineItemControl item;
        private readonly double oldStart, oldDuration, oldStartTick, oldEndTick, oldOffset;
        private readonly double newStart, newDuration, newStartTick, newEndTick, newOffset;

        public ItemStateCommand(TimeLineItemControl item, double newStart, double newDuration, double newStartTick, double newEndTick, double newOffset)
        {
            this.item = item;
            // Saves the item's current values; these are what UnExecute restores.
            oldStart = item.StartTime;
            oldDuration = item.Duration;
            oldStartTick = item.StartTick;
            oldEndTick = item.EndTick;
            oldOffset = item.Offset;
            this.newStart = newStart;
            this.newDuration = newDuration;
            this.newStartTick = newStartTick;
            this.newEndTick = newEndTick;
            this.newOffset = newOffset;
        }

        public void Execute()
        {
            Apply(newStart, newDuration, newStartTick, newEndTick, newOffset);
        }

        public void UnExecute()
        {
            Apply(oldStart, oldDuration, oldStartTick, oldEndTick, oldOffset);
        }

        private void Apply(double start, double duration, double startTick, double endTick, double offset)
        {
            item.StartTime = start;
            item.Duration = duration;
            item.StartTick = startTick;
            item.EndTick = endTick;
            item.Offset = offset;
            if (item.Tag is ContentBase content)
            {
                // Start is cut to a whole number, so 12.7 becomes a BeginTime of 12. EndTime is
                // built from that truncated start.
                content.BeginTime = (int)start;
                content.EndTime = (int)start + TimeConverter.GetOut((int)duration);
            }
            var panel = VisualHelper.FindVisualParent<TimeLineItemPanel>(item);
            // Uses the enclosing panel's own mapping when there is one. Otherwise it converts the
            // start with the item's UnitSize.
            item.Left = panel != null ? panel.GetLeft(start) : TimeConverter.ConvertToDistance(start, item.UnitSize);
            item.PlaceOnCanvas();
        }
    }
}
