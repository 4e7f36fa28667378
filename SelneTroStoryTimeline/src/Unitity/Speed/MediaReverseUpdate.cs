/*
 * Turns reverse playback on or off for a media clip by rewriting its resource string, whose
 * leading sign marks reverse and whose first colon-separated field is the speed, then emits an
 * AlertClip command plus any follow-up entries from MediaUpdate. The clip's In and Out are reused
 * unchanged, so only the playback direction changes.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;

namespace SelneTro.StoryTimeline.Unitity.Speed
{
    public class MediaReverseUpdate : UnitityLog
    {
        public CommandModel GetAddCommand(TimeLineItemControl itemControl)
        {
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);

            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null)
            {
                return null;
            }
            // int.Parse throws if In or Out is not a plain integer string.
            int inNum = int.Parse(clipContent.In);
            int outNum = int.Parse(clipContent.Out);

            double speedValue = SpeedUtil.GetSpeedValue(clipContent.Resource);

            clipContent.MltService = "timewarp";
            // The current speed is kept: "2:a.mp4" becomes "-2:a.mp4"; a bare path whose first
            // field does not parse yields speed 1, giving "-1:a.mp4".
            clipContent.Resource = $"-{speedValue}:{clipContent.RawModel.PreviewPath}";
            var alertContent = clipContent.ToAlterClip(inNum.ToString(), outNum.ToString(), clipContent.Index);
            CommandModel alertCommand = new CommandModel();
            alertCommand.Add(MovieCommand.AlertClip, alertContent);

            MediaUpdate mediaUpdate = new MediaUpdate(timeLinePanel);
            var updateCommand = mediaUpdate.GetOneUpdateCommand(itemControl);
            if(updateCommand!= null&& updateCommand.JsonContentList.Count>0)
            {
                alertCommand.Add(updateCommand.JsonContentList);
            }
            return alertCommand;
        }

        public CommandModel GetDeleteCommand(TimeLineItemControl itemControl)
        {
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);

            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null)
            {
                return null;
            }
            int inNum = int.Parse(clipContent.In);
            int outNum = int.Parse(clipContent.Out);

            double speedValue = SpeedUtil.GetSpeedValue(clipContent.Resource);

            // At speed 0 or 1 the clip goes back to avformat with the bare path, e.g. "-1:a.mp4"
            // becomes "a.mp4"; other speeds keep the current service and drop only the sign, so
            // "-2:a.mp4" becomes "2:a.mp4".
            if (speedValue == 0 || speedValue == 1)
            {
                clipContent.MltService = "avformat";
                clipContent.Resource = clipContent.RawModel.PreviewPath;
            }
            else
            {

                clipContent.Resource = $"{speedValue}:{clipContent.RawModel.PreviewPath}";

            }

            var alertContent = clipContent.ToAlterClip(inNum.ToString(), outNum.ToString(), clipContent.Index);

            //重新更新元素
            CommandModel alertCommand = new CommandModel();
            alertCommand.Add(MovieCommand.AlertClip, alertContent);

            MediaUpdate mediaUpdate = new MediaUpdate(timeLinePanel);
            var updateCommand = mediaUpdate.GetOneUpdateCommand(itemControl);
            if (updateCommand != null && updateCommand.JsonContentList.Count > 0)
            {
                alertCommand.Add(updateCommand.JsonContentList);
            }
            return alertCommand;
        }


    }
}
