/*
 * Shows a borderless modal window with a progress bar, the current file name and a Cancel button,
 * and runs the caller's work on a BackgroundWorker once the window is first drawn. The caller sets
 * the maximum with SetMaxnum and attaches the work with DoWork before showing the window; the work
 * reports file indexes and names through the worker. The window closes itself when the work ends,
 * whether it finished, was cancelled or threw.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelteTra.Components.LoadingWait
{
    /// <summary>
    /// Modal progress window of an import: runs the given work on a BackgroundWorker (which
    /// reports the index of the file and its name, and stops when cancelled) and closes when the
    /// work is done.
    /// </summary>
    public class LoadRawData : Window
    {
        /// <summary>
        /// Cancel only sets CancellationPending through CancelAsync, so the attached work has to
        /// check it and stop by itself.
        /// </summary>
        private readonly BackgroundWorker m_worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        private readonly ProgressBar m_progress = new ProgressBar { Height = 8, Minimum = 0 };
        private readonly TextBlock m_text = new TextBlock { Foreground = Brushes.White, TextTrimming = TextTrimming.CharacterEllipsis };
        /// <summary>
        /// ContentRendered can fire again, and starting a BackgroundWorker that is still running
        /// throws, so the work is started only once.
        /// </summary>
        private bool m_started;

        public LoadRawData()
        {
            Width = 420;
            SizeToContent = SizeToContent.Height;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = new SolidColorBrush(Color.FromRgb(0x2F, 0x2F, 0x2F));
            // The owner is needed for CenterOwner to place the window over the main window.
            Owner = Application.Current.MainWindow;

            Button cancel = new Button { Content = "Cancel", Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            cancel.Click += (s, e) => m_worker.CancelAsync();
            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = "Importing...", Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(m_progress);
            panel.Children.Add(m_text);
            panel.Children.Add(cancel);
            Content = panel;

            m_worker.ProgressChanged += (s, e) =>
            {
                // The reported value is a zero-based file index, so with 3 files index 0 shows 1
                // of 3 and index 2 fills the bar.
                m_progress.Value = e.ProgressPercentage + 1;
                m_text.Text = e.UserState as string ?? string.Empty;
            };
            // Runs for a normal end, a cancel or an exception alike; an error in the work is not
            // shown here.
            m_worker.RunWorkerCompleted += (s, e) => Close();
            ContentRendered += (s, e) =>
            {
                if (m_started)
                    return;
                m_started = true;
                m_worker.RunWorkerAsync();
            };
        }

        /// <summary>
        /// The number of files; progress is reported per file index.
        /// </summary>
        public void SetMaxnum(int maxnum)
        {
            // A zero or negative count becomes 1, so the bar never has a maximum of 0.
            m_progress.Maximum = Math.Max(1, maxnum);
        }

        public void DoWork(DoWorkEventHandler work)
        {
            // Adds a handler rather than replacing one, so each call adds more work; it has to
            // happen before the window is first rendered.
            m_worker.DoWork += work;
        }
    }
}
