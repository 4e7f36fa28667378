/*
 * Toggles the reverse effect on a video item as an undoable command. Both directions mirror the
 * item's tick range and its clip In and Out frames within the speed-adjusted clip length. They
 * also flip ApplyReverseEffect and queue an add or delete command on the CommandFactory. Mirroring
 * twice gives back the original values, so UnExecute repeats Execute's steps.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Video;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Unitity.Speed;
using System.IO;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class VideoReverseCommand : IExecuteCommand
    {
        private VideoItem vItem;
        private VideoReverseUpdate reverseUpdate;
        private int clipLength;

        public bool IsSuccess
        {
            get;
            private set;
        }

        public VideoReverseCommand(TimeLineItemControl vItem)
        {
            this.vItem = vItem as VideoItem;
            reverseUpdate = new VideoReverseUpdate();
            // Without a VideoItem carrying a VideoViewModel, the clip length is not computed.
            if (this.vItem == null || !(this.vItem.DataContext is VideoViewModel))
            {
                return;
            }
            var audioContent = vItem.Tag as AudioClipContent;
            var realSpeed = SpeedUtil.GetUpdateSpeed((this.vItem.DataContext as VideoViewModel).SpeedValue);
            // Length of the whole clip at the current speed; ticks and frames are mirrored inside
            // this span.
            this.clipLength = SpeedUtil.GetSpeedPropertyLength(audioContent.ClipData, realSpeed, true);
            // A usage entry is recorded only while the effect is not yet applied.
            if (!this.vItem.ApplyReverseEffect)
            {
                var name = Path.GetFileName(audioContent.ClipData.RawModel.SourceFileAddress);
                SingletonBase<UserOperateDataService>.Instance.GeneralOperate("reverse", "Music Reverse:" + name, false);
            }
        }
        
        private void CalculateReverse()
        {
            var startTick = vItem.StartTick;
            var endTick = vItem.EndTick;
            // Ticks mirror across the clip length: with a length of 100, ticks 10 to 40 become 60
            // to 90.
            var newStart = clipLength - endTick;
            var newEnd = clipLength - startTick;
            vItem.StartTick = newStart;
            vItem.EndTick = newEnd;
            var audioContent = (vItem.Tag as AudioClipContent).ClipData as ContentBase;
            var inFrame = int.Parse(audioContent.In);
            var outFrame = int.Parse(audioContent.Out);
            // Frames are inclusive, hence the minus one. With a length of 100, In 10 and Out 39
            // become In 60 and Out 89, and applying this again gives back 10 and 39.
            var newOut = clipLength - outFrame - 1;
            var newIn = clipLength - inFrame - 1;
            audioContent.In = newOut.ToString();
            audioContent.Out = newIn.ToString();
        }

        public void Execute()
        {
            if(vItem == null)
            {
                this.IsSuccess = false;
                return;
            }
            CalculateReverse();
            CommandModel command = null;
            if (vItem.ApplyReverseEffect == true)
            {
                vItem.ApplyReverseEffect = false;
                command = reverseUpdate.GetDeleteCommand(vItem);
            }
            else
            {
                vItem.ApplyReverseEffect = true;
                command = reverseUpdate.GetAddCommand(vItem);
            }
            // IsSuccess is set only when a command was produced; UnExecute leaves it unchanged.
            if (command != null)
            {
                this.IsSuccess = true;
                SingletonBase<CommandFactory>.Instance.AddCommand(command);
            }
        }

        public void UnExecute()
        {
            if (vItem == null)
            {
                return;
            }
            CalculateReverse();
            CommandModel command = null;
            if (vItem.ApplyReverseEffect == true)
            {
                vItem.ApplyReverseEffect = false;
                command = reverseUpdate.GetDeleteCommand(vItem);
            }
            else
            {
                vItem.ApplyReverseEffect = true;
                command = reverseUpdate.GetAddCommand(vItem);
            }
            if (command != null)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(command);
            }
        }
    }
}
