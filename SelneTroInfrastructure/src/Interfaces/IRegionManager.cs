namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// The shell's named regions and the view each holds.
    /// </summary>
    public interface IRegionManager
    {
        bool AddViewToRegion(string regionName, object view);
        bool RemoveViewFromRegion(string regionName);
        object GetViewFromRegion(string regionName);
    }
}
