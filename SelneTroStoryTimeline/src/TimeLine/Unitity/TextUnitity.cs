/*
 * Adds text or title effects to a story timeline and deletes them again. Adding first ensures a
 * clip exists at the target position, either by appending or by inserting through ClipHelper. It
 * then attaches a filter whose resource is an HTML file in the temp cache, records all actions as
 * one command, and places a media item and a linked text item on the panels. Both paths keep the
 * operator's _videos and _filters lists in step with the panels. The public add method reads
 * parentPanel, which only the TimeLineItemPanel constructor sets.
 */
using SelneTro.Bll.Interfaces;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.Unitity;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;

namespace SelneTro.StoryTimeline.TimeLine.Unitity
{
    /// <summary>
    /// Helper built per operation around one timeline; it mutates both the operator data model and
    /// the timeline panels.
    /// </summary>
    class TextUnitity : UnitityLog
    {
        /// <summary>
        /// Set only by the TimeLineItemPanel constructor; both AddTextEffect overloads dereference
        /// it.
        /// </summary>
        TimeLineItemPanel parentPanel;
        TimeLinePanel timeLinePanel;
        /// <summary>
        /// Cached operator whose OptData.Logs._videos and _filters are the clip and filter lists
        /// that adding and deleting modify.
        /// </summary>
        OptManager operatorManage;


        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="timeLinePanel"></param>
        public TextUnitity(TimeLinePanel timeLinePanel)
        {
            this.timeLinePanel = timeLinePanel;
            // Cached once, so later calls keep using the operator that was current at
            // construction.
            operatorManage = this.timeLinePanel.Operator;
        }

        /// <summary>
        /// Chains to the panel constructor with the item panel's owning timeline, then also keeps
        /// the item panel for the add path.
        /// </summary>
        public TextUnitity(TimeLineItemPanel parentPanel) : this(parentPanel.GetTimeLinePanel())
        {
            this.parentPanel = parentPanel;
        }

        /// <summary>
        /// 添加文本(包含多个)
        /// </summary>
        /// <param name="data"></param>
        public Tuple<TimeLineItemControl, TimeLineItemControl> AddTextEffect(MaterialModel data, int index)
        {
            // Logs the material use before any validation, so it is recorded even when the add
            // later fails.
            UserOperateDataService.Instance.MeterialOperate(Models.Model.UserOperateLogType.动画字幕, data.DisplayName, OperateCommand.Enter, $"Use Text:{data.DisplayName} {data.Category}");

            AddFilterContent filterContent = null;
            // The panel index is halved to get the clip index, e.g. 5 gives 2, while 0 or any
            // negative value gives 0.
            var list = GetAddTextEffect(data, index > 0 ? index / 2 : 0, "0", out filterContent);
            // GetAddTextEffect leaves filterContent null on every failure path, so this is the
            // single failure check.
            if (filterContent == null)
                return null;

            // The HTML copy is keyed by the new filter's ID, which is the file name
            // GetAddTextEffect put into the filter's resource path.
            var htmlFile = FileHelper.CopyHtml(data, filterContent.ID);
            var cmds = new CommandModel();
            cmds.Add(list);
            // All clip and filter actions are registered together as one command.
            CommandFactory.Instance.AddCommand(cmds);
            // Finds the clip that now owns the new filter by reference in its EffectIds.
            var clipContent = parentPanel.GetTimeLinePanel().Operator.DefaultMediaOpt.Data.Logs._videos.FirstOrDefault(a => a.EffectIds.Contains(filterContent));
            // The unhalved index is passed on, so the media item goes to the panel position the
            // caller gave.
            var item = AddTextEffect(clipContent, filterContent, data, index);
            parentPanel.GetTimeLinePanel().SelectionService.AddToSelection(item);
            parentPanel.GetTimeLinePanel().Seek((int)item.StartTime, true);
            // The text item always starts from the first text panel; AddText moves it to a later
            // one if needed.
            var dstPanel = parentPanel.GetTimeLinePanel().GetTextPanel()[0];
            // AddText clears the selection, so the media item selected above ends up unselected
            // and only the text item stays selected.
            var textItem = AddText(dstPanel, filterContent, data, item, htmlFile, 0);
            var unitity = new TextUpdate(timeLinePanel);
            unitity.UpdateTextAndAnimation();
            return new Tuple<TimeLineItemControl, TimeLineItemControl>(item, textItem);
        }

        /// <summary>
        /// 添加文本特效
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        AddClipContent Add(int index, MaterialModel data, string parentID)
        {

            // Pictures use the "freeimage" service and everything else uses "avformat".
            string service = data.Category == MediaType.Pictures ? "freeimage" : "avformat";
            var clipjson = new AddClipContent()
            {
                In = "0",
                Out = (data.FpsLength - 1).ToString(),
                Index = index,
                MltService = service,
                Resource = data.PreviewPath,
                Title = data.DisplayName,
                Type = Models.Model.EnumType.ClipType.转场.ToString(),
                TrackID = "Track0",
                RawModel = data
            };
            // The clip joins the model list immediately, before any command is registered.
            operatorManage.OptData.Logs._videos.Add(clipjson);
            return clipjson;
        }


