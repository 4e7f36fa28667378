/*
 * Code-behind for a list box of items with drag-rectangle selection, a hover preview and a zoom
 * slider. A left press clears the selection unless Ctrl or Shift is held and, when EnableSelect is
 * true, puts a new SelectorAdorner on listBox's adorner layer; each move with the button held
 * passes the pointer to that adorner, reselects items from its rectangle through UpdateSelection
 * and scrolls near the edges; release removes the adorner and the mouse capture. Entering a
 * non-import item queues its screen point and model on m_previewEventQueue, and PreviewHandler
 * then broadcasts a Visible preview message through Messenger; leaving clears the queue and
 * broadcasts Hidden. m_vm follows DataContext and is the route to the current category's
 * selection.
 */
using WelteTra.Helpers;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.Common.Base;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using WelteTra.Properties;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using Drawing = System.Drawing;
using IDataObject = System.Windows.Forms.IDataObject;
using Size = System.Windows.Size;
using SelneTro.Models.CustomerListBoxModel;
using GalaSoft.MvvmLight.Messaging;

namespace WelteTra.CustomControls.CusListBox
{
    /// <summary>
    /// CustomerListBox.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerListBox : UserControl
    {
        #region 私有字段

        /// <summary>
        /// Set from DataContext whenever it changes; null when the new context is not an
        /// ICustomerListBoxData, which ClearSelected and PreviewHandler check before use.
        /// </summary>
        private ICustomerListBoxData m_vm;
        private double orgWidth = 144;
        private double orgHeight = 108;
        int minWidth = 120;
        int minHeight = 116;
        /// <summary>
        /// Passed to EventQueue together with PreviewHandler when the queue is built.
        /// </summary>
        private readonly int m_delay = 1000;
        /// <summary>
        /// Written by the mouse enter and leave handlers and read in PreviewHandler, which reaches
        /// the UI only through Dispatcher.Invoke, so volatile keeps the latest write visible if the
        /// handler runs on another thread.
        /// </summary>
        private volatile bool m_isMouseOver = false;
        private EventQueue m_previewEventQueue;
        private object m_lock = new object();

        /// <summary>
        /// Built on the first enter or leave of an import item and reused for every later one.
        /// </summary>
        private ImageBrush m_borderMouseEnter,m_borderMouseLeaveBg;
        #endregion

        /// <summary>
        /// Default false; while false a press still clears the selection but no drag rectangle is
        /// drawn and moves select nothing.
        /// </summary>
        public static readonly DependencyProperty EnableSelectProperty =
            DependencyProperty.Register("EnableSelect", typeof(bool), typeof(CustomerListBox), new PropertyMetadata(false));

        public static readonly DependencyProperty EnableAddProperty =
            DependencyProperty.Register("EnableAdd", typeof(bool), typeof(CustomerListBox), new PropertyMetadata(false));

        public bool EnableSelect
        {
            get
            {
                return(bool)this.GetValue(EnableSelectProperty);
            }
            set
            {
                this.SetValue(EnableSelectProperty, value);
            }
        }

        public bool EnableAdd
        {
            get { return (bool) this.GetValue(EnableAddProperty); }
            set { this.SetValue(EnableAddProperty, value); }
        }

        /// <summary>
        /// Current drag rectangle: created on a left press when EnableSelect is true and an adorner
        /// layer exists, and set back to null on mouse up.
        /// </summary>
        private SelectorAdorner adorner = null;

        #region 构造函数

        public CustomerListBox()
        {
            InitializeComponent();
            // The queue is created here, before any item can raise MouseEnter, because
            // border_MouseEnter calls OnHandler on it.
            m_previewEventQueue = new EventQueue(PreviewHandler, m_delay);
            this.DataContextChanged += CustomerListBox_DataContextChanged;
        }
        #endregion
        #region 事件函数

        /// <summary>
        /// Drops the event when the pointer has already left (m_isMouseOver false) or the argument
        /// is not a Tuple&lt;Point, MaterialModel&gt;; otherwise sends Tuple(point, model, Visible)
        /// under the PreviewMedt token on the UI thread, but only while a view model is set.
        /// </summary>
        private void PreviewHandler(object sender, object arg2)
        {
            if (m_isMouseOver)
            {
                var agrs = arg2 as Tuple<Point, MaterialModel>;
                if (agrs == null)
                {
                    return;
                }
                Point point = agrs.Item1;
                  this.Dispatcher.Invoke((Action)(() =>
                  {
                      if (m_vm != null)
                      {
                          Messenger.Default.Send(Tuple.Create(agrs.Item1, agrs.Item2, Visibility.Visible), MessageTokenType.PreviewMedt);
                      }
                  }));
            }

        }

        private void CustomerListBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            m_vm = e.NewValue as ICustomerListBoxData;
            // Focus moves to listBox after each DataContext change.
            listBox.Focus();
        }
        #endregion

