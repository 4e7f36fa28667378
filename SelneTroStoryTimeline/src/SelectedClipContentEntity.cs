using SelneTro.StoryTimeline.TimeLine;
using System.Collections.Generic;

namespace SelneTro.StoryTimeline
{
    /// <summary>
    /// Request data of ModulesStatus.SelectedClipContent: the selection after a mouse up, for the
    /// edit panels.
    /// </summary>
    public class SelectedClipContentEntity
    {
        /// <summary>
        /// Playhead frame.
        /// </summary>
        public int CurrentPoint { get; set; }

        public List<ITimeLineItem> SelectionElementList { get; set; }

        /// <summary>
        /// The items under the playhead.
        /// </summary>
        public List<ITimeLineItem> EditElementList { get; set; }

        public bool UpdateProperties { get; set; }
    }

    /// <summary>
    /// Request data of ModulesStatus.UpdatePreviewEdit: the same for the preview overlay.
    /// </summary>
    public class UpdatePreviewEditEntity : SelectedClipContentEntity
    {
    }
}
