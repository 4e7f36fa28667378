/*
 * Applies or clears a playback speed on a media clip: it recomputes the clip's frame range from
 * the item control, lets TransitionUtil adjust it for transitions, rewrites the resource string
 * while preserving a reverse sign, and writes the resulting In, Out and Index back into the clip.
 * The returned command holds the AlertClip entry followed by any effect updates that ClipHelper
 * derives for that clip index.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;

namespace SelneTro.StoryTimeline.Unitity.Speed
{
    public class SpeedUpdate : UnitityLog
    {
        public CommandModel GetAddCommand(TimeLineItemControl itemControl, double speed)
        {
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(itemControl);

            AddClipContent clipContent = itemControl.Tag as AddClipContent;
            if (clipContent == null)
            {
                return null;
            }

            int outFrame = TimeConverter.GetOut((int)itemControl.EndTick);
            // The range ends one frame before EndTick and spans Duration frames inclusive: EndTick
            // 200 and Duration 100 give out 199 and in 100.
            int inFrame = (int)(outFrame - itemControl.Duration + 1);

            //计算转场动画参数
            TransitionUtil.CalcuateTransition(itemControl, ref inFrame, ref outFrame);

            if (!SpeedUtil.GetIsReverse(clipContent.Resource))
            {
                clipContent.MltService = "timewarp";
                // Speed 4 on "a.mp4" gives "4:a.mp4"; a reversed clip keeps its sign, giving
                // "-4:a.mp4".
                clipContent.Resource = $"{speed}:{clipContent.RawModel.PreviewPath}";

            }
            else
            {
                clipContent.Resource = $"-{speed}:{clipContent.RawModel.PreviewPath}";
            }

            var alertContent = clipContent.ToAlterClip(inFrame.ToString(), outFrame.ToString(), clipContent.Index);

            // Copying the altered range and index back keeps the clip model matching the command
            // just built, and the effect lookup below reads that updated Index.
            clipContent.In = alertContent.In;
            clipContent.Out = alertContent.Out;
            clipContent.Index = alertContent.Index;

            //重新更新元素
            CommandModel alertCommand = new CommandModel();
            alertCommand.Add(MovieCommand.AlertClip, alertContent);

            var list = SelneTro.Bll.Services.ClipHelper.GetMediaUpdateEffectAction(clipContent.Index, clipContent.Index, timeLinePanel.Operator.OptData);
            if (list != null)
            {
                alertCommand.Add(list);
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
            // Clearing the speed starts the range at StartTick rather than deriving it from
            // Duration.
            int inFrame = (int)itemControl.StartTick;
            int outFrame = TimeConverter.GetOut((int)itemControl.EndTick);
            //计算转场动画参数
            TransitionUtil.CalcuateTransition(itemControl, ref inFrame, ref outFrame);
            if (!SpeedUtil.GetIsReverse(clipContent.Resource))
            {
                clipContent.MltService = "avformat";
                clipContent.Resource = clipContent.RawModel.PreviewPath;
            }
            else
            {
                // A reversed clip stays on its current service at speed 1, so clearing the speed
                // does not clear the reversal.
                clipContent.Resource = "-1:" + $"{clipContent.RawModel.PreviewPath}";
            }
            var alertContent = clipContent.ToAlterClip(inFrame.ToString(), outFrame.ToString(), clipContent.Index);
            clipContent.In = alertContent.In;
            clipContent.Out = alertContent.Out;
            clipContent.Index = alertContent.Index;
            //重新更新元素
            CommandModel alertCommand = new CommandModel();
            alertCommand.Add(MovieCommand.AlertClip, alertContent);


            var list = SelneTro.Bll.Services.ClipHelper.GetMediaUpdateEffectAction(clipContent.Index, clipContent.Index, timeLinePanel.Operator.OptData);
            if (list != null)
            {
                alertCommand.Add(list);
            }

            return alertCommand;
        }


    }
}
