using SelneTro.Models.JsonModels;
using SelneTro.Models.OperationFlow;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.TimeLine.Video
{
    /// <summary>
    /// An audio track: the music track (IsShowBorder true, the last Border of the timeline) or the
    /// back-video track of separated sound (IsShowBorder false), whose items follow their clip.
    /// </summary>
    public class VideoPanel : TimeLineItemPanel
    {
        private bool m_subscribed;

        public VideoPanel()
        {
            IsShowBorder = true;
            Loaded += (s, e) =>
            {
                TimeLinePanel timeLinePanel = GetTimeLinePanel();
                if (timeLinePanel != null && !m_subscribed)
                {
                    m_subscribed = true;
                    timeLinePanel.OnStoryTimelineEvent += OnProjectOperEvent;
                }
            };
        }

        /// <summary>
        /// Music track: its items follow the project's audio events; an item's Tag is the
        /// event's AudioContent, its place the clip's BeginTime..EndTime frames.
        /// </summary>
        private void OnProjectOperEvent(ProjectOperEntity operEntity)
        {
            AudioClipContent audio = operEntity.AudioContent;
            if (audio == null || !IsShowBorder)
            {
                return;
            }
            VideoItem item = Children.OfType<VideoItem>().FirstOrDefault(i => i.Tag == audio);
            switch (operEntity.Status)
            {
                case ProjectOperStatus.AudioAdd:
                    item = new VideoItem { Tag = audio, DataContext = new VideoViewModel() };
                    AddItem(item);
                    break;
                case ProjectOperStatus.AudioDelete:
                    if (item != null)
                    {
                        Remove(item);
                    }
                    return;
                case ProjectOperStatus.AfterAudioTrim:
                case ProjectOperStatus.AfterAudioMove:
                case ProjectOperStatus.AfterAudioSpeedChange:
                    break;
                default:
                    return;
            }
            if (item == null)
            {
                return;
            }
            if (operEntity.Tag is Tuple<double, bool> speed && item.DataContext is VideoViewModel viewModel)
            {
                viewModel.SourceSpeed = speed.Item1;
            }
            item.StartTime = audio.ClipData.BeginTime;
            item.Duration = audio.ClipData.EndTime - audio.ClipData.BeginTime + 1;
            item.UnitSize = UnitSize;
            item.Left = GetLeft(item.StartTime);
            item.PlaceOnCanvas();
        }

        /// <summary>
        /// False marks the back-video track.
        /// </summary>
        public bool IsShowBorder { get; set; }

        /// <summary>
        /// Music track: cuts every clip at the timeline's end (and gives back length up to its own
        /// range when the timeline grew). Returns the undoable steps it made.
        /// </summary>
        public List<IExecuteCommand> UpdateVideo()
        {
            var commands = new List<IExecuteCommand>();
            TimeLinePanel timeLinePanel = GetTimeLinePanel();
            if (timeLinePanel == null)
            {
                return commands;
            }
            double maxTime = timeLinePanel.GetMaxTime() - 1;
            foreach (var item in Children.OfType<TimeLineItemControl>().ToList())
            {
                double full = item.EndTick - item.StartTick;
                double duration = Math.Max(Math.Min(full, maxTime - item.StartTime), 0);
                if (duration != item.Duration)
                {
                    var command = new ItemStateCommand(item, item.StartTime, duration, item.StartTick, item.EndTick, item.Offset);
                    command.Execute();
                    commands.Add(command);
                }
            }
            return commands;
        }

        /// <summary>
        /// Back-video track: puts every separated sound under its clip again and collects the items
        /// that moved or changed length.
        /// </summary>
        public void RefreshItemControl(MediaPanel mediaPanel, ref List<TimeLineItemControl> changedList)
        {
            if (mediaPanel == null)
            {
                return;
            }
            foreach (var item in Children.OfType<TimeLineItemControl>())
            {
                MediaItem mItem = mediaPanel.GetMediaItemByID(item.ParentID);
                if (mItem == null)
                {
                    continue;
                }
                int clipIn = (item.Tag as SeparationAudioClipContent)?.ClipIn ?? 0;
                double startTime = mItem.StartTime + clipIn;
                double duration = Math.Max(Math.Min(item.EndTick - item.StartTick, mItem.Duration - clipIn), 0);
                if (startTime != item.StartTime || duration != item.Duration)
                {
                    item.StartTime = startTime;
                    item.Duration = duration;
                    changedList?.Add(item);
                }
                item.UnitSize = UnitSize;
                item.Left = GetLeft(item.StartTime);
                item.PlaceOnCanvas();
            }
        }
    }
}
