using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// One timeline track: a Canvas of <see cref="TimeLineItemControl"/>s ordered by start time.
    /// </summary>
    public class TimeLineItemPanel : Canvas
    {
        public static readonly DependencyProperty UnitSizeProperty =
            DependencyProperty.Register("UnitSize", typeof(double), typeof(TimeLineItemPanel),
                new PropertyMetadata(TimeConverter.DefaultUnitSize, OnUnitSizeChanged));

        /// <summary>
        /// While set, relayouts (UpdateAllStartTime, UpdateBackTimeLineItem) are skipped, so a batch
        /// of changes is laid out once at its end.
        /// </summary>
        protected bool transaction;

        public TimeLineItemPanel()
        {
            Height = 50;
            Background = Brushes.Transparent;
            AllowDrop = true;
        }

        public double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            set { SetValue(UnitSizeProperty, value); }
        }

        private static void OnUnitSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeLineItemPanel)?.SetUnitSize((double)e.NewValue);
        }

        /// <summary>
        /// Gives every item the new zoom and lays the track out again.
        /// </summary>
        protected virtual void SetUnitSize(double size)
        {
            foreach (var item in Children.OfType<TimeLineItemControl>())
            {
                item.UnitSize = size;
            }
            UpdateAllStartTime();
        }

        public void BeginTransaction()
        {
            transaction = true;
        }

        public void EndTransaction()
        {
            transaction = false;
        }

        /// <summary>
        /// A track is as wide as its rightmost item, so the timeline scrolls over all of it.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            double width = 0;
            foreach (var item in Children.OfType<TimeLineItemControl>())
            {
                width = Math.Max(width, item.Left + item.Width);
            }
            return new Size(width, double.IsNaN(Height) ? 0 : Height);
        }

        public TimeLinePanel GetTimeLinePanel()
        {
            return VisualHelper.FindVisualParent<TimeLinePanel>(this);
        }

        internal virtual void AddItem(TimeLineItemControl itemControl)
        {
            itemControl.UnitSize = UnitSize;
            int index = GetIndexByTime((int)itemControl.StartTime);
            InsertItem(index, itemControl);
            itemControl.Left = GetLeft(itemControl.StartTime);
            itemControl.PlaceOnCanvas();
        }

        /// <summary>
        /// The pixel position of a timeline frame, as the media strip lays time out.
        /// </summary>
        internal double GetLeft(double startTime)
        {
            double left = TimeConverter.ConvertToDistance(startTime, UnitSize);
            GetTimeLinePanel()?.CalcuateLocation(startTime, ref left);
            return left;
        }

        internal virtual void InsertItem(int index, TimeLineItemControl itemControl)
        {
            if (index > Children.Count)
            {
                index = Children.Count;
            }
            if (index < 0)
            {
                index = 0;
            }
            Children.Insert(index, itemControl);
        }

        internal virtual void Remove(TimeLineItemControl itemControl)
        {
            Children.Remove(itemControl);
        }

        internal virtual void Clear()
        {
            Children.Clear();
        }

        /// <summary>
        /// Places every item again from its start time.
        /// </summary>
        internal virtual void UpdateAllStartTime()
        {
            if (transaction)
            {
                return;
            }
            foreach (var item in Children.OfType<TimeLineItemControl>())
            {
                item.Left = GetLeft(item.StartTime);
                item.PlaceOnCanvas();
            }
        }

        /// <summary>
        /// Places the items after the given one again.
        /// </summary>
        internal virtual void UpdateBackTimeLineItem(TimeLineItemControl itemControl)
        {
            if (transaction)
            {
                return;
            }
            for (int i = Children.IndexOf(itemControl) + 1; i < Children.Count; i++)
            {
                if (Children[i] is TimeLineItemControl item)
                {
                    item.Left = GetLeft(item.StartTime);
                    item.PlaceOnCanvas();
                }
            }
        }

        /// <summary>
        /// The child index at which an item starting at the given frame keeps the track ordered.
        /// </summary>
        public int GetIndexByTime(int time)
        {
            int index = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i] is TimeLineItemControl item && item.StartTime <= time)
                {
                    index = i + 1;
                }
            }
            return index;
        }

        /// <summary>
        /// The items that cover any frame of [startTime, endTime].
        /// </summary>
        public List<TimeLineItemControl> GetElementsByTime(int startTime, int endTime)
        {
            return Children.OfType<TimeLineItemControl>()
                .Where(t => t.StartTime <= endTime && t.StartTime + t.Duration > startTime)
                .ToList();
        }

        /// <summary>
        /// The child index just after the nearest item left of the given pixel position.
        /// </summary>
        public int GetItemPanelIndex(double left)
        {
            int index = 0;
            double delta = double.MaxValue;
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i] is TimeLineItemControl item && item.Left < left && left - item.Left < delta)
                {
                    delta = left - item.Left;
                    index = i + 1;
                }
            }
            return index;
        }
    }
}
