/*
 * Changes the playback speed of one video item as an undoable command. The constructor measures
 * the clip's length at normal, old and new speed. From these it derives speed factors as length
 * ratios, snapshots the item's ticks and maximum, and logs a fast or slow speed operation. Execute
 * rescales the ticks and rejects durations out of range. It then updates the view model and the
 * clip's In and Out, refreshes and seeks the panel, and queues an add or delete speed command
 * through the CommandFactory singleton. UnExecute restores the snapshot and queues the command
 * that matches the old speed.
 */
namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions {
    using SelneTro.Bll.Services;
    using SelneTro.Common.Base;
    using SelneTro.StoryTimeline.Manage;
    using SelneTro.StoryTimeline.TimeLine.Unitity;
    using SelneTro.StoryTimeline.TimeLine.Video;
    using SelneTro.StoryTimeline.Unitity.Speed;
    using SelneTro.StoryTimeline.UndoRedo;
    using SelneTro.Models;
    using SelneTro.Models.JsonModels;
    using System;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// Video变速命令.
    /// </summary>
    public class VideoSpeedCommand : IExecuteCommand {
        /// <summary>
        /// timeline item panel
        /// </summary>
        private TimeLineItemPanel parentPanel = null;
        /// <summary>
        /// video item
        /// </summary>
        private VideoItem vItem = null;
        /// <summary>
        /// 原速度参数.
        /// </summary>
        private string srcSpeedParam = string.Empty;
        /// <summary>
        /// 变速参数.
        /// </summary>
        private string newSpeedParam = string.Empty;
        /// <summary>
        /// 原速度.
        /// </summary>
        private double srcSpeedValue = 1;
        /// <summary>
        /// 速度.
        /// </summary>
        private double speedValue = 1;
        /// <summary>
        /// 新速度.
        /// </summary>
        private double newSpeedValue = 1;
        /// <summary>
        /// 原开始时间.
        /// </summary>
        private double srcStartTick;
        /// <summary>
        /// 原结束时间.
        /// </summary>
        private double srcEndTick;
        /// <summary>
        /// 原最大时长.
        /// </summary>
        private double srcMaximum;
        /// <summary>
        /// 最大时长
        /// </summary>
        private double maxTime;
        /// <summary>
        /// 新长度.
        /// </summary>
        private int newLength = 0;

        /// <summary>
        /// Gets a value indicating whether is success.
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoSpeedCommand"/> class.
        /// </summary>
        /// <param name="parentPanel">parentPanel</param>
        /// <param name="vItem">item</param>
        /// <param name="param">param</param>
        public VideoSpeedCommand(TimeLineItemPanel parentPanel, TimeLineItemControl vItem, object param) {
            this.parentPanel = parentPanel;
            this.vItem = vItem as VideoItem;
            var vm = this.vItem.DataContext as VideoViewModel;
            // The item is expected to be a VideoItem with a VideoViewModel DataContext and an
            // AudioClipContent Tag; all three are used without checks here.
            var c = (this.vItem.Tag as AudioClipContent).ClipData;
            var length = c.GetPropertyLength(true);

            this.srcSpeedParam = vm.SpeedValue;
            this.newSpeedParam = param.ToString();

            // A parsed speed of 0 or 1 means normal speed. Otherwise the factor is full length
            // over sped length: 1000 over 500 gives 2.00.
            var v = this.srcSpeedParam.GetUpdateSpeed();
            if (v == 0 || v == 1) {
                this.srcSpeedValue = 1;
            }
            else {
                var spedLength = c.GetSpeedPropertyLength(v, true);

                var sv = (double)length / spedLength;
                this.srcSpeedValue = Math.Round(sv, 2);
            }
            // speedValue keeps the parsed parameter for GetAddCommand, while newSpeedValue is the
            // measured length ratio.
            this.speedValue = this.newSpeedParam.GetUpdateSpeed();

            this.srcStartTick = this.vItem.StartTick;
            this.srcEndTick = this.vItem.EndTick;
            this.srcMaximum = this.vItem.Maximum;
            this.maxTime = this.parentPanel.GetTimeLinePanel().GetMaxTime();
            this.newLength = c.GetSpeedPropertyLength(this.speedValue, true);
            // Rounded to four places. For example, length 1000 and new length 400 give 2.5.
            var nsValue = (double)length / this.newLength;
            this.newSpeedValue = Math.Round(nsValue, 4);

            // Any factor other than 1 is logged: above 1 as fast speed, below 1 as slow speed.
            if (this.newSpeedValue != 1) {
                var fileName = Path.GetFileName(c.RawModel.SourceFileAddress);
                SingletonBase<UserOperateDataService>
                    .Instance
                    .GeneralOperate(this.newSpeedValue > 1 ? "fast speed" : "slow speed"
                                    , "Music Speed(" + this.newSpeedParam + "):" + fileName, false);
            }
        }

        /// <summary>
        /// Execute.
        /// </summary>
        public void Execute() {
            TimeLinePanel timeLinePanel = this.parentPanel.GetTimeLinePanel();
            var vUnitity = new VideoSpeedUpdate();
            CommandModel commond = null;

            // When the factor does not change, nothing happens and IsSuccess stays false.
            if (this.srcSpeedValue == this.newSpeedValue) {
                return;
            }

            var vm = this.vItem.DataContext as VideoViewModel;
            // Ticks are first scaled back to source time with the old factor, then divided by the
            // new one. For example, start 100 and end 300 at factor 2 with new factor 4: start
            // 200, duration (600-200)/4 = 100.
            var newStartTick = srcStartTick * this.srcSpeedValue;
            var newDuration = this.srcEndTick * this.srcSpeedValue - newStartTick;
            newDuration /= this.newSpeedValue;
            // A result longer than the timeline maximum or shorter than one minimum frame leaves
            // the item untouched and IsSuccess false.
            if (newDuration > maxTime || newDuration < TimeConverter.GetMinFPS()) {
                this.IsSuccess = false;
                return;
            }
            if (vm != null) {
                // A factor of 1 clears the stored speed text; any other factor stores the
                // requested parameter.
                vm.SpeedValue = this.newSpeedValue == 1 ? string.Empty : this.newSpeedParam;
                vm.SourceSpeed = this.newSpeedValue;
            }

            // The start tick is also divided by the new factor, so the start and end stay in the
            // same time scale.
            var startTick = newStartTick / this.newSpeedValue;
            this.vItem.StartTick = startTick;
            this.vItem.EndTick = newDuration + this.vItem.StartTick;
            // Duration is derived only after both ticks are set.
            this.vItem.Duration = this.vItem.EndTick - this.vItem.StartTick;

            // In and Out must be recomputed after the ticks, because they are derived from
            // StartTick and the new tick span.
            this.UdpateAudioClipContent(this.srcSpeedValue, this.newSpeedValue);

            this.parentPanel.UpdateAllStartTime();
            timeLinePanel.InvalidateVisual();
            timeLinePanel.Seek((int)this.vItem.StartTime, true);

            
            // Returning to normal speed removes the speed command; any other factor adds one with
            // the parsed speed.
            if (this.newSpeedValue == 1) {
                // 还原
                commond = vUnitity.GetDeleteCommand(this.vItem);
            }
            else {
                commond = vUnitity.GetAddCommand(this.vItem, this.speedValue);
            }
            if (commond != null) {
                SingletonBase<CommandFactory>.Instance.AddCommand(commond);
                // Success is reported only when a speed command was produced and queued.
                this.IsSuccess = true;
            }
        }

        /// <summary>
        /// 更新AudioClip.
        /// </summary>
        /// <param name="speedValue">old</param>
        /// <param name="newSpeedValue">new</param>
        private void UdpateAudioClipContent(double speedValue, double newSpeedValue) {
            var audioContent = this.vItem.Tag as AudioClipContent;
            if (audioContent != null) {
                // In is the raw In divided by the factor, plus the start tick. Out covers the tick
                // span: raw In 400, factor 2 and start tick 50 give In 250; a span of 100 gives
                // Out 349.
                var inValue = (int)(audioContent.ClipData.RawModel.In / newSpeedValue + vItem.StartTick);
                var oldValue = this.vItem.EndTick - this.vItem.StartTick;
                var outValue = inValue + (int)(oldValue - 1);

                audioContent.ClipData.In = inValue.ToString();
                audioContent.ClipData.Out = outValue.ToString();
            }
        }

        /// <summary>
        /// 取消变速.
        /// </summary>
        public void UnExecute() {
            TimeLinePanel timeLinePanel = this.parentPanel.GetTimeLinePanel();
            var vUnitity = new VideoSpeedUpdate();
            CommandModel commond = null;

            // Undo is skipped under the same no-change condition that Execute checks.
            if (this.srcSpeedValue == this.newSpeedValue) {
                return;
            }

            var vm = this.vItem.DataContext as VideoViewModel;
            if (vm != null) {
                vm.SpeedValue = this.srcSpeedParam;
                vm.SourceSpeed = this.srcSpeedValue;
            }

            // The item goes back to its snapshot values, including Maximum, rather than having the
            // scaling reversed.
            this.vItem.StartTick = this.srcStartTick;
            this.vItem.EndTick = this.srcEndTick;
            this.vItem.Duration = this.vItem.EndTick - this.vItem.StartTick;
            this.vItem.Maximum = this.srcMaximum;

            // In and Out are recomputed against the restored ticks, using the old factor.
            this.UdpateAudioClipContent(this.newSpeedValue, this.srcSpeedValue);

            this.parentPanel.UpdateAllStartTime();
            timeLinePanel.InvalidateVisual();
            timeLinePanel.Seek((int)this.vItem.StartTime, true);

            // A normal old speed removes the speed command; otherwise one is added with the old
            // factor.
            if (this.srcSpeedValue == 1) {
                commond = vUnitity.GetDeleteCommand(this.vItem);
            }
            else {
                commond = vUnitity.GetAddCommand(this.vItem, this.srcSpeedValue);
            }
            if (commond != null) {
                SingletonBase<CommandFactory>.Instance.AddCommand(commond);
            }
        }
    }
}