        private void listBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A plain click clears the old selection; Ctrl or Shift keeps it so the drag adds to
            // it.
            bool control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            if (!control && !shift)
            {
                ClearSelected();
            }
            if (EnableSelect)
            {
                // Capture is taken only for a plain click so that later moves reach scrllMaterial
                // even when the pointer leaves it.
                if (!control && !shift)
                    scrllMaterial.CaptureMouse();
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(listBox);
                if (layer != null)
                {

                    adorner = new SelectorAdorner(listBox, e.GetPosition(listBox));
                    // Every adorner already on listBox is removed before the new one is added, so
                    // only one rectangle is ever shown.
                    Adorner[] placement = layer.GetAdorners(listBox);
                    if (placement != null && placement.Length > 0)
                    {
                        foreach (Adorner toRemove in placement)
                        {
                            layer.Remove(toRemove);
                        }
                    }
                    layer.Add(adorner);
                }
            }

        }

        private void ClearSelected()
        {
            if (m_vm == null || m_vm.CurrentSelected == null)
            {
                return;
            }
            m_vm.CurrentSelected.UnSelectedAll();
        }



        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Returns before the control is loaded, when the WrapPanel from the template may not
            // be in the visual tree yet.
            if (!IsLoaded)
            {
                return;
            }
            WrapPanel wrapPanel = listBox.FindVisualChildItem<WrapPanel>("wrapPanel");
            // The slider value is truncated, so 2.7 becomes 2 and gives 120 by 116 cells; values
            // other than 1, 2 or 3 leave both sizes at 0.
            var tag = (int)e.NewValue;
            double width = 0, height = 0;
            switch (tag)
            {
                case 1:
                    width = 96;
                    height = 96;
                    break;
                case 2:
                    width = 120;
                    height = 116;
                    break;
                case 3:
                    width = 144;
                    height = 134;
                    break;
            }

            wrapPanel.ItemWidth = width;
            wrapPanel.ItemHeight = height;

        }

        /*鼠标进入预览动画处理*/
        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            if (border == null)
            {
                return;
            }
            var data = border.Tag as IListBoxItemData;
            if (data == null)
            {
                return;
            }
            // The flag is set before queuing, so PreviewHandler acts on this event unless
            // MouseLeave resets it first.
            m_isMouseOver = true;
            if (!data.IsImport)
            {
                // The preview is anchored at the border's bottom-right corner, in screen
                // coordinates.
                var mousePoint = border.PointToScreen(new Point(border.ActualWidth, border.ActualHeight));
                m_previewEventQueue.OnHandler(e, Tuple.Create(mousePoint, (data as MaterialModelProxy).RealData));
            }
            else
            {
                // Import items get no preview; only their background changes to the hover image.
                if (m_borderMouseEnter == null)
                {
                    m_borderMouseEnter = new ImageBrush();
                    m_borderMouseEnter.ImageSource =
                        new BitmapImage(new Uri("pack://application:,,,/Themes/CommResources/lmport_big_pre.png"));
                }
                border.Background = m_borderMouseEnter;
            }
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            if (border == null)
            {
                return;
            }
            var data = border.Tag as IListBoxItemData;
            if (data == null)
            {
                return;
            }

            if (!data.IsImport)
            {
                // Pending events are cleared and the flag reset so that a queued preview cannot
                // appear after the pointer has left, then a Hidden message with an empty point and
                // null model hides any preview already shown.
                m_previewEventQueue.Clear();
                m_isMouseOver = false;
                Messenger.Default.Send(Tuple.Create(new Point(), (MaterialModel)null,
                    Visibility.Hidden), MessageTokenType.PreviewMedt);
            }
            else
            {
                if (m_borderMouseLeaveBg == null)
                {
                    m_borderMouseLeaveBg = new ImageBrush();
                    m_borderMouseLeaveBg.ImageSource =
                        new BitmapImage(new Uri("pack://application:,,,/Themes/CommResources/lmport_big_nor.png"));
                }
                border.Background = m_borderMouseLeaveBg;
            }
        }

        private void navList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded==false)
            {
                e.Handled = true;return;
            }
            // Nothing is done when no category was deselected, such as the very first selection.
            if (e.RemovedItems == null||e.RemovedItems.Count==0)
            {
                e.Handled = true; return;
            }
            // The category that lost selection clears the selection of all its items.
            var selected = e.RemovedItems[0] as ICategory;
            if (selected!=null)
            {
                selected.UnSelectedAll();
            }       
        }

        private void navList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down are swallowed so the arrow keys never move the category selection.
            if (e.Key==Key.Up||(e.Key==Key.Down))
            {
                e.Handled = true;
            }
        }

        private void scrllMaterial_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {            
            // The wheel is re-raised as a plain MouseWheel event on scrllMaterial and the preview
            // one is marked handled, so the scroll viewer itself scrolls instead of an inner
            // element that would get the wheel first.
            var container = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            container.RoutedEvent = MouseWheelEvent;
            container.Source = sender;
            scrllMaterial.RaiseEvent(container);
            e.Handled = true;
        }

        /// <summary>
        /// area is in listBox coordinates; each generated container is moved into the same
        /// coordinates and set selected if it intersects, unselected if not, with
        /// LastTimeSelectionStatus kept equal; e.g. area (10,10)-(50,50) and an item at (40,0)
        /// sized 96 by 96 intersect, so it is selected. Null containers and import items keep their
        /// state.
        /// </summary>
        public void UpdateSelection(Rect area)
        {
            for (int i = 0; i < listBox.Items.Count; i++)
            { 
                var itemBox = listBox.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (itemBox != null)
                {
                    Point p = itemBox.TranslatePoint(new Point(0, 0), listBox);
                    Rect r = new Rect(p.X, p.Y, itemBox.ActualWidth, itemBox.ActualHeight);

                    var itemData =itemBox.DataContext as  IListBoxItemData;
                    if ((itemData == null) || itemData.IsImport) continue;

                    bool isInside = r.IntersectsWith(area);
                    if (isInside)
                    {
                        itemData.IsSelected = true;
                        itemData.LastTimeSelectionStatus = true;
                    }
                    else
                    {
                        itemData.IsSelected = false;
                        itemData.LastTimeSelectionStatus = false;
                    }
                }
            }
        }

        private void scrllMaterial_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A move without the left button ends any drag: capture is released and the adorner
            // leaves the layer, though the field keeps it until mouse up.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                if (scrllMaterial.IsMouseCaptured)
                    scrllMaterial.ReleaseMouseCapture();
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(listBox);
                if (layer!=null&&adorner!=null)
                {
                    layer.Remove(adorner);
                }                        
            }
            if (e.LeftButton == MouseButtonState.Pressed&&EnableSelect)
            {
                double top = scrllMaterial.ContentVerticalOffset;
                double height = scrllMaterial.ViewportHeight;

                // point is relative to listBox, which scrolls inside scrllMaterial, so the visible
                // band runs from the vertical offset to offset plus viewport height.
                Point point = e.GetPosition(listBox);
                if (adorner != null)
                {
                    adorner.UpdateVisual(e.GetPosition(listBox));
                    if (adorner.StartPoint.HasValue && adorner.EndPoint.HasValue)
                        UpdateSelection(new Rect(adorner.StartPoint.Value, adorner.EndPoint.Value));
                }

                // With offset 200 and viewport 400, a pointer at Y 610 is past 600 and scrolls one
                // line down; at Y 200 or less it scrolls one line up.
                if (point.Y <= top)
                    scrllMaterial.LineUp();
                else
                    if (point.Y >= top + height)
                    scrllMaterial.LineDown();

            }
        }
        private void scrllMaterial_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Release always ends the drag: the adorner is removed and dropped, and the capture is
            // freed.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(listBox);
            if (layer!=null&&adorner!=null)
            {
                layer.Remove(adorner);
            }
            adorner = null;
            if (scrllMaterial.IsMouseCaptured)
                scrllMaterial.ReleaseMouseCapture();
        }

    }
}
