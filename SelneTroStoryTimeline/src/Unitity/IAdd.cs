using System;
using System.Collections.Generic;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.Models;

namespace SelneTro.StoryTimeline.Unitity
{
    /// <summary>
    /// 添加接口
    /// </summary>
    public interface IAdd
    {
        /// <summary>
        /// 通过资源来创建出目标轨道item
        /// </summary>
        TimeLineItemControl Add(MaterialModel data, int time);

        /// <summary>
        /// 通过资源创建目标轨道item
        /// </summary>
        TimeLineItemControl Add(MaterialModel data, int time, int duration);

        /// <summary>
        /// 添加命令项目
        /// </summary>
        TimeLineItemControl Add(MaterialModel data, int time, out CommandModel model);
        /// <summary>
        /// 通过材料相应创建时间轴项目
        /// </summary>
        List<TimeLineItemControl> Add(List<MaterialModel> dataList, int time);

        /// <summary>
        /// 添加命令
        /// </summary>
        CommandModel Add(TimeLineItemPanel panel, TimeLineItemControl itemControl, int index);

        /// <summary>
        /// 批量项目命令
        /// </summary>
        CommandModel Add(List<Tuple<TimeLineItemPanel, int, TimeLineItemControl>> itemList, bool isBatch);
    }
}
