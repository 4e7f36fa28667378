/*
 * Removes a set of timeline item controls and records one history command for the whole set. For
 * each control it reads the typed content from the control's Tag, finds the enclosing item panel
 * and removes the control. It then collects the subclass's command entries and clears the content
 * from the operation manager and timeline panel caches. The merged command is registered with the
 * CommandFactory singleton only when it holds entries.
 */
using System;
using System.Collections.Generic;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;

namespace SelneTro.StoryTimeline.Unitity
{
    public abstract class DeleteBase<T> : UnitityLog, IDelete where T : ContentBase
    {
        /// <summary>
        /// 删除通用方法
        /// </summary>
        /// <param name="itemControl">itemControl控件集合</param>
        /// <param name="isBatch">是否批量</param>
        /// <returns></returns>
        public CommandModel Delete(List<TimeLineItemControl> itemControlList, bool isBatch)
        {
            // A null or empty list logs an error and returns null without creating a command.
            if (itemControlList == null || itemControlList.Count == 0)
            {
                Log(LogType.Error, "delete timelineitemcontrol is empty.");
                return null;
            }
            Log(LogType.Debug, $"start delete timelineitemcontrol num is {itemControlList.Count}.");

            var commandModel = new CommandModel();
            commandModel.IsBatchDelete = isBatch;

            foreach (var itemControl in itemControlList)
            {
                var content = itemControl.Tag as T;
                // Returns null at the first control whose Tag is not a T or that has no parent
                // panel; controls handled earlier in the loop stay removed and their entries are
                // not registered.
                if (content == null)
                {
                    Log(LogType.Error, $"not find {itemControl.TimeLineItemType.ToString()} content data.");
                    return null;
                }

                // The panel is resolved before removal because both the removal and the cache
                // cleanup below need it.
                var panel = VisualHelper.FindVisualParent<TimeLineItemPanel>(itemControl);
                if (panel == null)
                {
                    Log(LogType.Error, $"not find {itemControl.TimeLineItemType.ToString()} parent panel.");
                    return null;
                }

                Log(LogType.Debug, $"start detete {itemControl.TimeLineItemType.ToString()}.");
                this.Delete(panel, itemControl);
                Log(LogType.Debug, $"detete {itemControl.TimeLineItemType.ToString()} success.");

                /**
                ** 新增历史指令
                */
                var com = GetCommandModel(content);
                // Each control's command entries are appended to one combined model, so a single
                // history step covers the whole list.
                if (com != null)
                {
                    commandModel.Add(com.JsonContentList);
                }

                //从数据缓存中删除对应的数据内容
                RemoveCache(panel.GetTimeLinePanel(), itemControl.ParentID, content);
            }

            // If no subclass produced entries nothing is registered, but the empty model is still
            // returned.
            if (commandModel.JsonContentList.Count > 0)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(commandModel);
            }

            Log(LogType.Debug, $"end delete timelineitemcontrol num is {itemControlList.Count}.");
            return commandModel;
        }

        /// <summary>
        /// 获取添加的Command
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        protected abstract CommandModel GetCommandModel(T content);

        /// <summary>
        /// 从容器中删除item控件
        /// </summary>
        /// <param name="parentPanel">item控件容器</param>
        /// <param name="itemControl">item控件</param>
        protected virtual void Delete(TimeLineItemPanel parentPanel, TimeLineItemControl itemControl)
        {
            parentPanel.Remove(itemControl);
        }

        /// <summary>
        /// 删除操作缓存数据信息
        /// </summary>
        /// <param name="timeLinePanel">操作模块对象</param>
        /// <param name="parentID">ITEM父类ID</param>
        /// <param name="content">数据</param>
        private void RemoveCache(TimeLinePanel timeLinePanel, Guid parentID, T content)
        {
            // The manager cache is cleared before the timeline panel's, and both boolean results
            // are ignored.
            Remove(timeLinePanel.Operator, content);
            Remove(timeLinePanel, parentID, content);
        }

        /// <summary>
        /// 删除OperatorManage指定数据
        /// </summary>
        /// <param name="optManager">操作管理对象</param>
        /// <param name="content">数据</param>
        protected abstract bool Remove(OptManager optManager, T content);

        /// <summary>
        /// 删除TimeLinePanel指定数据
        /// </summary>
        /// <param name="timeLinePanel">时间轴模块对象</param>
        /// <param name="parentID">父类Item对象ID</param>
        /// <param name="content">数据</param>
        protected virtual bool Remove(TimeLinePanel timeLinePanel, Guid parentID, T content)
        {
            // The default has no panel-level data to remove and reports success.
            return true;
        }
    }
}
