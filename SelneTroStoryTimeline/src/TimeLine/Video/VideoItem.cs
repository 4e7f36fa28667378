/*
 * A music clip item that takes its waveform path from the ImagePath of a VideoViewModel
 * DataContext. It follows each DataContext that raises PropertyChanged and redraws on any change.
 * AudioItemBase then reloads the bitmap on the next render if the path differs.
 */
using SelneTro.StoryTimeline.TimeLine.EnumType;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine.Video
{
    /// <summary>
    /// A music clip on the audio track. Its Tag is its AudioClipContent, its DataContext a VideoViewModel.
    /// </summary>
    public class VideoItem : AudioItemBase
    {
        private bool applyReverseEffect;

        public VideoItem()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x2F, 0x7D, 0x4F));
            DataContextChanged += OnDataContextChanged;
        }

        public override TimeLineItemType TimeLineItemType
        {
            get { return TimeLineItemType.Video; }
        }

        public bool ApplyReverseEffect
        {
            get { return applyReverseEffect; }
            set { applyReverseEffect = value; InvalidateVisual(); }
        }

        protected override string WaveImagePath
        {
            // This is null when DataContext is not a VideoViewModel, and then no waveform is
            // drawn.
            get { return (DataContext as VideoViewModel)?.ImagePath; }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking the replaced model stops it from redrawing this item and from holding a
            // reference to it.
            if (e.OldValue is INotifyPropertyChanged oldVm)
            {
                oldVm.PropertyChanged -= OnViewModelChanged;
            }
            if (e.NewValue is INotifyPropertyChanged newVm)
            {
                newVm.PropertyChanged += OnViewModelChanged;
            }
            InvalidateVisual();
        }

        private void OnViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change triggers a redraw, but the bitmap is decoded again only if
            // ImagePath actually changed.
            InvalidateVisual();
        }
    }
}
