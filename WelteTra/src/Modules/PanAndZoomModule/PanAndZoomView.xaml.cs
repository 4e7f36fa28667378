/*
 * Code-behind that turns a Pan and Zoom selection into a drag operation. The view model sends the
 * selected materials under PanAndZoom_Token_MouseMove, and DoMouseMove logs each one and starts a
 * drag with that list as the data.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WelteTra.Modules.PanAndZoomModule
{
    /// <summary>
    /// Interaction logic for PanAndZoomView.xaml
    /// </summary>
    public partial class PanAndZoomView : IView
    {
        public PanAndZoomView()
        {
            InitializeComponent();
            // Receives the list sent by PanAndZoomVM.DoMouseMove; the registration is keyed to
            // this view instance.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<List<MaterialModel>>(this, PanAndZoomMsgTokenType.PanAndZoom_Token_MouseMove, DoMouseMove);
        }

        private void DoMouseMove(IEnumerable<MaterialModel> obj)
        {
            foreach (var item in obj)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Warn, "Drop PanAndZoom name(" + item.DisplayName + ") category(" + item.Category + ")");
            }
            // DragDrop.DoDragDrop does not return until the drop ends; the dragged data object is
            // the whole material list.
            DragDrop.DoDragDrop(this, obj, DragDropEffects.All);
        }

        public string ModuleName => "PanAndZoomModule";

        public string RegionName => RegionNames.MainRegion;

        public void Activate()
        {
        }
    }
}
