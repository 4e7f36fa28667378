/*
 * Edits one template slot in either of two modes chosen by the caller. In text mode, the slot's
 * lines are shown joined and are split again on OK. In trim mode, a slider picks the start frame
 * of a window whose length is fixed by the slot, and OK writes In and Out back to the clip. The
 * window only changes the clip when OK is pressed.
 */
using System;
using System.Linq;
using System.Windows;
using WelteTra.Modules.TemplateModule.ViewModels;

namespace WelteTra.Modules.TemplateModule
{
    /// <summary>
    /// Template slot editor: mode 1 edits the slot's caption lines, mode 0 picks which part of the
    /// imported clip fills the slot (the kept length is the slot's length).
    /// </summary>
    public partial class TpTextTrimWindow : Window
    {
        /// <summary>
        /// Used only to show frame numbers as times.
        /// </summary>
        const double Fps = 25;
        readonly int m_mode;
        readonly ClipViewModel m_clipVm;
        /// <summary>
        /// Set only in trim mode; it is the slot length in frames and stays fixed while the start
        /// moves.
        /// </summary>
        readonly int m_length;

        public TpTextTrimWindow(int mode, ClipViewModel clipVm)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            m_mode = mode;
            m_clipVm = clipVm;
            // Any mode other than 1 opens the trim view.
            if (mode == 1)
            {
                Title = "Edit Text";
                pnlTrim.Visibility = Visibility.Collapsed;
                txtText.Text = clipVm.Texts == null ? string.Empty : string.Join(Environment.NewLine, clipVm.Texts);
            }
            else
            {
                Title = "Trim";
                txtText.Visibility = Visibility.Collapsed;
                var content = clipVm.ContentInfo;
                // Without a template slot, the clip's own range sets the length.
                var slot = clipVm.TpContentInfo ?? content;
                // In and Out are inclusive frame strings, so In "100" and Out "224" give 125
                // frames; a string that is not a number makes the constructor throw.
                m_length = int.Parse(slot.Out) - int.Parse(slot.In) + 1;
                // The raw clip's frame count is used when known, otherwise the clip's Out plus
                // one.
                var total = content.RawModel != null && content.RawModel.FpsLength > 0
                    ? content.RawModel.FpsLength
                    : int.Parse(content.Out) + 1;
                sldStart.Minimum = 0;
                // The last start still leaves room for the full length: a total of 1000 and a
                // length of 125 give at most 875, and a clip shorter than the slot gives 0.
                sldStart.Maximum = Math.Max(0, total - m_length);
                // Opens at the clip's current start, pulled back if it no longer fits.
                sldStart.Value = Math.Min(int.Parse(content.In), sldStart.Maximum);
                UpdateRange();
            }
        }

        int Start
        {
            get { return (int)Math.Round(sldStart.Value); }
        }

        void UpdateRange()
        {
            // Guards calls made before txtRange exists.
            if (txtRange == null) return;
            // Start 875 and length 125 show "00:00:35.00 - 00:00:40.00"; division by the double
            // Fps keeps the fractions.
            txtRange.Text = string.Format("{0:hh\\:mm\\:ss\\.ff} - {1:hh\\:mm\\:ss\\.ff}",
                TimeSpan.FromSeconds(Start / Fps), TimeSpan.FromSeconds((Start + m_length) / Fps));
        }

        private void sldStart_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateRange();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (m_mode == 1)
            {
                // Splits on CRLF or LF and keeps empty lines, so blank lines stay as empty
                // entries.
                m_clipVm.Texts = txtText.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
            }
            else
            {
                m_clipVm.ContentInfo.In = Start.ToString();
                // Out is inclusive: start 875 and length 125 give Out 999.
                m_clipVm.ContentInfo.Out = (Start + m_length - 1).ToString();
            }
            // Setting DialogResult closes the window and returns true to ShowDialog.
            DialogResult = true;
        }
    }
}
