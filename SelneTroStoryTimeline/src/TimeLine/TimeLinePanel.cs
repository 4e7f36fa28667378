/*
 * Hosts a vertical stack of timeline tracks and keeps them in step with the project: a media
 * strip, text tracks inside a nested StackPanel, a background audio track and an audio track, plus
 * a tick ruler whose PlayLine is the playhead. Project changes arrive through the callback
 * registered with ApiClient in the constructor. OnProjectOperEvent dispatches them by
 * ProjectOperStatus to handlers that rebuild tracks, recompute start times and move the playhead,
 * and it forwards any status without a handler to OnStoryTimelineEvent. Frame and pixel
 * conversions (CalcuateLocation, CalcuateTime, CalcuateStartTime, CalcuateWidth) measure through
 * the media strip's items. Mouse input drives rubber-band selection through an adorner, edge
 * scrolling while dragging, and material drops. Selection lives in a lazily created
 * SelectionService, and m_editTimeLineItem remembers the first selected item so a repeated
 * image-clip selection does not refresh the edit panel.
 */
using SelneTro.Infrastructure.Helpers;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Base;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.RatioModel;
using SelneTro.Models.OperationFlow;
using SelneTro.DependencyInjection;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Selector;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.TimeLine.Video;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.Bll.Services;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CommandManager = System.Windows.Input.CommandManager;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Unitity;
using SelneTro.StoryTimeline.Unitity.Speed;

namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// A vertical StackPanel whose direct Border children hold the media and audio panels, and
    /// whose nested StackPanel holds the text tracks. The lookup methods below depend on that
    /// layout.
    /// </summary>
    public class TimeLinePanel : StackPanel
    {
        #region 属性
        /// <summary>
        /// Resolved from the application's services in the constructor. It stays unset in design
        /// mode.
        /// </summary>
        ILog m_logger;
        /// <summary>
        /// Registered with TimeConverter.DefaultUnitSize as its default. Each change runs
        /// OnUnitSizeValueChanged, which copies the value into every track panel.
        /// </summary>
        public static readonly DependencyProperty UnitSizeProperty =
            DependencyProperty.Register("UnitSize", typeof(double), typeof(TimeLinePanel),
                new PropertyMetadata(TimeConverter.DefaultUnitSize, OnUnitSizeValueChanged));

        /// <summary>
        /// The zoom scale shared with the track panels. Item conversions use each item's own
        /// UnitSize through TimeConverter.ConvertToDistance and ConvertFromDistance, so the tracks
        /// must receive the same value for pixels and frames to line up.
        /// </summary>
        public double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            set { SetValue(UnitSizeProperty, value); }
        }


        /// <summary>
        /// Registered with no change callback. GetPlayLine returns null until this is set, and the
        /// zoom callback and most playhead code read TimeLineTick.PlayLine directly.
        /// </summary>
        public static readonly DependencyProperty TimeLineTickProperty =
            DependencyProperty.Register("TimeLineTick", typeof(TimeLineTick), typeof(TimeLinePanel), new PropertyMetadata(null));

        //时间刻度
        public TimeLineTick TimeLineTick
        {
            get { return (TimeLineTick)GetValue(TimeLineTickProperty); }
            set { SetValue(TimeLineTickProperty, value); }
        }


        /// <summary>
        /// Signature of the event that receives project operations this panel does not fully
        /// consume itself.
        /// </summary>
        public delegate void StoryTimelineDelegate(ProjectOperEntity medisStatusEntity);
        /// <summary>
        /// Raised with every status that has no entry in _dicProjectOperEvent. The SetSelection and
        /// TransitionEdit handlers also raise it, so subscribers see those statuses too.
        /// </summary>
        public event StoryTimelineDelegate OnStoryTimelineEvent;
        /// <summary>
        /// 播放指针拖拽开始
        /// </summary>
        private bool isMouseDown = false;

        // 保存编辑操作选中item
        ITimeLineItem m_editTimeLineItem;
        #endregion
        /// <summary>
        /// Maps each ProjectOperStatus to its handler. It is built once in InitProjectOperEvent and
        /// stays null in design mode.
        /// </summary>
        private Dictionary<ProjectOperStatus, Action<ProjectOperEntity>> _dicProjectOperEvent;

        #region 方法
        /// <summary>
        /// Pushes the new zoom to every track, redraws the tick and playhead, then keeps the
        /// playhead in view.
        /// </summary>
        private static void OnUnitSizeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TimeLinePanel timeLinePanel)
            {
                // Reads the property back from the panel rather than from e.NewValue. After
                // SetValue the two hold the same value.
                double size = (double)timeLinePanel.GetValue(TimeLinePanel.UnitSizeProperty);
                //Media控制面板
                MediaPanel mediaPanel = timeLinePanel.GetMediaPanel();
                // A missing panel is skipped, so the zoom still reaches the tracks that exist.
                if (mediaPanel != null)
                {
                    mediaPanel.UnitSize = size;
                }
                //Text面板
                foreach (TextPanel textPanel in timeLinePanel.GetTextPanel())
                {
                    textPanel.UnitSize = size;
                }
                //背景声音面板
                VideoPanel backVideoPanel = timeLinePanel.GetBackVideoPanel();
                if (backVideoPanel != null)
                {
                    backVideoPanel.UnitSize = size;
                }
                //声音面板
                VideoPanel videoPanel = timeLinePanel.GetVideoPanel();
                if (videoPanel != null)
                {
                    videoPanel.UnitSize = size;
                }
                // The ruler is redrawn and the playhead is repositioned at the new scale. Both
                // need TimeLineTick to be set.
                timeLinePanel.TimeLineTick.InvalidateVisual();
                timeLinePanel.TimeLineTick.PlayLine.Refresh();

                // Looks up the ancestor ScrollViewer. Without one, the tracks are rescaled but
                // nothing scrolls.
                ScrollViewer scroll = timeLinePanel.FindVisualParent<ScrollViewer>();
                if (scroll != null)
                {

                    // Forces a layout pass so the viewer's extent and the playhead's position
                    // reflect the new zoom before they are measured.
                    scroll.UpdateLayout();
                    // The playhead frame is read after UpdateLayout, and the scroll runs at
                    // Background priority so it sees the new zoom layout.
                    var startTime = (int)timeLinePanel.GetPlayLine().StartTime;
                    // The captured startTime is a whole frame, truncated from the playhead's
                    // StartTime.
                    scroll.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Frame 0 always returns the view to its left end, whatever the current
                        // offset.
                        if (startTime == 0)
                        {
                            scroll.ScrollToLeftEnd();
                        }
                        else
                        {
                            //移动到播放位置
                            double offset = scroll.HorizontalOffset;
                            // The point (offset, 0) is mapped from playhead coordinates into
                            // viewer coordinates, so the result is offset plus the playhead's x
                            // inside the viewport. Example: offset 300, playhead drawn at viewport
                            // x 900, ActualWidth 800 gives 1200, which is beyond 1100, so the view
                            // scrolls to 1200.
                            Point realCenter = new Point(offset, 0);
                            Point newCenter = timeLinePanel.TimeLineTick.PlayLine.TransformToVisual(scroll).Transform(realCenter);
                            //判断指针是否超反方向界
                            if (newCenter.X > scroll.ActualWidth + offset || newCenter.X < offset)
                            {
                                // Scrolling to that x puts the playhead at the viewport's left
                                // edge.
                                scroll.ScrollToHorizontalOffset(newCenter.X);
                            }
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Redraws the playhead at its current StartTime without moving it or seeking.
        /// </summary>
        public void RefreshPosition()
        {
            GetPlayLine().Refresh();
        }
        /// <summary>
        /// Keeps the playhead frame visible. The frame is converted to a pixel through the media
        /// strip, and the view scrolls only when that pixel is outside the visible window.
        /// </summary>
        internal void AutoScroll(int position)
        {
            ScrollViewer scroll = this.FindVisualParent<ScrollViewer>();
            if (scroll != null)
            {
                if (position == 0)
                {
                    scroll.ScrollToLeftEnd();
                }
                else
                {
                    //移动到播放位置
                    double offset = scroll.HorizontalOffset;
                    // Left stays 0 when CalcuateLocation finds no time-bearing media item. If the
                    // view is already scrolled, 0 is left of the offset and the view returns to
                    // the start.
                    double left = 0;
                    // Back-fps mode maps an item's last frame onto its right edge, so the last
                    // frame of the project stays reachable.
                    this.CalcuateLocation(position, ref left, true);


                    // The pixel is in the media strip's content coordinates and is compared
                    // against the window from HorizontalOffset to HorizontalOffset + ActualWidth.
                    Point realCenter = new Point(left, 0);
                    //判断指针是否超反方向界
                    if (realCenter.X > scroll.ActualWidth + offset || realCenter.X < offset)
                    {
                        scroll.ScrollToHorizontalOffset(realCenter.X);
                    }
                    else
                    {
                        // While the playhead is being dragged within 20 px of the right edge or
                        // beyond it, the view scrolls 20 px per call.
                        if (VisualHelper.FindVisualParent<TimeLinePlayItem>(Mouse.DirectlyOver as DependencyObject) != null && Mouse.LeftButton == MouseButtonState.Pressed)
                        {
                            // The pointer position is read in viewport coordinates, so ActualWidth
                            // is the right edge.
                            Point position1 = Mouse.GetPosition(scroll);
                            // Example: ActualWidth 800 with the pointer at 785 gives a distance of
                            // 15, which is under 20, so the view scrolls right by 20. A pointer at
                            // 820 is past the edge and scrolls too.
                            if (scroll.ActualWidth < position1.X || Math.Abs(scroll.ActualWidth - position1.X) < 20)
                            {
                                scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset + 20);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Preview runs before the children handle the press, so the flag is set even when an item
        /// handles the click itself.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Walks up from the element under the pointer, so a press on any part of an item's
            // template counts.
            TimeLineItemControl itemControl = VisualHelper.FindVisualParent<TimeLineItemControl>(Mouse.DirectlyOver as DependencyObject);

            // Drag-scrolling is armed only when the press lands on a timeline item.
            this.isMouseDown = itemControl != null;

            // Makes the panel its own focus scope on the first press. Later presses skip the call.
            if (!FocusManager.GetIsFocusScope(this))
            {
                FocusManager.SetIsFocusScope(this, true);
            }
        }

        /// <summary>
        /// Each preview move while an item press is held may nudge the scroll by 5 px through
        /// DragScroll.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (isMouseDown)
            {
                DragScroll();
            }
        }

        /// <summary>
        /// Release always disarms drag scrolling, whether or not it was armed.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            this.isMouseDown = false;
        }


        /// <summary>
        /// Every mouse-up refreshes the edit panel from the current selection and the playhead
        /// frame.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            SelectedClipContent();
        }

        /// <summary>
        /// Sends the selection, the items under the playhead, the playhead frame and the refresh
        /// flag to ApiClient.UpdatePreviewEdit. The frame text comes from the messenger
        /// registration in the constructor. With no frame, the playhead's current position is used.
        /// </summary>
        internal void UpdatePreviewEdit(string frame = null)
        {
            bool updateEdit = true;
            // Taken from the playhead before any override, and truncated to an int when it is
            // sent.
            double seekFrame = GetPlayLine().StartTime;
            if (!string.IsNullOrEmpty(frame))
            {
                // A frame given as text must parse as an int, or int.Parse throws. It also moves
                // the playhead.
                seekFrame = int.Parse(frame);
                GetPlayLine().StartTime = seekFrame;
            }
           
            // Selected items, with any text-effect image clip replaced by its linked text control.
            List<ITimeLineItem> selectItems = GetSelectionTimeLineItems();
            // Text items under the playhead, plus the media clip there if it is a text effect.
            var timeLineSelectionItems = GetTimeLineItemByPosition();
            ITimeLineItem firstItem = selectItems.FirstOrDefault();
            if (firstItem != null && firstItem.TimeLineItemType == TimeLineItemType.ImageClip)
            {
                // For an image clip, the edit panel is refreshed only when the first selected item
                // differs from the one last edited.
                updateEdit = firstItem != m_editTimeLineItem ? true : false;
            }
            // Remembered whatever its type, so a later image-clip selection is compared with this
            // item.
            m_editTimeLineItem = firstItem;
            if (selectItems.Count > 1)
            {
                // With a multi-selection, no single item is remembered as edited, so the next
                // single image-clip selection always refreshes.
                m_editTimeLineItem = null;
            }
            // The same selection gathering is used by SelectedClipContent, which sends the result
            // to a different ApiClient call.
            ApiClient.UpdatePreviewEdit((int)seekFrame, selectItems, timeLineSelectionItems, updateEdit);
        }

        /// <summary>
        /// Same flow as UpdatePreviewEdit, but the frame always comes from the playhead and the
        /// result goes to ApiClient.SelectedClipContent. Mouse-up, mouse-leave with the button
        /// held, select-all and selection events call it.
        /// </summary>
        internal void SelectedClipContent(List<ITimeLineItem> historySelectionItems = null)
        {
            bool updateEdit = true;
            double seekFrame = GetPlayLine().StartTime;
            List<ITimeLineItem> selectItems = GetSelectionTimeLineItems();
            var timeLineSelectionItems = GetTimeLineItemByPosition();
            ITimeLineItem firstItem = selectItems.FirstOrDefault();
            if (firstItem != null && firstItem.TimeLineItemType == TimeLineItemType.ImageClip)
            {
                // Example: clicking the same image clip twice sends updateEdit true the first time
                // and false the second, because the clip is by then stored in m_editTimeLineItem.
                updateEdit = firstItem != m_editTimeLineItem ? true : false;
            }
            m_editTimeLineItem = firstItem;
            if (selectItems.Count > 1)
            {
                m_editTimeLineItem = null;
            }
            // The playhead position is truncated to a whole frame for the call.
            ApiClient.SelectedClipContent((int)seekFrame, selectItems, timeLineSelectionItems, updateEdit);
        }

        /// <summary>
        /// Returns false only when each list holds exactly one item and it is the same image clip
        /// in both. Any other combination, including a null list, returns true.
        /// </summary>
        bool CheckUpdateProperties(List<ITimeLineItem> timeLineSelectionItems, List<ITimeLineItem> selectionItems)
        {
            if (timeLineSelectionItems != null && timeLineSelectionItems.Count == 1
                && selectionItems != null && selectionItems.Count == 1)
            {
                var timeLineSelectionItem = timeLineSelectionItems.FirstOrDefault();
                var selectionItem = selectionItems.FirstOrDefault();
                if (timeLineSelectionItem != null && selectionItem != null
                    && selectionItem.TimeLineItemType == TimeLineItemType.ImageClip
                    && timeLineSelectionItem == selectionItem)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取当前选中的itemId
        /// </summary>
        /// <returns></returns>
        private List<ITimeLineItem> GetSelectionTimeLineItems()
        {
            // An empty list is returned when nothing is selected.
            List<ITimeLineItem> selectionItems = new List<ITimeLineItem>();
            // OfType drops selected objects that are not timeline items.
            var currentSelectionItems = SelectionService.CurrentSelection.OfType<ITimeLineItem>();
            if (currentSelectionItems != null && currentSelectionItems.Any())
            {
                //选中的是文本
                IList<TimeLineItemControl> lstTimeLineItemControl = GetTimeLineItemControlOfText();
                // Count() and ElementAt(i) run over the filtered sequence again on each pass, so
                // the selection must not change during the loop.
                for (int i = 0; i < currentSelectionItems.Count(); i++)
                {
                    ITimeLineItem timeLineItem = currentSelectionItems.ElementAt(i);
                    // Only image clips that implement ITextEffect and report IsTextEffect are
                    // redirected. Every other selected item passes through unchanged.
                    if (timeLineItem.TimeLineItemType == TimeLineItemType.ImageClip
                        && timeLineItem is ITextEffect textEffect
                        && textEffect.IsTextEffect)
                    {
                        TimeLineItemControl itemControl = timeLineItem as TimeLineItemControl;
                        // A selected text-effect image clip is replaced by its linked text
                        // control, which may be null if none has a matching ParentID.
                        TimeLineItemControl parent = lstTimeLineItemControl.FirstOrDefault(t => t.ParentID == itemControl.ID);
                        // The list keeps the selection's order and count, with the linked text
                        // control in place of the clip.
                        selectionItems.Add(parent);
                    }
                    else 
                    {
                        // Non-effect items are added as they are.
                        selectionItems.Add(timeLineItem);
                    }
                }
            }
            return selectionItems;
        }

        private List<ITimeLineItem> GetTimeLineItemByPosition()
        {
            // The playhead frame is truncated, so 12.9 tests as frame 12.
            int position = (int)GetPlayLine().StartTime;
            List<ITimeLineItem> timeLineItems = new List<ITimeLineItem>();
            //选中的是文本
            foreach (var item in GetTimeLineItemControlOfText())
            {
                // Matches use the half-open range [start, start + duration) on truncated frames.
                if ((int)item.StartTime <= position && (int)(item.StartTime + item.Duration) > position)
                {
                    timeLineItems.Add(item);
                }
            }
            // A transition at this frame resolves to a neighbouring clip inside
            // GetMediaItemByTime, so that clip is tested here instead.
            MediaItem mediaItem = GetMediaItemByTime(position);
            if (mediaItem != null && mediaItem.IsTextEffect)
            {
                timeLineItems.Add(mediaItem);
            }

            return timeLineItems;
        }

        /// <summary>
        /// Leaving the panel while the left button is held also refreshes the edit panel from the
        /// current selection, as OnMouseUp does on release.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                SelectedClipContent();
            }
        }

        /// <summary>
        /// 拖动时滚动条滚动处理
        /// </summary>
        internal void DragScroll()
        {
            // Without an ancestor ScrollViewer, dragging never scrolls.
            ScrollViewer scroll = this.FindVisualParent<ScrollViewer>();
            if (scroll != null)
            {
                //判断指针是否超出界范围
                Point point = Mouse.GetPosition(scroll);
                // A pointer left of the viewport scrolls back 5 px per move, and one at or within
                // 5 px of the right edge scrolls forward 5 px.
                if (point.X < 0)
                {
                    // Example: offset 200 becomes 195 on one move. Repeated moves keep stepping
                    // left while the pointer stays outside.
                    scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset - 5);
                }
                else
                {
                    // Example: ActualWidth 800 with the pointer at 797 gives a distance of 3,
                    // which is under 5, so the view scrolls right by 5.
                    if (scroll.ActualWidth < point.X || Math.Abs(scroll.ActualWidth - point.X) < 5)
                    {
                        scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset + 5);
                    }
                }
            }
        }
        #endregion 方法

        #region 拖动素材

        /// <summary>
        /// Only calls the base handler. The panel adds no drag-enter handling of its own.
        /// </summary>
        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
        }


        /// <summary>
        /// Only calls the base handler. The panel adds no drag-leave handling of its own.
        /// </summary>
        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
        }

        /// <summary>
        /// 拖动素材
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrop(DragEventArgs e)
        {
            // Adds one dropped title or text material at the frame under the drop point, on a
            // chosen text track or on one picked by the API.
            base.OnDrop(e);
            m_logger.Log(LogType.Info, $"drag add material to timelinepanel {e.OriginalSource}");
            // The drop target must be the Border that raised the event, not one of its
            // descendants.
            Border border = e.OriginalSource as Border;
            if (border == null)
            {
                return;
            }

            // The drop is accepted only on an empty Border.
            if (border.Child != null)
            {
                return;
            }
            // Data in any other format gives null, and the drop is ignored.
            List<MaterialModel> model = e.Data.GetData(typeof(List<MaterialModel>)) as List<MaterialModel>;
            m_logger.Log(LogType.Info, $"drag add material {model?.Count}");
            // Only a single dropped material of type Title or Text is added.
            if (model == null || model.Count > 1)
            {
                return;
            }
            // FirstOrDefault gives null for an empty list, and that case returns below.
            var materail = model.FirstOrDefault();
            if (materail == null || (materail._Type != MaterialType.Title && materail._Type != MaterialType.Text))
            {
                return;
            }
            // Playback is paused before the timeline is changed.
            Pause();
            m_logger.Log(LogType.Info, $"drag add material {materail.DisplayName} {materail._Type}");
            // Visible text panels in reverse visual-tree order. The index sent to the API is a
            // position in this list.
            List<TextPanel> textlist = this.GetTextPanel();
            int? index = null;
            TextPanel newPanel = null;
            // The drop point is measured in this panel's coordinates and converted to a frame
            // through the media strip's items.
            Point dragPoint = e.GetPosition(this);
            double startTime = 0;
            // CalcuateStartTime rounds to a whole frame, so the cast keeps that value.
            CalcuateStartTime(dragPoint.X, ref startTime);
            var frame = (int)startTime;
            // A material with a TextType goes to the first text track. Otherwise it goes to the
            // first empty track, and it is refused over a text-effect clip.
            if (!string.IsNullOrEmpty(materail.TextType) && textlist.Count > 0)
            {
                // The first entry of the reversed list, so the last visible text panel in the
                // visual tree.
                var textPanel = textlist.FirstOrDefault();
                newPanel = textPanel;
                m_logger.Log(LogType.Info, $"drag add {materail.TextType} material {materail.DisplayName} {materail._Type}");
            }
            else 
            {
                //判断是否存在于动画文字的位置轨道
                var mediaItem = this.GetMediaItemByTime(frame);
                if (mediaItem != null && mediaItem.IsTextEffect)
                {
                    m_logger.Log(LogType.Info, $"drag add text,title can't add text material {materail.DisplayName} {materail._Type}");
                    return;
                }

                // When no text panel is empty, newPanel stays null and the API chooses the track.
                foreach (TextPanel text in textlist)
                {
                    if (text.Children.Count == 0)
                    {
                        newPanel = text;
                        break;
                    }
                }
            }
            if (newPanel != null)
            {
                // newPanel was taken from textlist, so the index is always a valid position.
                index = textlist.IndexOf(newPanel);
            }
            // A null index lets the API choose the track.
            ApiClient.BatchAddMaterial(this, model, null, frame, index, null, null);
        }

        #endregion 拖动素材

        /// <summary>
        /// 播放进度
        /// </summary>
        /// <param name="position"></param>
        internal void Seek(int position, bool isSendSeekCommand = true)
        {
            // Negative positions clamp to 0.
            if (position < 0)
            {
                // Example: -30 is sent as frame 0, both to the playhead and to the player.
                position = 0;
            }
            // Writes each seek frame to the console output.
            Console.WriteLine($"time track send seek : {position}");
            // Requires TimeLineTick to be set, since the playhead is used directly.
            TimeLinePlayItem playerLine = this.GetPlayLine();
            // Assigning an equal StartTime would not redraw, so the playhead is refreshed
            // explicitly.
            if (playerLine.StartTime == position)
            {
                playerLine.Refresh();
            }
            else
            {
                playerLine.StartTime = position;
            }
            // The view scrolls to the new frame before the player is told to seek.
            this.AutoScroll(position);
            if (isSendSeekCommand)
            {
                // Only this path seeks the player. RefreshPlayLine passes false to skip it.
                ApiClient.Seek(position, "");
            }
        }

        /// <summary>
        /// Moves the playhead without seeking the player.
        /// </summary>
        internal void RefreshPlayLine(int position)
        {
            // Used when the player reports its position, so the playhead follows without sending a
            // seek back.
            Seek(position, false);
        }

        /// <summary>
        /// The project side's edit services (media, filters, transitions, animation) and data.
        /// </summary>
        public OptManager Operator { get; set; }

        /// <summary>
        /// Undo/redo history of the edits made through the older command classes.
        /// </summary>
        private readonly IURControl urControl = new URControl();

        /// <summary>
        /// Empties the undo/redo history (after a project is created, opened or saved).
        /// </summary>
        internal void ClearCommand()
        {
            urControl.Dispose();
        }

        /// <summary>
        /// 暂停视频
        /// </summary>
        internal void Pause()
        {
            // Called before a drop adds material.
            ApiClient.Pause(true, null);
        }

        /// <summary>
        /// Sets up logging, vertical layout, the preview-edit message and the project operation
        /// callback. None of these run in the designer.
        /// </summary>
        public TimeLinePanel()
        {
            // In the designer, the logger and the dispatch table stay null and no callback is
            // registered.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_logger = Application.Current.GetService<ILog>();
                // The tracks stack top to bottom.
                this.Orientation = Orientation.Vertical;
                // The message carries a frame as text, which UpdatePreviewEdit parses and moves
                // the playhead to.
                MessengerHelper.Register<string>(this, MessageTokenType.UpdatePreviewEditSelectItem, (s) =>
                {
                    UpdatePreviewEdit(s);
                });
                // The table is filled before the callback is registered, so the first event
                // ApiClient raises already finds its handler.
                this.InitProjectOperEvent();
                ApiClient.SetProjectOperEvent(this.OnProjectOperEvent);
            }
        }

        /// <summary>
        /// Single entry point for project operations, both live ones from ApiClient and replayed
        /// ones from RestoreProjectItem.
        /// </summary>
        private void OnProjectOperEvent(ProjectOperEntity projectOperEntity)
        {
            // Statuses with a handler are handled here. Any other status is forwarded to
            // OnStoryTimelineEvent subscribers.
            if (_dicProjectOperEvent.TryGetValue(projectOperEntity.Status, out Action<ProjectOperEntity> action))
            {
                // The handler runs synchronously on the caller's thread.
                action(projectOperEntity);
            }
            else 
            {
                OnStoryTimelineEvent?.Invoke(projectOperEntity);
            }
        }

        /// <summary>
        /// Builds the table from scratch each call. Every status is assigned once, and
        /// MaterialUploadSuccess and MaterailReplace share OnAfterTrackAddEvent.
        /// </summary>
        private void InitProjectOperEvent()
        {
            _dicProjectOperEvent = new Dictionary<ProjectOperStatus, Action<ProjectOperEntity>>();
            _dicProjectOperEvent[ProjectOperStatus.CreateProject] = this.OnAfterCreateProjectEvent;
            _dicProjectOperEvent[ProjectOperStatus.TrackAdd] = this.OnTrackAddEvent;
            _dicProjectOperEvent[ProjectOperStatus.MaterialUploadSuccess] = this.OnAfterTrackAddEvent;
            _dicProjectOperEvent[ProjectOperStatus.MaterailReplace] = this.OnAfterTrackAddEvent;
            _dicProjectOperEvent[ProjectOperStatus.TrackDelete] = this.OnTrackDeleteEvent;
            _dicProjectOperEvent[ProjectOperStatus.AnimationText] = this.OnAfterAnimationTextOper;
            _dicProjectOperEvent[ProjectOperStatus.BatchMaterialAdd] = this.OnAfterBatchMaterialAddEvent;
            _dicProjectOperEvent[ProjectOperStatus.BatchMaterialDeleteEnd] = this.OnAfterBatchMaterialDeleteEvent;
            _dicProjectOperEvent[ProjectOperStatus.BatchSplitEnd] = this.OnAfterBatchSplitEvent;
            _dicProjectOperEvent[ProjectOperStatus.TransitionApplyAllEnd] = this.OnAfterTransitionApplyAllEvent;
            _dicProjectOperEvent[ProjectOperStatus.TransitionEdit] = this.OnAfterTransitionEditEvent;
            _dicProjectOperEvent[ProjectOperStatus.TransitionApplyAllEdit] = this.OnAfterApplyAllTransitionEdit;
            _dicProjectOperEvent[ProjectOperStatus.UpdateMediaPanel] = this.OnUpdateMediaPanel;
            _dicProjectOperEvent[ProjectOperStatus.RestoreProject] = this.OnAfterRestoreProjectEvent;
            _dicProjectOperEvent[ProjectOperStatus.ClearAll] = this.OnCleanStoryTimelineEvent;
            _dicProjectOperEvent[ProjectOperStatus.FullSplitEnd] = this.OnAfterFullSplitEvent;
            _dicProjectOperEvent[ProjectOperStatus.MediaEffectApplyAll] = this.OnAfterMediaEffectApplyAllEvent;
            _dicProjectOperEvent[ProjectOperStatus.SetSelection] = this.OnSetSelectionEvent;
            _dicProjectOperEvent[ProjectOperStatus.ChangeAspectRatio] = this.OnAfterChangeAspectRatioEvent;
        }

        /// <summary>
        /// Recomputes media clip start times. It expects the media panel to exist.
        /// </summary>
        private void OnUpdateMediaPanel(ProjectOperEntity operEntity)
        {
            MediaPanel mediaPanel = GetMediaPanel();
            mediaPanel.UpdateAllStartTime();
        }

        /// <summary>
        /// Relays the new AspectRatio to messenger listeners and changes nothing on the timeline
        /// itself.
        /// </summary>
        private void OnAfterChangeAspectRatioEvent(ProjectOperEntity operEntity)
        {
            MessengerHelper.Send<AspectRatioModel>(MessageTokenType.ChangeAspectRatio, operEntity.AspectRatio);
        }

        /// <summary>
        /// Snapshots the old selection, then clears it, so subscribers apply the new selection
        /// starting from empty. Cast requires every selected object to be an ITimeLineItem.
        /// </summary>
        private void OnSetSelectionEvent(ProjectOperEntity medisStatusEntity)
        {
            //选中之前选中
            var historySelections = SelectionService.CurrentSelection.Cast<ITimeLineItem>().ToList();
            SelectionService.ClearSelection();
            OnStoryTimelineEvent?.Invoke(medisStatusEntity);
            if (medisStatusEntity.Selection.UpdateSelectionEdit)
            {
                SelectedClipContent(historySelections);
            }
        }

        /// <summary>
        /// Recomputes start times on the media, audio and each visible text track, then redraws the
        /// ruler. Missing media or audio panels are skipped.
        /// </summary>
        public void UpdateAllTrack()
        {
            GetMediaPanel()?.UpdateAllStartTime();
            GetVideoPanel()?.UpdateAllStartTime();
            this.GetTextPanel().ForEach(txtPanel =>
            {
                if (txtPanel != null)
                {
                    txtPanel.UpdateAllStartTime();
                }
            });
            this.TimeLineTick.InvalidateVisual();
        }

        /// <summary>
        /// Rebuilds the timeline from saved operations. The playhead returns to 0 first, and the
        /// view scrolls to the bottom track afterwards.
        /// </summary>
        private void OnAfterRestoreProjectEvent(ProjectOperEntity operEntity)
        {
            TimeLinePlayItem playLine = GetPlayLine();
            playLine.StartTime = 0;
            var lstRestoreProject = operEntity.Tag as List<RestoreProjectEntity>;
            RestoreProject(lstRestoreProject);
            SelectedClipContent(null);
            var scroll = VisualHelper.FindVisualParent<ScrollViewer>(this);
            if (scroll != null)
            {
                scroll.ScrollToBottom();
            }

            // The player limits are sent only when the entity carries a TotalTime.
            SendPlayViewMaxTime(0, operEntity.TotalTime);

        }

        /// <summary>
        /// Replays saved operations in a fixed order: background audio and audio inside open
        /// transactions, then media after start times are recomputed, then text, then media
        /// effects. Each panel must exist.
        /// </summary>
        void RestoreProject(List<RestoreProjectEntity> lstRestoreProject)
        {

            MediaPanel mediaPanel = GetMediaPanel();
            VideoPanel videoPanel = GetVideoPanel();
            List<TextPanel> lstTextPanel = GetTextPanel();

            // All track panels open a transaction before the background audio and audio are
            // replayed, and close it afterwards. Media, text and effects are replayed outside it,
            // after media start times are recomputed.
            mediaPanel.BeginTransaction();
            videoPanel.BeginTransaction();
            lstTextPanel.ForEach(k => k.BeginTransaction());


            // Find returns the first entry of each type, so a second entry of the same type is not
            // replayed.
            var backVideoData = lstRestoreProject.Find(t => t.Type == RestoreEnum.BackVideo);
            if (backVideoData != null)
            {
                this.RestoreProjectItem(backVideoData);
            }

            var audioData = lstRestoreProject.Find(t => t.Type == RestoreEnum.Audio);
            if (audioData != null)
            {
                this.RestoreProjectItem(audioData);
            }


            mediaPanel.EndTransaction();
            videoPanel.EndTransaction();
            lstTextPanel.ForEach(k => k.EndTransaction());

            // Media start times must be settled before media, text and effects are restored,
            // because those use positions on the media track.
            mediaPanel.UpdateAllStartTime();

            var mediaData = lstRestoreProject.Find(t => t.Type == RestoreEnum.Media);
            if (mediaData != null)
            {
                this.RestoreProjectItem(mediaData);
            }
            var textData = lstRestoreProject.Find(t => t.Type == RestoreEnum.Text);
            if (textData != null)
            {
                this.RestoreProjectItem(textData);
            }

            var mediaEffectData = lstRestoreProject.Find(t => t.Type == RestoreEnum.MediaEffect);
            if (mediaEffectData != null)
            {
                this.RestoreProjectItem(mediaEffectData);
            }
            // The audio track's start times are recomputed last, after media and text are in
            // place.
            videoPanel.UpdateAllStartTime();
            //刷新时间刻度
            this.TimeLineTick.InvalidateVisual();

        }

        /// <summary>
        /// Operations are replayed in list order. Statuses without a handler reach
        /// OnStoryTimelineEvent just as live events do.
        /// </summary>
        void RestoreProjectItem(RestoreProjectEntity projectEntity)
        {
            foreach(var operEntity in projectEntity.ProjectOpers)
            {
                // Restored operations go back through the same dispatcher as live events, so
                // restore and live editing share handlers.
                this.OnProjectOperEvent(operEntity);
            }

        }

        /// <summary>
        /// Sends the current and total time to the player view as one pair. A null in either one
        /// sends nothing.
        /// </summary>
        private void SendPlayViewMaxTime(int? currentTime, int? totalTime)
        {
            if (currentTime.HasValue && totalTime.HasValue)
            {
                MessengerHelper.Send<Tuple<int, int>>(MessageTokenType.SendPlayerMaxTime, Tuple.Create(currentTime.Value, totalTime.Value));
            }
        }

        /// <summary>
        /// A new project starts with the playhead at frame 0 and a redrawn ruler.
        /// </summary>
        private void OnAfterCreateProjectEvent(ProjectOperEntity medisStatusEntity)
        {
            this.GetPlayLine().StartTime = 0;
            this.TimeLineTick.InvalidateVisual();
        }

        /// <summary>
        /// Runs the full teardown in Clear.
        /// </summary>
        private void OnCleanStoryTimelineEvent(ProjectOperEntity medisStatusEntity)
        {
            Clear();
        }

        /// <summary>
        /// Inserts a new text track at index 0 of the first StackPanel found below this panel,
        /// bound to TrackContent through DataContext. With no such StackPanel, the panel is created
        /// but never shown.
        /// </summary>
        private void OnTrackAddEvent(ProjectOperEntity medisStatusEntity)
        {

            StackPanel trackPanel = this.FindVisualChild<StackPanel>().FirstOrDefault();
            var track = medisStatusEntity.TrackContent;
            //textpanel
            TextPanel temp = new TextPanel(this);
            temp.DataContext = track;

            trackPanel?.Children.Insert(0, temp);
        }

        /// <summary>
        /// Asks the track headers to refresh, then refreshes the preview edit at the current
        /// playhead.
        /// </summary>
        private void OnAfterTrackAddEvent(ProjectOperEntity medisStatusEntity)
        {
            MessengerHelper.Send<bool>(TimeLineTokenType.UpdeteShowTrackHead, true);

            // APP需要根据播放时间选中文字动画
            UpdatePreviewEdit();
        }

        /// <summary>
        /// Looks up the track among the visible text panels by TrackID. A hidden or unknown track
        /// is left in place.
        /// </summary>
        private void OnTrackDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            StackPanel trackPanel = this.FindVisualChild<StackPanel>().FirstOrDefault();
            var track = medisStatusEntity.TrackContent;
            string trackId = track.ID;
            TextPanel panel = this.GetTextPanel().Find(t => t.TrackID == trackId);
            if(panel != null)
            {
                trackPanel?.Children.Remove(panel);
                // Disposed after removal, so the panel is out of the tree before it releases its
                // resources.
                panel.Dispose();
                panel = null;
            }
        }

        /// <summary>
        /// Moves the playhead to the operation's seek frame without seeking the player.
        /// </summary>
        private void OnAfterAnimationTextOper(ProjectOperEntity medisStatusEntity)
        {
            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// The bool in Tag decides whether every track's start times are recomputed before the
        /// playhead moves.
        /// </summary>
        private void OnAfterBatchMaterialAddEvent(ProjectOperEntity medisStatusEntity)
        {
            MediaPanel mediaPanel = GetMediaPanel();
            // Tag must be a bool, or the cast throws.
            if ((bool)medisStatusEntity.Tag)
            {
                this.UpdateAllTrack();
            }

            SetPlayLine(medisStatusEntity.SeekTime);
            SendPlayViewMaxTime(medisStatusEntity.SeekTime, medisStatusEntity.TotalTime);

            // Only an EditPanel refresh pushes the added clip's parameters to the media edit
            // panel.
            if (medisStatusEntity.RefreshProperty == RefreshUIProperty.EditPanel)
            {
                AddClipContent clipContent = medisStatusEntity.ClipContent;
                mediaPanel?.RefreshMedisEditPanelParam(clipContent);
            }
            

        }

        /// <summary>
        /// After a batch delete, start times on all tracks are recomputed and the playhead moves to
        /// the reported frame.
        /// </summary>
        private void OnAfterBatchMaterialDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            this.UpdateAllTrack();

            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// After a batch split, start times on all tracks are recomputed and the playhead moves to
        /// the reported frame.
        /// </summary>
        private void OnAfterBatchSplitEvent(ProjectOperEntity medisStatusEntity)
        {
           this.UpdateAllTrack();

            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// Tag carries one notice per affected transition. They are applied first, then start times
        /// are recomputed and the playhead redrawn in place.
        /// </summary>
        private void OnAfterTransitionApplyAllEvent(ProjectOperEntity operEntity)
        {
            var notifyModels = operEntity.Tag as List<ProjectOperEntity>;
            UpdateTransitionByApplyAll(notifyModels);

            this.UpdateAllTrack();

            GetPlayLine().Refresh();
        }

        /// <summary>
        /// Each notice's transition content is located on the media strip. Notices with no match,
        /// or with another status, are skipped.
        /// </summary>
        void UpdateTransitionByApplyAll(List<ProjectOperEntity> notifyModels)
        {
            MediaPanel mediaPanel = GetMediaPanel();
            var timeLineItemControls = GetTimeLineItemControlOfText();
            foreach (var notifyModel in notifyModels)
            {
                var content = notifyModel.TransitionContent;
                int index;
                TransitionItem item = mediaPanel.FindTransitionItem(content, out index);
                if (item != null)
                {
                    if (notifyModel.Status == ProjectOperStatus.TransitionApplyAll) 
                    {
                        // Tag carries the transition's previous duration as text for
                        // ChangeTransition.
                        string oldDuration = notifyModel.Tag.ToString();
                        mediaPanel.ChangeTransition(index, item, content, oldDuration, timeLineItemControls);
                    }
                    else if (notifyModel.Status == ProjectOperStatus.TransitionDisabledApplyAll)
                    {
                        TransitionUtil.ChangedDuration(mediaPanel, item, timeLineItemControls);
                        ((TimeLineItemPanel)mediaPanel).Remove(item);
                        // Marking the item as not containing an element makes select-all and the
                        // media lookups skip it.
                        item.ContainElement = false;
                    }
                }
            }
        }

        private void OnAfterTransitionEditEvent(ProjectOperEntity medisStatusEntity)
        {
            // The media strip applies the edited transition first (MediaPanel handles TransitionEdit too).
            OnStoryTimelineEvent?.Invoke(medisStatusEntity);
            // Finds both clips the transition joins, then selects the item that follows clip A.
            MediaPanel mediaPanel = GetMediaPanel();
            var tansitionContent = medisStatusEntity.TransitionContent;
            if (tansitionContent != null)
            {
                var clipAItem = mediaPanel.FindMediaItem(tansitionContent.ClipAID);
                var clipBItem = mediaPanel.FindMediaItem(tansitionContent.ClipBID);
                if (clipAItem != null && clipBItem != null)
                {
                    // Example: clip A at child index 4 means the transition is read from index 5.
                    // If that child is not a TransitionItem, nothing is selected.
                    var clipAIndex = mediaPanel.Children.IndexOf(clipAItem);
                    // The transition is assumed to sit directly after clip A.
                    clipAIndex++;
                    var transion = mediaPanel.Children[clipAIndex] as TransitionItem;
                    if (transion != null)
                    {
                        // Added without clearing, so it joins any existing selection.
                        this.SelectionService.AddToSelection(transion);
                    }
                }
            }
            this.UpdateAllTrack();
            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// Applies each edited transition, selects the one named by TransitionContent, recomputes
        /// start times and moves the playhead.
        /// </summary>
        private void OnAfterApplyAllTransitionEdit(ProjectOperEntity projectOperEntity)
        {
            MediaPanel mediaPanel = GetMediaPanel();
            var transitions = projectOperEntity.Tag as List<AddTransitionContent[]>;
            UpdateTransitionByApplyAllEdit(mediaPanel, transitions);

            //选中当前操作的转场
            AddTransitionContent tansitionContent = projectOperEntity.TransitionContent;
            if (tansitionContent != null)
            {
                var clipAItem = mediaPanel.FindMediaItem(tansitionContent.ClipAID);
                var clipBItem = mediaPanel.FindMediaItem(tansitionContent.ClipBID);
                if (clipAItem != null && clipBItem != null)
                {
                    var clipAIndex = mediaPanel.Children.IndexOf(clipAItem);
                    // As in OnAfterTransitionEditEvent, the transition is read from the child
                    // right after clip A.
                    clipAIndex++;
                    var transition = mediaPanel.Children[clipAIndex] as TransitionItem;
                    if (transition != null)
                    {
                        this.SelectionService.AddToSelection(transition);
                    }
                }
            }

            this.UpdateAllTrack();
            SetPlayLine(projectOperEntity.SeekTime);
        }

        void UpdateTransitionByApplyAllEdit(MediaPanel mediaPanel, List<AddTransitionContent[]> transitions)
        {
            IList<TimeLineItemControl> lstTimeLineItemControl = GetTimeLineItemControlOfText();
            foreach (var transition in transitions)
            {
                // Each pair is [old content, new content], and the lookup uses the old content.
                var oldContent = transition[0];
                var transitionContent = transition[1];
                int index;
                TransitionItem item = mediaPanel.FindTransitionItem(oldContent, out index);
                if (item != null)
                {
                    // Durations are adjusted against the old content first. The item then takes
                    // the new data, and AppTransition applies it at the index found for the old
                    // content.
                    TransitionUtil.ChangedDuration(mediaPanel, item, lstTimeLineItemControl, oldContent);
                    item.UpdateTransitonData(transitionContent);
                    TransitionUtil.AppTransition(mediaPanel, item, index, lstTimeLineItemControl);
                }
            }
        }

        /// <summary>
        /// After a full split, start times on all tracks are recomputed and the playhead moves to
        /// the reported frame.
        /// </summary>
        private void OnAfterFullSplitEvent(ProjectOperEntity medisStatusEntity)
        {
            this.UpdateAllTrack();

            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// Like Seek but without telling the player. Negative frames are ignored here rather than
        /// clamped to 0.
        /// </summary>
        private void SetPlayLine(int seekFrame)
        {
            // Negative seek frames leave the playhead unchanged.
            if (seekFrame < 0)
            {
                return;
            }
            TimeLinePlayItem playLine = this.GetPlayLine();
            if (playLine.StartTime == seekFrame)
            {
                playLine.Refresh();
            }
            else
            {
                playLine.StartTime = seekFrame;
            }
            this.AutoScroll(seekFrame);
        }

        /// <summary>
        /// Sets the playhead directly, with no negative check and no auto-scroll, then refreshes
        /// the media edit panel when the entity carries clip content.
        /// </summary>
        private void OnAfterMediaEffectApplyAllEvent(ProjectOperEntity medisStatusEntity)
        {
            double seekFrame = medisStatusEntity.SeekTime;
            GetPlayLine().StartTime = seekFrame;
            AddClipContent clipContent = medisStatusEntity.ClipContent;
            if (clipContent != null)
            {
                MediaPanel mediaPanel = GetMediaPanel();
                mediaPanel.RefreshMedisEditPanelParam(clipContent);
            }
        }

        /// <summary>
        /// Selects every child of the visible text tracks, the media items and transitions that
        /// contain an element, and every audio item, then refreshes the edit panel. Background
        /// audio items are not added.
        /// </summary>
        public void OnSelectAll(object sender, RoutedEventArgs e)
        {
            List<TextPanel> list = GetTextPanel();
            SelectionService.EndDragSelection();
            foreach (TextPanel panel in list)
            {
                foreach (var item in panel.Children)
                {
                    // The as-cast passes null for a child that is not ISelectable.
                    SelectionService.AddToSelection(item as ISelectable);
                }
            }
            MediaPanel mediaPanel = GetMediaPanel();
            if (mediaPanel != null)
            {
                foreach (var item in mediaPanel.Children)
                {
                    if (item is IContainElement element && element.ContainElement)
                    {
                        SelectionService.AddToSelection(element as ISelectable);
                    }
                }
            }

            VideoPanel videoPanel = GetVideoPanel();
            if (videoPanel != null)
            {
                foreach (var item in videoPanel.Children)
                {
                    SelectionService.AddToSelection(item as ISelectable);
                }
            }
            SelectionService.EndDragSelection();

            SelectedClipContent();
        }

        /// <summary>
        /// Example: one selected text item with IsTextEffect true cannot be deleted. A two-item
        /// selection with that same item can, since only the count is checked.
        /// </summary>
        public void OnCanDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            if (SelectionService.CurrentSelection.Count == 1
            && SelectionService.CurrentSelection[0] is Text.TextItem textItem)
            {
                e.CanExecute = !textItem.IsTextEffect;
            }
            else
            {
                e.CanExecute = SelectionService.CurrentSelection.Count > 0;
            }
        }

        /// <summary>
        /// Deletes the selection, then resets focus so keyboard commands target this panel again.
        /// </summary>
        public void OnDelete(object sender, RoutedEventArgs e)
        {
            // Focus is moved to the scroll viewer and then back to this panel, and commands are
            // requeried so the delete state updates.
            ExecuteDelete();

            ScrollViewer sc = VisualHelper.FindVisualParent<ScrollViewer>(this);

            //强制清除焦点, 是focus不在delete按钮上
            Keyboard.ClearFocus();
            Keyboard.Focus(sc);

            FocusManager.SetIsFocusScope(this, true);

            FocusManager.SetFocusedElement(this, this);
            // Makes WPF re-run CanExecute handlers such as OnCanDelete against the now-empty
            // selection.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// 执行删除操作
        /// </summary>
        private void ExecuteDelete()
        {
            // The API deletes the selected materials first. CheckClearElement then reads the new
            // project total, and DisposeHelper.Collect runs last.
            ApiClient.MaterialBatchDelete(this);

            CheckClearElement();

            DisposeHelper.Collect();
        }

        /// <summary>
        /// 检查时间轴上是否没有元素了，没有需要重置播放指针位置
        /// </summary>
        private void CheckClearElement()
        {
            // The total comes from ApiClient through GetMaxTime, not from the track controls.
            double maxTime = GetMaxTime();
            m_logger.Log(LogType.Info,$"track max time {maxTime}");
            // When the timeline is empty, the playhead returns to frame 0.
            if (maxTime == 0)
            {
                this.Seek(0);
            }
        }
        #region 获取子控件

        /// <summary>
        /// 获取MediaPanel
        /// </summary>
        /// <returns></returns>
        internal MediaPanel GetMediaPanel()
        {
            // Scans only direct Border children and returns the first one holding a MediaPanel, or
            // null.
            MediaPanel result = null;
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is Border border)
                {
                    if (border.Child is MediaPanel mediaPanel)
                    {
                        result = mediaPanel;
                        break;
                    }
                }
            }
            return result;
        }

        internal List<TextPanel> GetTextPanel()
        {
            // Every TextPanel found below this panel, including nested ones and hidden ones.
            List<TextPanel> allTextPanels = this.FindVisualChild<TextPanel>();
            List<TextPanel> textPanels = new List<TextPanel>();
            // Walks the found panels in reverse and keeps only visible ones, so the returned order
            // is the reverse of the visual-tree order.
            for (int i = allTextPanels.Count - 1; i >= 0; i--) 
            {
                var panel = allTextPanels[i];
                // Panels that are collapsed, hidden or not yet shown are left out of the list.
                if (panel.IsVisible)
                {
                    textPanels.Add(panel);
                }
            }
            return textPanels;
        }

        /// <summary>
        /// Adds an empty text track at the top of the track stack and returns it. Returns null when
        /// the stack already holds the maximum number of children.
        /// </summary>
        internal TextPanel AutoAddTextPanel()
        {
            TextPanel newTextpanel = null;
            StackPanel parentPanel = this.FindVisualChild<StackPanel>().FirstOrDefault();

            // The limit counts every child of the track stack, not only text panels.
            if (parentPanel.Children.Count < TrackUtil.MAX_TEXT_TRACK)
            {
                newTextpanel = new TextPanel(this);
                parentPanel?.Children.Insert(0, newTextpanel);
                MessengerHelper.Send<bool>(TimeLineTokenType.UpdeteShowTrackHead, true);
            }
            return newTextpanel;
        }


        /// <summary>
        /// Inserts at the given index. At the limit the control is silently not added.
        /// </summary>
        internal void AddTextPanel(int index, FrameworkElement control)
        {
            StackPanel parentPanel = this.FindVisualChild<StackPanel>().FirstOrDefault();
            if (parentPanel.Children.Count < TrackUtil.MAX_TEXT_TRACK)
            {
                parentPanel?.Children.Insert(index, control);
            }
        }


        /// <summary>
        /// Removes the control from the track stack without disposing it.
        /// </summary>
        internal void DeleteTextPanel(FrameworkElement control)
        {
            StackPanel parentPanel = this.FindVisualChild<StackPanel>().FirstOrDefault();
            if (parentPanel == null)
            {
                return;
            }
            parentPanel.Children.Remove(control);
        }

        /// <summary>
        /// Removes the panel without disposing it. A null panel is ignored.
        /// </summary>
        internal void DeleteTextPanel(TextPanel textPanel)
        {
            StackPanel parentPanel = this.FindVisualChild<StackPanel>().FirstOrDefault();
            if (textPanel != null)
            {
                parentPanel?.Children.Remove(textPanel);
            }
        }


        /// <summary>
        /// Every TimeLineItemPanel below this panel, in the order FindVisualChild returns them.
        /// </summary>
        internal List<TimeLineItemPanel> GetAllTimeLineItemPanel()
        {
            return this.FindVisualChild<TimeLineItemPanel>();
        }

        /// <summary>
        /// Returns -1 when the panel is not in the list.
        /// </summary>
        internal int GetPanelIndex(List<TimeLineItemPanel> itemPanelList, TimeLineItemPanel itemPanel)
        {
            return itemPanelList.IndexOf(itemPanel);
        }

        /// <summary>
        /// Collects the text items and background audio items linked to a parent ID, from visible
        /// text tracks and the background audio track.
        /// </summary>
        internal List<TimeLineItemControl> GetMediaReleation(Guid ID)
        {
            List<TimeLineItemControl> lstTimeLineItemControl = new List<TimeLineItemControl>();

            //获取文字关联的ID
            foreach (TextPanel txtPanel in this.GetTextPanel())
            {
                foreach (var t in txtPanel.Children)
                {
                    if (t is TimeLineItemControl item && item.ParentID == ID)
                    {
                        lstTimeLineItemControl.Add(item);
                    }
                }
            }

            // The background audio panel is expected to exist, since its children are read without
            // a check.
            var backVideoPanel = this.GetBackVideoPanel();
            //关联背景音轨
            foreach (var t in backVideoPanel.Children)
            {
                if (t is TimeLineItemControl item && item.ParentID == ID)
                {
                    lstTimeLineItemControl.Add(item);
                }
            }
            return lstTimeLineItemControl;
        }

        //获取文字关联的ID
        internal IList<TimeLineItemControl> GetTimeLineItemControlOfText()
        {
            // Flattens the item controls of all visible text tracks into one list, in
            // GetTextPanel's reversed track order.
            List<TimeLineItemControl> lstTimeLineItemControl = new List<TimeLineItemControl>();
            List<TextPanel> textPanels = this.GetTextPanel();
            if (textPanels.Count > 0)
            {
                foreach (TextPanel txtPanel in textPanels)
                {
                    if (txtPanel is null)
                    {
                        continue;
                    }
                    for (int i = 0; i < txtPanel.Children.Count; i++)
                    {
                        if (txtPanel.Children[i] is TimeLineItemControl item)
                        {
                            lstTimeLineItemControl.Add(item);
                        }
                    }
                }
            }
            return lstTimeLineItemControl;
        }

        /// <summary>
        /// Returns null until TimeLineTick is set. Most callers use the result without a check.
        /// </summary>
        internal TimeLinePlayItem GetPlayLine()
        {
            if (this.TimeLineTick != null)
            {
                return this.TimeLineTick.PlayLine;
            }
            return null;
        }

        /// <summary>
        /// Among direct Border children, picks the first VideoPanel with IsShowBorder false.
        /// </summary>
        internal VideoPanel GetBackVideoPanel()
        {
            VideoPanel output = null;
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is Border border)
                {
                    VideoPanel temp = border.Child as VideoPanel;
                    // The background track is the first VideoPanel whose border is hidden.
                    if (temp != null && temp.IsShowBorder == false)
                    {
                        output = temp;
                        break;
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Only the last Border is examined. If it holds something other than a VideoPanel, the
        /// result is null.
        /// </summary>
        internal VideoPanel GetVideoPanel()
        {
            // The last Border child is treated as the audio track.
            Border lastPanel = this.Children.OfType<Border>().LastOrDefault();
            if (lastPanel != null)
            {
                return lastPanel.Child as VideoPanel;
            }
            return null;
        }

        /// <summary>
        /// Converts a frame to a pixel on the media strip. When there is no media panel or no
        /// time-bearing media item, left keeps the caller's value.
        /// </summary>
        internal void CalcuateLocation(double startTime, ref double left, bool isBackFps = false)
        {
            MediaPanel mediaPanel = this.GetMediaPanel();
            if (mediaPanel != null)
            {
                MediaItem mediaItem = mediaPanel.Children.OfType<MediaItem>().LastOrDefault(t => t.ContainTime);
                if (mediaItem != null)
                {
                    var maxTime = mediaItem.StartTime + mediaItem.Duration;
                    var end = mediaItem.Left;
                    // Frames past the end of the last time-bearing media item pin the location to
                    // that item's right edge.
                    if (startTime > maxTime)
                    {
                        left = end + mediaItem.Width;
                    }
                    else
                    {
                        // Only items that count toward time are searched, so transitions are never
                        // hit here.
                        var itemControls = mediaPanel.Children.OfType<TimeLineItemControl>().Where(t => t.ContainTime);

                        if (itemControls.Count() > 0)
                        {
                            // Both ends are truncated, so an item from 10.6 for 5 frames matches
                            // frames 10 through 14.
                            TimeLineItemControl itemControl = itemControls.OfType<TimeLineItemControl>()
                                .FirstOrDefault(t => startTime >= (int)t.StartTime && startTime < (int)(t.StartTime + t.Duration));
                            if (itemControl != null)
                            {
                                var currLeft = itemControl.Left;
                                double leftValue = 0;
                                if (!isBackFps)
                                {
                                    // Normal mode converts the frames into the item with the
                                    // item's own UnitSize, so the last frame lands one frame's
                                    // width short of the right edge.
                                    leftValue = TimeConverter.ConvertToDistance(startTime - itemControl.StartTime,
                                    itemControl.UnitSize);
                                }
                                else
                                {
                                    // In back-fps mode the offset is scaled by Width over
                                    // (Duration - 1) frames, so the item's last frame maps to its
                                    // right edge. Example: Width 100, StartTime 0, Duration 11,
                                    // startTime 10 gives 100 * 10 / 10 = 100. Duration 1 makes the
                                    // divisor zero.
                                    leftValue = itemControl.Width * ((startTime - itemControl.StartTime) / (itemControl.Duration - (isBackFps ? 1 : 0)));
                                }
                                left = currLeft + leftValue;
                            }
                            else
                            {
                                // A frame that falls inside no time-bearing item, such as a gap,
                                // resets the location to 0.
                                left = 0;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Converts a pixel on the media strip to a frame. Both arguments are by reference, and
        /// left comes back snapped to that frame's pixel.
        /// </summary>
        internal void CalcuateTime(ref double left, ref double startTime)
        {
            double newLeft = left;
            MediaPanel mediaPanel = this.GetMediaPanel();
            if (mediaPanel != null)
            {
                MediaItem mediaItem = mediaPanel.Children.OfType<MediaItem>().LastOrDefault(t => t.ContainTime);
                if (mediaItem != null)
                {
                    // This first value is overwritten below by the pixel of the project end.
                    double right = mediaItem.Left + mediaItem.Width;

                    int maxTime = (int)GetMaxTime();
                    var offset = maxTime - mediaItem.StartTime;
                    var value = TimeConverter.ConvertToDistance(offset, mediaItem.UnitSize);
                    // Example: maxTime 250 with the last item starting at 200 gives offset 50, so
                    // right is that item's Left plus the distance of 50 frames.
                    right = mediaItem.Left + value;
                    if (newLeft > right)
                    {
                        // Past the project end, the time clamps to the last valid frame (maxTime -
                        // 1), and the left snaps to the pixel of maxTime.
                        startTime = mediaItem.StartTime + offset - 1;
                        newLeft = mediaItem.Left + value;
                    }
                    else
                    {
                        if (mediaPanel.Children.Count > 0)
                        {
                            // Hit testing uses the half-open span [Left, Left + Width), so a pixel
                            // on a shared edge belongs to the right-hand item.
                            TimeLineItemControl itemControl = mediaPanel.Children.OfType<TimeLineItemControl>()
                                .FirstOrDefault(t => newLeft >= t.Left && newLeft < t.Left + t.Width);
                            if (itemControl != null)
                            {
                                // Only items that count toward time convert pixels to frames
                                // directly. The frame count is truncated to an int and the left is
                                // then snapped back onto that whole frame's pixel.
                                if (itemControl is IContainElement && itemControl.ContainTime)
                                {
                                    var currTime = itemControl.StartTime;
                                    // Example: a pixel that converts to 12.7 frames into the item
                                    // gives 12, so startTime is StartTime + 12 and left moves back
                                    // to the pixel of frame 12.
                                    var values = (int)TimeConverter.ConvertFromDistance(left - itemControl.Left,
                                        itemControl.UnitSize);
                                    startTime = currTime + values;
                                    newLeft = itemControl.Left + TimeConverter.ConvertToDistance(values,
                                       itemControl.UnitSize);
                                }
                                else
                                {
                                    int index = mediaPanel.Children.IndexOf(itemControl);
                                    // A hit on an item that carries no time, such as a transition,
                                    // snaps to the end of the media item before it. This assumes
                                    // such an item is never at index 0.
                                    var lastItemControl = mediaPanel.Children[index - 1] as MediaItem;
                                    if (lastItemControl != null)
                                    {
                                        newLeft = lastItemControl.Left + lastItemControl.Width;
                                        // The last frame of the preceding clip, one less than its
                                        // end.
                                        startTime = lastItemControl.StartTime + lastItemControl.Duration - 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // When nothing matches, such as a pixel in a gap, left is returned unchanged and
            // startTime is not touched.
            left = newLeft;
        }

        /// <summary>
        /// 根据项目时长获取最大时间
        /// </summary>
        /// <returns></returns>
        internal double GetMaxTime()
        {
            // The project total from ApiClient. A positive total is passed through
            // TimeConverter.GetFPSLength, and zero or less is returned as it is.
            int time = ApiClient.GetProjectTotalTime();
            // A total of zero or less is returned unconverted.
            if (time > 0)
            {
                time = TimeConverter.GetFPSLength(time);
            }
            return time;
        }

        /// <summary>
        /// Converts a pixel, such as a drop point, to a frame measured from the media item under
        /// it. The media panel must exist.
        /// </summary>
        internal void CalcuateStartTime(double left, ref double startTime)
        {
            MediaPanel mediaPanel = this.GetMediaPanel();
            var itemCount = mediaPanel.Children.Count;
            TimeLineItemControl itemControl = null;
            for (int i = 0; i < itemCount; i++)
            {
                var item = mediaPanel.Children[i] as TimeLineItemControl;
                // Closed range: a pixel on the boundary between two items picks the earlier one.
                // Example: item A at Left 0 with Width 100 and item B at Left 100 both contain
                // 100, and A wins.
                if (left >= item.Left && left <= item.Left + item.Width)
                {
                    itemControl = item;
                    break;
                }
            }
            // A drop point beyond every item measures from the last child. If the panel is empty,
            // startTime is left as the caller passed it.
            if (itemControl == null && itemCount > 0)
            {
                // The as-cast gives null for a last child that is not a timeline item, and
                // startTime then keeps the caller's value.
                itemControl = mediaPanel.Children[itemCount - 1] as TimeLineItemControl;
            }
            if (itemControl != null)
            {
                var value = TimeConverter.ConvertFromDistance(left - itemControl.Left, itemControl.UnitSize);
                startTime = itemControl.StartTime + value;
            }
            // This rounds the computed frame to a whole number, so the result is always integral.
            // Example: 12.6 becomes 13.
            var tempValue = startTime.ToString("#0");
            startTime = int.Parse(tempValue);
        }

        /// <summary>
        /// Returns the pixel width on the media strip covering the frames from startTime up to
        /// startTime + duration, adding the transitions in between. Example with d as distance: A
        /// covers 0 to 100, B covers 100 to 200, startTime 50 and duration 100 give A.Width - d(50)
        /// plus B.Width - d(50).
        /// </summary>
        internal double CalcuateWidth(double startTime, double duration)
        {
            MediaPanel mediaPanel = this.GetMediaPanel();
            int itemCount = mediaPanel.Children.Count;
            int startItemIndex = -1;
            int endItemIndex = -1;
            TimeLineItemControl itemControl;
            for (int i = 0; i < itemCount; i++)
            {
                // Every child is cast without a null check, so the media strip must hold only
                // timeline item controls.
                itemControl = mediaPanel.Children[i] as TimeLineItemControl;
                // The scan stops at the first image clip that carries no time. Items after it
                // never count toward the width.
                if (itemControl.TimeLineItemType == TimeLineItemType.ImageClip && !(itemControl as MediaItem).ContainTime)
                {
                    break;
                }
                //该位置是否在指定的位置内
                if (startTime >= itemControl.StartTime && startTime < (itemControl.StartTime + itemControl.Duration))
                {
                    startItemIndex = i;
                }

                //结束位置是否在指定的位置内
                if ((startTime + duration) > itemControl.StartTime && (startTime + duration) <= (itemControl.StartTime + itemControl.Duration))
                {
                    endItemIndex = i;
                }
            }
            // A start frame that lies inside no counted item yields width 0.
            if (startItemIndex == -1)
            {
                return 0;
            }

            // When the end falls beyond the counted items, the width runs to the last media item
            // that carries time.
            if (endItemIndex == -1)
            {
                // If no media item carries time, IndexOf gives -1, the loop below adds nothing and
                // the width is 0.
                MediaItem mediaItem = mediaPanel.Children.OfType<MediaItem>().LastOrDefault(t => t.ContainTime);
                endItemIndex = mediaPanel.Children.IndexOf(mediaItem);
            }
            double width = 0;
            for (int i = startItemIndex; i <= endItemIndex; i++)
            {
                itemControl = mediaPanel.Children[i] as TimeLineItemControl;
                if (itemControl.ContainTime)
                {
                    // The first item gives only the part after startTime. Any item that ends after
                    // startTime + duration is then trimmed by the overshoot.
                    width += itemControl.Width - TimeConverter.ConvertToDistance(i == startItemIndex ? startTime - itemControl.StartTime : 0, itemControl.UnitSize);
                    // A range that starts and ends in one item has both the front and the back
                    // trimmed from that item.
                    if ((startTime + duration) < (itemControl.StartTime + itemControl.Duration))
                    {
                        width -= TimeConverter.ConvertToDistance(itemControl.StartTime + itemControl.Duration - startTime - duration, itemControl.UnitSize);
                    }
                }
                else if (itemControl.TimeLineItemType == TimeLineItemType.Transtion)
                {
                    // A transition in the range adds its full width, with no trimming.
                    width += itemControl.Width;
                }
            }
            return width;
        }


        /// <summary>
        /// 判断针对整个项目是否在对象的开始时间与结束时间之内
        /// </summary>
        /// <param name="item"></param>
        /// <param name="currentTime"></param>
        /// <param name="minFPS"></param>
        /// <returns></returns>
        private bool ContainOfTimeLineItem(TimeLineItemControl item, double currentTime, int minFPS)
        {
            // Example: start 100, duration 50 and minFPS 2 match frames from 102 up to but not
            // including 148.
            var start = item.StartTime;
            var end = item.StartTime + item.Duration;
            // The window is shrunk by minFPS frames at both ends, so frames right at a clip
            // boundary are not matched.
            return currentTime >= (start + minFPS)
                && currentTime < (end - minFPS);
        }

        /// <summary>
        /// 封面,文字
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        private List<TimeLineItemControl> GetTextAndElements(double currentTime, int minFPS)
        {
            // Each visible text track gives at most one item: the first one inside the shrunk
            // window. It is kept only if it is a non-effect text clip or a cover clip whose source
            // is found.
            List<TimeLineItemControl> lstTimeLineItemControl = new List<TimeLineItemControl>();
            var textPanels = this.GetTextPanel();
            foreach (var textPanel in textPanels)
            {
                if (textPanel == null)
                {
                    continue;
                }
                var items = textPanel.Children.OfType<TimeLineItemControl>();
                if (items != null && items.Count() > 0)
                {
                    // If that first match is a text effect, the track adds nothing, even when a
                    // later item would qualify.
                    var itemControl = items.FirstOrDefault(t => ContainOfTimeLineItem(t, currentTime, minFPS));
                    if (itemControl != null)
                    {
                        if ((itemControl.TimeLineItemType == TimeLineItemType.TextClip
                            && !(itemControl as TextItem).IsTextEffect)
                            || itemControl.TimeLineItemType == TimeLineItemType.CoverClip
                            )
                        {
                            // ContentData must be an AddClipContent, since RawModel is read
                            // through the cast.
                            if (!(itemControl.ContentData as AddClipContent).RawModel.IsNotFound)
                            {
                                lstTimeLineItemControl.Add(itemControl);
                            }
                        }
                    }
                }
            }
            return lstTimeLineItemControl;
        }

        /// <summary>
        /// 背景音频 
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        private List<TimeLineItemControl> GetBackAudioItems(double currentTime, int minPFS)
        {
            // Gives at most the first background audio item inside the shrunk window, with no type
            // or missing-source check.
            List<TimeLineItemControl> lstTimeLineItemControl = new List<TimeLineItemControl>();
            VideoPanel backVideoPanel = this.GetBackVideoPanel();
            if (backVideoPanel != null)
            {
                var items = backVideoPanel.Children.OfType<TimeLineItemControl>();
                if (items != null && items.Count() > 0)
                {
                    var itemControl = items.FirstOrDefault(t => ContainOfTimeLineItem(t, currentTime, minPFS));
                    if (itemControl != null)
                    {
                        lstTimeLineItemControl.Add(itemControl);
                    }
                }
            }
            return lstTimeLineItemControl;
        }


        /// <summary>
        /// 其他音频
        /// </summary>
        /// <param name="currentTime"></param>
        /// <param name="minFPS"></param>
        /// <returns></returns>
        private List<TimeLineItemControl> GetAudioItems(double currentTime, int minFPS)
        {
            // Walks the audio items in order and gives at most the first one inside its
            // speed-adjusted window whose source is found.
            List<TimeLineItemControl> lstTimeLineItemControl = new List<TimeLineItemControl>();

            VideoPanel videoPanel = this.GetVideoPanel();
            if (videoPanel != null)
            {
                var items = videoPanel.Children.OfType<TimeLineItemControl>();
                if (items != null && items.Count() > 0)
                {
                    foreach (var item in items)
                    {
                        var itemControl = item;
                        // Each audio item's DataContext must be a VideoViewModel, since SpeedValue
                        // is read from it.
                        VideoViewModel viewModel = item.DataContext as VideoViewModel;
                        //check if apply speed
                        double curSpeed = 1;
                        if (!string.IsNullOrEmpty(viewModel.SpeedValue))
                        {
                            // A non-empty SpeedValue is turned into a numeric speed, and the
                            // margin is derived from it.
                            curSpeed = SpeedUtil.GetUpdateSpeed(viewModel.SpeedValue);
                        }
                        // Speed-adjusted clips may widen the boundary margin. For audio it is
                        // never allowed below minFPS.
                        int currMinFps = ClipHelper.GetApplySpeedMinFPS(curSpeed, minFPS);
                        if (currMinFps < minFPS)
                        {
                            currMinFps = minFPS;
                        }
                        if (ContainOfTimeLineItem(itemControl, currentTime, currMinFps))
                        {
                            // The first matching audio clip ends the search. A clip whose source
                            // is not found yields nothing rather than a later clip.
                            if ((itemControl.ContentData as AudioClipContent).ClipData.RawModel.IsNotFound)
                            {
                                break;
                            }
                            lstTimeLineItemControl.Add(itemControl);
                            break;
                        }
                    }
                }
            }
            return lstTimeLineItemControl;
        }

        /// <summary>
        /// 视频素材
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        private List<TimeLineItemControl> GetMediaItems(double currentTime, int minFPS)
        {
            // Gives at most one media clip under the frame: the first non-effect image clip inside
            // its speed-adjusted window whose source is found.
            List<TimeLineItemControl> lstTimeLineItemControl = new List<TimeLineItemControl>();
            MediaPanel mediaPanel = this.GetMediaPanel();

            if (mediaPanel != null && mediaPanel.Children != null && mediaPanel.Children.Count > 0)
            {
                // Playback past the end of the last element-bearing media item matches no media
                // clip.
                MediaItem mediaItem = mediaPanel.Children.OfType<MediaItem>().LastOrDefault(t => t.ContainElement);
                if (mediaItem != null)
                {
                    var maxTime = mediaItem.StartTime + mediaItem.Duration;
                    if (currentTime < maxTime)
                    {
                        // Transitions that contain an element are included, but the type check
                        // below skips them.
                        var itemControls = mediaPanel.Children.OfType<IContainElement>().Where(t => t.ContainElement);

                        if (itemControls.Count() > 0)
                        {
                            foreach (TimeLineItemControl item in itemControls)
                            {
                                if (item.TimeLineItemType == TimeLineItemType.ImageClip
                                    && !(item as MediaItem).IsTextEffect)
                                {
                                    //check if apply speed
                                    MediaItemViewModule viewModel = item.DataContext as MediaItemViewModule;
                                    double curSpeed = 1;
                                    if (!string.IsNullOrEmpty(viewModel.SpeedValue))
                                    {
                                        curSpeed = SpeedUtil.GetUpdateSpeed(viewModel.SpeedValue);
                                    }
                                    // Unlike the audio lookup, this margin is used without the
                                    // floor at minFPS.
                                    int currMinFps = ClipHelper.GetApplySpeedMinFPS(curSpeed, minFPS);

                                    if (ContainOfTimeLineItem(item, currentTime, currMinFps))
                                    {
                                        // As with audio, only the first matching media clip is
                                        // used. A missing source stops the search with no result.
                                        if ((item.ContentData as AddClipContent).RawModel.IsNotFound)
                                        {
                                            break;
                                        }
                                        lstTimeLineItemControl.Add(item);
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return lstTimeLineItemControl;
        }

        /// <summary>
        /// Collects the items playing at a frame on every track, using a margin of
        /// TimeConverter.GetMinFPS frames from each clip boundary.
        /// </summary>
        internal List<TimeLineItemControl> GetTimeLineItem(double currentTime)
        {
            // The same base margin applies to all tracks. Audio and media may adjust it for speed.
            var minPFS = TimeConverter.GetMinFPS();
            List<TimeLineItemControl> lstTimeLineItemControl = new List<TimeLineItemControl>();
            var items = GetTextAndElements(currentTime, minPFS);
            var backItems = GetBackAudioItems(currentTime, minPFS);
            var audioItems = GetAudioItems(currentTime, minPFS);
            var videoItems = GetMediaItems(currentTime, minPFS);
            // The result order is text and cover items, then background audio, then other audio,
            // then media.
            lstTimeLineItemControl.AddRange(items);
            lstTimeLineItemControl.AddRange(backItems);
            lstTimeLineItemControl.AddRange(audioItems);
            lstTimeLineItemControl.AddRange(videoItems);
            return lstTimeLineItemControl;
        }

        /// <summary>
        /// 清除
        /// </summary>
        internal void Clear()
        {
            //还原编辑界面控件选择状态，刷新编辑界面
            SelectionService.ClearSelection();
            // Clears selection first, then empties the audio track, disposes the visible text
            // panels, removes every child of the track stack, and empties the background audio and
            // media tracks. Every panel looked up here must exist.
            GetVideoPanel().Clear();
            foreach(var textPanel in GetTextPanel())
            {
                textPanel.Dispose();
            };
            StackPanel parentPanel = this.FindVisualChild<StackPanel>().FirstOrDefault();
            // Clears the whole track stack, including hidden text panels that were not disposed
            // above.
            parentPanel?.Children.Clear();
            GetBackVideoPanel().Clear();
            GetMediaPanel().Clear();
            MessengerHelper.Send<bool>(TimeLineTokenType.UpdeteShowTrackHead, true);
        }



        /// <summary>
        /// Finds the media clip that owns a frame, scanning the strip's children in order. Image
        /// clips that carry no time are skipped, and a transition hands the frame to a neighbouring
        /// clip. Returns null when nothing matches.
        /// </summary>
        internal MediaItem GetMediaItemByTime(int time)
        {
            MediaItem mediaItem = null;
            MediaPanel mediaPanel = this.GetMediaPanel();
            int itemCount = mediaPanel.Children.Count;
            for (int i = 0; i < itemCount; i++)
            {
                var item = mediaPanel.Children[i] as TimeLineItemControl;
                if (item != null)
                {
                    double start = item.StartTime;
                    // The end is truncated to an int, so a fractional duration does not extend the
                    // half-open [start, end) range.
                    double end = (int)(item.StartTime + item.Duration);
                    if (time >= (int)start && time < end)
                    {
                        if (item.TimeLineItemType == TimeLineItemType.ImageClip)
                        {
                            var imageClip = item as MediaItem;
                            if (imageClip == null || imageClip.ContainTime == false)
                            {
                                // The scan continues, so a later item whose span also covers the
                                // frame can still match.
                                continue;
                            }
                            mediaItem = imageClip;
                            break;
                        }
                        else
                        {
                            var transiton = item as TransitionItem;
                            if (transiton != null && transiton.ContainElement)
                            {
                                var transContent = transiton.Tag as AddTransitionContent;
                                if (transContent != null)
                                {
                                    // The transition's In value splits its span. Frames in the
                                    // first In frames belong to the clip before it, and later
                                    // frames belong to the clip after it. The neighbours are
                                    // assumed to sit at i - 1 and i + 1.
                                    var transformTime = int.Parse(transContent.In);
                                    var endTime = int.Parse(transContent.Out);
                                    if (time >= start && time < (start + transformTime))
                                    {
                                        mediaItem = mediaPanel.Children[i - 1] as MediaItem;
                                    }
                                    else
                                    {
                                        mediaItem = mediaPanel.Children[i + 1] as MediaItem;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return mediaItem;
        }


        #endregion 获取子控件


        #region 原Selector类代码
        /// <summary>
        /// Gets the selection service, creating it on first use.
        /// </summary>
        internal SelectionService SelectionService
        {
            get
            {
                if (selectionService == null)
                {
                    // Created lazily on first access.
                    selectionService = new SelectionService(this);
                }
                return selectionService;
            }
        }

        /// <summary>
        /// Relays the MouseDown event from an IMultiSelectionItem to the controller and expliticly
        /// sets focus.
        /// </summary>
        /// <param name="e">The EventArgs of the fired event.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // e.Source is the element the routed event was raised for, so a press inside an item's
            // template reports that item.
            base.OnMouseDown(e);

            TimeLineItemControl item = e.Source as TimeLineItemControl;
            IContainElement itemContain = item as IContainElement;
            // A press on empty space, or on an item that carries no element, starts a rubber band.
            // Without Ctrl or Shift, the selection is cleared first.
            if (item == null || (itemContain != null && !itemContain.ContainElement))
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Stored in this panel's coordinates. OnMouseMove builds the selection adorner
                    // from it.
                    rubberbandSelectionStartPoint = e.GetPosition(this);
                    if ((Keyboard.Modifiers &
                        (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
                    {
                        SelectionService.ClearSelection();
                    }
                    // Focus goes to the panel so keyboard commands apply to the new selection.
                    this.Focus();
                    // Marking the press as handled stops ancestors from handling the same press.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Set by a press on empty space or on an element-free item. It is cleared on any move made
        /// without the left button.
        /// </summary>
        private Nullable<Point> rubberbandSelectionStartPoint = null;
        /// <summary>
        /// Backing field for the lazily created SelectionService.
        /// </summary>
        private SelectionService selectionService;
         
        /// <summary>
        /// On mouse selection 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While a rubber band is active, each move replaces the adorner with a fresh
            // SelectorAdorner built from the stored start point.
            base.OnMouseMove(e);

            // Releasing the button ends the rubber band.
            if (((e.LeftButton)) != MouseButtonState.Pressed)
                rubberbandSelectionStartPoint = null;

            if (rubberbandSelectionStartPoint.HasValue)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                {
                    // Only one selector adorner is kept at a time.
                    ClearAdorner();
                    SelectorAdorner adorner =
                        new SelectorAdorner(this, rubberbandSelectionStartPoint);
                    if (adorner != null)
                    {
                        layer.Add(adorner);
                    }
                }
            }
            // Every mouse move over the panel is marked handled, with or without a rubber band.
            e.Handled = true;
        }

        /// <summary>
        /// Removes every adorner on this panel, not only selector adorners. Any exception while
        /// removing is caught and ignored.
        /// </summary>
        public void ClearAdorner()
        {
            AdornerLayer layerTemp = AdornerLayer.GetAdornerLayer(this); 
            if(layerTemp != null)
            {
                try
                {
                    Adorner[] adores = layerTemp.GetAdorners(this);
                    if(adores != null && adores.Length > 0)
                    {
                        foreach(Adorner temp in adores)
                        {
                            layerTemp.Remove(temp);
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }

        /// <summary>
        /// Measure Override
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // First, measure the children visuals for their desired size when their
            // width and height is auto.
            Size unlimiteSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            Size container = new Size();

            // The panel ignores StackPanel stacking when measuring and reports the largest child
            // extent instead.
            foreach (UIElement element in this.InternalChildren)
            {
                if (element != null)
                {
                    // Children are measured unbounded. The panel's size is the largest extent
                    // found, including any Canvas offsets.
                    element.Measure(unlimiteSize);

                    SetMaxSize(ref container, element, constraint);
                }
            }
            // The result can be larger than the constraint, since children are measured unbounded.
            return container;
        }

        /// <summary>
        /// Widens size to cover one child's desired size, adding its Canvas offsets when they are
        /// set.
        /// </summary>
        private void SetMaxSize(ref Size size, UIElement ele, Size available)
        {
            // The Canvas attached values are NaN when unset, and the checks below skip NaN.
            double left = Canvas.GetLeft(ele), top = Canvas.GetTop(ele);
            double right = Canvas.GetRight(ele), bottom = Canvas.GetBottom(ele);
            double desiredWidth = ele.DesiredSize.Width;
            double desiredHeight = ele.DesiredSize.Height;

            if (!double.IsNaN(left))
            {
                desiredWidth += left;
            }
            if (!double.IsNaN(top))
            {
                desiredHeight += top;
            }

            // A right or bottom offset applies only when the available size is finite.
            if (!double.IsNaN(right) && !double.IsPositiveInfinity(available.Width))
            {
                // Example: an available width of 1000 with a right offset of 50 gives 950, which
                // replaces the desired width plus left.
                desiredWidth = available.Width - right;
            }
            if (!double.IsNaN(bottom) && !double.IsPositiveInfinity(available.Height))
            {
                desiredHeight = available.Height - bottom;
            }

            // The panel's size only grows across children, so the result is the maximum over all
            // of them.
            size.Width = Math.Max(size.Width, desiredWidth);
            size.Height = Math.Max(size.Height, desiredHeight);
        }
        #endregion
    }
}
