/*
 * Shows the effect material library as a navigable view and starts a drag whenever the view model
 * sends the selected materials on the effect mouse-move token.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using WelteTra.Modules.EffectModule.Models;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;

namespace WelteTra.Modules.EffectModule
{
    /// <summary>
    /// EffectMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EffectMainWindow : UserControl, IView
    {
        public EffectMainWindow()
        {
            InitializeComponent();

            Messenger.Default.Register<List<MaterialModel>>(this, EffectMsgTokenType.Effect_Token_MouseMove, DoMouseMove);
        }

        private void DoMouseMove(IEnumerable<MaterialModel> obj)
        {
            // Each dragged material is logged at debug level with its display name and category
            // before the drag begins.
            foreach (var item in obj)
            {
                SolreVioLoger.Instance.Log(LogType.Debug, "Drop Effect name(" + item.DisplayName + ") category(" + item.Category + ")");
            }
            // The same list becomes the drag data, and the call blocks until the drop ends or is
            // cancelled.
            DragDrop.DoDragDrop(this, obj, DragDropEffects.All);
        }

        #region IView Members

        public string ModuleName
        {
            get { return "EffectModule"; }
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
