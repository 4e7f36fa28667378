namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions {
    using SelneTro.StoryTimeline.TimeLine.Media;
    using SelneTro.StoryTimeline.TimeLine.Text;
    using SelneTro.StoryTimeline.Unitity;
    using SelneTro.StoryTimeline.UndoRedo;

    /// <summary>
    /// 分割
    /// </summary>
    public class VideoSplitCommand : IExecuteCommand {
        /// <summary>
        /// parentPanel
        /// </summary>
        private TimeLineItemPanel parentPanel = null;
        /// <summary>
        /// itemControl
        /// </summary>
        private TimeLineItemControl itemControl = null;
        /// <summary>
        /// currentTime
        /// </summary>
        private double currentTime = 0;
        /// <summary>
        /// outTime
        /// </summary>
        private int outTime = 0;
        /// <summary>
        /// newItem
        /// </summary>
        private TimeLineItemControl newItem = null;
        /// <summary>
        /// 分割器
        /// </summary>
        private ISplit splitUnitity = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoSplitCommand"/> class.
        /// </summary>
        /// <param name="parentPanel">parentPanel</param>
        /// <param name="itemControl">itemControl</param>
        /// <param name="currentTime">currentTime</param>
        public VideoSplitCommand(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl, double currentTime) {
            this.parentPanel = parentPanel;
            this.itemControl = itemControl;
            this.currentTime = currentTime;
            // Not used by Execute or UnExecute here; it holds the split offset within the clip,
            // minus one frame.
            this.outTime = (int)(currentTime - itemControl.StartTime - 1);

            splitUnitity = new VideoSplit();
        }

        /// <summary>
        /// 执行命令.
        /// </summary>
        public void Execute() {
            // The first run creates the second half. Redo reuses that same control so that later
            // commands referring to it stay valid.
            if (this.newItem == null) {
                this.newItem = this.splitUnitity.Split(this.itemControl, this.currentTime);
            }
            else {
                this.splitUnitity.Split(this.itemControl, this.newItem, this.currentTime);
            }
        }

        /// <summary>
        /// unexceute
        /// </summary>
        public void UnExecute() {
            if (this.newItem != null) {
                // Merges the halves back; if Execute never produced a new item, there is nothing
                // to undo.
                this.splitUnitity.Merge(this.itemControl, this.newItem);
            }
        }
    }
}
