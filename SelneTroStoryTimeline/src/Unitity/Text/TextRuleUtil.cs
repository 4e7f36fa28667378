/*
 * Places new text clips on a timeline's text tracks and repairs neighbouring text clips after
 * edits. GetAddTextPanel and GetDragAddTextPanel first check the media under the time with
 * CanOperateText. Per-track checks then decide, through ref and out values, a start time, a
 * duration, a clip to select for replacement or a clip to trim. GetTextDuration cuts a length at
 * the next media text effect (less any transition) and at the timeline's max time, and
 * CalculateTextDuration does the same against the other clips on a track. The GetTextUpdateCommand
 * methods execute Delete and Trim text commands as they build them and return the executed
 * commands in order, so later checks in the same pass read panel state already changed by earlier
 * commands.
 */
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.CommandExtensions;
using SelneTro.StoryTimeline.TimeLine.Helper;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Text;
using SelneTro.StoryTimeline.UndoRedo;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SelneTro.StoryTimeline.Unitity.Text
{
    /// <summary>
    /// Holds only static helpers and one constant; every method reads live state from the panels
    /// and items passed in.
    /// </summary>
    public class TextRuleUtil
    {
        /// <summary>
        /// Read only by GetAddTextPanel: while fewer tracks than this exist, a placement that would
        /// have to trim a neighbouring clip gets a new track instead.
        /// </summary>
        const int MAX_TEXT_NUM = 3;//时间轴上面允许文字轨道最大的数量

        //是否可以文字允许文字的最大时间
        private static bool CanAddTextOfMaxTime(TimeLinePanel timeLinePanel, int startTime, ref int duration)
        {
            // Succeeds when at least GetMinFPS() units remain between startTime and the timeline's
            // max time, and shortens duration to that remainder when it would run past. Example:
            // max time 1000, startTime 950 and duration 100 give duration 50 and true; a startTime
            // past the max time gives a negative remainder and false. A request that already fits
            // leaves duration as passed.
            bool result = true;
            int maxtime = (int)timeLinePanel.GetMaxTime();
            int minFps = TimeConverter.GetMinFPS();
            int textTime = maxtime - startTime;
            if (textTime < minFps)
            {
                result = false;
            }
            else if (duration > textTime)
            {
                duration = textTime;
                result = true;
            }
            return result;
        }

        //时间位置上存在素材片段是否允许添加文字
        private static bool CanOperateText(TimeLinePanel timeLinePanel,int time)
        { 
            // Rejects a time that falls on a text-effect media item. It then looks at the child
            // two places after that item in the media panel, skipping the slot GetTextDuration
            // reads as a TransitionItem. If that child is a text effect, the result becomes
            // whether more than GetMinFPS() units separate the time from its start, replacing the
            // first check.
            bool result = true;
            MediaPanel mMdeiaPanel = timeLinePanel.GetMediaPanel();
            MediaItem mItem = timeLinePanel.GetMediaItemByTime(time);
            if (mItem != null)
            {
                result = !mItem.IsTextEffect;
                int mPositon = mMdeiaPanel.Children.IndexOf(mItem);
                // The index + 2 test against Count keeps the lookup inside Children; a child that
                // is not a MediaItem yields null and leaves the first result standing.
                MediaItem nextMItem = mPositon + 2 < mMdeiaPanel.Children.Count ? mMdeiaPanel.Children[mPositon + 2] as MediaItem : null;
                if (nextMItem != null && nextMItem.IsTextEffect)
                {
                    result = nextMItem.StartTime - time > TimeConverter.GetMinFPS();
                }
            }
            return result;
        }

        //所有文字轨道是否存在文字片段
        private static bool CanAddTextOfAllTextPanel(List<TextPanel> textPanelList, ref int time, out TextItem selectedTextItem, out int duration)
        {
            // Gathers the clips lying at time from every track, in track order, and lets only the
            // first one decide. A selected clip is returned with time moved to its start and
            // duration set to its length. An unselected clip, or no clip at all, gives false with
            // duration at the default.
            bool result = true;
            selectedTextItem = null;
            int defautTime = GetDefaultTextTime();
            duration = defautTime;
            List<TimeLineItemControl> elements = new List<TimeLineItemControl>();
            foreach (TextPanel textPanel in textPanelList)
            {
                List<TimeLineItemControl> temp = textPanel.GetElementsByTime(time, time);
                if (temp != null && temp.Count > 0)
                {
                    elements.AddRange(temp);
                }
            }

            if (elements != null && elements.Count > 0)
            {
                TimeLineItemControl item = elements.FirstOrDefault();
                result = item.IsSelected;
                if (item.IsSelected)
                {
                    selectedTextItem = item as TextItem;
                    time = (int)item.StartTime;
                    duration = (int)item.Duration;
                }
            }
            else
                result = false;

            return result;
        }

        //判断文字轨道是否允许添加片段
        private static bool CanAddText(TextPanel textPanel, ref int time, out TextItem selectedTextItem, out TextItem trimTextItem, out int duration)
        {
            // Works on one track. A clip at time behaves as in CanAddTextOfAllTextPanel. Otherwise
            // the child at GetIndexByTime(time) is taken as the next clip, and the gap up to its
            // start decides whether the default length fits, must shrink, must trim that clip, or
            // cannot fit.
            bool result = true;
            selectedTextItem = null;
            trimTextItem = null;
            int defaultTextTime = GetDefaultTextTime();
            duration = GetDefaultTextTime();

            List<TimeLineItemControl> elements = textPanel.GetElementsByTime(time, time);
            if (elements != null && elements.Count > 0)
            {
                TimeLineItemControl item = elements.FirstOrDefault();
                result = item.IsSelected;
                if (item.IsSelected)
                {
                    selectedTextItem = item as TextItem;
                    time = (int)item.StartTime;
                    duration = (int)item.Duration;
                }
            }
            else
            {
                // An index outside Children means no clip follows on this track, so only media
                // text effects and the max time can shorten the default length.
                int index = textPanel.GetIndexByTime(time);
                if (index >= 0 && textPanel.Children.Count > index)
                {
                    TextItem nextTextItem = textPanel.Children[index] as TextItem;
                    if (nextTextItem != null)
                    {
                        // Example: time 500 and a next clip starting at 560 give a gap of 60,
                        // short of the default 100.
                        int currentDuration = (int)nextTextItem.StartTime - time;
                        //时间轴上有文字
                        if (currentDuration < defaultTextTime)
                        {
                            int minFps = TimeConverter.GetMinFPS();
                            if (currentDuration < minFps)
                            {
                                selectedTextItem = null;
                                trimTextItem = null;
                                result = false;
                            }
                            else if (nextTextItem.IsTextEffect)
                            {
                                selectedTextItem = null;
                                trimTextItem = null;
                                // A following text-effect clip is never trimmed; the new clip ends
                                // one unit before it, so a gap of 60 gives duration 59.
                                duration = currentDuration - 1;
                                result = true;
                            }
                            else
                            {
                                // Checks what would remain of the next clip if it lost the
                                // overlap: Duration - 1 - (default - gap - 1). With default 100,
                                // gap 60 and a next clip of 80, that is 80 - 1 - 39 = 40. If 40 is
                                // under GetMinFPS() placement fails; otherwise the clip is handed
                                // back as trimTextItem and duration stays at the default.
                                if ((int)nextTextItem.Duration - 1 - (defaultTextTime - currentDuration - 1) < minFps)
                                {
                                    selectedTextItem = null;
                                    trimTextItem = null;
                                    result = false;
                                }
                                else
                                {
                                    selectedTextItem = null;
                                    trimTextItem = nextTextItem;
                                    result = true;
                                }
                            }
                        }
                        else
                        {
                            // A gap of at least the default lets the default length go in front of
                            // the next clip unchanged.
                            selectedTextItem = null;
                            trimTextItem = null;
                            result = true;
                        }
                    }
                }
                else
                {
                    //时间轴上面没文字
                    GetTextDuration(textPanel.GetTimeLinePanel(), time, ref duration);
                }
            }
            return result;
        }

        /// <summary>
        /// Drag-and-drop counterpart of CanAddText for a track already chosen by the drop. A
        /// text-effect clip under the time refuses the drop outright. Any other clip under the
        /// time, or the first clip after it, is resolved by GetDragAddText, and with no following
        /// clip only GetTextDuration shortens the default length.
        /// </summary>
        private static bool CanDragAddText(TextPanel textPanel, ref int time, out TextItem selectedTextItem, out TextItem trimTextItem, out int duration)
        {
            bool result = true;
            selectedTextItem = null;
            trimTextItem = null;
            int defautTime = GetDefaultTextTime();
            duration = GetDefaultTextTime();
            List<TimeLineItemControl> elements = textPanel.GetElementsByTime(time, time);
            if (elements != null && elements.Count > 0)
            {
                TextItem item = elements.FirstOrDefault() as TextItem;
                if (item != null)
                {
                    if (item.IsTextEffect)
                    {
                        selectedTextItem = null;
                        trimTextItem = null;
                        result = false;
                    }
                    else
                    {
                        result = GetDragAddText(item, ref time, ref selectedTextItem, ref trimTextItem, ref duration);
                    }
                }
            }
            else
            {
                int index = textPanel.GetIndexByTime(time);
                if (index >= 0 && textPanel.Children.Count > index)
                {
                    TextItem item = textPanel.Children[index] as TextItem;
                    if (item != null)
                    {
                        result = GetDragAddText(item, ref time, ref selectedTextItem, ref trimTextItem, ref duration);
                    }
                }
                else
                {
                    GetTextDuration(textPanel.GetTimeLinePanel(), time, ref duration);
                }
            }
            return result;
        }

        //计算拖拽文字文件
        private static bool GetDragAddText(TextItem textItem, ref int time, ref TextItem selectedTextItem, ref TextItem trimTextItem, ref int duration)
        {
            // Resolves a drop near one clip into one of four outcomes: replace it
            // (selectedTextItem set and time snapped to its start), insert and trim it
            // (trimTextItem set), insert without touching it, or refuse. Both ref item outputs
            // arrive null from CanDragAddText.
            bool result = true;
            int defaultTime = GetDefaultTextTime();
            int minFps = TimeConverter.GetMinFPS();
            int currentDuration = 0;
            //有残影的鼠标覆盖在这个片段上
            if (time > textItem.StartTime)
            {
                // Cursor inside the clip: a point within GetMinFPS() of its start counts as
                // dropping onto the clip itself, so time snaps to its start and the clip is
                // selected for replacement.
                if ((int)(time - textItem.StartTime) < minFps)
                {
                    time = (int)textItem.StartTime;
                    selectedTextItem = textItem;
                    trimTextItem = null;
                    result = true;
                }
                else
                {
                    // Otherwise the new clip would start inside this one. Its length is the
                    // default cut down by media text effects and the max time from the cursor
                    // time; GetTextDuration only ever shortens it. Below GetMinFPS() the drop
                    // fails; otherwise the existing clip is returned for trimming.
                    TimeLinePanel timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(textItem);
                    currentDuration = defaultTime;
                    GetTextDuration(timeLinePanel, time, ref currentDuration);
                    if (currentDuration < minFps)
                    {
                        selectedTextItem = null;
                        trimTextItem = null;
                        result = false;
                    }
                    else if (currentDuration <= defaultTime)
                    {
                        duration = currentDuration;
                        selectedTextItem = null;
                        trimTextItem = textItem;
                        result = true;
                    }
                    else
                    {
                        selectedTextItem = null;
                        trimTextItem = textItem;
                        result = true;
                    }
                }
            }
            else
            {
                //没有残影的鼠标覆盖在这个片段上
                currentDuration = (int)textItem.StartTime - time;
                // Cursor at or before the clip's start: a gap of up to GetMinFPS() snaps onto the
                // clip for replacement, as above.
                if (currentDuration <= minFps)
                {
                    selectedTextItem = textItem;
                    trimTextItem = null;
                    time = (int)textItem.StartTime;
                    result = true;
                }
                else if (currentDuration < defaultTime)
                {
                    //不足添加默认时间
                    if (currentDuration < minFps)
                    {
                        selectedTextItem = null;
                        trimTextItem = null;
                        result = false;
                    }
                    else if (textItem.IsTextEffect)
                    {
                        selectedTextItem = null;
                        trimTextItem = null;
                        duration = currentDuration - 1;
                        result = true;
                    }
                    else
                    {
                        // Same remainder test as in CanAddText, but a remainder below GetMinFPS()
                        // makes the dropped text replace the clip, snapping time to its start,
                        // instead of failing. Example: default 100, gap 60 and clip Duration 80
                        // leave 40.
                        if ((int)textItem.Duration - 1 - (defaultTime - currentDuration - 1) < minFps)
                        {
                            selectedTextItem = textItem;
                            trimTextItem = null;
                            result = true;
                            time = (int)textItem.StartTime;
                        }
                        else
                        {
                            selectedTextItem = null;
                            trimTextItem = textItem;
                            result = true;
                        }
                    }
                }
                else
                {
                    // A gap of at least the default lets the default length go in front of the
                    // clip without touching it.
                    selectedTextItem = null;
                    trimTextItem = null;
                    result = true;
                }
            }
            return result;
        }

        //获取文字轨道默认时间
        public static int GetDefaultTextTime()
        {
            // Shared default length, in the same time units as StartTime and Duration, used for
            // new clips and for the gap tests against neighbours.
            return 100;
        }

        //获取文字轨道
        public static TextPanel GetAddTextPanel(TimeLinePanel timeLinePanel, ref int time, out TextItem selectedTextItem, out TextItem trimTextItem, out int duration, out IExecuteCommand addTrackCommand)
        {
            // Picks the track a new text clip goes on and fills in time, duration and the item to
            // select or trim. The order is: media check, a selected clip at time on any track,
            // each track in turn via CanAddText, a new track, and finally the max-time limit.
            TextPanel textPanel = null;
            selectedTextItem = null;
            trimTextItem = null;
            addTrackCommand = null;
            duration = 0;
            // A failing media check returns null with every out value at its default and no track
            // added.
            if (!CanOperateText(timeLinePanel, time)) return null;

            List<TextPanel> textPanelList = timeLinePanel.GetTextPanel();
            if (CanAddTextOfAllTextPanel(textPanelList, ref time, out selectedTextItem, out duration))
            {//鼠标位置上面有文字
                // A selected clip here means the caller replaces that clip, so its own track is
                // returned.
                if (selectedTextItem != null)
                {
                    textPanel = VisualHelper.FindVisualParent<TextPanel>(selectedTextItem);
                }
            }
            else
            {
                foreach (TextPanel item in textPanelList)
                {
                    if (CanAddText(item, ref time, out selectedTextItem, out trimTextItem, out duration))
                    {
                        // The first track that accepts ends the search. If it would need a
                        // neighbour trimmed and fewer than MAX_TEXT_NUM tracks exist, the track is
                        // dropped and duration reset to the default, which sends the clip to a new
                        // track. With the limit reached, that track is used and trimTextItem stays
                        // set.
                        if (selectedTextItem == null || selectedTextItem.IsSelected)
                        {
                            if (trimTextItem != null && textPanelList.Count < MAX_TEXT_NUM)
                            {
                                textPanel = null;
                                duration = GetDefaultTextTime();
                            }
                            else
                            {
                                textPanel = item;
                            }
                            break;
                        }
                        else
                        {
                            selectedTextItem = null;
                            trimTextItem = null;
                        }
                    }
                }
            }

            //没有文字轨道
            if (textPanel == null)
            {
                // Clears any selection or trim from the track search, since the clip now goes on a
                // track of its own. Its length is then cut only for media text effects and the max
                // time.
                selectedTextItem = null;
                trimTextItem = null;
                GetTextDuration(timeLinePanel, time, ref duration);
                // AddTrackCommand runs here, before the method returns, and is handed out so the
                // caller holds it; AddTextPanel is read as the new track.
                addTrackCommand = new AddTrackCommand(timeLinePanel);
                addTrackCommand.Execute();
                textPanel = (addTrackCommand as AddTrackCommand).AddTextPanel as TextPanel;
            }

            // This last check can still return null after a new track was added above;
            // addTrackCommand then still holds the executed command.
            if (textPanel != null && !CanAddTextOfMaxTime(timeLinePanel, time, ref duration))
            {
                textPanel = null;
            }
            return textPanel;
        }

        public static bool GetDragAddTextPanel(TextPanel textPanel, ref int time, out TextItem selectedTextItem, out TextItem trimTextItem, out int duration)
        {
            selectedTextItem = null;
            trimTextItem = null;
            duration = 0;
            // The track is fixed by the drop, so no track is ever added. The same media gate and
            // final max-time limit as in GetAddTextPanel wrap CanDragAddText.
            TimeLinePanel timeLinePanel = textPanel.GetTimeLinePanel();
            if (!CanOperateText(timeLinePanel, time)) return false;

            bool result = CanDragAddText(textPanel, ref time, out selectedTextItem, out trimTextItem, out duration);

            if (result)
            {
                result = CanAddTextOfMaxTime(timeLinePanel, time, ref duration);
            }
            return result;
        }

        //计算文字可用时间
        public static void GetTextDuration(TimeLinePanel timeLinePanel, int time, ref int duration)
        {
            // Shortens duration so a clip starting at time stays clear of the next media text
            // effect and ends by the timeline's max time. Media children are scanned in order, and
            // the scan stops at the first MediaItem whose ContainElement is false or that starts
            // after the requested end.
            int startTime = time;
            int endTime = time + duration;
            MediaPanel mediaPanel = timeLinePanel.GetMediaPanel();
            int maxTime = (int)timeLinePanel.GetMaxTime();
            foreach (var mItem in mediaPanel.Children)
            {
                MediaItem mediaItem = mItem as MediaItem;
                if (mediaItem != null)
                {
                    if (!mediaItem.ContainElement)
                    {
                        break;
                    }
                    if (mediaItem.StartTime > endTime)
                    {
                        break;
                    }
                    if (mediaItem.IsTextEffect)
                    {
                        // The TransitionItem is read from the child just before the media item, so
                        // a media item at index 0 is never checked.
                        int mediaPosition = mediaPanel.Children.IndexOf(mediaItem);
                        if (mediaPosition > 0)
                        {
                            TransitionItem transitionItem = mediaPanel.Children[mediaPosition - 1] as TransitionItem;
                            if (transitionItem != null && transitionItem.ContainElement)
                            {
                                //有转场
                                int transitionTime = int.Parse((transitionItem.Tag as AddTransitionContent).Out);
                                // With a transition, the cut point is the effect's start minus the
                                // transition's Out value parsed as an integer; int.Parse throws on
                                // text that is not a number. Example: time 300, duration 100, an
                                // effect at 350 and Out of 20 give 350 - 20 - 300 = 30.
                                if (endTime > mediaItem.StartTime - transitionTime && startTime < mediaItem.StartTime - transitionTime)
                                {
                                    duration = (int)mediaItem.StartTime - transitionTime - startTime;
                                    break;
                                }
                            }
                            else if (endTime > mediaItem.StartTime && startTime < mediaItem.StartTime)//无转场
                            {
                                // Without a transition the clip ends one unit before the effect:
                                // time 300, duration 100 and an effect at 350 give 49. Only spans
                                // that cross the cut point are changed.
                                duration = (int)mediaItem.StartTime - 1 - startTime;
                                break;
                            }
                        }
                    }
                }
            }
            // A span running past the max time ends at it, and a remainder below GetMinFPS()
            // becomes 0. Example: max 1000, time 960 and duration 100 give 40, or 0 if 40 is under
            // GetMinFPS().
            if (startTime < maxTime && endTime > maxTime)
            {
                int imageDuration = maxTime - startTime;
                if (imageDuration < TimeConverter.GetMinFPS())
                {
                    imageDuration = 0;
                }
                duration = imageDuration;
            }
        }

        //计算文字时间
        private static int CalculateTextDuration(TextPanel textPanel, TextItem textItem)
        {
            // Works out how long textItem may stay given the other clips on its track. The first
            // clip in child order that qualifies decides, and the scan stops at a clip starting
            // after textItem's end.
            int startTime = (int)textItem.StartTime;
            int endTime = startTime + (int)textItem.Duration;

            int duration = (int)textItem.Duration;
            int position = textPanel.Children.IndexOf(textItem);
            foreach (var item in textPanel.Children)
            {
                TextItem mediaItem = item as TextItem;
                if (mediaItem != null && mediaItem != textItem)
                {
                    if (mediaItem.StartTime > endTime)
                    {
                        break;
                    }
                    int index = textPanel.Children.IndexOf(mediaItem);
                    // First case: textItem's end falls strictly inside the other clip, or the
                    // other clip is a later text effect that ends before that end. textItem is
                    // then cut to end one unit before the other clip starts: start 200, Duration
                    // 100 and another clip at 250 give 49.
                    if (((endTime > mediaItem.StartTime && endTime < mediaItem.StartTime + mediaItem.Duration)) ||
                        endTime > mediaItem.StartTime + mediaItem.Duration && position < index && mediaItem.IsTextEffect)
                    {
                        duration = (int)(mediaItem.StartTime - 1 - startTime);
                        break;
                    }
                    else if (startTime < mediaItem.StartTime + mediaItem.Duration && endTime > mediaItem.StartTime + mediaItem.Duration)
                    {
                        // The clip is cut to end where the overlapped clip starts; if that clip
                        // starts first, the result is 0 or less and the clip is deleted.
                        duration = (int)(endTime - mediaItem.StartTime);
                        // Second case: the other clip ends inside textItem, and the two lines work
                        // out to the other clip's start minus textItem's start. Start 200 and
                        // Duration 100 with a non-effect clip at 220..260 give 100 - (300 - 220) =
                        // 20; with a clip at 150..250 they give 100 - 150 = -50.
                        duration = (int)textItem.Duration - duration;
                        break;
                    }
                }
            }
            TimeLinePanel timeLinePanel = textPanel.GetTimeLinePanel();
            // Text-effect clips keep whatever the track scan allowed; other clips are also cut by
            // media text effects and the max time.
            if (!textItem.IsTextEffect)
            {
                GetTextDuration(timeLinePanel, startTime, ref duration);
            }

            return duration;
        }

        public static List<IExecuteCommand> GetTextUpdateCommand(TimeLinePanel timeLinePanel, TextItem currentItem)
        {
            // Re-checks every non-effect clip on every track after an edit to currentItem,
            // executing each delete or trim at once and returning the executed commands in order.
            // currentItem may be null, and then only the CalculateTextDuration cuts apply.
            List<IExecuteCommand> list = new List<IExecuteCommand>();
            // Holds a time value from GetMinFPS(): a remaining tail shorter than this is deleted
            // rather than trimmed.
            double width = TimeConverter.GetMinFPS();
            foreach (var item in timeLinePanel.GetTextPanel())
            {
                // Called before any StartTime on the track is read in this pass.
                item.UpdateAllStartTime();
                // Iterates a copy of the children, so commands that change Children do not disturb
                // the loop.
                foreach (TextItem mediaItem in item.Children.OfType<TextItem>().ToList())
                {
                    if (mediaItem != null && !mediaItem.IsTextEffect)
                    {
                        int duration = CalculateTextDuration(item, mediaItem);
                        if (duration <= 0)
                        {
                            // A clip left with no length is deleted, except currentItem itself.
                            if (currentItem?.ID != mediaItem.ID)
                            {
                                DeleteTextCommand deleteImageCommand = new DeleteTextCommand(item, new List<TimeLineItemControl>() { mediaItem });
                                deleteImageCommand.Execute();
                                list.Add(deleteImageCommand);
                            }
                        }
                        else if (duration < mediaItem.Duration && duration > 0)
                        {
                            // Trims from the right by the negative difference: Duration 100 and an
                            // allowed 60 pass -40.
                            int timeDuration = duration - (int)mediaItem.Duration;
                            TrimTextCommand trimImageCommand = new TrimTextCommand(timeLinePanel, mediaItem, HorizontalAlignment.Right, timeDuration, true);
                            trimImageCommand.Execute();
                            list.Add(trimImageCommand);
                        }
                        else if (currentItem != null && currentItem.ID != mediaItem.ID && VisualHelper.FindVisualParent<TextPanel>(currentItem) == item)
                        {
                            double currentStartTime = currentItem.StartTime;
                            double currentEndTime = currentItem.StartTime + currentItem.Duration;
                            double startTime = mediaItem.StartTime;
                            double endTime = mediaItem.StartTime + mediaItem.Duration;
                            // A clip lying wholly within currentItem is removed.
                            if (startTime >= currentStartTime && endTime <= currentEndTime)
                            {
                                DeleteTextCommand deleteImageCommand = new DeleteTextCommand(item, new List<TimeLineItemControl>() { mediaItem });
                                deleteImageCommand.Execute();
                                list.Add(deleteImageCommand);
                            }
                            else if (currentStartTime <= startTime && startTime < currentEndTime && currentEndTime < endTime)
                            {
                                // currentItem covers the clip's head. A tail shorter than
                                // GetMinFPS() is deleted; otherwise the head is trimmed from the
                                // left. A clip at 400..500 with currentItem at 350..460 leaves a
                                // tail of 40, so the left edge moves by 60 to 460.
                                if (endTime - currentEndTime < width)
                                {
                                    DeleteTextCommand deleteTextCommand = new DeleteTextCommand(item, new List<TimeLineItemControl>() { mediaItem });
                                    deleteTextCommand.Execute();
                                    list.Add(deleteTextCommand);
                                }
                                else
                                {
                                    int value = (int)(currentEndTime - startTime);
                                    TrimTextCommand trimTextCommand = new TrimTextCommand(timeLinePanel, mediaItem, HorizontalAlignment.Left, value, true);

                                    trimTextCommand.Execute();
                                    list.Add(trimTextCommand);
                                }
                            }
                            else if (currentStartTime >= startTime && currentEndTime < endTime)
                            {
                                // currentItem starts inside the clip and ends before it, and the
                                // same left trim by currentEnd - start runs. A clip at 400..500
                                // with currentItem at 420..460 is trimmed by 60 and becomes
                                // 460..500, losing the part before currentItem as well.
                                if (endTime - currentEndTime < width)
                                {
                                    DeleteTextCommand deleteTextCommand = new DeleteTextCommand(item, new List<TimeLineItemControl>() { mediaItem });
                                    deleteTextCommand.Execute();
                                    list.Add(deleteTextCommand);
                                }
                                else
                                {
                                    int value = (int)(currentEndTime - startTime);
                                    TrimTextCommand trimTextCommand = new TrimTextCommand(timeLinePanel, mediaItem, HorizontalAlignment.Left, value, true);
                                    trimTextCommand.Execute();
                                    list.Add(trimTextCommand);
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        public static List<IExecuteCommand> GetTextUpdateCommandOfTrim(TimeLinePanel timeLinePanel, TextItem currentItem, HorizontalAlignment alignment, int time)
        {
            // Repairs the other clips on currentItem's track after it was trimmed. Returns null
            // when currentItem has no TextPanel parent, and an empty list unless alignment is Left
            // with a negative time or Right with a positive time.
            TextPanel textPanel = VisualHelper.FindVisualParent<TextPanel>(currentItem);
            if (textPanel == null) return null;

            List<IExecuteCommand> list = new List<IExecuteCommand>();
            int minFps = TimeConverter.GetMinFPS();

            // A copy without currentItem, so the clip being trimmed is never altered by this pass.
            List<TextItem> children = textPanel.Children.OfType<TextItem>().ToList<TextItem>();
            children.Remove(currentItem);

            if (alignment == HorizontalAlignment.Left && time < 0)
            {
                foreach (var item in children)
                {
                    int duration = CalculateTextDuration(textPanel, item);
                    // Clips left shorter than GetMinFPS() are deleted; the else branch trims only
                    // clips that lost some length.
                    if (duration < minFps)
                    {
                        DeleteTextCommand dc = new DeleteTextCommand(textPanel, new List<TimeLineItemControl>() { item as TimeLineItemControl });
                        dc.Execute();
                        list.Add(dc);
                    }
                    else if (duration < item.Duration)
                    {
                        // The right edge is pulled in: Duration 100 and an allowed 60 give a
                        // timeoffset of -40 and a width for 39 units from StartTime + 61, negated.
                        // Unlike GetTextUpdateCommand, these trims pass a CalcuateWidth result and
                        // false rather than a time difference and true.
                        int timeoffset = duration - (int)item.Duration;
                        double startTime = item.StartTime + duration + 1;
                        double width = -timeLinePanel.CalcuateWidth(startTime, Math.Abs(timeoffset + 1));
                        TrimTextCommand ic = new TrimTextCommand(timeLinePanel, item as TimeLineItemControl, HorizontalAlignment.Right, width, false);
                        ic.Execute();
                        list.Add(ic);
                    }
                }
            }
            else if (alignment == HorizontalAlignment.Right && time > 0)
            {
                foreach (var item in children)
                {
                    int duration = CalculateTextDuration(textPanel, item);
                    if (duration < minFps)
                    {
                        DeleteTextCommand dc = new DeleteTextCommand(textPanel, new List<TimeLineItemControl>() { item });
                        dc.Execute();
                        list.Add(dc);
                    }
                    else if (duration < item.Duration)
                    {
                        // The clip is trimmed from the left by its excess plus one: Duration 100
                        // and an allowed 60 give a width for 41 units from its StartTime.
                        int timeoffset = (int)(item.Duration) - duration;
                        double width = timeLinePanel.CalcuateWidth(item.StartTime, timeoffset + 1);
                        TrimTextCommand ic = new TrimTextCommand(timeLinePanel, item, HorizontalAlignment.Left, width, false);
                        ic.Execute();
                        list.Add(ic);
                    }
                }
            }
            return list;
        }

        public static List<IExecuteCommand> GetTextUpdateCommandOfMove(TimeLinePanel timeLinePanel, TextItem currentItem)
        {
            // Repairs the other clips on currentItem's track after it was moved, then fits
            // currentItem itself against media. Returns null when currentItem has no TextPanel
            // parent. Text-effect neighbours are never changed.
            TextPanel textPanel = VisualHelper.FindVisualParent<TextPanel>(currentItem);
            if (textPanel == null) return null;

            List<IExecuteCommand> list = new List<IExecuteCommand>();
            int minFps = TimeConverter.GetMinFPS();

            List<TextItem> children = (textPanel.Children.OfType<TextItem>()).ToList<TextItem>();
            children.Remove(currentItem);

            // Bounds are cast to int, so fractional StartTime or Duration values are truncated
            // before the comparisons.
            int currentStartTime = (int)(currentItem.StartTime);
            int currentEndTime = (int)(currentItem.StartTime + currentItem.Duration);

            foreach (var item in children)
            {
                int startTime = (int)(item.StartTime);
                int endTime = (int)(item.StartTime + item.Duration);
                if (!item.IsTextEffect)
                {
                    // A clip that starts before currentItem and runs into it. value is the part
                    // before currentItem plus one; below GetMinFPS() the clip is deleted.
                    // Otherwise its right edge is pulled back by the overlap endTime -
                    // currentStartTime.
                    if (endTime > currentStartTime && startTime < currentStartTime)
                    {
                        double value = currentStartTime - startTime + 1;
                        if (value < minFps)
                        {
                            DeleteTextCommand dc = new DeleteTextCommand(textPanel, new List<TimeLineItemControl>() { item as TimeLineItemControl });
                            dc.Execute();
                            list.Add(dc);
                        }
                        else
                        {
                            value = endTime - currentStartTime;
                            // endTime - value equals currentStartTime, so the width covers
                            // currentStartTime to endTime.
                            double width = -timeLinePanel.CalcuateWidth(endTime - value, value);
                            TrimTextCommand ic = new TrimTextCommand(timeLinePanel, item as TimeLineItemControl, HorizontalAlignment.Right, width, false);
                            ic.Execute();
                            list.Add(ic);
                        }
                    }
                    // This case never overlaps the previous one, which needs startTime below
                    // currentStartTime. A clip starting inside currentItem keeps its part after
                    // currentItem's end: with currentItem at 300..400 and a clip at 350..500, the
                    // remainder is 100 and the left edge moves by 50 to 400. A remainder under
                    // GetMinFPS(), including a clip wholly covered, deletes the clip.
                    if (currentEndTime > startTime && currentStartTime <= startTime)
                    {
                        double value = endTime - currentEndTime;
                        if (value < minFps)
                        {
                            DeleteTextCommand dc = new DeleteTextCommand(textPanel, new List<TimeLineItemControl>() { item as TimeLineItemControl });
                            dc.Execute();
                            list.Add(dc);
                        }
                        else
                        {
                            value = currentEndTime - startTime;
                            double width = timeLinePanel.CalcuateWidth(startTime, value);
                            TrimTextCommand ic = new TrimTextCommand(timeLinePanel, item as TimeLineItemControl, HorizontalAlignment.Left, width, false);
                            ic.Execute();
                            list.Add(ic);
                        }
                    }
                }
            }
            // The moved clip is then cut by media text effects and the max time, and trimmed from
            // the right by the negative difference, as in GetTextUpdateCommand.
            if (!currentItem.IsTextEffect)
            {
                int duration = (int)currentItem.Duration;
                GetTextDuration(timeLinePanel, currentStartTime, ref duration);
                if (duration < currentItem.Duration)
                {
                    double timeDuration = duration - (int)currentItem.Duration;
                    TrimTextCommand trimTextCommand = new TrimTextCommand(timeLinePanel, currentItem, HorizontalAlignment.Right, timeDuration, true);
                    trimTextCommand.Execute();
                    list.Add(trimTextCommand);
                }
            }
            return list;
        }

        //倒带添加，验证文字是否隐藏，宽度改变
        public static List<IExecuteCommand> GetTextUpdateCommandOfMedia(TimeLinePanel timeLinePanel, MediaItem mItem)
        {
            double width = TimeConverter.GetMinFPS();
            List<IExecuteCommand> list = new List<IExecuteCommand>();

            // After media item mItem changes, re-runs the move repair for each text clip whose
            // ParentID matches mItem's ID, track by track. Commands run as they are built, so each
            // clip's repair sees the results of those before it, and the lists are joined in that
            // order.
            foreach (var item in timeLinePanel.GetTextPanel())
            {
                var textItemList = (from d in item.Children.OfType<TextItem>()
                                    where d.ParentID == mItem.ID
                                    select d).ToList();
                foreach (TextItem tItem in textItemList)
                {
                    List<IExecuteCommand> cmdList = GetTextUpdateCommandOfMove(timeLinePanel, tItem);
                    if (cmdList != null && cmdList.Count > 0)
                    {
                        list.AddRange(cmdList);
                    }
                }
            }
            return list;
        }
    }
}
