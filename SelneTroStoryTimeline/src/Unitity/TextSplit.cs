/*
 * Splits a text item in two. CreateMaterialModel copies the source's material with a new In and
 * length, pointing its edit, play and full-screen URLs at HTML files in the cache TempFiles folder
 * named after the source content ID. AddSplitItem hands that material to TextAdd.AddSplit to place
 * the second piece. GetUpdateCommand shortens the source by rewriting its In/Out and removing and
 * re-adding the same filter.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;
using System.IO;
using JsonModels = SelneTro.Models.JsonModels;

namespace SelneTro.StoryTimeline.Unitity
{
    public sealed class TextSplit : SplitBase<JsonModels.AddFilterContent>
    {
        /// <summary>
        /// Passed to AddSplit as allowExist for every split made by this instance.
        /// </summary>
        private bool isAllowExist;

        public TextSplit(bool isAllowExist)
        {
            this.isAllowExist = isAllowExist;
        }

        protected override TimeLineItemControl AddSplitItem(TimeLineItemControl srcItemControl, MaterialModel newModel,out CommandModel commandModel)
        {
            // AddSplit finds the owning clip by its position in the media panel, so the index of
            // the source's parent clip is taken here.
            var panel = srcItemControl.FindVisualParent<TimeLineItemPanel>();
            var mPanel = panel.GetTimeLinePanel().GetMediaPanel();
            var mediaItem = mPanel.GetMediaItemByID(srcItemControl.ParentID);
            var index = mPanel.Children.IndexOf(mediaItem);
            var addSplitMaterial = new TextAdd(panel);

            return addSplitMaterial.AddSplit(srcItemControl, newModel, index, this.isAllowExist, out commandModel);

        }

        protected override MaterialModel CreateMaterialModel(JsonModels.AddFilterContent content, int newIn, int len)
        {
            var rowMdl = content.RawModel;
            // The three file names differ only by suffix after the source ID: plain, "_customize"
            // and "_fullscreen", all with ".HTML".
            string playingPath = Path.Combine(Common.Utls.PathUtils.CachePath, "TempFiles", string.Format("{0}.HTML", content.ID));
            string editPath = Path.Combine(Common.Utls.PathUtils.CachePath, "TempFiles", string.Format("{0}_customize.HTML", content.ID));
            string fullScrnPath = Path.Combine(Common.Utls.PathUtils.CachePath, "TempFiles", content.ID + "_fullscreen.HTML");

            return new MaterialModel
            {
                In = newIn,
                Category = rowMdl.Category,
                DisplayName = rowMdl.DisplayName,
                Duration = rowMdl.Duration,
                EffectJson = rowMdl.EffectJson,
                Fps = rowMdl.Fps,
                FpsLength = len,
                ThumImagePath = rowMdl.ThumImagePath,
                EffectName = rowMdl.EffectName,
                Paths = rowMdl.Paths,
                PreviewPath = rowMdl.PreviewPath,
                _Type = rowMdl._Type,
                EditUrl = editPath,
                PlayUrl = playingPath,
                FullScreenUrl = fullScrnPath
            };
        }

        /// <summary>
        /// In and Out are set on the content before the command is built, so the re-added filter
        /// carries the new range. The removal comes first and matches the same FilterID and
        /// TrackID.
        /// </summary>
        protected override CommandModel GetUpdateCommand(AddFilterContent filterContent, int startIn, int endOut)
        {
            SingletonBase<UserOperateDataService>.Instance.GeneralOperate("split", "Text Split:" + filterContent.RawModel.SourceFileAddress,false);
            filterContent.In = startIn.ToString();
            filterContent.Out = endOut.ToString();  
            JsonModels.DeleteFilterContent jsonDeleteFilter = new JsonModels.DeleteFilterContent
            {
                FilterID = filterContent.ID,
                Index = -1,
                TrackID = filterContent.TrackID
            };
            var commandModel = new CommandModel();
            commandModel.Add(new JsonModels.JsonActionBase(Models.MovieCommand.RemoveFilter, jsonDeleteFilter));
            commandModel.Add(new JsonModels.JsonActionBase(Models.MovieCommand.AddFilter, filterContent));
            return commandModel;
        }
    }
}
