/*
 * Records one slider change on a PropertyVM as an undoable step. The property name picks CVal,
 * BVal or SVal. Execute writes the new float and Undo writes the old one into the same property.
 */
using WelteTra.Modules.PropertyEffectModule.Service;

namespace WelteTra.Modules.PropertyEffectModule.Models
{
    public class SliderValueChangedCommand :RedoUndoCommand
    {
        private PropertyVM m_vm;
        private float m_newValue;
        private float m_oldValue;
        private string m_propertyName;

        public SliderValueChangedCommand(PropertyVM vm, float newValue, float oldValue, string propertyName)
        {
            m_vm = vm;
            m_newValue = newValue;
            m_oldValue = oldValue;
            m_propertyName = propertyName;
        }

        public void Execute()
        {
            // Names are matched case-sensitively, and any other name does nothing. For example,
            // CVal moving from 0.5 to 0.8 sets 0.8 on Execute and 0.5 on Undo.
            switch (m_propertyName)
            {
                case "CVal":
                    m_vm.CVal = m_newValue;
                   
                    break;
                case "BVal":
                    m_vm.BVal = m_newValue;
                    break;
                case "SVal":
                    m_vm.SVal = m_newValue;
                    break;
            }
        }

        public void Undo()
        {
            switch (m_propertyName)
            {
                case "CVal":
                    m_vm.CVal = m_oldValue;
                    break;
                case "BVal":
                    m_vm.BVal = m_oldValue;
                    break;
                case "SVal":
                    m_vm.SVal = m_oldValue;
                    break;
            }
        }
    }
}
