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
    /// <summary>
    /// Records a rotation as an angle pair so the change can be replayed or reverted.
    /// </summary>
    public class AngleChangedCommand : RedoUndoCommand
    {
        private PropertyVM m_vm;
        private int m_newAngle;
        private int m_oldAngle;

        /// <summary>
        /// The angle is a rotation step, so the old angle is the step that turns it back
        /// (360 minus the new one).
        /// </summary>
        public AngleChangedCommand(PropertyVM vm, int newValue, int oldValue)
        {
            m_vm = vm;
            m_newAngle = newValue;
            m_oldAngle = oldValue;
        }

        public void Execute()
        {
            m_vm.Angle = m_newAngle;
        }

        /// <summary>
        /// Restores the stored old angle; for a new angle of 90 that is 270.
        /// </summary>
        public void Undo()
        {
            m_vm.Angle = m_oldAngle;
        }
    }
}
