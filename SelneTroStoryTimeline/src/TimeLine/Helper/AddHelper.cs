/*
 * Turns material models picked by the user into timeline edits: videos, transitions, titles, text
 * effects, animations, clip effects, pan-and-zoom and music. AddMaterialModel and the two
 * AddMaterialModelList overloads are the entry points. They find a target from the current
 * selection or play line, call the typed Add helpers and collect the commands those helpers build.
 * Every command a helper returns has already had Execute called, so callers receive finished edits
 * rather than pending ones. Media-panel children are read as alternating media items and
 * transition slots, which is why neighbours are found at offsets of one and two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.TimeLine.CommandExtensions;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Unitity.Text;

namespace SelneTro.StoryTimeline.TimeLine.Helper
{
    public static class AddHelper
    {
        /// <summary>
        /// Dispatches one material by its _Type and returns the executed commands in a list. A null
        /// data switches on null and falls to default, giving an empty list. Unknown types also
        /// give an empty list. PanAndZoom with no usable media index is the one case that returns
        /// null instead, so callers must handle both.
        /// </summary>
        public static List<IExecuteCommand> AddMaterialModel(TimeLinePanel timeLinePanel, MaterialModel data,
            ProgressModel progressModel = null)
        {
            List<IExecuteCommand> executeCommands=new List<IExecuteCommand>();
            IExecuteCommand executeCommand = null;
            switch (data?._Type)
            {
                case MaterialType.Video:
                    executeCommand = AddMedia(timeLinePanel.GetMediaPanel(), data);
                    break;
                case MaterialType.Transitions:
                    // A transition replaces any existing one, so a delete command may come back
                    // alongside the add. Both are kept, in order.
                    List<IExecuteCommand> tranSitionCmds = AddTransitions(timeLinePanel.GetMediaPanel(), data);
                    if (tranSitionCmds != null && tranSitionCmds.Count > 0)
                    {
                        executeCommands.AddRange(tranSitionCmds);
                    }
                    break;
                case MaterialType.Titles:
                    var textPanels = timeLinePanel.GetTextPanel();
                    var firstTextPanel = textPanels[0];
                    var mediaPanel = timeLinePanel.GetMediaPanel();
                    // Computed before the branch but only used by the text-effect path below.
                    int mediaIndex = GetMediaIndex(mediaPanel);
                    // An empty TextType means plain text placed at the play line. Otherwise the
                    // material is a text effect bound to a media clip.
                    if (string.IsNullOrEmpty(data.TextType))
                    {
                        // 根据时间线位置计算添加的文字轨道和要添加文字的开始时间
                        TimeLinePlayItem timeLinePlayItem = timeLinePanel.GetPlayLine();
                        if (timeLinePlayItem == null)
                        {
                           break;
                        }
                        // The play line's start time, truncated to an int. GetAddTextPanel may
                        // move it through ref, and the moved value is used from here on.
                        int time = (int)timeLinePlayItem.StartTime;

                        TextItem mullineTextItem = null;
                        TextItem mullineShadowTextItem = null;
                        int duration = 0;
                        IExecuteCommand resizeLineCommand = null;

                        // Picks the text track and the final start time and duration. It also
                        // reports a text item to delete (mullineTextItem), a text item to trim
                        // (mullineShadowTextItem) and a resize command for the caller to put first
                        // in the list.
                        TextPanel textPanel = TextRuleUtil.GetAddTextPanel(timeLinePanel, ref time, out mullineTextItem, out mullineShadowTextItem, out duration, out resizeLineCommand);
                        
                        if (textPanel == null)
                        {
                            break;
                        }
                        // The reported item is removed unless it is a text effect. Text-effect
                        // items are left untouched here and in the trim below.
                        if (mullineTextItem != null && !mullineTextItem.IsTextEffect)
                        {
                            DeleteTextCommand deleteTextCommand = new DeleteTextCommand(textPanel,
                                new List<TimeLineItemControl> {mullineTextItem});
                            deleteTextCommand.Execute();
                            executeCommands.Add(deleteTextCommand);
                        }
                        if (mullineShadowTextItem != null && !mullineShadowTextItem.IsTextEffect)
                        {
                            HorizontalAlignment trimSide = HorizontalAlignment.Left;
                            double newDuration = 0;
                            // The trim side depends on where the shadow item starts relative to
                            // the new text. Example: time 100, duration 50, shadow start 80 gives
                            // GetFPSLength(70) with Right. Time 60, duration 50, shadow start 80
                            // gives GetFPSLength(29) with Left.
                            if (time > mullineShadowTextItem.StartTime)
                            {
                                newDuration = TimeConverter.GetFPSLength((int) (time + duration - mullineShadowTextItem.StartTime));
                                trimSide = HorizontalAlignment.Right;
                            }
                            else
                            {
                                newDuration = TimeConverter.GetFPSLength(time + duration - (int)mullineShadowTextItem.StartTime - 1);
                                trimSide = HorizontalAlignment.Left;
                            }

                            TrimTextCommand trimTextCommand = new TrimTextCommand(timeLinePanel, mullineShadowTextItem, 
                                trimSide, newDuration, true);
                            trimTextCommand.Execute();
                            executeCommands.Add(trimTextCommand);
                        }

                        if (resizeLineCommand != null)
                        {
                            // Put at the front so it sits ahead of the delete and trim commands
                            // already collected. It is not executed in this method.
                            executeCommands.Insert(0,resizeLineCommand);
                        }
                        // AddText can return null when the media at this time is a text effect.
                        // The delete and trim commands above have already run and stay in the list
                        // even then.
                        executeCommand = AddText(time, textPanel, data,duration);
                    }
                    else
                    {
                        // A negative index means something other than a media item is selected, so
                        // there is no clip for the effect.
                        if (mediaIndex < 0)
                        {
                            break;
                        }
                        executeCommand = AddTextEffect(mediaIndex, mediaPanel, data);
                    }
                    break;
                case MaterialType.EmbelishmentAnimations:
                    var textpanel = timeLinePanel.GetTextPanel()[0];
                    // The media index comes from the media panel reached through the text panel.
                    // The animation itself is added to the text panel.
                    int index = GetMediaIndex(textpanel.GetTimeLinePanel().GetMediaPanel());
                    executeCommand = AddAnimation(index, textpanel, data);
                    break;
                case MaterialType.effect:
                    List<IExecuteCommand> effectCmds = AddEffect(timeLinePanel.GetMediaPanel(), data);
                    if (effectCmds != null && effectCmds.Count > 0)
                    {
                        executeCommands.AddRange(effectCmds);
                    }
                    break;
                case MaterialType.PanAndZoom:
                    MediaPanel panel=timeLinePanel.GetMediaPanel();
                  // A non-media selection makes this -1. This path returns null rather than an
                  // empty list.
                  int  mediaindex = GetMediaIndex(panel);
                    if (mediaindex<0)
                    {
                        return null;
                    }
                    List<IExecuteCommand> panAndZoomCmds = AddPanAndZoom(panel, data,mediaindex);
                    if (panAndZoomCmds != null && panAndZoomCmds.Count > 0)
                    { 
                        executeCommands.AddRange(panAndZoomCmds);
                    }
                        break;
                case MaterialType.Audios:
                    // Only audio whose Category is exactly "Music" is added here. Other audio
                    // categories produce no command.
                    if (data.Category == "Music")
                    {
                        // Music goes to the video panel through AddVideo, which appends it after
                        // the last child.
                        executeCommand = AddVideo(timeLinePanel.GetVideoPanel(), data);
                    }
                    break;
                default:
                    break;
            }
            if (executeCommand != null)
            {
                executeCommands.Add(executeCommand);
            }

            return executeCommands;
        }

        /// <summary>
        /// Adds a batch from a click on +. Only Video and Audios entries are used; any other type
        /// in the list is ignored. Returns null for a null or empty list.
        /// </summary>
        public static List<IExecuteCommand> AddMaterialModelList(TimeLinePanel timeLinePanel,
            List<MaterialModel> dataList)
        {
            if (dataList == null || dataList.Count==0)
            {
                return null;
            }
            List<IExecuteCommand> commands = new List<IExecuteCommand>();
            // This is a deferred query, so each Count() call re-enumerates dataList.
            var normalVideos=dataList.Where(data => data._Type == MaterialType.Video);
            if (normalVideos != null && normalVideos.Count()>0)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"click + add video material {normalVideos.Count()}");
                // ToList hands over a new list. The FpsLength filter inside AddMedia therefore
                // trims that copy, not the caller's dataList.
                IExecuteCommand medias = AddMedia(timeLinePanel.GetMediaPanel(), normalVideos.ToList());
                if (medias!=null)
                {
                    commands.Add(medias);
                }
            }

            var bgmcommand = dataList.Where(data => data._Type == MaterialType.Audios);
            if (bgmcommand != null && bgmcommand.Count() > 0)
            {
                // This check runs after the video batch above has been executed. A maximum time of
                // 0 blocks all music: the user gets an OK dialog, and any video command is still
                // returned.
                if (timeLinePanel.GetMaxTime() == 0)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"timeline track max time is 0, click + add music material");
                    MessengerHelper.Send(TimeLineTokenType.ShowDialog_Token, new DialogOptions
                    {
                        Buttons = ButtonType.OK,
                        DialogMessage = "Please add videos and photos to timeline first. "
                    });
                    return commands;
                }
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"click + add music material {bgmcommand.Count()}");
                // Each music item is its own command, appended after the video panel's last child
                // in list order.
                foreach (var model in bgmcommand)
                {
                    IExecuteCommand command = AddVideo(timeLinePanel.GetVideoPanel(), model);
                    if (command!=null)
                    {
                        commands.Add(command);
                    }
                }
            }
            return commands;
        }
        /// <summary>
        /// Add pic and video and music list model
        /// </summary>
        /// <param name="timeLinePanel">timeline</param>
        /// <param name="dataList">bottom pic/video model</param>
        /// <param name="index">mouse MediaItem index</param>
        /// <returns></returns>
        public static List<IExecuteCommand> AddMaterialModelList(TimeLinePanel timeLinePanel,
    List<MaterialModel> dataList, int index)
        {
            if (dataList == null || dataList.Count == 0)
            {
                return null;
            }
            List<IExecuteCommand> commands = new List<IExecuteCommand>();
            var normalVideos = dataList.Where(data => data._Type == MaterialType.Video);
            if (normalVideos != null && normalVideos.Count() > 0)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"drag add video num {normalVideos.Count()}");
                IExecuteCommand medias = AddMediaItem(timeLinePanel.GetMediaPanel(), normalVideos.ToList(), index);
                if (medias != null)
                {
                    commands.Add(medias);
                }
            }

            var bgmcommand = dataList.Where(data => data._Type == MaterialType.Audios);
            if (bgmcommand != null && bgmcommand.Count() > 0)
            {
                if (timeLinePanel.GetMaxTime() == 0)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"timeline track max time is 0, drag add music material");
                    MessengerHelper.Send(TimeLineTokenType.ShowDialog_Token, new DialogOptions
                    {
                        Buttons = ButtonType.OK,
                        DialogMessage = "Please add videos and photos to timeline first. "
                    });
                    return commands;
                }
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"drag add music num {bgmcommand.Count()}");
                foreach (var model in bgmcommand)
                {
                    IExecuteCommand command = AddVideo(timeLinePanel.GetVideoPanel(), model);
                    if (command != null)
                    {
                        commands.Add(command);
                    }
                }
            }
            return commands;
        }

        /// <summary>
        /// Returns the Children index of the selected media item, or -1 when the selection is some
        /// other ISelectable such as a transition. With nothing selected, it uses the first media
        /// item flagged DefaultFirst. If there is none, it returns 0.
        /// </summary>
        private static int GetMediaIndex(TimeLineItemPanel parentPanel)
        {
            int index = 0;
            var panels = parentPanel.Children.OfType<ISelectable>();
            if (panels != null)
            {
                var selectItem =
                    panels.FirstOrDefault(t => t.IsSelected);
                if (selectItem != null)
                {
                    if (selectItem is MediaItem)
                    {
                        index = parentPanel.Children.IndexOf(selectItem as MediaItem);
                    }
                    else
                    {
                        index = -1;
                    }
                }
                else
                {
                    // Only media items are searched for the DefaultFirst flag, in child order.
                    var lastItem = panels.OfType<MediaItem>()
                        .FirstOrDefault(t => t.DefaultFirst);
                    if (lastItem != null)
                    {
                        index = parentPanel.Children.IndexOf(lastItem);
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// The single-model path inserts directly at the selected index, unlike the list overload,
        /// which skips past a filled item.
        /// </summary>
        private static IExecuteCommand AddMedia(TimeLineItemPanel parentPanel,MaterialModel data)
        {
            int index = GetMediaIndex(parentPanel);
            if (index < 0)
            {
                return null;
            }
            return AddMediaItem(parentPanel,data, index);
        }

        /// <summary>
        /// Removes entries with FpsLength below 3 from the caller's own list before anything else.
        /// If nothing remains, or the selection is not a media item, it returns null.
        /// </summary>
        public static IExecuteCommand AddMedia(TimeLineItemPanel parentPanel, List<MaterialModel> dataList)
        {
            dataList.RemoveAll(t=>t.FpsLength<3);
            if (dataList.Count == 0)
            {
                return null;
            }
            int index = GetMediaIndex(parentPanel);
            if (index < 0)
            {
                return null;
            }
            MediaItem item = parentPanel.Children[index] as MediaItem;
            // When the target slot already holds an element, the insert point moves two children
            // on, past that item and the transition slot after it. Example: selected media at 4
            // gives an insert at 6.
            if (item!=null && item.ContainElement)
            {
                index = index + 2;
            }
            return AddMediaItem(parentPanel, dataList, index);
        }

        public static IExecuteCommand AddMediaItem(TimeLineItemPanel parentPanel, MaterialModel data,
            int index)
        {
            return AddMediaItem(parentPanel, new List<MaterialModel> { data }, index);
        }

        /// <summary>
        /// Drops entries with FpsLength below 3, again changing the passed list. It then executes
        /// one MediaAddCommand that inserts all remaining models at index.
        /// </summary>
        public static IExecuteCommand AddMediaItem(TimeLineItemPanel parentPanel, List<MaterialModel> dataList,
            int index)
        {
            dataList.RemoveAll(t => t.FpsLength < 3);
            if (dataList.Count == 0)
            {
                return null;
            }
            MediaAddCommand command = new MediaAddCommand(parentPanel, dataList, index);
            command.Execute();
            return command;
        }

        /// <summary>
        /// Targets the selected media item. A negative index, from a non-media selection, returns
        /// null.
        /// </summary>
        private static List<IExecuteCommand> AddEffect(TimeLineItemPanel parentPanel, MaterialModel data)
        {
            int index = GetMediaIndex(parentPanel);
            if (index < 0)
            {
                return null;
            }
            return AddEffect(parentPanel, data, index);
        }

        /// <summary>
        /// Needs the child at index to be a media item that holds an element; otherwise it logs and
        /// returns null. Existing effects on the clip are removed with one EffectDeleteCommand
        /// before the new one is added. A material named "noneEffect" therefore only clears, and
        /// the list then holds at most the delete command.
        /// </summary>
        public static List<IExecuteCommand> AddEffect(TimeLineItemPanel parentPanel, MaterialModel data, int index)
        {
            if (parentPanel == null)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, $"not find current clip element mediapanel.");
                return null;
            }
            MediaItem item = parentPanel.Children[index] as MediaItem;
            if (item == null || !item.ContainElement)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, $"not find {index} clip element.");
                return null;
            }
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"accept {data?.EffectName} to {index} clip element.");
            List<IExecuteCommand> cmds = new List<IExecuteCommand>();
            // Reads the clip's current effect list through its AddClipContent tag, keeping only
            // entries whose raw model is of the effect type.
            List<MaterialModel> oldModels =
                (item.Tag as AddClipContent).EffectIds.Where(n => n.RawModel._Type == MaterialType.effect)
                    .Select(n => n.RawModel).ToList();
            if (oldModels != null && oldModels.Count > 0)
            {
                IExecuteCommand cmd = new EffectDeleteCommand(parentPanel, item);
                cmd.Execute();
                cmds.Add(cmd);
            }

            if (data.EffectName != "noneEffect")
            {
                IExecuteCommand cmd = new EffectAddCommand(parentPanel, item, data);
                cmd.Execute();
                // Sent only after a real effect has been added, not after a clear.
                MessengerHelper.Send(TimeLineTokenType.EffectEdit, true);
                cmds.Add(cmd);
            }
            return cmds;
        }

        /// <summary>
        /// Same replace-then-add flow as AddEffect, restricted to PanAndZoom entries and their own
        /// commands. "noneEffect" again only removes, and no EffectEdit message is sent.
        /// </summary>
        public static List<IExecuteCommand> AddPanAndZoom(TimeLineItemPanel parentPanel, MaterialModel data, int index)
        {
            if (parentPanel == null)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, $"not find current clip element mediapanel.");
                return null;
            }
            MediaItem item = parentPanel.Children[index] as MediaItem;
            if (item == null || !item.ContainElement)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, $"not find {index} clip element.");
                return null;
            }
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"accept {data?.EffectName} to {index} clip element.");
            List<IExecuteCommand> cmds = new List<IExecuteCommand>();
            List<MaterialModel> oldModels =
                (item.Tag as AddClipContent).EffectIds.Where(n => n.RawModel._Type == MaterialType.PanAndZoom)
                    .Select(n => n.RawModel).ToList();
            if (oldModels != null && oldModels.Count > 0)
            {
                IExecuteCommand cmd = new PanAndZoomDeleteCommand(parentPanel, item);
                cmd.Execute();
                cmds.Add(cmd);
            }

            if (data.EffectName != "noneEffect")
            {
                IExecuteCommand cmd = new PanAndZoomAddCommand(parentPanel, item, data);
                cmd.Execute();
                cmds.Add(cmd);
            }

            return cmds;
        }

        /// <summary>
        /// Finds the pair of adjacent media items that a transition would join, returning the left
        /// item's index and both content IDs. With media at 0, a transition at 1 and media at 2,
        /// selecting either child 0 or the transition at 1 gives index 0 with the IDs of 0 and 2.
        /// Any other case returns -1 and empty IDs.
        /// </summary>
        private static int GetMedia(TimeLineItemPanel parentPanel, out string preID, out string nextID)
        {
            preID = string.Empty;
            nextID = string.Empty;
            int index = -1;
            var panels = parentPanel.Children.OfType<ISelectable>();
            if (panels != null)
            {
                var selectItem =
                    panels.FirstOrDefault(t => t.IsSelected);
                if (selectItem != null)
                {
                    if (selectItem is MediaItem)
                    {
                        MediaItem item = selectItem as MediaItem;
                        int tempIndex = parentPanel.Children.IndexOf(item);
                        // The next media item is two children on, past the transition slot. Only
                        // the next item's ContainElement is checked on this path.
                        if (parentPanel.Children.Count > tempIndex + 2)
                        {
                            MediaItem nextItem = parentPanel.Children[tempIndex + 2] as MediaItem;
                            if (nextItem.ContainElement)
                            {
                                ContentBase preContent = item.Tag as ContentBase;
                                ContentBase nextContent = nextItem.Tag as ContentBase;
                                preID = preContent.ID;
                                nextID = nextContent.ID;
                                index = tempIndex;
                            }
                        }
                    }
                    else if (selectItem is TransitionItem)
                    {
                        TransitionItem tranSitionItem = selectItem as TransitionItem;
                        int tranIndex = parentPanel.Children.IndexOf(tranSitionItem);
                        // A selected transition sits between its two media items, at one below and
                        // one above its own index. Both must hold elements.
                        MediaItem preItem = parentPanel.Children[tranIndex - 1] as MediaItem;
                        MediaItem nextItem = parentPanel.Children[tranIndex + 1] as MediaItem;
                        if (preItem.ContainElement && nextItem.ContainElement)
                        {
                            ContentBase preContent = preItem.Tag as ContentBase;
                            ContentBase nextContent = nextItem.Tag as ContentBase;
                            preID = preContent.ID;
                            nextID = nextContent.ID;
                            index = tranIndex - 1;
                        }
                    }
                }
            }

            return index;
        }

        private static List<IExecuteCommand> AddTransitions(TimeLineItemPanel parentPanel, MaterialModel data)
        {
            string preID, nextID;
            int index = GetMedia(parentPanel, out preID, out nextID);
            // Both IDs must be set. This filters out every case where GetMedia found no filled
            // pair.
            if (string.IsNullOrEmpty(preID) || string.IsNullOrEmpty(nextID))
            {
                return null;
            }
            return AddTransitions(parentPanel, data, preID, nextID, index);
        }

        /// <summary>
        /// Works on the transition slot at index + 1. If that slot already holds the same RawModel
        /// (compared with ==), it returns null and does nothing. Otherwise the old transition is
        /// deleted and the new one added, and the list holds one or two executed commands.
        /// </summary>
        public static List<IExecuteCommand> AddTransitions(TimeLineItemPanel parentPanel, MaterialModel data, string preID, string nextID, int index)
        {
            var commands = new List<IExecuteCommand>();
            TransitionItem oldTransition = parentPanel.Children[index + 1] as TransitionItem;
            if (oldTransition != null && oldTransition.ContainElement)
            {
                AddTransitionContent content = oldTransition.Tag as AddTransitionContent;
                if (content != null && content.RawModel == data)
                {
                    return null;
                }
            }
            // Sent only once a change is certain, before the delete and add run.
            MessengerHelper.Send(TimeLineTokenType.CloseEdit, false);
            if (oldTransition != null && oldTransition.ContainElement)
            {
                IExecuteCommand deleteCommand =
                    new DeleteTransitionCommand(parentPanel, new List<TimeLineItemControl> { oldTransition });
                deleteCommand.Execute();
                commands.Add(deleteCommand);
            }
            IExecuteCommand addCommand =
                new AddTransitionCommand(parentPanel, data, index + 1, TransitionType.Simple, 1d);
            addCommand.Execute();
            commands.Add(addCommand);
            return commands;
        }

        /// <summary>
        /// Refuses, returning null, when the media item found at the given time is a text effect. A
        /// null lookup result passes the check and the text is added.
        /// </summary>
        public static IExecuteCommand AddText(int time, TimeLineItemPanel parentPanel, MaterialModel data, int duration)
        {
            var mediaItem = parentPanel.GetTimeLinePanel().GetMediaItemByTime(time);
            if (mediaItem?.IsTextEffect == true)
            {
                return null;
            }
            AddTextCommand command = new AddTextCommand(parentPanel, data, time, duration);
            command.Execute();
            return command;
        }

        /// <summary>
        /// No validation here. The caller has already rejected negative media indexes.
        /// </summary>
        public static IExecuteCommand AddTextEffect(int index, TimeLineItemPanel parentPanel, MaterialModel data)
        {
            AddTextEffectCommand command = new AddTextEffectCommand(parentPanel, data, index);
            command.Execute();
            return command;
        }

        /// <summary>
        /// Passes index through unchecked, including -1 from GetMediaIndex.
        /// </summary>
        public static IExecuteCommand AddAnimation(int index, TimeLineItemPanel parentPanel, MaterialModel data)
        {
            AddAnimationCommand command = new AddAnimationCommand(parentPanel, data, index);
            command.Execute();
            return command;
        }

        /// <summary>
        /// Using Children.Count as the index appends the item after the panel's last child.
        /// </summary>
        public static IExecuteCommand AddVideo(TimeLineItemPanel parentPanel, MaterialModel data)
        {
            int index = parentPanel.Children.Count;
            return AddVideo(parentPanel, data, index);
        }

        /// <summary>
        /// Wraps the single model in a list for VideoAddCommand, executes it and returns it.
        /// </summary>
        public static IExecuteCommand AddVideo(TimeLineItemPanel parentPanel, MaterialModel data, int index)
        {
            VideoAddCommand command = new VideoAddCommand(parentPanel, new List<MaterialModel>{ data}, index);
            command.Execute();
            return command;
        }
    }
}
