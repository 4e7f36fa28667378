/*
 * Splits and merges clips on a video panel whose controls carry an AudioClipContent. The first
 * Split shortens the original control at the given time and builds a second clip from the rest of
 * the source, carrying over speed and reverse settings. It inserts that clip right after the
 * original and registers one combined command with CommandFactory. The second Split repeats the
 * shortening for a new control that is already built and inserts it. Merge extends the original to
 * the end of a following control and deletes that control. All three add to or remove from the
 * operator's _Audios and _transitions logs.
 */
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine.CommandExtensions;

namespace SelneTro.StoryTimeline.Unitity
{
    using System.Collections.Generic;
    using System.Windows;
    using SelneTro.Common.Base;
    using SelneTro.Models;
    using SelneTro.Models.JsonModels;
    using SelneTro.StoryTimeline.TimeLine;
    using SelneTro.StoryTimeline.TimeLine.Cache;
    using SelneTro.StoryTimeline.TimeLine.Video;
    using SelneTro.StoryTimeline.UndoRedo;
    using TimeLine.Helper;
    using SelneTro.Bll.Services;
    using SelneTro.StoryTimeline.Unitity.Speed;
    using SelneTro.Models.Model.EnumType;
    using System;
    using SelneTro.Common.Log4Net;

    public sealed class VideoSplit : UnitityLog,ISplit
    {
        /// <summary>
        /// Returns the new control, or null when the item is not a VideoItem inside a VideoPanel
        /// with an AudioClipContent tag.
        /// </summary>
        public TimeLineItemControl Split(TimeLineItemControl itemControl, double currentTime)
        {
            if (!(itemControl is VideoItem video))
            {
                return null;
            }
            var videoPanel = VisualHelper.FindVisualParent<VideoPanel>(video);
            if (videoPanel == null)
            {
                return null;
            }
            TimeLinePanel tPanel = videoPanel.GetTimeLinePanel();
            var clipContent = video.Tag as AudioClipContent;
            if (clipContent == null)
            {
                return null;
            }
            SingletonBase<UserOperateDataService>.Instance.GeneralOperate("split", "Music Split:" + clipContent.ClipData.RawModel.SourceFileAddress, false);
            // Source end of the whole clip, taken before the clip is shortened; it bounds the new
            // clip.
            int maxTime = TimeConverter.GetFPSLength(int.Parse(clipContent.ClipData.Out));
            int index = (int)video.StartTick + clipContent.ClipData.RawModel.In;
            // index and toIndex are the source positions of the item's start and of the split
            // point. Example: StartTick 20, RawModel.In 10, StartTime 100 and currentTime 250 give
            // index 30 and toIndex 180.
            int toIndex = (int)(currentTime - video.StartTime) + clipContent.ClipData.RawModel.In + (int)itemControl.StartTick;
            VideoUpdate vUpdate = new VideoUpdate(tPanel);
            CommandModel updateCmdModel = vUpdate.GetOneUpdateCommand(itemControl, index, toIndex);
            //修改当前控件
            int newMaxTime = TimeConverter.GetFPSLength(int.Parse(clipContent.ClipData.Out) - int.Parse(clipContent.ClipData.In));
            video.Maximum = newMaxTime + video.StartTick;
            video.EndTick = newMaxTime + video.StartTick;
            video.Duration = video.EndTick - video.StartTick;
            CheckSpeedParam(clipContent, out string mltService, out string resource, out string speedParam);
            var speedValue = SpeedUtil.GetUpdateSpeed(speedParam);
            // Passes the remaining source range, from one past the split to one before the old
            // end, through ClipHelper.GetWithoutSpeed with the clip's speed; the -1 and +1 below
            // restore the outer bounds.
            ClipHelper.GetWithoutSpeed(speedValue, toIndex + 1, maxTime - 1, out int tmpIn, out int tmpOut);
            //创建新控件
            MaterialModel model = CreateMaterialModel(clipContent, tmpIn - 1, tmpOut + 1);
            // The new control goes directly after the original in Children.
            int srcIndex = videoPanel.Children.IndexOf(itemControl) + 1;
            int startTime = 0, tmpMaxTime = 0;
            // Finds the free span: from the end of the preceding VideoItem, which is the
            // just-shortened original, to the start of the next VideoItem or the panel maximum.
            this.GetTime(videoPanel, srcIndex, ref startTime, ref tmpMaxTime);
            AudioClipContent content = this.GetAudioClipContent(model, startTime, tmpMaxTime, srcIndex, speedValue, video.ApplyReverseEffect);
            // The new clip keeps the original's service and resource strings, replacing the ones
            // CreateClipContent composed.
            content.ClipData.MltService = mltService;
            content.ClipData.Resource = resource;
            CommandModel addCmdModel = vUpdate.GetAddCommand(content.ClipData, content.TranContent);
            //添加Log文件
            tPanel.Operator.OptData.Logs._Audios.Add(content);
            ((List<AddTransitionContent>)tPanel.Operator.OptData.Logs._transitions).Add(content.TranContent);
            // The span length caps the new control's Duration in GetItemControl.
            TimeLineItemControl newItem = GetItemControl(content, tmpMaxTime - startTime, srcIndex);
            if (newItem.DataContext is VideoViewModel viewModel)
            {
                viewModel.SpeedValue = speedParam;
            }
            if (newItem is VideoItem item)
            {
                item.ApplyReverseEffect = video.ApplyReverseEffect;
            }
            // Placed right after the shortened original's end, not at the start found by GetTime.
            newItem.StartTime = itemControl.StartTime + itemControl.Duration;
            videoPanel.InsertItem(srcIndex, newItem);
            tPanel.SelectionService.AddToSelection(newItem);
            // The combined command runs in this order: shorten the original, add the new clip,
            // then the back update from the new index when it has entries. It is registered here,
            // so the caller only receives the control.
            CommandModel cmdModel = new CommandModel();
            cmdModel.Add(updateCmdModel.JsonContentList);
            cmdModel.Add(addCmdModel.JsonContentList);
            CommandModel updateCommand = vUpdate.GetBackUpdateCommand(newItem, srcIndex);
            if (updateCommand != null && updateCommand.JsonContentList.Count > 0)
            {
                cmdModel.Add(updateCommand.JsonContentList);
            }
            SingletonBase<CommandFactory>.Instance.AddCommand(cmdModel);
            return newItem;
        }

