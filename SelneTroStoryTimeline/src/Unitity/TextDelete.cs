/*
 * Removes text filters. The command is a single RemoveFilter carrying the filter's ID and track,
 * and the content is dropped from the operator's filter log. After the base removal from the
 * timeline, the content is also dropped from the EffectIds of the media clip given as parent.
 */
using SelneTro.Bll.Services;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Media;
using JsonModels = SelneTro.Models.JsonModels;

namespace SelneTro.StoryTimeline.Unitity
{
    public sealed class TextDelete : DeleteBase<JsonModels.AddFilterContent>
    {
        protected override CommandModel GetCommandModel(JsonModels.AddFilterContent content)
        {
            JsonModels.DeleteFilterContent jsonDeleteFilter = new JsonModels.DeleteFilterContent
            {
                FilterID = content.ID,
                Index = -1,
                TrackID = content.TrackID
            };
            var commandModel = new CommandModel();
            commandModel.Add(new JsonModels.JsonActionBase(Models.MovieCommand.RemoveFilter, jsonDeleteFilter));
            return commandModel;
        }

        protected override bool Remove(OptManager optManager, JsonModels.AddFilterContent content)
        {
            optManager.OptData.Logs._filters.Remove(content);
            return true;
        }

        protected override bool Remove(TimeLinePanel timeLinePanel, System.Guid parentID,JsonModels.AddFilterContent content)
        {
            // The base removal runs first, and the clip cleanup after it is skipped when the
            // parent clip is not found or its Tag is not AddFilterContent's clip type. True is
            // returned either way.
            base.Remove(timeLinePanel, parentID,content);
            var media = timeLinePanel.GetMediaPanel().GetMediaItemByID(parentID);
            if (media != null)
            {
                var clipContent = media.Tag as AddClipContent; ;
                if (clipContent != null)
                {
                    clipContent.EffectIds.Remove(content);
                }
            }
            return true;
        }
    }
}
