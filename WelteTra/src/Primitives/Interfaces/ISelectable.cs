namespace WelteTra.Primitives.Interfaces
{
    /// <summary>
    /// An item the canvas can select.
    /// </summary>
    public interface ISelectable
    {
        bool SelectEnable { get; set; }
        bool Selected { get; set; }
    }
}