        /// <summary>
        /// Reads the service, the resource and the speed text that SpeedUtil parses from the
        /// resource; nothing is changed.
        /// </summary>
        private void CheckSpeedParam(AudioClipContent audioClipContent, out string mltService, out string resource, out string speedParam)
        {
            mltService = audioClipContent.ClipData.MltService;
            resource = audioClipContent.ClipData.Resource;
            speedParam = SpeedUtil.GetSpeedParam(audioClipContent.ClipData.Resource);
        }

        /// <summary>
        /// Builds a VideoItem for the clip. EndTick is the clip's Out - In converted with
        /// TimeConverter.GetFPSLength, and Maximum is the source FpsLength minus RawModel.In.
        /// Duration is the smaller of maxTime and that length; for example, a gap of 300 and a clip
        /// of 200 give 200.
        /// </summary>
        public TimeLineItemControl GetItemControl(AudioClipContent content, int maxTime, int index)
        {
            int itemMaxTime = TimeConverter.GetFPSLength(int.Parse(content.ClipData.Out) - int.Parse(content.ClipData.In));
            VideoItem item = new VideoItem();
            item.Tag = content;
            item.Title = content.ClipData.RawModel.DisplayName;
            item.Title = content.ClipData.RawModel.DisplayName;
            item.Maximum = content.ClipData.RawModel.FpsLength - content.ClipData.RawModel.In;
            item.EndTick = itemMaxTime;
            item.Duration = maxTime > itemMaxTime ? itemMaxTime : maxTime;
            VideoViewModel itemViewModel = new VideoViewModel();
            itemViewModel.ImagePath = content.ClipData.RawModel.BarFile;
            item.DataContext = itemViewModel;
            return item;
        }

