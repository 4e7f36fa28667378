/*
 * Canvas on which CanvasItems are placed, selected and edited over a background picture. Setting
 * SelectedItem keeps the first entry of the selection manager as the selection. The selected item
 * gets a ResizeRotateAdorner, and a bubbling SelectionChanged routed event is raised. Snapping
 * guides are SnappingAdorners on the canvas's own adorner layer, separate from the item chrome.
 * Resizing the canvas makes every item update its location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelteTra.Primitives.Controls
{
    public delegate void CanvasSelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// The editing canvas over the player: holds CanvasItems, keeps one selected (with the
    /// resize/rotate chrome over it) and at most one in editing, and shows snapping guides while
    /// an item is moved.
    /// </summary>
    public class DiagramCanvas : Canvas
    {
        /// <summary>
        /// Bubbles, so handlers on parent elements also receive the selection changes.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged",
            RoutingStrategy.Bubble, typeof(CanvasSelectionChangedEventHandler), typeof(DiagramCanvas));

        private readonly SelectionManagement m_selection = new SelectionManagement();
        /// <summary>
        /// The chrome of the current selection; null when nothing is selected or no adorner layer
        /// was found.
        /// </summary>
        private ResizeRotateAdorner m_chrome;

        public DiagramCanvas()
        {
            EditManagement = new EditManagement();
            // Focusable so the canvas can take keyboard focus.
            Focusable = true;
        }

        internal EditManagement EditManagement { get; }

        public event CanvasSelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public CanvasItem SelectedItem
        {
            get { return m_selection.CurrentSelections.FirstOrDefault() as CanvasItem; }
            set
            {
                // Choosing the item that is already selected does nothing and raises no event.
                if (SelectedItem == value)
                    return;
                // The old chrome goes before the selection changes, so at most one chrome is
                // shown.
                RemoveChrome();
                m_selection.SelectItem(value);
                CanvasItem selected = SelectedItem;
                if (selected != null)
                {
                    // With no adorner layer above the item, it is selected without chrome, and the
                    // event is still raised.
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(selected);
                    if (layer != null)
                    {
                        m_chrome = new ResizeRotateAdorner(selected);
                        layer.Add(m_chrome);
                    }
                }
                // Also raised when the selection is cleared, with a null item.
                RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, this, selected));
            }
        }

        public void AddItem(CanvasItem item)
        {
            // Null items are skipped.
            if (item != null)
                Children.Add(item);
        }

        public void AddRange(IEnumerable<CanvasItem> items)
        {
            if (items == null)
                return;
            foreach (CanvasItem item in items)
                AddItem(item);
        }

        /// <summary>
        /// Ends editing, drops the selection and removes every item.
        /// </summary>
        public void ClearAll()
        {
            // Editing ends first and the selection is dropped next, removing the chrome and
            // raising the event, before the items leave the canvas.
            EditManagement.EndEdit();
            SelectedItem = null;
            Children.Clear();
        }

        public void UpdateItemLayOut()
        {
            // Only CanvasItem children are updated; other children are left alone.
            foreach (CanvasItem item in Children.OfType<CanvasItem>())
                item.UpdateLayoutLocation();
        }

        /// <summary>
        /// The canvas takes the size of the picture it lies over; its items follow.
        /// </summary>
        public void SetBounds(double width, double height)
        {
            Width = width;
            Height = height;
            UpdateItemLayOut();
        }

        /// <summary>
        /// The picture under the items; a missing file clears it.
        /// </summary>
        public void SetBackgroundImg(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
            {
                Background = null;
                return;
            }
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // Loaded at once, so the file is not held open and can be rewritten.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            // Together with OnLoad, the file is read in full and a file rewritten under the same
            // path is read again rather than taken from the cache.
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.UriSource = new Uri(imagePath, UriKind.Absolute);
            bitmap.EndInit();
            // Fill stretches the picture to the canvas size and ignores its aspect ratio.
            Background = new ImageBrush(bitmap) { Stretch = Stretch.Fill };
        }

        public void ShowSnapping(CanvasItem item)
        {
            // Earlier guides are removed first, so only one set is shown at a time.
            ClearSnapping(item);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            layer?.Add(new SnappingAdorner(this, item, Brushes.DeepSkyBlue));
        }

        public void ClearSnapping(CanvasItem item)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            // Only adorners on the canvas itself are read, so the item chrome is never removed
            // here.
            Adorner[] adorners = layer?.GetAdorners(this);
            if (adorners == null)
                return;
            // Only snapping guides are removed; any other adorner on the canvas stays.
            foreach (SnappingAdorner adorner in adorners.OfType<SnappingAdorner>())
                layer.Remove(adorner);
        }

        private void RemoveChrome()
        {
            if (m_chrome == null)
                return;
            // The chrome sits in the layer of the item it adorns, which need not be the canvas's
            // layer.
            AdornerLayer.GetAdornerLayer(m_chrome.AdornedElement)?.Remove(m_chrome);
            m_chrome = null;
        }
    }
}
