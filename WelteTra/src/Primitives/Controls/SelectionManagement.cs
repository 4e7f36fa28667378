/*
 * Keeps a single-item selection in a list: SelectItem deselects and clears every current entry
 * before marking and adding the new item, so the list holds at most one item while it is changed
 * only through these methods.
 */
using WelteTra.Primitives.Interfaces;
using System.Collections.Generic;

namespace WelteTra.Primitives.Controls
{
    internal class SelectionManagement
    {
        #region property

        private List<ISelectable> currentSelections = null;

        public List<ISelectable> CurrentSelections
        {
            get { return currentSelections; }
        }
        #endregion

        #region contructor
        public SelectionManagement()
        {
            currentSelections = new List<ISelectable>();
        }
        #endregion

        #region method
        internal void SelectItem(ISelectable item)
        {
            ClearSelection();
            // A null or unselectable item leaves the selection empty.
            if (item != null && item.SelectEnable)
            {
                item.Selected = true;

                currentSelections.Add(item);
            }
        }


        internal void ClearSelection()
        {
            CurrentSelections.ForEach(item => item.Selected = false);
            CurrentSelections.Clear();
        }
        #endregion
    }
}
