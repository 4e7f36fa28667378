namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions {
    using SelneTro.StoryTimeline.TimeLine.Unitity;
    using System.Collections.Generic;

    /// <summary>
    /// VideoDeleteCommand
    /// </summary>
    internal class VideoDeleteCommand : DeleteCommandBase {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDeleteCommand"/> class.
        /// </summary>
        /// <param name="parentPanel">parentPanel</param>
        /// <param name="itemList">itemList</param>
        public VideoDeleteCommand(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList) : base(parentPanel, itemList) {
        }

        /// <summary>
        /// unexecute
        /// </summary>
        /// <param name="item">item</param>
        /// <param name="index">index</param>
        protected override void UnExecute(TimeLineItemControl item, int index) {
            // The insertion index is taken again from the item's start time, since other edits may
            // have shifted positions since the delete.
            int realIndex = this.parentPanel.GetIndexByTime((int)item.StartTime);
            var unitity = new VideoUnitity(this.parentPanel);
            unitity.AddVideoList(new List<TimeLineItemControl>() { item }, realIndex);
        }

        /// <summary>
        /// execute
        /// </summary>
        /// <param name="itemList">itemList</param>
        protected override void Execute(List<TimeLineItemControl> itemList) {
            var unitity = new VideoUnitity(this.parentPanel);
            unitity.DeleteVideoList(itemList);
        }
    }
}
