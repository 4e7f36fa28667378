/*
 * Separates the audio of one media item as an undoable command. MediaUnitity detaches the audio,
 * and an AddMediaVideoCommand places a secondary video on the back video panel, built from the
 * material model MediaUnitity derives for the item. The add command is created once in the
 * constructor, so every Execute and UnExecute replays the same command.
 */
using SelneTro.Bll.Services;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// 媒体分离声音的命令
    /// </summary>
    public class MediaSeparationCommand : IExecuteCommand
    {
        /// <summary>
        /// 时间轴面板
        /// </summary>
        protected TimeLinePanel timeLinePanel;

        /// <summary>
        /// 父级元素
        /// </summary>
        protected TimeLineItemPanel timeLineItemPanel;

        /// <summary>
        /// 相关操作
        /// </summary>
        protected OptManager operatorManage;

        /// <summary>
        /// 分割的项目
        /// </summary>
        private MediaItem mItem;

        /// <summary>
        /// 媒体位置
        /// </summary>
        private int index;

        /// <summary>
        /// 媒体素材模型
        /// </summary>
        private MaterialModel materialModel;

        /// <summary>
        /// 媒体操作工具
        /// </summary>
        private MediaUnitity unitity;

        /// <summary>
        /// 新建副视频命令
        /// </summary>
        private AddMediaVideoCommand mediaVideoCommand;

        public MediaSeparationCommand(TimeLineItemPanel parentPanel, MediaItem mItem)
        {
            timeLineItemPanel = parentPanel;
            this.mItem = mItem;

            this.index = parentPanel.Children.IndexOf(mItem);

            timeLinePanel = timeLineItemPanel.GetTimeLinePanel();
            operatorManage = timeLinePanel.Operator;
            unitity = new MediaUnitity(timeLinePanel);

            // The material model is read once, before any separation, and reused for every redo.
            materialModel = unitity.GetMediaVideoMaterialModel(this.mItem);

            // 实例化副视频添加命令
            mediaVideoCommand = new AddMediaVideoCommand(timeLinePanel.GetBackVideoPanel(), materialModel, this.mItem);
        }

        public void Execute()
        {
            // 分割视频对应的音频
            unitity.Separation(mItem);
            // 新建副视频
            mediaVideoCommand.Execute();
        }

        /// <summary>
        /// Undo restores the audio first and then removes the secondary video, the same order as
        /// Execute rather than its reverse.
        /// </summary>
        public void UnExecute()
        {
            // 恢复视频对应的音频
            unitity.UnSeparation(mItem);
            // 将副视频删除
            mediaVideoCommand.UnExecute();
        }
    }
}
