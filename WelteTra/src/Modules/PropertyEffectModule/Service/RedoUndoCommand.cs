namespace WelteTra.Modules.PropertyEffectModule.Service
{
    /// <summary>
    /// One step of the property panel's undo history.
    /// </summary>
    public interface RedoUndoCommand
    {
        void Execute();

        void Undo();
    }
}
