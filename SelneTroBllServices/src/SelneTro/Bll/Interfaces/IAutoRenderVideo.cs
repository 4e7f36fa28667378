namespace SelneTro.Bll.Interfaces
{
    /// <summary>
    /// Marks a video template auto-render service.
    /// </summary>
    public interface IAutoRenderVideo
    {
    }
}
