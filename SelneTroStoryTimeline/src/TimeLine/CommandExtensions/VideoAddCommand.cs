namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions {
    using Models;
    using SelneTro.StoryTimeline.TimeLine.Unitity;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 添加
    /// </summary>
    internal class VideoAddCommand : AddCommandBase {
        /// <summary>
        /// unitity
        /// </summary>
        private VideoUnitity unitity = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoAddCommand"/> class.
        /// </summary>
        /// <param name="parentPanel">parentPanel</param>
        /// <param name="modelList">modelList</param>
        /// <param name="index">index</param>
        public VideoAddCommand(TimeLineItemPanel parentPanel, List<MaterialModel> modelList, int index) : base(parentPanel, modelList, index) {
            this.unitity = new VideoUnitity(parentPanel);
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="modelList">modelList</param>
        /// <param name="index">index</param>
        /// <returns>List《TimeLineItemControl》</returns>
        protected override List<TimeLineItemControl> Execute(List<MaterialModel> modelList, int index) {
            // The created controls are returned so that redo and undo act on the same instances
            // rather than on fresh ones.
            return this.unitity.AddVideoList(modelList, index).ToList();
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="itemList">itemList</param>
        /// <param name="index">index</param>
        protected override void Execute(List<TimeLineItemControl> itemList, int index) {
            // Redo path: the existing controls are inserted again at the original index.
            this.unitity.AddVideoList(itemList, index);
        }

        /// <summary>
        /// unexecute
        /// </summary>
        /// <param name="itemList">itemList</param>
        protected override void UnExecute(List<TimeLineItemControl> itemList) {
            this.unitity.DeleteVideoList(itemList);
        }
    }
}
