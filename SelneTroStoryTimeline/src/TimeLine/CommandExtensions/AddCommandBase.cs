using SelneTro.Bll.Services;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.UndoRedo;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    /// <summary>
    /// 添加命令基类
    /// </summary>
    internal abstract class AddCommandBase : IExecuteCommand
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
        /// 媒体模型的列表
        /// </summary>
        private List<MaterialModel> modelList;

        /// <summary>
        /// 添加的列表
        /// </summary>
        private List<TimeLineItemControl> itemList;

        /// <summary>
        /// 添加的索引
        /// </summary>
        private int index;

        /// <summary>
        /// 在父级容器中添加
        /// </summary>
        /// <param name="modelList">媒体模型的列表</param>
        /// <param name="index">需要插入的位置相对于 TimeLineItemPanel</param>
        protected abstract List<TimeLineItemControl> Execute(List<MaterialModel> modelList, int index);

        /// <summary>
        /// 恢复删除
        /// </summary>
        /// <param name="itemList">删除的列表</param>
        /// <param name="index">需要插入的位置相对于 TimeLineItemPanel</param>
        protected abstract void Execute(List<TimeLineItemControl> itemList, int index);

        /// <summary>
        /// 删除列表
        /// </summary>
        /// <param name="itemList">列表</param>
        protected abstract void UnExecute(List<TimeLineItemControl> itemList);

        /// <summary>
        /// 媒体添加命令基类
        /// </summary>
        /// <param name="parentPanel">父级面板</param>
        /// <param name="modelList">需要添加的Model集合</param>
        /// <param name="index">需要插入的位置相对于 TimeLineItemPanel</param>
        public AddCommandBase(TimeLineItemPanel parentPanel, List<MaterialModel> modelList, int index)
        {
            timeLineItemPanel = parentPanel;
            this.modelList = modelList;
            this.index = index;

            timeLinePanel = timeLineItemPanel.GetTimeLinePanel();
            operatorManage = timeLinePanel.Operator;
        }

        /// <summary>
        /// The first Execute creates the items from the models and keeps them; every redo after
        /// that re-adds those same items at the same index.
        /// </summary>
        public void Execute()
        {
            if (itemList == null)
            {
                itemList = Execute(modelList, index);
            }
            else
            {
                Execute(itemList, index);
            }
        }

        public void UnExecute()
        {
            // Undo before the first Execute, or after an add that produced nothing, does nothing.
            if (itemList != null && itemList.Count > 0)
            {
                UnExecute(itemList);
            }
        }
    }
}
