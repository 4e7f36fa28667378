/*
 * Turns timeline actions into requests for the bridge's Entry.Instance.CallApi. Each request
 * carries a dotted Path ("Project.*", "Preview.*", "ModulesStatus.*") and a request entity as
 * Data. Most editing calls run Pause first, so the main preview stops before the project changes.
 * BatchAddMaterial splits one mixed material list by type through the Pack helpers; each returns
 * null when its type is absent, and otherwise picks an index or start time from the media panel,
 * text panels, selection or play line. Query methods cast the response Data straight to the
 * expected type.
 */
using SelneTro.Bridge;
using SelneTro.Common;
using SelneTro.Infrastructure.Helpers;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.Crop;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.PropertyEditModel;
using SelneTro.Models.Model.RatioModel;
using SelneTro.Models.OperationFlow;
using SelneTro.StoryTimeline.Notifier.Text;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Interface;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.Unitity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SelneTro.StoryTimeline.TimeLine.EnumType;

namespace SelneTro.StoryTimeline
{
    //StoryTimeline与Publisher传递消息用
    internal class ApiClient
    {
        #region ProjectMsg 工程文件操作消息
        /// <summary>
        /// Registers a callback for project operation events. The wrapper handed to the bridge
        /// always runs projectOperEvent on the WPF UI dispatcher thread, so the callback can touch
        /// controls directly.
        /// </summary>
        public static void SetProjectOperEvent(Action<ProjectOperEntity> projectOperEvent)
        {
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Project.SetProjectOperEvent",
                Data = new ProjectOperEventEntity()
                {
                    OnProjectOperEvent = (status) =>
                    {
                        // CheckAccess is true when the event already arrives on the UI thread; the
                        // callback then runs inline, with no dispatcher round trip.
                        if (Application.Current.Dispatcher.CheckAccess())
                        {
                            projectOperEvent(status);
                        }
                        else
                        {
                            // Dispatcher.Invoke is synchronous, so the raising thread blocks until
                            // the callback has finished on the UI thread.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                projectOperEvent(status);
                            });
                        }
                    }
                }
            });
        }
        #endregion

        #region PreviewUIMsg 预览区消息
        /// <summary>
        /// 工程总时长
        /// </summary>
        public static int GetProjectTotalTime()
        {
            // Data is unboxed straight to int. A boxed value of another type throws
            // InvalidCastException, and a null Data throws NullReferenceException.
            var obj = Entry.Instance.CallApi(new RequestEntity { Path = "Project.GetProjectTotalTime" }).Data;
            return (int)obj;
        }

        /// <summary>
        /// 控制播放位置 - 消息启动
        /// </summary>
        public static void Seek(int frame, string source = "TimeLinePlayItem")
        {
            // source labels who asked for the seek and defaults to "TimeLinePlayItem"; frame is
            // passed through unchanged.
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Preview.SeekMainPreview",
                Data = new PreviewSeekRequestEntity
                {
                    Source = source,
                    Frame = frame
                }
            });
        }

        /// <summary>
        /// 主预览暂停播放
        /// </summary>
        public static void Pause(bool notifyStatus = true, Action execFinish = null)
        {
            // execFinish travels as ExecFinish inside the request. AddEmptyTrack and
            // DeleteEmptyTrack put their own request in it instead of sending that request after
            // Pause returns.
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Preview.PauseMainPreview",
                Data = new PauseRequestEntity
                {
                    NotifyStatus = notifyStatus,
                    ExecFinish = execFinish
                }
            });
        }

        /// <summary>
        /// 磁头按下，主预览通知
        /// </summary>
        public static void DragStartMainPreview()
        {
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Preview.DragStartMainPreview"
            });
        }

        /// <summary>
        /// 主预览播放
        /// </summary>
        public static void Play()
        {
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Preview.PlayMainPreview"
            });
        }

        /// <summary>
        /// 主预览查询播放状态
        /// </summary>
        public static PlayStatus GetPlayStatus()
        {
            // Same direct unboxing as GetProjectTotalTime; Data must be a boxed PlayStatus.
            var obj = Entry.Instance.CallApi(new RequestEntity { Path = "Preview.MainPreviewStatus" }).Data;
            return (PlayStatus)obj;
        }
        #endregion

        #region MaterialMsg 添加媒体/音频/文本/转场/动效/特效
        /// <summary>
        /// 批量素材文件添加
        /// mediaIndex   媒体轨序号（右键添加到上下媒体中间）
        /// beginTime    起始时间（右键添加到上下媒体中间 传-1, 添加到播放线的时间）
        /// trackLevel   文本动画轨的序号或-2 （-2表示新建，null表示不传）
        /// audioIndex   音频的轨序号
        /// </summary>
        public static void BatchAddMaterial(TimeLinePanel timeLinePanel, List<MaterialModel> lstMaterial,
            int? mediaIndex = null, int? beginTime = null, int? trackLevel = null, int? audioIndex = null, int? transIndex = null)
        {
            // Pauses before any index is computed, so the play line position read by the audio,
            // text and animation packers cannot move while the request is built.
            Pause();

            // One media panel lookup is shared by the media, effect, motion and transition
            // packers, so they all read the same children and selection.
            MediaPanel mediaPanel = timeLinePanel.GetMediaPanel();
            // Every Pack helper returns null when lstMaterial holds nothing of its type. An
            // image-only list, for example, sends Media filled and the other six fields null.
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Project.MaterialAddFromMaterial",
                Data = new BatchMaterialAddEntity()
                {
                    Media = PackMedia(mediaPanel, lstMaterial, mediaIndex),
                    Audio = PackAudio(timeLinePanel, lstMaterial, audioIndex, beginTime),
                    Effect = PackEffect(mediaPanel, lstMaterial, mediaIndex),
                    Motion = PackMotion(mediaPanel, lstMaterial, mediaIndex),
                    Animation = PackAnimation(timeLinePanel, lstMaterial, beginTime, trackLevel),
                    Text = PackText(timeLinePanel, lstMaterial, beginTime, trackLevel),
                    Trans = PackTrans(mediaPanel, lstMaterial, mediaIndex, transIndex),
                }
            });
        }

        /// <summary>
        /// Media covers items typed Media and any item with a non-empty TextType. Index comes from
        /// the caller or from the selection. TitleIndex is worked out separately, so the two can
        /// differ when mediaIndex is null.
        /// </summary>
        private static BatchMediaAddEntity PackMedia(MediaPanel mediaPanel, List<MaterialModel> lstMaterial, int? mediaIndex = null)
        {
            // 分离数据
            var materials = lstMaterial.Where(data =>
                data._Type == MaterialType.Media ||
                !string.IsNullOrEmpty(data.TextType)).ToList();
            // No matching material means no media part in the batch request.
            if (materials.Count == 0) return null;

            int index = 0;
            // An explicit mediaIndex is used as is, and GetTitleCerditsAddIndex returns the same
            // value, so Index and TitleIndex are then equal.
            if (mediaIndex != null)
            {
                index = (int)mediaIndex;
            }
            else
            {
                // Without mediaIndex, a selected clip that holds content gives the clip number
                // after it. A selected clip at child 4 gives 3 here, while the title index below
                // gives 2.
                index = GetMediaAddIndex(mediaPanel);
            }
            // 获取添加位置
            int titleCreditsIndex = GetTitleCerditsAddIndex(mediaPanel, mediaIndex);

            return new BatchMediaAddEntity
            {
                Materials = materials,
                Index = index,
                TitleIndex = titleCreditsIndex
            };
        }

        /// <summary>
        /// Audio starts at the play line, or at beginTime when given. It goes on the audio index
        /// passed in, or after the last video panel child.
        /// </summary>
        private static BatchAudioAddEntity PackAudio(TimeLinePanel timeLinePanel,
            List<MaterialModel> lstMaterial, int? index, int? beginTime = null)
        {
            // 分离数据
            var materials = lstMaterial.Where(data =>
               data._Type == MaterialType.Audio).ToList();
            if (materials.Count == 0) return null;

            // StartTime is truncated by the int cast, so a play line at 120.9 gives 120.
            int startTime = (int)timeLinePanel.GetPlayLine().StartTime;
            if (beginTime != null)
            {
                startTime = (int)beginTime;
            }

            // A start exactly at the timeline's maximum time is moved one unit later. With a
            // maximum of 500, a start of 500 becomes 501. A start of 0 on an empty timeline is
            // left unchanged.
            if (startTime == timeLinePanel.GetMaxTime() && startTime != 0)
            {
                startTime += 1;
            }
            // 音频序号
            int audioIndex;
            // An explicit index wins. Otherwise GetAudioAddIndex returns the video panel's child
            // count.
            if (index != null)
            {
                audioIndex = (int)index;
            }
            else
            {
                audioIndex = GetAudioAddIndex(timeLinePanel);
            }

            return new BatchAudioAddEntity
            {
                Materials = materials,
                Index = audioIndex,
                StartTime = startTime,
            };
        }

        /// <summary>
        /// Only materials[0] is sent; any further effect materials in the same batch are dropped
        /// here.
        /// </summary>
        private static BatchBatchEffectAddEntity PackEffect(MediaPanel mediaPanel,
            List<MaterialModel> lstMaterial, int? mediaIndex = null)
        {
            // 分离数据
            var materials = lstMaterial.Where(data =>
               data._Type == MaterialType.Effect).ToList();
            if (materials.Count == 0) return null;

            // Index is a clip number: the caller's mediaIndex, or half the child position of the
            // first selected MediaItem, or -1 when nothing is selected.
            int index = 0;
            if (mediaIndex != null)
            {
                index = (int)mediaIndex;
            }
            else
            {
                index = GetEffectAddIndex(mediaPanel);
            }
            // A clip whose source file is flagged IsNotFound cannot take the effect, so its index
            // is replaced by -1.
            index = SetNotFoundEffectIndex(mediaPanel, index);
            return new BatchBatchEffectAddEntity
            {
                Material = materials[0],
                Index = index
            };
        }

        /// <summary>
        /// Maps a clip number back to its media panel child by doubling it, and returns -1 when
        /// that clip's source is missing. Clip 3 checks child 6. An incoming -1 is returned
        /// unchanged without any lookup.
        /// </summary>
        private static int SetNotFoundEffectIndex(MediaPanel mediaPanel, int indexEffect)
        {
            if (indexEffect != -1)
            {
                int mediaIndex = indexEffect * 2;
                if (CheckIsNotFound(mediaPanel, mediaIndex))
                {
                    indexEffect = -1;
                }
            }
            return indexEffect;
        }

        /// <summary>
        /// Returns true only when the child at idx exists, is a MediaItem, has AddClipContent as
        /// ContentData and that content's RawModel.IsNotFound is set. An index past the end, or any
        /// other kind of child, yields false.
        /// </summary>
        private static bool CheckIsNotFound(MediaPanel mediaPanel, int idx)
        {
            if (mediaPanel.Children.Count > idx)
            {
                MediaItem effectItem = mediaPanel.Children[idx] as MediaItem;
                if (effectItem != null)
                {
                    AddClipContent addClip = effectItem.ContentData as AddClipContent;
                    if (addClip != null && addClip.RawModel.IsNotFound)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same index rules as PackEffect, including GetEffectAddIndex and the missing-file check.
        /// Only the first motion material is sent.
        /// </summary>
        private static BatchMotionAddEntity PackMotion(MediaPanel mediaPanel, List<MaterialModel> lstMaterial, int? mediaIndex = null)
        {
            // 分离数据
            var materials = lstMaterial.Where(data =>
               data._Type == MaterialType.Motion).ToList();
            if (materials.Count == 0) return null;
            int index = 0;
            if (mediaIndex != null)
            {
                index = (int)mediaIndex;
            }
            else
            {
                index = GetEffectAddIndex(mediaPanel);
            }
            // Motion on a clip whose file is missing falls back to -1, just as effects do.
            index = SetNotFoundEffectIndex(mediaPanel, index);

            return new BatchMotionAddEntity
            {
                Material = materials[0],
                Index = index
            };
        }

        /// <summary>
        /// Places one animation on a text track. The start time and length can be adjusted by
        /// TextAndElementsRuleUtil through ref arguments, and the result may be dropped when no
        /// valid spot exists. On input trackLevel is a zero-based panel index; on output it is -1
        /// for a new track or a one-based track number.
        /// </summary>
        private static BatchAnimationAddEntity PackAnimation(TimeLinePanel timeLinePanel, List<MaterialModel> lstMaterial,
            int? beginTime = null, int? trackLevel = null)
        {
            // 分离数据
            var materials = lstMaterial.Where(data =>
               data._Type == MaterialType.Animation).ToList();
            if (materials.Count == 0) return null;

            // 处理轨道信息 materials[0].FpsLength
            TextPanel addPanel = null;
            // The animation's own FpsLength is the starting duration; the rule helpers may shorten
            // it to fit the free space.
            int fpsLength = materials[0].FpsLength;
            int startTime = 0;
            // GetTextPanel's order is what both the input trackLevel and the IndexOf-based output
            // number refer to.
            var panels = timeLinePanel.GetTextPanel();

            // 指定了轨道
            if (trackLevel != null && trackLevel != -2)
            {
                // trackLevel indexes the text panels directly. Other than -2 (new track), the caller
                // must pass a value inside their range.
                addPanel = panels[(int)trackLevel];
            }

            // 添加到播放线
            if (beginTime != null)
            {
                // With beginTime set, addPanel keeps whatever trackLevel chose, which is null when
                // none was given or -2 was passed. The helper validates that spot and may adjust
                // startTime and fpsLength.
                startTime = (int)beginTime;
                if (!TextAndElementsRuleUtil.GetDragAddTextPanel(timeLinePanel, addPanel, ref startTime,
                    out _, out _, ref fpsLength))
                {
                    // A false result means the drop position is not accepted, so the batch carries
                    // no animation.
                    return null;
                }
            }
            // 添加到选择区域
            else
            {
                // Without beginTime the play line supplies the start. GetAddTextPanel then picks
                // the panel itself, replacing any panel chosen from trackLevel, and may return
                // null.
                startTime = (int)GetTextAndAnimationStartTime(timeLinePanel);

                addPanel = TextAndElementsRuleUtil.GetAddTextPanel(timeLinePanel,
                    TimeLineItemType.Animation,
                    ref startTime, out _, out _, ref fpsLength);
            }

            // A duration at or below TimeConverter.GetMinFPS is too short to place, so the
            // animation is dropped rather than sent.
            if (fpsLength <= TimeConverter.GetMinFPS()) return null;
            if (addPanel == null)
            {
                // A null panel means no existing track fits or none was chosen, so the request
                // asks for a new track.
                trackLevel = -1;    // 新建
            }
            else
            {
                // Converts to a one-based track number: the second text panel (IndexOf 1) is sent
                // as 2.
                trackLevel = panels.IndexOf(addPanel) + 1;
            }

            return new BatchAnimationAddEntity
            {
                Material = materials[0],
                StartTime = startTime,
                TrackLevel = (int)trackLevel,
                Duration = fpsLength
            };
        }

        /// <summary>
        /// Same placement flow as PackAnimation, but the search uses TimeLineItemType.Text. The
        /// duration starts at 0, so the length comes entirely from what the rule helper writes
        /// back.
        /// </summary>
        private static BatchTextAddEntity PackText(TimeLinePanel timeLinePanel, List<MaterialModel> lstMaterial,
            int? beginTime = null, int? trackLevel = null)
        {
            // 分离数据
            var materials = lstMaterial.Where(data =>
               data._Type == MaterialType.Text).ToList();
            if (materials.Count == 0) return null;

            // 处理轨道信息 materials[0].FpsLength
            TextPanel addPanel = null;
            // Unlike animations, the material's FpsLength is not used here; fpsLength stays 0
            // unless the helper sets it.
            int fpsLength = 0;
            int startTime = 0;
            var panels = timeLinePanel.GetTextPanel();

            // 指定了轨道
            if (trackLevel != null && trackLevel != -2)
            {
                // The caller must pass a trackLevel within the panel list's range, apart from -2.
                addPanel = panels[(int)trackLevel];
            }

            // 添加到播放线
            if (beginTime != null)
            {
                startTime = (int)beginTime;
                if (!TextAndElementsRuleUtil.GetDragAddTextPanel(timeLinePanel, addPanel, ref startTime,
                        out _, out _, ref fpsLength))
                {
                    // A rejected drop position leaves Text null in the batch request.
                    return null;
                }
            }
            // 添加到选择区域
            else
            {
                // Play line start time, truncated to int as in PackAnimation.
                startTime = (int)GetTextAndAnimationStartTime(timeLinePanel);

                // The helper chooses the text track and may move startTime and set fpsLength. It
                // may return null, which means a new track.
                addPanel = TextAndElementsRuleUtil.GetAddTextPanel(timeLinePanel,
                    TimeLineItemType.Text,
                    ref startTime, out _, out _, ref fpsLength);
            }

            // If the helper leaves the length at or below the minimum, no text is added.
            if (fpsLength <= TimeConverter.GetMinFPS()) return null;
            if (addPanel == null)
            {
                trackLevel = -1;    // 新建
            }
            else
            {
                // One-based track number, as in PackAnimation.
                trackLevel = panels.IndexOf(addPanel) + 1;
            }
            return new BatchTextAddEntity
            {
                Material = materials[0],
                StartTime = startTime,
                TrackLevel = (int)trackLevel,
                Duration = fpsLength
            };
        }

        /// <summary>
        /// A transition slot number sits between clips: slot n lies between clip n and clip n+1. An
        /// explicit transIndex wins. Without it, the slot comes from the selection only when
        /// mediaIndex is also null; when mediaIndex alone is given the slot stays -1.
        /// </summary>
        private static BatchTransAddEntity PackTrans(MediaPanel mediaPanel,
            List<MaterialModel> lstMaterial, int? mediaIndex = null, int? transIndex = null)
        {
            // 分离数据
            var materials = lstMaterial.Where(data =>
               data._Type == MaterialType.Transition).ToList();
            if (materials.Count == 0) return null;

            int index = -1;
            if (transIndex != null)
            {
                index = (int)transIndex;
            }
            else if (mediaIndex == null)
            {
                index = GetTransAddIndex(mediaPanel);
            }
            // The slot's child position is index*2+1, and its neighbours are the clips at index*2
            // and index*2+2. Slot 2, for example, checks children 4 and 6. A missing file on
            // either side cancels the slot.
            if (index != -1)
            {
                int mediaIndex1 = index * 2 + 1;
                if (CheckIsNotFound(mediaPanel, mediaIndex1 - 1)
                    || CheckIsNotFound(mediaPanel, mediaIndex1 + 1))
                {
                    index = -1;
                }
            }

            return new BatchTransAddEntity
            {
                Material = materials[0],
                Index = index
            };
        }

        /// <summary>
        /// 获取媒体添加序号
        /// </summary>
        private static int GetMediaAddIndex(MediaPanel parentPanel)
        {
            // Position falls back to 0 when nothing is selected and no clip is marked
            // DefaultFirst.
            int index = 0;
            var children = parentPanel.Children.OfType<ISelectable>();
            if (children != null)
            {
                // Only the first selected item in child order counts, even when several are
                // selected.
                var selected = children?.FirstOrDefault(t => t.IsSelected);
                if (selected != null)
                {
                    if (selected is MediaItem)
                    {
                        MediaItem fTarget = selected as MediaItem;
                        index = parentPanel.Children.IndexOf(fTarget);
                        // A selected clip that holds content puts the new media after it. Two
                        // children are skipped, the clip and the transition after it, so child 2
                        // becomes 4, then clip 2 after halving.
                        if (fTarget.ContainElement)
                        {
                            index += 2;
                        }
                    }
                    else
                    {
                        // A selection that is not a clip, such as a transition, gives -1 and is
                        // not halved.
                        index = -1;
                    }
                }
                else
                {
                    MediaItem fi = children?.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);
                    if (fi != null)
                    {
                        index = parentPanel.Children.IndexOf(fi);
                    }
                }
            }
            if (index != -1)
            {
                // Children alternate clip and transition, so halving a child position gives the
                // clip number: child 4 becomes 2, and an odd child 5 also becomes 2.
                index = index / 2;
            }
            return index;
        }

        /// <summary>
        /// 获取特效的添加位置
        /// </summary>
        private static int GetEffectAddIndex(MediaPanel mediaPanel)
        {
            // -1 means no clip is selected; callers pass it through as "no target clip".
            int index = -1;

            for (int i = 0; i < mediaPanel.Children.Count; i++)
            {
                if (mediaPanel.Children[i] is MediaItem mItem && mItem.IsSelected)
                {
                    // Returns the first selected MediaItem in child order, as a clip number: child
                    // 6 gives 3.
                    return i / 2;
                }
            }
            return index;
        }


        /// <summary>
        /// 获取片头片尾的添加序号
        /// </summary>
        private static int GetTitleCerditsAddIndex(MediaPanel parentPanel, int? mediaIndex = null)
        {
            // An explicit mediaIndex is returned unchanged and is not halved.
            int index = 0;
            if (mediaIndex != null)
            {
                index = (int)mediaIndex;
                return index;
            }

            var children = parentPanel.Children.OfType<ISelectable>();
            if (children != null)
            {
                var selected = children?.FirstOrDefault(t => t.IsSelected);
                if (selected != null)
                {
                    // Unlike GetMediaAddIndex, there is no +2 step, so titles go at the selected
                    // clip's own number rather than after it.
                    if (selected is MediaItem)
                    {
                        index = parentPanel.Children.IndexOf(selected as MediaItem);
                    }
                    else
                    {
                        index = -1;
                    }
                }
                else
                {
                    // With no selection, the DefaultFirst clip is used. Without such a clip the
                    // position stays 0.
                    MediaItem fi = children?.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);
                    if (fi != null)
                    {
                        index = parentPanel.Children.IndexOf(fi);
                    }
                }
            }
            if (index != -1)
            {
                // Child position to clip number, as in GetMediaAddIndex.
                index = index / 2;
            }
            return index;
        }

        /// <summary>
        /// 获取音频的添加位置
        /// </summary>
        private static int GetAudioAddIndex(TimeLinePanel timeLinePanel)
        {
            // The count of video panel children is used as the next free audio index.
            return timeLinePanel.GetVideoPanel().Children.Count;
        }

        /// <summary>
        /// Finds the transition slot implied by the selection: after a selected clip, or at a
        /// selected transition. The slot is accepted only when both neighbouring clips hold
        /// content. The two clip IDs act as the final check, and an empty one gives -1.
        /// </summary>
        private static int GetTransAddIndex(MediaPanel mediaPanel)
        {
            string frontClipId = string.Empty;
            string nextClipId = string.Empty;

            MediaPanel parentPanel = mediaPanel;
            int index = -1;

            var children = parentPanel.Children.OfType<ISelectable>();
            if (children != null)
            {
                var selected = children?.FirstOrDefault(t => t.IsSelected);
                if (selected != null)
                {
                    if (selected is MediaItem)
                    {
                        var selectMedia = selected as MediaItem;
                        var selectIndex = parentPanel.Children.IndexOf(selectMedia);
                        // A selected clip needs a following clip two children later; the child in
                        // between is its transition slot. The last clip has none, so it gives -1.
                        if (parentPanel.Children.Count > selectIndex + 2)
                        {
                            var nextMedia = parentPanel.Children[selectIndex + 2] as MediaItem;
                            if (nextMedia.ContainElement)
                            {
                                frontClipId = (selectMedia.Tag as ContentBase).ID;
                                nextClipId = (nextMedia.Tag as ContentBase).ID;
                                // index holds the front clip's child position, later halved. A
                                // clip at child 2 with content at child 4 yields slot 1.
                                index = selectIndex;
                            }
                        }
                    }
                    else if (selected is TransitionItem)
                    {
                        var seelctTrans = selected as TransitionItem;
                        var selectIndex = parentPanel.Children.IndexOf(seelctTrans);
                        // A selected transition sits between the clip before it and the clip after
                        // it. Its front clip's position is used, so a transition at child 3 gives
                        // 2, which halves to slot 1.
                        var frontItem = parentPanel.Children[selectIndex - 1] as MediaItem;
                        var lastItem = parentPanel.Children[selectIndex + 1] as MediaItem;

                        if (frontItem.ContainElement && lastItem.ContainElement)
                        {
                            frontClipId = (frontItem.Tag as ContentBase).ID;
                            nextClipId = (lastItem.Tag as ContentBase).ID;
                            index = selectIndex - 1;
                        }
                    }
                }
            }

            // A slot is only kept when both clip IDs were read. Any branch that did not fill them,
            // including no selection, ends at -1.
            if (string.IsNullOrEmpty(frontClipId)
                || string.IsNullOrEmpty(nextClipId))
            {
                index = -1;
            }

            if (index != -1)
            {
                // Halving turns the front clip's child position into the slot number.
                index = index / 2;
            }
            return index;
        }

        #region 批量素材文件添加辅助方法

        /// <summary>
        /// 获取选中的面板中最小轨道index
        /// </summary>
        /// <returns>item 0 text 1 animation</returns>
        private static Tuple<int, int> FindTextAnimationTrack(TimeLinePanel timeLinePanel)
        {
            // 查找文本动画选中时的轨道编号，用于添加新素材时做参考
            int textMinIndex = -1, animationMinIndex = -1;

            // 用于判断选中区域在文本轨还是动画轨的最小轨道index
            foreach (var selected in timeLinePanel.SelectionService.CurrentSelection)
            {
                var timeLineItem = selected as TimeLineItemControl;
                var clipContent = (timeLineItem as FrameworkElement).Tag as AddClipContent;
                if (clipContent == null) continue;

                var index = clipContent.GetTrackLevel();

                // Text and animation minima are tracked apart, because the two kinds are compared
                // within their own tracks.
                if (timeLineItem.TimeLineItemType == TimeLineItemType.Text)
                {
                    if (textMinIndex == -1)
                    {
                        textMinIndex = index;
                    }
                    else
                    {
                        if (textMinIndex > index)
                        {
                            textMinIndex = index;
                        }
                    }
                }
                else if (timeLineItem.TimeLineItemType == TimeLineItemType.Animation)
                {
                    if (animationMinIndex == -1)
                    {
                        animationMinIndex = index;
                    }
                    else
                    {
                        if (animationMinIndex > index)
                        {
                            animationMinIndex = index;
                        }
                    }
                }
            }

            // Item1 is the lowest text track level and Item2 the lowest animation track level.
            return Tuple.Create(textMinIndex, animationMinIndex);
        }

        //curent play line time
        private static double GetTextAndAnimationStartTime(TimeLinePanel in_timeLinePanel)
        {
            TimeLinePanel timeLinePanel = (TimeLinePanel)in_timeLinePanel;
            TimeLinePlayItem playlinePanel = timeLinePanel.GetPlayLine();
            return playlinePanel.StartTime;
        }

        #endregion

        #endregion

        #region TimeLineMsg 时间线操作消息
        /// <summary>
        /// 批量素材删除
        /// </summary>
        public static void MaterialBatchDelete(TimeLinePanel timeLinePanel)
        {
            // Pauses first, then sorts the current selection into one list per clip kind for a
            // single MaterialBatchDelete request.
            Pause();

            List<TimeLineItemControl> TItems = timeLinePanel.SelectionService.CurrentSelection.Select(item => item as TimeLineItemControl).ToList();
            List<AddClipContent> medias = new List<AddClipContent>();
            // Media clips are chosen by runtime type MediaItem, not by TimeLineItemType. Entries
            // whose Tag is not AddClipContent are left out.
            TItems.Where(item => item is MediaItem).Select(item => (item as FrameworkElement).Tag as AddClipContent)
                .ToList().ForEach(t =>
            {
                if (t != null) medias.Add(t);
            });

            List<AddClipContent> texts = new List<AddClipContent>();
            // Text items that implement ITextEffect with IsTextEffect set are excluded, so they
            // never appear in Texts.
            TItems.Where(item => item.TimeLineItemType == TimeLineItemType.Text
                    && !(item is ITextEffect && (item as ITextEffect).IsTextEffect))
                .Select(item => (item as FrameworkElement).Tag as AddClipContent)
                .ToList().ForEach(t =>
                {
                    if (t != null) texts.Add(t);
                });

            List<AddClipContent> animationItems = new List<AddClipContent>();
            TItems.Where(item => item.TimeLineItemType == TimeLineItemType.Animation)
                .Select(item => (item as FrameworkElement).Tag as AddClipContent)
                .ToList().ForEach(t =>
                {
                    if (t != null) animationItems.Add(t);
                });

            // Transitions and audio are cast with 'as' and added without a null check, unlike the
            // media, text and animation lists.
            var _selectTransitions = TItems.Where(item => item.TimeLineItemType == TimeLineItemType.Transition)
                .Select(item => (item as FrameworkElement).Tag as AddTransitionContent);
            List<AddTransitionContent> lstSelectTransition = new List<AddTransitionContent>();
            _selectTransitions.ToList().ForEach(t =>
            {
                lstSelectTransition.Add(t);
            });

            List<AudioClipContent> lstSelectAudio = new List<AudioClipContent>();
            TItems.Where(item => item.TimeLineItemType == TimeLineItemType.Audio)
                .Select(item => (item as FrameworkElement).Tag as AudioClipContent)
                .ToList().ForEach(t =>
                {
                    lstSelectAudio.Add(t);
                });

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MaterialBatchDelete",
                Data = new MaterialBatchDeleteEntity
                {
                    Medias = medias,
                    Texts = texts,
                    Animations = animationItems,
                    Audios = lstSelectAudio,
                    Transitions = lstSelectTransition,
                }
            });
        }

        /// <summary>
        /// 媒体分割
        /// </summary>        
        public static void MediaFullSplit(AddClipContent clipContent, List<Tuple<int, int, string, string>> lstSplitTime)
        {
            // Pause(true) is the same as the default call. The split tuples are passed through
            // unchanged.
            Pause(true);
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MediaFullSplit",
                Data = new MediaFullSplitEntity()
                {
                    ClipContent = clipContent,
                    SplitTimes = lstSplitTime,
                }
            });
        }

        /// <summary>
        /// 批量分割
        /// </summary>
        public static void BatchSplit(TimeLinePanel timeLinePanel, List<TimeLineItemControl> splitItems, int splitTime)
        {
            // The pause runs before the empty-list check, so even a null or empty splitItems stops
            // playback without sending a request.
            Pause();

            List<AddClipContent> medias = new List<AddClipContent>();
            List<AddClipContent> texts = new List<AddClipContent>();
            List<AddClipContent> animationItems = new List<AddClipContent>();
            List<AudioClipContent> audios = new List<AudioClipContent>();

            if (splitItems == null || splitItems.Count == 0) return;

            // When any item in splitItems is selected, only the selected ones are split. Otherwise
            // all of them are. Of three items with one selected, only that one goes into the
            // request.
            foreach (var item in splitItems.Where(item => item.IsSelected).Any() ?
                splitItems.Where(item => item.IsSelected).ToList() : splitItems)
            {
                // Only media, audio, text and animation types are collected. Transitions and other
                // types in splitItems are skipped. Tags are cast with 'as' and added without a
                // null check.
                if (item.TimeLineItemType == TimeLineItemType.Media)
                {
                    AddClipContent clipMedia = (item as FrameworkElement).Tag as AddClipContent;
                    medias.Add(clipMedia);
                    continue;
                }
                else if (item.TimeLineItemType == TimeLineItemType.Audio)
                {
                    AudioClipContent audioClip = (item as FrameworkElement).Tag as AudioClipContent;
                    audios.Add(audioClip);
                    continue;
                }
                else if (item.TimeLineItemType == TimeLineItemType.Text)
                {
                    AddClipContent textClip = (item as FrameworkElement).Tag as AddClipContent;
                    texts.Add(textClip);
                    continue;
                }
                else if (item.TimeLineItemType == TimeLineItemType.Animation)
                {
                    AddClipContent animaClip = (item as FrameworkElement).Tag as AddClipContent;
                    animationItems.Add(animaClip);
                }
            }

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.BatchSplit",
                Data = new BatchSplitEntity()
                {
                    Medias = medias,
                    Audios = audios,
                    Texts = texts,
                    Animations = animationItems,
                    SplitTime = splitTime,
                }
            });
        }

        /// <summary>
        /// 主轨视频倒放
        /// </summary>
        public static void SwitchMainClipReverse(MediaItem mediaItem)
        {
            Pause();
            // Returns without a request when the item's Tag is not AddClipContent; playback has
            // already been paused by then.
            AddClipContent clipContent = (mediaItem as FrameworkElement).Tag as AddClipContent;
            if (clipContent == null)
            {
                return;
            }

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SwitchMedisReverse",
                Data = clipContent
            });
        }

        /// <summary>
        /// 主轨视频变速倒放
        /// </summary>
        public static void SetMedisSpeedReverse(AddClipContent clipContent, SpeedEditPropertiesModel srcModel, SpeedEditPropertiesModel destModel)
        {
            Pause();
            var speed = destModel.MediaSpeed;
            // Reverse is a toggle flag. It is true only when the reverse setting changes between
            // the source and target models: false to true gives true, and true to true gives
            // false.
            var reverse = destModel.MediaIsReverse != srcModel.MediaIsReverse;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SetMedisSpeedReverse",
                Data = new MedisSpeedReverseEntity()
                {
                    ClipContent = clipContent,
                    Speed = speed,
                    Reverse = reverse,
                    SrcModel = srcModel,
                    DestModel = destModel
                }
            });
        }

        /// <summary>
        /// 媒体移动
        /// </summary>
        public static void MediaMove(TimeLineItemControl mediaItem, int toIndex)
        {
            // toIndex is passed through unchanged; no selection or index conversion is applied
            // here, unlike the add paths.
            Pause();
            AddClipContent clipContent = (mediaItem as FrameworkElement).Tag as AddClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MediaMove",
                Data = new MediaMoveEntity
                {
                    ClipContent = clipContent,
                    ToIndex = toIndex,
                }
            });
        }

        /// <summary>
        /// 媒体入点 出点编辑
        /// </summary>
        public static void MediaFullTrim(MediaItem mediaItem, int newIn, int newOut)
        {
            Pause();
            // newIn and newOut are sent as the clip's new in and out values, while TrimMedia sends
            // separate left and right trim values.
            AddClipContent clip = (mediaItem as FrameworkElement).Tag as AddClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MediaFullTrim",
                Data = new MediaFullTrimEntity
                {
                    ClipContent = clip,
                    In = newIn,
                    Out = newOut,
                }
            });
        }

        /// <summary>
        /// 媒体长度变更
        /// </summary>
        public static void TrimMedia(MediaItem mediaItem, int trimLeft, int trimRight)
        {
            Pause();
            var clipItem = (mediaItem as FrameworkElement).Tag as AddClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TrimMedia",
                Data = new MedisTrimEntity
                {
                    ClipContent = clipItem,
                    TrimLeft = trimLeft,
                    TrimRight = trimRight,
                }
            });
        }


        /// <summary>
        /// 视频静音操作
        /// </summary>
        public static void ChangeMesiaMute(MediaItem mediaItem, bool mute)
        {
            Pause();
            var mediaContent = (mediaItem as FrameworkElement).Tag as AddClipContent;
            // A clip whose file is missing gets no mute request. A null content is not caught here
            // and is still sent.
            if (mediaContent != null && mediaContent.RawModel.IsNotFound) { return; }

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SetMedisMute",
                Data = new MedisMuteEntity
                {
                    ClipContent = mediaContent,
                    Mute = mute,
                }
            });
        }

        /// <summary>
        /// With toSelected false, Medias stays null in the request. With toSelected true, only
        /// selected MediaItems whose source file exists are listed.
        /// </summary>
        public static void MediaEffectApplyAll(TimeLinePanel timeLinePanel, MaterialModel material, bool toSelected = false)
        {
            Pause();

            List<AddClipContent> medias = null;
            if (toSelected)
            {
                medias = new List<AddClipContent>();

                var lstMedia = timeLinePanel.GetMediaPanel().Children;
                foreach (var item in lstMedia)
                {
                    var media = item as MediaItem;
                    if (media == null) continue;

                    if (!media.IsSelected) continue;

                    AddClipContent addClip = (media as FrameworkElement).Tag as AddClipContent;
                    if (addClip != null && !addClip.RawModel.IsNotFound)
                    {
                        medias.Add(addClip);
                    }
                }

                // Selected mode with no valid clip sends nothing at all.
                if (medias.Count <= 0) { return; }
            }
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MediaEffectApplyAll",
                Data = new MediaEffectApplyAllEntity
                {
                    Material = material,
                    Medias = medias,
                }
            });
        }

        public static void MedisEffectDelete(MediaItem mediaItem)
        {
            Pause();
            // The clip's content is looked up from the MediaItem's Tag; the request carries only
            // that content.
            AddClipContent clipContent = (mediaItem as FrameworkElement).Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MedisEffectDelete",
                Data = new MedisEffectDeleteEntity()
                {
                    ClipContent = clipContent,
                }
            });
        }

        /// <summary>
        /// 删除主预览镜头的动效
        /// </summary>
        public static void MedisMotionDelete(MediaItem mediaItem)
        {
            Pause();
            // Same lookup as MedisEffectDelete; only the Path differs.
            AddClipContent clipContent = (mediaItem as FrameworkElement).Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MedisMotionDelete",
                Data = new MedisMotionDeleteEntity()
                {
                    ClipContent = clipContent,
                }
            });
        }

        /// <summary>
        /// 裁切 编辑
        /// </summary>
        public static void MedisCropEdit(MediaItem mediaItem, CropEditModel srcEditProperties, CropEditModel desEditProperties)
        {
            Pause();
            AddClipContent clipContent = (mediaItem as FrameworkElement).Tag as AddClipContent;
            // Both the previous and the new crop models are sent with the clip.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MedisCropEdit",
                Data = new MedisCropEditEntity()
                {
                    ClipContent = clipContent,
                    SrcEditProperties = srcEditProperties,
                    DesEditProperties = desEditProperties
                }
            });
        }

        /// <summary>
        /// 删除裁切
        /// </summary>
        public static void MedisCropDelete(MediaItem mediaItem)
        {
            Pause();
            AddClipContent clipContent = (mediaItem as FrameworkElement).Tag as AddClipContent;
            // The clip content itself is the Data here, not a wrapper entity.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MedisCropDelete",
                Data = clipContent
            });
        }

        /// <summary>
        /// 音频入点 出点编辑
        /// </summary>
        public static void AudioTrim(TimeLineItemControl timeLineItem, int trimLeft, int trimRight)
        {
            Pause();
            // trimLeft and trimRight are sent as LeftChanged and RightChanged on the audio clip
            // content.
            var audioClipContent = (timeLineItem as FrameworkElement).Tag as AudioClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.AudioTrim",
                Data = new AudioTrimEntity
                {
                    AudioClipContent = audioClipContent,
                    LeftChanged = trimLeft,
                    RightChanged = trimRight,
                }
            });
        }

        /// <summary>
        /// 音频移动
        /// </summary>
        public static void AudioMove(TimeLineItemControl timeLineItem, int toTime)
        {
            Pause();
            // toTime becomes the audio clip's BeginTime.
            var audioClipContent = (timeLineItem as FrameworkElement).Tag as AudioClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.AudioMove",
                Data = new AudioMoveEntity
                {
                    AudioClipContent = audioClipContent,
                    BeginTime = toTime,
                }
            });
        }

        /// <summary>
        /// Unlike SetMedisSpeedReverse, reverse is sent exactly as the caller passes it, defaulting
        /// to false; no comparison with a previous setting is made.
        /// </summary>
        public static void SetAudioSpeedReverse(TimeLineItemControl vItem, double speed, bool reverse = false)
        {
            Pause();

            var audioClip = (vItem as FrameworkElement).Tag as AudioClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SetAudioSpeedReverse",
                Data = new AudioSpeedReverseEntity
                {
                    ClipContent = audioClip,
                    Speed = speed,
                    Reverse = reverse,
                }
            });
        }

        /// <summary>
        /// 动效入点 出点编辑
        /// </summary>
        public static void AnimationTrim(TimeLineItemControl timeLineItem, int trimLeft, int trimRight)
        {
            Pause();
            // Animation and text trims share AnimationTextTrimEntity; only the Path tells them
            // apart.
            var addClipContent = (timeLineItem as FrameworkElement).Tag as AddClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.AnimationTrim",
                Data = new AnimationTextTrimEntity
                {
                    ClipContent = addClipContent,
                    LeftChanged = trimLeft,
                    RightChanged = trimRight,
                }
            });
        }

        /// <summary>
        /// 动效移动
        /// </summary>
        public static void AnimationMove(TimeLineItemControl timeLineItem, int toTime, string trackId)
        {
            Pause();
            // trackId names the destination track, and toTime becomes DestTime.
            var addClipContent = (timeLineItem as FrameworkElement).Tag as AddClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.AnimationMove",
                Data = new AnimationTextMoveEntity
                {
                    ClipContent = addClipContent,
                    DestTime = toTime,
                    DesTrackId = trackId,
                }
            });
        }

        /// <summary>
        /// 文本入点 出点编辑
        /// </summary>
        public static void TextTrim(TimeLineItemControl timeLineItem, int trimLeft, int trimRight)
        {
            Pause();
            // Same entity as AnimationTrim, sent to Project.TextTrim.
            var addClipContent = (timeLineItem as FrameworkElement).Tag as AddClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TextTrim",
                Data = new AnimationTextTrimEntity
                {
                    ClipContent = addClipContent,
                    LeftChanged = trimLeft,
                    RightChanged = trimRight,
                }
            });
        }

        /// <summary>
        /// 文本移动
        /// </summary>
        public static void TextMove(TimeLineItemControl timeLineItem, int toTime, string trackId)
        {
            Pause();
            // Same entity as AnimationMove, sent to Project.TextMove.
            var addClipContent = (timeLineItem as FrameworkElement).Tag as AddClipContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TextMove",
                Data = new AnimationTextMoveEntity
                {
                    ClipContent = addClipContent,
                    DestTime = toTime,
                    DesTrackId = trackId,
                }
            });
        }

        /// <summary>
        /// 转场移动
        /// </summary>
        public static void TransitionMove(TimeLineItemControl timeLineItem, int toIndex)
        {
            Pause();
            // The transition's content comes from the item's Tag as AddTransitionContent.
            AddTransitionContent clipContent = (timeLineItem as FrameworkElement).Tag as AddTransitionContent;

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TransitionMove",
                Data = new TransitionMoveEntity
                {
                    TransitionContent = clipContent,
                    ToIndex = toIndex,
                }
            });
        }

        /// <summary>
        /// 转场效果应用到所有
        /// </summary>
        public static void TransitionApplyAll(TimeLinePanel timeLinePanel, MaterialModel material, bool toSelected = false)
        {
            // Builds the same selected-clip list as MediaEffectApplyAll, but without the early
            // return: selected mode with no valid clip still sends an empty list.
            Pause();

            List<AddClipContent> medias = null;
            if (toSelected)
            {
                medias = new List<AddClipContent>();

                var lstMedia = timeLinePanel.GetMediaPanel().Children;
                foreach (var item in lstMedia)
                {
                    var media = item as MediaItem;
                    if (media == null) continue;

                    if (!media.IsSelected) continue;

                    AddClipContent addClip = (media as FrameworkElement).Tag as AddClipContent;
                    if (addClip != null && !addClip.RawModel.IsNotFound)
                    {
                        medias.Add(addClip);
                    }
                }
            }

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TransitionApplyAll",
                Data = new TransitionApplyAllEntity
                {
                    Material = material,
                    Medias = medias,
                }
            });
        }

        /// <summary>
        /// 添加空轨道
        /// </summary>
        public static void AddEmptyTrack()
        {
            // The add request is sent from the ExecFinish callback handed to Pause, not after
            // Pause returns, so it depends on the pause handler running that callback.
            Pause(true, new Action(() =>
           {
               Entry.Instance.CallApi(new RequestEntity()
               {
                   Path = "Project.AddEmptyTrack"
               });
           }
           ));
        }

        public static void DeleteEmptyTrack()
        {
            // Same deferral as AddEmptyTrack, for the delete request.
            Pause(true, new Action(() =>
            {
                Entry.Instance.CallApi(new RequestEntity()
                {
                    Path = "Project.DeleteEmptyTrack"
                });
            }
               ));
        }
        #endregion

        #region ProjectAction 工程
        /// <summary>
        /// 创建新工程
        /// </summary>
        public static bool CreateProject(AspectRatioModel ratioModel)
        {
            // Pauses, then sends the chosen aspect ratio model. The response Data must be a boxed
            // bool.
            Pause();
            var ret = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.CreateProject",
                Data = ratioModel
            });
            return (bool)ret.Data;
        }

        /// <summary>
        /// 打开工程文件
        /// </summary>
        public static async Task<ResponseEntity> RestoreProject(string projectFile, bool isAutoSave)
        {
            // Pause is sent synchronously before the awaited restore. The whole ResponseEntity is
            // returned, not a cast Data value.
            Pause();
            return await Entry.Instance.CallApiAsync(new RequestEntity
            {
                Path = "Project.RestoreProject",
                Data = Tuple.Create(projectFile, isAutoSave)
            });
        }

        /// <summary>
        /// 是否新建工程文件
        /// </summary>
        public static bool IsNewProject()
        {
            // Read-only query, so no pause is made.
            var ret = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.IsNewProject"
            });
            return (bool)ret.Data;
        }

        /// <summary>
        /// 工程是否已经被编辑过
        /// </summary>
        public static bool ProjectChanged()
        {
            // Read-only query; the answer is the boxed bool in Data.
            var ret = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.ProjectChanged"
            });
            return (bool)ret.Data;
        }

        /// <summary>
        /// 保存工程文件
        /// </summary>
        public static bool SaveProject(string savePath = "", bool isSaveAs = false)
        {
            // IsSaveAs is set on the request itself, and savePath is the Data.
            Pause();
            var ret = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SaveProject",
                IsSaveAs = isSaveAs,
                Data = savePath
            });
            return (bool)ret.Data;
        }

        /// <summary>
        /// 选中片段
        /// </summary>
        public static void SelectedClipContent(int currentPoint, List<ITimeLineItem> selectionElementList, List<ITimeLineItem> editElementList, bool updateProperties)
        {
            // Sends the current point and both element lists without pausing playback.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "ModulesStatus.SelectedClipContent",
                Data = new SelectedClipContentEntity
                {
                    CurrentPoint = currentPoint,
                    SelectionElementList = selectionElementList,
                    EditElementList = editElementList,
                    UpdateProperties = updateProperties,
                }
            });
        }

        /// <summary>
        /// 选中片段
        /// </summary>
        public static void UpdatePreviewEdit(int currentPoint, List<ITimeLineItem> selectionElementList, List<ITimeLineItem> editElementList, bool updateProperties = false)
        {
            // Logs the current point to the console before sending.
            Console.WriteLine(string.Format("UpdatePreviewEdit  currentPoint={0}", currentPoint));

            // Same payload shape as SelectedClipContent, under a different Path; UpdateProperties
            // defaults to false here.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "ModulesStatus.UpdatePreviewEdit",
                Data = new UpdatePreviewEditEntity
                {
                    CurrentPoint = currentPoint,
                    SelectionElementList = selectionElementList,
                    EditElementList = editElementList,
                    UpdateProperties = updateProperties,
                }
            });
        }


        #endregion

        #region Undo Redo
        public static bool CanUndo()
        {
            // Data must be a boxed bool.
            var ret = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.CanUndo"
            });
            return (bool)ret.Data;
        }

        public static bool CanRedo()
        {
            // Data must be a boxed bool.
            var ret = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.CanRedo"
            });
            return (bool)ret.Data;
        }

        public static void Undo()
        {
            // Sent without a pause.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.Undo"
            });
        }

        public static void Redo()
        {
            // Sent without a pause.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.Redo"
            });
        }

        #endregion
    }
}
