/*
 * Finishes moving a video-panel item. It recomputes the item's Left from its StartTime and
 * re-seats the control in its panel's Children so that the child order follows start time. It then
 * builds an update command for the item's own clip range. A second update from
 * VideoUpdate.GetBackUpdateCommand, starting at the lower of the old and new child indexes, is
 * appended when it holds any entries.
 */
using System.Collections.Generic;
using SelneTro.Common.Log4Net;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Video;
using SelneTro.StoryTimeline.UndoRedo;

namespace SelneTro.StoryTimeline.Unitity
{
    public sealed class VideoMove: MoveBase
    {
        public override CommandModel Move(TimeLineItemControl itemControl)
        {
            var parentPanel = VisualHelper.FindVisualParent<VideoPanel>(itemControl);
            var tPanel = parentPanel.GetTimeLinePanel();
            // Only items tagged with an AudioClipContent can be moved; any other item is logged
            // and yields null.
            var audioClipContent = itemControl.Tag as AudioClipContent;
            if (audioClipContent == null)
            {
                Log(LogType.Info, $"{itemControl.TimeLineItemType.ToString()} audioclipcontent is null.");
                return null;
            }
            Log(LogType.Info, $"move forward audioclipcontent data index:{audioClipContent.ClipData.Index} blanklength:{audioClipContent.ClipData.BlankLength} in:{audioClipContent.ClipData.In} out:{audioClipContent.ClipData.Out}");
            int srcIndex = parentPanel.Children.IndexOf(itemControl);
            var oldLeft = itemControl.Left;
            // Recomputes Left from StartTime through the timeline panel before the control is
            // placed again.
            tPanel.CalcuateLocation(itemControl.StartTime, ref oldLeft, false);
            itemControl.Left = oldLeft;
            // Removing first means GetIndexByTime runs over the other children only, so the
            // returned index is a position in the remaining list.
            parentPanel.Children.Remove(itemControl);
            int newIndex = parentPanel.GetIndexByTime((int)itemControl.StartTime);
            parentPanel.Children.Insert(newIndex, itemControl);
            itemControl.PlaceOnCanvas();
            int sorceIn = int.Parse(audioClipContent.ClipData.In);
            // Out keeps the current In and adds the item's duration converted with
            // TimeConverter.GetOut.
            int sorceOut = sorceIn + TimeConverter.GetOut((int)itemControl.Duration);
            VideoUpdate vUpdate = new VideoUpdate(tPanel);
            CommandModel updateCmdModel = vUpdate.GetOneUpdateCommand(itemControl, sorceIn, sorceOut);
            Log(LogType.Info, $"move back audioclipcontent data  index:{audioClipContent.ClipData.Index} blanklength:{audioClipContent.ClipData.BlankLength} in:{audioClipContent.ClipData.In} out:{audioClipContent.ClipData.Out}");
            var updateCommand = GetUpdateCommand(parentPanel, itemControl, srcIndex, newIndex);
            if (updateCommand != null && updateCommand.JsonContentList.Count > 0)
            {
                updateCmdModel.Add(updateCommand.JsonContentList);
            }
            return updateCmdModel;
        }
        private CommandModel GetUpdateCommand(VideoPanel vPanel,TimeLineItemControl itemControl, int srcIndex, int newIndex)
        {
            VideoUpdate vUpdate = new VideoUpdate(vPanel.GetTimeLinePanel());
            // Start from the smaller index: moving from child 5 to 2 updates from 2, and moving
            // from 1 to 4 updates from 1.
            int updateIndex = srcIndex > newIndex ? newIndex : srcIndex;
            return vUpdate.GetBackUpdateCommand(itemControl, updateIndex);
        }
    }
}
