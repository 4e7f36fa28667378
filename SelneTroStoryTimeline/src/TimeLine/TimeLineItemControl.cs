using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.UndoRedo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// One clip on a timeline track, placed on the track's Canvas. Times (StartTime, Duration,
    /// StartTick, EndTick, Maximum) are frames; Left and Width are pixels at UnitSize.
    /// Its content (AddClipContent, AddTransitionContent, AudioClipContent ...) is its Tag.
    /// </summary>
    public abstract class TimeLineItemControl : Control, ITimeLineItem
    {
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(0d));

        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(0d));

        public static readonly DependencyProperty StartTickProperty =
            DependencyProperty.Register("StartTick", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(0d));

        public static readonly DependencyProperty EndTickProperty =
            DependencyProperty.Register("EndTick", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(0d));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(0d, OnMaximumChanged));

        public static readonly DependencyProperty UnitSizeProperty =
            DependencyProperty.Register("UnitSize", typeof(double), typeof(TimeLineItemControl),
                new PropertyMetadata(TimeConverter.DefaultUnitSize, OnUnitSizeChanged));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(TimeLineItemControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(TimeLineItemControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        protected TimeLineItemControl()
        {
            ID = Guid.NewGuid();
            ClipToBounds = true;
            Height = 50;
            Background = Brushes.SteelBlue;
            Foreground = Brushes.White;
            BorderBrush = Brushes.Orange;
        }

        public double StartTime
        {
            get { return (double)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public double Duration
        {
            get { return (double)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// First used frame of the source, counted from its start.
        /// </summary>
        public double StartTick
        {
            get { return (double)GetValue(StartTickProperty); }
            set { SetValue(StartTickProperty, value); }
        }

        /// <summary>
        /// Frame count up to the end of the used part of the source (Duration = EndTick - StartTick).
        /// </summary>
        public double EndTick
        {
            get { return (double)GetValue(EndTickProperty); }
            set { SetValue(EndTickProperty, value); }
        }

        /// <summary>
        /// Frame length of the whole source: how far the item may be stretched.
        /// </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            set { SetValue(UnitSizeProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Canvas position in pixels.
        /// </summary>
        public double Left
        {
            get
            {
                double left = Canvas.GetLeft(this);
                return double.IsNaN(left) ? 0 : left;
            }
            set { Canvas.SetLeft(this, value); }
        }

        public new double Width
        {
            get
            {
                double width = base.Width;
                return double.IsNaN(width) ? 0 : width;
            }
            set { base.Width = value; }
        }

        public Guid ID { get; set; }

        /// <summary>
        /// The media item this item hangs on (text, animation, separated audio); transitions use
        /// their own Left/RightParentID.
        /// </summary>
        public Guid ParentID { get; set; }

        public abstract TimeLineItemType TimeLineItemType { get; }

        /// <summary>
        /// True when the item lies inside the timeline's used time (set by the media relayout).
        /// </summary>
        public bool ContainTime { get; set; }

        /// <summary>
        /// True for an empty clip slot that only pads the media strip.
        /// </summary>
        public bool PlaceholderMedia { get; set; }

        /// <summary>
        /// Frames from the parent media item's start to this item's start.
        /// </summary>
        public double Offset { get; set; }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public object ContentData
        {
            get { return Tag; }
        }

        /// <summary>
        /// A selected item takes the items of its group (those hanging on it in the track lanes,
        /// such as its separated sound) into the selection.
        /// </summary>
        public virtual void UpdateSelectedReleation()
        {
            TimeLinePanel timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(this);
            if (timeLinePanel == null || !IsSelected)
            {
                return;
            }
            foreach (var member in timeLinePanel.SelectionService.GetSelectedMembers(this))
            {
                if (member != this && !member.IsSelected)
                {
                    timeLinePanel.SelectionService.AddToSelection(member);
                }
            }
        }

        /// <summary>
        /// A click selects the item (Ctrl: adds it or takes it out); empty slots are left to the
        /// timeline's rubber band.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (this is IContainElement contain && !contain.ContainElement)
            {
                return;
            }
            TimeLinePanel timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(this);
            if (timeLinePanel == null)
            {
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (IsSelected)
                {
                    timeLinePanel.SelectionService.RemoveFromSelection(this);
                }
                else
                {
                    timeLinePanel.SelectionService.AddToSelection(this);
                }
            }
            else if (!IsSelected)
            {
                timeLinePanel.SelectionService.SelectItem(this);
            }
        }

        /// <summary>
        /// Puts the item at Left with the width of its duration.
        /// </summary>
        public virtual void PlaceOnCanvas()
        {
            Canvas.SetLeft(this, Left);
            Width = Math.Max(TimeConverter.ConvertToDistance(Duration, UnitSize), 1);
        }

        /// <summary>
        /// A pixel change of one edge as frames (positive: the edge moves right).
        /// </summary>
        public int GetChangedTime(HorizontalAlignment alignment, double changed)
        {
            return (int)Math.Round(TimeConverter.ConvertFromDistance(changed, UnitSize), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Brings the items that hang on this one in step after one of its edges moved by the given
        /// pixels; returns the undoable steps that made (none for a plain item).
        /// </summary>
        public virtual List<IExecuteCommand> UpdateReleationItem(HorizontalAlignment alignment, double distance)
        {
            return new List<IExecuteCommand>();
        }

        private static void OnUnitSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TimeLineItemControl item)
            {
                item.OnUnitSizeChanged();
            }
        }

        protected virtual void OnUnitSizeChanged()
        {
            Width = Math.Max(TimeConverter.ConvertToDistance(Duration, UnitSize), 1);
        }

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeLineItemControl)?.OnMaximumChanged((double)e.NewValue);
        }

        protected virtual void OnMaximumChanged(double maximum)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            var rect = new Rect(0.5, 0.5, Math.Max(ActualWidth - 1, 0), Math.Max(ActualHeight - 1, 0));
            drawingContext.DrawRoundedRectangle(Background, IsSelected ? new Pen(BorderBrush, 2) : null, rect, 3, 3);
            RenderContent(drawingContext, rect);
            if (!string.IsNullOrEmpty(Title))
            {
                var text = new FormattedText(Title, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 11, Foreground, 1.0)
                {
                    MaxTextWidth = Math.Max(rect.Width - 6, 1),
                    MaxLineCount = 1,
                    Trimming = TextTrimming.CharacterEllipsis
                };
                drawingContext.DrawText(text, new Point(4, 3));
            }
        }

        /// <summary>
        /// Draws what a kind of item shows inside its box (thumbnail, waveform).
        /// </summary>
        protected virtual void RenderContent(DrawingContext drawingContext, Rect rect)
        {
        }
    }
}
