/*
 * Binds PreviewApi to a PlayManager whose engine client is a RecordingEngineClient, which keeps
 * each command the player sends as JSON in send order. Both tests reach the player only by request
 * path through the shared Entry.Instance. The seek test also binds the CommandFactory singleton to
 * the same client and player, so the seek request passes through the command queue before the
 * player's frame changes.
 */
using System.Linq;
using System.Threading;
using SelneTro.Bridge;
using SelneTro.Common.Base;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Manage;
using WelteTra.Modules.PlayerMainModel;
using WelteTra.Tests.Bll;
using Xunit;

namespace WelteTra.Tests.Modules
{
    /// <summary>
    /// The player answers the timeline's Preview.* requests (PreviewApi over PlayManager), called
    /// through Entry.Instance.CallApi with the data ApiClient sends.
    /// </summary>
    public class PreviewApiTests
    {
        /// <summary>
        /// Reads the first action's Command name from each recorded message, in the order the
        /// messages were sent.
        /// </summary>
        private static string[] Names(RecordingEngineClient client)
        {
            return client.Commands.Select(c => (string)c["Action"][0]["Command"]).ToArray();
        }

        [Fact]
        public void PlayThenPauseReportsTheStatusAndRunsExecFinishAfterThePause()
        {
            var client = new RecordingEngineClient();
            var play = new PlayManager(() => client);
            // Registration must come before any CallApi, because requests are matched to the
            // player by their path.
            PreviewApi.Register(play);

            Entry.Instance.CallApi(new RequestEntity { Path = "Preview.PlayMainPreview" });
            // ApiClient.GetPlayStatus unboxes Data straight to PlayStatus.
            Assert.Equal(PlayStatus.Playing, (PlayStatus)Entry.Instance.CallApi(new RequestEntity { Path = "Preview.MainPreviewStatus" }).Data);

            // Set inside ExecFinish, so it holds the status at the moment the callback runs; the
            // test expects Pause there.
            PlayStatus? atFinish = null;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Preview.PauseMainPreview",
                Data = new PauseRequestEntity { NotifyStatus = true, ExecFinish = () => atFinish = play.Status }
            });

            Assert.Equal(PlayStatus.Pause, atFinish);
            Assert.Equal(new[] { "PRE_PLAY", "PRE_PAUSE" }, Names(client));
            // A paused player is left alone when the playhead drag starts.
            Entry.Instance.CallApi(new RequestEntity { Path = "Preview.DragStartMainPreview" });
            // The count is still two, so the drag start sent nothing to the engine.
            Assert.Equal(2, client.Commands.Count);
        }

        [Fact]
        public void SeekRunsThroughTheCommandQueueToThePlayer()
        {
            var client = new RecordingEngineClient();
            var play = new PlayManager(() => client);
            // Gives the player a length before seeking; the target frame 40 lies below the 100
            // passed here.
            play.SetMaxTime(0, 100);
            PreviewApi.Register(play);
            SingletonBase<CommandFactory>.Instance.BuildCommand(client, play);

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Preview.SeekMainPreview",
                Data = new PreviewSeekRequestEntity { Source = "", Frame = 40 }
            });

            // The queue sends from its own thread, so the test polls for up to about five seconds
            // (100 × 50 ms) for the frame to arrive.
            for (int i = 0; i < 100 && play.CurrentFrameNo != 40; i++)
                Thread.Sleep(50);
            Assert.Equal(40, play.CurrentFrameNo);
            // Seek must be the first command recorded, so nothing reached the engine ahead of it.
            Assert.Equal("Seek", Names(client).First());
        }
    }
}
