namespace WelteTra.Primitives.Interfaces
{
    /// <summary>
    /// An item the canvas can put into its editing state.
    /// </summary>
    public interface IEditable
    {
        bool Editable { get; set; }
        bool Editing { get; set; }
    }
}
