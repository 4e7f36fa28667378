/*
 * Draws a waveform bitmap stretched over the item's box, loading it lazily while rendering. Each
 * render reads WaveImagePath from the subclass and decodes a new bitmap only when that path
 * differs from the last one seen. An empty path, a missing file or a failed decode leaves nothing
 * drawn.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelneTro.StoryTimeline.TimeLine.Video
{
    /// <summary>
    /// An item that shows a waveform image stretched over its box.
    /// </summary>
    public abstract class AudioItemBase : TimeLineItemControl
    {
        private string loadedPath;
        private ImageSource wave;

        /// <summary>
        /// The waveform file to draw; the music item reads it from its VideoViewModel.
        /// </summary>
        protected abstract string WaveImagePath { get; }

        protected override void RenderContent(DrawingContext drawingContext, Rect rect)
        {
            string path = WaveImagePath;
            // The path is remembered even when loading fails, so a failed path is not tried again
            // until it changes.
            if (path != loadedPath)
            {
                loadedPath = path;
                wave = null;
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    try
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad decodes the whole file during EndInit, so the image does not keep
                        // the file open afterwards.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.UriSource = new Uri(path, UriKind.Absolute);
                        bitmap.EndInit();
                        wave = bitmap;
                    }
                    catch (Exception)
                    {
                        wave = null;
                    }
                }
            }
            if (wave != null)
            {
                drawingContext.DrawImage(wave, rect);
            }
        }
    }
}
