namespace SelneTro.StoryTimeline.TimeLine
{
    /// <summary>
    /// Track limits of the timeline.
    /// </summary>
    public static class TrackUtil
    {
        /// <summary>
        /// Most text tracks the timeline holds (as TextRuleUtil.MAX_TEXT_NUM).
        /// </summary>
        public const int MAX_TEXT_TRACK = 3;
    }
}
