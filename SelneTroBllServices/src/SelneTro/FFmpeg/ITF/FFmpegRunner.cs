/*
 * Runs ffmpeg with the given arguments and blocks until it exits, passing every line it writes to
 * stdout and stderr to the caller's handler.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SelneTro.FFmpeg.ITF
{
    /// <summary>
    /// IFFmpeg over the ffmpeg program: ffmpeg.exe beside the application when present, else
    /// the ffmpeg on the PATH (Debian's package).
    /// </summary>
    public class FFmpegRunner : IFFmpeg
    {
        public static string FFmpegPath
        {
            get
            {
                string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe");
                // A bare "ffmpeg" is resolved through the PATH when there is no local copy.
                return File.Exists(local) ? local : "ffmpeg";
            }
        }

        public void RunCommand(string args, DataReceivedEventHandler output)
        {
            using (var process = new Process())
            {
                // The -y flag makes ffmpeg overwrite an existing output file instead of waiting
                // for a yes/no answer that no one could give.
                process.StartInfo = new ProcessStartInfo(FFmpegPath, "-y " + args)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };
                if (output != null)
                {
                    process.OutputDataReceived += output;
                    // Both streams go to the same handler, because ffmpeg reports progress and
                    // errors on stderr.
                    process.ErrorDataReceived += output;
                }
                process.Start();
                // Reading starts right after Start on both redirected streams, so neither pipe
                // fills and stalls ffmpeg.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Waits with no timeout, and the exit code is not inspected, so a failed run only
                // shows up in the handler's output.
                process.WaitForExit();
            }
        }
    }
}
