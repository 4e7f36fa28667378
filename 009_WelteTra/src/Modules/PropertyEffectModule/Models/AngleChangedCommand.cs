using WelteTra.Entities;
using WelteTra.Modules.PropertyEffectModule.Service.Enums;
using WelteTra.Modules.PropertyEffectModule.Service;
using SelneTro.Bll;
using SelneTro.Common.Util;
using SelneTro.Common;
using SelneTro.ElementsManager;
using SelneTro.Infrastructure.Base;
using SelneTro.Infrastructure.Global;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Infrastructure.SendMessages;
using SelneTro.Infrastructure.Util;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.NoneJsonModels;
using SelneTro.Models.NoneJsonModels.Composes;
using SelneTro.Models.Single;
using SelneTro.StoryTimeline;
using Path = System.IO.Path;
using PropertyValue=SelneTro.Infrastructure.Util.PropertyValue;
using SelneTro.Common.Trans;
using SelneTro.Models.JsonModels.Generics;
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
        private PropertyVM m_mv;
        private int m_newAngle;
        private int m_oldAngle;

        /// <summary>
        /// Both angles are stored, but Undo reads only the new one.
        /// </summary>
        public AngleChangedCommand(PropertyVM vm, int newValue, int oldValue)
        {
            m_mv = vm;
            m_newAngle = newValue;
            m_oldAngle = oldValue;
        }

        public void Execute()
        {
            m_mv.Angle = m_newAngle;
        }

        /// <summary>
        /// Undo sets the angle to 360 minus the new angle rather than restoring the stored old one;
        /// for example, a new angle of 90 gives 270 on undo.
        /// </summary>
        public void Undo()
        {
            m_mv.Angle = 360 - m_newAngle;
        }
    }
}
