/*
 * Builds timeline commands that attach or remove pan-and-zoom filters on a clip while keeping two
 * in-memory lists in step: the clip's EffectIds and the panel's filter log. Item-control overloads
 * resolve the owning TimeLinePanel and the AddClipContent in the control's Tag, returning null
 * when the Tag is not a clip. Adding first calls GetDeleteCommand, so existing pan-and-zoom
 * filters are dropped from both lists and their delete entries lead the returned command, followed
 * by one ADDFilterContent entry.
 */
using System.Collections.Generic;
using System.Linq;
using SelneTro.Bll.Services;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;

namespace SelneTro.StoryTimeline.Unitity.PanAndZoom
{
    /// <summary>
    /// 视频的应用缩放平移滤镜
    /// </summary>
    public class PanAndZoomUpdate : UnitityLog
    {
       
        public CommandModel GetAddCommand(TimeLineItemControl itemControl, MaterialModel data)
        {
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null)
            {
                return null;
            }
            return GetAddCommand(timeLinePanel, clipContent, data);
        }

        public CommandModel GetAddCommand(TimeLinePanel timeLinePanel, AddClipContent clipContent, MaterialModel data)
        {
            if (clipContent == null)
            {
                return null;
            }

            // Runs before the new filter joins EffectIds, so its removal only touches filters
            // already on the clip; it returns null when there are none, which the null check below
            // relies on.
            CommandModel deleteCommand = GetDeleteCommand(timeLinePanel, clipContent);

            // BeginTime and EndTime come from the clip's position within the video track, while In
            // and Out copy the clip's own source range.
            var clipInOut = ClipHelper.GetInOutInTrack(clipContent, timeLinePanel.Operator.OptData.Logs._videos);

            // Every key/value pair of the effect JSON becomes a filter property, with the values
            // kept as strings.
            var properties = data.EffectJson.ToDictionary<KeyValuePair<string, string>, object, object>(a => a.Key, a => a.Value);
            var addFilterContent = new AddFilterContent()
            {
                In = clipContent.In,
                Out = clipContent.Out,
                Title = data.EffectName,
                TrackID = clipContent.TrackID,
                Property = properties,
                Index = clipContent.Index,
                BeginTime = clipInOut.Item1,
                EndTime = clipInOut.Item2,
                RawModel=data,
                ParentID="0",
            };
            clipContent.EffectIds.Add(addFilterContent);
            timeLinePanel.Operator.OptData.Logs._filters.Add(addFilterContent);
            CommandModel alertCommand = new CommandModel();
            if (deleteCommand != null)
            {
                alertCommand.Add(deleteCommand.JsonContentList);
            }
            alertCommand.Add(MovieCommand.ADDFilterContent, addFilterContent);

            return alertCommand;
        }
        /// <summary>
        /// Reuses an existing filter object, refreshing its In/Out and track times from the clip
        /// before registering it again; unlike the MaterialModel overload it builds no new
        /// properties and does not set ParentID.
        /// </summary>
        public CommandModel GetAddCommand(TimeLineItemControl itemControl, AddFilterContent filterContent)
        {
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null)
            {
                return null;
            }
            var clipInOut = ClipHelper.GetInOutInTrack(clipContent, timeLinePanel.Operator.OptData.Logs._videos);

            filterContent.In = clipContent.In;
            filterContent.Out = clipContent.Out;
            filterContent.BeginTime = clipInOut.Item1;
            filterContent.EndTime = clipInOut.Item2;

            CommandModel deleteCommand = GetDeleteCommand(timeLinePanel, clipContent);

            clipContent.EffectIds.Add(filterContent);
            timeLinePanel.Operator.OptData.Logs._filters.Add(filterContent);

            CommandModel alertCommand = new CommandModel();
            if (deleteCommand != null)
            {
                alertCommand.Add(deleteCommand.JsonContentList);
            }
            alertCommand.Add(MovieCommand.ADDFilterContent, filterContent);
            return alertCommand;
        }

        public CommandModel GetDeleteCommand(TimeLineItemControl itemControl)
        {
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);
            return GetDeleteCommand(timeLinePanel, itemControl);
        }
        private CommandModel GetDeleteCommand(TimeLinePanel timeLinePanel, TimeLineItemControl itemControl)
        {
            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null)
            {
                return null;
            }
            return GetDeleteCommand(timeLinePanel, clipContent);
        }

        public CommandModel GetDeleteCommand(TimeLinePanel timeLinePanel, AddClipContent clipContent)
        {
            if (clipContent == null)
            {
                return null;
            }
            // Returns null rather than an empty command when the clip has no pan-and-zoom filter,
            // so callers can tell there was nothing to delete.
            if (clipContent.EffectIds.FirstOrDefault(t => t.RawModel._Type == MaterialType.PanAndZoom) == null)
            {
                return null;
            }
            CommandModel alertCommand = new CommandModel();
            List<AddFilterContent> filters = new List<AddFilterContent>();
            // Matches are collected first and removed after the loop, because removing from
            // EffectIds inside the foreach would invalidate its enumerator.
            foreach (AddFilterContent filter in clipContent.EffectIds)
            {
                if (filter.RawModel._Type == MaterialType.PanAndZoom)
                {
                    filters.Add(filter);
                    DeleteFilterContent deleteFilterContent = new DeleteFilterContent()
                    {
                        FilterID = filter.ID,
                        TrackID = filter.TrackID,
                        Index = filter.Index,
                    };
                    alertCommand.Add(MovieCommand.DeleteFilterContent, deleteFilterContent);
                }
            }

            clipContent.EffectIds.RemoveAll(t => filters.Contains(t));
            // The same filter objects are removed from the panel's filter log so it stays
            // consistent with the clip.
            timeLinePanel.Operator.OptData.Logs._filters.RemoveAll(t => filters.Contains(t));

            return alertCommand;
        }
    }
}