        /// <summary>
        /// startTime stays 0 when index is 0 or the previous child is not a VideoItem. maxTime
        /// stays the panel maximum when there is no next child, when that child is not a VideoItem,
        /// or when it starts at 0. Example: the previous child ends at 400 and the next starts at
        /// 900, giving the span 400–900.
        /// </summary>
        private void GetTime(TimeLineItemPanel vPanel, int index, ref int startTime, ref int maxTime)
        {
            maxTime = (int)vPanel.GetTimeLinePanel().GetMaxTime();
            startTime = 0;
            if (index > 0)
            {
                if (vPanel.Children[index - 1] is VideoItem ii)
                {
                    startTime = (int)(ii.StartTime + ii.Duration);
                }
            }
            if (vPanel.Children.Count > index)
            {
                double nextStarTime = 0;
                if (vPanel.Children[index] is VideoItem nextItem)
                {
                    nextStarTime = nextItem.StartTime;
                }
                if (nextStarTime != 0)
                {
                    maxTime = (int)nextStarTime;
                }
            }
        }

        private AudioClipContent GetAudioClipContent(MaterialModel model, int startTime, int duration, int index, double speed, bool isReverse)
        {
            // duration is converted with TimeConverter.GetOut before it becomes the clip's out
            // length.
            int outTime = TimeConverter.GetOut(duration);
            AddClipContent clipContent = CreateClipContent(model, index, startTime, outTime, speed, isReverse);
            AddTransitionContent tranContent = CreateTransition(clipContent);
            return new AudioClipContent()
            {
                ClipData = clipContent,
                TranContent = tranContent
            };
        }

        private AddClipContent CreateClipContent(MaterialModel data, int index, int startTime, int maxTime, double speed, bool isReverse)
        {
            // Out is In plus the length, capped at GetOut(Width) when Width is positive; for split
            // clips, Width is the source end set in CreateMaterialModel.
            var out_value = data.In + maxTime;
            if (data.Width > 0 && out_value > data.Width)
            {
                out_value = TimeConverter.GetOut(data.Width);
            }
            string speedParam = string.Empty;
            string reverse = string.Empty;
            // Speeds of 0 and 1 add no speed text; reversing forces a speed of "1" so the resource
            // can carry the sign.
            if (speed != 0 && speed != 1)
            {
                speedParam = string.Format("{0}", speed);
            }
            if (isReverse)
            {
                reverse = "-";
                if (string.IsNullOrEmpty(speedParam))
                {
                    speedParam = "1";
                }
            }
            string resource = data.PreviewPath;
            string mltService = "avformat";
            // With a speed, the clip uses the timewarp service and a resource of the form sign,
            // speed, colon, path, e.g. "-2:" before the path for speed 2 reversed; otherwise it
            // uses avformat and the plain preview path.
            if (!string.IsNullOrEmpty(speedParam))
            {
                mltService = "timewarp";
                resource = $"{reverse}{speedParam}:{resource}";
            }
            // In and Out are stored after ClipHelper.GetApplySpeed adjusts the range for the
            // speed.
            ClipHelper.GetApplySpeed(speed, data.In, out_value, out int speedClipIn, out int speedClipOut);
            return new AddClipContent
            {
                In = speedClipIn.ToString(),
                Out = speedClipOut.ToString(),
                Title = data.EffectName,
                Type = ClipType.Audio.ToString(),
                MltService = mltService,
                Resource = resource,
                TrackID = "AudioTrack0",
                BlankLength = startTime.ToString(),
                Index = index,
                RawModel = data
            };
        }

