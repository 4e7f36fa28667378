/*
 * Holds two static stacks of RedoUndoCommand, one for undo and one for redo, shared by every
 * caller in the process.
 */
using WelteTra.Modules.PropertyEffectModule.Service;
using System.Collections.Generic;

namespace WelteTra.Modules.PropertyEffectModule.Service
{
    public class RedoUndoManager
    {
        public static Stack<RedoUndoCommand> UndoStack = new Stack<RedoUndoCommand>();
        public static Stack<RedoUndoCommand> RedoStack = new Stack<RedoUndoCommand>();
    }
}
