namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// A module's view and the shell region it shows in.
    /// </summary>
    public interface IView
    {
        string ModuleName { get; }
        string RegionName { get; }
        void Activate();
    }
}