        /// <summary>
        /// Builds the actions for one text effect and updates the model lists; it returns null and
        /// leaves filterContent null when the index is past the end, the insert fails, or the clip
        /// position cannot be resolved.
        /// </summary>
        List<IAction> GetAddTextEffect(MaterialModel data, int clipIndex, string parentID, out AddFilterContent filterContent)
        {
            filterContent = null;
            var list = new List<IAction>();
            AddClipContent clipContent = null;
            // An index equal to the clip count appends a new clip, e.g. 3 clips and index 3; a
            // smaller index inserts, and a larger one is rejected.
            if (clipIndex == operatorManage.OptData.Logs._videos.Count)
            {
                clipContent = Add(clipIndex, data, parentID);
                var action = new JsonActionBase(MovieCommand.AddClip, clipContent);
                list.Add(action);

            }
            else if (clipIndex < operatorManage.OptData.Logs._videos.Count)
            {
                var insertClipAction = ClipHelper.GetInsertClipAction(clipIndex, data, operatorManage.OptData);
                if (insertClipAction == null || insertClipAction.Count == 0)
                {
                    Log(LogType.Error, "Add text title insert slice failed");
                    return null;
                }
                // The insert actions may include several commands; the created clip is taken from
                // the AddClip one.
                clipContent = insertClipAction.FirstOrDefault(a => a.Command == MovieCommand.AddClip.ToString()).Content as AddClipContent;
                list.AddRange(insertClipAction);
            }
            else
            {
                Log(LogType.Error, $"Add clip position out of range");
                return null;
            }
            var property = new Dictionary<object, object>();
            if (data.EffectJson != null)
            {
                // Copies the material's effect settings into the filter properties.
                foreach (var item in data.EffectJson)
                {
                    property.Add(item.Key, item.Value);
                }
           
            }


            // The name combines the clip ID and its current effect count, e.g. clip "c3" with 2
            // effects gives "c3_2".
            var fileName = string.Format("{0}_{1}", clipContent.ID, clipContent.EffectIds.Count);
            var htmlpath = Path.Combine(PathUtils.TempFilesCachPath, fileName + ".HTML");
            // Set after the copy, so it replaces any "resource" entry that came from EffectJson.
            property["resource"] = htmlpath;
            // Gets the clip's in and out frames within the whole track; the filter spans exactly
            // that range.
            var pos = ClipHelper.GetInOutInTrack(clipContent, operatorManage.OptData.Logs._videos);
            if (pos == null)
            {
                Log(LogType.Error, $"Failed to add text effect，Failed to evaluate clip in out with ID {clipContent.ID}");
                return null;
            }
            var content = new AddFilterContent()
            {
                ID = fileName,
                In = pos.Item1.ToString(),
                Out = pos.Item2.ToString(),
                Title = data.EffectName,
                Property = property,
                Index = -1,
                TrackID = "maintractor",
                RawModel = data,
                ParentID = parentID,
                BeginTime = pos.Item1,
                EndTime = pos.Item2
            };
            var filterAction = new JsonActionBase(MovieCommand.Filter, content);
            list.Add(filterAction);
            // The filter is linked both to its clip and to the global filter list; DeleteText
            // removes it from both.
            clipContent.EffectIds.Add(content);
            operatorManage.OptData.Logs._filters.Add(content);
            if (list.Count == 0)
            {
                Log(LogType.Error, $"Failed to add text title");
                return null;
            }
            // Assigned only here, so a non-null out value always comes with a non-null list.
            filterContent = content;
            return list;
        }


        /// <summary>
        /// 添加文字特效数据模型
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        TimeLineItemControl AddTextEffect(AddClipContent clipContent, AddFilterContent content, MaterialModel data, int index)
        {
            // The media item carries the clip as its Tag, and AddText later links the text item to
            // this item's ID.
            var item = new MediaItem();
            item.UnitSize = parentPanel.UnitSize;
            item.Tag = clipContent;
            item.Title = data.DisplayName;
            var vm = item.DataContext as MediaItemViewModule;
            if (vm != null)
            {
                vm.IsPicture = data.Category == MediaType.Pictures;
                // The thumbnail is loaded only when the file exists; otherwise the view model
                // keeps its default image.
                if (File.Exists(clipContent.RawModel.ThumImagePath))
                {
                    vm.DefaultImage = ImageSourceUtil.GetThumbImage(clipContent.RawModel.ThumImagePath);
                }
            }
            item.ContainElement = true;
            item.IsTextEffect = true;
            // Only the exact category string "Title" marks a title effect.
            item.IsTitleEffect = data.Category == "Title";
            // Length excludes the material's leading in-point, e.g. FpsLength 250 with In 50 gives
            // a maximum of 200.
            item.Maximum = data.FpsLength - data.In;
            item.EndTick = item.Maximum;
            // Duration is measured from whatever StartTick the new item already holds.
            item.Duration = item.EndTick - item.StartTick;
            parentPanel.GetTimeLinePanel().Operator.Loger.Log(LogType.Debug, $"Drag add:{""}>{data.Category}>{data.DisplayName}", null);
            parentPanel.GetTimeLinePanel().GetMediaPanel().InsertItem(index, item);
            return item;
        }

