/*
 * Text and animation clips share one helper. Fill copies an AddClipContent's title, BeginTime and
 * Duration into a new item, with ticks covering the whole content. RefreshLocation later re-reads
 * those times, attaches the item to the media clip under its start through ParentID and Offset,
 * and places it on the canvas through the timeline's CalcuateLocation. MediaUnitity.FollowParents
 * and MediaItem.TrimReleation then keep the item under its clip through that ParentID and Offset.
 */
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.TimeLine.Media;
using System;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine.Text
{
    /// <summary>
    /// A text clip on a text track. Its Tag is its AddClipContent (or AddFilterContent).
    /// </summary>
    public class TextItem : TimeLineItemControl, ITextEffect
    {
        public TextItem()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x8E, 0x5B, 0xB5));
        }

        public override TimeLineItemType TimeLineItemType
        {
            get { return TimeLineItemType.Text; }
        }

        /// <summary>
        /// The HTML page of the text.
        /// </summary>
        public string HtmlFile { get; set; }

        public bool IsTextEffect { get; set; }

        public bool IsTitleEffect { get; set; }

        public static TextItem CreateTextControl(AddClipContent clipContent, double unitSize)
        {
            var item = new TextItem();
            TextItemHelper.Fill(item, clipContent, unitSize);
            return item;
        }

        /// <summary>
        /// Places the item from its content's BeginTime/Duration on the media clip under it.
        /// </summary>
        public void RefreshLocation(TimeLinePanel timeLinePanel)
        {
            TextItemHelper.RefreshLocation(this, timeLinePanel);
        }
    }

    /// <summary>
    /// What text and animation items share.
    /// </summary>
    internal static class TextItemHelper
    {
        internal static void Fill(TimeLineItemControl item, AddClipContent clipContent, double unitSize)
        {
            item.UnitSize = unitSize;
            item.Tag = clipContent;
            item.Title = clipContent.RawModel != null ? clipContent.RawModel.DisplayName : clipContent.Title;
            // The DataContext is the raw material model, which may be null for content without
            // one.
            item.DataContext = clipContent.RawModel;
            item.StartTime = clipContent.BeginTime;
            item.Duration = clipContent.Duration;
            // The ticks span the whole content: StartTick 0, with EndTick and Maximum equal to its
            // Duration.
            item.StartTick = 0;
            item.EndTick = clipContent.Duration;
            item.Maximum = clipContent.Duration;
        }

        internal static void RefreshLocation(TimeLineItemControl item, TimeLinePanel timeLinePanel)
        {
            var clipContent = item.Tag as AddClipContent;
            // Without content or a panel, nothing moves.
            if (clipContent == null || timeLinePanel == null)
            {
                return;
            }
            item.StartTime = clipContent.BeginTime;
            item.Duration = clipContent.Duration;
            // Keeps the tick span equal to Duration. For example, StartTick 0 and EndTick 50 with
            // a Duration of 75 make EndTick 75.
            if (item.EndTick - item.StartTick != item.Duration)
            {
                item.EndTick = item.StartTick + item.Duration;
            }
            // The parent is whichever media clip covers BeginTime. When no clip does, ParentID and
            // Offset keep their previous values.
            MediaItem mItem = timeLinePanel.GetMediaItemByTime(clipContent.BeginTime);
            if (mItem != null)
            {
                item.ParentID = mItem.ID;
                // Offset is the distance into the clip, never negative. For example, BeginTime 120
                // on a clip starting at 100 gives 20.
                item.Offset = Math.Max(0, clipContent.BeginTime - mItem.StartTime);
            }
            double left = item.Left;
            // CalcuateLocation may change left by ref from the start time; the result becomes Left
            // before PlaceOnCanvas.
            timeLinePanel.CalcuateLocation(item.StartTime, ref left);
            item.Left = left;
            item.PlaceOnCanvas();
        }
    }
}
