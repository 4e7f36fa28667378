using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.Unitity.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.Notifier.Text
{
    /// <summary>
    /// Where a new text or animation fits on the text tracks (it is only placed in free time,
    /// before the timeline's end). Unlike TextRuleUtil it neither trims neighbours nor adds a
    /// track: a null track means "a new one".
    /// </summary>
    internal static class TextAndElementsRuleUtil
    {
        /// <summary>
        /// Whether an element of the given length (0: the default text length) fits at the time on
        /// the track (null: a new, empty track); the length is shortened to the free time.
        /// </summary>
        public static bool GetDragAddTextPanel(TimeLinePanel timeLinePanel, TextPanel textPanel, ref int time,
            out TimeLineItemControl selectedItem, out TimeLineItemControl trimItem, ref int duration)
        {
            selectedItem = null;
            trimItem = null;
            if (duration <= 0)
            {
                duration = TextRuleUtil.GetDefaultTextTime();
            }
            int minFps = TimeConverter.GetMinFPS();
            int maxTime = (int)timeLinePanel.GetMaxTime();
            if (time < 0 || time + minFps >= maxTime)
            {
                return false;
            }
            duration = Math.Min(duration, maxTime - time);

            if (textPanel != null)
            {
                List<TimeLineItemControl> elements = textPanel.GetElementsByTime(time, time);
                if (elements.Count > 0)
                {
                    selectedItem = elements[0];
                    return false;
                }
                int at = time;
                var next = textPanel.Children.OfType<TimeLineItemControl>()
                    .Where(t => t.StartTime > at)
                    .OrderBy(t => t.StartTime)
                    .FirstOrDefault();
                if (next != null && next.StartTime - time < duration)
                {
                    trimItem = next;
                    duration = (int)next.StartTime - time;
                }
            }
            return duration > minFps;
        }

        /// <summary>
        /// The first text track with room at the time (null: none has, a new track is needed, or
        /// length 0 when no track may be added); the length is shortened to what fits.
        /// </summary>
        public static TextPanel GetAddTextPanel(TimeLinePanel timeLinePanel, TimeLineItemType itemType, ref int time,
            out TimeLineItemControl selectedItem, out TimeLineItemControl trimItem, ref int duration)
        {
            selectedItem = null;
            trimItem = null;
            if (duration <= 0)
            {
                duration = TextRuleUtil.GetDefaultTextTime();
            }
            var panels = timeLinePanel.GetTextPanel();
            foreach (TextPanel textPanel in panels)
            {
                int length = duration;
                if (GetDragAddTextPanel(timeLinePanel, textPanel, ref time, out selectedItem, out trimItem, ref length))
                {
                    duration = length;
                    return textPanel;
                }
            }
            // A new track only while fewer than the most exist (as TextRuleUtil); else nothing fits.
            if (panels.Count >= TrackUtil.MAX_TEXT_TRACK)
            {
                duration = 0;
                return null;
            }
            GetDragAddTextPanel(timeLinePanel, null, ref time, out selectedItem, out trimItem, ref duration);
            return null;
        }
    }
}
