/*
 * Builds the JSON action lists that send the timeline's text overlays to the playback engine, and
 * queues some of them through the CommandFactory singleton. Each text item carries an
 * AddFilterContent in its Tag. An update refreshes that content's In and Out frames from the
 * control's position and emits a DeleteFilter followed by a FilterText for the same filter ID, so
 * the filter is removed and re-added with the new values. The list overloads and the panel-wide
 * refreshes all go through the single-item GetUpdateCommand and merge its actions into one
 * CommandModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using System.IO;
using System.Diagnostics;
using SelneTro.StoryTimeline.TimeLine.EnumType;

namespace SelneTro.StoryTimeline.Unitity
{
    public class TextUpdate: UnitityLog
    {
        
        /// <summary>
        /// The panel supplies the text panels, the media panel and the play line. It is fixed at
        /// construction.
        /// </summary>
        TimeLinePanel timeLinePanel;
        public TextUpdate(TimeLinePanel timeLinePanel)
        {
            this.timeLinePanel = timeLinePanel;
        }

        /// <summary>
        /// Turns one text item's timeline position into commands. In is the truncated StartTime,
        /// and Out is In plus TimeConverter.GetOut of the truncated Duration; both are written back
        /// into the Tag's AddFilterContent as strings. Returns null when the Tag is not an
        /// AddFilterContent, so callers must check before merging. Example: StartTime 150.7 gives
        /// In "150".
        /// </summary>
        public CommandModel GetUpdateCommand(TimeLine.TimeLineItemControl itemControl)
        {
            int inTime = (int)(itemControl.StartTime);
            int outTime = inTime+TimeLine.TimeConverter.GetOut((int)itemControl.Duration); ;
            AddFilterContent filterContent = itemControl.Tag as AddFilterContent;
            if (filterContent == null)
            {
               return null;
            }
            filterContent.In = inTime.ToString();
            filterContent.Out = outTime.ToString();
            // Both actions address the filter's own ID and TrackID. They are added as delete then
            // re-add, so the old filter is dropped before the updated content is sent.
            DeleteFilterContent delContent = new DeleteFilterContent() { FilterID = filterContent.ID, Index = -1, TrackID = filterContent.TrackID};
            CommandModel jsonModels = new CommandModel();

            jsonModels.Add(new JsonActionBase(MovieCommand.DeleteFilter, delContent));
            jsonModels.Add(new JsonActionBase(MovieCommand.FilterText, filterContent));

            return jsonModels;
        }


        /// <summary>
        /// 获取更新文字命令
        /// </summary>
        /// <param name="itemsList"></param>
        /// <returns></returns>
        public CommandModel GetUpdateCommand(List<TimeLine.TimeLineItemControl> itemsList)
        {

            // Returns null for a null or empty list. Otherwise the result can still hold no
            // actions, when no item carries an AddFilterContent.
            if (itemsList == null || itemsList.Count == 0)
            {
                return null;
            }

            CommandModel commandModel = new CommandModel();

            foreach (TimeLine.TimeLineItemControl item in itemsList)
            {
                CommandModel jsonModels = GetUpdateCommand(item);

                if (jsonModels != null)
                {
                    // Actions are merged in item order, two per item that produced commands.
                    commandModel.Add(jsonModels.JsonContentList);
                }
            }

            return commandModel;
      
        }

        /// <summary>
        /// 更新所有文字命令
        /// </summary>
        public  void UpdateTextAndAnimation()
        {
            //添加绘制命令
            MediaPanel mPanel = timeLinePanel.GetMediaPanel();
            // RefreshItemControl refreshes each text panel's view against the media panel and
            // fills the ref lists. Only modelList is turned into commands here.
            List<TextPanel> tPanleList = timeLinePanel.GetTextPanel();
            if (tPanleList.Count > 0)
            {
                List<TimeLine.TimeLineItemControl> modelList = new List<TimeLine.TimeLineItemControl>();
                List<TimeLine.TimeLineItemControl> timelineList = new List<TimeLine.TimeLineItemControl>();
                foreach (TextPanel item in tPanleList)
                {
                    //直接更新视图
                    item.RefreshItemControl(mPanel, ref modelList, ref timelineList);
                }
                if (modelList != null && modelList.Count > 0)
                {
                    // All collected items go into one CommandModel, flagged IsTextUpdate and
                    // queued on the CommandFactory.
                    CommandModel models = GetUpdateCommand(modelList);
                    models.IsTextUpdate = true;
                    if (models != null)
                        SingletonBase<CommandFactory>.Instance.AddCommand(models);
                }

            }
        }

        /// <summary>
        /// 更新播放点之后的文字，只用于复制
        /// </summary>
        /// <param name="startTime"></param>
        public CommandModel UpdateTextAndAnimation(double startTime)
        {
            // Returns an empty CommandModel, not null, when nothing qualifies. Unlike the
            // parameterless overload, it queues nothing and leaves sending to the caller.
            CommandModel commandModel = new CommandModel();

            //添加绘制命令
            MediaPanel mPanel = timeLinePanel.GetMediaPanel();
            List<TextPanel> tPanleList = timeLinePanel.GetTextPanel();
            if (tPanleList.Count > 0)
            {
                List<TimeLine.TimeLineItemControl> modelList = new List<TimeLine.TimeLineItemControl>();
                List<TimeLine.TimeLineItemControl> timelineList = new List<TimeLine.TimeLineItemControl>();
                foreach (TextPanel item in tPanleList)
                {
                    //直接更新视图
                    item.RefreshItemControl(mPanel, ref modelList, ref timelineList);
                }

                if (modelList != null && modelList.Count > 0)
                {
                    foreach (TimeLine.TimeLineItemControl itemModel in modelList)
                    {
                        // Items starting before startTime are left out, and one starting exactly
                        // at startTime is kept. Example: startTime 200 keeps items at 200 and 250
                        // and skips one at 199.9.
                        if (itemModel.StartTime < startTime)
                            continue;

                        //更新文本参数命令
                        CommandModel jsonModels = GetUpdateCommand(itemModel);

                        if (jsonModels != null)
                        {
                            commandModel.Add(jsonModels.JsonContentList);
                        }

                    }

                }
            }

            return commandModel;
        }

        /// <summary>
        /// Appends one CommandModel per call to commandList. Each call covers positions from index
        /// up to, but not including, index + 10, capped at the list count, then recurses while
        /// index is below the last position. An empty list yields one empty CommandModel and no
        /// recursion.
        /// </summary>
        private void GetUpdateCommand(List<TimeLine.TimeLineItemControl> itemList, int index, ref List<CommandModel> commandList)
        {
            int endIndex = 10 + index;
            if (itemList.Count < endIndex)
            {
                endIndex = itemList.Count;
            }

            CommandModel commands = new CommandModel();

            for (int i = index; i < endIndex; i++)
            {
                TimeLine.TimeLineItemControl itemModel = itemList[i];

                //更新文本参数命令
                CommandModel jsonModels = GetUpdateCommand(itemModel);

                if (jsonModels != null)
                {
                    commands.Add(jsonModels.JsonContentList);
                }

                // After the loop, index holds the last position handled, and the recursive call
                // starts from that position. Example with 25 items: the first call covers 0 to 9,
                // the next covers 9 to 18, and the last covers 18 to 24, where the recursion
                // stops.
                index = i;
            }

            commandList.Add(commands);

            if (index < itemList.Count - 1)
            {
                GetUpdateCommand(itemList, index, ref commandList);
            }
        }


        /// <summary>
        /// 获取添加文字命令
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public CommandModel GetAddCommand(AddFilterContent content)
        {
            // Produces only a FilterText action, with no preceding delete and no change to In or
            // Out.
            CommandModel jsonActionModel = new CommandModel();

            jsonActionModel.Add(new JsonActionBase(MovieCommand.FilterText, content));

            return jsonActionModel;
        }

        /// <summary>
        /// 获取删除文字命令
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public CommandModel GetDeleteCommand(AddFilterContent content)
        {
            // Produces only the DeleteFilter action for the content's ID and track, leaving the
            // content itself unchanged.
            DeleteFilterContent delContent = new DeleteFilterContent() { FilterID = content.ID, Index = -1, TrackID = content.TrackID };
            CommandModel jsonModels = new CommandModel();

            jsonModels.Add(new JsonActionBase(MovieCommand.DeleteFilter, delContent));
            return jsonModels;
        }


        /// <summary>
        /// 更新文本命令
        /// </summary>
        /// <param name="isFullScreen"></param>
        public void UpdateTextCommand(bool isFullScreen)
        {
            try
            {
                // Re-sends every TEXT item on every text panel. Each filter's "resource" property
                // is pointed at a cached HTML file named by its ID.
                List<TextPanel> panelList = timeLinePanel.GetTextPanel();
                // The play line's StartTime, truncated to an int, is the frame the engine is
                // seeked to before the text commands.
                int seekFrame = (int)timeLinePanel.GetPlayLine().StartTime;
                CommandModel jsonModels = new CommandModel();

                // The "_fullscreen" suffix goes into the file name only when isFullScreen is true.
                string fs = "";

                if (isFullScreen)
                {
                    fs = "_fullscreen";

                }

                foreach (TextPanel panel in panelList)
                {
                    foreach (var item in panel.Children)
                    {
                        TimeLineItemControl itemControl = item as TimeLineItemControl;
                        // Panel children can be other element types. Only TimeLineItemControls of
                        // type TEXT with an AddFilterContent Tag are re-sent.
                        if (itemControl is TimeLineItemControl)
                        {
                            if (itemControl.TimeLineItemType == TimeLineItemType.TEXT)
                            {
                                AddFilterContent filtercontent = itemControl.Tag as AddFilterContent;
                                if (filtercontent != null)
                                {
                                    DeleteFilterContent delContent = new DeleteFilterContent()
                                    {
                                        FilterID = filtercontent.ID,
                                        Index = -1,
                                        TrackID = filtercontent.TrackID,
                                    };

                                    filtercontent.Property["resource"] = Path.Combine(PathUtils.TempFilesCachPath, filtercontent.ID + fs + ".HTML");

                                    jsonModels.Add(MovieCommand.DeleteFilter, delContent);
                                    jsonModels.Add(MovieCommand.FilterText, filtercontent);
                                }
                            }
                        }
                    }
                }
                if (jsonModels.JsonContentList.Count > 0)
                {
                    // The seek is queued ahead of the text commands. Neither is queued when no
                    // text item qualified.
                    SingletonBase<CommandFactory>.Instance.AddSeek(seekFrame);
                    SingletonBase<CommandFactory>.Instance.AddCommand(jsonModels);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with their stack trace and not rethrown. A failure while
                // collecting therefore queues nothing.
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }
        }

    }
}
