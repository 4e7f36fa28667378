/*
 * Places, resizes, moves and removes transition items between two clips in the media panel,
 * keeping CommandFactory, the operator's transition log and the playhead in step. A transition
 * sits in a child slot between two MediaItems, and its Tag holds an AddTransitionContent whose In
 * and Out strings are frame counts taken from the left and right clip. Adding fits the requested
 * type and length with CanApplyTransionType, then CanApplyTransion, fills the slot, lets
 * TransitionUtil shift the neighbours and registers a command. Moving and editing pass the item to
 * TransitionUtil.ChangedDuration before rewriting its counts; adding, moving and deleting end by
 * refreshing MediaVideoUnitity and start times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SelneTro.Models.Model;
using SelneTro.Common.Utls;
using SelneTro.Common.Base;
using SelneTro.Models.JsonModels;
using SelneTro.Bll.Services;
using SelneTro.Common.Log4Net;
using SelneTro.Bll.Interfaces;
using SelneTro.Models.Interfaces;
using SelneTro.Bll.Factoty;
using SelneTro.Models;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.CommandExtensions;
using SelneTro.StoryTimeline.UndoRedo;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.Unitity;
using TransitionType = SelneTro.Models.Model.EnumType.TransitionType;

namespace SelneTro.StoryTimeline.TimeLine.Unitity
{
    /// <summary>
    /// Holds nothing beyond the three panel and manager references; item positions, lengths and
    /// commands live in the panels, the transition contents and CommandFactory, so results depend
    /// only on the panel state at the time of each call.
    /// </summary>
    public class TransitionUnitity
    {
        /// <summary>
        /// Its Children hold clips and transitions in timeline order; every index taken or passed
        /// by the methods below is an index into this collection.
        /// </summary>
        MediaPanel mediaPanel;

        /// <summary>
        /// Source of pause, seek, selection, the play line and the video panel, and also of the
        /// operator manager.
        /// </summary>
        TimeLinePanel timeLinePanel;

        /// <summary>
        /// Shared with the timeline panel; its OptData.Logs._transitions list is the record of
        /// placed transitions that add and re-add keep in step.
        /// </summary>
        OptManager operatorManage;

        //默认的过度时间（秒）
        double defaultTransitionDuration = 1;

        //默认时间
        double defaultMinDuration = 0.25;

        //转场时间一定是时间轴步长的整数倍
        readonly double[] TransitionTimes = { 0.25, 0.5, 1.0, 1.5, 2.0 };

        /// <summary>
        /// 素材窗口的转场方法
        /// </summary>
        /// <param name="mediaPanel"></param>
        public TransitionUnitity(MediaPanel mediaPanel)
        {
            // Built from the media panel: the time line and its Operator are fetched from it, so
            // both constructors end with the same three references.
            this.mediaPanel = mediaPanel;
            //素材窗口获取时间轴，操作管理器保持和时间轴的一致
            timeLinePanel = mediaPanel.GetTimeLinePanel();
            operatorManage = timeLinePanel.Operator;
        }

        /// <summary>
        /// 时间轴窗口的转场方法
        /// </summary>
        /// <param name="timeLinePanel"></param>
        public TransitionUnitity(TimeLinePanel timeLinePanel)
        {
            // Mirror of the other constructor, here fetching the media panel from the time line.
            this.timeLinePanel = timeLinePanel;
            //获取时间轴里的媒体窗口
            mediaPanel = this.timeLinePanel.GetMediaPanel();
            //获取时间轴的管理器
            operatorManage = this.timeLinePanel.Operator;
        }

        /// <summary>
        /// 获得上一个选择元素的索引
        /// </summary>
        /// <returns></returns>
        private int GetTransitionIndex()
        {
            int index = -1;
            var selectedItems = mediaPanel.Children.OfType<ISelectable>();
            if (selectedItems != null)
            {
                var item = selectedItems.FirstOrDefault(t => t.IsSelected);
                if (item != null)
                {
                    //选择的是素材，再隔一个也是素材时，返回中间的位置
                    if (item is MediaItem)
                    {
                        var mediaItem = item as MediaItem;
                        var prevIndex = mediaPanel.Children.IndexOf(mediaItem);
                        if (mediaPanel.Children.Count > prevIndex + 2 && (mediaPanel.Children[prevIndex + 2] as MediaItem).ContainElement)
                        {
                            index = prevIndex + 1;
                        }
                    }//选择的是过渡的图片 如果任然是过渡1.1上一个是素材2.在判断下一个是素材，不是过渡
                    else if (item is TransitionItem)
                    {
                        var transition = item as TransitionItem;
                        var prevIndex = mediaPanel.Children.IndexOf(transition);
                        var preVideo = mediaPanel.Children[prevIndex - 1] as MediaItem;
                        var nextVideo = mediaPanel.Children[prevIndex + 1] as MediaItem;
                        if (preVideo.ContainElement && nextVideo.ContainElement)
                        {
                            index = prevIndex;
                        }
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// 添加过渡
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="tranType">过渡类型</param>
        /// <returns></returns>
        public TimeLineItemControl AddTransition(MaterialModel data, int index, TransitionType tranType, double duration)
        {
            // The slot at index is expected to hold the TransitionItem that CreateTransition
            // fills, with clips at index - 1 and index + 1; neither neighbour is range-checked, so
            // index must be interior. A missing clip or an empty clip (ContainElement false) on
            // either side returns null with nothing changed.
            var preVideo = mediaPanel.Children[index - 1] as MediaItem;
            var nextVideo = mediaPanel.Children[index + 1] as MediaItem;
            if (preVideo == null || !preVideo.ContainElement || nextVideo == null || !nextVideo.ContainElement)
            {
                return null;
            }
            // Two attempts: CanApplyTransionType may swap Cross for In or Out and shorten the
            // length; if it refuses, the original request is restored and CanApplyTransion tries
            // again, keeping the type and only stepping the length down. Copies are passed by ref
            // so the first attempt's changes cannot leak into the second.
            TransitionType transitionType = tranType;

            double _duration = duration;
            if (!CanApplyTransionType(preVideo, nextVideo, ref transitionType, ref _duration))
            {
                transitionType = tranType;
                _duration = duration;
                if (!CanApplyTransion(preVideo, nextVideo, ref transitionType, ref _duration))
                {
                    //不能添加过渡
                    return null;
                }
            }
            // From here the fitted type and length replace the arguments, so the content, the item
            // and the seek all use the fitted values.
            tranType = transitionType;
            duration = _duration;

            // Playback stops before any child is resized.
            timeLinePanel.Pause();

            AddClipContent videoData = preVideo.Tag as AddClipContent;
            AddClipContent nextVideoData = nextVideo.Tag as AddClipContent;
            MessengerHelper.SendSyn<bool>(TimeLineTokenType.CloseEdit, true);
            //操作记录
            SingletonBase<UserOperateDataService>.Instance.MeterialOperate(UserOperateLogType.AddToTimeLine, data.DisplayName,OperateCommand.Add, "Use Transit:" + data.DisplayName);

            // The content is built from both clips' AddClipContent and the operator's OptData. A
            // null result returns after logging; by then playback is paused and the usage record
            // sent, but no item has been touched.
            AddTransitionContent content = TransitionUtil.CreateTransitionContent(videoData, nextVideoData, tranType, data, duration, this.operatorManage.OptData);
            if (content == null)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "create AddTransitionContent fail.");
                return null;
            }

            // Fills the placeholder and lets TransitionUtil shift the neighbours;
            // tranItem.Duration is then the In + Out frame total.
            var tranItem = AddTransition(content, index);

            // Seeks into the middle of the transition: preVideo StartTime 100, Duration 50 and a
            // 25-frame transition give 100 + 50 - 1 + 12.5 = 161.5, truncated to 161.
            double sTime = preVideo.StartTime + preVideo.Duration - 1 + tranItem.Duration / 2.0;
            timeLinePanel.Seek((int)sTime, isSendSeekCommand: true);

            operatorManage.OptData.Logs._transitions.Add(content);

            // The command is built from the same content and registered only when TransitionUpdate
            // returns one.
            TransitionUpdate update = new TransitionUpdate();
            var commandMode = update.GetAddCommand(content);
            if (commandMode != null)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(commandMode);
            }
            // Neighbour lengths changed, so start times are recomputed before the video and the
            // video panel are refreshed.
            mediaPanel.UpdateAllStartTime();
            var mediaVUnitity = new MediaVideoUnitity(timeLinePanel);
            mediaVUnitity.UpdateVideo();
            timeLinePanel.InvalidateVisual();
            timeLinePanel.GetVideoPanel().UpdateAllStartTime();
            return tranItem;
        }

        /// <summary>
        /// 检查两个媒体内容的过渡时间是否能够满足你设置的时间
        /// </summary>
        /// <param name="preItem"></param>
        /// <param name="nextItem"></param>
        /// <param name="tranType"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        private bool CanApplyTransionType(MediaItem preItem, MediaItem nextItem, ref TransitionType tranType, ref double duration)
        {
            // Fits a request by trading type before length: In and Out lose one TransitionTimes
            // step at a time while the shortened clip would keep fewer than mediaMinDuration (3)
            // frames, and Cross falls back to Out when the left clip is too short or to In when
            // the right one is. tranType and duration come back changed even when false is
            // returned.
            bool flag = true;
            //媒体来经过TimeLinePanel计算源头不一样，检查时用素材实际的时长
            int mediaMinDuration = 3;
            // Item durations are only the fallback; when a Tag is an AddClipContent the frame
            // count comes from the clip's own In and Out through GetDuration.
            double preDuration = preItem.Duration;
            double nextDuration = nextItem.Duration;
            AddClipContent preVideoData = preItem.Tag as AddClipContent;
            if (preVideoData != null)
            {
                preDuration = GetDuration(preVideoData);
            }
            AddClipContent nextVideoData = nextItem.Tag as AddClipContent;
            if (nextVideoData != null)
            {
                nextDuration = GetDuration(nextVideoData);
            }

            // tranFrame is the requested length in frames; tranMinFrame is the length of the
            // shortest allowed transition (defaultMinDuration), truncated to int.
            double tranFrame = TimeConverter.ConverterToFrame(duration);

            int tranMinFrame = (int)TimeConverter.ConverterToFrame(defaultMinDuration);

            switch (tranType)
            {
                case TransitionType.In:
                    {
                        // In takes every frame from the left clip. Example, if 1.0 converts to 25
                        // frames and 0.25 to 6: a 30-frame clip keeps 5 and passes; a 26-frame
                        // clip keeps 1, and since 26 - 6 > 3 the length drops to 0.5 and is
                        // checked again.
                        if (preDuration - tranFrame < mediaMinDuration)
                        {
                            if (preDuration - tranMinFrame > mediaMinDuration)
                            {
                                duration = GetPreTransitionTime(duration);
                                flag = CanApplyTransionType(preItem, nextItem, ref tranType, ref duration);
                            }
                            else
                            {
                                // Even the shortest transition would leave too little of the clip,
                                // so the request is refused.
                                flag = false;
                            }
                        }
                    }
                    break;
                case TransitionType.Cross:
                    {
                        // The left clip gives frames(duration / 2) and the right clip the
                        // remainder, so an odd total puts the extra frame on the right: 25 frames
                        // give 12 and 13.
                        int preTransitionFrame = (int)TimeConverter.ConverterToFrame(duration / 2);
                        int nextFrame = (int)tranFrame - preTransitionFrame;
                        int nextMinFrame = tranMinFrame / 2;
                        // Only one side is repaired per call: a short left clip turns the request
                        // into Out, which takes every frame from the right clip, and the recursive
                        // call then applies the Out rules, including any shortening.
                        if (preDuration - preTransitionFrame < mediaMinDuration)
                        {

                            //第一个视频播放不到x帧
                            //判断第二个视频能否加上第二部分的过渡
                            tranType = TransitionType.Out;
                            flag = CanApplyTransionType(preItem, nextItem, ref tranType, ref duration);
                        }
                        else if (nextDuration - nextFrame < mediaMinDuration)//判断第二个视频能否播放
                        {
                            //第二个视频播放不到x帧
                            //判断第一个视频能否加上第一部分的过渡
                            tranType = TransitionType.In;
                            // A short right clip turns the request into In instead, loading the
                            // left clip with the whole length.
                            flag = CanApplyTransionType(preItem, nextItem, ref tranType, ref duration);
                        }
                    }
                    break;
                case TransitionType.Out:
                    {
                        // Out mirrors In, testing the right clip.
                        if (nextDuration - tranFrame < mediaMinDuration)
                        {
                            if (nextDuration - tranMinFrame > mediaMinDuration)
                            {
                                duration = GetPreTransitionTime(duration);
                                flag = CanApplyTransionType(preItem, nextItem, ref tranType, ref duration);
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                    }
                    break;
            }
            // The length bound is applied after all fitting, so a request below defaultMinDuration
            // that needed no fitting is still refused.
            return flag && duration >= defaultMinDuration;
        }

        /// <summary>
        /// Frame count of a clip's used range, counting both ends: if ClipHelper.GetWithoutSpeed
        /// maps In and Out to 10 and 34, the result is 25. In and Out are stored as strings and
        /// parsed with int.Parse, which throws on text that is not an integer.
        /// </summary>
        private int GetDuration(AddClipContent clipContent)
        {
            double speed = ClipHelper.GetSpeed(clipContent.Resource);
            int inv = int.Parse(clipContent.In);
            int outv = int.Parse(clipContent.Out);
            ClipHelper.GetWithoutSpeed(speed, inv, outv, out int _in, out int _out);
            return _out - _in + 1;
        }

        /// <summary>
        /// 检查两个媒体内容的最大过渡时间是否能够满足你设置的时间
        /// </summary>
        /// <param name="preItem"></param>
        /// <param name="nextItem"></param>
        /// <param name="tranType"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        private bool CanApplyTransion(MediaItem preItem, MediaItem nextItem, ref TransitionType tranType, ref double duration)
        {
            // Unlike CanApplyTransionType this never changes tranType; it only steps duration down
            // the TransitionTimes ladder, one step per recursion, until the affected clip keeps at
            // least mediaMinDuration frames. It refuses when the frames taken are below the
            // minimum share or the length cannot shrink any further.
            bool flag = true;
            //媒体来经过TimeLinePanel计算源头不一样，检查时用素材实际的时长
            int mediaMinDuration = 3;
            double preDuration = preItem.Duration;
            double nextDuration = nextItem.Duration;
            AddClipContent preVideoData = preItem.Tag as AddClipContent;
            if (preVideoData != null)
            {
                preDuration = GetDuration(preVideoData);
            }
            AddClipContent nextVideoData = nextItem.Tag as AddClipContent;
            if (nextVideoData != null)
            {
                nextDuration = GetDuration(nextVideoData);
            }

            double tranFrame = TimeConverter.ConverterToFrame(duration);

            int tranMinFrame = (int)TimeConverter.ConverterToFrame(defaultMinDuration);
            // Frames the transition takes from the left and right clip; only the sides the type
            // touches are filled.
            int preAppTransition = 0;
            int nextAppTransition = 0;

            switch (tranType)
            {
                case TransitionType.In:
                    {
                        // Example, if 1.0 converts to 25 frames: a 26-frame left clip fails 26 -
                        // 25 < 3, so the length steps to 0.5 and the check repeats with the
                        // smaller share.
                        preAppTransition = (int)TimeConverter.ConverterToFrame(duration);
                        if (preDuration - preAppTransition < mediaMinDuration)
                        {
                            // A share already smaller than the minimum transition cannot be
                            // shortened into range.
                            if (preAppTransition < tranMinFrame)
                            {
                                flag = false;
                            }
                            else
                            {
                                // At or below defaultMinDuration there is no lower step, so
                                // recursion stops with false.
                                if (duration <= defaultMinDuration)
                                {
                                    flag = false;
                                }
                                else
                                {
                                    duration = GetPreTransitionTime(duration);
                                    //只能减少到前一个时间段
                                    flag = CanApplyTransion(preItem, nextItem, ref tranType, ref duration);
                                }
                            }
                        }
                    }
                    break;
                case TransitionType.Cross:
                    {
                        // Same split as in CanApplyTransionType, and the minimum is split the same
                        // way: a 7-frame minimum gives 3 on the left and 4 on the right.
                        preAppTransition = (int)TimeConverter.ConverterToFrame(duration / 2);
                        nextAppTransition = (int)(TimeConverter.ConverterToFrame(duration) - preAppTransition);
                        int preMinFrame = tranMinFrame / 2;
                        int nextMinFrame = tranMinFrame - preMinFrame;
                        // The left side is tested first; when it fails, the right side is checked
                        // only in the recursive call at the shorter length.
                        if (preDuration - preAppTransition < mediaMinDuration)
                        {
                            if (preAppTransition < preMinFrame)//第一个视频播放不到x帧 
                            {
                                flag = false;
                            }
                            else
                            {
                                if (duration == defaultMinDuration)
                                {
                                    flag = false;
                                }
                                else
                                {
                                    // GetPreTransitionTime moves to the previous TransitionTimes
                                    // entry, for example 1.5 to 1.0, so each recursion shrinks
                                    // both shares.
                                    duration = GetPreTransitionTime(duration);
                                    //只能减少到前一个时间段
                                    flag = CanApplyTransion(preItem, nextItem, ref tranType, ref duration);
                                }
                            }
                        }
                        else if (nextDuration - nextAppTransition < mediaMinDuration)//判断第二个视频能否播放
                        {
                            // Mirror of the left-side test, for the right clip's share and its
                            // half of the minimum.
                            if (nextAppTransition < nextMinFrame)//第二个视频播放不到前x帧 
                            {
                                flag = false;
                            }
                            else
                            {
                                if (duration == defaultMinDuration)
                                {
                                    flag = false;
                                }
                                else
                                {
                                    duration = GetPreTransitionTime(duration);
                                    //只能减少到前一个时间段
                                    flag = CanApplyTransion(preItem, nextItem, ref tranType, ref duration);
                                }
                            }
                        }
                    }
                    break;
                case TransitionType.Out:
                    {
                        // Out loads the right clip only; the same step-down applies.
                        nextAppTransition = (int)TimeConverter.ConverterToFrame(duration);
                        if (nextDuration - nextAppTransition < mediaMinDuration)
                        {
                            if (nextAppTransition < tranMinFrame)//第二个视频播放不到前x帧 
                            {
                                flag = false;
                            }
                            else
                            {
                                if (duration <= defaultMinDuration)
                                {
                                    flag = false;
                                }
                                else
                                {
                                    duration = GetPreTransitionTime(duration);
                                    //只能减少到前一个时间段
                                    flag = CanApplyTransion(preItem, nextItem, ref tranType, ref duration);
                                }
                            }
                        }
                    }
                    break;
            }

            // Callers read duration even when false comes back; it then holds the last length
            // tried.
            return flag && duration >= defaultMinDuration;
        }

        /// <summary>
        /// 获取向前的过渡时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private double GetPreTransitionTime(double time)
        {
            // Returns the entry before time in TransitionTimes: 1.5 gives 1.0, 0.5 gives 0.25. The
            // first entry, and any value not found by exact comparison (say 0.75), leave
            // currTranIndex at 0 and give defaultMinDuration, so the result is never below 0.25.
            double preTime = time;
            //转场数值前推
            int currTranIndex = 0;
            for (int i = 0; i < TransitionTimes.Length; i++)
            {
                double t = TransitionTimes[i];
                if (time == t)
                {
                    currTranIndex = i;
                    break;
                }
            }
            if (currTranIndex == 0)
            {
                preTime = defaultMinDuration;
            }
            else
            {
                preTime = TransitionTimes[currTranIndex - 1];
            }

            return preTime;
        }

        /// <summary>
        /// 获取当前的过渡时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private double GetTransitionTime(double time)
        {
            double currTime = 0;
            //最大值
            double maxTime = TransitionTimes.Max();
            if (time >= maxTime)
            {
                currTime = maxTime;
            }
            else
            {
                for (int i = 1; i < TransitionTimes.Length; i++)
                {
                    double t = TransitionTimes[i - 1];
                    double n = TransitionTimes[i];
                    if (time >= t && time < n)
                    {
                        currTime = t;
                    }
                }
            }
            return currTime;
        }

        private void AppTransition(AddTransitionContent clipContent, int index)
        {
            //插入位置两个素材改变大小
            int inv = int.Parse(clipContent.In);
            int outv = int.Parse(clipContent.Out);

            TimeLineItemControl preVideo = mediaPanel.Children[index - 1] as TimeLineItemControl;
            TimeLineItemControl nextVideo = mediaPanel.Children[index + 1] as TimeLineItemControl;

            TransitionItem tranItem = mediaPanel.Children[index] as TransitionItem;
            var releationList = new List<IExecuteCommand>();

            double distance = 0d;
            switch (clipContent.TransitionType)
            {
                case TransitionType.In://直接进入
                    {
                        distance = (int)TimeConverter.ConvertToDistance(inv, preVideo.UnitSize);
                        preVideo.EndTick -= inv;
                        preVideo.Duration = preVideo.EndTick - preVideo.StartTick;

                        mediaPanel.UpdateAllStartTime();
                        releationList = preVideo.UpdateReleationItem(HorizontalAlignment.Right, -distance);
                        if (releationList != null && releationList.Count > 0)
                        {
                            tranItem.AddCommand(releationList);
                        }
                    }
                    break;
                case TransitionType.Cross://淡入淡出
                    {
                        int preFrame = inv;
                        distance = (int)TimeConverter.ConvertToDistance(preFrame, preVideo.UnitSize);
                        preVideo.EndTick -= preFrame;
                        preVideo.Duration = preVideo.EndTick - preVideo.StartTick;
                        mediaPanel.UpdateAllStartTime();
                        releationList = preVideo.UpdateReleationItem(HorizontalAlignment.Right, -distance);
                        if (releationList != null && releationList.Count > 0)
                        {
                            tranItem.AddCommand(releationList);
                        }

                        int nextFrame = outv;
                        distance = TimeConverter.ConvertToDistance(nextFrame, nextVideo.UnitSize);
                        nextVideo.StartTick += nextFrame;
                        nextVideo.Duration = nextVideo.EndTick - nextVideo.StartTick;
                        mediaPanel.UpdateAllStartTime();
                        releationList = nextVideo.UpdateReleationItem(HorizontalAlignment.Left, distance);
                        if (releationList != null && releationList.Count > 0)
                        {
                            tranItem.AddCommand(releationList);
                        }
                    }
                    break;
                case TransitionType.Out://直接退出
                    {
                        //只调整右边的素材
                        //右边的素材
                        distance = (int)TimeConverter.ConvertToDistance(outv, preVideo.UnitSize); ;
                        nextVideo.StartTick += outv;
                        nextVideo.Duration = nextVideo.EndTick - nextVideo.StartTick;
                        mediaPanel.UpdateAllStartTime();
                        releationList = nextVideo.UpdateReleationItem(HorizontalAlignment.Left, distance);
                        if (releationList != null && releationList.Count > 0)
                        {
                            tranItem.AddCommand(releationList);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 添加过渡
        /// </summary>
        /// <param name="clipContent"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public TransitionItem AddTransition(AddTransitionContent clipContent, int index)
        {
            //插入一个过渡素材到时间轴上,并同时调整前后素材的时间
            TransitionItem item = CreateTransition(clipContent, index);
            // TransitionUtil.AppTransition runs after CreateTransition, so the item already
            // carries its content and frame total.
            TransitionUtil.AppTransition(mediaPanel, item, index);
            return item;
        }

        /// <summary>
        /// Fills the TransitionItem already in the panel at index with the content, its display
        /// name and its model rather than creating a new control.
        /// </summary>
        private TransitionItem CreateTransition(AddTransitionContent clipContent, int index)
        {
            TransitionItem item = mediaPanel.Children[index] as TransitionItem;
            item.Title = clipContent.RawModel.DisplayName;
            item.Tag = clipContent;
            item.DataContext = clipContent.RawModel;
            string imagePath = clipContent.RawModel.ThumImagePath;
            // When the stored thumbnail path does not exist, the part after the last "Configs" is
            // appended to PathUtils.ConfigAppPath; a path ending in Configs/Trans/a.png keeps
            // "/Trans/a.png". Text with no "Configs" splits into one piece, so the whole path is
            // appended.
            if (!File.Exists(imagePath))
            {
                var temps = imagePath.Split(new string[] { "Configs" }, StringSplitOptions.None);
                if (temps != null && temps.Length > 0)
                {
                    string relativePath = temps[temps.Length - 1];
                    imagePath = PathUtils.ConfigAppPath + relativePath;
                }
            }
            item.ImagePath = imagePath;


            //插入位置两个素材改变大小
            int inv = int.Parse(clipContent.In);
            int outv = int.Parse(clipContent.Out);

            // Item length and Maximum are both the In + Out frame total, for example 12 + 13 = 25
            // for a Cross.
            int totalFrame = inv + outv;
            item.Maximum = totalFrame;
            item.Duration = totalFrame;
            item.ContainElement = true;

            return item;
        }

        /// <summary>
        /// Re-inserts an existing transition item whose content has already been rewritten, as
        /// MoveTransition and UnMoveTransition do after removing it. Only an item tagged with
        /// AddTransitionContent adjusts its neighbours, sends an app_TransAdd command and seeks;
        /// any TransitionItem is inserted and the video refreshed.
        /// </summary>
        public void AddTransition(TimeLineItemControl item, int index)
        {
            TransitionItem transition = item as TransitionItem;
            if (transition != null)
            {
                AddTransitionContent tranContent = transition.Tag as AddTransitionContent;
                if (tranContent != null)
                {
                    // Neighbours are adjusted before the item is inserted into the panel further
                    // down.
                    TransitionUtil.AppTransition(mediaPanel, transition, index);

                    MediaItem prevMedia = mediaPanel.Children[index - 1] as MediaItem;

                    // The add is recorded as a raw JSON action wrapped in a CommandModel rather
                    // than through TransitionUpdate.
                    List<IAction> actionList = new List<IAction>();
                    JsonActionBase ja = new JsonActionBase(MovieCommand.app_TransAdd, tranContent);
                    actionList.Add(ja);

                    //除去重复的
                    try
                    {
                        // The log keeps one entry per ID; the empty check only short-cuts Exists.
                        // Any exception from the lookup is swallowed, so the command and the seek
                        // still run.
                        if (operatorManage.OptData.Logs._transitions.Count == 0 || !operatorManage.OptData.Logs._transitions.Exists(t => t.ID == tranContent.ID))
                        {
                            operatorManage.OptData.Logs._transitions.Add(tranContent);
                        }
                    }
                    catch { }
                    CommandModel commandedModel = new CommandModel();
                    commandedModel.Add(actionList);
                    SingletonBase<CommandFactory>.Instance.AddCommand(commandedModel);
                    // Seeks to the middle of the transition minus one: prev StartTime 100,
                    // Duration 50, transition 25 give (int)162.5 - 1 = 161, the same point the
                    // MaterialModel overload reaches.
                    int time = (int)(prevMedia.StartTime + prevMedia.Duration + transition.Duration / 2.0) - 1;
                    timeLinePanel.Seek(time, isSendSeekCommand: true);
                }
                mediaPanel.InsertItem(index - 1, item);

                var mediaVUnitity = new MediaVideoUnitity(timeLinePanel);
                mediaVUnitity.UpdateVideo();
                timeLinePanel.GetVideoPanel().UpdateAllStartTime();
            }
        }
        #region 删除过渡
        /// <summary>
        /// 删除过渡素材到时间轴
        /// </summary>
        /// <param name="itemList"></param>
        public void DeleteTransition(List<TimeLineItemControl> itemList)
        {
            // int.MaxValue stands for "no transition found". It only changes when a selected item
            // holds transition content.
            int minIndex = int.MaxValue;
            // Indices are collected before TransitionDelete removes anything, because IndexOf
            // could no longer locate an item once it has left the panel.
            timeLinePanel.Pause();
            foreach (var item in itemList)
            {
                //过渡素材本身添加的素材才可以删除
                if (item.Tag is AddTransitionContent)
                {
                    TransitionItem tranItem = item as TransitionItem;
                    int index = mediaPanel.Children.IndexOf(tranItem);
                    if (minIndex > index)
                    {
                        minIndex = index;
                    }
                    timeLinePanel.SelectionService.RemoveFromSelection(tranItem);
                }
            }
            //删除时间轴上的素材
            IDelete delete = new TransitionDelete();
            delete.Delete(itemList, itemList.Count > 1);
            // An earliest index of 0 has no item before it, so no seek is sent; otherwise the
            // playhead goes to the end of the item that sat just before the earliest removed
            // transition.
            if (minIndex > 0 && minIndex != int.MaxValue)
            {
                SendSeek(minIndex);
            }
            mediaPanel.UpdateAllStartTime();
            timeLinePanel.GetPlayLine().Refresh();
            //添加的删除过渡视频
            MediaVideoUnitity mediaVUnitity = new MediaVideoUnitity(timeLinePanel);
            mediaVUnitity.UpdateVideo();
            timeLinePanel.GetVideoPanel().UpdateAllStartTime();
        }

        private void DeleteTransitionBatch(List<AddTransitionContent> contentList)
        {
            List<IAction> actionList = new List<IAction>();
            foreach (var content in contentList)
            {
                DeleteTransitionContent deleteContent = new DeleteTransitionContent()
                {
                    TransitionID = content.ID,
                   TrackID = content.TrackID
                };
                operatorManage.OptData.Logs._transitions.Remove(content);
                JsonActionBase ja = new JsonActionBase(MovieCommand.app_TransDelete, deleteContent);
                actionList.Add(ja);
            }
            if (actionList.Count > 0)
            {
                JsonActionBase ja = new JsonActionBase(MovieCommand.app_TransDelete_batch);
                List<object> temps = new List<object>();
                for (int i = 0; i < actionList.Count; i++)
                {
                    temps.Add(actionList[i].Content);
                }
                ja.Content = temps;
                //客户端
                string trackXml = CommandBuilder.BuildMultActionCommand(new List<IAction>() { ja });
                operatorManage.TextFilterService.Loger.Log(LogType.Info, "delete transition : " + trackXml);
                operatorManage.DefaultTransitionServcie.Transmitter.SendContent(trackXml);
            }
        }

        /// <summary>
        /// Seeks to the last position of the item before index: StartTime 100 and Duration 50 give
        /// 149. A negative result, such as an empty item at 0, is clamped to 0; index 0 or a
        /// neighbour that is not a timeline control sends nothing.
        /// </summary>
        private void SendSeek(int index)
        {
            if (index > 0)
            {
                TimeLineItemControl prevItem = mediaPanel.Children[index - 1] as TimeLineItemControl;
                if (prevItem != null)
                {
                    int dest = (int)(prevItem.StartTime + prevItem.Duration - 1);
                    timeLinePanel.Seek(dest >= 0 ? dest : 0, isSendSeekCommand: true);
                }
            }
        }

        /// <summary>
        /// 删除过渡素材到时间轴
        /// </summary>
        /// <param name="itemControl"></param>
        public void DeleteTransition(TimeLineItemControl itemControl)
        {
            timeLinePanel.Pause();
            // Index and seek are taken while the item is still in the panel; after Delete its
            // preceding neighbour could not be found from it.
            int index = mediaPanel.Children.IndexOf(itemControl);
            SendSeek(index);

            //删除时间轴上的素材
            IDelete delete = new TransitionDelete();
            delete.Delete(new List<TimeLineItemControl>() { itemControl }, false);
            timeLinePanel.SelectionService.RemoveFromSelection(itemControl);
            mediaPanel.UpdateAllStartTime();
            //添加的删除过渡视频
            MediaVideoUnitity mediaVUnitity = new MediaVideoUnitity(timeLinePanel);
            mediaVUnitity.UpdateVideo();
            timeLinePanel.GetVideoPanel().UpdateAllStartTime();
        }
        #endregion


        #region 删除立刻添加
        private void ChangedDuration(TransitionItem transitionItem)
        {
            int index = mediaPanel.Children.IndexOf(transitionItem);
            if (index < 1) return;
            double distance = 0;
            AddTransitionContent transitionContent = transitionItem.Tag as AddTransitionContent;

            TimeLineItemControl preVideo = mediaPanel.Children[index - 1] as TimeLineItemControl;
            TimeLineItemControl nextVideo = mediaPanel.Children[index + 1] as TimeLineItemControl;
            int inv = int.Parse(transitionContent.In);
            int outv = int.Parse(transitionContent.Out);
            switch (transitionContent.TransitionType)
            {
                case TransitionType.In://直接进入
                    {
                        //减少右边相邻的视频的位置
                        distance = (int)TimeConverter.ConvertToDistance(inv, preVideo.UnitSize);

                        //为了更新素材与其他元素的计算
                        preVideo.EndTick += inv;
                        preVideo.Duration = preVideo.EndTick - preVideo.StartTick;

                        preVideo.UpdateReleationItem(HorizontalAlignment.Right, distance);
                    }
                    break;
                case TransitionType.Cross://淡入淡出
                    {
                        //先调整左边的素材
                        int preFrame = inv;
                        distance = (int)TimeConverter.ConvertToDistance(preFrame, preVideo.UnitSize);
                        preVideo.EndTick += preFrame;
                        preVideo.Duration = preVideo.EndTick - preVideo.StartTick;
                        preVideo.UpdateReleationItem(HorizontalAlignment.Right, distance);

                        //右边的素材
                        int nextFrame = outv;
                        distance = (int)TimeConverter.ConvertToDistance(nextFrame, nextVideo.UnitSize);
                        nextVideo.StartTick -= nextFrame;
                        nextVideo.Duration = nextVideo.EndTick - nextVideo.StartTick;
                        nextVideo.UpdateReleationItem(HorizontalAlignment.Left, -distance);
                    }
                    break;
                case TransitionType.Out://直接退出
                    {
                        //只调整右边的素材
                        //右边的素材
                        distance = (int)TimeConverter.ConvertToDistance(outv, preVideo.UnitSize);
                        nextVideo.StartTick -= outv;
                        nextVideo.Duration = nextVideo.EndTick - nextVideo.StartTick;
                        nextVideo.UpdateReleationItem(HorizontalAlignment.Left, -distance);
                    }
                    break;
            }

            transitionItem.ClearCommand();
        }

        /// <summary>
        /// Moves the transition at oldIndex between the clips around newIndex. Both neighbours are
        /// read before the item is removed, so newIndex refers to the panel as it is on entry. The
        /// type is kept and CanApplyTransion may only shorten the length; on failure only the pause
        /// has happened.
        /// </summary>
        public void MoveTransition(int oldIndex, int newIndex)
        {
            TransitionItem transitionItem = mediaPanel.Children[oldIndex] as TransitionItem;
            if (transitionItem != null)
            {
                timeLinePanel.Pause();
                AddTransitionContent transitionContent = transitionItem.Tag as AddTransitionContent;
                MaterialModel materialData = transitionContent.RawModel;

                MediaItem preItem = mediaPanel.Children[newIndex - 1] as MediaItem;
                MediaItem nextItem = mediaPanel.Children[newIndex + 1] as MediaItem;
                if (preItem == null || !preItem.ContainElement || nextItem == null || !nextItem.ContainElement)
                {
                    return;
                }

                TransitionType tranType = transitionContent.TransitionType;
                double _duration = transitionContent.Duration;
                if (!CanApplyTransion(preItem, nextItem, ref tranType, ref _duration))
                {
                    return;
                }

                // Passed to TransitionUtil.ChangedDuration while the content still holds the old
                // In and Out, before they are rewritten below.
                TransitionUtil.ChangedDuration(mediaPanel, transitionItem);
                // New frame total from the fitted length; if 0.5 converts to 12.5 frames it is
                // truncated to 12.
                int duration = (int)TimeConverter.ConverterToFrame(_duration);

                transitionContent.TransitionType = tranType;
                transitionContent.Duration = _duration;
                // Cross splits the frames, for example 25 frames give In 12 and Out 13. In and Out
                // take them all from one clip, so only that side's count follows the length.
                if (tranType == TransitionType.Cross)
                {
                    int inv = duration / 2;
                    int outv = duration - inv;
                    transitionContent.In = inv.ToString();
                    transitionContent.Out = outv.ToString();
                }
                else if (tranType == TransitionType.In)
                {
                    transitionContent.In = duration.ToString();
                }
                else if (tranType == TransitionType.Out)
                {
                    transitionContent.Out = duration.ToString();
                }
                // The item's length follows the new total, so the seek made by the re-add lands in
                // its middle.
                transitionItem.Duration = duration;

                //更新片段
                DeleteTransition(transitionContent);
                mediaPanel.Remove(transitionItem);

                // The content is re-pointed at the new neighbours' IDs and indexes so the re-add
                // describes the new pair; both neighbours' Tags are read as AddClipContent.
                AddClipContent preVideoData = preItem.Tag as AddClipContent;
                AddClipContent nextVideoData = nextItem.Tag as AddClipContent;
                transitionContent.ClipAID = preVideoData.ID;
                transitionContent.ClipBID = nextVideoData.ID;
                transitionContent.Index_A = preVideoData.Index;
                transitionContent.Index_B = nextVideoData.Index;
                // Re-adds through the TimeLineItemControl overload, which adjusts neighbours,
                // logs, seeks and inserts.
                AddTransition(transitionItem, newIndex);
            }
        }

        /// <summary>
        /// Registers TransitionUpdate's delete command for the content, but only when it carries at
        /// least one JSON action; the panel is not touched here, so callers remove the item
        /// themselves.
        /// </summary>
        private void DeleteTransition(AddTransitionContent transtion)
        {
            TransitionUpdate update = new TransitionUpdate();
            var commandMode = update.GetDeleteCommand(transtion);
            if (commandMode != null && commandMode.JsonContentList.Count > 0)
            {
                //除去重复的
                try
                {
                    if (operatorManage.OptData.Logs._transitions.Count == 0 || !operatorManage.OptData.Logs._transitions.Exists(t => t.ID == transtion.ID))
                    {
                        operatorManage.OptData.Logs._transitions.Add(transtion);
                    }
                }
                catch { }
                SingletonBase<CommandFactory>.Instance.AddCommand(commandMode);
            }
        }

        /// <summary>
        /// Same sequence as MoveTransition, but the type and length come from the caller and are
        /// applied without CanApplyTransion and without pausing playback; only the neighbour check
        /// at newIndex can stop it.
        /// </summary>
        public void UnMoveTransition(int oldIndex, int newIndex, TransitionType tranType, double duration)
        {
            TransitionItem transitionItem = mediaPanel.Children[oldIndex] as TransitionItem;
            if (transitionItem != null)
            {
                AddTransitionContent transitionContent = transitionItem.Tag as AddTransitionContent;
                MaterialModel materialData = transitionContent.RawModel;

                MediaItem preItem = mediaPanel.Children[newIndex - 1] as MediaItem;
                MediaItem nextItem = mediaPanel.Children[newIndex + 1] as MediaItem;
                if (preItem == null || !preItem.ContainElement || nextItem == null || !nextItem.ContainElement)
                {
                    return;
                }

                TransitionUtil.ChangedDuration(mediaPanel, transitionItem);
                // Frame total from the given length, split and stored as in MoveTransition.
                int newDuration = (int)TimeConverter.ConverterToFrame(duration);

                transitionContent.TransitionType = tranType;
                transitionContent.Duration = duration;
                if (tranType == TransitionType.Cross)
                {
                    int inv = newDuration / 2;
                    int outv = newDuration - inv;
                    transitionContent.In = inv.ToString();
                    transitionContent.Out = outv.ToString();
                }
                else if (tranType == TransitionType.In)
                {
                    transitionContent.In = newDuration.ToString();
                }
                else if (tranType == TransitionType.Out)
                {
                    transitionContent.Out = newDuration.ToString();
                }
                transitionItem.Duration = newDuration;

                //更新片段
                DeleteTransition(transitionContent);
                mediaPanel.Remove(transitionItem);

                AddClipContent preVideoData = preItem.Tag as AddClipContent;
                AddClipContent nextVideoData = nextItem.Tag as AddClipContent;
                transitionContent.ClipAID = preVideoData.ID;
                transitionContent.ClipBID = nextVideoData.ID;
                transitionContent.Index_A = preVideoData.Index;
                transitionContent.Index_B = nextVideoData.Index;
                AddTransition(transitionItem, newIndex);
            }
        }

        /// <summary>
        /// Finds the panel item whose content ID matches and returns a MultCommand that deletes it
        /// and then adds the material back at the same index with the new type and length. Nothing
        /// is executed here; null means no item carries that ID.
        /// </summary>
        public IExecuteCommand EditTransition(AddTransitionContent content, TransitionType tranType, double duration)
        {
            TransitionItem item = null;
            var items = mediaPanel.Children.OfType<TransitionItem>();
            if (items != null && items.Count() > 0)
            {
                foreach (var tranItem in items)
                {
                    AddTransitionContent transContent = tranItem.Tag as AddTransitionContent;
                    if (transContent != null && transContent.ID == content.ID)
                    {
                        item = tranItem;
                        break;
                    }
                }
            }

            if (item != null)
            {
                int index = mediaPanel.Children.IndexOf(item);

                DeleteTransitionCommand delete = new DeleteTransitionCommand(mediaPanel, new List<TimeLineItemControl>() { item });
                AddTransitionCommand add = new AddTransitionCommand(mediaPanel, content.RawModel, index, tranType, duration);
                return new MultCommand(
                        new List<IExecuteCommand>()
                        {
                            delete,
                            add
                        }
                    );
            }

            return null;
        }

        /// <summary>
        /// Swaps an item's content in place: TransitionUtil.ChangedDuration sees the old Tag, then
        /// AppTransition sees newContent. The item is matched by the old content's ID and nothing
        /// happens when none matches. The playhead goes to the end of the clip before the
        /// transition, not its middle.
        /// </summary>
        public void SaveTransition(AddTransitionContent transitionContent, AddTransitionContent newContent)
        {
            var items = mediaPanel.Children.OfType<TransitionItem>();
            if (items != null && items.Count() > 0)
            {
                TransitionItem item = null;
                foreach (var tranItem in items)
                {
                    AddTransitionContent transContent = tranItem.Tag as AddTransitionContent;
                    if (transContent != null && transContent.ID == transitionContent.ID)
                    {
                        item = tranItem;
                        break;
                    }
                }
                //修改器修改内容以后，替换掉上一个

                if (item != null)
                {
                    //删除旧的
                    TransitionUtil.ChangedDuration(mediaPanel, item);
                    int index = mediaPanel.Children.IndexOf(item);
                    item.Tag = newContent;
                    TransitionUtil.AppTransition(mediaPanel, item, index);
                    SendSeek(index);
                    // The length is taken from newContent.Duration converted to frames, not from
                    // its In and Out strings.
                    item.Duration = TimeConverter.ConverterToFrame(newContent.Duration);
                    //增加新的
                    mediaPanel.UpdateAllStartTime();
                    timeLinePanel.InvalidateVisual();
                    timeLinePanel.GetVideoPanel().UpdateAllStartTime();
                }
            }
        }

        /// <summary>
        /// Same swap as SaveTransition for an item already in hand, but the length is truncated to
        /// int and the playhead goes to the middle of the transition.
        /// </summary>
        public void EditTransition(TransitionItem tranItem, AddTransitionContent newContent)
        {
            TransitionUtil.ChangedDuration(mediaPanel, tranItem);
            int index = mediaPanel.Children.IndexOf(tranItem);
            tranItem.Tag = newContent;
            TransitionUtil.AppTransition(mediaPanel, tranItem, index);
            tranItem.Duration = (int)TimeConverter.ConverterToFrame(newContent.Duration);
            // The seek comes after Duration is set, since TransitionSeek reads it.
            TransitionSeek(index);
            mediaPanel.UpdateAllStartTime();
        }

        /// <summary>
        /// Midpoint seek from the item's Duration: prev StartTime 0, Duration 40 and a 12-frame
        /// transition give 0 + 40 - 1 + 6 = 45.
        /// </summary>
        private void TransitionSeek(int index)
        {
            TransitionItem tranItem = mediaPanel.Children[index] as TransitionItem;
            AddTransitionContent transContent = tranItem.Tag as AddTransitionContent;
            MediaItem prevMedia = mediaPanel.Children[index - 1] as MediaItem;
            double sTime = prevMedia.StartTime + prevMedia.Duration - 1 + tranItem.Duration / 2.0;
            timeLinePanel.Seek((int)sTime, isSendSeekCommand: true);
        }

        /// <summary>
        /// Checks whether the content's type and length still fit between the clips around its item
        /// and reports through action; nothing is modified. Because CanApplyTransion keeps the
        /// type, the callback gets the same type back with a possibly shortened length. The
        /// callback is not invoked when no item carries the content's ID.
        /// </summary>
        public void TransitionParam(AddTransitionContent transitionContent, Action<bool, TransitionType, double> action)
        {
            var items = mediaPanel.Children.OfType<TransitionItem>();
            if (items != null && items.Count() > 0)
            {
                TransitionItem tranItem = null;
                foreach (var item in items)
                {
                    AddTransitionContent transContent = item.Tag as AddTransitionContent;
                    if (transContent != null && transContent.ID == transitionContent.ID)
                    {
                        tranItem = item;
                        break;
                    }
                }
                if (tranItem != null)
                {
                    int prevIndex = mediaPanel.Children.IndexOf(tranItem);
                    MediaItem preItem = mediaPanel.Children[prevIndex - 1] as MediaItem;
                    MediaItem nextItem = mediaPanel.Children[prevIndex + 1] as MediaItem;

                    TransitionType tranType = transitionContent.TransitionType;
                    double duration = transitionContent.Duration;
                    bool flag = CanApplyTransion(preItem, nextItem, ref tranType, ref duration);
                    if (action != null)
                    {
                        action(flag, tranType, duration);
                    }
                }
            }
        }
        #endregion    
    }
}
