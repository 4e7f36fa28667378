/*
 * Rebuilds the timeline panel's contents from operator data, and clears the panel's command list
 * at the new, open and save points. Open clears the panel and returns early on missing data or
 * logs. Otherwise it loads in a fixed order: main-track media with their effects, then transitions
 * between those media, then separated audio onto the back video panel, then audio onto the video
 * panel. It then recomputes start times and clears commands. Transitions find their first clip
 * among media items already on the media panel, so media must be loaded first. Text and animation
 * effects go to text panels chosen by track index, and missing panels are added on demand.
 */
namespace SelneTro.StoryTimeline.Project {
    using SelneTro.StoryTimeline.TimeLine;
    using SelneTro.StoryTimeline.TimeLine.Media;
    using SelneTro.StoryTimeline.TimeLine.Text;
    using SelneTro.StoryTimeline.TimeLine.Unitity;
    using SelneTro.StoryTimeline.TimeLine.Video;
    using SelneTro.StoryTimeline.Unitity;
    using SelneTro.Models;
    using SelneTro.Models.JsonModels;
    using Models.Interfaces;
    using Models.Model.ProjectManagementModel;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Project管理
    /// </summary>
    internal class ProjectManage : IProject {
        /// <summary>
        /// timelinePanel
        /// </summary>
        private TimeLinePanel timeLinePanel = null;


        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectManage"/> class.
        /// </summary>
        /// <param name="timeLinePanel">timeLinePanel</param>
        public ProjectManage(TimeLinePanel timeLinePanel) {
            // Every loader created below is built on this panel or on one of its sub-panels.
            this.timeLinePanel = timeLinePanel;
        }

        /// <summary>
        /// New
        /// </summary>
        public void New() {
            // New only empties the panel and its commands; it loads nothing.
            this.timeLinePanel.Clear();
            this.timeLinePanel.ClearCommand();            
        }

        /// <summary>
        /// 打开Operator文件.
        /// </summary>
        /// <param name="data">OPERATOR.json数据结构.</param>
        public void Open(IOperatorData data) {
            // Clearing comes before the null check, so null data still leaves an empty timeline,
            // but in that case the command list is not cleared.
            this.timeLinePanel.Clear();
            if(data == null || data.Logs == null) {
                return;
            }

            // Transitions look up clips that ReadMediaItem has already placed on the media panel,
            // so this call must stay first.
            this.ReadMediaItem(data.Logs._videos);
            this.ReadTransitionItem(data.Logs._transitions);
            this.ReadSeparationAudioItem(data.Logs._SeparationAudios);
            this.ReadAudioItem(data.Logs._Audios);

            // Start times are recomputed once, after all kinds of items are loaded.
            this.timeLinePanel.GetMediaPanel().UpdateAllStartTime();
            // Clearing last leaves the command list empty with the opened project in place,
            // whatever the loading steps did.
            this.timeLinePanel.ClearCommand();
        }

        /// <summary>
        /// 保存ITimeLineManage数据.
        /// </summary>
        public void Save() {
            // Save writes nothing here; it only clears the command list.
            this.timeLinePanel.ClearCommand();
        }

