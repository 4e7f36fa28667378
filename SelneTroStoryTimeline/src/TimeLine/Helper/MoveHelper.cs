/*
 * Creates, runs and returns move commands for the timeline: reordering within the media panel,
 * moving text or animation items onto another media item, and shifting background audio. Each
 * returned command has already been executed. A null result means no move happened and nothing
 * should be recorded.
 */
using SelneTro.Models;
using SelneTro.StoryTimeline.TimeLine.CommandExtensions;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.TimeLine.Video;
using SelneTro.StoryTimeline.UndoRedo;
using System.Windows;

namespace SelneTro.StoryTimeline.TimeLine.Helper
{
    public static class MoveHelper
    {
        /// <summary>
        /// 移动素材位置
        /// </summary>
        /// <param name="mediaPanel"></param>
        /// <param name="oldIndex"></param>
        /// <param name="newIndex"></param>
        public static IExecuteCommand Move(MediaPanel mediaPanel, int oldIndex, int newIndex)
        {
            // The same index, or a newIndex at or beyond Children.Count, means no move; oldIndex
            // is used as given.
            if (oldIndex == newIndex)
                return null;
            if (mediaPanel.Children.Count > newIndex)
            {
                // What sits at oldIndex picks the command: a transition goes through
                // MoveTransition, and anything else through MediaMoveCommand.
                if (mediaPanel.Children[oldIndex] is TransitionItem)
                    return MoveTransition(mediaPanel, oldIndex, newIndex);
                return MoveMedia(mediaPanel, oldIndex, newIndex);
            }
            return null;
        }

        private static IExecuteCommand MoveMedia(MediaPanel mediaPanel, int oldIndex, int newIndex)
        {
            MediaMoveCommand command = new MediaMoveCommand(mediaPanel, oldIndex, newIndex);
            command.Execute();
            return command;
        }

        private static IExecuteCommand MoveTransition(MediaPanel mediaPanel, int oldIndex, int newIndex)
        {
            var oldTransition = mediaPanel.Children[oldIndex] as TransitionItem;
            var newTransition = mediaPanel.Children[newIndex] as TransitionItem;
            // A transition moves only onto a slot that holds a different transition; dropping it
            // on a media item or on itself gives null.
            if (newTransition != null && newTransition != oldTransition)
            {
                MoveTransitionCommand transitionCommand = new MoveTransitionCommand(mediaPanel, oldIndex, newIndex);
                transitionCommand.Execute();
                return transitionCommand;
            }
            return null;
        }

        public static IExecuteCommand Move(TimeLineItemPanel srcPanel, TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, MediaItem mItem, double newLeft)
        {
            if (parentPanel == null)
                return null;
            var timeLinePanel = parentPanel.GetTimeLinePanel();
            var tag = itemControl.DataContext;
            IExecuteCommand command = null;
            var tag1 = mItem.Tag;

            var index = timeLinePanel.GetMediaPanel().Children.IndexOf(mItem);
            // Only Text and Animation items are moved, and other types return null. Text uses
            // newLeft, while an animation follows the media item's index and ignores newLeft.
            switch (itemControl.TimeLineItemType)
            {
                case TimeLineItemType.Text:
                    command = new MoveTextCommand(srcPanel, parentPanel, itemControl, mItem, newLeft);
                    command.Execute();
                    break;
                case TimeLineItemType.Animation:
                    command = new MoveAnimationCommand(srcPanel, parentPanel, itemControl, mItem);
                    command.Execute();
                    break;
            }
            return command;
        }
        /// <summary>
        /// 移动背景音乐
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="changed"></param>
        public static IExecuteCommand MoveAudio(TimeLineItemControl itemControl, double changed)
        {
            // Only items inside a VideoPanel can be moved this way.
            var parentPanel = itemControl.FindVisualParent<VideoPanel>();
            if (parentPanel == null)
                return null;
            IExecuteCommand command = new VideoMoveCommand(parentPanel, itemControl, changed);
            command.Execute();
            // After the move, the timeline seeks to the item's StartTime cast to int, which drops
            // the fraction; for example, 12.7 becomes 12.
            parentPanel.GetTimeLinePanel().Seek((int)itemControl.StartTime, true);
            return command;
        }
    }
}
