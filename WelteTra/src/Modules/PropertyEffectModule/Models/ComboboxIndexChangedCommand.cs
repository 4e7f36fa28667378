/*
 * Records one change of the PropertyVM's SelectedLUT as an undoable step. The constructor captures
 * both the new and the previous string. Execute writes the new value and Undo writes the old one,
 * both through the property, so calling them in turn switches between the same two values.
 */
using WelteTra.Modules.PropertyEffectModule.Models;
using WelteTra.Modules.PropertyEffectModule.Service;
using SelneTro.Bll;
using SelneTro.Common;
using SelneTro.ElementsManager;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline;
using Path = System.IO.Path;
using System.IO;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
namespace WelteTra.Modules.PropertyEffectModule.Models
{
    public class ComboboxIndexChangedCommand : RedoUndoCommand
    {
        private PropertyVM m_vm;
        private string m_newValue;
        private string m_oldValue;

        /// <summary>
        /// The values are fixed when the object is built, so a later change to SelectedLUT made
        /// elsewhere is overwritten by the next Execute or Undo.
        /// </summary>
        public ComboboxIndexChangedCommand(PropertyVM propertyViewModel, string newVal,string oldValue)
        {
            m_vm = propertyViewModel;
            m_newValue = newVal;
            m_oldValue = oldValue;
        }

        public void Execute()
        {
           m_vm.SelectedLUT = m_newValue;
        }

        public void Undo()
        {
            m_vm.SelectedLUT = m_oldValue;
        }
    }
}