        /// <summary>
        /// 读取图片，视频数据.
        /// </summary>
        /// <param name="trackVideos">trackVideos</param>
        private void ReadMediaItem(TrackVideos trackVideos) {
            if (trackVideos != null) {
                // The caller's list is changed in place: it is sorted by ascending Index, then
                // every entry whose TrackID is not "Track0" is removed.
                trackVideos.Sort(new ClipContentSort());
                trackVideos.RemoveAll(t => t.TrackID != "Track0");

                // Each returned media item whose Tag is an AddClipContent gets that content's
                // effect list applied to it.
                var unitity = new MediaUnitity(this.timeLinePanel);
                var list = unitity.LoadMediaData(trackVideos);

                if (list != null) {
                    foreach (var item in list) {
                        AddClipContent content = item.Tag as AddClipContent;
                        if (content != null) {
                            this.ReadEffectItem(item, content.EffectIds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读取转场.
        /// </summary>
        /// <param name="trackTransitions">trackTransitions</param>
        private void ReadTransitionItem(TrackTransitions trackTransitions) {
            if(trackTransitions != null) {
                TransitionUnitity unitity = new TransitionUnitity(this.timeLinePanel);
                foreach (var item in trackTransitions) {
                    var idA = item.ClipAID;
                    var idB = item.ClipBID;
                    // A transition is skipped when its first clip ID is empty, when both ends have
                    // the same index, or when its second end is on "AudioTrack0".
                    if(string.IsNullOrEmpty(idA) 
                        || item.Index_A == item.Index_B 
                        || item.TrackID_B == "AudioTrack0") {
                        continue;
                    }

                    AddClipContent clipContent = null;
                    // A negative result means clip A is not on the media panel, and the transition
                    // is dropped.
                    int preIndex = this.GetPreMediaIndex(idA, out clipContent);
                    if (preIndex >= 0) {
                        if (clipContent != null) {
                            // Indices are rewritten from the found clip, so the transition sits
                            // between consecutive clips. For example, clip Index 3 gives A = 3 and
                            // B = 4.
                            item.Index_A = clipContent.Index;
                            item.Index_B = clipContent.Index + 1;
                        }
                        // Inserted at the position right after clip A's control.
                        unitity.AddTransition(item, preIndex + 1);
                    }
                }
                // Start times are refreshed after all transitions are inserted, and Open refreshes
                // them again later.
                this.timeLinePanel.GetMediaPanel().UpdateAllStartTime();
            }
        }

        /// <summary>
        /// 读取视频中的音频.
        /// </summary>
        /// <param name="audioList">audioList</param>
        private void ReadSeparationAudioItem(List<SeparationAudioClipContent> audioList) {
            if(audioList == null || audioList.Count == 0) {
                return;
            }

            // Separated audio is loaded onto the back video panel, one item at a time.
            var unitity = new MediaVideoUnitity(this.timeLinePanel.GetBackVideoPanel());
            foreach (var item in audioList) {
                unitity.LoadAudioItem(item);
            }
        }

        /// <summary>
        /// 读取音频.
        /// </summary>
        /// <param name="audioList">audioList</param>
        private void ReadAudioItem(List<AudioClipContent> audioList) {
            if(audioList == null || audioList.Count == 0) {
                return;
            }

            var panel = this.timeLinePanel.GetVideoPanel();
            // Each audio item receives its position in the list: 0, 1, 2 and so on.
            int index = 0;
            var unitity = new VideoUnitity(panel);
            foreach (var item in audioList) {
                unitity.LoadAudioItem(item, index++);
            }
        }

        /// <summary>
        /// 读取特效.
        /// </summary>
        /// <param name="mItem">mItem</param>
        /// <param name="filterList">filterList</param>
        private void ReadEffectItem(MediaItem mItem, List<AddFilterContent> filterList) {
            if (filterList == null || filterList.Count == 0) {
                return;
            }

            var textPanelList = this.timeLinePanel.GetTextPanel();
            foreach (var item in filterList) {
                // Background and pan-and-scan effects only set flags on the media item. Text and
                // animation effects are loaded onto a text panel. Types not listed here are
                // ignored.
                switch (item.RawModel._Type) {
                    case MaterialType.Background:
                        // 背景.
                        mItem.ApplyEffect = true;
                        break;
                    case MaterialType.Pan_Scan:
                        // PandScan.
                        mItem.ApplyPanAndZoomEffect = true;
                        break;
                    case MaterialType.Text:
                        // text
                        if(item.TrackIndex >= 0) {
                            var unitity = new TextAdd(this.GetTextPanel(item.TrackIndex));
                            unitity.LoadText(item, mItem);
                        }
                        break;
                    case MaterialType.TextAnimation:
                        // animation
                        if(item.TrackIndex >= 0) {
                            var animationExecutor = new AnimationUnitity(this.GetTextPanel(item.TrackIndex));
                            animationExecutor.LoadAnimation(item, mItem);
                        }
                        break;
                    case MaterialType.Video:
                        // A Video-type filter titled "volume" marks the media item's audio as
                        // closed.
                        if (item.Title == "volume") {
                            mItem.IsCloseAudio = true;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 获取指定TextPanel.
        /// </summary>
        /// <param name="trackIndex">trackIndex</param>
        /// <returns>TextPanel</returns>
        private TextPanel GetTextPanel(int trackIndex) {
            // Stays null when the track limit stops a panel from being added.
            TextPanel panel = null;
            var textPanelList = this.timeLinePanel.GetTextPanel();
            // Adds text panels one at a time until the index exists. Each call adds one panel, so
            // a large index recurses once per missing panel; at the track limit none is added and
            // the result is null.
            if (textPanelList.Count <= trackIndex) {
                if (this.timeLinePanel.AutoAddTextPanel() != null) {
                    panel = this.GetTextPanel(trackIndex);
                }
            }
            else {
                panel = textPanelList[trackIndex];
            }

            return panel;
        }

        /// <summary>
        /// Finds the first media item whose Tag is an AddClipContent with the given ID. It returns
        /// that item's position and its content, or -1 and null when nothing matches.
        /// </summary>
        private int GetPreMediaIndex(string clipContentID, out AddClipContent clipContent) {
            var mediaPanel = this.timeLinePanel.GetMediaPanel();
            int pointer = -1;
            var list = mediaPanel.Children.OfType<MediaItem>();
            clipContent = null;
            if (list != null) {
                foreach (var item in list) {
                    var content = item.Tag as AddClipContent;
                    // Tags that are not AddClipContent compare as null, so they never match the
                    // non-empty IDs that ReadTransitionItem passes.
                    if (content?.ID == clipContentID) {
                        clipContent = content;
                        // The position is taken in the full Children collection, not among
                        // MediaItems only.
                        pointer = mediaPanel.Children.IndexOf(item);
                        break;
                    }
                }
            }

            return pointer;
        }
    }

    /// <summary>
    /// clip content sort.
    /// </summary>
    public class ClipContentSort : IComparer<AddClipContent> {
        /// <summary>
        /// Compare.
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <returns>int</returns>
        public int Compare(AddClipContent x, AddClipContent y) {
            // Orders clip contents by ascending Index; equal indices compare as 0.
            return x.Index.CompareTo(y.Index);
        }
    }
}
