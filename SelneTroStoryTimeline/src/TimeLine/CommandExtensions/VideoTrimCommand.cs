/*
 * Trims one edge of a timeline item as an undoable command built on TrimCommandBase. The
 * constructor sets realChanged in one of two ways: it converts a position offset through
 * GetChangedTime, or it takes the value as time. When a time value extends the right edge,
 * CheckDuration limits it. Execute passes realChanged to the trimmer by reference, queues any
 * command model, and returns the amount the trimmer leaves. UnExecute trims by the negated
 * realChanged.
 */
namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions {
    using SelneTro.StoryTimeline.Manage;
    using SelneTro.StoryTimeline.TimeLine.Video;
    using SelneTro.StoryTimeline.Unitity;
    using SelneTro.StoryTimeline.Unitity.Speed;
    using System.Windows;
    using Common.Base;

    /// <summary>
    /// 裁剪.
    /// </summary>
    public class VideoTrimCommand : TrimCommandBase {
        /// <summary>
        /// 裁剪功能.
        /// </summary>
        private ITrim trimUnitity;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoTrimCommand"/> class.
        /// </summary>
        /// <param name="timeLinePanel">timeline panel</param>
        /// <param name="itemControl">item</param>
        /// <param name="alignment">对齐方式</param>
        /// <param name="changed">changed</param>
        /// <param name="isTime">是否时间.</param>
        public VideoTrimCommand(TimeLinePanel timeLinePanel, TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed, bool isTime = false)
           : base(timeLinePanel, itemControl, alignment, changed) {
            // The trimmer always works in time mode, whichever branch sets realChanged.
            this.trimUnitity = new VideoTrim() { IsTime = true };
            if (!isTime) {
                this.realChanged = itemControl.GetChangedTime(alignment, changed);
            }
            else {
                this.realChanged = changed;

                if (alignment == HorizontalAlignment.Right
                    && changed > 0) {
                    this.CheckDuration(itemControl, alignment, changed);
                }
            }
        }

        /// <summary>
        /// Caps how far the right edge may grow, working in source length, meaning duration times
        /// speed. The cap is Maximum, lowered to the room left before the timeline's maximum. For
        /// example: duration 100, speed 2, change 60, cap 250. Then 260 exceeds 250, so the allowed
        /// change is (250 - 200) / 2 = 25. Below the cap it is simply change / speed. The result is
        /// never negative.
        /// </summary>
        private void CheckDuration(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed) {
            var vm = itemControl.DataContext as VideoViewModel;
            if (vm == null) {
                return;
            }

            double speed = 1;
            if (!string.IsNullOrEmpty(vm.SpeedValue)) {
                speed = vm.SpeedValue.GetUpdateSpeed();
            }
            // A zero parse result is treated as normal speed, which also avoids dividing by zero
            // below.
            if (speed == 0) {
                speed = 1;
            }

            var maxTime = this.timeLinePanel.GetMaxTime();
            var curDuration = itemControl.Duration * speed + changed;
            var allowedChange = changed / speed;
            var max = itemControl.Maximum;
            if (max > maxTime - itemControl.StartTime) {
                max = maxTime - itemControl.StartTime;
            }
            if (curDuration >= max) {
                var newDuration = itemControl.Duration * speed;
                allowedChange = (max - newDuration) / speed;
                allowedChange = System.Math.Max(0, allowedChange);
            }

            this.realChanged = allowedChange;
        }

        /// <summary>
        /// 执行命令.
        /// </summary>
        /// <param name="itemControl">item</param>
        /// <param name="alignment">alignment</param>
        /// <param name="changed">changed</param>
        /// <returns>double</returns>
        protected override double Execute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed) {
            // A copy is passed by reference so the trimmer can reduce it without touching
            // realChanged.
            double ret = this.realChanged;
            var model = this.trimUnitity.Trim(itemControl, alignment, ref ret);
            if (model != null) {
                SingletonBase<CommandFactory>.Instance.AddCommand(model);
            }

            // Returns the amount the trimmer actually applied.
            return ret;
        }

        /// <summary>
        /// unexecute.
        /// </summary>
        /// <param name="itemControl">item</param>
        /// <param name="alignment">alignment</param>
        /// <param name="changed">changed</param>
        protected override void UnExecute(TimeLineItemControl itemControl, HorizontalAlignment alignment, double changed) {
            // Undo reverses realChanged itself, not the amount Execute returned.
            double ret = -this.realChanged;
            var model = this.trimUnitity.Trim(itemControl, alignment, ref ret);
            if (model != null) {
                SingletonBase<CommandFactory>.Instance.AddCommand(model);
            }
        }
    }
}
