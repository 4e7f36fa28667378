/*
 * Applies or clears a speed on a clip held in an AudioClipContent's ClipData, rewriting the
 * resource string the same way as SpeedUpdate but leaving the frame range as stored. It hands the
 * clip's original In and Out to VideoUpdate, whose command is returned as is; a Tag that is not an
 * AudioClipContent, or one without ClipData, gives null.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using System.Windows.Controls;

namespace SelneTro.StoryTimeline.Unitity.Speed
{
    public class VideoSpeedUpdate : UnitityLog
    {
        public CommandModel GetAddCommand(TimeLineItemControl itemControl, double speed)
        {
           
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);

            AudioClipContent audioContent = itemControl.Tag as AudioClipContent;
            if (audioContent == null || audioContent.ClipData == null)
            {
                return null;
            }
            var clipContent = audioContent.ClipData;
            // In and Out are parsed before the resource changes and passed on unchanged; int.Parse
            // throws on non-integer text.
            int inNum = int.Parse(clipContent.In);
            int outNum = int.Parse(clipContent.Out);


            if (!SpeedUtil.GetIsReverse(clipContent.Resource))
            {
                clipContent.MltService = "timewarp";
                // "a.mp4" at speed 2 becomes "2:a.mp4" on timewarp.
                clipContent.Resource = $"{speed}:{clipContent.RawModel.PreviewPath}";
            }
            else
            {
                clipContent.Resource = $"-{speed}:{clipContent.RawModel.PreviewPath}";
            }
           

            return   new VideoUpdate(timeLinePanel).GetOneUpdateCommand(itemControl, inNum, outNum);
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
            int inNum = int.Parse(clipContent.In);
            int outNum = int.Parse(clipContent.Out);

            if (!SpeedUtil.GetIsReverse(clipContent.Resource))
            {
                clipContent.MltService = "avformat";
                clipContent.Resource = clipContent.RawModel.PreviewPath;
            }
            else
            {
                // A reversed clip keeps its reverse sign at speed 1 and stays on its current
                // service.
                clipContent.Resource = "-1:" + $"{clipContent.RawModel.PreviewPath}";
            }

            return new VideoUpdate(timeLinePanel).GetOneUpdateCommand(itemControl, inNum, outNum);
        }


    }
}
