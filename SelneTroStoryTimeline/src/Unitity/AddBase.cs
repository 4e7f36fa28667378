/*
 * Abstract base for adding material to a timeline: a subclass turns a MaterialModel into typed
 * content, builds the history command for it and builds the on-screen item control. The
 * single-item path creates the content, asks for its command, creates the control and seeks the
 * timeline to the control's start. The public Add overloads differ in whether they close the
 * editor first and register the command with the CommandFactory singleton, or hand the command
 * back to the caller. Other overloads only build commands for controls that already exist,
 * optionally merging several into one batch command.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline.Unitity
{
    /// <summary>
    /// 元素添加通用类
    /// </summary>
    public abstract class AddBase<T> : UnitityLog, IAdd where T : ContentBase
    {
        #region Protected Variables

        /// <summary>
        /// Panel the new items belong to; the single-item add path calls GetTimeLinePanel on it, so
        /// it must be non-null there.
        /// </summary>
        protected TimeLineItemPanel parentPanel;
        /// <summary>
        /// Operation manager taken from the owning timeline panel; it stays null when the
        /// constructor gets no panel.
        /// </summary>
        protected OptManager operatorManage;

        #endregion Protected Variables

        public AddBase(TimeLineItemPanel parentPanel)
        {
            this.parentPanel = parentPanel;
            if (parentPanel != null)
            {
                this.operatorManage = parentPanel.GetTimeLinePanel().Operator;
            }
        }

        /// <summary>
        /// 添加直接执行的通用方法
        /// </summary>
        /// <param name="time">应该执行的时间</param>
        /// <param name="data">数据内容</param>
        /// <returns></returns>
        private TimeLineItemControl AddItem(MaterialModel data, int time, int duration, out CommandModel model)
        {
            // When the subclass yields no content nothing else runs and the out command is null,
            // which makes callers skip registration.
            var content = CreateContent(data, time, duration);
            model = null;
            if (content == null)
            {
                return null;
            }

            Log(LogType.Debug, $"start execute add material [type:{data._Type.ToString()},displayname:{data.DisplayName}].");
            // The command is built from the content before the control is created, so it exists
            // even if control creation returns null.
            model = GetAddCommand(content);
            var itemControl = CreateTimeLineItemControl(content, time);
            if (itemControl != null)
            {
                // Moves the timeline playhead to the new item's start time only when a control was
                // created.
                parentPanel.GetTimeLinePanel().Seek((int)itemControl.StartTime, true);
            }
            Log(LogType.Debug, $"end execute add material [type:{data._Type.ToString()},displayname:{data.DisplayName}].");

            return itemControl;
        }

        public TimeLineItemControl Add(MaterialModel data, int time)
        {
            // Duration defaults to the material's own FpsLength.
            return Add(data, time, data.FpsLength);
        }

        public TimeLineItemControl Add(MaterialModel data, int time, int duration)
        {
            CommandModel model = null;

            // The CloseEdit message is sent before anything is added.
            MessengerHelper.Send(TimeLineTokenType.CloseEdit, false);

            var item = AddItem(data, time, duration, out model);
            if (model != null)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(model);
            }

            return item;
        }

        public TimeLineItemControl Add(MaterialModel data, int time, out CommandModel model)
        {
            // Neither sends CloseEdit nor registers the command; the caller receives it through
            // model and decides what to do with it.
            return AddItem(data, time, data.FpsLength, out model);
        }

        /// <summary>
        /// 添加new直接执行的通用方法
        /// </summary>
        /// <param name="data">数据内容集合</param>
        /// <param name="time">应该执行的时间</param>
        /// <returns></returns>
        public List<TimeLineItemControl> Add(List<MaterialModel> dataList, int time)
        {
            //1.生成内容数据
            var list = CreateContentList(dataList, time);
            //2.生成指令
            if (list != null && list.Count > 0)
            {
                // Each content item gets its own registered command rather than one combined
                // command.
                foreach (var content in list)
                {
                    var command = GetAddCommand(content);
                    if (command != null)
                    {
                        SingletonBase<CommandFactory>.Instance.AddCommand(command);
                    }
                }
            }
            //3.创建itemControl
            return CreateTimeLineItemControl(list, time);
        }

        /// <summary>
        /// 批量生成内容数据
        /// </summary>
        protected virtual List<T> CreateContentList(List<MaterialModel> dataList, int time)
        {
            // The default produces no content, so the batch Add registers nothing unless a
            // subclass overrides this.
            return null;
        }

        /// <summary>
        /// 批量创建添加control
        /// </summary>
        protected virtual List<TimeLineItemControl> CreateTimeLineItemControl<T>(List<T> contentList, int time)
        {
            return null;
        }

        /// <summary>
        /// 添加操作control到容器
        /// </summary>
        /// <param name="parentPanel">容器</param>
        /// <param name="itemControl">操作control</param>
        /// <param name="index">应插入的位置</param>
        /// <returns></returns>
        public CommandModel Add(TimeLineItemPanel panel, TimeLineItemControl itemControl, int index)
        {
            // Only builds the command for an existing control; it is not registered here.
            return GetAddCommand(panel, itemControl, index);
        }

        /// <summary>
        /// 添加操作control到容器
        /// </summary>
        /// <param name="itemList">item集合</param>
        /// <returns></returns>
        public CommandModel Add(List<System.Tuple<TimeLineItemPanel, int, TimeLineItemControl>> itemList, bool isBatch)
        {
            var commandModel = new CommandModel();
            commandModel.IsBatchAdd = isBatch;
            // Tuple fields are read as Item1 panel, Item2 index, Item3 control. Entries whose
            // command is null are skipped, and the combined model is returned unregistered even
            // when it ends up empty.
            foreach (var item in itemList)
            {
                //记录指令操作
                var comModel = GetAddCommand(item.Item1, item.Item3, item.Item2);
                if (comModel != null)
                {
                    commandModel.Add(comModel.JsonContentList);
                }
            }

            return commandModel;
        }

        /// <summary>
        /// 生成操作指令
        /// </summary>
        /// <param name="content">指令基础信息</param>
        /// <returns></returns>
        protected abstract CommandModel GetAddCommand(T content);

        /// <summary>
        /// 创建数据内容
        /// </summary>
        /// <param name="data">数据源</param>
        /// <param name="time">应该执行的时间</param>
        /// <param name="duration">如果为拍摄默认为默认时长，其他为对应素材时长</param>
        /// <returns></returns>
        protected abstract T CreateContent(MaterialModel data, int time, int duration);

        /// <summary>
        /// 创建规范元素对象
        /// </summary>
        /// <param name="content">数据内容</param>
        /// <param name="time">应该执行的时间</param>
        /// <returns></returns>
        protected abstract TimeLineItemControl CreateTimeLineItemControl(T content, int time);

        /// <summary>
        /// 生成操作指令视图
        /// </summary>
        /// <param name="panel">操作容器</param>
        /// <param name="itemControl">操作视图</param>
        /// <param name="index">insert位置</param>
        /// <returns></returns>
        protected abstract CommandModel GetAddCommand(TimeLineItemPanel panel, TimeLineItemControl itemControl, int index);
    }
}
