/*
 * Moves one timeline item to a new start time as an undoable command. The constructor turns the
 * item's left position plus the offset into a time through the timeline panel and saves the old
 * start time. It disallows the move when the target lies within one minimum frame of the
 * timeline's maximum. Execute and UnExecute set the new or saved start time, run the mover, queue
 * any resulting command model through the CommandFactory singleton, and refresh the panel's start
 * times. When IsMove is false, both do nothing.
 */
namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions {
    using SelneTro.StoryTimeline.Manage;
    using SelneTro.StoryTimeline.Unitity;
    using SelneTro.StoryTimeline.UndoRedo;
    using Common.Base;

    /// <summary>
    /// 视频移动命令。
    /// </summary>
    public class VideoMoveCommand : IExecuteCommand {
        /// <summary>
        /// TimeLinePanel
        /// </summary>
        private TimeLinePanel timeLinePanel = null;
        /// <summary>
        /// parentPanel 
        /// </summary>
        private TimeLineItemPanel parentPanel;
        /// <summary>
        /// itemControl。
        /// </summary>
        private TimeLineItemControl itemControl;
        /// <summary>
        /// startTime。
        /// </summary>
        private double startTime;
        /// <summary>
        /// changed。
        /// </summary>
        private double moveTime;
        /// <summary>
        /// 移动执行者
        /// </summary>
        private IMove moveUnitity = null;

        /// <summary>
        /// Gets a value indicating whether is Move
        /// </summary>
        public bool IsMove { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoMoveCommand"/> class.
        /// </summary>
        /// <param name="parentPanel">panel</param>
        /// <param name="itemControl">item</param>
        /// <param name="changed">changed</param>
        public VideoMoveCommand(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, double changed) {
            this.parentPanel = parentPanel;
            this.itemControl = itemControl;
            this.timeLinePanel = parentPanel.GetTimeLinePanel();

            // The offset is added to the item's Left position, and CalcuateStartTime writes the
            // matching time into tmpTime.
            var startLeft = this.itemControl.Left + changed;
            double tmpTime = 0;
            this.timeLinePanel.CalcuateStartTime(startLeft, ref tmpTime);
            var maxTime = this.timeLinePanel.GetMaxTime();

            IsMove = true;
            // For example, with a maximum of 1000 and a minimum frame of 40, any target above 960
            // is refused.
            if (tmpTime > maxTime - TimeConverter.GetMinFPS()) {
                IsMove = false;
            }
            this.moveTime = tmpTime;
            // Saved before any change so that UnExecute can put the item back.
            this.startTime = this.itemControl.StartTime;

            this.moveUnitity = new VideoMove();
        }

        /// <summary>
        /// 执行命令。
        /// </summary>
        public void Execute() {
            // 左，上移动
            // 右，下移动
            if (this.IsMove) {
                this.itemControl.StartTime = moveTime;
                // A null model means nothing is queued.
                var model = this.moveUnitity.Move(this.itemControl);
                if (model != null) {
                    SingletonBase<CommandFactory>.Instance.AddCommand(model);
                }
                this.parentPanel.UpdateAllStartTime();
            }
        }

        /// <summary>
        /// 取消命令。
        /// </summary>
        public void UnExecute() {
            if (this.IsMove) {
                // Undo applies the saved start time through the same mover path as Execute.
                this.itemControl.StartTime = this.startTime;
                var model = this.moveUnitity.Move(this.itemControl);
                if (model != null) {
                    SingletonBase<CommandFactory>.Instance.AddCommand(model);
                }

                this.parentPanel.UpdateAllStartTime();
            }
        }
    }
}
