/*
 * Makes waveform PNGs for ranges of audio files and reuses them from a disk cache keyed by
 * material id and frame range. GetAudioImage works out the cache path and colour on the caller's
 * thread. On a pool thread it then either finds the file or has ffmpeg's showwavespic filter draw
 * it, and passes the path to the callback. Copy lets a duplicated material reuse its source's
 * images by copying them under the new id. The cache folder is the only shared state, so two
 * requests for the same uncached range can both run ffmpeg on the same output file.
 */
using SelneTro.Common.Utls;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;

namespace SelneTro.StoryTimeline.TimeLine.Cache
{
    /// <summary>
    /// Waveform images of audio ranges, drawn by ffmpeg and kept under
    /// <see cref="PathUtils.AudioImageCachePath"/> as "&lt;materialId&gt;_&lt;in&gt;_&lt;out&gt;.png".
    /// </summary>
    public class AudioCache
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so the single instance is built once, on first
        /// access.
        /// </summary>
        private static readonly Lazy<AudioCache> instance = new Lazy<AudioCache>(() => new AudioCache());

        public static AudioCache Instance
        {
            get { return instance.Value; }
        }

        private AudioCache()
        {
        }

        /// <summary>
        /// Hands the waveform image of frames [inFrame, outFrame] of the file to the callback,
        /// drawing it first when it is not cached. The callback runs off the UI thread and is not
        /// called when no image could be made.
        /// </summary>
        public void GetAudioImage(string clipId, string materialId, string path, int inFrame, int outFrame, SolidColorBrush brush, Action<string> callBack)
        {
            string image = GetImagePath(materialId, inFrame, outFrame);
            // The ffmpeg colour is the brush's RGB as 0xRRGGBB, with alpha dropped. For example,
            // R=255, G=128, B=0 gives "0xFF8000". A null brush uses the fixed default colour.
            string color = brush != null ? string.Format("0x{0:X2}{1:X2}{2:X2}", brush.Color.R, brush.Color.G, brush.Color.B) : "0x6FA8DC";
            Task.Run(() =>
            {
                // The colour is not part of the file name, so a range that is already cached keeps
                // the colour it was first drawn in.
                if (!File.Exists(image) && !Draw(path, inFrame, outFrame, color, image))
                {
                    return;
                }
                callBack?.Invoke(image);
            });
        }

        /// <summary>
        /// Gives a copied material the cached waveforms of its source.
        /// </summary>
        public void Copy(string srcMaterialId, string desMaterialId)
        {
            string dir = PathUtils.AudioImageCachePath;
            if (string.IsNullOrEmpty(srcMaterialId) || string.IsNullOrEmpty(desMaterialId) || !Directory.Exists(dir))
            {
                return;
            }
            // The pattern only matches names that start with the source id followed by an
            // underscore.
            foreach (var file in Directory.GetFiles(dir, srcMaterialId + "_*.png"))
            {
                // Keeps the "_in_out.png" tail and swaps the id. For example, source "a1", file
                // "a1_0_99.png" and target "b2" give "b2_0_99.png".
                string name = desMaterialId + Path.GetFileName(file).Substring(srcMaterialId.Length);
                string target = Path.Combine(dir, name);
                // An image that already exists for the target is left as it is.
                if (!File.Exists(target))
                {
                    File.Copy(file, target);
                }
            }
        }

        private static string GetImagePath(string materialId, int inFrame, int outFrame)
        {
            return Path.Combine(PathUtils.AudioImageCachePath, string.Format("{0}_{1}_{2}.png", materialId, inFrame, outFrame));
        }

        private static bool Draw(string path, int inFrame, int outFrame, string color, string image)
        {
            // A missing file or a range with out before in gives no image, so GetAudioImage never
            // calls back.
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || outFrame < inFrame)
            {
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(image));
            double start = TimeConverter.ConverterToTime(inFrame);
            // The range includes both end frames, hence the +1. ffmpeg reads the start and length
            // below as seconds.
            double length = TimeConverter.ConverterToTime(outFrame - inFrame + 1);
            // Uses 50 pixels per second, limited to 50 through 4000. For example, 2.5 gives 125,
            // 0.4 gives 50, and 100 gives 4000.
            int width = Math.Max(Math.Min((int)(length * 50), 4000), 50);
            // InvariantCulture keeps '.' as the decimal separator, so ffmpeg parses the times in
            // any locale. Downmixing to mono gives a single waveform 48 pixels high.
            string args = string.Format(CultureInfo.InvariantCulture,
                "-y -v error -ss {0:0.###} -t {1:0.###} -i \"{2}\" -filter_complex \"aformat=channel_layouts=mono,showwavespic=s={3}x48:colors={4}\" -frames:v 1 \"{5}\"",
                start, length, path, width, color, image);
            try
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe");
                var info = new ProcessStartInfo(File.Exists(exe) ? exe : "ffmpeg", args)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(info))
                {
                    // Drains stderr before waiting so a full pipe cannot stall ffmpeg. The -v
                    // error flag keeps that output short.
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    // Succeeds only when ffmpeg exits with 0 and the PNG actually exists.
                    return process.ExitCode == 0 && File.Exists(image);
                }
            }
            catch (Exception)
            {
                // A start failure, such as no ffmpeg found, also counts as no image.
                return false;
            }
        }
    }
}
