namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// A part of the program the shell loads at start: built through its [Setup] constructor,
    /// then initialised in SortIndex order.
    /// </summary>
    public interface IModule
    {
        int SortIndex { get; }
        void Initialize();
    }
}
