/*
 * Keeps at most one IEditable in editing state: BeginEdit ends the current editor before switching
 * the new one on.
 */
using WelteTra.Primitives.Interfaces;

namespace WelteTra.Primitives.Controls
{
    internal class EditManagement
    {
        #region property
        private IEditable currentEditor = null;
        public IEditable CurrentEditor
        {
            get { return currentEditor; }
        }
        #endregion

        #region method
        internal void BeginEdit(IEditable item)
        {
            EndEdit();
            // A null or non-editable item leaves no editor current, because EndEdit has already
            // cleared it.
            if (item != null && item.Editable)
            {
                item.Editing = true;

                currentEditor = item;
            }
        }
        internal void EndEdit() {
            if (currentEditor != null) {
                currentEditor.Editing = false;

                currentEditor = null;
            }
        }
        #endregion
    }
}
