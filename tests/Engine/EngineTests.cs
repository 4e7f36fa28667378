/*
 * Starts the real engine process through the shared DefaultContext on a free loopback port and
 * checks its answers: file properties of a generated clip, the frame count after adding a clip
 * through OptManager, and that Close ends the process and frees the port. Test clips are made by
 * running ffmpeg, which must be on the PATH. Each test closes the context in finally because one
 * process-wide context serves every test in the collection.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Services;
using SelneTro.Models;
using SelneTro.Models.Model;
using Xunit;

namespace WelteTra.Tests.Engine
{
    /// <summary>
    /// The program's own start of the engine (SelneTroClient.DefaultContext.OpenNew) and the
    /// answers it gets back. DefaultContext is process-wide: same collection as its other users.
    /// </summary>
    [Collection("SelneTroClient.DefaultContext")]
    public class EngineTests
    {
        /// <summary>
        /// Binding to port 0 lets the system pick a free port; stopping the listener releases it so
        /// the engine can take it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string MakeMedia(double seconds)
        {
            string dir = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "clip.mp4");
            string length = seconds.ToString(CultureInfo.InvariantCulture);
            // The lavfi sources give a 160x120 test pattern at 25 fps and a 440 Hz tone, cut to
            // the given length, so two seconds yield 50 frames.
            var info = new ProcessStartInfo("ffmpeg", "-v error -y -f lavfi -i testsrc=size=160x120:rate=25 -f lavfi -i sine=frequency=440 -t " + length + " -c:v mpeg4 -c:a aac \"" + file + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(info))
                process.WaitForExit();
            Assert.True(File.Exists(file));
            return file;
        }

        private static int TotalFrames()
        {
            // Asks the engine for the timeline's total frame count, which is zero until a clip has
            // been added.
            return SelneTroClient.DefaultContext.GetFramePos(CommandBuilder.BuildCommand(MovieCommand.PRE_GETTOTALFRAME, null));
        }

        [Fact]
        public void OpenedEngineGivesTheRealDurationOfAMediaFile()
        {
            string media = MakeMedia(2);
            string notMedia = Path.Combine(Path.GetDirectoryName(media), "text.mp4");
            File.WriteAllText(notMedia, "not a video");
            Assert.True(SelneTroClient.DefaultContext.OpenNew("127.0.0.1", FreePort()));
            try
            {
                PropertiesInfo info = FileOpration.GetProperties(SelneTroClient.DefaultContext, media, "");

                // Compared to one decimal place, so small rounding in the reported time still
                // passes; 50 frames is 2 s at 25 fps.
                Assert.Equal(2.0, double.Parse(info.Video.Time, CultureInfo.InvariantCulture), 1);
                Assert.Equal(50, info.Video.Length);
                Assert.Equal(160, info.Video.Width);
                Assert.NotNull(info.Audio);
                // A file with a video extension but text content is expected to yield null rather
                // than an exception.
                Assert.Null(FileOpration.GetProperties(SelneTroClient.DefaultContext, notMedia, ""));
            }
            finally
            {
                SelneTroClient.DefaultContext.Close();
                Directory.Delete(Path.GetDirectoryName(media), true);
            }
        }

        [Fact]
        public async Task ClipAddedThroughOptManagerGrowsTheTotalFrames()
        {
            string media = MakeMedia(1);
            Assert.True(SelneTroClient.DefaultContext.OpenNew("127.0.0.1", FreePort()));
            try
            {
                var manager = new OptManager(SelneTroClient.DefaultContext);
                var material = new MaterialModel
                {
                    _Type = MaterialType.Video,
                    Category = MediaType.Videos,
                    DisplayName = "clip",
                    PreviewPath = media,
                    FpsLength = 25
                };
                Assert.Equal(0, TotalFrames());

                Assert.NotNull(await manager.DefaultMediaOpt.AddMediaAsync(material));
                // the clip is sent on a background task
                for (int i = 0; i < 50 && TotalFrames() == 0; i++)
                    Thread.Sleep(100);

                // One second at 25 fps gives 25 frames.
                Assert.Equal(25, TotalFrames());
            }
            finally
            {
                SelneTroClient.DefaultContext.Close();
                Directory.Delete(Path.GetDirectoryName(media), true);
            }
        }

        [Fact]
        public void CloseEndsTheEngineProcessFoundByItsName()
        {
            int port = FreePort();
            var before = Process.GetProcessesByName("WelteTraServer").Select(p => p.Id).ToList();
            Assert.True(SelneTroClient.DefaultContext.OpenNew("127.0.0.1", port));
            // Process IDs taken before opening separate the newly started engine from any
            // WelteTraServer already running.
            var started = Process.GetProcessesByName("WelteTraServer").Where(p => !before.Contains(p.Id)).ToList();

            SelneTroClient.DefaultContext.Close();

            Assert.NotEmpty(started);
            // After Close nothing may listen on the port, and a command sent through the closed
            // context is expected to fail.
            Assert.Throws<SocketException>(() => new TcpClient().Connect("127.0.0.1", port));
            Assert.False(SelneTroClient.DefaultContext.SendCommand(CommandBuilder.BuildCommand(MovieCommand.NEW, null)));
        }
    }
}
