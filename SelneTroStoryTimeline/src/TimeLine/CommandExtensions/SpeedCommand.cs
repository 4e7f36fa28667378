/*
 * Changes the playback speed of a media item as an undoable command. The constructor turns the old
 * and new speed settings into ratios of the clip's unsped length to its sped length, and snapshots
 * the item's ticks and Maximum. Execute rescales the ticks by the old ratio over the new one,
 * updates text through TextSpeedCommand and the video panel, and queues a speed entry. UnExecute
 * writes the snapshots back instead of recomputing, undoes the text and video updates, and queues
 * the entry for the old speed.
 */
using SelneTro.Bll.Services;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.Unitity.Speed;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.Models.JsonModels;
using System;
using System.Collections.Generic;
using SelneTro.Common.Base;

using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Video;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    public class SpeedCommand : IExecuteCommand
    {
        TimeLineItemPanel parentPanel;
        MediaItem mItem;
        string srcSpeedParam;
        string newSpeedParam;
        /// <summary>
        /// srcSpeedValue is the old setting's ratio, rounded to two decimals. newSpeedValue is the
        /// same ratio for the new setting, unrounded. speedValue is the raw parsed new setting.
        /// </summary>
        double srcSpeedValue;
        double speedValue;
        double newSpeedValue;
        double srcStartTick;
        double srcEndTick;
        double srcMaximum;
        IExecuteCommand videoCommand;
        TextSpeedCommand textSpeedCommand;
        int newLength;

        public bool IsSuccess { get; private set; }

        public SpeedCommand(TimeLineItemPanel parentPanel, TimeLineItemControl mItem, object param)
        {
            this.parentPanel = parentPanel;
            this.mItem = mItem as MediaItem;

            MediaItemViewModule mModule = this.mItem.DataContext as MediaItemViewModule;
            AddClipContent data = this.mItem.Tag as AddClipContent;

            int dataSrcLength = SpeedUtil.GetPropertyLength(data, false);

            srcSpeedParam = mModule.SpeedValue;
            newSpeedParam = param.ToString();

            double speed = SpeedUtil.GetUpdateSpeed(srcSpeedParam);
            // A parsed speed of 0 or 1 counts as normal speed. Otherwise the ratio is measured: a
            // 300-frame clip that runs 150 frames sped gives 2.0.
            if (speed == 0 || speed == 1)
            {
                srcSpeedValue = 1;
            }
            else
            {
                int srcSpeedLength = SpeedUtil.GetSpeedPropertyLength(data, speed, false);
                double srcSpeed = dataSrcLength / (double)srcSpeedLength;
                srcSpeedValue = Math.Round(srcSpeed, 2);
            }

            speedValue = SpeedUtil.GetUpdateSpeed(newSpeedParam);

            srcStartTick = this.mItem.StartTick;
            srcEndTick = this.mItem.EndTick;
            srcMaximum = this.mItem.Maximum;

            // For a 300-frame clip, a newLength of 600 gives a ratio of 0.5.
            newLength = SpeedUtil.GetSpeedPropertyLength(data, speedValue, false);
            double newSpeed = dataSrcLength / (double)newLength;
            newSpeedValue = newSpeed;

            TimeLinePanel timeLinePanel = parentPanel.GetTimeLinePanel();
            textSpeedCommand = new TextSpeedCommand(timeLinePanel, mItem, srcSpeedValue, newSpeedValue);

            // operation data statistics
            if (newSpeedValue != 1)
            {
                // Logged as fast when the ratio is above 1 and slow when below. Returning to
                // normal speed is not logged.
                UserOperateDataService.Instance.GeneralOperate((newSpeedValue > 1 ? "fast" : "slow") + " speed", "Video Speed(" + newSpeedParam + "):" + data.RawModel.FileName, false);
            }
        }

        public void Execute()
        {
            TimeLinePanel timeLinePanel = parentPanel.GetTimeLinePanel();

            SpeedUpdate speedUpdate = new SpeedUpdate();

            CommandModel commandModel = null;

            // An unchanged ratio means there is nothing to do, and IsSuccess keeps its default
            // false.
            if (srcSpeedValue == newSpeedValue)
            {
                return;
            }

            MediaItemViewModule mModule = mItem.DataContext as MediaItemViewModule;

            if (mModule != null)
            {
                // An empty SpeedValue marks normal speed on the view model.
                mModule.SpeedValue = newSpeedValue == 1 ? string.Empty : newSpeedParam;
                mModule.SourceSpeed = newSpeedValue;
            }

            int inFrame = 0;
            int outFrame = 0;

            TransitionUtil.GetTransitionFrame(mItem, ref inFrame, ref outFrame);

            // Ticks become source frames by multiplying by the old ratio, then timeline frames by
            // dividing by the new one. Ticks 40..100 at ratio 1 changed to ratio 2 give 20..50, a
            // duration of 30, and Maximum 300 becomes 150.
            double startTick = srcStartTick - inFrame;
            double endTick = (int)srcEndTick + outFrame;

            double srcStart = startTick * srcSpeedValue;
            double srcEnd = endTick * srcSpeedValue;

            double srcMax = mItem.Maximum * srcSpeedValue;

            double duration = (srcEnd - srcStart) / newSpeedValue;
            double mStartTick = srcStart / newSpeedValue;
            double mEndTick = duration + mStartTick;

            // A result shorter than both transitions plus the minimum frame count is rejected, and
            // the view model's speed is put back before returning.
            if ((duration < inFrame + outFrame + TimeConverter.GetMinFPS()))
            {
                IsSuccess = false;
                mModule.SpeedValue = srcSpeedParam;
                mModule.SourceSpeed = srcSpeedValue;
                return;
            }

            mItem.Maximum = srcMax / newSpeedValue;
            mItem.StartTick = mStartTick + inFrame;
            mItem.EndTick = mEndTick - outFrame;
            // Duration is truncated to whole frames here.
            mItem.Duration = (int)(mItem.EndTick - mItem.StartTick);
            parentPanel.UpdateAllStartTime();
            textSpeedCommand.Execute();

            VideoPanel videoPanel = timeLinePanel.GetVideoPanel();

            videoPanel.UpdateAllStartTime();
            // The commands returned by UpdateVideo are kept as one MultCommand so UnExecute can
            // reverse them.
            List<IExecuteCommand> uCommands = videoPanel.UpdateVideo();
            if (uCommands != null && uCommands.Count > 0)
            {
                videoCommand = new MultCommand(uCommands);
            }
            videoPanel.UpdateAllStartTime();

            timeLinePanel.InvalidateVisual();
            timeLinePanel.Seek((int)mItem.StartTime, true);

            // Back at ratio 1 the speed entry is deleted. Otherwise it is written with the raw
            // parsed speed, not the ratio.
            if (newSpeedValue == 1)
            {
                commandModel = speedUpdate.GetDeleteCommand(mItem);
            }
            else
            {
                // The adjustment of elongation
                commandModel = speedUpdate.GetAddCommand(mItem, speedValue);
            }

            if (commandModel != null)
            {
                // Text speed changes and text/animation updates are added to the same command
                // model so they are queued together. The update time is the item's last frame:
                // StartTime 200 and Duration 30 give 229.
                if (textSpeedCommand.UpdateCommand.Count > 0)
                {
                    foreach (var cModel in textSpeedCommand.UpdateCommand)
                    {
                        commandModel.Add(cModel.JsonContentList);
                    }
                }

                double time = mItem.StartTime + mItem.Duration - 1;
                TextUpdate textUpdate = new TextUpdate(parentPanel.GetTimeLinePanel());
                CommandModel updateCommand = textUpdate.UpdateTextAndAnimation(time);
                if (updateCommand != null && updateCommand.JsonContentList.Count > 0)
                {
                    commandModel.Add(updateCommand.JsonContentList);
                }

                CommandFactory.Instance.AddCommand(commandModel);
                // IsSuccess is set only when a speed entry was produced.
                IsSuccess = true;
            }
        }

        public void UnExecute()
        {
            TimeLinePanel timeLinePanel = parentPanel.GetTimeLinePanel();

            SpeedUpdate speedUpdate = new SpeedUpdate();

            CommandModel commandModel = null;
            if (srcSpeedValue == newSpeedValue)
            {
                return;
            }

            MediaItemViewModule mModule = mItem.DataContext as MediaItemViewModule;

            if (mModule != null)
            {
                mModule.SpeedValue = srcSpeedParam;
                mModule.SourceSpeed = srcSpeedValue;
            }

            // The snapshotted ticks and Maximum are restored directly, so undo returns exactly to
            // the old values rather than rescaling back.
            mItem.StartTick = srcStartTick;
            mItem.EndTick = srcEndTick;
            mItem.Duration = mItem.EndTick - mItem.StartTick;
            mItem.Maximum = srcMaximum;
            parentPanel.UpdateAllStartTime();

            textSpeedCommand.UnExecute();

            timeLinePanel.InvalidateVisual();
            timeLinePanel.Seek((int)mItem.StartTime, true);
            // The entry for the old speed is deleted when its ratio was 1, and otherwise written
            // from the ratio srcSpeedValue.
            if (srcSpeedValue == 1)
            {
                commandModel = speedUpdate.GetDeleteCommand(mItem);
            }
            else
            {
                // The adjustment of elongation
                commandModel = speedUpdate.GetAddCommand(mItem, srcSpeedValue);
            }

            if (commandModel != null && textSpeedCommand.UpdateCommand.Count > 0)
            {
                foreach (var cModel in textSpeedCommand.UpdateCommand)
                {
                    commandModel.Add(cModel.JsonContentList);
                }
            }
            // The video panel updates made during Execute are reversed before the panel's start
            // times are recomputed.
            if (videoCommand != null)
            {
                videoCommand.UnExecute();
            }
            timeLinePanel.GetVideoPanel().UpdateAllStartTime();

            if (commandModel != null)
            {
                double time = mItem.StartTime + mItem.Duration - 1;
                TextUpdate textUpdate = new TextUpdate(parentPanel.GetTimeLinePanel());
                CommandModel updateCommand = textUpdate.UpdateTextAndAnimation(time);
                if (updateCommand != null && updateCommand.JsonContentList.Count > 0)
                {
                    commandModel.Add(updateCommand.JsonContentList);
                }

                CommandFactory.Instance.AddCommand(commandModel);
            }
        }
    }
}
