namespace SelneTro.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// An item that can carry linked elements (text, effects) on the media strip.
    /// </summary>
    public interface IContainElement
    {
        bool ContainElement { get; set; }
    }
}
