// Stand-in for the media side of the video engine WelteTraServer: file properties, snapshots,
// audio data and the hardware-decoding list, all read from the files and the machine through
// Debian's ffprobe/ffmpeg instead of the engine's own decoders.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WelteTraServer
{
    internal static class MediaProbe
    {
        private static readonly Dictionary<string, Tuple<DateTime, JObject>> s_probes = new Dictionary<string, Tuple<DateTime, JObject>>();
        private static JObject s_hwaccel;

        /// <summary>
        /// Runs a tool and returns its exit code; stdout is collected, stderr drained.
        /// </summary>
        public static int Run(string tool, string arguments, out string output, int timeoutMs = 60000)
        {
            var info = new ProcessStartInfo(tool, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            try
            {
                using (var process = Process.Start(info))
                {
                    var stderr = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();
                    if (!process.WaitForExit(timeoutMs))
                    {
                        try { process.Kill(); } catch (InvalidOperationException) { }
                        return -1;
                    }
                    stderr.Wait();
                    return process.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                output = string.Empty;
                return -1;
            }
        }

        public static string Quote(string path)
        {
            return "\"" + LocalPath(path).Replace("\"", "\\\"") + "\"";
        }

        public static string LocalPath(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar == '\\')
                return path;
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// ffprobe's format and streams of a file, or null when it is not a media file.
        /// </summary>
        public static JObject Probe(string file)
        {
            file = LocalPath(file);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return null;
            DateTime stamp = File.GetLastWriteTimeUtc(file);
            lock (s_probes)
            {
                Tuple<DateTime, JObject> cached;
                if (s_probes.TryGetValue(file, out cached) && cached.Item1 == stamp)
                    return cached.Item2;
            }
            string json;
            if (Run("ffprobe", "-v error -print_format json -show_format -show_streams " + Quote(file), out json) != 0)
                return null;
            JObject probe;
            try
            {
                probe = JObject.Parse(json);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
            lock (s_probes)
            {
                s_probes[file] = Tuple.Create(stamp, probe);
            }
            return probe;
        }

        private static double Number(JToken token)
        {
            double value;
            if (token == null || !double.TryParse(token.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return 0;
            return value;
        }

        private static double Rate(JToken token)
        {
            string text = token?.ToString();
            if (string.IsNullOrEmpty(text))
                return 0;
            string[] parts = text.Split('/');
            double num = Number(parts[0]);
            double den = parts.Length > 1 ? Number(parts[1]) : 1;
            return den > 0 ? num / den : 0;
        }

        private static JToken NumberToken(double value)
        {
            if (Math.Abs(value - Math.Round(value)) < 1e-9)
                return new JValue((long)Math.Round(value));
            return new JValue(Math.Round(value, 3));
        }

        private static JObject Stream(JObject probe, string type)
        {
            var streams = probe["streams"] as JArray;
            return streams?.OfType<JObject>().FirstOrDefault(s => (string)s["codec_type"] == type
                && (type != "video" || (int?)s["disposition"]?["attached_pic"] != 1));
        }

        /// <summary>
        /// Duration of a file in seconds (0 when it has none, as a still picture).
        /// </summary>
        public static double Duration(JObject probe)
        {
            double duration = Number(probe["format"]?["duration"]);
            if (duration <= 0)
            {
                var streams = probe["streams"] as JArray;
                if (streams != null)
                    duration = streams.Select(s => Number(s["duration"])).DefaultIfEmpty(0).Max();
            }
            return duration;
        }

        /// <summary>
        /// Length of a file in frames of the engine's profile rate (0 when unknown).
        /// </summary>
        public static int Frames(string file, double fps)
        {
            JObject probe = Probe(file);
            return probe == null ? 0 : (int)Math.Round(Duration(probe) * fps);
        }

        /// <summary>
        /// The PropertiesInfo reply: Video {Length, FrameRate, Time, Width, Height, CodecName},
        /// Audio {Length, Time}, Picture {Width, Height}. Lengths count frames at the profile rate
        /// (the unit of every In/Out the program sends); Time is the duration, in seconds for a video, as h:mm:ss for a sound.
        /// </summary>
        public static JObject Properties(string file, string fileType, double fps)
        {
            JObject probe = Probe(file);
            if (probe == null)
                return null;
            JObject video = Stream(probe, "video");
            JObject audio = Stream(probe, "audio");
            double duration = Duration(probe);
            string time = duration.ToString("0.###", CultureInfo.InvariantCulture);
            int length = (int)Math.Round(duration * fps);
            bool still = video != null && (duration <= 0 || string.Equals(fileType, "Picture", StringComparison.OrdinalIgnoreCase)
                || ((string)probe["format"]?["format_name"] ?? "").EndsWith("_pipe"));

            var result = new JObject();
            if (video != null && !still)
            {
                double rate = Rate(video["avg_frame_rate"]);
                if (rate <= 0)
                    rate = Rate(video["r_frame_rate"]);
                result["Video"] = new JObject
                {
                    ["Length"] = length,
                    ["FrameRate"] = NumberToken(rate),
                    ["Time"] = time,
                    ["Width"] = (int?)video["width"] ?? 0,
                    ["Height"] = (int?)video["height"] ?? 0,
                    ["CodecName"] = (string)video["codec_name"] ?? string.Empty
                };
            }
            if (video != null && still)
            {
                result["Picture"] = new JObject
                {
                    ["Width"] = (int?)video["width"] ?? 0,
                    ["Height"] = (int?)video["height"] ?? 0
                };
            }
            if (audio != null)
            {
                // The program reads a sound's time as "h:mm:ss" (music settings), a video's as seconds.
                TimeSpan span = TimeSpan.FromSeconds(Math.Round(duration));
                result["Audio"] = new JObject
                {
                    ["Length"] = length,
                    ["Time"] = string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds)
                };
            }
            return result.Count == 0 ? null : result;
        }

        /// <summary>
        /// Writes the picture at frame <paramref name="position"/> (profile rate) of a file, scaled
        /// to width x height when they are given.
        /// </summary>
        public static bool Snapshot(string file, int position, string outFile, double fps, int width, int height)
        {
            file = LocalPath(file);
            outFile = LocalPath(outFile);
            if (string.IsNullOrEmpty(outFile) || Probe(file) == null)
                return false;
            string dir = Path.GetDirectoryName(outFile);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.Delete(outFile);
            double seconds = Math.Max(0, position) / fps;
            string output;
            string seek = seconds > 0 ? "-ss " + seconds.ToString("0.###", CultureInfo.InvariantCulture) + " " : string.Empty;
            string scale = width > 0 && height > 0 ? " -vf scale=" + width + ":" + height : string.Empty;
            int code = Run("ffmpeg", "-v error -y " + seek + "-i " + Quote(file) + scale + " -frames:v 1 -update 1 " + Quote(outFile), out output);
            // a position past the last picture gives the last one
            if ((code != 0 || !File.Exists(outFile)) && seconds > 0)
                code = Run("ffmpeg", "-v error -y -sseof -0.1 -i " + Quote(file) + scale + " -frames:v 1 -update 1 " + Quote(outFile), out output);
            return code == 0 && File.Exists(outFile);
        }

        /// <summary>
        /// Writes the audio samples of a file (16-bit, mono, 8000 Hz) for the waveform.
        /// </summary>
        public static bool AudioData(string file, string outFile)
        {
            file = LocalPath(file);
            outFile = LocalPath(outFile);
            if (string.IsNullOrEmpty(outFile) || !HasAudio(file))
                return false;
            string dir = Path.GetDirectoryName(outFile);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            string output;
            int code = Run("ffmpeg", "-v error -y -i " + Quote(file) + " -vn -ac 1 -ar 8000 -f s16le " + Quote(outFile), out output);
            return code == 0 && File.Exists(outFile);
        }

        public static bool HasAudio(string file)
        {
            JObject probe = Probe(file);
            return probe != null && Stream(probe, "audio") != null;
        }

        /// <summary>
        /// {"HwList":[{"Name","IsEnable"}]}: every hardware method ffmpeg knows, enabled when a
        /// device of that kind can really be opened on this machine.
        /// </summary>
        public static JObject HwaccelAbility()
        {
            lock (typeof(MediaProbe))
            {
                if (s_hwaccel != null)
                    return s_hwaccel;
                var list = new JArray();
                string output;
                if (Run("ffmpeg", "-hide_banner -hwaccels", out output) == 0)
                {
                    foreach (string name in output.Split('\n').Skip(1).Select(l => l.Trim()).Where(l => l.Length > 0))
                    {
                        string ignored;
                        bool enabled = Run("ffmpeg", "-v quiet -init_hw_device " + name + " -f lavfi -i nullsrc=s=16x16:d=0.04 -f null -", out ignored, 10000) == 0;
                        list.Add(new JObject { ["Name"] = name, ["IsEnable"] = enabled });
                    }
                }
                s_hwaccel = new JObject { ["HwList"] = list };
                return s_hwaccel;
            }
        }
    }
}
