using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SelneTro.Bll.Services;
using SelneTro.Models.JsonModels;

namespace WelteTra.Modules.SplitTrim
{
    /// <summary>
    /// Quick split / trim of one timeline clip: a thumbnail strip, a position slider, a trim tab
    /// (new In/Out) and a split tab (split points). OK writes the result into the SplitTrimService.
    /// </summary>
    public partial class SplitTrimView : Window
    {
        const double Fps = 25;
        const int ThumbCount = 10;

        readonly SplitTrimService m_service;
        readonly ThumbnailVM m_thumbs;
        readonly int m_in;
        readonly int m_out;
        int m_trimIn;
        int m_trimOut;
        readonly ObservableCollection<int> m_splits = new ObservableCollection<int>();

        /// <summary>
        /// True when OK was pressed on the split tab with at least one split point.
        /// </summary>
        public bool Splited { get; private set; }

        /// <summary>
        /// 0 when OK was pressed on the trim tab; -1 otherwise.
        /// </summary>
        public int IsTrim { get; private set; } = -1;

        public SplitTrimView(AddClipContent addClip, SplitTrimService service)
        {
            InitializeComponent();
            m_service = service;
            m_in = int.Parse(addClip.In);
            m_out = int.Parse(addClip.Out);
            m_trimIn = m_in;
            m_trimOut = m_out;

            sldPosition.Minimum = m_in;
            sldPosition.Maximum = m_out;
            sldPosition.Value = m_in;
            lstSplits.ItemsSource = m_splits;

            m_thumbs = new ThumbnailVM(m_out - m_in + 1, 1)
            {
                ClipContent = addClip,
                View = thumbnailView,
                TrackIn = m_in,
                TrackOut = m_out
            };
            thumbnailView.ItemsControl.ItemsSource = m_thumbs.ImgFiles;
            Loaded += (s, e) => m_thumbs.LoadPicData(120, 90, GetThumbPositions(m_in, m_out, ThumbCount));
            Closed += (s, e) => m_thumbs.Dispose();
            UpdateTexts();
        }

        /// <summary>
        /// Frames sampled evenly over [first, last] for the thumbnail strip.
        /// </summary>
        static List<int> GetThumbPositions(int first, int last, int count)
        {
            var step = Math.Max(1, (last - first) / count);
            var result = new List<int>();
            for (int p = first; p <= last && result.Count < count; p += step)
                result.Add(p);
            return result;
        }

        static string ToTime(int frame)
        {
            return TimeSpan.FromSeconds(frame / Fps).ToString(@"hh\:mm\:ss\.ff");
        }

        int Position
        {
            get { return (int)Math.Round(sldPosition.Value); }
        }

        void UpdateTexts()
        {
            if (txtPosition == null || txtTrim == null) return;
            txtPosition.Text = ToTime(Position - m_in);
            txtTrim.Text = string.Format("{0} - {1}", ToTime(m_trimIn - m_in), ToTime(m_trimOut - m_in));
        }

        private void sldPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTexts();
        }

        private void btnSetIn_Click(object sender, RoutedEventArgs e)
        {
            if (Position >= m_trimOut) return;
            m_trimIn = Position;
            UpdateTexts();
        }

        private void btnSetOut_Click(object sender, RoutedEventArgs e)
        {
            if (Position <= m_trimIn) return;
            m_trimOut = Position;
            UpdateTexts();
        }

        private void btnAddSplit_Click(object sender, RoutedEventArgs e)
        {
            var p = Position;
            // A split at the clip's first or last frame, or twice at one frame, cuts nothing.
            if (p <= m_in || p >= m_out || m_splits.Contains(p)) return;
            var index = m_splits.Count(s => s < p);
            m_splits.Insert(index, p);
        }

        private void btnRemoveSplit_Click(object sender, RoutedEventArgs e)
        {
            if (lstSplits.SelectedItem is int)
                m_splits.Remove((int)lstSplits.SelectedItem);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (tabMode.SelectedIndex == 1)
            {
                if (m_splits.Count == 0) return;
                // One piece per span between split points: source in/out frames, and the same as
                // the clip's In/Out strings.
                var bounds = new List<int> { m_in };
                bounds.AddRange(m_splits);
                var slices = new List<Tuple<int, int, string, string>>();
                for (int i = 0; i < bounds.Count; i++)
                {
                    int pieceIn = bounds[i];
                    int pieceOut = i + 1 < bounds.Count ? bounds[i + 1] - 1 : m_out;
                    slices.Add(Tuple.Create(pieceIn, pieceOut, pieceIn.ToString(), pieceOut.ToString()));
                }
                m_service.VideoSliceSource = slices;
                Splited = true;
            }
            else
            {
                if (m_trimIn == m_in && m_trimOut == m_out) return;
                m_service.VideoTrim = new SplitTrimService.TrimRange { In = m_trimIn.ToString(), Out = m_trimOut.ToString() };
                IsTrim = 0;
            }
            DialogResult = true;
        }
    }
}
