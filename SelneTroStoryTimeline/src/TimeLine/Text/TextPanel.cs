/*
 * A timeline track row that holds text and animation clip controls, tracked both in Children and
 * in a dictionary keyed by clip ID. The constructor that takes a TimeLinePanel builds a table from
 * status to handler and subscribes to that panel's OnStoryTimelineEvent. SetStoryTimelineEvent
 * handles selection and clip moves on every track, ignores the other events for foreign tracks,
 * and dispatches the rest through the table. Handlers create, remove or reposition item controls
 * and may move the play line to the event's seek time. Dropping Text or Animation materials on the
 * row turns the drop position into a start time and passes the batch to ApiClient. Dispose removes
 * the event subscription.
 */
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.DependencyInjection;
using SelneTro.Infrastructure.Helpers;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Base;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.PropertyEditModel;
using SelneTro.Models.OperationFlow;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelneTro.StoryTimeline.TimeLine.Text
{
    /// <summary>
    /// 文字动画行的Panel
    /// </summary>
    public class TextPanel : TimeLineItemPanel, IMoveReleation, IDisposable
    {
        /// <summary>
        /// Resolved from the application's services; it stays null in design mode because the
        /// constructor returns early.
        /// </summary>
        private ILog m_logger;
        /// <summary>
        /// Filled only by InitProjectOperEvent, which only the TimeLinePanel constructor calls.
        /// </summary>
        private Dictionary<ProjectOperStatus, Action<ProjectOperEntity>> _dicProjectOperEvent; //列表 - 事件
        /// <summary>
        /// The owning timeline, used for the play line, the media panel, selection and the other
        /// text panels.
        /// </summary>
        private TimeLinePanel _timeLinePanel;
        /// <summary>
        /// Clip ID to control. CreateNewItem adds entries and RemoveTextAnimationItem removes them;
        /// AddItem inserts into Children without adding an entry here.
        /// </summary>
        private Dictionary<string, TimeLineItemControl> _dicTextAnimation;

        /// <summary>
        /// 轨道ID
        /// </summary>
        public string TrackID
        {
            get
            {
                // When DataContext is not an AddTrackContent, the ID is empty and GetTrackID
                // builds a positional ID instead.
                if (DataContext is AddTrackContent content)
                {
                    return content.ID;
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        public TextPanel() : base()
        {
            //如果是设计器，不要运行下面的代码
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // Reached only outside the designer; in design mode both the logger and the dictionary
            // remain null.
            m_logger = Application.Current.GetService<ILog>();
            _dicTextAnimation = new Dictionary<string, TimeLineItemControl>();
        }

        public TextPanel(TimeLinePanel timeLinePanel)
            : this()
        {
            // The chained parameterless constructor has already created the dictionary, so the
            // handlers below can use it.
            _timeLinePanel = timeLinePanel;
            InitProjectOperEvent();
            // This subscription keeps the panel reachable from the timeline until Dispose removes
            // it.
            _timeLinePanel.OnStoryTimelineEvent += SetStoryTimelineEvent;
        }


        /// <summary>
        /// 创建各种 - OperEvent事件
        /// </summary>
        private void InitProjectOperEvent()
        {
            // AddText and AddTextAnimation share one handler; each status maps to exactly one
            // handler.
            _dicProjectOperEvent = new Dictionary<ProjectOperStatus, Action<ProjectOperEntity>>
                ()
                //ProjectOperStatus.AddText - 添加文字
                //ProjectOperStatus.AddTextAnimation - 添加文字动画
                {
                    { ProjectOperStatus.AddText, OnTextAnimationAdd },
                    { ProjectOperStatus.AddTextAnimation, OnTextAnimationAdd },
                    { ProjectOperStatus.DeleteTextAnimation, OnAnimationDeleteEvent },
                    { ProjectOperStatus.DeleteText, OnTextDeleteEvent },
                    { ProjectOperStatus.TrimTextAnimationTime, OnUpdateTextAnimationBeginEndTimeEvent },//更新文字编辑(动画)入点时间
                    { ProjectOperStatus.AfterTextAniMaterialTrim, OnAfterTextAnimationTrimEvent },//更新文字动画出入点
                    { ProjectOperStatus.AfterEditAnimation, OnAfterEditAnimationEvent },            //1.编辑文字动画后 (状态-卡片 都已更改) - 重绘UI和改变长度
                    { ProjectOperStatus.AfterEditText, OnAfterEditTextEvent },                     //2.编辑文字动画后 (状态-卡片 都已更改) - 重绘UI和改变长度
                    { ProjectOperStatus.AlterTextAnimationTrack, OnAlterTextAnimationTrackEvent },  //编辑文字动画 - 改变轨道
                    { ProjectOperStatus.AfterAudioSplit, OnAfterAudioSplitEvent },
                };
        }

        internal override void Clear()
        {
            // The dictionary and Children are emptied together so lookups never return controls no
            // longer on the row.
            _dicTextAnimation.Clear();
            this.Children.Clear();
        }

        /// <summary>
        /// StoryTimeline 事件 OnStoryTimelineEvent 
        /// </summary>
        /// <param name="projectOperEntity">The project oper entity.</param>
        private void SetStoryTimelineEvent(ProjectOperEntity projectOperEntity)
        {
            // Selection is checked before the ClipContent null check, so it runs on every track
            // even without a clip; OnSetSelectionEvent filters by track itself.
            if (projectOperEntity.Status == ProjectOperStatus.SetSelection)
            {
                OnSetSelectionEvent(projectOperEntity);
            }

            if (projectOperEntity.ClipContent == null)
                return;

            string trackID = projectOperEntity.ClipContent.TrackID;

            // Moves are handled before the track filter, because both the source and destination
            // tracks must react; the handler compares track IDs itself.
            if (projectOperEntity.Status == ProjectOperStatus.AfterTextAnimationMove)
            {
                OnAfterTextAnimationMoveEvent(projectOperEntity);
            }

            // Every event below this point applies only to the track the clip belongs to.
            if (trackID != GetTrackID())
            {
                return; //不是当前轨道的不要接手处理,直接跳过
            }

            // Statuses without a table entry, including AfterTextAnimationMove, are ignored here.
            if (_dicProjectOperEvent.TryGetValue(projectOperEntity.Status, out Action<ProjectOperEntity> target))
            {
                target(projectOperEntity);
            }
        }

        /// <summary>
        /// 添加 单个文字动画
        /// </summary>
        /// <param name="projectOperEntity">The project oper entity.</param>
        private void OnTextAnimationAdd(ProjectOperEntity projectOperEntity)
        {            
            // CreateNewItem chooses the control type from the material type.
            CreateNewItem(projectOperEntity.ClipContent); //创建之后，会自动计算位置
        }

        /// <summary>
        /// 删除文字动画
        /// </summary>
        /// <param name="medisStatusEntity">The medis status entity.</param>
        private void OnAnimationDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            // An ID with no control on this row is ignored.
            RemoveTextAnimationItem(medisStatusEntity.ClipContent.ID);
        }

        /// <summary>
        /// 更新文字动画出入点
        /// </summary>
        /// <param name="medisStatusEntity">The medis status entity.</param>
        private void OnUpdateTextAnimationBeginEndTimeEvent(ProjectOperEntity medisStatusEntity)
        {
            // An unknown clip ID is ignored; only AnimationItem and TextItem controls are
            // repositioned.
            if (!_dicTextAnimation.TryGetValue(medisStatusEntity.ClipContent.ID, out TimeLineItemControl itemControl))
            {
                return;
            }
            TimeLinePanel panel = _timeLinePanel;
            if (itemControl is AnimationItem aniItem)
            {
                aniItem.RefreshLocation(panel);
            }
            else if (itemControl is TextItem textItem)
            {
                textItem.RefreshLocation(panel);
            }
        }

        /// <summary>
        /// 更新入点和出点
        /// </summary>
        /// <param name="medisStatusEntity">The medis status entity.</param>
        private void OnAfterTextAnimationTrimEvent(ProjectOperEntity medisStatusEntity)
        {
            // Same repositioning as a trim, followed by moving the play line to the event's seek
            // time.
            if (!_dicTextAnimation.TryGetValue(medisStatusEntity.ClipContent.ID, out TimeLineItemControl itemControl))
            {
                return;
            }

            TimeLinePanel panel = _timeLinePanel;
            if (itemControl is AnimationItem aniItem)
            {
                aniItem.RefreshLocation(panel);
            }
            else if (itemControl is TextItem textItem)
            {
                textItem.RefreshLocation(panel);
            }
            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// Ons the text animation move event.
        /// AddClipContent 卡片信息
        /// Tag Trcak切换后 原轨道ID
        /// </summary>
        /// <param name="medisStatusEntity">The medis status entity.</param>
        private void OnAfterTextAnimationMoveEvent(ProjectOperEntity medisStatusEntity)
        {
            // Every text panel receives this event; Tag carries the ID of the track the clip left.
            // The destination panel creates a control when the old track differs, or repositions
            // its existing one when it is the same. The panel matching the old track removes its
            // control. For example, moving a clip from Track1 to Track2 makes the Track2 panel
            // create it and the Track1 panel remove it.
            TimeLineItemControl itemControl = null;
            TimeLinePanel panel = _timeLinePanel;
            string trackID = GetTrackID();
            var clipContent = medisStatusEntity.ClipContent;
            string oldTrackID = medisStatusEntity.Tag.ToString();

            //是当前轨道的
            if (trackID == clipContent.TrackID)
            {                
                //是新增的
                if (oldTrackID != trackID)
                {
                    itemControl = CreateNewItem(clipContent);//创建之后，会自动计算位置
                    return;
                }

                //原来就有的
                if (_dicTextAnimation.TryGetValue(clipContent.ID, out itemControl))
                {
                    if (itemControl is AnimationItem aniItem)
                    {
                        aniItem.RefreshLocation(panel);
                        return;
                    }
                    else if (itemControl is TextItem textItem)
                    {
                        textItem.RefreshLocation(panel);
                        return;
                    }
                }
            }
            else //原来有移走的
            {
                if (oldTrackID == trackID)
                {
                    // Looks among the timeline's text panels for one whose TrackID equals the old
                    // track ID and removes the clip from it.
                    RemoveOtherTrackItem(oldTrackID, clipContent.ID);
                }
            }
        }

        /// <summary>
        /// 删除文字
        /// </summary>
        /// <param name="medisStatusEntity">The medis status entity.</param>
        private void OnTextDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            RemoveTextAnimationItem(medisStatusEntity.ClipContent.ID);
        }

        /// <summary>
        /// Ons the text edit event.
        /// 编辑动画
        /// </summary>
        /// <param name="medisStatusEntity">The medis status entity.</param>
        private void OnAfterEditAnimationEvent(ProjectOperEntity medisStatusEntity)
        {
            // Beyond the existence check, the control is not used. A resize model in Tag is
            // forwarded to the property panel and the whole timeline layout is refreshed without
            // moving the play line; otherwise only the play line moves.
            string id = medisStatusEntity.ClipContent.ID;
            if (!_dicTextAnimation.TryGetValue(id, out TimeLineItemControl itemControl))
            {
                return;
            }

            if (medisStatusEntity.Tag is ResizeEditPropertiesModel resizeModel)
            {
                MessengerHelper.Send(MessageTokenType.PropertyResizeModel, resizeModel);
                _timeLinePanel.RefreshPosition();
                return;
            }
            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// 动画属性改变文字重构 触发的添加动画卡片消息
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnAfterEditTextEvent(ProjectOperEntity medisStatusEntity)
        {
            // Any non-null Tag triggers a layout refresh instead of a play line move.
            string id = medisStatusEntity.ClipContent.ID;
            if (!_dicTextAnimation.TryGetValue(id, out TimeLineItemControl itemControl))
            {
                return;
            }

            if (medisStatusEntity.Tag != null)
            {
                _timeLinePanel.RefreshPosition();
                return;
            }
            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// Ons the text animation track event.
        /// 编辑文字动画 - 改变轨道
        /// </summary>
        /// <param name="medisStatusEntity">The medis status entity.</param>
        private void OnAlterTextAnimationTrackEvent(ProjectOperEntity medisStatusEntity)
        {
            // Only creates the control on this track; removal from the previous track is not done
            // here.
            AddClipContent clipContent = medisStatusEntity.ClipContent;
            CreateNewItem(clipContent);
        }

        /// <summary>
        /// Ons the selection event.
        /// </summary>
        /// <param name="medisStatusEntity">The medis status entity.</param>
        private void OnSetSelectionEvent(ProjectOperEntity medisStatusEntity)
        {
            // Adds each matching clip on this track to the shared selection without clearing it
            // first. Unless a drag selection is active, each addition sends its own refresh.
            string trackId = GetTrackID();
            TimeLinePanel panel = _timeLinePanel;
            //选中文字动画卡片
            foreach (var content in medisStatusEntity.Selection.TextAnimationClips)
            {
                //轨道Id不一样的话，下个轨道的文字动画继续选中处理
                if (content.TrackID != trackId)
                {
                    continue;
                }

                if (!_dicTextAnimation.TryGetValue(content.ID, out TimeLineItemControl itemControl))
                {
                    continue;
                }
                panel.SelectionService.AddToSelection(itemControl);
            }
        }

        /// <summary>
        /// Ons the after audio split event.
        /// 音频分割事件
        /// </summary>
        /// <param name="medisStatusEntity">The medis status entity.</param>
        private void OnAfterAudioSplitEvent(ProjectOperEntity medisStatusEntity)
        {
            // Only the play line follows the split.
            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// 设置播放指针 到 SeekTime
        /// </summary>
        private void SetPlayLine(int seekTime)
        {
            //SeekTime后端没有设置 默认-1
            if (seekTime < 0)
            {
                return;
            }
            TimeLinePanel panel = _timeLinePanel;
            var playline = panel.GetPlayLine();
            // When the play line is already at seekTime, Refresh is called; otherwise StartTime is
            // assigned. For example, 500 against 500 refreshes, while 500 against 800 moves the
            // line to 800. AutoScroll runs in both cases.
            if (playline.StartTime == seekTime)
            {
                playline.Refresh();
            }
            else
            {
                playline.StartTime = seekTime;
            }
            panel.AutoScroll(seekTime);
        }

        /// <summary>
        /// Returns the removed control, or null when no panel matches or the clip is absent; the
        /// null-conditional operators cover a missing panel.
        /// </summary>
        private TimeLineItemControl RemoveOtherTrackItem(string trackId, string clipID)
        {
            var textPanel = _timeLinePanel.GetTextPanel().Find(t => t.TrackID == trackId);
            var itemControl = textPanel?.GetTextAnimationItem(clipID);
            if (itemControl != null)
            {
                textPanel?.RemoveTextAnimationItem(clipID);
            }
            return itemControl;
        }

        internal void RemoveTextAnimationItem(string clipID)
        {
            // A missing ID is a no-op; otherwise the dictionary entry goes first and then the base
            // Remove takes the control off the row.
            if (!_dicTextAnimation.TryGetValue(clipID, out TimeLineItemControl itemControl))
            {
                return;
            }
            _dicTextAnimation.Remove(clipID);
            Remove(itemControl);
        }

        /// <summary>
        /// Materials that are neither Animation nor Text return null and insert nothing.
        /// GetIndexByTime places the control by begin time, and InsertItem clamps the index. The
        /// dictionary entry for the ID is overwritten with the new control.
        /// </summary>
        private TimeLineItemControl CreateNewItem(AddClipContent clipContent)
        {
            TimeLineItemControl item = null;
            TimeLinePanel panel = _timeLinePanel;

            if (clipContent.RawModel._Type == MaterialType.Animation)
            {
                var aniItem = AnimationItem.CreateControl(clipContent, UnitSize);
                var index = GetIndexByTime(clipContent.BeginTime);
                InsertItem(index, aniItem);
                aniItem.RefreshLocation(panel);
                item = aniItem;
            }
            else if (clipContent.RawModel._Type == MaterialType.Text)
            {
                var txtItem = TextItem.CreateTextControl(clipContent, UnitSize);
                var index = GetIndexByTime(clipContent.BeginTime);
                InsertItem(index, txtItem);
                txtItem.RefreshLocation(panel);
                item = txtItem;
            }

            //轨道集合刷新
            if (item != null)
            {
                _dicTextAnimation[clipContent.ID] = item;
            }
            return item;
        }

        /// <summary>
        /// Gets the text animation item.
        /// </summary>
        /// <param name="clipID">The clip identifier.</param>
        /// <returns></returns>
        internal TimeLineItemControl GetTextAnimationItem(string clipID)
        {
            TimeLineItemControl item = null;
            // Leaves item null when the ID is not present.
            _dicTextAnimation.TryGetValue(clipID, out item);
            return item;
        }

        /// <summary>
        /// Gets the track identifier.
        /// </summary>
        /// <returns></returns>
        private string GetTrackID()
        {
            // Without a bound TrackID, builds "Track" plus this panel's 1-based position among the
            // timeline's text panels; for example, the third panel gives Track3. It returns ""
            // when the timeline or its panel list is null.
            if (string.IsNullOrEmpty(TrackID))
            {
                var storyTimeLine = _timeLinePanel;
                if (storyTimeLine == null)
                {
                    return "";
                }
                var textPanelList = storyTimeLine.GetTextPanel();
                if (textPanelList == null)
                {
                    return "";
                }
                int index = textPanelList.IndexOf(this) + 1;
                return string.Format("Track{0}", index);
            }
            return TrackID;
        }

        internal override void AddItem(TimeLineItemControl itemControl)
        {
            // The control is placed at the left edge of its parent media item; if that media item
            // is not found, nothing is added.
            MediaItem mItem = _timeLinePanel.GetMediaPanel().GetMediaItemByID(itemControl.ParentID);
            if (mItem != null)
            {
                //获取对应轨道的 start time 比对查找放置路径
                var left = Canvas.GetLeft(mItem);
                itemControl.UnitSize = UnitSize;
                itemControl.Left = left;
                // Inserted after the nearest child to its left, keeping Children ordered by
                // position.
                int index = GetItemPanelIndex(left);
                this.Children.Insert(index, itemControl);

                itemControl.PlaceOnCanvas();
            }
        }

        internal override void UpdateBackTimeLineItem(TimeLineItemControl itemControl)
        {
            // Skipped while the base transaction flag is set.
            if (transaction) return;

            MediaPanel mediaPanel = _timeLinePanel.GetMediaPanel();

            var textItemsList = new List<TimeLineItemControl>();//新增的文字和动画追踪集合
            var aniItemsList = new List<TimeLineItemControl>();

            // Only the children after the given control are updated. Each one gets StartTime set
            // to its parent media's StartTime plus Offset, and Left set to the media's Left plus
            // that offset converted to distance. For example, a media StartTime of 1000 and an
            // Offset of 200 give 1200.
            for (var i = this.Children.IndexOf(itemControl) + 1; i < this.Children.Count; i++)
            {
                if (!(this.Children[i] is TimeLineItemControl item))
                    continue;

                var mItem = mediaPanel.GetMediaItemByID(item.ParentID);

                if (mItem == null) //这里拿不到对应父级的item，继续下次循环
                    continue;

                double itemLeft = mItem.Left;
                // Text effects of a media item with a positive StartTick are pinned back to the
                // media start by zeroing both StartTick and Offset.
                if (item.TimeLineItemType == TimeLineItemType.Text && (item as TextItem).IsTextEffect && item.StartTick > 0)
                {
                    //是对应媒体的文字特效 并且裁剪只有0所以xxx
                    item.StartTick = 0;
                    item.Offset = 0;
                }

                double newStartTime = mItem.StartTime + item.Offset;
                item.SetValue(TimeLineItemControl.StartTimeProperty, newStartTime);

                double distance = TimeConverter.ConvertToDistance(item.Offset, UnitSize);
                item.Left = itemLeft + distance;
            }
        }

        //从头刷新StartTime
        internal override void UpdateAllStartTime()
        {
            // Skipped during a transaction; otherwise every child is re-placed from its own clip
            // data.
            if (transaction) return;

            TimeLinePanel panel = _timeLinePanel;

            for (int i = 0; i < this.Children.Count; i++)
            {
                if (!(this.Children[i] is TimeLineItemControl item))
                    continue;

                RefreshTextAnimationLocation(panel, item);
            }
        }

        /// <summary>
        /// 更新文字显示位置
        /// </summary>
        /// <param name="in_timeLinePanel"></param>
        /// <param name="in_itemControl"></param>
        private void RefreshTextAnimationLocation(TimeLinePanel in_timeLinePanel, TimeLineItemControl in_itemControl)
        {
            TimeLineItemControl item = in_itemControl;
            if (item == null)
                return;

            // The clip data in Tag is the source of the begin time and duration.
            var addClipContent = item.Tag as AddClipContent;

            // 找到文字或动画正确的媒体素材, 在媒体素材上面的
            MediaItem mItem = in_timeLinePanel.GetMediaItemByTime(addClipContent.BeginTime);
            if (mItem == null)
                return;

            item.StartTime = addClipContent.BeginTime;
            item.Duration = addClipContent.Duration;
            item.ParentID = mItem.ID;

            //Offset重新计算
            double itemRawOffset = addClipContent.BeginTime - mItem.StartTime;
            item.Offset = (int)Math.Max(item.StartTime - mItem.StartTime, itemRawOffset);

            double left = item.Left;
            // Left is converted from StartTime by the timeline panel before the control is placed
            // on the canvas.
            in_timeLinePanel.CalcuateLocation(item.StartTime, ref left);
            item.Left = left;
            item.PlaceOnCanvas();
        }

        /// <summary>
        /// 设置刷新状态
        /// </summary>
        /// <param name="mediaPanel"></param>
        /// <param name="textItemsList">刷新的文字集合</param>
        /// <param name="aniItemsList">刷新的动画集合</param>
        public void RefreshItemControl(MediaPanel mediaPanel, ref List<TimeLineItemControl> textItemsList, ref List<TimeLineItemControl> aniItemsList)
        {
            // Appends to the caller's lists without clearing them, sorting children by Text or
            // Animation type; other types are skipped.
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (!(this.Children[i] is TimeLineItemControl item))
                    continue;

                if (item.TimeLineItemType == TimeLineItemType.Text)
                    textItemsList.Add(item);
                else if (item.TimeLineItemType == TimeLineItemType.Animation)
                    aniItemsList.Add(item);
            }
        }

        /// <summary>
        /// 移动联动
        /// </summary>
        /// <param name="mItem"></param>
        public void MoveItem(MediaItem mItem)
        {
            var panel = _timeLinePanel;
            // The query is deferred, so each Count and ElementAt call re-reads the current
            // Children.
            var itemCountrls = Children.OfType<TimeLineItemControl>().Where(t => t.ParentID == mItem.ID);
            for (int i = 0; i < itemCountrls.Count(); i++)
            {
                var item = itemCountrls.ElementAt(i);
                if (item == null || item.ParentID != mItem.ID)
                    continue;

                var clipContent = item.Tag as AddClipContent;
                var mItemContent = mItem.Tag;
                double mItemLeft = mItem.Left;

                // BlankLength is parsed as an integer; text that is not an integer throws a
                // FormatException.
                double offset = int.Parse(clipContent.BlankLength);
                item.SetValue(TimeLineItemControl.StartTimeProperty, offset);

                // Removed and reinserted at the index matching the new start time, so Children
                // stays ordered by time.
                Remove(item);

                int index = GetIndexByTime((int)offset);
                InsertItem(index, item);

                double left = item.Left;
                panel.CalcuateLocation(item.StartTime, ref left);
                item.Left = left;
                item.PlaceOnCanvas();
            }

        }

        /// <summary>
        /// Returns the index just after the child whose Left is closest below the given left, or 0
        /// if there is none. For example, lefts [0,100,250] with left 180 give deltas 180 and 80,
        /// so the index is 2.
        /// </summary>
        public int GetItemPanelIndex(double left)
        {
            int index = 0;
            double delta = double.MaxValue;
            for (int i = 0; i < this.Children.Count; i++)
            {
                var item = this.Children[i] as TimeLineItemControl;
                double itemLeft = item.Left;
                if (itemLeft < left && left - itemLeft < delta)
                {
                    delta = left - itemLeft;
                    index = i + 1;
                }
            }
            return index;
        }

        internal override void InsertItem(int index, TimeLineItemControl itemControl)
        {
            int count = this.Children.Count;
            // Indexes beyond Count are moved to the end, so Insert does not throw for them.
            if (index > count)
            {
                index = count;
            }
            this.Children.Insert(index, itemControl);
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // After the base handling, adds the dropped materials and marks the event handled so
            // it stops routing further.
            base.OnDrop(e);
            AddDrag(e, null);
            e.Handled = true;
        }

        /// <summary>
        /// Adds the drag.
        /// </summary>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        /// <param name="addTrackCommand">The add track command.</param>
        public void AddDrag(DragEventArgs e, IExecuteCommand addTrackCommand)
        {
            m_logger.Log(LogType.Info, "drag add material to textpanel", null);
            // Only drag data of type List<MaterialModel> is accepted; anything else is ignored.
            var data = e.Data.GetData(typeof(List<MaterialModel>)) as List<MaterialModel>;
            m_logger.Log(LogType.Info, $"drag add material {data?.Count} to textpanel", null);
            if (data != null)
            {
                // Only Text and Animation materials are kept; if none remain, nothing is added.
                List<MaterialModel> list = data.Where(k => k._Type == MaterialType.Animation || k._Type == MaterialType.Text).ToList();
                if (list == null || list.Count == 0)
                {
                    return;
                }
                Application.Current.GetService<IUserOperateData>();
                Point pt = e.GetPosition(this);
                TimeLinePanel timeLinePanel = _timeLinePanel;
                timeLinePanel?.Pause();
                double startTiemeValue = 0;
                // The drop's X position is converted to a timeline start time, then truncated to
                // whole units below.
                timeLinePanel.CalcuateStartTime(pt.X, ref startTiemeValue);

                int time = (int)startTiemeValue;
                // The target track is given by this panel's position among the timeline's text
                // panels.
                int trackIndex = timeLinePanel.GetTextPanel().IndexOf(this);
                ApiClient.BatchAddMaterial(timeLinePanel, list, null, time, trackIndex);
                
                    // Moves keyboard focus to the timeline panel and makes it a focus scope, so
                    // keyboard input after the drop goes to the timeline.
                    Keyboard.ClearFocus();
                    Keyboard.Focus(timeLinePanel);
                    FocusManager.SetIsFocusScope(timeLinePanel, true);
                    FocusManager.SetFocusedElement(timeLinePanel, timeLinePanel);
                
            }
        }

        public void Dispose()
        {
            // Unsubscribing stops the timeline from calling these handlers. Children and the
            // dictionary are left as they are.
            if (_timeLinePanel != null)
            {
                _timeLinePanel.OnStoryTimelineEvent -= SetStoryTimelineEvent;
            }
        }
    }
}
