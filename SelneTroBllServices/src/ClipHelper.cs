/*
 * Static helpers that keep an in-memory edit log (data.Logs with its _videos, _filters and
 * _transitions collections) in step with the main video track, and build lists of IAction. Each
 * action is a JsonActionBase that pairs a MovieCommand with a payload. A clip's position on the
 * track is derived by summing the inclusive In/Out frame ranges of the clips before it. The
 * effect-update methods use that position to re-time the text, title, subtitle, background and
 * volume filters attached to each clip. The insert methods clear the transition on the preceding
 * clip, insert into _videos, emit AddVideo and then re-time effects from the insertion point to
 * the end. Most methods change the log objects directly while building the actions, so the
 * returned list describes changes already made in memory.
 */
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ProjectManagementModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Stateless; every member is static and works on the log objects passed in.
    /// </summary>
    public class ClipHelper
    {

        //获取视频裁剪在当前轨道的入点和出点
        public static Tuple<int, int> GetInOutInTrack(AddClipContent clip, TrackVideos all)
        {
            // A null clip gives null, and callers treat that as "skip this clip".
            if (clip == null)
            {
                return null;
            }

            // A clip that cannot be found in the given track also yields null rather than a
            // position.
            int index = all.IndexOf(clip);
            if (index == -1)
            {
                return null;
            }

            //当前视频入点
            int SI = 0;
            int EI;

            // SI is the sum of the inclusive lengths of all earlier clips. Example: earlier clips
            // 0..99 and 10..59 have lengths 100 and 50, so this clip starts at frame 150.
            // int.Parse throws if any In/Out string is not numeric.
            for (int i = 0; i < index; i++)
            {
                SI += int.Parse(all[i].Out) - int.Parse(all[i].In) + 1;
            }

            // EI is inclusive and has no +1. Example: start 150 with In=5 and Out=24 gives EI =
            // 150 + 19 = 169.
            EI = SI + (int.Parse(clip.Out) - int.Parse(clip.In));

            return Tuple.Create<int, int>(SI, EI);

        }

        //获取删除转场对应的json
        public static IAction GetDelTranAction(AddClipContent clip, IOperatorData data)
        {
            // A clip with no transition id produces no action.
            if (string.IsNullOrEmpty(clip.TransitionId))
            {
                return null;
            }

            // The transition must also be in the log; an id with no matching log entry yields null
            // and leaves the clip unchanged.
            AddTransitionContent tran = data.Logs._transitions.FirstOrDefault(a => { return a.ID == clip.TransitionId; });
            if (tran == null)
            {
                return null;
            }

            // The delete payload uses the clip's own track id, not a track stored on the
            // transition.
            DeleteTransitionContent deleteTran = new DeleteTransitionContent() { TransitionID = clip.TransitionId, TrackID = clip.TrackID };
            JsonActionBase action = new JsonActionBase(MovieCommand.DelTransition, deleteTran);

            // Clearing the id and removing the log entry happen here, before the caller applies
            // the action, so a second call for the same clip returns null.
            clip.TransitionId = string.Empty;
            data.Logs._transitions.Remove(tran);

            return action;
        }

        //更新特效的入出点和转场的入出点
        public static List<IAction> GetUpdateEffectAction(int startIndex, int endIndex, IOperatorData data)
        {
            List<IAction> actions = new List<IAction>();

            // endIndex is clamped to the last clip, but startIndex is not checked; a negative
            // value makes _videos[i] throw.
            int count = data.Logs._videos.Count;
            if (endIndex > count - 1)
            {
                endIndex = count - 1;
            }

            //更新所有过滤器和转场
            for (int i = startIndex; i <= endIndex; i++)
            {
                AddClipContent clip = data.Logs._videos[i];

                // Only clips that carry effects need re-timing.
                if (clip.EffectIds == null || clip.EffectIds.Count == 0)
                {
                    continue;
                }

                //获取在轨道里面的位置
                Tuple<int, int> inout = GetInOutInTrack(clip, data.Logs._videos);
                // Null here means the clip could not be located in _videos, so its effects are
                // left as they are.
                if (inout == null)
                {
                    continue;
                }

                // The lock is taken on the clip's EffectIds list, so it only excludes other code
                // that locks the same list instance.
                lock (clip.EffectIds)
                {
                    // Each return inside this lambda only skips the current effect, not the rest
                    // of the clip or the loop.
                    clip.EffectIds.ForEach(e =>
                    {
                        // Effects are matched to log filters by ID, and the log's filter object is
                        // the one updated and sent.
                        AddFilterContent filter = data.Logs._filters.FirstOrDefault(a => { return a.ID == e.ID; });
                        if (filter == null)
                        {
                            return;
                        }

                        // Text filters and Title filters whose TextType differs from the empty
                        // string follow the clip's track span. A Title with a null TextType also
                        // passes this test.
                        if (filter.RawModel._Type == MaterialType.Text || (filter.RawModel._Type == MaterialType.Title && filter.RawModel.TextType != string.Empty))
                        {
                            // When the span is unchanged, no UpDateFilter action is emitted, which
                            // keeps the list short when only later clips moved.
                            if (inout.Item1.ToString() == filter.In && inout.Item2.ToString() == filter.Out)
                            {
                                return;
                            }

                            // Both the numeric times and the string In/Out are kept in step with
                            // the track span.
                            filter.BeginTime = inout.Item1;
                            filter.EndTime = inout.Item2;
                            filter.In = inout.Item1.ToString();
                            filter.Out = inout.Item2.ToString();

                            JsonActionBase action = new JsonActionBase(MovieCommand.UpDateFilter, filter);
                            actions.Add(action);
                        }
                        else if (filter.RawModel._Type == MaterialType.Background)
                        {
                            // Background effects are expected to be AnimationModel instances,
                            // which carry a companion clip and a composite transition. Any other
                            // object is skipped.
                            AnimationModel ani = filter as AnimationModel;
                            if (ani == null)
                            {
                                return;
                            }

                            // The length has no +1, so the companion clip's range 0..length covers
                            // the same number of frames as the source clip. Example: In=10 and
                            // Out=59 gives length 49, so the range is 0..49, which is 50 frames.
                            int length = int.Parse(clip.Out) - int.Parse(clip.In);

                            MaterialModel m = ani.ClipContent.RawModel;

                            //生成切片
                            AddClipContent blackClip = new AlertClip()
                            {
                                ID = ani.ClipContent.ID,
                                BlankLength = inout.Item1.ToString(),
                                In = "0",
                                Out = length.ToString(),
                                Index = -1,
                                IndexOld = -1,
                                MltService = "avformat",
                                Resource = m.PreviewPath,
                                Title = m.DisplayName,
                                Type = ClipType.Image.ToString(),
                                TrackID = "Track1",
                                RawModel = m
                            };

                            // BlankLength is set to the clip's start frame on the track. It is
                            // written back to the stored companion clip so the log matches the
                            // AlertClip payload.
                            ani.ClipContent.BlankLength = blackClip.BlankLength;

                            // The companion clip is re-sent with AlertClip rather than deleted and
                            // re-added, and it keeps the same ID.
                            JsonActionBase ba = new JsonActionBase(MovieCommand.AlertClip, blackClip);
                            actions.Add(ba);

                            //生成转场
                            AddTransitionContent tran = new AddTransitionContent()
                            {
                                ID = ani.TransitionContent.ID,
                                In = inout.Item1.ToString(),
                                Out = inout.Item2.ToString(),
                                TrackID_A = clip.TrackID,
                                TrackID_B = ani.ClipContent.TrackID,
                                TrackType = TransitionCategory.Composite,
                                Title = "composite",
                            };

                            // The stored transition takes the new span so later deletes and
                            // updates use current values.
                            ani.TransitionContent.In = tran.In;
                            ani.TransitionContent.Out = tran.Out;

                            // The composite transition is sent again with AddTransition under its
                            // existing ID, spanning the clip's track range on both tracks.
                            JsonActionBase t = new JsonActionBase(MovieCommand.AddTransition, tran);

                            actions.Add(t);

                        }
                        else if (filter.RawModel._Type == MaterialType.Subtitles)
                        {
                            // Subtitles have no "unchanged" check, so an UpDateFilter action is
                            // emitted for every subtitle in range.
                            filter.BeginTime = inout.Item1;
                            filter.EndTime = inout.Item2;
                            filter.In = inout.Item1.ToString();
                            filter.Out = inout.Item2.ToString();

                            JsonActionBase action = new JsonActionBase(MovieCommand.UpDateFilter, filter);
                            actions.Add(action);
                        }
                    });
                }
            }

            // Null instead of an empty list tells callers that nothing changed.
            if (actions.Count == 0)
            {
                return null;
            }

            return actions;

        }


        //更新媒体文件特效的入出点和转场的入出点
        public static List<IAction> GetMediaUpdateEffectAction(int startIndex, int endIndex, IOperatorData data)
        {
            List<IAction> actions = new List<IAction>();

            // Same clamping as GetUpdateEffectAction; startIndex is used unchecked.
            int count = data.Logs._videos.Count;
            if (endIndex > count - 1)
            {
                endIndex = count - 1;
            }

            //更新所有过滤器和转场
            for (int i = startIndex; i <= endIndex; i++)
            {
                AddClipContent clip = data.Logs._videos[i];

                // Unlike GetUpdateEffectAction, a clip without effects is not skipped entirely,
                // because the attribute filters below are still collected for it.
                if (clip.EffectIds != null && clip.EffectIds.Count > 0)
                {
                    Tuple<int, int> inout = GetInOutInTrack(clip, data.Logs._videos);
                    if (inout == null)
                    {
                        continue;
                    }

                    lock (clip.EffectIds)
                    {
                        clip.EffectIds.ForEach(e =>
                        {
                            AddFilterContent filter = data.Logs._filters.FirstOrDefault(a => { return a.ID == e.ID; });
                            if (filter == null)
                            {
                                return;
                            }

                            // Only Titles with a non-null, non-empty TextType are re-timed here,
                            // and only when their span actually moved.
                            if (filter.RawModel._Type == MaterialType.Title && !string.IsNullOrEmpty(filter.RawModel.TextType))
                            {
                                if (inout.Item1.ToString() == filter.In && inout.Item2.ToString() == filter.Out)
                                {
                                    return;
                                }

                                filter.BeginTime = inout.Item1;
                                filter.EndTime = inout.Item2;
                                filter.In = inout.Item1.ToString();
                                filter.Out = inout.Item2.ToString();

                                JsonActionBase act = new JsonActionBase(MovieCommand.UpDateFilter, filter);
                                actions.Add(act);
                            }
                            else if (filter.RawModel._Type == MaterialType.Text || filter.RawModel._Type == MaterialType.Logo)
                            {
                                // Text and Logo take the track span for their times, but their
                                // In/Out strings are set to the clip's own source In/Out, not to
                                // the track positions.
                                filter.BeginTime = inout.Item1;
                                filter.EndTime = inout.Item2;

                                filter.In = clip.In;
                                filter.Out = clip.Out;

                                // copy keeps the old filter index. If that was -1, the delete is
                                // sent with -1; otherwise it is sent with the clip's index.
                                // Example: old 3, clip 5 gives a delete at 5, and old -1 gives a
                                // delete at -1.
                                int copy = filter.Index;

                                filter.Index = clip.Index;
                                if (copy != -1)
                                {
                                    copy = filter.Index;
                                }

                                //删除
                                DeleteFilterContent delete = new DeleteFilterContent() { TrackID = filter.TrackID, FilterID = filter.ID, Index = copy };
                                JsonActionBase act = new JsonActionBase(MovieCommand.DelFilter, delete);

                                //添加
                                JsonActionBase updatefilter = new JsonActionBase(MovieCommand.AddFilter, filter);

                                // The delete is queued before the add, so the filter is replaced
                                // rather than duplicated at its new index.
                                actions.Add(act);
                                actions.Add(updatefilter);
                            }
                            else if (filter.RawModel._Type == MaterialType.Title && filter.RawModel.TextType == string.Empty)
                            {
                                // A Title with an empty TextType is left alone. A Title with a
                                // null TextType matches neither Title branch and falls through to
                                // the later checks.
                                return;
                            }
                            else if (filter.RawModel._Type == MaterialType.Background)
                            {
                                AnimationModel ani = filter as AnimationModel;
                                if (ani == null)
                                {
                                    return;
                                }

                                // This is the same background rebuild as in GetUpdateEffectAction:
                                // the companion clip has the clip's frame count and starts at the
                                // clip's track position.
                                int length = int.Parse(clip.Out) - int.Parse(clip.In);

                                MaterialModel m = ani.ClipContent.RawModel;

                                //生成切片
                                AddClipContent blackClip = new AlertClip()
                                {
                                    ID = ani.ClipContent.ID,
                                    BlankLength = inout.Item1.ToString(),
                                    In = "0",
                                    Out = length.ToString(),
                                    Index = -1,
                                    IndexOld = -1,
                                    MltService = "avformat",
                                    Resource = m.PreviewPath,
                                    Title = m.DisplayName,
                                    Type = ClipType.Image.ToString(),
                                    TrackID = "Track1",
                                    RawModel = m
                                };

                                // The log copy of the companion clip is kept in sync with the
                                // AlertClip payload.
                                ani.ClipContent.BlankLength = blackClip.BlankLength;

                                JsonActionBase ba = new JsonActionBase(MovieCommand.AlertClip, blackClip);
                                actions.Add(ba);

                                //生成转场
                                AddTransitionContent tran = new AddTransitionContent()
                                {
                                    ID = ani.TransitionContent.ID,
                                    In = inout.Item1.ToString(),
                                    Out = inout.Item2.ToString(),
                                    TrackID_A = clip.TrackID,
                                    TrackID_B = ani.ClipContent.TrackID,
                                    TrackType = TransitionCategory.Composite,
                                    Title = "composite",
                                };

                                // The stored transition is updated so it matches the re-sent
                                // AddTransition.
                                ani.TransitionContent.In = tran.In;
                                ani.TransitionContent.Out = tran.Out;

                                JsonActionBase t = new JsonActionBase(MovieCommand.AddTransition, tran);

                                actions.Add(t);

                            }
                            else if (filter.RawModel._Type == MaterialType.Subtitles)
                            {
                                // Subtitles are always re-timed to the track span, with no
                                // unchanged check.
                                filter.BeginTime = inout.Item1;
                                filter.EndTime = inout.Item2;
                                filter.In = inout.Item1.ToString();
                                filter.Out = inout.Item2.ToString();

                                JsonActionBase act = new JsonActionBase(MovieCommand.UpDateFilter, filter);
                                actions.Add(act);
                            }
                            else if (e.Title == "volume")
                            {

                                // Volume is recognised by the effect's Title, not its material
                                // type. Only the In/Out strings change, and BeginTime/EndTime are
                                // left as they were.
                                filter.In = inout.Item1.ToString();
                                filter.Out = inout.Item2.ToString();

                                JsonActionBase act = new JsonActionBase(MovieCommand.UpDateFilter, filter);
                                actions.Add(act);
                            }
                        });
                    }
                }

                // Attribute filters (rotate, flip, colour, LUT) are gathered for every clip in
                // range, whether or not it has effects.
                List<IAction> actions2 = GetAttributeFilterAction(clip);

                if (actions2 != null && actions2.Count > 0)
                {
                    actions.AddRange(actions2);
                }
            }

            //更新转场缓存
            UpdateCacheTransition(startIndex, endIndex, data);

            // An empty result becomes null, matching GetUpdateEffectAction; the transition cache
            // above is still updated in that case.
            if (actions.Count == 0)
            {
                return null;
            }

            return actions;

        }


        //更新转场缓存信息
        public static void UpdateCacheTransition(int startIndex, int endIndex, IOperatorData data)
        {
            // Re-derives the cached Index_A/Index_B of each transition from the current index of
            // the clips it joins, over the given range of _videos.
            TrackTransitions _transitions = data.Logs._transitions;
            // A range where startIndex equals endIndex is skipped, so a one-clip range does not
            // refresh any indices. endIndex is not clamped here and must already be within
            // _videos.
            if (_transitions == null || _transitions.Count == 0 || startIndex == endIndex)
            {
                return;
            }

            // Every transition is checked against every clip in range, and a later match in the
            // range overwrites an earlier one.
            foreach (AddTransitionContent transition in _transitions)
            {
                for (int i = startIndex; i <= endIndex; i++)
                {
                    AddClipContent clip = data.Logs._videos[i];
                    if (clip != null)
                    {
                        // The two sides are assumed to be adjacent. Example: the A clip at index 4
                        // gives Index_A = 4 and Index_B = 5.
                        if (clip.ID == transition.ClipAID)
                        {
                            transition.Index_A = clip.Index;
                            transition.Index_B = transition.Index_A + 1;
                        }
                        else if (clip.ID == transition.ClipBID)
                        {
                            // From the B side the A index is derived as one less. Example: the B
                            // clip at 7 gives Index_A = 6.
                            transition.Index_B = clip.Index;
                            transition.Index_A = transition.Index_B - 1;
                        }
                    }
                }
            }

        }

        //获取几何特效
        private static List<IAction> GetAttributeFilterAction(AddClipContent clipContent)
        {
            // Always returns a list, possibly empty, and never null, so callers only check Count.
            List<IAction> actions = new List<IAction>();

            if (clipContent != null && clipContent.AttributeInfo != null)
            {
                AddFilterContent rotate = clipContent.AttributeInfo.FilterRotate;

                // isUpdate is true when the original and current states compare equal. That value
                // decides the rotate update and, inverted, whether flips are sent.
                bool isUpdate = Equals(clipContent.AttributeInfo.OriginalState, (clipContent.AttributeInfo.CurrentState));

                List<IAction> rotateActions = GetSignleAttributeFilterAction(rotate, clipContent.Index, isUpdate);
                if (rotateActions != null && rotateActions.Count > 0)
                {
                    actions.AddRange(rotateActions);
                }

                // Flip filters are sent only when the states differ, and then unconditionally,
                // because true is passed as isUpdate.
                if (!isUpdate)
                {
                    List<IAction> flipHActions = GetSignleAttributeFilterAction(clipContent.AttributeInfo.FilterFlipH, clipContent.Index, true);
                    if (flipHActions != null && flipHActions.Count > 0)
                    {
                        actions.AddRange(flipHActions);
                    }
                    List<IAction> flipVActions = GetSignleAttributeFilterAction(clipContent.AttributeInfo.FilterFlipV, clipContent.Index, true);
                    if (flipVActions != null && flipVActions.Count > 0)
                    {
                        actions.AddRange(flipVActions);
                    }
                }

                AddFilterContent bsc = clipContent.AttributeInfo.FilterBsc;

                // Colour is sent only when it is off its neutral values: contrast 1, saturation 1
                // and brightness 0.
                isUpdate = clipContent.AttributeInfo.Contrast != 1 || clipContent.AttributeInfo.Saturation != 1 || clipContent.AttributeInfo.Brightness != 0;

                List<IAction> bscActions = GetSignleAttributeFilterAction(bsc, clipContent.Index, isUpdate);
                if (bscActions != null && bscActions.Count > 0)
                {
                    actions.AddRange(bscActions);
                }

                AddFilterContent lutFilter = clipContent.AttributeInfo.LutFilter;

                // Any LUT name other than "None", including null, counts as active.
                isUpdate = !string.Equals(clipContent.AttributeInfo.LUT3D, "None");

                List<IAction> lutActions = GetSignleAttributeFilterAction(lutFilter, clipContent.Index, isUpdate);
                if (lutActions != null && lutActions.Count > 0)
                {
                    actions.AddRange(lutActions);
                }
            }

            return actions;
        }

        //返回是否相等
        private static bool Equals(List<MyPoint> source, List<MyPoint> target)
        {
            // If either list is null the result is false, so two null lists are not treated as
            // equal.
            if (source == null || target == null)
            {
                return false;
            }

            // A difference in length makes the lists unequal without comparing any elements.
            if (source.Count != target.Count)
            {
                return false;
            }

            for (int i = 0; i < source.Count; i++)
            {
                // Elements are compared pairwise in order using MyPoint.Equals.
                if (!source[i].Equals(target[i]))
                {
                    return false;
                }
            }

            return true;
        }


        //获取单个特效
        private static List<IAction> GetSignleAttributeFilterAction(AddFilterContent filterContent, int index, bool isUpdate)
        {
            List<IAction> actions = new List<IAction>();

            // A null filter or a false flag gives an empty list.
            if (filterContent != null && isUpdate)
            {
                // The filter's Index is overwritten with the clip's index before it is sent, so
                // the stored filter is changed as well.
                filterContent.Index = index;
                JsonActionBase action = new JsonActionBase(MovieCommand.UpDateFilter, filterContent);
                actions.Add(action);
            }

            return actions;
        }


        //获取删除过滤器
        public static List<IAction> GetDelFilterAction(string id, IOperatorData data)
        {
            AddFilterContent find = null;

            // The lock only covers the lookup; the removal from _filters further down happens
            // outside it.
            lock (data.Logs._filters)
            {
                find = data.Logs._filters.FirstOrDefault(a => { return a.ID == id; });
            }

            if (find == null)
            {
                // An unknown id gives null and changes nothing.
                return null;
            }

            List<IAction> actions = new List<IAction>();

            AnimationModel ani = find as AnimationModel;

            //删除动画关联
            if (ani != null && ani.ClipContent != null && ani.TransitionContent != null && ani.TransitionContent != null)
            {
                // An animation filter is represented by a companion clip and a composite
                // transition, so those two are deleted instead of a filter.
                DeleteClipContent clipDelete = new DeleteClipContent()
                {
                    Index = ani.ClipContent.Index,
                    TrackID = ani.ClipContent.TrackID,
                    ClipID = ani.ClipContent.ID,
                };

                JsonActionBase clipDeleteAction = new JsonActionBase(MovieCommand.DelClip, clipDelete);
                actions.Add(clipDeleteAction);

                // The transition delete uses the animation filter's own TrackID, not the companion
                // clip's track.
                DeleteTransitionContent tranDelete = new DeleteTransitionContent()
                {
                    TransitionID = ani.TransitionContent.ID,
                    TrackID = ani.TrackID,
                    TrackType = TransitionCategory.Composite,
                };

                JsonActionBase tranDeleteAction = new JsonActionBase(MovieCommand.DelTransition, tranDelete);
                actions.Add(tranDeleteAction);
            }
            else
            {
                // Ordinary filters are deleted by track, index and id.
                DeleteFilterContent deleteFilter = new DeleteFilterContent() { TrackID = find.TrackID, Index = find.Index, FilterID = find.ID };
                JsonActionBase deleteaction = new JsonActionBase(MovieCommand.DelFilter, deleteFilter);

                actions.Add(deleteaction);
            }
            // The filter leaves the log whichever delete path was taken.
            data.Logs._filters.Remove(find);

            // Only the first clip that holds this filter has it detached; the filter is matched by
            // reference through Contains.
            AddClipContent clip = data.Logs._videos.FirstOrDefault(a => { return a.EffectIds != null && a.EffectIds.Contains(find); });

            if (clip != null)
            {
                clip.EffectIds.Remove(find);
            }

            return actions;
        }


        /// <summary>
        /// Deletes several filters in order and merges their actions; ids that are not found
        /// contribute nothing.
        /// </summary>
        public static List<IAction> GetDelFilterActions(List<string> filterIDs, IOperatorData data)
        {
            // A null or empty id list gives null.
            if (filterIDs == null || filterIDs.Count == 0)
            {
                return null;
            }

            List<IAction> actions = new List<IAction>();

            for (int i = 0; i < filterIDs.Count; i++)
            {
                List<IAction> actions1 = GetDelFilterAction(filterIDs[i], data);
                if (actions1 != null)
                {
                    actions.AddRange(actions1);
                }
            }

            // Null when none of the ids matched, matching the single-id method's null for "nothing
            // to do".
            if (actions.Count == 0)
            {
                return null;
            }

            return actions;
        }


        //获取插入切片
        public static List<IAction> GetInsertClipAction(int index, MaterialModel data, IOperatorData allData)
        {
            List<IAction> actions = new List<IAction>();

            // The clip that will sit just before the new one.
            int preIndex = index - 1;

            //如果前面有切片
            if (preIndex >= 0 && preIndex < allData.Logs._videos.Count)
            {
                // That clip's transition pointed at the clip that now moves up one place, so it is
                // removed first and its delete action leads the list.
                IAction lastTran = GetDelTranAction(allData.Logs._videos[preIndex], allData);

                if (lastTran != null)
                {
                    actions.Add(lastTran);
                }
            }

            //如果是多媒体
            string mltService = data.Category == MediaType.Pictures ? "freeimage" : "avformat";

            // Out is the inclusive last frame. Example: FpsLength 250 gives Out = "249". Type is
            // always Image here, whatever the media category.
            AddClipContent clip = new AddClipContent
            {
                In = data.In.ToString(),
                Out = (data.FpsLength - 1).ToString(),
                Index = index,
                MltService = mltService,
                Resource = data.PreviewPath,
                Title = data.DisplayName,
                Type = ClipType.Image.ToString(),
                TrackID = "Track0",
                RawModel = data
            };
            // Insert accepts index values up to Count; every later clip shifts up by one, which is
            // why effects are re-timed from index onward.
            allData.Logs._videos.Insert(index, clip);
            JsonActionBase action = new JsonActionBase(MovieCommand.AddVideo, clip);
            actions.Add(action);
            // The end index is clamped inside GetUpdateEffectAction; a null result is simply not
            // added.
            List<IAction> actions1 = GetUpdateEffectAction(index, allData.Logs._videos.Count - 1, allData);
            if (actions1 != null)
            {
                actions.AddRange(actions1);
            }
            return actions;
        }

        /// <summary>
        /// 获取素材在不加速下对应的入点、出点
        /// </summary>
        /// <param name="speed">速度值</param>
        /// <param name="clipIn">视频入点</param>
        /// <param name="clipOut">视频出点</param>
        /// <param name="srcClipIn">在速度值=1下对应的入点</param>
        /// <param name="srcClipOut">在速度值=1下对应的出点</param>
        public static void GetWithoutSpeed(double speed, int clipIn, int clipOut, out int srcClipIn, out int srcClipOut)
        {
            // Converts a speed-applied range back to speed-1 frames. Example: speed 2 with 10..19
            // gives length 20 and newIn 19, so the result is 19..38.
            double length = (clipOut - clipIn + 1) * speed;
            double newIn = 0;
            // Frame 0 stays 0; other in-points are offset from frame 1 so the formula inverts
            // GetApplySpeed.
            if (clipIn > 0)
            {
                newIn = (clipIn - 1) * speed + 1;
            }
            // The casts truncate toward zero, so fractional results round down for positive
            // values.
            srcClipIn = (int)newIn;
            srcClipOut = (int)(newIn + length - 1);
        }

        /// <summary>
        /// 获取应用速度后的入点、出点
        /// </summary>
        /// <param name="speed">速度值</param>
        /// <param name="srcClipIn">在速度值=1下对应的入点</param>
        /// <param name="srcClipOut">在速度值=1下对应的出点</param>
        /// <param name="speedClipIn">应用速度后的视频入点</param>
        /// <param name="speedClipOut">应用速度后的视频出点</param>
        public static void GetApplySpeed(double speed, int srcClipIn, int srcClipOut, out int speedClipIn, out int speedClipOut)
        {
            // The inverse of GetWithoutSpeed. Example: speed 2 with 19..38 gives oldIn 9 and
            // in-point 10, then length 10, so the result is 10..19.
            speedClipIn = 0;
            if (srcClipIn > 0)
            {
                int oldIn = (int)((srcClipIn - 1) / speed);
                speedClipIn = oldIn + 1;
            }
            // The length is computed over the inclusive source range, and the out-point is derived
            // from the in-point so the frame count is preserved.
            double length = (srcClipOut - srcClipIn + 1) / speed;
            speedClipOut = speedClipIn + (int)length - 1;
        }



        /// <summary>
        /// 应用速度后要插入的最小关键帧数
        /// </summary>
        /// <param name="speed">速度值</param>
        /// <param name="srcMinFPS">源最小关键帧数</param>
        /// <returns></returns>
        public static int GetApplySpeedMinFPS(double speed, int srcMinFPS)
        {
            // Floor of srcMinFPS/speed, never below srcMinFPS. Example: source 10 gives 20 at
            // speed 0.5, but at speed 2 it gives 5, which is raised to 10.
            int minFPS = (int)Math.Floor(srcMinFPS / speed);
            if (minFPS < srcMinFPS)
            {
                minFPS = srcMinFPS;
            }
            return minFPS;
        }


        /// <summary>
        /// Reads the speed prefix before the first ':' of a resource string such as the one built
        /// by the second GetInsertClipAction. Example: "-2:a.mp4" gives 2.
        /// </summary>
        public static double GetSpeed(string resource)
        {
            double speed = 1d;

            // Split always yields at least one element; a null resource throws here.
            string[] strs = resource.Split(':');
            double val = 0;
            // When the prefix does not parse, as with a plain path, the speed stays 1. Parsing
            // uses the current culture.
            if (strs.Length > 0 && double.TryParse(strs[0], out val))
            {
                if (val != 1)
                {
                    // The sign marks reverse playback, so only the magnitude is returned; "-1:..."
                    // gives 1.
                    speed = Math.Abs(val);
                }
            }

            return speed;
        }

        //插入切片
        public static List<IAction> GetInsertClipAction(int index, MaterialModel data, double speed, bool isReverse, bool isCloseAudio, IOperatorData allData)
        {
            List<IAction> actions = new List<IAction>();

            // The same preceding-transition removal as the other insert overloads.
            int preIndex = index - 1;

            //如果前面有切片
            if (preIndex >= 0 && preIndex < allData.Logs._videos.Count)
            {
                IAction lastTran = GetDelTranAction(allData.Logs._videos[preIndex], allData);

                if (lastTran != null)
                {
                    actions.Add(lastTran);
                }
            }

            //如果是多媒体
            string resource = data.PreviewPath;
            // Pictures use freeimage and everything else uses avformat, unless the speed or tif
            // rules below replace it.
            string mltService = data.Category == MediaType.Pictures ? "freeimage" : "avformat";

            string sp = string.Empty;
            string reverse = string.Empty;

            //如果速度不为0 且不等于1
            if (speed != 0 && speed != 1)
            {
                // Speed 0 and speed 1 both mean no speed change. Formatting uses the current
                // culture, the same as GetSpeed's parse.
                sp = string.Format("{0}", speed);
            }

            //如果速度反转
            if (isReverse)
            {
                // Reverse at normal speed still needs a timewarp prefix, so the speed defaults to
                // "1". Example: reverse at speed 1 gives "-1:path".
                reverse = "-";
                if (string.IsNullOrEmpty(sp))
                {
                    sp = "1";
                }
            }

            //如果速度相关属性不为空，使用变速服务
            if (!string.IsNullOrEmpty(sp))
            {
                // The timewarp resource takes the form [-]speed:path. Example: speed 2 with no
                // reverse gives "2:path".
                mltService = "timewarp";
                resource = reverse + sp + ":" + resource;
            }

            //如果是tif
            if (data.FileFormat?.ToLower() == ".tif")
            {
                // A .tif file switches the service to loader even when a timewarp prefix has
                // already been added to the resource.
                mltService = "loader";
            }

            int srcClipIn;
            int srcClipOut;

            // In and Out are converted to speed-applied frames. A speed of 0 is treated as 1,
            // meaning no speed change.
            ClipHelper.GetApplySpeed(speed == 0 ? 1 : speed, data.In, data.FpsLength - 1, out srcClipIn, out srcClipOut);

            // With isCloseAudio the clip type becomes Blank instead of Image; In/Out are the
            // speed-applied frames computed above.
            AddClipContent clip = new AddClipContent
            {
                In = srcClipIn.ToString(),
                Out = srcClipOut.ToString(),
                Index = index,
                MltService = mltService,
                Resource = resource,
                Title = data.DisplayName,
                Type = isCloseAudio ? ClipType.Blank.ToString() : ClipType.Image.ToString(),
                TrackID = "Track0",
                RawModel = data
            };

            // Inserting shifts later clips, so effects are re-timed from the insertion index to
            // the end.
            allData.Logs._videos.Insert(index, clip);
            JsonActionBase action = new JsonActionBase(MovieCommand.AddVideo, clip);
            actions.Add(action);
            List<IAction> actions1 = GetUpdateEffectAction(index, allData.Logs._videos.Count - 1, allData);
            if (actions1 != null)
            {
                actions.AddRange(actions1);
            }
            return actions;
        }


        //在指定位置插入切片
        public static List<IAction> GetInsertClipAction(int index, AddClipContent clipContent, IOperatorData allData)
        {
            // This overload inserts a clip the caller has already built; its Index, TrackID and
            // other fields are used exactly as given.
            List<IAction> actions = new List<IAction>();

            int preIndex = index - 1;

            //如果前面有切片
            if (preIndex >= 0 && preIndex < allData.Logs._videos.Count)
            {
                // Like the other overloads, the previous clip's transition is removed before the
                // insert.
                IAction lastTran = GetDelTranAction(allData.Logs._videos[preIndex], allData);

                if (lastTran != null)
                {
                    actions.Add(lastTran);
                }
            }

            // The caller's object itself goes into the log, so later edits to the log entry also
            // change the caller's instance.
            allData.Logs._videos.Insert(index, clipContent);
            JsonActionBase action = new JsonActionBase(MovieCommand.AddVideo, clipContent);
            actions.Add(action);
            // Effects from the insertion point onward are re-timed because their track positions
            // moved.
            List<IAction> actions1 = GetUpdateEffectAction(index, allData.Logs._videos.Count - 1, allData);
            if (actions1 != null)
            {
                actions.AddRange(actions1);
            }
            return actions;
        }
    }
}
