/*
 * Runs OptManager's media and filter operations against a RecordingEngineClient, and checks both
 * the log's video list and the engine commands that each operation sends. Each test builds its own
 * client and manager. Commands arrive on pool threads, so each step calls WaitFor with the running
 * total of commands before it reads the last command's action names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelneTro.Bll.Services;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using Xunit;

namespace WelteTra.Tests.Bll
{
    public class OptManagerTests
    {
        /// <summary>
        /// Every clip made here is 100 frames long, which is why an added clip or filter ends at
        /// Out "99", the last of frames 0 to 99.
        /// </summary>
        private static MaterialModel Video(string name)
        {
            return new MaterialModel { DisplayName = name, PreviewPath = "/media/" + name + ".mp4", Category = MediaType.Videos, _Type = MaterialType.Video, FpsLength = 100 };
        }

        [Fact]
        public async Task AddMoveDeleteChangeTheLogAndSendTheEngineCommands()
        {
            var client = new RecordingEngineClient();
            var opt = new OptManager(client);
            // This holds the log's own list object, so the later ToArray calls see the changes the
            // manager makes to it.
            var videos = opt.OptData.Logs._videos;

            var a = (AddClipContent)await opt.DefaultMediaOpt.AddMediaAsync(Video("a"));
            // The count given to WaitFor is cumulative: 1 after the first add, 2 after the second,
            // and so on through the move and the delete.
            Assert.Equal(new[] { "AddClip" }, client.WaitFor(1));
            var b = (AddClipContent)await opt.DefaultMediaOpt.AddMediaAsync(Video("b"));
            Assert.Equal(new[] { "AddClip" }, client.WaitFor(2));
            Assert.Equal(new[] { a, b }, videos.ToArray());
            Assert.Equal("99", b.Out);

            // With two clips, moving index 0 to 1 swaps them, so the order becomes b, a and the
            // Alter content records IndexOld 0.
            Assert.True(await opt.DefaultMediaOpt.ChangeMediaIndexAsync(0, 1, null, null, null));
            Assert.Equal(new[] { "Alter" }, client.WaitFor(3));
            Assert.Equal(new[] { b, a }, videos.ToArray());
            Assert.Equal(0, (int)client.Commands.Last()["Action"][0]["Content"]["IndexOld"]);

            // The delete goes by clip ID, and the Delete command carries that same ID as ClipID.
            Assert.True(await opt.DefaultMediaOpt.DeleteMediaAsync(b.ID));
            Assert.Equal(new[] { "Delete" }, client.WaitFor(4));
            Assert.Equal(new[] { a }, videos.ToArray());
            Assert.Equal(b.ID, (string)client.Commands.Last()["Action"][0]["Content"]["ClipID"]);
        }

        [Fact]
        public async Task InsertReturnsTheInsertedClipAndSendsAddVideo()
        {
            var client = new RecordingEngineClient();
            var opt = new OptManager(client);
            await opt.DefaultMediaOpt.AddMediaAsync(Video("a"));
            client.WaitFor(1);

            // Inserting at index 0, ahead of the existing clip, returns the very object now first
            // in the log and sends AddVideo rather than AddClip.
            var inserted = await opt.DefaultMediaOpt.InsertMediaAsync(Video("c"), 0);

            Assert.NotNull(inserted);
            Assert.Same(inserted, opt.OptData.Logs._videos[0]);
            Assert.Equal(new[] { "AddVideo" }, client.WaitFor(2));
        }

        [Fact]
        public async Task MoveOutsideTheTrackSendsNothing()
        {
            var client = new RecordingEngineClient();
            var opt = new OptManager(client);
            await opt.DefaultMediaOpt.AddMediaAsync(Video("a"));
            client.WaitFor(1);

            // With only one clip, index 1 is outside the track, so the move returns false.
            Assert.False(await opt.DefaultMediaOpt.ChangeMediaIndexAsync(0, 1, null, null, null));
            // The pause gives a late command from a pool thread time to arrive, so Assert.Single
            // can show that none came after the first AddClip.
            await Task.Delay(200);
            Assert.Single(client.Commands);
        }

        [Fact]
        public async Task ATransitionEffectReplacesTheClipsOldOneEvenWhenItIsMissingFromTheLog()
        {
            var client = new RecordingEngineClient();
            var opt = new OptManager(client);
            var clip = (AddClipContent)await opt.DefaultMediaOpt.AddMediaAsync(Video("a"));
            client.WaitFor(1);
            // This transition is placed straight into the clip's EffectIds and never enters the
            // log.
            var stale = new AddFilterContent { RawModel = new MaterialModel { _Type = MaterialType.Transition } };
            clip.EffectIds.Add(stale);

            var added = await opt.BasicFilterService.AddFilterAsync(clip.ID, new MaterialModel { _Type = MaterialType.Transition, EffectName = "fade", EffectJson = new Dictionary<string, string>() }, null);

            Assert.NotNull(added);
            // After the add, only the new transition is left on the clip: the stale one is dropped
            // even though the log never held it.
            Assert.Equal(new[] { added }, clip.EffectIds.ToArray());
            Assert.Equal(new[] { "CMD_ADD_FILTER" }, client.WaitFor(2));
            Assert.Equal("99", added.Out);
        }
    }
}
