/*
 * Carries out the timeline's edits on the project. Each public method takes the entity the
 * timeline sent and checks that the items it names are still held in Videos, Logs._Audios, m_texts
 * or m_textTracks. It then changes them in place, sends engine commands through Send or the m_opt
 * services, and raises ProjectOperStatus events, most of them ending with the frame to seek to.
 * Main-track inserts and removals are followed by Renumber. A text or animation lives as a track
 * filter whose ID equals its clip's ID, which is how m_texts, Logs._filters and TextFilterService
 * all find the same item. A transition hangs off the clip before it through TransitionId, so
 * inserts, deletes, moves and splits first announce the deletion of the transition they cut.
 */
using SelneTro.Bll.Services;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.OperationFlow;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelneTro.Bll.Bridge
{
    /// <summary>
    /// The edits, one per path. Each works on the instances the timeline holds (the ones sent in
    /// the add events) and raises the events of the panels' handler tables.
    /// </summary>
    public partial class ProjectBridge
    {
        #region add

        /// <summary>
        /// One batch may carry media, audio, an effect, a motion, an animation, a text and a
        /// transition, handled in that order. The seek time is the first non-negative start met
        /// along that order. editClip is the last video clip touched, and it decides whether the
        /// closing event asks for the edit panel.
        /// </summary>
        public void MaterialAdd(BatchMaterialAddEntity add)
        {
            if (add == null) return;
            int seek = -1;
            AddClipContent editClip = null;
            // seekTo keeps only the first valid time; once seek is set, later calls do nothing.
            Action<int> seekTo = t => { if (seek < 0 && t >= 0) seek = t; };

            if (add.Media != null && add.Media.Materials != null)
            {
                var added = new List<AddClipContent>();
                var actions = new List<IAction>();
                // An index below zero or past the end appends: with 5 clips, an Index of 7 or -1
                // gives 5.
                int index = add.Media.Index < 0 || add.Media.Index > Videos.Count ? Videos.Count : add.Media.Index;
                foreach (var material in add.Media.Materials)
                {
                    if (!string.IsNullOrEmpty(material.TextType))
                    {
                        // A title is a clip of its own, added with its title filter at once.
                        SendInsertRange(actions);
                        // Pending media inserts are flushed before the title so the engine
                        // receives them in the same order as Videos. The title's index is clamped
                        // the same way as the media index.
                        int titleIndex = add.Media.TitleIndex < 0 || add.Media.TitleIndex > Videos.Count ? Videos.Count : add.Media.TitleIndex;
                        // The insert drops the transition of the clip before it.
                        RaiseTransitionDeleteAfter(titleIndex > 0 ? Videos[titleIndex - 1] : null);
                        // A title counts as added only when its filter add returns a result. The
                        // clip at titleIndex afterwards is taken as the one just inserted.
                        if (Run(() => m_opt.OpenerFilterService.AddFilterAsync(titleIndex, material, null)) != null)
                            added.Add(Videos[titleIndex]);
                        continue;
                    }
                    // As DefaultMediaOperator.BeginInsertMedia, without its Video-only check: the
                    // timeline sends library media as MaterialType.Media.
                    RaiseTransitionDeleteAfter(index > 0 ? Videos[index - 1] : null);
                    // GetInsertClipAction also places the material in Videos at index, so
                    // Videos[index] right after is the new clip and the next material goes one
                    // place later.
                    actions.AddRange(ClipHelper.GetInsertClipAction(index, material, Data));
                    added.Add(Videos[index]);
                    index++;
                }
                // Flushes the remaining media inserts: one goes alone, several go as a single
                // InsertRange.
                SendInsertRange(actions);
                // Renumbering follows the inserts so each clip's Index is current before the
                // MedisAdd events are ordered by it.
                Renumber();
                foreach (var clip in added.OrderBy(c => c.Index))
                    Raise(ProjectOperStatus.MedisAdd, e => e.ClipContent = clip);
                if (added.Count > 0)
                {
                    editClip = added.Last();
                    // The seek goes to the first added clip's start, while the edit panel shows
                    // the last one.
                    seekTo(StartOf(added.First()));
                }
            }

            if (add.Audio != null && add.Audio.Materials != null)
            {
                int start = add.Audio.StartTime;
                var actions = new List<IAction>();
                var audios = new List<AudioClipContent>();
                for (int i = 0; i < add.Audio.Materials.Count; i++)
                {
                    var material = add.Audio.Materials[i];
                    // Each audio lasts at least one frame and follows the previous one with no
                    // gap. For example, StartTime 100 with lengths 50 and 30 gives 100..149 and
                    // 150..179.
                    int length = Math.Max(1, material.FpsLength);
                    var clip = new AddClipContent
                    {
                        In = "0",
                        Out = (length - 1).ToString(),
                        BlankLength = start.ToString(),
                        Index = add.Audio.Index + i,
                        MltService = "avformat",
                        Resource = material.PreviewPath,
                        Title = material.DisplayName,
                        Type = ClipType.Audio.ToString(),
                        TrackID = MusicTrack,
                        RawModel = material,
                        BeginTime = start,
                        EndTime = start + length - 1
                    };
                    audios.Add(new AudioClipContent { ClipData = clip, AudioVolume = 100 });
                    actions.Add(new JsonActionBase(MovieCommand.ADD_CLIP, clip));
                    start += length;
                }
                // The audios join the log and are sorted before their ADD_CLIP commands are sent.
                Logs._Audios.AddRange(audios);
                Logs.UpdateAudioSort();
                Send(actions);
                foreach (var audio in audios)
                    Raise(ProjectOperStatus.AudioAdd, e => e.AudioContent = audio);
                // The audio seek is the batch's StartTime, not the start of any single audio.
                seekTo(add.Audio.StartTime);
            }

            // An effect or motion aimed at an index outside Videos is ignored.
            if (add.Effect != null && add.Effect.Material != null && add.Effect.Index >= 0 && add.Effect.Index < Videos.Count)
            {
                var clip = Videos[add.Effect.Index];
                ReplaceEffect(clip, add.Effect.Material, false);
                editClip = clip;
                seekTo(StartOf(clip));
            }

            if (add.Motion != null && add.Motion.Material != null && add.Motion.Index >= 0 && add.Motion.Index < Videos.Count)
            {
                var clip = Videos[add.Motion.Index];
                ReplaceEffect(clip, add.Motion.Material, true);
                editClip = clip;
                seekTo(StartOf(clip));
            }

            // AddText returns the new clip, and its BeginTime becomes a seek candidate.
            if (add.Animation != null && add.Animation.Material != null)
                seekTo(AddText(add.Animation.Material, add.Animation.StartTime, add.Animation.Duration, add.Animation.TrackLevel).BeginTime);

            if (add.Text != null && add.Text.Material != null)
                seekTo(AddText(add.Text.Material, add.Text.StartTime, add.Text.Duration, add.Text.TrackLevel).BeginTime);

            // A transition needs a clip after the one at Index, so the last clip's index is
            // rejected. The seek goes to the second clip's start.
            if (add.Trans != null && add.Trans.Material != null && add.Trans.Index >= 0 && add.Trans.Index + 1 < Videos.Count)
            {
                AddTransition(Videos[add.Trans.Index], Videos[add.Trans.Index + 1], add.Trans.Material);
                seekTo(StartOf(Videos[add.Trans.Index + 1]));
            }

            // The closing event is always raised, even when nothing was added, with seek -1 if no
            // part gave a time.
            Raise(ProjectOperStatus.BatchMaterialAdd, e =>
            {
                e.Tag = true;
                e.SeekTime = seek;
                e.TotalTime = GetProjectTotalTime();
                e.ClipContent = editClip;
                e.RefreshProperty = editClip != null ? RefreshUIProperty.EditPanel : RefreshUIProperty.None;
            });
        }

        /// <summary>
        /// Sends collected inserts as EndInsertMedia does: several as one InsertRange.
        /// </summary>
        private void SendInsertRange(List<IAction> actions)
        {
            // With several inserts, their Content values are gathered into one InsertRange; zero
            // or one action is sent as is. The list is emptied either way so the caller can keep
            // filling it.
            if (actions.Count > 1)
                Send(new List<IAction> { new JsonActionBase(MovieCommand.InsertRange, actions.Select(a => a.Content).ToList()) });
            else
                Send(actions);
            actions.Clear();
        }

        /// <summary>
        /// Puts an effect (or a motion) on a clip in place of the one of that kind it had.
        /// </summary>
        private void ReplaceEffect(AddClipContent clip, MaterialModel material, bool motion)
        {
            // Only filters that IsEffect marks as the same kind are removed, so a clip keeps its
            // effect when it gets a motion, and the other way round.
            var old = clip.EffectIds.Where(f => IsEffect(f.RawModel, motion)).Select(f => f.ID).ToList();
            if (old.Count > 0)
                Run(() => m_opt.BasicFilterService.DeleteFiltersAsync(old));
            // Tag tells the panel whether the add produced a filter.
            bool applied = Run(() => m_opt.BasicFilterService.AddFilterAsync(clip.ID, material, null)) != null;
            Raise(motion ? ProjectOperStatus.MedisMotionChange : ProjectOperStatus.MedisEffectChange, e =>
            {
                e.ClipContent = clip;
                e.Tag = applied;
            });
        }

        private AddTransitionContent AddTransition(AddClipContent clipA, AddClipContent clipB, MaterialModel material)
        {
            // The transition already after clipA is announced as deleted before the new one is
            // requested. TransitionAdd follows only when AddTranAsync yields an
            // AddTransitionContent, with the material's thumbnail as Tag.
            var old = Logs._transitions.FirstOrDefault(t => t.ID == clipA.TransitionId);
            if (old != null)
                Raise(ProjectOperStatus.TransitionDelete, e => e.TransitionContent = old);
            var tran = Run(() => m_opt.DefaultTransitionServcie.AddTranAsync(clipA.ID, clipB.ID, TranType(material), material, 1.0)) as AddTransitionContent;
            if (tran != null)
                Raise(ProjectOperStatus.TransitionAdd, e => { e.TransitionContent = tran; e.Tag = Thumb(material); });
            return tran;
        }

        /// <summary>
        /// The placement DefaultTransition knows (over both clips, into the first, out of the
        /// second) that the material names; over both clips otherwise.
        /// </summary>
        private static TransitionType TranType(MaterialModel material)
        {
            TransitionType type;
            // Parsing ignores case. Any other type, or a name that does not parse, falls back to
            // SuperPosition.
            if (Enum.TryParse(material.TransitionType, true, out type) && (type == TransitionType.InContact || type == TransitionType.OutContact))
                return type;
            return TransitionType.SuperPosition;
        }

        private void DeleteTransition(AddTransitionContent tran)
        {
            // The event goes out before the service call. Afterwards, every clip still pointing at
            // the transition is cleared, so TransitionAfter no longer finds it.
            Raise(ProjectOperStatus.TransitionDelete, e => e.TransitionContent = tran);
            Run(() => m_opt.DefaultTransitionServcie.DeleteTranAsync(tran.ID));
            foreach (var clip in Videos.Where(c => c.TransitionId == tran.ID))
                clip.TransitionId = string.Empty;
        }

        /// <summary>
        /// The transition that follows a clip, if any.
        /// </summary>
        private AddTransitionContent TransitionAfter(AddClipContent clip)
        {
            // A clip with no TransitionId, or with an ID missing from Logs._transitions, yields
            // null.
            return clip == null || string.IsNullOrEmpty(clip.TransitionId) ? null : Logs._transitions.FirstOrDefault(t => t.ID == clip.TransitionId);
        }

        private void RaiseTransitionDeleteAfter(AddClipContent clip)
        {
            // Only the event is raised here, ahead of an insert, split or move that cuts the
            // transition.
            var tran = TransitionAfter(clip);
            if (tran != null)
                Raise(ProjectOperStatus.TransitionDelete, e => e.TransitionContent = tran);
        }

        #endregion

        #region text tracks

        /// <summary>
        /// A new text track on top: "Track{n}", n its 1-based level, the name a text panel
        /// without a track gives itself (Track0 is the main track).
        /// </summary>
        public AddTrackContent AddTrack()
        {
            // The level starts at count plus one and climbs past any ID already taken. With Track1
            // and Track3 held, it tries Track3 and settles on Track4.
            int level = m_textTracks.Count + 1;
            while (m_textTracks.Any(t => t.ID == "Track" + level)) level++;
            var track = new AddTrackContent(TrackType.composite, "Track" + level);
            m_textTracks.Add(track);
            Send(MovieCommand.ADD_TRACK, track);
            Raise(ProjectOperStatus.TrackAdd, e => e.TrackContent = track);
            return track;
        }

        public void DeleteEmptyTracks()
        {
            // A track is empty when no text in m_texts names it. ToList lets the loop remove
            // tracks from the list it enumerates.
            foreach (var track in m_textTracks.Where(t => !m_texts.Values.Any(x => x.TrackID == t.ID)).ToList())
            {
                m_textTracks.Remove(track);
                Send(MovieCommand.DELETE_TRACK, new DeleteTrackContent { TrackID = track.ID });
                Raise(ProjectOperStatus.TrackDelete, e => e.TrackContent = track);
            }
        }

        /// <summary>
        /// A text or animation at start for duration frames on track level (1-based; -1 or out of
        /// range: a new track), as a track filter with the ID of its clip.
        /// </summary>
        private AddClipContent AddText(MaterialModel material, int start, int duration, int level)
        {
            // Level counts from 1 into m_textTracks. A level of 0, -1 or one too high makes a new
            // track through AddTrack, which also sends and announces that track.
            var track = level >= 1 && level <= m_textTracks.Count ? m_textTracks[level - 1] : AddTrack();
            // Duration is at least one frame. Start 10 with duration 0 gives In and Out both "10";
            // with duration 25 it gives 10..34.
            var clip = new AddClipContent
            {
                In = start.ToString(),
                Out = (start + Math.Max(1, duration) - 1).ToString(),
                Title = material.DisplayName,
                TrackID = track.ID,
                BeginTime = start,
                EndTime = start + Math.Max(1, duration) - 1,
                Type = material._Type.ToString(),
                RawModel = material
            };
            // The filter reuses the clip's ID, so later lookups by clip ID, such as the update and
            // delete calls, find this filter.
            var filter = new AddFilterContent
            {
                ID = clip.ID,
                In = clip.In,
                Out = clip.Out,
                Title = material.EffectName ?? material.DisplayName,
                TrackID = track.ID,
                Index = -1,
                BeginTime = clip.BeginTime,
                EndTime = clip.EndTime,
                RawModel = material
            };
            // EffectJson entries are copied first, so the resource set next overrides any entry of
            // that name.
            if (material.EffectJson != null)
                foreach (var kv in material.EffectJson)
                    filter.Property[kv.Key] = kv.Value;
            // Animations draw from the preview path, texts from a per-clip copy of their page.
            filter.Property["resource"] = IsAnimation(clip) ? material.PreviewPath : CopyHtml(material, clip.ID);
            lock (Logs._filters)
                Logs._filters.Add(filter);
            Send(MovieCommand.AddFilter, filter);
            m_texts[clip.ID] = clip;
            Raise(TextAddStatus(clip), e => e.ClipContent = clip);
            return clip;
        }

        /// <summary>
        /// A text is drawn from a copy of its page, TempFiles\{id}.HTML (the name TextFilter and the
        /// timeline's FileHelper give it; a project carries these pages with it).
        /// </summary>
        private static string CopyHtml(MaterialModel material, string id)
        {
            // The folder is created if missing, and the copy overwrites an older page with the
            // same ID.
            Directory.CreateDirectory(PathUtils.TempFilesCachPath);
            string html = Path.Combine(PathUtils.TempFilesCachPath, id + ".HTML");
            if (File.Exists(material.PlayUrl))
                File.Copy(material.PlayUrl, html, true);
            return html;
        }

        /// <summary>
        /// Puts the text clip's track and times on its filter (TextFilter sends delete + add).
        /// </summary>
        private void UpdateTextFilter(AddClipContent clip)
        {
            // In and Out are rebuilt from the times first, so the clip and the value passed below
            // agree.
            clip.In = clip.BeginTime.ToString();
            clip.Out = clip.EndTime.ToString();
            Run(async () =>
            {
                // The filter with the clip's ID gets these five fields copied from the value
                // object. The lambda returns true so Run has a result.
                await m_opt.TextFilterService.UpdateFilterAsync(f => f.ID == clip.ID, (f, v) =>
                {
                    f.In = v.In;
                    f.Out = v.Out;
                    f.BeginTime = v.BeginTime;
                    f.EndTime = v.EndTime;
                    f.TrackID = v.TrackID;
                }, new AddFilterContent { In = clip.In, Out = clip.Out, BeginTime = clip.BeginTime, EndTime = clip.EndTime, TrackID = clip.TrackID });
                return true;
            });
        }

        #endregion

        #region delete

        public void MaterialBatchDelete(MaterialBatchDeleteEntity delete)
        {
            if (delete == null) return;
            int seek = -1;
            // Transitions named in the batch are deleted first, skipping nulls.
            foreach (var tran in (delete.Transitions ?? new List<AddTransitionContent>()).Where(t => t != null))
                DeleteTransition(tran);

            // Only clips still on the main track count, so stale entries are dropped.
            var medias = (delete.Medias ?? new List<AddClipContent>()).Where(c => Videos.Contains(c)).ToList();
            if (medias.Count > 0)
            {
                // The seek is the earliest start among the clips, taken while they are still in
                // Videos.
                seek = medias.Min(c => StartOf(c));
                // The clips' transitions on both sides go with them, each told once.
                var sides = medias.SelectMany(c => new[] { Videos.IndexOf(c) > 0 ? Videos[Videos.IndexOf(c) - 1] : null, c }).Distinct();
                // For each clip, the clip before it and the clip itself are gathered. Distinct
                // keeps a shared neighbour from being announced twice.
                foreach (var clip in sides.ToList())
                    RaiseTransitionDeleteAfter(clip);
                // All clips go in one DeleteMedias call by ID, and Renumber then closes the gaps.
                m_opt.DefaultMediaOpt.DeleteMedias(medias.Select(c => c.ID).ToList());
                Renumber();
                foreach (var clip in medias)
                    Raise(ProjectOperStatus.MedisDelete, e => e.ClipContent = clip);
            }

            // Texts and animations are treated alike, and only IDs present in m_texts are deleted.
            var texts = (delete.Texts ?? new List<AddClipContent>()).Concat(delete.Animations ?? new List<AddClipContent>())
                .Where(t => t != null && m_texts.ContainsKey(t.ID)).ToList();
            foreach (var text in texts)
            {
                Run(() => m_opt.TextFilterService.DeleteFilterAsync(text.ID));
                m_texts.Remove(text.ID);
                Raise(IsAnimation(text) ? ProjectOperStatus.DeleteTextAnimation : ProjectOperStatus.DeleteText, e => e.ClipContent = text);
            }
            // A track is removed only if it held a deleted text and now holds none, so tracks that
            // were already empty stay.
            foreach (var track in m_textTracks.Where(t => texts.Any(x => x.TrackID == t.ID) && !m_texts.Values.Any(x => x.TrackID == t.ID)).ToList())
            {
                m_textTracks.Remove(track);
                Send(MovieCommand.DELETE_TRACK, new DeleteTrackContent { TrackID = track.ID });
                Raise(ProjectOperStatus.TrackDelete, e => e.TrackContent = track);
            }

            foreach (var audio in (delete.Audios ?? new List<AudioClipContent>()).Where(a => a != null && Logs._Audios.Contains(a)))
            {
                // The command carries the audio's position before removal, which is why Send comes
                // before Remove.
                Send(MovieCommand.DELETE_CLIP, new DeleteClipContent { TrackID = audio.ClipData.TrackID, Index = Logs._Audios.IndexOf(audio), ClipID = audio.ClipData.ID });
                Logs._Audios.Remove(audio);
                Raise(ProjectOperStatus.AudioDelete, e => e.AudioContent = audio);
            }

            // Seek stays -1 when no video clip was deleted.
            Raise(ProjectOperStatus.BatchMaterialDeleteEnd, e => e.SeekTime = seek);
        }

        #endregion

        #region split

        /// <summary>
        /// Cuts a clip into the source ranges given (In, Out, In text, Out text): the clip keeps
        /// the first, each further one becomes a new clip after it.
        /// </summary>
        public void MediaFullSplit(MediaFullSplitEntity split)
        {
            var clip = split?.ClipContent;
            // Nothing happens without at least one range, or when the clip is no longer in Videos.
            if (clip == null || split.SplitTimes == null || split.SplitTimes.Count == 0 || !Videos.Contains(clip)) return;
            int index = Videos.IndexOf(clip);
            RaiseTransitionDeleteAfter(clip);
            var actions = new List<IAction>();
            var first = split.SplitTimes[0];
            // The first range is applied to the clip in place. For example, ranges (0,49) and
            // (50,99) leave the clip on 0..49 and insert a piece on 50..99 at index + 1.
            actions.Add(new JsonActionBase(MovieCommand.Alter, clip.ToAlterClip(first.Item1.ToString(), first.Item2.ToString(), index)));
            clip.In = first.Item1.ToString();
            clip.Out = first.Item2.ToString();
            var pieces = new List<AddClipContent>();
            for (int i = 1; i < split.SplitTimes.Count; i++)
            {
                var piece = Piece(clip, split.SplitTimes[i].Item1, split.SplitTimes[i].Item2);
                // Piece i goes at index + i, right after the pieces before it.
                actions.AddRange(ClipHelper.GetInsertClipAction(index + i, piece, Data));
                pieces.Add(piece);
            }
            // Renumber runs once the inserts are in Videos and before the collected actions are
            // sent.
            Renumber();
            Send(actions);
            Raise(ProjectOperStatus.MedisTrim, e => e.ClipContent = clip);
            foreach (var piece in pieces)
                Raise(ProjectOperStatus.MedisAdd, e => e.ClipContent = piece);
            // The seek is the start of the kept clip.
            Raise(ProjectOperStatus.FullSplitEnd, e => e.SeekTime = StartOf(clip));
        }

        /// <summary>
        /// A new clip of the same source as clip, for the source range pieceIn..pieceOut.
        /// </summary>
        private static AddClipContent Piece(AddClipContent clip, int pieceIn, int pieceOut)
        {
            // Source, service, type, track, BlankLength and raw model are copied. The ID, effects
            // and transition are not.
            return new AddClipContent
            {
                In = pieceIn.ToString(),
                Out = pieceOut.ToString(),
                MltService = clip.MltService,
                Resource = clip.Resource,
                Title = clip.Title,
                Type = clip.Type,
                TrackID = clip.TrackID,
                BlankLength = clip.BlankLength,
                RawModel = clip.RawModel
            };
        }

        /// <summary>
        /// Cuts every item given at the frame SplitTime; items it does not cross stay.
        /// </summary>
        public void BatchSplit(BatchSplitEntity split)
        {
            if (split == null) return;
            int at = split.SplitTime;
            foreach (var clip in (split.Medias ?? new List<AddClipContent>()).Where(c => Videos.Contains(c)).ToList())
            {
                int start = StartOf(clip);
                int clipIn = int.Parse(clip.In), clipOut = int.Parse(clip.Out);
                // offset is the frame inside the clip where the cut falls. A clip starting at 100
                // with In 0 and Out 49, cut at 120, gives offset 20: the clip keeps 0..19 and a
                // piece gets 20..49. An offset of 0 or less, or one beyond the last frame, leaves
                // the clip whole.
                int offset = at - start;
                if (offset <= 0 || offset > clipOut - clipIn) continue;
                int index = Videos.IndexOf(clip);
                RaiseTransitionDeleteAfter(clip);
                var actions = new List<IAction> { new JsonActionBase(MovieCommand.Alter, clip.ToAlterClip(clip.In, (clipIn + offset - 1).ToString(), index)) };
                clip.Out = (clipIn + offset - 1).ToString();
                var piece = Piece(clip, clipIn + offset, clipOut);
                actions.AddRange(ClipHelper.GetInsertClipAction(index + 1, piece, Data));
                // Each cut clip is renumbered and sent on its own, so the index of a later clip
                // reflects the earlier cuts.
                Renumber();
                Send(actions);
                Raise(ProjectOperStatus.MedisTrim, e => e.ClipContent = clip);
                Raise(ProjectOperStatus.MedisAdd, e => e.ClipContent = piece);
            }

            var texts = (split.Texts ?? new List<AddClipContent>()).Concat(split.Animations ?? new List<AddClipContent>());
            // A text is cut only when the cut falls after its begin and no later than its end.
            // Begin 10, end 40 and a cut at 20 keep 10..19 and add a new text on 20..40.
            foreach (var text in texts.Where(t => t != null && m_texts.ContainsKey(t.ID) && t.BeginTime < at && at <= t.EndTime).ToList())
            {
                int end = text.EndTime;
                text.EndTime = at - 1;
                UpdateTextFilter(text);
                Raise(ProjectOperStatus.TrimTextAnimationTime, e => e.ClipContent = text);
                // The second half goes on the same track. A FindIndex of -1 gives level 0, which
                // makes AddText create a new track.
                int level = m_textTracks.FindIndex(t => t.ID == text.TrackID) + 1;
                // The second half is a new clip with its own filter, made from the same material.
                AddText(text.RawModel, at, end - at + 1, level);
            }

            foreach (var audio in (split.Audios ?? new List<AudioClipContent>()).Where(a => a != null && Logs._Audios.Contains(a)).ToList())
            {
                var clip = audio.ClipData;
                // Audio uses the same offset rule against BeginTime. Begin 50, In 0, Out 99 and a
                // cut at 80 give offset 30: the clip keeps 0..29 ending at 79, and the piece gets
                // 30..99 running from 80 to 149.
                int offset = at - clip.BeginTime;
                int clipIn = int.Parse(clip.In), clipOut = int.Parse(clip.Out);
                if (offset <= 0 || offset > clipOut - clipIn) continue;
                Send(MovieCommand.ALTER_CLIP, clip.ToAlterClip(clip.In, (clipIn + offset - 1).ToString(), Logs._Audios.IndexOf(audio)));
                clip.Out = (clipIn + offset - 1).ToString();
                clip.EndTime = at - 1;
                var piece = Piece(clip, clipIn + offset, clipOut);
                piece.BlankLength = at.ToString();
                piece.BeginTime = at;
                piece.EndTime = at + clipOut - clipIn - offset;
                var pieceAudio = new AudioClipContent { ClipData = piece, AudioVolume = audio.AudioVolume };
                // The piece's index is read after sorting, so ADD_CLIP carries its sorted
                // position.
                Logs._Audios.Add(pieceAudio);
                Logs.UpdateAudioSort();
                piece.Index = Logs._Audios.IndexOf(pieceAudio);
                Send(MovieCommand.ADD_CLIP, piece);
                Raise(ProjectOperStatus.AfterAudioTrim, e => e.AudioContent = audio);
                Raise(ProjectOperStatus.AudioAdd, e => e.AudioContent = pieceAudio);
            }

            Raise(ProjectOperStatus.BatchSplitEnd, e => e.SeekTime = at);
        }

        #endregion

        #region speed, reverse, trim, mute, move

        private static bool IsReverse(string resource)
        {
            // A reversed resource starts with "-" and has a colon after its first character, the
            // form SetSpeed writes.
            return resource != null && resource.StartsWith("-") && resource.IndexOf(':') > 0;
        }

        /// <summary>
        /// The source path of a resource without its "speed:" prefix.
        /// </summary>
        private static string SourceOf(string resource)
        {
            // The prefix is dropped only when the text before the first colon parses as a number.
            // A path with a drive letter and colon therefore stays whole, and a "-" sign goes with
            // the number.
            int colon = resource.IndexOf(':');
            double speed;
            return colon > 0 && double.TryParse(resource.Substring(0, colon), out speed) ? resource.Substring(colon + 1) : resource;
        }

        /// <summary>
        /// Gives a clip a new speed and direction in place (resource "-speed:path" on the
        /// timewarp service, as ClipHelper.GetInsertClipAction writes it), keeping its source
        /// range; returns the engine's ALTER action.
        /// </summary>
        private IAction SetSpeed(AddClipContent clip, double speed, bool reverse, int index)
        {
            int srcIn, srcOut, newIn, newOut;
            // The current speed read from the resource and the clip's In and Out pass through
            // GetWithoutSpeed. Its results then pass through GetApplySpeed with the new speed,
            // giving the range written back.
            ClipHelper.GetWithoutSpeed(ClipHelper.GetSpeed(clip.Resource), int.Parse(clip.In), int.Parse(clip.Out), out srcIn, out srcOut);
            ClipHelper.GetApplySpeed(speed, srcIn, srcOut, out newIn, out newOut);
            string path = SourceOf(clip.Resource);
            // A speed of 0 or 1 means no timewarp. A reverse at normal speed still needs one and
            // uses "1", giving a "-1:" prefix.
            string sp = speed != 0 && speed != 1 ? string.Format("{0}", speed) : string.Empty;
            if (reverse && sp.Length == 0) sp = "1";
            if (sp.Length > 0)
            {
                clip.MltService = "timewarp";
                clip.Resource = (reverse ? "-" : string.Empty) + sp + ":" + path;
            }
            else
            {
                // Without timewarp, pictures go back to freeimage and everything else to avformat.
                clip.MltService = clip.RawModel?.Category == MediaType.Pictures ? "freeimage" : "avformat";
                clip.Resource = path;
            }
            // The alter action is built before the clip's In and Out change.
            var alter = clip.ToAlterClip(newIn.ToString(), newOut.ToString(), index);
            clip.In = newIn.ToString();
            clip.Out = newOut.ToString();
            // Main-track clips take Alter, clips on other tracks take ALTER_CLIP.
            return new JsonActionBase(clip.TrackID == MainTrack ? MovieCommand.Alter : MovieCommand.ALTER_CLIP, alter);
        }

        private void AlterMainClip(AddClipContent clip, IAction alter)
        {
            // The alter goes in one Send with effect updates for every clip from this one to the
            // last.
            int index = Videos.IndexOf(clip);
            var actions = new List<IAction> { alter };
            var effects = ClipHelper.GetMediaUpdateEffectAction(index, Videos.Count - 1, Data);
            if (effects != null) actions.AddRange(effects);
            Send(actions);
        }

        public void SwitchMedisReverse(AddClipContent clip)
        {
            if (clip == null || !Videos.Contains(clip)) return;
            // The toggle keeps the current speed and flips the direction.
            AlterMainClip(clip, SetSpeed(clip, ClipHelper.GetSpeed(clip.Resource), !IsReverse(clip.Resource), Videos.IndexOf(clip)));
            Raise(ProjectOperStatus.AfterMedisReverse, e => { e.ClipContent = clip; e.SeekTime = StartOf(clip); });
        }

        public void SetMedisSpeedReverse(MedisSpeedReverseEntity speed)
        {
            var clip = speed?.ClipContent;
            if (clip == null || !Videos.Contains(clip)) return;
            // Reverse acts as a toggle: an already reversed clip with Reverse true plays forward
            // again. The event's Tag carries the resulting direction.
            bool reverse = IsReverse(clip.Resource) != speed.Reverse;
            AlterMainClip(clip, SetSpeed(clip, speed.Speed, reverse, Videos.IndexOf(clip)));
            Raise(ProjectOperStatus.MedisSpeedChange, e =>
            {
                e.ClipContent = clip;
                e.Tag = Tuple.Create(speed.Speed, reverse);
                e.SeekTime = StartOf(clip);
                e.TotalTime = GetProjectTotalTime();
            });
            // AfterMedisReverse follows whenever the request asked to toggle, whichever direction
            // results.
            if (speed.Reverse)
                Raise(ProjectOperStatus.AfterMedisReverse, e => { e.ClipContent = clip; e.SeekTime = StartOf(clip); });
        }

        private void Trim(AddClipContent clip, int newIn, int newOut)
        {
            // A range starting below zero or ending before its start is refused, and no event is
            // raised.
            if (clip == null || !Videos.Contains(clip) || newIn < 0 || newOut < newIn) return;
            AlterMainClip(clip, new JsonActionBase(MovieCommand.Alter, clip.ToAlterClip(newIn.ToString(), newOut.ToString(), Videos.IndexOf(clip))));
            clip.In = newIn.ToString();
            clip.Out = newOut.ToString();
            Raise(ProjectOperStatus.MedisTrim, e => e.ClipContent = clip);
            // Pictures get AfterPicTrim, all other clips AfterMedisTrim.
            var status = clip.RawModel?.Category == MediaType.Pictures ? ProjectOperStatus.AfterPicTrim : ProjectOperStatus.AfterMedisTrim;
            Raise(status, e => { e.ClipContent = clip; e.SeekTime = StartOf(clip); });
        }

        public void MediaFullTrim(MediaFullTrimEntity trim)
        {
            if (trim != null) Trim(trim.ClipContent, trim.In, trim.Out);
        }

        public void TrimMedia(MedisTrimEntity trim)
        {
            // TrimLeft and TrimRight shift the current ends: In 10 and Out 59 with 5 and -10 give
            // 15..49.
            if (trim?.ClipContent != null)
                Trim(trim.ClipContent, int.Parse(trim.ClipContent.In) + trim.TrimLeft, int.Parse(trim.ClipContent.Out) + trim.TrimRight);
        }

        /// <summary>
        /// A muted clip plays as ClipType.Blank, the type GetInsertClipAction gives a clip whose
        /// sound is closed.
        /// </summary>
        public void SetMedisMute(MedisMuteEntity mute)
        {
            var clip = mute?.ClipContent;
            if (clip == null || !Videos.Contains(clip)) return;
            // Unmuting sets Image. The Alter with unchanged In and Out carries the new type.
            clip.Type = (mute.Mute ? ClipType.Blank : ClipType.Image).ToString();
            AlterMainClip(clip, new JsonActionBase(MovieCommand.Alter, clip.ToAlterClip(clip.In, clip.Out, Videos.IndexOf(clip))));
            Raise(ProjectOperStatus.MedisBscAudioChange, e => { e.ClipContent = clip; e.Tag = mute.Mute; });
        }

        public void MediaMove(MediaMoveEntity move)
        {
            var clip = move?.ClipContent;
            if (clip == null || !Videos.Contains(clip)) return;
            int from = Videos.IndexOf(clip);
            // The target index is clamped into the list.
            int to = Math.Max(0, Math.Min(move.ToIndex, Videos.Count - 1));
            if (from == to) return;
            var sourcePre = from > 0 ? Videos[from - 1] : null;
            // Moving right, the clip lands after Videos[to]; moving left, after Videos[to - 1]. A
            // move from 1 to 3 announces the transitions after clips 0, 1 and 3.
            var destPre = to > from ? Videos[to] : (to > 0 ? Videos[to - 1] : null);
            // Distinct announces each clip once, and a null entry finds no transition.
            foreach (var dropped in new[] { destPre, clip, sourcePre }.Distinct())
                RaiseTransitionDeleteAfter(dropped);
            Run(() => m_opt.DefaultMediaOpt.ChangeMediaIndexAsync(from, to, clip, sourcePre, destPre));
            Renumber();
            // Tag carries the from and to indexes.
            Raise(ProjectOperStatus.MedisMove, e => e.Tag = Tuple.Create(from, to));
            Raise(ProjectOperStatus.AfterMedisMove, e => { e.ClipContent = clip; e.SeekTime = StartOf(clip); });
        }

        #endregion

        #region effects

        public void MediaEffectApplyAll(MediaEffectApplyAllEntity apply)
        {
            if (apply?.Material == null) return;
            // A null Medias means every main clip. Otherwise only the listed clips still in Videos
            // are used, in timeline order.
            var clips = apply.Medias == null ? Videos.ToList() : Videos.Where(c => apply.Medias.Contains(c)).ToList();
            // The material's kind decides whether effects or motions are replaced on each clip.
            bool motion = IsMotion(apply.Material);
            foreach (var clip in clips)
                ReplaceEffect(clip, apply.Material, motion);
            var first = clips.FirstOrDefault();
            Raise(ProjectOperStatus.MediaEffectApplyAll, e =>
            {
                e.ClipContent = first;
                // The seek is clamped to zero or more.
                e.SeekTime = Math.Max(0, StartOf(first));
            });
        }

        public void MedisEffectDelete(AddClipContent clip, bool motion)
        {
            if (clip == null || !Videos.Contains(clip)) return;
            // Tag false tells the panel the clip no longer has an effect of this kind.
            var ids = clip.EffectIds.Where(f => IsEffect(f.RawModel, motion)).Select(f => f.ID).ToList();
            if (ids.Count > 0)
                Run(() => m_opt.BasicFilterService.DeleteFiltersAsync(ids));
            Raise(motion ? ProjectOperStatus.MedisMotionChange : ProjectOperStatus.MedisEffectChange, e => { e.ClipContent = clip; e.Tag = false; });
            if (motion)
                Raise(ProjectOperStatus.AfterMotionEffectDel, e => { e.ClipContent = clip; e.SeekTime = StartOf(clip); });
        }

        /// <summary>
        /// The crop model carries no values yet, so there is nothing to send the engine: the
        /// timeline is told the clip's crop changed.
        /// </summary>
        public void MedisCropEdit(MedisCropEditEntity crop)
        {
            if (crop?.ClipContent != null)
                Raise(ProjectOperStatus.AfterMedisCropEdit, e => { e.ClipContent = crop.ClipContent; e.SeekTime = StartOf(crop.ClipContent); });
        }

        public void MedisCropDelete(AddClipContent clip)
        {
            if (clip != null)
                Raise(ProjectOperStatus.AfterMedisCropEdit, e => { e.ClipContent = clip; e.SeekTime = StartOf(clip); });
        }

        #endregion

        #region audio

        public void AudioTrim(AudioTrimEntity trim)
        {
            var audio = trim?.AudioClipContent;
            if (audio == null || !Logs._Audios.Contains(audio)) return;
            var clip = audio.ClipData;
            // LeftChanged moves In and the start together. In 0, Out 99 and begin 50 with
            // LeftChanged 10 and RightChanged 0 give 10..99, running from 60 to 149.
            int newIn = int.Parse(clip.In) + trim.LeftChanged, newOut = int.Parse(clip.Out) + trim.RightChanged;
            if (newIn < 0 || newOut < newIn) return;
            clip.BeginTime += trim.LeftChanged;
            // BlankLength follows BeginTime as the audio's place on its track.
            clip.BlankLength = clip.BeginTime.ToString();
            Send(MovieCommand.ALTER_CLIP, clip.ToAlterClip(newIn.ToString(), newOut.ToString(), Logs._Audios.IndexOf(audio)));
            clip.In = newIn.ToString();
            clip.Out = newOut.ToString();
            clip.EndTime = clip.BeginTime + newOut - newIn;
            Raise(ProjectOperStatus.AfterAudioTrim, e => e.AudioContent = audio);
        }

        public void AudioMove(AudioMoveEntity move)
        {
            var audio = move?.AudioClipContent;
            if (audio == null || !Logs._Audios.Contains(audio) || move.BeginTime < 0) return;
            var clip = audio.ClipData;
            // The end is moved first, while BeginTime still holds the old start, which keeps the
            // length.
            clip.EndTime = move.BeginTime + clip.EndTime - clip.BeginTime;
            clip.BeginTime = move.BeginTime;
            clip.BlankLength = move.BeginTime.ToString();
            // Sorting runs before the index is read, so ALTER_CLIP gets the position after the
            // move.
            Logs.UpdateAudioSort();
            Send(MovieCommand.ALTER_CLIP, clip.ToAlterClip(clip.In, clip.Out, Logs._Audios.IndexOf(audio)));
            Raise(ProjectOperStatus.AfterAudioMove, e => e.AudioContent = audio);
        }

        public void SetAudioSpeedReverse(AudioSpeedReverseEntity speed)
        {
            var audio = speed?.ClipContent;
            if (audio == null || !Logs._Audios.Contains(audio)) return;
            var clip = audio.ClipData;
            // Reverse flips the direction (the timeline sends it to toggle), as for main clips.
            bool reverse = IsReverse(clip.Resource) != speed.Reverse;
            // SetSpeed returns ALTER_CLIP here unless the audio sits on the main track. It also
            // rewrites In and Out, from which EndTime is then rebuilt.
            Send(new List<IAction> { SetSpeed(clip, speed.Speed, reverse, Logs._Audios.IndexOf(audio)) });
            clip.EndTime = clip.BeginTime + int.Parse(clip.Out) - int.Parse(clip.In);
            Raise(ProjectOperStatus.AfterAudioSpeedChange, e => { e.AudioContent = audio; e.Tag = Tuple.Create(speed.Speed, reverse); });
        }

        #endregion

        #region text and animation

        public void TextTrim(AnimationTextTrimEntity trim)
        {
            var clip = trim?.ClipContent;
            if (clip == null || !m_texts.ContainsKey(clip.ID)) return;
            // Both edges shift by the given frames: begin 10 and end 40 with -5 and 10 give 5..50.
            // A negative begin, or an end before the begin, is refused.
            int begin = clip.BeginTime + trim.LeftChanged, end = clip.EndTime + trim.RightChanged;
            if (begin < 0 || end < begin) return;
            clip.BeginTime = begin;
            clip.EndTime = end;
            UpdateTextFilter(clip);
            Raise(ProjectOperStatus.TrimTextAnimationTime, e => e.ClipContent = clip);
            Raise(ProjectOperStatus.AfterTextAniMaterialTrim, e => { e.ClipContent = clip; e.SeekTime = begin; });
        }

        public void TextMove(AnimationTextMoveEntity move)
        {
            var clip = move?.ClipContent;
            if (clip == null || !m_texts.ContainsKey(clip.ID) || move.DestTime < 0) return;
            string oldTrack = clip.TrackID;
            // A track ID that names no known text track is ignored, and the text stays where it
            // is.
            if (!string.IsNullOrEmpty(move.DesTrackId) && m_textTracks.Any(t => t.ID == move.DesTrackId))
                clip.TrackID = move.DesTrackId;
            // The end is set first, while BeginTime still holds the old start, keeping the length.
            clip.EndTime = move.DestTime + clip.EndTime - clip.BeginTime;
            clip.BeginTime = move.DestTime;
            UpdateTextFilter(clip);
            // Tag holds the track the text left.
            Raise(ProjectOperStatus.AfterTextAnimationMove, e => { e.ClipContent = clip; e.Tag = oldTrack; });
            Raise(ProjectOperStatus.AnimationText, e => e.SeekTime = move.DestTime);
        }

        #endregion

        #region transitions

        public void TransitionMove(TransitionMoveEntity move)
        {
            var tran = move?.TransitionContent;
            // The target index must have a clip after it.
            if (tran == null || move.ToIndex < 0 || move.ToIndex + 1 >= Videos.Count) return;
            var material = tran.RawModel;
            // The old transition is always deleted, but it is added again between the clips at
            // ToIndex and ToIndex + 1 only when it carries a material.
            DeleteTransition(tran);
            if (material != null)
                AddTransition(Videos[move.ToIndex], Videos[move.ToIndex + 1], material);
            Raise(ProjectOperStatus.AfterTransitionMove, e => e.SeekTime = StartOf(Videos[move.ToIndex + 1]));
        }

        /// <summary>
        /// Puts the transition between every two neighbouring clips given (null: all); a pair
        /// with a clip shorter than the transition (one second) gets none.
        /// </summary>
        public void TransitionApplyAll(TransitionApplyAllEntity apply)
        {
            if (apply?.Material == null) return;
            var notes = new List<ProjectOperEntity>();
            for (int i = 0; i + 1 < Videos.Count; i++)
            {
                AddClipContent clipA = Videos[i], clipB = Videos[i + 1];
                // When a list is given, both clips of a pair must be in it.
                if (apply.Medias != null && !(apply.Medias.Contains(clipA) && apply.Medias.Contains(clipB)))
                    continue;
                // A pair where either clip has fewer than 25 frames gets no transition. A clip
                // with In 0 and Out 23 has 24 frames and disqualifies its pair.
                if (Frames(clipA) < 25 || Frames(clipB) < 25)
                {
                    // The timeline takes out the transition item it holds there (reading its
                    // times), so only a pair that had one is told.
                    var old = TransitionAfter(clipA);
                    if (old != null)
                    {
                        Run(() => m_opt.DefaultTransitionServcie.DeleteTranAsync(old.ID));
                        notes.Add(new ProjectOperEntity { Status = ProjectOperStatus.TransitionDisabledApplyAll, TransitionContent = old });
                    }
                    // The pair is left with no transition ID.
                    clipA.TransitionId = string.Empty;
                    continue;
                }
                var tran = Run(() => m_opt.DefaultTransitionServcie.AddTranAsync(clipA.ID, clipB.ID, TranType(apply.Material), apply.Material, 1.0)) as AddTransitionContent;
                if (tran != null)
                    notes.Add(new ProjectOperEntity { Status = ProjectOperStatus.TransitionApplyAll, TransitionContent = tran, Tag = Thumb(apply.Material) });
            }
            // All notes go in one event's Tag, in clip order.
            Raise(ProjectOperStatus.TransitionApplyAllEnd, e => e.Tag = notes);
        }

        #endregion

        /// <summary>
        /// Frames of a main-track clip (Out - In + 1).
        /// </summary>
        private static int Frames(AddClipContent clip)
        {
            // In 0 and Out 24 give 25 frames.
            return int.Parse(clip.Out) - int.Parse(clip.In) + 1;
        }
    }
}
