/*
 * Toggles reversed playback of a video clip as an undoable command. The constructor captures the
 * clip's transition frames and its speed-adjusted length. CalculateReverse mirrors the item's
 * ticks and the clip's In/Out frames around that length, and because the mirror is its own
 * inverse, UnExecute runs the same steps as Execute. Each run flips ApplyReverseEffect and queues
 * an add or delete reverse entry with CommandFactory.
 */
using SelneTro.Bll.Services;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.Unitity.Speed;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.Models.JsonModels;
using SelneTro.Common.Base;
using SelneTro.StoryTimeline.TimeLine;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// Video reverse commands
    /// </summary>
    public class MediaReverseCommand : IExecuteCommand
    {
        MediaItem mItem;
        MediaReverseUpdate reverseUpdate;
        /// <summary>
        /// Stays 0 when the item is not a media item with a MediaItemViewModule, because the
        /// constructor returns before computing it.
        /// </summary>
        int clipLength = 0;
        int inFrame;
        int outFrame;

        public bool IsSuccess { get; private set; }

        public MediaReverseCommand(TimeLineItemControl mItem)
        {
            this.mItem = mItem as MediaItem;

            reverseUpdate = new MediaReverseUpdate();

            if (this.mItem == null || !(this.mItem.DataContext is MediaItemViewModule))
            {
                return;
            }

            TransitionUtil.GetTransitionFrame(mItem, ref inFrame, ref outFrame);

            AddClipContent data = mItem.Tag as AddClipContent;
            double updatespeed = SpeedUtil.GetUpdateSpeed((this.mItem.DataContext as MediaItemViewModule).SpeedValue);
            // The length comes from the clip data and the speed parsed from the view model's
            // SpeedValue.
            clipLength = SpeedUtil.GetSpeedPropertyLength(data, updatespeed, false);

            // operation data statistics
            if (!this.mItem.ApplyReverseEffect)
            {
                // The statistic is logged only when the clip is not yet reversed, that is, when
                // this command switches reversing on.
                UserOperateDataService.Instance.GeneralOperate("reverse", "Video Reverse:" + data.RawModel.FileName, false);
            }
        }

        /// <summary>
        /// Reverse update startTick and endTick properties
        /// </summary>
        private void CalculateReverse()
        {
            // Worked example with no transitions and clipLength 100: ticks 10..40 become 60..90,
            // and a second pass turns 60..90 back into 10..40. Transition frames are added before
            // mirroring and taken off after, and the result still returns to the start on a second
            // pass.
            double mStartTick = this.mItem.StartTick + inFrame;
            double mEndTick = this.mItem.EndTick + outFrame;

            double startTick = clipLength - mEndTick;
            double endTick = clipLength - mStartTick;
            mItem.StartTick = startTick - inFrame;
            mItem.EndTick = endTick - outFrame;

            // File Link Data
            AddClipContent data = mItem.Tag as AddClipContent;
            int dataIn = int.Parse(data.In);
            int dataOut = int.Parse(data.Out);

            // In/Out are mirrored with an extra -1. With clipLength 100, In 5 and Out 30 become In
            // 69 and Out 94, and mirroring again gives 5 and 30.
            int srcOut = clipLength - dataOut - 1;
            int srcIn = clipLength - dataIn - 1;

            data.In = srcOut.ToString();
            data.Out = srcIn.ToString();
        }

        public void Execute()
        {
            if (this.mItem == null)
            {
                IsSuccess = false;
                return;
            }

            MediaItemViewModule mModule = this.mItem.DataContext as MediaItemViewModule;

            // Pictures are not reversed. IsSuccess is false and nothing changes.
            if (mModule == null || mModule.IsPicture)
            {
                IsSuccess = false;
                return;
            }

            CalculateReverse();

            CommandModel commandModel = null;
            // The flag holds the current state. If the clip is already reversed, the reverse entry
            // is removed; otherwise it is added.
            if (mItem.ApplyReverseEffect)
            {
                mItem.ApplyReverseEffect = false;
                commandModel = reverseUpdate.GetDeleteCommand(mItem);
            }
            else
            {
                mItem.ApplyReverseEffect = true;
                commandModel = reverseUpdate.GetAddCommand(mItem);
            }

            // IsSuccess is true only when a command entry was produced and queued.
            if (commandModel != null)
            {
                IsSuccess = true;
                CommandFactory.Instance.AddCommand(commandModel);
            }
        }

        public void UnExecute()
        {
            if (this.mItem == null)
            {
                return;
            }

            MediaItemViewModule mModule = this.mItem.DataContext as MediaItemViewModule;

            if (mModule == null || mModule.IsPicture)
            {
                return;
            }

            // Mirroring again restores the ticks and In/Out from before Execute. The branch below
            // then flips the flag back and queues the matching entry.
            CalculateReverse();

            CommandModel commandModel = null;
            if (mItem.ApplyReverseEffect)
            {
                mItem.ApplyReverseEffect = false;
                commandModel = reverseUpdate.GetDeleteCommand(mItem);
            }
            else
            {
                commandModel = reverseUpdate.GetAddCommand(mItem);
                mItem.ApplyReverseEffect = true;
            }

            if (commandModel != null)
            {
                CommandFactory.Instance.AddCommand(commandModel);
            }
        }
    }
}
