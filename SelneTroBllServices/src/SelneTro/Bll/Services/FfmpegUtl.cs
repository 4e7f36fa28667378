using System;
using System.Diagnostics;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Takes one picture of a video with the ffmpeg program; CompletedEvent gets the output file
    /// when ffmpeg ends.
    /// </summary>
    public class FfmpegUtl
    {
        public event Action<string> CompletedEvent;

        /// <summary>
        /// frameIndex is a frame number at 25 fps; size is "width*height".
        /// </summary>
        public void GetImgsFromVideo(string inputFile, string outFile, int frameIndex, string size)
        {
            string seconds = (frameIndex / 25.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(FFmpeg.ITF.FFmpegRunner.FFmpegPath,
                    string.Format("-y -ss {0} -i \"{1}\" -frames:v 1 -s {2} \"{3}\"", seconds, inputFile, size.Replace('*', 'x'), outFile))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                },
                EnableRaisingEvents = true
            };
            process.Exited += (s, e) =>
            {
                CompletedEvent?.Invoke(outFile);
                process.Dispose();
            };
            process.Start();
        }
    }
}
