/*
 * A media view that starts a drag with a list of materials whenever a Media_Token_MouseMove
 * message arrives, logging each item first. It also gives its inner list box the "cm" context
 * menu. When that menu opens, the item under the mouse becomes the only selected item, so the menu
 * acts on the item that was right-clicked. Selection flags on other items are reset through the
 * view model's CurrentSelected.ItemsInfo.
 */
using WelteTra.CustomControls.CusListBox;
using WelteTra.Modules.MediaModule.Models;
using WelteTra.Modules.MediaModule.ViewModels;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelteTra.Modules.MediaModule
{
    /// <summary>
    /// Interaction logic for MediaMainWindow.xaml
    /// </summary>
    public partial class MediaMainWindow : UserControl, IView
    {
        public string ModuleName
        {
            get
            {
                return "MediaModule";
            }
        }

        public string RegionName
        {
            get { return RegionNames.MainRegion; }
        }
        public MediaMainWindow()
        {
            InitializeComponent();
            // Any List<MaterialModel> sent with this token starts a drag from this control, and
            // this control is the recipient.
            Messenger.Default.Register<List<MaterialModel>>(this, MediaMsgTokenType.Media_Token_MouseMove, DoMouseMove);
            Loaded += (s, e) =>
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    // This is skipped in the designer, and FindResource throws if "cm" is not
                    // found.
                    mediaListBox.listBox.ContextMenu= (ContextMenu)FindResource("cm");
                }
            };
        }

        private void DoMouseMove(IEnumerable<MaterialModel> datas)
        {
            foreach (var item in datas)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.UserOpt, "Drop Media name(" + item.DisplayName + ") category(" + item.Category + ")", null);
            }

            // DoDragDrop blocks until the drop ends, and the data object is the same list that was
            // logged.
            DragDrop.DoDragDrop(this, datas, DragDropEffects.All);
        }

        public void Activate()
        {
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            IListBoxItemData sltItem=null;
            // The mouse position is read when the menu opens and is relative to the list box, so
            // it is in the same coordinates as the container bounds below.
            Point pClicked = Mouse.GetPosition(mediaListBox.listBox);
            ItemsControl itemCtrl = mediaListBox.listBox;
            for (int i = 0; i < itemCtrl.Items.Count; i++)
            {
                // ContainerFromIndex returns null for items with no generated container, such as
                // virtualized ones, and those items are skipped.
                FrameworkElement container = itemCtrl.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (container != null)
                {
                    Point location = container.TranslatePoint(new Point(0, 0), itemCtrl);
                    Rect bounds = new Rect(location.X, location.Y, container.ActualWidth, container.ActualHeight);
                    IListBoxItemData data = container.DataContext as IListBoxItemData;
                    // Import items can never be chosen, and the first container whose bounds
                    // contain the point wins.
                    if (data != null && !data.IsImport)
                    {
                        var isInBounds = bounds.Contains(pClicked);
                        if (isInBounds)
                        {
                            sltItem = data;
                            break;
                        }
                    }
                }
            }
            // If nothing was hit, or the hit item is already selected, the current selection is
            // kept, so right-clicking inside a multi-selection leaves it intact.
            if (sltItem == null)
            {
                return;
            }
            if (sltItem.IsSelected)
            {
                return;
            }

            sltItem.IsSelected = true;
            sltItem.IsLastClickItem = true;
            sltItem.LastTimeSelectionStatus = true;
            var dc = DataContext as MediaMainWindowVM;
            // Without the view model the hit item stays selected but the others are not cleared.
            if (dc == null)
            {
                return;
            }
            foreach (var item in dc.CurrentSelected.ItemsInfo)
            {
                if (item == sltItem)
                {
                    continue;
                }
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
                item.IsLastClickItem = false;
                // For every other item, LastTimeSelectionStatus is set to match its IsSelected,
                // which is now false when the item is in the list.
                item.LastTimeSelectionStatus = item.IsSelected;
            }
        }
    }
}