        /// <summary>
        /// Builds an audio mix transition over the clip's timeline span: In is BlankLength and Out
        /// adds Out - In, so BlankLength 400, In 100 and Out 350 give 400–650. The ID is a new GUID
        /// in "n" format, 32 hex digits without hyphens.
        /// </summary>
        private AddTransitionContent CreateTransition(AddClipContent clipContent)
        {
            int index = int.Parse(clipContent.BlankLength);
            int addDuration = int.Parse(clipContent.Out) - int.Parse(clipContent.In);
            int toTime = index + addDuration;
            Dictionary<object, object> dictionary = new Dictionary<object, object>
            {
                { "start", "1" },
                { "sum", "1" },
                { "end", "1" }
            };
            return new AddTransitionContent
            {
                ID = Guid.NewGuid().ToString("n"),
                In = index.ToString(),
                Out = toTime.ToString(),
                Index_A = 0,
                Index_B = 0,
                TrackID_A = "Track0",
                TrackID_B = "AudioTrack0",
                TrackType = TransitionCategory.Audio,
                Property = dictionary,
                Title = "mix",
            };
        }

        /// <summary>
        /// Copies the source material, overriding In with the converted start and Width with the
        /// source end; AudioCache copies the source's cached entry to the new model's ID.
        /// </summary>
        private MaterialModel CreateMaterialModel(AudioClipContent content, int outTime, int srcOut)
        {
            MaterialModel data = content.ClipData.RawModel;
            MaterialModel model = new MaterialModel()
            {
                In = TimeConverter.GetFPSLength(outTime),
                Category = data.Category,
                Duration = data.Duration,
                EffectJson = data.EffectJson,
                Fps = data.Fps,
                FpsLength = content.ClipData.RawModel.FpsLength,
                ThumImagePath = data.ThumImagePath,
                EffectName = data.EffectName,
                Paths = data.Paths,
                PreviewPath = data.PreviewPath,
                _Type = data._Type,
                Width = srcOut,
                DisplayName = data.DisplayName,
                FileName = data.FileName,
                FileSize = data.FileSize,
                PlayUrl = data.PlayUrl,
                SourceFileAddress = data.SourceFileAddress,
            };
            AudioCache.Instance.Copy(data.ID, model.ID);
            return model;
        }

        /// <summary>
        /// Uses the same start and split positions as the first Split and shortens the original. It
        /// takes the new control and its AudioClipContent as given, with no speed handling,
        /// selection or back update. The command is registered with CommandFactory before the logs
        /// and the panel change, and the method returns null.
        /// </summary>
        public CommandModel Split(TimeLineItemControl srcItemControl, TimeLineItemControl newItemControl, double currentTime)
        {
            if (!(srcItemControl is VideoItem video))
            {
                return null;
            }
            var parentPanel = VisualHelper.FindVisualParent<VideoPanel>(video);
            if (parentPanel == null)
            {
                return null;
            }
            TimeLinePanel tPanel = parentPanel.GetTimeLinePanel();
            var srcClipContent = video.Tag as AudioClipContent;
            if (srcClipContent == null)
            {
                return null;
            }
            int index = (int)video.StartTick + srcClipContent.ClipData.RawModel.In;
            int toIndex = (int)(currentTime - video.StartTime) + srcClipContent.ClipData.RawModel.In + (int)video.StartTick;
            VideoUpdate vUpdate = new VideoUpdate(tPanel);
            CommandModel updateCmdModel = vUpdate.GetOneUpdateCommand(srcItemControl, index, toIndex);
            //修改当前控件
            int newMaxTime = TimeConverter.GetFPSLength(int.Parse(srcClipContent.ClipData.Out) - int.Parse(srcClipContent.ClipData.In));
            video.Maximum = newMaxTime + video.StartTick;
            video.EndTick = newMaxTime + video.StartTick;
            video.Duration = video.EndTick - video.StartTick;
            // The insert position is right after the original.
            int srcIndex = parentPanel.Children.IndexOf(srcItemControl) + 1;
            AudioClipContent newContent = newItemControl.Tag as AudioClipContent;
            CommandModel addCmdModel = vUpdate.GetAddCommand(newContent.ClipData, newContent.TranContent);
            CommandModel cmdModel = new CommandModel();
            cmdModel.Add(updateCmdModel.JsonContentList);
            cmdModel.Add(addCmdModel.JsonContentList);
            SingletonBase<CommandFactory>.Instance.AddCommand(cmdModel);
            //添加Log文件
            tPanel.Operator.OptData.Logs._Audios.Add(newContent);
            ((List<AddTransitionContent>)tPanel.Operator.OptData.Logs._transitions).Add(newContent.TranContent);
            // Re-sorts the audio log after the clip is added.
            tPanel.Operator.OptData.Logs.UpdateAudioSort();
            parentPanel.InsertItem(srcIndex, newItemControl);
            return null;
        }

