/*
 * Removes a media item's pan-and-zoom effect as an undoable command, remembering the effect's
 * material so undo can add it back.
 */
using System.Linq;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class PanAndZoomDeleteCommand : IExecuteCommand
    {
        private TimeLineItemPanel parentPanel;
        private MediaItem mItem;
        private MaterialModel data;

        private AddFilterContent filterContent;

        private MediaUnitity unitity;

        public PanAndZoomDeleteCommand(TimeLineItemPanel parentPanel, TimeLineItemControl mItem)
        {
            this.parentPanel = parentPanel;
            this.mItem = mItem as MediaItem;

            // Only the first pan-and-zoom entry in EffectIds is kept. When the clip has none, data
            // stays null and both Execute and UnExecute do nothing.
            var model = (this.mItem.Tag as AddClipContent).EffectIds.Where(n => n.RawModel._Type == MaterialType.PanAndZoomEffect).Select(n => n.RawModel).ToList();
            if (model != null && model.Count > 0)
            {
                data = model[0];
            }

            unitity = new MediaUnitity(parentPanel.GetTimeLinePanel());
        }

        public void Execute()
        {
            if (data != null)
            {
                unitity.DeletePanAndZoomEffect(mItem);
            }
        }

        public void UnExecute()
        {
            if (data != null)
            {
                // AddPanAndZoomEffect returns a task that is not awaited here, so the effect may
                // not be back yet when this returns.
                unitity.AddPanAndZoomEffect(data, mItem);
            }
        }
    }
}
