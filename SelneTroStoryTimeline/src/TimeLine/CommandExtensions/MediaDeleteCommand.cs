/*
 * Deletes media items from a timeline panel and undoes the deletion, keeping transitions,
 * pan-and-zoom effects, the video panel and text timing in step. The effect and pan-and-zoom batch
 * controls capture each item's effects in the constructor, before anything is removed. Execute
 * deletes those effects, then the media, then records the video and text update commands it
 * triggers. UnExecuteList re-adds the media as a batch, re-adds the effects against the returned
 * task, and then reverses the recorded commands.
 */
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.TimeLine.Unitity;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.Unitity.Text;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// 媒体删除命令
    /// </summary>
    internal class MediaDeleteCommand : DeleteCommandBase
    {
        /// <summary>
        /// 视频数据的命令，若存在，在撤销删除时，需要禁用
        /// </summary>
        private IExecuteCommand videoCommand;

        /// <summary>
        /// 特效删除相关类
        /// </summary>
        private EffectBatchDeleteControl effectDeleteCommand;

        /// <summary>
        /// 运镜删除相关类
        /// </summary>
        private PanAndZoomBatchDeleteControl panAndZoomDeleteCommand;

        /// <summary>
        /// 年表文本更新命令，在撤销按钮时存在，在执行时为空
        /// </summary>
        private List<IExecuteCommand> trimTextList;

        public MediaDeleteCommand(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList) : base(parentPanel, itemList)
        {
            // Built here, while every item still carries its clip content, so the effects can be
            // restored later.
            effectDeleteCommand = new EffectBatchDeleteControl(parentPanel, itemList);
            panAndZoomDeleteCommand = new PanAndZoomBatchDeleteControl(parentPanel, itemList);
        }

        protected override void UnExecuteList(Dictionary<int, TimeLineItemControl> itemsDictionary)
        {
            MediaUnitity unitity = new MediaUnitity(timeLinePanel);
            var task = unitity.AddMediaItemBatch(itemsDictionary);

            // The task from re-adding the media is passed on so the effects are added against it.
            effectDeleteCommand.AddBatch(task);
            panAndZoomDeleteCommand.AddBatch(task);
            // 若当前有分年表导致的年表文本更新的命令，则先撤销命令
            if (trimTextList != null)
            {
                foreach (var item in trimTextList)
                {
                    item.UnExecute();
                }
                // Cleared after undoing so the same text commands are not undone twice.
                trimTextList = null;
            }

            // 更新全局文本的持续时间和文本动画
            TextUpdate textUpdate = new TextUpdate(timeLinePanel);
            textUpdate.UpdateTextAndAnimation();

            MediaVideoUnitity mvUnitiy = new MediaVideoUnitity(timeLinePanel);
            mvUnitiy.UpdateVideo();

            // 若当前存在视频命令，则撤销视频命令
            if (videoCommand != null)
            {
                videoCommand.UnExecute();
                videoCommand = null;
            }
        }

        /// <summary>
        /// Does nothing; all restoring is done in UnExecuteList.
        /// </summary>
        protected override void UnExecute(TimeLineItemControl item, int index)
        {
        }

        protected override void Execute(List<TimeLineItemControl> itemList)
        {
            //首先删除视频特效
            effectDeleteCommand.DeleteBatch();
            // Effects are removed while the media items are still on the panel.
            panAndZoomDeleteCommand.DeleteBatch();
            //删除媒体项目
            MediaUnitity unitity = new MediaUnitity(timeLinePanel);
            unitity.DeleteMediaList(itemList);
            // 同步更新视频信息
            var list = timeLinePanel.GetVideoPanel().UpdateVideo();
            if (list != null && list.Count > 0)
            {
                // The video updates triggered by the deletion are wrapped in one command so undo
                // can reverse them together.
                videoCommand = new MultCommand(list);
            }
            // 同步更新全局文本的持续时间、文本动画
            trimTextList = TextRuleUtil.GetTextUpdateCommand(timeLinePanel, null);
        }
    }
}
