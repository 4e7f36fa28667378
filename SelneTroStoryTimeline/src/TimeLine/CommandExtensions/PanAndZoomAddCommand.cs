/*
 * Applies a pan-and-zoom effect to a media item as an undoable command. MediaUnitity adds it
 * asynchronously, and a continuation keeps the returned content so undo knows the add happened.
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
    public class PanAndZoomAddCommand : IExecuteCommand
    {
        private TimeLineItemPanel parentPanel;
        private MediaItem mItem;
        private MaterialModel data;

        private AddFilterContent filterContent;

        private MediaUnitity unitity;

        public PanAndZoomAddCommand(TimeLineItemPanel parentPanel, TimeLineItemControl mItem, MaterialModel data)
        {
            this.parentPanel = parentPanel;
            this.mItem = mItem as MediaItem;
            this.data = data;

            unitity = new MediaUnitity(parentPanel.GetTimeLinePanel());
        }

        public void Execute()
        {
            Task<AddFilterContent> addFilterTask = unitity.AddPanAndZoomEffect(data, mItem);

            if (addFilterTask != null)
            {
                // Until the task completes, filterContent stays null, and UnExecute leaves the
                // effect in place.
                addFilterTask.ContinueWith(t =>
                {
                    filterContent = t.Result;
                });
            }
        }

        public void UnExecute()
        {
            if (filterContent != null)
            {
                // Removal goes through the pan-and-zoom delete, not the general effect delete.
                unitity.DeletePanAndZoomEffect(mItem);
            }
        }
    }
}
