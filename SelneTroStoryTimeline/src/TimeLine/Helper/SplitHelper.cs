/*
 * Picks the split command for a timeline item from its TimeLineItemType. Unlike the delete and
 * move helpers, it only builds the command, and the caller must call Execute. Media and video
 * splits need their specific panel types and yield null if that panel is missing.
 */
using SelneTro.StoryTimeline.TimeLine.CommandExtensions;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.TimeLine.Video;
using SelneTro.StoryTimeline.TimeLine.Interface;

namespace SelneTro.StoryTimeline.TimeLine.Helper
{
    public static class SplitHelper
    {
        public static IExecuteCommand Split(TimeLineItemControl itemControl, double currentTime, bool isAllow)
        {
            var parentPanel = VisualHelper.FindVisualParent<TimeLineItemPanel>(itemControl);
            // A null itemControl matches no case and yields null, as do types without a case, such
            // as Animation.
            switch (itemControl?.TimeLineItemType)
            {
                case TimeLineItemType.Media:
                    return SplitMedia(itemControl, currentTime);
                case TimeLineItemType.Video:
                    return SplitVideo(itemControl, currentTime);
                case TimeLineItemType.Text:
                    // isAllow is passed only to the text split.
                    return new SplitTextCommand(parentPanel, itemControl, currentTime, isAllow);
                case TimeLineItemType.MediaVideo:
                    return new SplitMediaVideoCommand(parentPanel, itemControl, currentTime);
            }
            return null;
        }

        private static IExecuteCommand SplitMedia(TimeLineItemControl itemControl, double currentTime)
        {
            var mItem = itemControl as MediaItem;
            if (mItem == null)
                return null;
            var mPanel = mItem.FindVisualParent<MediaPanel>();
            if (mPanel == null)
                return null;
            return new MediaSplitCommand(mPanel, mItem, currentTime);
        }

        private static IExecuteCommand SplitVideo(TimeLineItemControl itemControl, double currentTime)
        {
            var aPanel = itemControl.FindVisualParent<VideoPanel>();
            if (aPanel == null)
                return null;
            return new VideoSplitCommand(aPanel, itemControl, currentTime);
        }
    }
}
