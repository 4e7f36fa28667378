/*
 * Moves a video item control carrying a SeparationAudioClipContent to a new slot in its VideoPanel
 * and builds the history command for the move. The control is taken out, a new index is derived
 * from its Left position, its clip data is rewritten with the blank length and index, and it is
 * reinserted. A MediaVideoUpdate command for the clip range is then combined with a VideoUpdate
 * command covering the shifted items. The result is returned to the caller without being
 * registered.
 */
using SelneTro.Common.Log4Net;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Video;
using System;
using System.Windows.Controls;

namespace SelneTro.StoryTimeline.Unitity
{
    public sealed class MediaVideoMove : MoveBase
    {
        private int clipIn;
        private int srcStartTick;
        public MediaVideoMove(int clipIn, int srcStartTick)
        {
            // Negative clip-in values are clamped to 0.
            this.clipIn = Math.Max(clipIn, 0);
            this.srcStartTick = srcStartTick;
        }
        
        public override CommandModel Move(TimeLineItemControl itemControl)
        {
            var vPanel = VisualHelper.FindVisualParent<VideoPanel>(itemControl);
            if (vPanel == null)
            {
                Log(LogType.Error, "not find blackvideo panel.");
                return null;
            }

            var audioContent = itemControl.Tag as SeparationAudioClipContent;
            if (audioContent == null)
            {
                Log(LogType.Error, "not find blackvideo audioclipcontent.");
                return null;
            }
            Log(LogType.Debug, $"move back video forward audioclipcontent data index:{audioContent.ClipData.Index} blanklength:{audioContent.ClipData.BlankLength} in:{audioContent.ClipData.In} out:{audioContent.ClipData.Out}");

            // The original index is captured before removal so the update command can cover both
            // the old and the new position.
            var srcIndex = vPanel.Children.IndexOf(itemControl);

            //先移除控件
            vPanel.Remove(itemControl);

            //计算应放置的位置
            var newIndex = vPanel.GetItemPanelIndex(itemControl.Left);
            // A negative index from GetItemPanelIndex places the item first.
            if (newIndex < 0)
            {
                newIndex = 0;
            }

            //计算指定时间应对的应该放置的位置
            int startTime = (int)itemControl.StartTime;

            //设置分离器的空白时间，插入图片控制
            audioContent.ClipIn = this.clipIn;
            audioContent.ClipData.BlankLength = startTime.ToString();
            var srcStartTick = itemControl.StartTick;
            var duration = itemControl.Duration;
            // Sets the start tick passed in at construction before the control is reinserted.
            itemControl.StartTick = this.srcStartTick;
            vPanel.InsertItem(newIndex, itemControl);

            //设置audioContent对象中的起始时间
            var totalLength = int.Parse(audioContent.ClipData.Out) - int.Parse(audioContent.ClipData.In);
            // Clip length is Out minus In, capped by the converted item duration. Example: In 100
            // and Out 400 give 300; if GetOut returns 250 the length is 250 and endLength is 350.
            // int.Parse throws if In or Out is not an integer.
            totalLength = Math.Min(TimeConverter.GetOut((int)duration), totalLength);

            var startLength = int.Parse(audioContent.ClipData.In);
            var endLength = startLength + totalLength;
            audioContent.ClipData.Index = newIndex;

            //全局Audio轨迹移动/ 时长变化计算
            var timePanel = vPanel.GetTimeLinePanel();
            var commad = new MediaVideoUpdate(timePanel).GetOneUpdateCommand(itemControl, startLength, endLength);
            Log(LogType.Debug, $"move back video back audioclipcontent data index:{audioContent.ClipData.Index} blanklength:{audioContent.ClipData.BlankLength} in:{audioContent.ClipData.In} out:{audioContent.ClipData.Out}");

            //指令操作
            var command = GetUpdateCommand(vPanel, itemControl, srcIndex, newIndex);
            // Entries from the index update are appended only when there are any.
            if (command != null && command.JsonContentList.Count > 0)
            {
                commad.Add(command.JsonContentList);
            }

            return commad;
        }

        private CommandModel GetUpdateCommand(VideoPanel vPanel,TimeLineItemControl itemControl, int srcIndex,int newIndex)
        {
            var updateMethod = new VideoUpdate(vPanel.GetTimeLinePanel());
            // Passes the smaller of the old and new index, the first slot whose contents changed.
            // Example: moving from 5 to 2 passes 2.
            var endIndex = srcIndex > newIndex ? newIndex : srcIndex;
            return updateMethod.GetBackUpdateCommand(itemControl, endIndex);
        }
    }
}
