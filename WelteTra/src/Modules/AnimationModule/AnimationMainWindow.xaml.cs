/*
 * Shows the animation material library as a navigable view and turns the view model's mouse-move
 * messages into drag operations. The constructor subscribes to the animation mouse-move token, and
 * each list sent on that token starts a drag.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using WelteTra.Modules.AnimationModule.Models;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;

namespace WelteTra.Modules.AnimationModule
{
    /// <summary>
    /// AnimationMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AnimationMainWindow : UserControl, IView
    {
        public AnimationMainWindow()
        {
            InitializeComponent();

            // This control is the recipient. The material list the view model sends on this token
            // arrives in DoMouseMove.
            Messenger.Default.Register<List<MaterialModel>>(this, 
                AnimationMsgTokenType.Animation_Token_MouseMove, DoMouseMove);
        }

        private void DoMouseMove(IEnumerable<MaterialModel> obj)
        {
            // WPF's DoDragDrop blocks until the drop finishes or is cancelled, and the material
            // list itself is the data the drop target receives.
            DragDrop.DoDragDrop(this, obj, DragDropEffects.All);
        }

        #region IView Members

        public string ModuleName
        {
            get { return "AnimationModule"; }
        }

        public string RegionName
        {
            get { return SelneTro.Infrastructure.Enums.RegionNames.MainRegion; }
        }

        public void Activate()
        {
        }
        #endregion
    }
}
