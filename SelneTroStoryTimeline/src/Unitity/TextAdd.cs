/*
 * Adds text clips to a text track of the timeline, each tied to the media clip that lies under it.
 * For a new text, CreateContent builds an AddFilterContent with a fresh GUID id and an HTML
 * resource path. It registers that content in the clip's EffectIds and in the operator's filter
 * log. CreateTimeLineItemControl then builds the TextItem, inserts it and sends a text-edit
 * message. AddSplit builds the second piece of a split from the source text item and the media
 * clip at a given index, and LoadText rebuilds a TextItem from stored content.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JsonModels = SelneTro.Models.JsonModels;

namespace SelneTro.StoryTimeline.Unitity
{
    /// <summary>
    /// The timeLinePanel field is taken from the parent panel at construction and stays null when
    /// no parent is given, so members that select items, find clips by time or show properties need
    /// a parent panel.
    /// </summary>
    public sealed class TextAdd : AddBase<JsonModels.AddFilterContent>
    {
        private TimeLinePanel timeLinePanel;

        public TextAdd(TimeLineItemPanel parentPanel) : base(parentPanel)
        {
            if (parentPanel != null)
            {
                this.timeLinePanel = parentPanel.GetTimeLinePanel();
            }
        }



        /// <summary>
        /// Add Text Clip
        /// </summary>
        /// <param name="allowExist">true：To Allow add repeat text clip；false：To NOT allow add repeat text clip；</param>
        public TimeLineItemControl AddSplit(TimeLineItemControl srcItemControl, MaterialModel data, int index, bool allowExist, out CommandModel model)
        {
            // Returns null, with model left null, when no split content can be made, for example
            // when the media item at index is a text effect or the material has a TextType.
            var content = this.CreateSplitContent(srcItemControl, data, index, allowExist);
            model = null;
            if (content == null) return null;
            Log(LogType.INFO, string.Format("start execute add material [type:{0},displayname:{1}].", data._Type.ToString(), data.DisplayName));
            model = this.GetAddCommand(content);
            var html = FileHelper.CopyHtml(content.RawModel, content.ID);

            var textContent = srcItemControl.Tag as AddFilterContent;
            // The source length in ticks comes from its In/Out strings, so the new piece starts
            // right after the source: In "100" and Out "400" give 300, and the start becomes the
            // source StartTime plus GetFPSLength(300).
            var sourceLength = (int.Parse(textContent.Out) - int.Parse(textContent.In));
            var startTime = srcItemControl.StartTime + TimeConverter.GetFPSLength(sourceLength);
            // No media item is passed, so AddText finds the owning clip by this start time.
            var item = this.AddText(this.parentPanel, content, null, html, (int)startTime);
            Log(LogType.INFO, string.Format("end execute add material [type:{0},displayname:{1}].", data._Type.ToString(), data.DisplayName));

            return item;
        }

        private AddFilterContent CreateSplitContent(TimeLineItemControl srcItemControl, MaterialModel data, int index, bool allowExist)
        {
            // The child at index must be a MediaItem of type Media that is not a text effect; an
            // index outside Children throws instead of returning null.
            var mediaItem = (this.timeLinePanel.GetMediaPanel().Children[index] as MediaItem);
            if (mediaItem == null || mediaItem.TimeLineItemType != TimeLine.EnumType.TimeLineItemType.Media || mediaItem.IsTextEffect || !string.IsNullOrEmpty(data.TextType)) return null;
            var clipContent = mediaItem.Tag as AddClipContent;
            if (clipContent == null || (!allowExist && !this.CanAddText(mediaItem)))
                return null;
            var content = CreateSplitFilterContent(mediaItem, clipContent, data, srcItemControl);
            if (content == null) return null;
            // The content is registered in the clip and filter caches before it is returned to
            // AddSplit.
            AddCacheContent(clipContent, content, this.operatorManage);
            return content;
        }

        private AddFilterContent CreateSplitFilterContent(TimeLineItemControl mItem, AddClipContent clipContent, MaterialModel data, TimeLineItemControl srcItemControl)
        {
            // The clip is looked up by ID in the operator's video log; if it is missing, an error
            // is logged and null stops the split.
            var mdlClip = this.operatorManage.OptData.Logs._videos.FirstOrDefault(a => a.ID == clipContent.ID);
            if (mdlClip == null)
            {
                this.operatorManage.TextFilterService.Loger.Log(LogType.ERROR, String.Format("Failed to add text,No clip found with id={0}", clipContent.ID));
                return null;
            }
            // EffectJson is copied into a new dictionary, so setting "resource" below does not
            // touch the material's own dictionary.
            var customparam = new Dictionary<object, object>();
            if (data.EffectJson != null)
            {
                foreach (var kv in data.EffectJson)
                {
                    customparam.Add(kv.Key, kv.Value);
                }
            }
            // The id is a new GUID plus the clip's current effect count, for example "<guid>_3"
            // when three effects exist; the HTML resource file in the temp cache is named after
            // it.
            var guidid = string.Format("{0}_{1}", Guid.NewGuid().ToString(), mdlClip.EffectIds.Count);
            var path = Path.Combine(Common.Utls.PathUtils.TempFilesCachPath, string.Format("{0}.HTML", guidid));
            customparam["resource"] = path;

            // Item1 of this tuple is added to every timing below; a null result logs an error and
            // aborts the split.
            var inOuTuple = Bll.Services.ClipHelper.GetInOutInTrack(mdlClip, this.operatorManage.OptData.Logs._videos);
            if (inOuTuple == null)
            {
                this.operatorManage.TextFilterService.Loger.Log(LogType.ERROR, String.Format("Failed to add text,Failed to evaluate clip in out with ID {0} ", clipContent.ID));
                return null;
            }
            var textContent = srcItemControl.Tag as AddFilterContent;
            // oldTime is the source text's In minus the clip start, the raw model In and the
            // source StartTick: In "500", clip start 200, RawModel.In 50 and StartTick 0 give 250.
            // That gives In = data.In + Item1 + 250 and ClipIn = 250 + data.In.
            var oldTime = (int.Parse(textContent.In) - (int)mItem.StartTime) - textContent.RawModel.In - (int)srcItemControl.StartTick;
            var newTime = TimeConverter.GetOut(data.FpsLength + textContent.RawModel.In);
            AddFilterContent content = new AddFilterContent
            {
                ID = guidid,
                In = (data.In + inOuTuple.Item1+oldTime).ToString(),
                Out = ((newTime) + inOuTuple.Item1 + oldTime + (int)srcItemControl.StartTick).ToString(),
                Title = data.EffectName,
                Property = customparam,
                Index = -1,
                TrackID = "maintractor",
                RawModel = data,
                ParentID = "0",
                ClipIn = oldTime+ data.In
            }; 
            return content;
        }

        /// <summary>
        /// Whether to allow add text
        /// </summary>
        private bool CanAddText(TimeLineItemControl mItem)
        {
            return true;
        }


        /// <summary>
        /// Removing before adding keeps a single entry of the content in each list and moves it to
        /// the end, so calling this again for the same content does not duplicate it.
        /// </summary>
        private void AddCacheContent(AddClipContent clipContent, AddFilterContent content, OptManager operatorManage)
        {
            clipContent.EffectIds.Remove(content);
            clipContent.EffectIds.Add(content);
            operatorManage.OptData.Logs._filters.Remove(content);
            operatorManage.OptData.Logs._filters.Add(content);
        }


        protected override AddFilterContent CreateContent(MaterialModel data, int time, int duration)
        {
            AddFilterContent content = CreateFilterContent(data, time, duration);
            // The caches are updated only when a media clip lies at time.
            var mdlClip = parentPanel.GetTimeLinePanel().GetMediaItemByTime(time)?.Tag as AddClipContent; 
            if (mdlClip != null)
                AddCacheContent(mdlClip, content, this.operatorManage);
            // Records the use of this text material in the user operation log.
            SingletonBase<UserOperateDataService>.Instance.MeterialOperate(SelneTro.Models.Model.UserOperateLogType.OceApplication, data.DisplayName, SelneTro.Models.Model.OperateCommand.AddText, "Use Text:"+data.DisplayName);
            return content;
        }

        /// <summary>
        /// Text properties are shown only when the item was inserted and a media clip lies at time.
        /// </summary>
        protected override TimeLineItemControl CreateTimeLineItemControl(AddFilterContent content, int time)
        {
            var html = FileHelper.CopyHtml(content.RawModel, content.ID);
            var item = AddText(this.parentPanel, content, null, html, time);
            if (item != null)
            {
                var mediaItem = this.timeLinePanel.GetMediaItemByTime(time);
                if (mediaItem != null)
                {
                    var clipContent = mediaItem.Tag as AddClipContent; ;
                    Log(LogType.INFO, "start show text properties.");
                    ShowProperties(clipContent, content, html);
                    Log(LogType.INFO, "end show text properties.");
                }
            }
            return item;
        }

        /// <summary>
        /// A single AddFilter action carries the content.
        /// </summary>
        protected override CommandModel GetAddCommand(AddFilterContent content)
        {
            var commandModel = new CommandModel();
            commandModel.Add(new JsonActionBase(Models.MovieCommand.AddFilter, content));
            return commandModel;
        }

        /// <summary>
        /// Inserts an existing text control at index under the media item named by its ParentID. It
        /// returns null when that media item is not found or the Tag is not AddFilterContent.
        /// </summary>
        protected override CommandModel GetAddCommand(TimeLineItemPanel panel, TimeLineItemControl itemControl, int index)
        {
            var timeLine = panel.GetTimeLinePanel();
            var mItem = timeLine.GetMediaPanel().GetMediaItemByID(itemControl.ParentID);
            if (mItem == null) return null;
            var mContent = mItem.Tag as AddClipContent;
            var content = itemControl.Tag as AddFilterContent;
            if (content != null)
            {
                // The times are rewritten before insertion and caching, so the command carries the
                // current position. StartTime 1000 and StartTick 20 give In "1020", and Out is In
                // plus GetOut(Duration).
                content.In = (itemControl.StartTime + itemControl.StartTick).ToString();
                content.Out = (itemControl.StartTime + itemControl.StartTick + TimeConverter.GetOut((int)itemControl.Duration)).ToString();
                itemControl.ParentID = mItem.ID;
                itemControl.UnitSize = panel.UnitSize;
                panel.InsertItem(index, itemControl);
                AddCacheContent(mContent, content, timeLine.Operator);
                var commandModel = new CommandModel();
                commandModel.Add(new JsonActionBase(Models.MovieCommand.AddFilter, content));
                return commandModel;
            }
            return null;
        }
        /// <summary>
        /// In is startTime and Out is startTime plus GetOut(duration), and BeginTime and EndTime
        /// hold the same two values. With startTime 300, In is "300". The id here is a plain GUID
        /// with no effect-count suffix.
        /// </summary>
        private AddFilterContent CreateFilterContent(MaterialModel data, int startTime, int duration)
        {
            var customparam = new Dictionary<object, object>();
            if (data.EffectJson != null)
            {
                foreach (var kv in data.EffectJson)
                {
                    customparam.Add(kv.Key, kv.Value);
                }
            }
            var guidid = Guid.NewGuid().ToString();
            var path = Path.Combine(Common.Utls.PathUtils.TempFilesCachPath, string.Format("{0}.HTML", guidid));
            customparam["resource"] = path;
            var inTime = startTime;
            var outTime = startTime + TimeConverter.GetOut(duration);
            return new AddFilterContent
            {
                ID = guidid,
                In = inTime.ToString(),
                Out = outTime.ToString(),
                Title = data.EffectName,
                Property = customparam,
                Index = -1,
                TrackID = "maintractor",
                RawModel = data,
                ParentID = "0",
                BeginTime = inTime,
                EndTime = outTime
            };
        }

        /// <summary>
        /// The item gets StartTick 0 and EndTick and Duration of GetFPSLength(Out - In). Only when
        /// a media item is passed are its effect flags copied; otherwise the clip is found at time
        /// and the flags stay unset.
        /// </summary>
        private TimeLineItemControl AddText(TimeLineItemPanel parentPanel, AddFilterContent content, MediaItem mItem, string html, int time)
        {
            var item = new TextItem();
            item.StartTime = (int.Parse(content.In));

            item.Maximum = double.MaxValue;
            item.StartTick = 0;

            int fps = TimeConverter.GetFPSLength((int.Parse(content.Out) - int.Parse(content.In)));
            item.EndTick = fps;
            item.Duration = fps;
            item.Title = content.RawModel.DisplayName;
            item.Tag = content;
            item.UnitSize = parentPanel.UnitSize;

            if (mItem != null)
            {
                item.IsTextEffect = mItem.IsTextEffect;
                item.IsTitleEffect = mItem.IsTitleEffect;
            }
            else
            {
                mItem = parentPanel.GetTimeLinePanel().GetMediaItemByTime(time);
            }
            if (mItem != null)
            {
                item.ParentID = mItem.ID;
                // ClipIn is the offset of time from the clip start, for example time 1300 on a
                // clip starting at 1000 gives 300; TrackIndex is this panel's position among the
                // text panels.
                content.ClipIn = time - (int)mItem.StartTime;

                var textPanels = parentPanel.GetTimeLinePanel().GetTextPanel();
                content.TrackIndex = textPanels.IndexOf(parentPanel as TextPanel);
            }

            item.HtmlFile = html;

            // When the panel has no slot at time, the item is not inserted and null is returned.
            var index = parentPanel.GetIndexByTime(time);
            if (index == -1)
                return null;
            parentPanel.InsertItem(index, item);

            // The new item becomes the only selected item.
            timeLinePanel.SelectionService.ClearSelection();
            timeLinePanel.SelectionService.AddToSelection(item);
            return item;
        }

        /// <summary>
        /// Rebuilds a text item from stored content under clip mItem, which must implement
        /// ITextEffect. StartTick is the offset into the clip minus ClipIn: In "1200", clip start
        /// 1000 and ClipIn 150 give 50.
        /// </summary>
        public void LoadText(AddFilterContent content, TimeLineItemControl mItem)
        {
            var item = new TextItem();
            item.ParentID = mItem.ID;
            item.StartTime = double.Parse(content.In);
            item.StartTick = item.StartTime - mItem.StartTime - content.ClipIn;
            item.Maximum = double.MaxValue;
            double fps = double.MaxValue;
            // An empty Out leaves Duration at double.MaxValue.
            if (!string.IsNullOrEmpty(content.In) && !string.IsNullOrEmpty(content.Out))
            {
                var start = (int)(double.Parse(content.In));
                fps = TimeConverter.GetFPSLength(((int)(double.Parse(content.Out)) - start));
            }
            item.Duration = fps;
            item.EndTick = item.StartTick + item.Duration;
            item.Title = content.RawModel.DisplayName;
            item.Tag = content;
            item.IsTextEffect = (mItem as TimeLine.Interface.ITextEffect).IsTextEffect;
            item.IsTitleEffect = (mItem as TimeLine.Interface.ITextEffect).IsTitleEffect;
            // Without a panel the text goes on the first track that has none under this clip.
            if (parentPanel != null)
            {
                var index = (parentPanel as TextPanel).GetIndexByTime((int)item.StartTime);
                var textPanels = parentPanel.GetTimeLinePanel().GetTextPanel();
                var trackIndex = textPanels.IndexOf(parentPanel as TextPanel);
                content.TrackIndex = trackIndex;
                parentPanel.InsertItem(index, item);
            }
            else
            {
                // trackIndex counts the panels scanned; the item goes on the first panel with no
                // child whose ParentID is this clip. If every panel has one, the item is not
                // inserted and TrackIndex is unchanged.
                int trackIndex = 0;
                var textPanels = VisualHelper.FindVisualParent<TimeLinePanel>(mItem).GetTextPanel();
                foreach (var panel in textPanels)
                {
                    var existingItem = panel.Children.OfType<TimeLineItemControl>().FirstOrDefault(t => t.ParentID == mItem.ID);
                    if (existingItem == null)
                    {
                        content.TrackIndex = trackIndex;
                        panel.InsertItem(panel.GetIndexByTime((int)item.StartTime), item);
                        break;
                    }
                    trackIndex++;
                }
            }
        }

        /// <summary>
        /// The operator, clip, filter id and HTML path are sent on the TextEdit token, and then the
        /// global edit state is set.
        /// </summary>
        private void ShowProperties(AddClipContent clipContent, AddFilterContent filterContent, string htmlFile)
        {
            var message = new Tuple<OptManager, AddClipContent, string, string>(this.timeLinePanel.Operator, clipContent, filterContent.ID, htmlFile);
            MessengerHelper.Send(TimeLineTokenType.TextEdit, message);
            Common.SystemState.IsEditState = true;
        }

    }
}
