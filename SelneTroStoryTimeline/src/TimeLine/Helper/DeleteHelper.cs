/*
 * Builds and immediately runs deletion commands for timeline items, returning them so they can be
 * kept for undo. Delete sorts the current selection into text, animation, transition, background
 * video, video and media groups. It drops text effects whose media item is not selected, pulls in
 * text items related to each selected media item, and issues one command per non-empty group, with
 * media last. DeleteMediaList also removes the transitions next to each deleted media item.
 * DeleteAll instead sends a single delete-everything request through CommandFactory.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.CommandExtensions;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.TimeLine.Helper
{
    internal static class DeleteHelper
    {
        /// <summary>
        /// Not undoable here: it returns nothing and posts one CommandModel marked IsDeleteAll,
        /// holding a DELETE_CLIP entry for each of two video tracks and two audio tracks.
        /// </summary>
        internal static void DeleteAll()
        {
            var track0 = new DeleteAllClip() { TrackID = "Track0" };
            var track1 = new DeleteAllClip() { TrackID = "Track1" };
            var atrack0 = new DeleteAllClip() { TrackID = "AudioTrack0" };
            var atrack1 = new DeleteAllClip() { TrackID = "AudioTrack1" };
            CommandModel model = new CommandModel();
            model.IsDeleteAll = true;
            model.Add(MovieCommand.DELETE_CLIP, track0);
            model.Add(MovieCommand.DELETE_CLIP, track1);
            model.Add(MovieCommand.DELETE_CLIP, atrack0);
            model.Add(MovieCommand.DELETE_CLIP, atrack1);
            CommandFactory.Instance.AddCommand(model);
        }

        public static List<IExecuteCommand> Delete(TimeLinePanel timeLinePanel)
        {
            // An empty selection returns null, while a non-empty selection with nothing deletable
            // returns an empty list, so callers must handle both.
            var count = timeLinePanel.SelectionService.CurrentSelection.Count;
            if (count == 0)
            {
                return null;
            }
            // Deferred LINQ query: it is evaluated again from the current selection each time it
            // is enumerated.
            var mediaList = timeLinePanel.SelectionService.CurrentSelection.Where(item => item is MediaItem).Select(item => item as TimeLineItemControl);

            List<TimeLineItemControl> textList = new List<TimeLineItemControl>();
            List<TimeLineItemControl> animationList = new List<TimeLineItemControl>();
            List<TimeLineItemControl> transitionList = new List<TimeLineItemControl>();
            List<TimeLineItemControl> mediaVideoList = new List<TimeLineItemControl>();
            List<TimeLineItemControl> videoList = new List<TimeLineItemControl>();
            // Walks the selection backwards. Entries that are not TimeLineItemControl are skipped,
            // and selected media items are skipped here because they are handled at the end.
            for (int i = count - 1; i >= 0; i--)
            {
                TimeLineItemControl itemControl = timeLinePanel.SelectionService.CurrentSelection[i] as TimeLineItemControl;
                if (itemControl == null)
                    continue;
                if (mediaList != null && mediaList.Contains(itemControl))
                    continue;

                var parentPanel = VisualHelper.FindVisualParent<TimeLineItemPanel>(itemControl);
                var filterItem = itemControl as ITextEffect;
                // A text item flagged as a text effect is kept only when its parent media item,
                // matched by ParentID, is also selected; otherwise it stays on the timeline.
                if (itemControl.TimeLineItemType == TimeLineItemType.Text && filterItem != null && filterItem.IsTextEffect)
                {
                    var parent = mediaList.FirstOrDefault(t => t.ID == itemControl.ParentID);
                    if (parent == null)
                        continue;
                }
                // Types without a case here are ignored.
                switch (itemControl.TimeLineItemType)
                {
                    case TimeLineItemType.Text:
                        textList.Add(itemControl);
                        break;
                    case TimeLineItemType.Animation:
                        animationList.Add(itemControl);
                        break;
                    case TimeLineItemType.Transition:
                        transitionList.Add(itemControl);
                        break;
                    case TimeLineItemType.MediaVideo:
                        mediaVideoList.Add(itemControl);
                        break;
                    case TimeLineItemType.Video:
                        videoList.Add(itemControl);
                        break;
                }
            }

            if (mediaList != null)
            {
                foreach (var item in mediaList)
                {
                    var mediaItem = item as MediaItem;
                    if (mediaItem == null)
                        continue;
                    // Related items of a selected media item are added only when they are Text and
                    // not already listed, so each text item is deleted once.
                    var filterList = timeLinePanel.GetMediaReleation(mediaItem.ID);
                    if (filterList != null)
                    {
                        foreach (var filterItem in filterList)
                        {
                            if (filterItem.TimeLineItemType == TimeLineItemType.Text && !textList.Contains(filterItem))
                                textList.Add(filterItem);
                        }
                    }
                }
            }
            var result = new List<IExecuteCommand>();
            if (textList.Count > 0)
            {
                // Text and animation commands are both given the first text panel;
                // DeleteAnimationCommand still looks up each item's own panel when it runs.
                IExecuteCommand textCommand = DeleteText(timeLinePanel.GetTextPanel()[0], textList);
                result.Add(textCommand);
            }
            if (animationList.Count > 0)
            {
                IExecuteCommand animationCommand = DeleteAnimation(timeLinePanel.GetTextPanel()[0], animationList);
                result.Add(animationCommand);
            }
            if (transitionList.Count > 0)
            {
                IExecuteCommand transitionCommand = DeleteTransition(timeLinePanel.GetMediaPanel(), transitionList);
                result.Add(transitionCommand);
            }
            if (mediaVideoList.Count > 0)
            {
                IExecuteCommand mediaVideoCommand = DeleteMediaVideo(timeLinePanel.GetBackVideoPanel(), mediaVideoList);
                result.Add(mediaVideoCommand);
            }
            if (videoList.Count > 0)
            {
                IExecuteCommand audioCommand = DeleteVideo(timeLinePanel.GetVideoPanel(), videoList);
                result.Add(audioCommand);
            }

            //1、媒体列表出来，搜索是否关联的有子项
            //2、根据子类型，删除
            if (mediaList != null && mediaList.Count() > 0)
            {
                var mediaCommand = DeleteMediaList(mediaList.ToList());
                if (mediaCommand != null && mediaCommand.Count > 0)
                {
                    result.Add(new MultCommand(mediaCommand));
                }
            }
            return result;
        }

        /// <summary>
        /// 删除轨道片段
        /// </summary>
        /// <param name="itemList"></param>
        /// <returns></returns>
        internal static List<IExecuteCommand> DeleteMediaList(List<TimeLineItemControl> itemList)
        {
            // A null or empty list returns null instead of an empty command list.
            if (itemList == null || itemList.Count == 0)
                return null;
            //移除过度列表
            var mPanel = VisualHelper.FindVisualParent<TimeLineItemPanel>(itemList[0]);
            List<TimeLineItemControl> transitionsList = new List<TimeLineItemControl>();
            foreach (var item in itemList)
            {
                var index = mPanel.Children.IndexOf(item);
                // Checks the neighbours on both sides. For children [A, T1, B, T2, C], deleting B
                // collects T1 and T2, and deleting A and B together lists T1 only once.
                if (index > 0)
                {
                    var transition = mPanel.Children[index - 1] as TransitionItem;
                    // Only transitions with ContainElement set are collected.
                    if (transition != null && transition.ContainElement)
                    {
                        if (!transitionsList.Contains(transition))
                            transitionsList.Add(transition);
                    }
                }

                if (index + 1 < mPanel.Children.Count)
                {
                    var transition = mPanel.Children[index + 1] as TransitionItem;
                    if (transition != null && transition.ContainElement)
                    {
                        if (!transitionsList.Contains(transition))
                            transitionsList.Add(transition);
                    }
                }
            }

            var mediaCommand = new List<IExecuteCommand>();
            // Runs even when no transitions were found, so the returned list always holds two
            // commands: transitions first, then media.
            var transitionCommand = new DeleteTransitionCommand(mPanel, transitionsList);
            transitionCommand.Execute();
            mediaCommand.Add(transitionCommand);

            var delCommand = new MediaDeleteCommand(mPanel, itemList);
            delCommand.Execute();

            mediaCommand.Add(delCommand);
            return mediaCommand;
        }

        /// <summary>
        /// Every Delete helper from here on follows the same pattern: build the command, execute it
        /// at once, and return it already applied for the undo history.
        /// </summary>
        public static IExecuteCommand DeleteEffect(TimeLineItemControl item)
        {
            // The panel passed is the nearest TimeLineItemPanel ancestor of item.
            EffectDeleteCommand delCommand = new EffectDeleteCommand(VisualHelper.FindVisualParent<TimeLineItemPanel>(item), item);
            delCommand.Execute();
            return delCommand;
        }

        public static IExecuteCommand DeletePanAndZoomEffect(TimeLineItemControl item)
        {
            PanAndZoomDeleteCommand delCommand = new PanAndZoomDeleteCommand(VisualHelper.FindVisualParent<TimeLineItemPanel>(item), item);
            delCommand.Execute();
            return delCommand;
        }

        public static IExecuteCommand DeleteText(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
        {
            DeleteTextCommand delCommand = new DeleteTextCommand(parentPanel, itemList);
            delCommand.Execute();
            return delCommand;
        }
        public static IExecuteCommand DeleteAnimation(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
        {
            DeleteAnimationCommand delCommand = new DeleteAnimationCommand(parentPanel, itemList);
            delCommand.Execute();
            return delCommand;
        }

        public static IExecuteCommand DeleteMedia(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
        {
            MediaDeleteCommand delCommand = new MediaDeleteCommand(parentPanel, itemList);
            delCommand.Execute();
            return delCommand;
        }

        public static IExecuteCommand DeleteTransition(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
        {
            DeleteTransitionCommand delCommand = new DeleteTransitionCommand(parentPanel, itemList);
            delCommand.Execute();
            return delCommand;
        }

        public static IExecuteCommand DeleteMediaVideo(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
        {
            DeleteMediaVideoCommand delCommand = new DeleteMediaVideoCommand(parentPanel, itemList);
            delCommand.Execute();
            return delCommand;
        }

        public static IExecuteCommand DeleteVideo(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
        {
            VideoDeleteCommand delCommand = new VideoDeleteCommand(parentPanel, itemList);
            delCommand.Execute();
            return delCommand;
        }
    }
}
