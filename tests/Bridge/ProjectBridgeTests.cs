/*
 * Calls the project API end to end through Entry.Instance.CallApi with "Project."-prefixed paths.
 * After each call it checks three things: the operation log the bridge's OptManager holds, the
 * engine commands the RecordingEngineClient records, and the ProjectOperEntity events the bridge
 * raises. Each test instance registers a new bridge on a fresh engine client and project manager,
 * hooks the event callback, and creates a blank project in the constructor. Commands() and
 * Events() both drain what they return, so each check sees only what happened since the last
 * drain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SelneTro.Bll.Bridge;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Services;
using SelneTro.Bridge;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.RatioModel;
using SelneTro.Models.OperationFlow;
using SelneTro.Models.PropertyEffects;
using WelteTra.Tests.Bll;
using Xunit;

namespace WelteTra.Tests.Bridge
{
    /// <summary>
    /// Every test goes through Entry.Instance.CallApi with the data ApiClient sends. Entry is
    /// process-wide, so these run in the collection that also owns SelneTroClient.DefaultContext.
    /// </summary>
    [Collection("SelneTroClient.DefaultContext")]
    public class ProjectBridgeTests
    {
        /// <summary>
        /// Collects every engine command the bridge sends. Commands() empties it.
        /// </summary>
        private readonly RecordingEngineClient m_engine = new RecordingEngineClient();
        /// <summary>
        /// Filled by the callback hooked in the constructor. Events() empties it.
        /// </summary>
        private readonly List<ProjectOperEntity> m_events = new List<ProjectOperEntity>();
        private readonly ProjectManagerImpl m_manager = new ProjectManagerImpl();
        private readonly ProjectBridge m_bridge;

        public ProjectBridgeTests()
        {
            // Ties the bridge to this instance's engine client and manager before any API call is
            // made.
            m_bridge = ProjectApi.Register(m_engine, m_manager);
            // The hook is set before CreateProject so that its events (ClearAll, CreateProject,
            // ChangeAspectRatio, as the save test asserts) are caught.
            Call("SetProjectOperEvent", new ProjectOperEventEntity { OnProjectOperEvent = m_events.Add });
            // These events and the CLEAR_PROJECT command stay queued until a test drains them.
            Assert.True((bool)Call("CreateProject", new AspectRatioModel()));
        }

        private static object Call(string path, object data = null, bool isSaveAs = false)
        {
            // Only the reply's Data is returned, so callers cast it themselves, for example to
            // bool for CanUndo or to int for GetProjectTotalTime.
            return Entry.Instance.CallApi(new RequestEntity { Path = "Project." + path, Data = data, IsSaveAs = isSaveAs }).Data;
        }

        /// <summary>
        /// The bridge is read again on every access, so this is whatever video list its log holds
        /// at that moment.
        /// </summary>
        private List<AddClipContent> Videos { get { return m_bridge.Opt.OptData.Logs._videos; } }

        /// <summary>
        /// Preview and thumbnail paths follow the name, and the default length is 100 frames. The
        /// EffectJson "name" entry is what the restore test later finds in the engine commands'
        /// Property.
        /// </summary>
        private static MaterialModel Material(MaterialType type, string name, int frames = 100)
        {
            return new MaterialModel
            {
                _Type = type,
                DisplayName = name,
                PreviewPath = "/media/" + name,
                ThumImagePath = "/thumbs/" + name + ".png",
                Category = MediaType.Videos,
                FpsLength = frames,
                EffectJson = new Dictionary<string, string> { { "name", name } }
            };
        }

        /// <summary>
        /// Index and TitleIndex are both the current clip count, so the new clips are appended
        /// after the existing ones.
        /// </summary>
        private void AddMedia(params string[] names)
        {
            Call("MaterialAddFromMaterial", new BatchMaterialAddEntity
            {
                Media = new BatchMediaAddEntity { Materials = names.Select(n => Material(MaterialType.Media, n)).ToList(), Index = Videos.Count, TitleIndex = Videos.Count }
            });
        }

        /// <summary>
        /// The statuses raised since the last call (and forgets them).
        /// </summary>
        private ProjectOperStatus[] Events()
        {
            // Takes a copy of the statuses before clearing, so later events do not change the
            // returned array.
            var statuses = m_events.Select(e => e.Status).ToArray();
            m_events.Clear();
            return statuses;
        }

        /// <summary>
        /// Waits until every name is among the engine's action commands (some are sent from pool
        /// threads) and returns them all, forgetting them.
        /// </summary>
        private List<string> Commands(params string[] names)
        {
            // Holds the last poll's flattened command names. The assertion below reports against
            // it if a name never arrives.
            List<string> all = null;
            // Polls up to 100 times at 30 ms, about three seconds in all, and stops once every
            // requested name is present.
            for (int i = 0; i < 100; i++)
            {
                // Flattens the actions of every queued command, so several actions sent in one
                // command each count.
                all = m_engine.Commands.SelectMany(c => c["Action"].Select(a => (string)a["Command"])).ToList();
                if (names.All(all.Contains)) break;
                Thread.Sleep(30);
            }
            // Fails if any requested name is missing from the recorded set. Extra commands are
            // allowed.
            Assert.Subset(new HashSet<string>(all), new HashSet<string>(names));
            // Empties the queue, so the next Commands call or the m_engine.Commands checks see
            // only later traffic.
            while (m_engine.Commands.TryDequeue(out _)) { }
            // All recorded names are returned, duplicates and order included, so callers can count
            // them or compare exact sequences.
            return all;
        }

        [Fact]
        public void BatchAddPutsMediaAudioTextAndTransitionOnTheTracks()
        {
            // Drains the project creation's CLEAR_PROJECT and its events, so the batch below is
            // checked on its own.
            Commands("CLEAR_PROJECT");
            Events();
            // One batch adds two media at index 0, a 300-frame audio starting at 10, a text at 20
            // lasting 50 on track level -1, and a transition at index 0.
            Call("MaterialAddFromMaterial", new BatchMaterialAddEntity
            {
                Media = new BatchMediaAddEntity { Materials = new List<MaterialModel> { Material(MaterialType.Media, "a"), Material(MaterialType.Media, "b") }, Index = 0, TitleIndex = 0 },
                Audio = new BatchAudioAddEntity { Materials = new List<MaterialModel> { Material(MaterialType.Audio, "song", 300) }, Index = 0, StartTime = 10 },
                Text = new BatchTextAddEntity { Material = Material(MaterialType.Text, "hello"), StartTime = 20, TrackLevel = -1, Duration = 50 },
                Trans = new BatchTransAddEntity { Material = Material(MaterialType.Transition, "fade"), Index = 0 }
            });

            var logs = m_bridge.Opt.OptData.Logs;
            Assert.Equal(new[] { "a", "b" }, Videos.Select(v => v.Title));
            // The audio's BlankLength "10" is the gap before its start time of 10.
            Assert.Equal("10", logs._Audios.Single().ClipData.BlankLength);
            var text = logs._filters.Single();
            // The text goes on a new Track1 from 20 to 69, since 20 + 50 - 1 = 69.
            Assert.Equal(Tuple.Create("Track1", 20, 69), Tuple.Create(text.TrackID, text.BeginTime, text.EndTime));
            // A transition at index 0 joins clip 0 and clip 1: its ClipBID is the second clip, and
            // the first clip's TransitionId points back to the transition.
            Assert.Equal(Videos[1].ID, logs._transitions.Single().ClipBID);
            Assert.Equal(logs._transitions[0].ID, Videos[0].TransitionId);
            Commands("InsertRange", "ADD_CLIP", "ADD_TRACK", "AddFilter", "ADD_TRANSITION");

            var events = m_events.ToList();
            // One event is raised for each clip, then for the audio, the new track, the text and
            // the transition, and a closing BatchMaterialAdd comes last.
            Assert.Equal(new[] { ProjectOperStatus.MedisAdd, ProjectOperStatus.MedisAdd, ProjectOperStatus.AudioAdd, ProjectOperStatus.TrackAdd,
                ProjectOperStatus.AddText, ProjectOperStatus.TransitionAdd, ProjectOperStatus.BatchMaterialAdd }, Events());
            // The two MedisAdd events carry the positions the clips took, 0 and 1.
            Assert.Equal(new[] { 0, 1 }, events.Where(e => e.Status == ProjectOperStatus.MedisAdd).Select(e => e.ClipContent.Index));
            Assert.Same(Videos[1], events[1].ClipContent);
            Assert.Equal("Track1", events[3].TrackContent.ID);
            Assert.Equal(text.ID, events[4].ClipContent.ID);
            // The transition event's Tag is the material's thumbnail path.
            Assert.Equal("/thumbs/fade.png", events[5].Tag);
            var end = events.Last();
            Assert.True((bool)end.Tag);
            Assert.Equal(0, end.SeekTime);
            // 199 is the last frame of the two 100-frame clips laid end to end (0-99 and 100-199).
            // GetProjectTotalTime returns the same value.
            Assert.Equal(199, end.TotalTime);
            Assert.Equal(199, (int)Call("GetProjectTotalTime"));
        }

        [Fact]
        public void ShippedTextAddsOneTextWithItsPage()
        {
            // Expects the shipped Text template folder to yield exactly one material.
            var text = Assert.Single(new TextLoader().LoadMultipleMaterial(WelteTra.Tests.Modules.ShippedTemplatesTests.TemplatesDir("Text")));
            Call("MaterialAddFromMaterial", new BatchMaterialAddEntity
            {
                // As ApiClient packs an add: a material with a TextType also goes to the main track as a title.
                Media = string.IsNullOrEmpty(text.TextType) ? null : new BatchMediaAddEntity { Materials = new List<MaterialModel> { text } },
                Text = new BatchTextAddEntity { Material = text, StartTime = 0, TrackLevel = -1, Duration = 50 }
            });

            // Even when Media is set, no video clip is added to the track.
            Assert.Empty(Videos);
            // The text filter's "resource" property names a page file written to disk. The test
            // checks that the file exists and then deletes it.
            var page = (string)m_bridge.Opt.OptData.Logs._filters.Single().Property["resource"];
            Assert.True(File.Exists(page));
            File.Delete(page);
        }

        [Fact]
        public void SplitTrimMoveAndDeleteEditTheSameClipsTheTimelineHolds()
        {
            // The list starts as two clips, each 0-99.
            AddMedia("a", "b");
            var a = Videos[0];
            var b = Videos[1];
            Commands("InsertRange");
            Events();

            // Splitting a at 40 trims a to 0-39 and inserts a new piece, 40-99, at index 1; b is
            // left untouched.
            Call("BatchSplit", new BatchSplitEntity { Medias = new List<AddClipContent> { a }, SplitTime = 40 });
            var piece = Videos[1];
            Assert.Equal(new[] { "0-39", "40-99", "0-99" }, Videos.Select(v => v.In + "-" + v.Out));
            Assert.Same(a, Videos[0]);
            // The AddVideo for the piece carries index 1, right after a.
            var added = m_engine.Commands.SelectMany(c => c["Action"]).Single(x => (string)x["Command"] == "AddVideo");
            Assert.Equal(1, (int)added["Content"]["Index"]);
            Assert.Contains("Alter", Commands("Alter", "AddVideo"));
            var split = m_events.ToList();
            // The split trims a, adds the piece and ends with BatchSplitEnd, seeking to the split
            // point 40.
            Assert.Equal(new[] { ProjectOperStatus.MedisTrim, ProjectOperStatus.MedisAdd, ProjectOperStatus.BatchSplitEnd }, Events());
            Assert.Equal(1, split[1].ClipContent.Index);
            Assert.Equal(40, split[2].SeekTime);

            // TrimLeft 10 moves In from 0 to 10, and TrimRight -20 moves Out from 99 to 79.
            Call("TrimMedia", new MedisTrimEntity { ClipContent = b, TrimLeft = 10, TrimRight = -20 });
            Assert.Equal("10-79", b.In + "-" + b.Out);
            var alter = m_engine.Commands.Last()["Action"][0];
            // The Alter sends the new In and IndexNew 2, b's place behind a and the piece.
            Assert.Equal(Tuple.Create("Alter", "10", 2), Tuple.Create((string)alter["Command"], (string)alter["Content"]["In"], (int)alter["Content"]["IndexNew"]));
            var trim = m_events.ToList();
            Assert.Equal(new[] { ProjectOperStatus.MedisTrim, ProjectOperStatus.AfterMedisTrim }, Events());
            // The seek is b's timeline start: a has 40 frames and the piece 60, and 40 + 60 = 100.
            Assert.Equal(100, trim[1].SeekTime);
            // 100 frames before b plus b's 70 frames (10-79) make 170, so the last frame is 169.
            Assert.Equal(169, (int)Call("GetProjectTotalTime"));
            Commands("Alter");

            Call("MediaMove", new MediaMoveEntity { ClipContent = b, ToIndex = 0 });
            Assert.Equal(new[] { b, a, piece }, Videos.ToArray());
            Commands("Alter");
            var move = m_events.ToList();
            Assert.Equal(new[] { ProjectOperStatus.MedisMove, ProjectOperStatus.AfterMedisMove }, Events());
            // The move event's Tag is (from, to): b goes from index 2 to index 0.
            Assert.Equal(Tuple.Create(2, 0), move[0].Tag);

            // A null entry in Transitions is accepted alongside the clip to delete.
            Call("MaterialBatchDelete", new MaterialBatchDeleteEntity { Medias = new List<AddClipContent> { a }, Transitions = new List<AddTransitionContent> { null } });
            Assert.Equal(new[] { b, piece }, Videos.ToArray());
            // After a is removed the piece moves to index 1, and its Index field is updated to
            // match.
            Assert.Equal(1, piece.Index);
            Commands("DeleteRange");
            Assert.Equal(new[] { ProjectOperStatus.MedisDelete, ProjectOperStatus.BatchMaterialDeleteEnd }, Events());
        }

        [Fact]
        public void SpeedReverseAndMuteRewriteTheClipForTheEngine()
        {
            AddMedia("a");
            var a = Videos[0];
            Events();

            // At speed 2 the 100 frames play as 50, so Out becomes 49. The resource gets the "2:"
            // prefix and the service switches to timewarp.
            Call("SetMedisSpeedReverse", new MedisSpeedReverseEntity { ClipContent = a, Speed = 2, Reverse = false });
            Assert.Equal(Tuple.Create("0", "49", "2:/media/a", "timewarp"), Tuple.Create(a.In, a.Out, a.Resource, a.MltService));
            var speed = m_events.ToList();
            Assert.Equal(new[] { ProjectOperStatus.MedisSpeedChange }, Events());
            Assert.Equal(Tuple.Create(2.0, false), speed[0].Tag);
            // TotalTime follows the clip's new length, and the Tag carries (speed, reverse).
            Assert.Equal(49, speed[0].TotalTime);

            Call("SwitchMedisReverse", a);
            // Switching reverse negates the speed prefix ("-2:") and keeps the 0-49 range.
            Assert.Equal(Tuple.Create("0", "49", "-2:/media/a"), Tuple.Create(a.In, a.Out, a.Resource));
            Assert.Equal(new[] { ProjectOperStatus.AfterMedisReverse }, Events());

            Call("SetMedisSpeedReverse", new MedisSpeedReverseEntity { ClipContent = a, Speed = 1, Reverse = true });
            // From reversed 2x, speed 1 with Reverse set gives back the plain path, the full 0-99
            // range and avformat, and raises both a speed event and a reverse event.
            Assert.Equal(Tuple.Create("0", "99", "/media/a", "avformat"), Tuple.Create(a.In, a.Out, a.Resource, a.MltService));
            Assert.Equal(new[] { ProjectOperStatus.MedisSpeedChange, ProjectOperStatus.AfterMedisReverse }, Events());

            Call("SetMedisMute", new MedisMuteEntity { ClipContent = a, Mute = true });
            // Muting changes the clip's Type to "Blank" rather than removing it.
            Assert.Equal("Blank", a.Type);
            var mute = m_events.Single();
            Assert.Equal(Tuple.Create(ProjectOperStatus.MedisBscAudioChange, (object)true), Tuple.Create(mute.Status, mute.Tag));
            var alters = m_engine.Commands.SelectMany(c => c["Action"]).Where(x => (string)x["Command"] == "Alter").Select(x => (string)x["Content"]["Resource"] + "|" + (string)x["Content"]["Type"]).ToList();
            // Each earlier edit sent an Alter with Type Image. Only the mute's Alter carries
            // Blank.
            Assert.Equal(new[] { "2:/media/a|Image", "-2:/media/a|Image", "/media/a|Image", "/media/a|Blank" }, alters);
        }

        [Fact]
        public void EffectApplyAllReplacesTheEffectOfEveryClip()
        {
            AddMedia("a", "b");
            // Puts an "old" effect on clip 0, so the apply-all below must replace it rather than
            // add to it.
            Call("MaterialAddFromMaterial", new BatchMaterialAddEntity { Effect = new BatchBatchEffectAddEntity { Material = Material(MaterialType.Effect, "old"), Index = 0 } });
            Commands("CMD_ADD_FILTER");
            Events();

            Call("MediaEffectApplyAll", new MediaEffectApplyAllEntity { Material = Material(MaterialType.Effect, "sepia") });

            // Every clip ends with exactly one effect, sepia. The log holds two filters, one per
            // clip, so the old filter is gone.
            Assert.All(Videos, v => Assert.Equal("sepia", v.EffectIds.Single().RawModel.DisplayName));
            Assert.Equal(2, m_bridge.Opt.OptData.Logs._filters.Count);
            Commands("DelFilter", "CMD_ADD_FILTER");
            var events = m_events.ToList();
            Assert.Equal(new[] { ProjectOperStatus.MedisEffectChange, ProjectOperStatus.MedisEffectChange, ProjectOperStatus.MediaEffectApplyAll }, Events());
            // The two per-clip events carry Tag true, and the closing event seeks to 0 and points
            // at the first clip.
            Assert.All(events.Take(2), e => Assert.True((bool)e.Tag));
            Assert.Equal(Tuple.Create(0, Videos[0]), Tuple.Create(events[2].SeekTime, events[2].ClipContent));
        }

        [Fact]
        public void TextAudioAndTransitionEditsMoveTheirItems()
        {
            AddMedia("a", "b", "c");
            var fade = Material(MaterialType.Transition, "fade");
            // The batch adds a 300-frame audio, an animation at 10 lasting 40 on track level -1,
            // and a fade between clips 0 and 1.
            Call("MaterialAddFromMaterial", new BatchMaterialAddEntity
            {
                Audio = new BatchAudioAddEntity { Materials = new List<MaterialModel> { Material(MaterialType.Audio, "song", 300) } },
                Animation = new BatchAnimationAddEntity { Material = Material(MaterialType.Animation, "spin"), StartTime = 10, TrackLevel = -1, Duration = 40 },
                Trans = new BatchTransAddEntity { Material = fade, Index = 0 }
            });
            var logs = m_bridge.Opt.OptData.Logs;
            // The animation's content is taken from its add event, because it sits in the filter
            // log, not in Videos.
            var anim = m_events.Single(e => e.Status == ProjectOperStatus.AddTextAnimation).ClipContent;
            var audio = logs._Audios.Single();
            Commands("ADD_TRANSITION");
            Events();

            // Changing the left edge by 5 and the right by -5 turns 10-49 into 15-44. The log
            // filter's Out follows as "44", and the engine gets a DeleteFilter followed by an
            // AddFilter.
            Call("AnimationTrim", new AnimationTextTrimEntity { ClipContent = anim, LeftChanged = 5, RightChanged = -5 });
            Assert.Equal(Tuple.Create(15, 44), Tuple.Create(anim.BeginTime, anim.EndTime));
            Assert.Equal("44", logs._filters.Single(f => f.ID == anim.ID).Out);
            Commands("DeleteFilter", "AddFilter");
            Assert.Equal(15, m_events.Last().SeekTime);
            Assert.Equal(new[] { ProjectOperStatus.TrimTextAnimationTime, ProjectOperStatus.AfterTextAniMaterialTrim }, Events());

            Call("AddEmptyTrack");
            // AddEmptyTrack makes Track2. The animation moves there at 100 and keeps its 30
            // frames, ending at 129. DeleteEmptyTrack then removes Track1, which the move left
            // empty.
            Call("AnimationMove", new AnimationTextMoveEntity { ClipContent = anim, DestTime = 100, DesTrackId = "Track2" });
            Call("DeleteEmptyTrack");
            Assert.Equal(Tuple.Create("Track2", 100, 129), Tuple.Create(anim.TrackID, anim.BeginTime, anim.EndTime));
            Commands("ADD_TRACK", "DELETE_TRACK");
            var moves = m_events.ToList();
            Assert.Equal(new[] { ProjectOperStatus.TrackAdd, ProjectOperStatus.AfterTextAnimationMove, ProjectOperStatus.AnimationText, ProjectOperStatus.TrackDelete }, Events());
            // The move event's Tag is the track the animation left, and the deleted track is that
            // same Track1.
            Assert.Equal(Tuple.Create("Track2", (object)"Track1", "Track1"), Tuple.Create(moves[0].TrackContent.ID, moves[1].Tag, moves[3].TrackContent.ID));

            // The trim turns frames 0-299 into 10-199, which is 190 frames. Starting at 50 they
            // end at 50 + 190 - 1 = 239.
            Call("AudioTrim", new AudioTrimEntity { AudioClipContent = audio, LeftChanged = 10, RightChanged = -100 });
            Call("AudioMove", new AudioMoveEntity { AudioClipContent = audio, BeginTime = 50 });
            Assert.Equal(Tuple.Create("10", "199", 50, 239), Tuple.Create(audio.ClipData.In, audio.ClipData.Out, audio.ClipData.BeginTime, audio.ClipData.EndTime));
            // Speed 2 halves the source range to 5-99, which is 95 frames, so the end becomes 50 +
            // 95 - 1 = 144. The resource gets the "2:" prefix.
            Call("SetAudioSpeedReverse", new AudioSpeedReverseEntity { ClipContent = audio, Speed = 2 });
            Assert.Equal(Tuple.Create("5", "99", 144, "2:/media/song"), Tuple.Create(audio.ClipData.In, audio.ClipData.Out, audio.ClipData.EndTime, audio.ClipData.Resource));
            // Reverse (sent as a toggle) flips the direction; a later change of speed keeps it.
            Call("SetAudioSpeedReverse", new AudioSpeedReverseEntity { ClipContent = audio, Speed = 2, Reverse = true });
            Call("SetAudioSpeedReverse", new AudioSpeedReverseEntity { ClipContent = audio, Speed = 1 });
            Assert.Equal(Tuple.Create("-1:/media/song", (object)Tuple.Create(1.0, true)), Tuple.Create(audio.ClipData.Resource, m_events.Last().Tag));
            // Five ALTER_CLIP commands are expected: one for the trim, one for the move and one
            // for each of the three speed calls.
            Assert.Equal(5, Commands("ALTER_CLIP").Count(c => c == "ALTER_CLIP"));
            Assert.All(m_events, e => Assert.Same(audio, e.AudioContent));
            Assert.Equal(new[] { ProjectOperStatus.AfterAudioTrim, ProjectOperStatus.AfterAudioMove, ProjectOperStatus.AfterAudioSpeedChange,
                ProjectOperStatus.AfterAudioSpeedChange, ProjectOperStatus.AfterAudioSpeedChange }, Events());

            // Moving the fade to index 1 puts it between clips 1 and 2, and clip 0's TransitionId
            // becomes empty.
            Call("TransitionMove", new TransitionMoveEntity { TransitionContent = logs._transitions.Single(), ToIndex = 1 });
            Assert.Equal(Tuple.Create(Videos[1].ID, ""), Tuple.Create(logs._transitions.Single().ClipAID, Videos[0].TransitionId));
            // The move is a delete followed by an add, and the add event carries the thumbnail
            // path.
            Assert.Equal("/thumbs/fade.png", m_events[1].Tag);
            Assert.Equal(new[] { ProjectOperStatus.TransitionDelete, ProjectOperStatus.TransitionAdd, ProjectOperStatus.AfterTransitionMove }, Events());

            // With three clips there are two neighbouring pairs, so apply-all leaves two
            // transitions. One event lists the per-pair entries in its Tag.
            Call("TransitionApplyAll", new TransitionApplyAllEntity { Material = fade });
            Assert.Equal(2, logs._transitions.Count);
            var applied = (List<ProjectOperEntity>)m_events.Single().Tag;
            Assert.Equal(new[] { Videos[0].ID, Videos[1].ID }, applied.Select(e => e.TransitionContent.ClipAID));
            Assert.All(applied, e => Assert.Equal(Tuple.Create(ProjectOperStatus.TransitionApplyAll, (object)"/thumbs/fade.png"), Tuple.Create(e.Status, e.Tag)));
            Events();

            // Deleting the animation also deletes Track2, which it leaves empty. One of the two
            // transitions stays.
            Call("MaterialBatchDelete", new MaterialBatchDeleteEntity
            {
                Animations = new List<AddClipContent> { anim },
                Audios = new List<AudioClipContent> { audio },
                Transitions = new List<AddTransitionContent> { logs._transitions[0] }
            });
            Assert.Equal(Tuple.Create(0, 0, 1), Tuple.Create(logs._filters.Count, logs._Audios.Count, logs._transitions.Count));
            Assert.Equal(new[] { ProjectOperStatus.TransitionDelete, ProjectOperStatus.DeleteTextAnimation, ProjectOperStatus.TrackDelete,
                ProjectOperStatus.AudioDelete, ProjectOperStatus.BatchMaterialDeleteEnd }, Events());
            Commands("DELETE_TRANSITION", "DeleteFilter", "DELETE_TRACK", "DELETE_CLIP");

            // A clip put after the one that has the last transition drops it; a pair with a clip
            // too short for a transition (and none to take out) is left out of the apply-all.
            var left = Videos.Single(v => v.ID == logs._transitions.Single().ClipAID);
            Call("MaterialAddFromMaterial", new BatchMaterialAddEntity
            {
                Media = new BatchMediaAddEntity { Materials = new List<MaterialModel> { Material(MaterialType.Media, "d", 10) }, Index = Videos.IndexOf(left) + 1 }
            });
            Assert.Empty(logs._transitions);
            Assert.Equal(left.ID, m_events[0].TransitionContent.ClipAID);
            Assert.Equal(new[] { ProjectOperStatus.TransitionDelete, ProjectOperStatus.MedisAdd, ProjectOperStatus.BatchMaterialAdd }, Events());
            // After the insert there are four clips and three neighbouring pairs. The two pairs
            // that include the 10-frame d are skipped, which leaves a single TransitionApplyAll
            // entry.
            Call("TransitionApplyAll", new TransitionApplyAllEntity { Material = fade });
            Assert.Equal(new[] { ProjectOperStatus.TransitionApplyAll }, ((List<ProjectOperEntity>)m_events.Single().Tag).Select(e => e.Status).ToArray());
        }

        [Fact]
        public void UndoAndRedoOfAnAddRebuildEngineAndTimeline()
        {
            // A newly created project has nothing to undo.
            Assert.False((bool)Call("CanUndo"));
            // The events of an edit come once it is done (and kept for undo), out of its lock.
            var undoable = new List<bool>();
            Call("SetProjectOperEvent", new ProjectOperEventEntity { OnProjectOperEvent = e => undoable.Add((bool)Call("CanUndo")) });
            AddMedia("a");
            // One clip raises two events, and both already see an undo step.
            Assert.Equal(new[] { true, true }, undoable);
            // The property panel's flip is the clip's own, kept through undo and redo.
            Videos[0].AttributeInfo = new EffectAttributeModel { FlipV = true, FilterFlipV = new AddFilterContent { Title = "vflip" } };
            Call("SetProjectOperEvent", new ProjectOperEventEntity { OnProjectOperEvent = m_events.Add });
            Commands("AddVideo");
            Events();

            // Undo resends CLEAR_PROJECT, empties the track and makes Redo available. Each restore
            // part it reports is empty.
            Call("Undo");
            Assert.Empty(Videos);
            Assert.True((bool)Call("CanRedo"));
            Assert.Equal(new[] { "CLEAR_PROJECT" }, Commands("CLEAR_PROJECT"));
            var undo = m_events.ToList();
            Assert.Equal(new[] { ProjectOperStatus.ClearAll, ProjectOperStatus.RestoreProject }, Events());
            Assert.All((List<RestoreProjectEntity>)undo[1].Tag, r => Assert.Empty(r.ProjectOpers));

            // An edit of a clip the project does not hold changes nothing and keeps the redo step.
            Call("TrimMedia", new MedisTrimEntity { ClipContent = new AddClipContent { In = "0", Out = "9" }, TrimLeft = 1 });
            Assert.True((bool)Call("CanRedo"));
            Assert.Empty(Events());

            Call("Redo");
            Assert.Equal("a", Videos.Single().Title);
            Assert.False((bool)Call("CanRedo"));
            // Redo clears the engine, then sends exactly these three commands in this order.
            Assert.Equal(new[] { "CLEAR_PROJECT", "AddVideo", "ADD_FILTER" }, Commands("CLEAR_PROJECT", "AddVideo"));
            var redo = m_events.Last();
            var media = ((List<RestoreProjectEntity>)redo.Tag).Single(r => r.Type == RestoreEnum.Media).ProjectOpers.Single();
            // The restored media part reports the clip now on the track as MedisAdd.
            Assert.Equal(Tuple.Create(ProjectOperStatus.MedisAdd, Videos[0]), Tuple.Create(media.Status, media.ClipContent));
            // The single restored 100-frame clip ends at frame 99.
            Assert.Equal(99, redo.TotalTime);
        }

        [Fact]
        public async Task CreatedProjectIsSavedAndRestoredWithItsClipsAndTexts()
        {
            // These are the three events of the constructor's CreateProject.
            Assert.Equal(new[] { ProjectOperStatus.ClearAll, ProjectOperStatus.CreateProject, ProjectOperStatus.ChangeAspectRatio }, Events());
            Assert.True((bool)Call("IsNewProject"));
            AddMedia("a", "b");
            Call("MaterialAddFromMaterial", new BatchMaterialAddEntity
            {
                Text = new BatchTextAddEntity { Material = Material(MaterialType.Text, "hi"), StartTime = 5, TrackLevel = -1, Duration = 30 },
                Effect = new BatchBatchEffectAddEntity { Material = Material(MaterialType.Effect, "sepia"), Index = 0 },
                Trans = new BatchTransAddEntity { Material = Material(MaterialType.Transition, "luma"), Index = 0 }
            });
            Assert.True((bool)Call("ProjectChanged"));

            // Each run saves into its own temp directory, which the finally block removes.
            string dir = Path.Combine(Path.GetTempPath(), "bridge-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The serving task handles the one connection that the default context opens below,
            // answering each line and writing the engine file that SaveProject_CPP asks for.
            var engine = Task.Run(() => ServeSaveRequests(listener));
            Assert.True(SelneTroClient.DefaultContext.OpenNew("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            string projectId = null;
            try
            {
                string path = Path.Combine(dir, "trip.mmm");
                // After the save the project is no longer marked as changed or as new. Its Id is
                // kept so the finally block can remove its recent-projects cache folder.
                Assert.True((bool)Call("SaveProject", path));
                Assert.False((bool)Call("ProjectChanged"));
                Assert.False((bool)Call("IsNewProject"));
                projectId = m_manager.CurrentProject.Id;
                Commands("ADD_TRANSITION");
                Events();

                // Restores through the async entry point, with a (path, false) tuple as data.
                var reply = await Entry.Instance.CallApiAsync(new RequestEntity { Path = "Project.RestoreProject", Data = Tuple.Create(path, false) });
                Assert.True((bool)reply.Data);
                Assert.Equal(new[] { "a", "b" }, Videos.Select(v => v.Title));
                var restore = m_events.Last();
                Assert.Equal(new[] { ProjectOperStatus.ClearAll, ProjectOperStatus.RestoreProject }, Events());
                var parts = ((List<RestoreProjectEntity>)restore.Tag).ToDictionary(r => r.Type, r => r.ProjectOpers.Select(o => o.Status).ToArray());
                // The media part re-adds both clips and then the transition. The effect comes back
                // as a separate MediaEffect part.
                Assert.Equal(new[] { ProjectOperStatus.MedisAdd, ProjectOperStatus.MedisAdd, ProjectOperStatus.TransitionAdd }, parts[RestoreEnum.Media]);
                Assert.Equal(new[] { ProjectOperStatus.MedisEffectChange }, parts[RestoreEnum.MediaEffect]);
                // The engine gets the effect and the transition with their parameters again.
                var sent = m_engine.Commands.SelectMany(c => c["Action"]).Where(x => x["Content"] is JObject && x["Content"]["Property"] != null).ToList();
                Assert.Contains(sent, x => (string)x["Command"] == "ADD_TRANSITION" && (string)x["Content"]["Property"]["name"] == "luma");
                Assert.Contains(sent, x => (string)x["Command"] == "ADD_FILTER" && (string)x["Content"]["Property"]["name"] == "sepia");
                // The text part first re-adds Track1 and then the text. ProjectOpers[1] is
                // therefore the text clip, which again spans 5 to 5 + 30 - 1 = 34.
                Assert.Equal(new[] { ProjectOperStatus.TrackAdd, ProjectOperStatus.AddText }, parts[RestoreEnum.Text]);
                var text = ((List<RestoreProjectEntity>)restore.Tag).Single(r => r.Type == RestoreEnum.Text).ProjectOpers[1].ClipContent;
                Assert.Equal(Tuple.Create("Track1", 5, 34, MaterialType.Text), Tuple.Create(text.TrackID, text.BeginTime, text.EndTime, text.RawModel._Type));
                Assert.Contains("CLEAR_PROJECT", Commands("CLEAR_PROJECT"));

                // The reopened clip's effect is the log's filter: deleting it leaves none.
                Call("MedisEffectDelete", new MedisEffectDeleteEntity { ClipContent = Videos[0] });
                Assert.Empty(Videos[0].EffectIds);
                Assert.Equal("Track1", m_bridge.Opt.OptData.Logs._filters.Single().TrackID);
            }
            finally
            {
                // The context is closed first so the serving task's reader reaches end of stream
                // before the listener stops.
                SelneTroClient.DefaultContext.Close();
                listener.Stop();
                Directory.Delete(dir, true);
                if (projectId != null && Directory.Exists(Path.Combine(PathUtils.RecentProjectsCachePath, projectId)))
                    Directory.Delete(Path.Combine(PathUtils.RecentProjectsCachePath, projectId), true);
            }
        }

        /// <summary>
        /// Engine side of the default context: writes the engine project file a SaveProject_CPP
        /// names and answers "true" to every line.
        /// </summary>
        private static void ServeSaveRequests(TcpListener listener)
        {
            // Accepts a single connection and serves it until the peer closes the stream.
            using (var tcp = listener.AcceptTcpClient())
            using (var reader = new StreamReader(tcp.GetStream()))
            using (var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\n" })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // QUIT is answered but not parsed. Every other line goes to a new recording
                    // client, which writes the file for a SaveProject_CPP.
                    if (line != "QUIT")
                        new RecordingEngineClient().SendCommand(line);
                    // Each line gets "true" followed by "\n", flushed at once by AutoFlush, so the
                    // sender's read never waits on a buffer.
                    writer.WriteLine("true");
                }
            }
        }
    }
}
