/*
 * Adds an effect material to a media item as an undoable command. The add runs asynchronously
 * through MediaUnitity, and a continuation keeps its result.
 */
using SelneTro.Bll.Services;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using System.Threading.Tasks;
using SelneTro.StoryTimeline.TimeLine;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class EffectAddCommand : IExecuteCommand
    {
        private TimeLineItemPanel parentPanel;
        private MediaItem mItem;
        private MaterialModel data;

        private AddFilterContent filterContent;

        private MediaUnitity unitity;

        public EffectAddCommand(TimeLineItemPanel parentPanel, TimeLineItemControl mItem, MaterialModel data)
        {
            this.parentPanel = parentPanel;
            this.mItem = mItem as MediaItem;
            this.data = data;

            unitity = new MediaUnitity(parentPanel.GetTimeLinePanel());
        }

        public void Execute()
        {
            Task<AddFilterContent> addFilterTask = unitity.AddEffect(data, mItem);

            if (addFilterTask != null)
            {
                // filterContent is only set when the task finishes. An UnExecute that runs before
                // then finds it null and removes nothing.
                addFilterTask.ContinueWith(t =>
                {
                    filterContent = t.Result;
                });
            }
        }

        public void UnExecute()
        {
            // Undo deletes the effect from the item only after the add has reported content back.
            if (filterContent != null)
            {
                unitity.DeleteEffect(mItem);
            }
        }
    }
}
