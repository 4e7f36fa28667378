/*
 * Hosts the transition list view: it starts a drag-and-drop of materials when a mouse-move message
 * arrives, and selects the list entry under the mouse when its context menu opens. The constructor
 * subscribes to the messenger, so the drag is triggered by a message sent elsewhere rather than by
 * a mouse event on this control. The context-menu handler hit-tests the list's generated item
 * containers, then clears the other selections held by the view model in DataContext. ModuleName
 * and RegionName tell the navigation code which module this view belongs to and where it is shown.
 */
namespace WelteTra.Modules.TransitionModule
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using WelteTra;
    using WelteTra.CustomControls.CusListBox;
    using WelteTra.Modules.TransitionModule.Models;
    using WelteTra.Modules.TransitionModule.ViewModels;
    using SelneTro.Infrastructure.Interfaces;
    using SelneTro.Models;
    using SelneTro.Models.Interfaces;
    using GalaSoft.MvvmLight.Messaging;
    using SelneTro.Infrastructure.Enums;
    using SelneTro.Common.Base;
    using SelneTro.Common.Log4Net;

    /// <summary>
    /// TransitionMainWindow.xaml 的交互逻辑
    /// </summary>
    /// <remarks>ORIGINAL_FILE_PATH: Modules/TransitionModule/TranMainWindow.xaml.cs </remarks>
    public partial class TranMainWindow : UserControl, IView
    {
        public TranMainWindow()
        {
            this.InitializeComponent();

            // Registration is keyed by both the message type and the token, so only a
            // List<MaterialModel> sent with the mouse-move token reaches DoMouseMove.
            Messenger.Default.Register<List<MaterialModel>>(this, TransitionMsgType.Transition_Token_MouseMove, this.DoMouseMove);
        }

        private void DoMouseMove(IEnumerable<MaterialModel> obj)
        {
            // Logging happens before the drag starts, so a line is written for each model even if
            // the drag is later cancelled.
            foreach (MaterialModel model in obj)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Information, "Drop Transition name(" + model.DisplayName + ") category(" + model.Category + ")", null);
            }
            // DragDrop.DoDragDrop does not return until the drag ends, and the whole collection is
            // the drag data, so a drop target receives the list rather than single models.
            DragDrop.DoDragDrop(this, obj, DragDropEffects.All);
        }

        #region IView
        public string ModuleName
        {
            get { return "TransitionModule"; }
        }

        public string RegionName
        {
            get
            {
                return RegionNames.MainRegion;
            }
        }

        public void Activate()
        {
        }
        #endregion

        /// <summary>
        /// Moves the selection to the entry that was right-clicked, so the context menu acts on
        /// that entry rather than on the previous selection.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            IListBoxItemData lastItem = null;
            // The mouse position and each container's origin are both expressed relative to the
            // inner listBox, so rect.Contains compares points in the same coordinates.
            Point currentMousePoint = Mouse.GetPosition(this.transListBox.listBox);
            ItemsControl listControl = this.transListBox.listBox;
            for (int i = 0; i < listControl.Items.Count; i++)
            {
                FrameworkElement conn = listControl.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                // ContainerFromIndex gives null for items that have no generated container, and
                // those items are skipped.
                if (conn == null)
                {
                    continue;
                }

                Point point = conn.TranslatePoint(new Point(0, 0), listControl);
                Rect rect = new Rect(point.X, point.Y, conn.ActualWidth, conn.ActualHeight);

                IListBoxItemData tempEntry = conn.DataContext as IListBoxItemData;
                // Imported entries are never picked, so right-clicking one leaves the selection as
                // it was.
                if (tempEntry == null || tempEntry.IsImport)
                {
                    continue;
                }

                bool isContain = rect.Contains(currentMousePoint);
                if (isContain)
                {
                    lastItem = tempEntry;
                    // The first container whose bounds contain the mouse point wins.
                    break;
                }
            }

            if (lastItem == null)
            {
                return;
            }

            if (lastItem.IsSelected)//如果当前选中是已选中的，无操作返回
            {
                return;
            }

            // The clicked entry is marked selected, last clicked, and recorded as selected in its
            // last selection status.
            lastItem.IsSelected = true;
            lastItem.IsLastClickItem = true;
            lastItem.LastTimeSelectionStatus = true;

            // Without a TranMainWindowVM as DataContext, the clicked entry stays selected but the
            // other entries are not cleared.
            TranMainWindowVM vm = this.DataContext as TranMainWindowVM;
            if (vm == null)
            {
                return;
            }

            // Only entries in vm.CurrentSelected.ItemsInfo are cleared; by the end, each of them
            // except lastItem is unselected and has LastTimeSelectionStatus set to false.
            foreach (IListBoxItemData member in vm.CurrentSelected.ItemsInfo)
            {
                if (member == lastItem)
                {
                    continue;
                }
                if (member.IsSelected)
                {
                    member.IsSelected = false;
                }

                member.IsLastClickItem = false;
                member.LastTimeSelectionStatus = member.IsSelected;
            }

        }
    }
}