        /// <summary>
        /// Creates the text item for a media item. Unless isAllowExist is set, each text panel
        /// holds at most one text item per media item.
        /// </summary>
        TimeLineItemControl AddText(TimeLineItemPanel parentPanel, AddFilterContent content, MaterialModel data, TimeLineItemControl item, string html, int clipIn, bool isAllowExist = false)
        {
            var timeItem = new TextItem();
            // ParentID ties the text item to its media item; DeleteText uses it to find the owning
            // clip.
            timeItem.ParentID = item.ID;
            timeItem.StartTime = item.StartTime + data.In;
            timeItem.Maximum = item.Duration;
            timeItem.StartTick = 0;
            double endTick = double.MaxValue;
            if (!string.IsNullOrEmpty(content.In) && !string.IsNullOrEmpty(content.Out))
            {
                // Both ends are inclusive, e.g. In "100" and Out "199" give 100 frames; when
                // either end is empty the length stays unbounded.
                endTick = (double.Parse(content.Out) - double.Parse(content.In) + 1);
            }
            timeItem.EndTick = endTick;
            // Capped to the media item, e.g. a 300-frame filter on a 200-frame item gets 200.
            timeItem.Duration = endTick > item.Duration ? item.Duration : endTick;
            timeItem.Title = content.RawModel.DisplayName;
            timeItem.Tag = content;
            timeItem.Left = item.Left;
            timeItem.UnitSize = parentPanel.UnitSize;
            timeItem.IsTextEffect = (item as ITextEffect).IsTextEffect;
            timeItem.IsTitleEffect = (item as ITextEffect).IsTitleEffect;
            // Stores the material in-point plus the extra clipIn offset on the filter.
            content.ClipIn = data.In + clipIn;
            timeItem.HtmlFile = html;
            var insertPos = ((parentPanel as TextPanel).GetItemPanelIndex(timeItem.Left));
            var textPanels = parentPanel.GetTimeLinePanel().GetTextPanel();
            // Without isAllowExist, a panel that already has a text item for this media item is
            // skipped.
            if (!isAllowExist)
            {
                if (parentPanel.Children.OfType<TimeLineItemControl>().FirstOrDefault(t => t.ParentID == item.ID) == null)
                {
                    var index = textPanels.IndexOf(parentPanel as TextPanel);
                    content.TrackIndex = index;
                    parentPanel.InsertItem(insertPos, timeItem);
                }
                else
                {
                    // Walks the text panels in order and uses the first one free of this media
                    // item, recording its position as TrackIndex; if none is free, the item is not
                    // inserted.
                    var index = 0;
                    foreach (var textPanel in textPanels)
                    {
                        if (textPanel.Children.OfType<TimeLineItemControl>().FirstOrDefault(t => t.ParentID == item.ID) == null)
                        {
                            // The position is computed against the starting panel, not the panel
                            // receiving the item.
                            var tempInsertPos = ((parentPanel as TextPanel).GetItemPanelIndex(timeItem.Left));
                            content.TrackIndex = index;
                            textPanel.InsertItem(tempInsertPos, timeItem);
                            break;
                        }
                        index++;
                    }

                }
            }
            else
            {
                // With isAllowExist, the item always goes to the given panel.
                var index = textPanels.IndexOf(parentPanel as TextPanel);
                content.TrackIndex = index;
                parentPanel.InsertItem(insertPos, timeItem);
            }
            // Leaves the new text item as the only selection.
            parentPanel.GetTimeLinePanel().SelectionService.ClearSelection();
            parentPanel.GetTimeLinePanel().SelectionService.AddToSelection(timeItem);
            return timeItem;
        }

        /// <summary>
        /// 删除文本
        /// </summary>
        /// <param name="item"></param>
        public void DeleteText(TimeLineItemControl item)
        {
            // Items not inside a TimeLineItemPanel are ignored.
            var parent = item.FindVisualParent<TimeLineItemPanel>();
            if (parent == null)
                return;
            parent.Remove(item);
            parent.GetTimeLinePanel().SelectionService.RemoveFromSelection(item);
            var filter = item.Tag as AddFilterContent;
            var timeLinePanel = parent.GetTimeLinePanel();
            // The owning clip is looked up through the media item whose ID the text item stores as
            // ParentID.
            var clipContent = timeLinePanel.GetMediaPanel().GetMediaItemByID(item.ParentID).Tag as AddClipContent;
            var unitity = new TextUpdate(timeLinePanel);
            // The delete command is built and registered while the filter is still in both model
            // lists; the list removals follow.
            var cmds = unitity.GetDeleteCommand(filter);
            CommandFactory.Instance.AddCommand(cmds);
            operatorManage.OptData.Logs._filters.Remove(filter);
            // Removing the filter from the clip lowers its EffectIds count, which GetAddTextEffect
            // uses to name later filters.
            clipContent.EffectIds.Remove(filter);
        }
    }
}