        /// <summary>
        /// Extends itemControl so that its source range reaches the end of newItem, then deletes
        /// newItem; that end is computed before any checks. Example: StartTime 100, StartTick 20
        /// and RawModel.In 10, with a newItem end that GetOut turns into 600, give toIndex 530.
        /// </summary>
        public void Merge(TimeLineItemControl itemControl, TimeLineItemControl newItem)
        {
            int currentChildrenToTime = TimeConverter.GetOut((int)(newItem.StartTime + newItem.Duration));
            if (!(itemControl is VideoItem video))
            {
                return;
            }
            var videoPanel = VisualHelper.FindVisualParent<VideoPanel>(video);
            if (videoPanel == null)
            {
                return;
            }
            TimeLinePanel tPanel = videoPanel.GetTimeLinePanel();
            var srcClipContent = video.Tag as AudioClipContent;
            if (srcClipContent == null)
            {
                return;
            }
            TimeConverter.GetFPSLength(int.Parse(srcClipContent.ClipData.Out));
            int index = (int)video.StartTick + srcClipContent.ClipData.RawModel.In;
            int toIndex = (int)(currentChildrenToTime - video.StartTime) + srcClipContent.ClipData.RawModel.In + (int)itemControl.StartTick;
            VideoUpdate vUpdate = new VideoUpdate(tPanel);
            CommandModel updateCmdModel = vUpdate.GetOneUpdateCommand(itemControl, index, toIndex);
            //修改当前控件
            int newMaxTime = TimeConverter.GetFPSLength(toIndex - index);
            video.Maximum = newMaxTime + video.StartTick;
            video.EndTick = newMaxTime + video.StartTick;
            video.Duration = video.EndTick - video.StartTick;
            CommandModel deleteCmdModel = vUpdate.GetDeleteCommand(newItem);
            var content=newItem.Tag as AudioClipContent;
            // Log entries are removed only when newItem carries an AudioClipContent; the delete
            // command is built either way.
            if (content != null)
            {
                //添加Log文件
                tPanel.Operator.OptData.Logs._Audios.Remove(content);
                ((List<AddTransitionContent>)tPanel.Operator.OptData.Logs._transitions).Remove(content.TranContent);
            }
            tPanel.Operator.OptData.Logs.UpdateAudioSort();
            CommandModel cmdModel = new CommandModel();
            cmdModel.Add(updateCmdModel.JsonContentList);
            cmdModel.Add(deleteCmdModel.JsonContentList);
            // The update and delete are registered before newItem leaves the panel, and
            // UpdateAllStartTime then runs on the panel.
            SingletonBase<CommandFactory>.Instance.AddCommand(cmdModel);
            videoPanel.Remove(newItem);
            
            videoPanel.UpdateAllStartTime();
        }
    }
}
