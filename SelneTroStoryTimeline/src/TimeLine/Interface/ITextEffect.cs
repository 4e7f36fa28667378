namespace SelneTro.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// An item that is (or carries) a text effect or a title.
    /// </summary>
    public interface ITextEffect
    {
        bool IsTextEffect { get; set; }

        bool IsTitleEffect { get; set; }
    }
}
