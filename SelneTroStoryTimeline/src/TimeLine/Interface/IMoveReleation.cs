using SelneTro.StoryTimeline.TimeLine.Media;

namespace SelneTro.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// A panel whose items follow a media item when it moves.
    /// </summary>
    public interface IMoveReleation
    {
        void MoveItem(MediaItem mItem);
    }
}
