/*
 * Records one change to a PropertyVM flip flag as an undoable step. The property name chooses
 * between FlipH and FlipV, and Execute and Undo write the new or the old value into that same
 * flag.
 */
using WelteTra.Modules.PropertyEffectModule.Service;

namespace WelteTra.Modules.PropertyEffectModule.Models
{
    public class FlipChangedCommand : RedoUndoCommand
    {
        private PropertyVM m_vm;
        private bool m_newValue;
        private bool m_oldValue;
        private string m_propertyName;

        public FlipChangedCommand(PropertyVM vm, bool newValue , bool oldValue,string propertyName)
        {
            m_vm = vm;
            m_newValue = newValue;
            m_oldValue = oldValue;
            m_propertyName = propertyName;
        }

        public void Execute()
        {
            // A name other than exactly "FlipH" or "FlipV" matches no case, so Execute and Undo
            // then change nothing.
            switch (m_propertyName)
            {
                case "FlipH":
                    m_vm.FlipH = m_newValue;
                break;
                case "FlipV":
                    m_vm.FlipV = m_newValue;
                    break;
            }
        }

        public void Undo()
        {
            switch (m_propertyName)
            {
                case "FlipH":
                    m_vm.FlipH = m_oldValue;
                    break;
                case "FlipV":
                    m_vm.FlipV = m_oldValue;
                    break;
            }
        }
    }
}
