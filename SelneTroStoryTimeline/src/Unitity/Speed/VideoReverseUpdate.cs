/*
 * Switches the clip data held inside a video item's AudioClipContent between forward and reversed
 * playback, changing its Resource and MltService in place. Each method then wraps the changed clip
 * in one AlertClip command, keeping the clip's In, Out and Index as they were.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;

namespace SelneTro.StoryTimeline.Unitity.Speed
{
    /// <summary>
    /// Reverse handling for video clips whose AudioClipContent carries ClipData; unlike the media
    /// version, no follow-up update commands are added.
    /// </summary>
    public class VideoReverseUpdate : UnitityLog
    {
        public CommandModel GetAddCommand(TimeLineItemControl itemControl)
        {
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);

          
            AudioClipContent audioContent = itemControl.Tag as AudioClipContent;
            // Returns null when the Tag is not an AudioClipContent or it has no ClipData.
            if (audioContent == null|| audioContent.ClipData==null)
            {
                return null;
            }
            var clipContent = audioContent.ClipData;
            // int.Parse throws on a non-numeric In or Out, and that happens before the clip data
            // is changed.
            int inNum = int.Parse(clipContent.In);
            int outNum = int.Parse(clipContent.Out);

            // GetSpeedValue strips the minus, so reversing an already reversed "-2:path" rebuilds
            // the same "-2:path", and a plain path gives 1 and becomes "-1:path".
            double speedValue = SpeedUtil.GetSpeedValue(clipContent.Resource);

            clipContent.MltService = "timewarp";
            clipContent.Resource = $"-{speedValue}:{clipContent.RawModel.PreviewPath}";
            var alertContent = clipContent.ToAlterClip(inNum.ToString(), outNum.ToString(), clipContent.Index);
            CommandModel alertCommand = new CommandModel();
            alertCommand.Add(MovieCommand.AlertClip, alertContent);

            return alertCommand;
        }

        public CommandModel GetDeleteCommand(TimeLineItemControl itemControl)
        {
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);


            AudioClipContent audioContent = itemControl.Tag as AudioClipContent;
            if (audioContent == null || audioContent.ClipData == null)
            {
                return null;
            }
            var clipContent = audioContent.ClipData;
            // The same int.Parse failure applies here, again before the resource is touched.
            int inNum = int.Parse(clipContent.In);
            int outNum = int.Parse(clipContent.Out);

            double speedValue = SpeedUtil.GetSpeedValue(clipContent.Resource);

            // Speed 0 or 1 goes back to a plain avformat source; any other speed keeps timewarp
            // with a positive prefix.
            if (speedValue == 0 || speedValue == 1)
            {
                clipContent.MltService = "avformat";
                clipContent.Resource = clipContent.RawModel.PreviewPath;
            }
            else
            {

                // Example: "-4:path" parses to 4 and becomes "4:path", while MltService stays
                // timewarp from the earlier reverse.
                clipContent.Resource = $"{speedValue}:{clipContent.RawModel.PreviewPath}";

            }

            var alertContent = clipContent.ToAlterClip(inNum.ToString(), outNum.ToString(), clipContent.Index);

            //重新更新元素
            CommandModel alertCommand = new CommandModel();
            alertCommand.Add(MovieCommand.AlertClip, alertContent);


            return alertCommand;
        }


    }
}
