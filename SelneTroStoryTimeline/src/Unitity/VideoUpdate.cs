/*
 * Builds CommandModel batches of JSON actions that push video-track clip changes (add, delete,
 * retrim, fade and volume edits) to the engine. They also keep the AudioClipContent stored in each
 * control's Tag in step. Update paths rewrite a clip's BlankLength, In/Out and index. They delete
 * and re-add its transition, then delete every volume filter and re-add the ones that still fit,
 * re-timed from BlankLength. Batch methods merge per-item actions into one CommandModel and then
 * call UpdateAudioSort on the operator logs. UpdateVideo alone submits its result to
 * CommandFactory; the other methods only return commands.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Ext;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Video;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.StoryTimeline.Unitity
{
    public class VideoUpdate : UnitityLog
    {
        /// <summary>
        /// Supplies the video panel and operator logs for every method.
        /// </summary>
        TimeLinePanel timeLinePanel;

        public VideoUpdate(TimeLinePanel timeLinePanel)
        {
            this.timeLinePanel = timeLinePanel;
        }

        /// <summary>
        /// Rebuilds every clip on the video panel and queues the combined command. If there is no
        /// panel or no item control, nothing is queued.
        /// </summary>
        public void UpdateVideo()
        {
            var videoPanel = timeLinePanel.GetVideoPanel();
            if (videoPanel != null)
            {
                List<TimeLineItemControl> itemsList = new List<TimeLineItemControl>();
                for (int i = 0; i < videoPanel.Children.Count; i++)
                {
                    var item = videoPanel.Children[i] as TimeLineItemControl;
                    if (item != null)
                    {
                        itemsList.Add(item);
                    }
                }
                if (itemsList != null && itemsList.Count > 0)
                {
                    var command = GetUpdateCommand(videoPanel, itemsList);
                    if (command != null)
                    {
                        SingletonBase<CommandFactory>.Instance.AddCommand(command);
                    }
                }
            }
        }

        /// <summary>
        /// 更新视频命令
        /// </summary>
        /// <param name="vPanel"></param>
        /// <param name="itemsList"></param>
        public CommandModel GetUpdateCommand(VideoPanel vPanel, List<TimeLineItemControl> itemsList)
        {
            // An empty or null list yields null rather than an empty command.
            if (itemsList == null || itemsList.Count == 0)
            {
                return null;
            }
            Log(LogType.INFO, "start update blank video.");
            CommandModel commandModel = new CommandModel();
            foreach (var item in itemsList)
            {
                CommandModel cModel = GetOneUpdateCommand(vPanel, item);
                if (cModel != null && cModel.JsonContentList.Count > 0)
                {
                    commandModel.Add(cModel.JsonContentList);
                }
            }
            timeLinePanel.Operator.OptData.Logs.UpdateAudioSort();
            Log(LogType.INFO, "end update blank video.");
            return commandModel;
        }


        /// <summary>
        /// 获取命令
        /// </summary>
        /// <param name="itemControl">pic or video</param>
        /// <returns></returns>
        public CommandModel GetUpdateCommand(TimeLineItemControl itemControl)
        {
            // Returns null when the timeline has no video panel.
            var vPanel = timeLinePanel.GetVideoPanel();
            if (vPanel == null)
            {
                return null;
            }
            return GetOneUpdateCommand(vPanel, itemControl);
        }
        /// <summary>
        /// Keeps the clip's current In and recomputes Out as In plus the converted Duration.
        /// ClipData.In must be an integer string, or int.Parse throws.
        /// </summary>
        private CommandModel GetOneUpdateCommand(VideoPanel vPanel, TimeLineItemControl itemControl)
        {
            CommandModel commandModel = new CommandModel();

            var item = itemControl.Tag as AudioClipContent;
            var in1 = int.Parse(item.ClipData.In);
            var out1 = in1 + TimeConverter.GetOut((int)itemControl.Duration);
            return GetOneUpdateCommand(itemControl, in1, out1);
        }

        /// <summary>
        /// The returned actions run in this order: delete transition, update clip, add transition,
        /// delete every filter, then add back the fade-in, volume and fade-out filters that still
        /// apply.
        /// </summary>
        public CommandModel GetOneUpdateCommand(TimeLineItemControl itemControl, int newIn, int newOut)
        {
            CommandModel commandModel = new CommandModel();
            var item = itemControl.Tag as AudioClipContent;
            // IndexOf gives -1 when the control is not a child of the video panel.
            int index = timeLinePanel.GetVideoPanel().Children.IndexOf(itemControl);


            //视频剪辑第一个可能有BlankLength
            var clipContent = item.ClipData;
            // BlankLength takes the control's StartTime and is the offset that the transition and
            // filter ranges below are shifted by.
            var blen = (int)itemControl.StartTime;
            clipContent.BlankLength = blen + "";
            Log(LogType.INFO, $"update black video blanklength[{item.ClipData.BlankLength}] out [{newOut}]");

            var alterClip = clipContent.ToAlterClip(newIn + "", newOut + "", index);

            // Copying the altered values back keeps the stored model equal to what the engine is
            // told.
            clipContent.In = alterClip.In;
            clipContent.Out = alterClip.Out;
            clipContent.Index = alterClip.Index;



            //剪辑和删除的时候，需要删除转场
            var tranDelete = new DeleteTransitionContent()
            {
                TransitionID = item.TranContent.ID,
                TrackID = item.TranContent.TrackID,
                TrackType = TransitionCategory.Video
            };
            var tranDeleteAction = new JsonActionBase(MovieCommand.DELETE_TRANSITION, tranDelete);
            commandModel.Add(tranDeleteAction);

            var clipAction = new JsonActionBase(MovieCommand.UPDATE_VIDEO_CLIP, alterClip);
            commandModel.Add(clipAction);

            // diff is the new clip length and is used as the span for the transition and filters.
            var diff = int.Parse(clipContent.Out) - int.Parse(clipContent.In);
            // The transition is re-timed to cover the whole clip, from blen to blen plus diff.
            item.TranContent.In = blen + "";
            item.TranContent.Out = (diff + blen) + "";
            var tranAction = new JsonActionBase(MovieCommand.ADD_TRANSITION, item.TranContent);
            commandModel.Add(tranAction);

            List<AddFilterContent> list = new List<AddFilterContent>();
            foreach (var f in item.Effects)
            {
                list.Add(f);
            }
            if (list != null)
            {
                // fadeInEnd and fadeOutStart start as "no fade-in" and "fade-out as long as the
                // clip". Each is then replaced by the old filter's length, Out minus In.
                var fadeInEnd = 0;
                var fadeOutStart = diff;
                foreach (AddFilterContent filter in list)
                {
                    var deleteFilter = new DeleteFilterContent() { FilterID = filter.ID, TrackID = filter.TrackID, Index = filter.Index };
                    var deleteFilterAction = new JsonActionBase(MovieCommand.DELETE_FILTER, deleteFilter);
                    commandModel.Add(deleteFilterAction);
                    if (filter.Title == "volumefadein")
                    {
                        fadeInEnd = int.Parse(filter.Out) - int.Parse(filter.In);

                    }
                    else if (filter.Title == "volumefadeout")
                    {
                        fadeOutStart = int.Parse(filter.Out) - int.Parse(filter.In);

                    }
                }
                // Effects is rebuilt below with only the filters that are re-added.
                item.Effects.Clear();
                // A fade-in longer than half the new clip, or a negative one, is dropped. A
                // fade-out longer than the clip, or a negative one, is reset to the full length.
                if (fadeInEnd > diff / 2 || fadeInEnd < 0)
                {
                    fadeInEnd = 0;
                }
                if (fadeOutStart > diff || fadeOutStart < 0)
                {
                    fadeOutStart = diff;
                }
                // Example with blen 100 and diff 1000, an old fade-in of 200 and an old fade-out
                // of 300: fade-in becomes 100–300, volume 301–799 and fade-out 800–1100, so the
                // three ranges touch without overlapping.
                foreach (AddFilterContent filter in list)
                {
                    switch (filter.Title)
                    {
                        case "volumefadein":
                            // A fade-in reduced to 0 is not re-added.
                            if (fadeInEnd != 0)
                            {
                                filter.In = blen + "";
                                filter.Out = (fadeInEnd + blen + "");
                                var fadeInAction = new JsonActionBase(MovieCommand.ADD_FILTER, filter);
                                commandModel.Add(fadeInAction);
                                item.Effects.Add(filter);
                            }
                            break;
                        case "volume":
                            // The volume range starts one tick after the fade-in, or at blen when
                            // there is no fade-in. It ends one tick before the fade-out, or at the
                            // clip end when fadeOutStart still equals diff.
                            filter.In = (fadeInEnd == 0 ? 0 : fadeInEnd + 1) + blen + "";
                            filter.Out = (fadeOutStart == diff ? diff : diff - fadeOutStart - 1) + blen + "";
                            try
                            {
                                // A volume filter whose gain is "1" is left deleted and not added
                                // back.
                                if (filter.Property["gain"].ToString() != "1")
                                {
                                    var volumeAction = new JsonActionBase(MovieCommand.ADD_FILTER, filter);
                                    commandModel.Add(volumeAction);
                                    item.Effects.Add(filter);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // If reading the gain throws, the error is logged and this volume
                                // filter is neither re-added nor kept in Effects.
                                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.Message, ex);
                                continue;
                            }
                            break;
                        case "volumefadeout":
                            if (fadeOutStart > 0)
                            {
                                var end = diff + blen;
                                // fadeOutStart holds the fade-out length here, so start counts
                                // back from the clip end.
                                var start = end - fadeOutStart;
                                // The fade-out is only re-added if it begins after the fade-in
                                // ends and has a positive length. One reset to the full clip
                                // length gives start equal to blen and is therefore dropped.
                                if (start > blen + fadeInEnd && start < end)
                                {
                                    filter.In = start + "";
                                    filter.Out = end + "";
                                    var fadeOutAction = new JsonActionBase(MovieCommand.ADD_FILTER, filter);
                                    commandModel.Add(fadeOutAction);
                                    item.Effects.Add(filter);
                                }
                            }
                            break;
                    }
                }
            }

            return commandModel;
        }

        /// <summary>
        /// 添加视频
        /// </summary>
        /// <param name="clipContent"></param>
        /// <param name="tranContent"></param>
        public CommandModel GetAddCommand(AddClipContent clipContent, AddTransitionContent tranContent)
        {

            // The clip is added before its transition.
            var addC = new JsonActionBase(MovieCommand.ADD_VIDEO_CLIP, clipContent);
            var addT = new JsonActionBase(MovieCommand.ADD_TRANSITION, tranContent);

            CommandModel commandModel = new CommandModel();
            commandModel.Add(addC);
            commandModel.Add(addT);

            return commandModel;
        }

        /// <summary>
        /// 删除视频
        /// </summary>
        /// <param name="itemControl"></param>
        public CommandModel GetDeleteCommand(TimeLineItemControl itemControl)
        {
            var item = itemControl.Tag as Models.JsonModels.AudioClipContent;
            CommandModel commandModel = new CommandModel();
            // Every filter is removed before the transition and the clip itself.
            foreach (var filter in item.Effects)
            {
                var deleteFilter = new DeleteFilterContent() { FilterID = filter.ID, Index = filter.Index, TrackID = filter.TrackID };
                var deleteFilterAction = new JsonActionBase(MovieCommand.DELETE_FILTER, deleteFilter);
                commandModel.Add(deleteFilterAction);
            }

            //剪辑和删除的时候，需要删除转场
            var tranDelete = new DeleteTransitionContent()
            {
                TransitionID = item.TranContent.ID,
                TrackID = item.TranContent.TrackID,
                TrackType = TransitionCategory.Video
            };
            var tranDeleteAction = new JsonActionBase(MovieCommand.DELETE_TRANSITION, tranDelete);
            commandModel.Add(tranDeleteAction);

            var delete = new DeleteClipContent() { ClipID = item.ClipData.ID, TrackID = item.ClipData.TrackID, Index = -1 };//这是指定轨道删除的操作索引是-1
            var deleteAction = new JsonActionBase(MovieCommand.DELETE_AUDIO_CLIP, delete);
            commandModel.Add(deleteAction);

            return commandModel;
        }

        /// <summary>
        /// Rebuilds every clip from index to the end of the video panel, skipping itemControl. Each
        /// keeps its In, and its Out and BlankLength are recomputed from its Duration and
        /// StartTime.
        /// </summary>
        public CommandModel GetBackUpdateCommand(TimeLineItemControl itemControl, int index)
        {
            CommandModel commandModel = new CommandModel();
            var videoPanel = timeLinePanel.GetVideoPanel();
            for (int j = index; j < videoPanel.Children.Count; j++)
            {
                var item = videoPanel.Children[j] as TimeLineItemControl;
                if (item != null && item != itemControl)
                {
                    var command = GetUpdateCommand(item);
                    if (command != null)
                    {
                        commandModel.Add(command.JsonContentList);
                    }
                }
            }
            timeLinePanel.Operator.OptData.Logs.UpdateAudioSort();
            return commandModel;
        }

        /// <summary>
        /// fadeIn and fadeOut are offsets inside the clip: fade-in covers 0 to fadeIn-1, volume
        /// covers fadeIn to fadeOut, and fade-out covers fadeOut+1 to the clip end, all shifted by
        /// BlankLength. For example, blen 100, fadeIn 200, fadeOut 800 and a length of 1000 give
        /// 100–299, 300–900 and 901–1100.
        /// </summary>
        public CommandModel GetFadeUpdateCommand(AudioClipContent audioContent, int fadeIn, int fadeOut,VolumeProperty volumeProperty)
        {
            CommandModel commandModel = new CommandModel();
            // BlankLength must already hold an integer string, as written by GetOneUpdateCommand.
            int blen = int.Parse(audioContent.ClipData.BlankLength);
            timeLinePanel.Operator.OptData.Logs.UpdateAudioSort();
            foreach (var filter in audioContent.Effects)
            {
                var deleteFilter = new DeleteFilterContent() { FilterID = filter.ID, Index = filter.Index, TrackID = filter.TrackID };
                var deleteFilterAction = new JsonActionBase(MovieCommand.DELETE_FILTER, deleteFilter);
                commandModel.Add(deleteFilterAction);
            }
            // Old filters are deleted and forgotten first, so repeated calls do not stack filters.
            audioContent.Effects.Clear();
            if (fadeIn != 0)
            {
                // The fade-in ends at the volume gain. The property map is rekeyed to object so it
                // can be assigned to Property.
                var p= new VolumeFadeInProperty() { End =(volumeProperty.Gain)};
                var d = p.ToDictionaryByDataMember(false);
                var dic = d.ToDictionary(k => (object)k.Key, k => k.Value);
                var filterInModel = new AddFilterContent()
                {
                    In = blen + "",
                    Out = (fadeIn - 1 + blen) + "",
                    Title = "volumefadein",
                    TrackID = audioContent.ClipData.TrackID,
                    Index = -1,
                    RawModel = audioContent.ClipData.RawModel,
                    Property = dic
                };
                audioContent.Effects.Add(filterInModel);
                var fadeIn1 = new JsonActionBase(MovieCommand.ADD_FILTER, filterInModel);
                commandModel.Add(fadeIn1);
            }

            {
                // Unlike the fade filters, the volume filter is always added, whatever its gain.
                var dic = volumeProperty.ToDictionaryByDataMember(false);
                var dic1 = dic.ToDictionary(k => (object)k.Key, k => k.Value);
                var filterModel = new AddFilterContent()
                {
                    In = (fadeIn + blen) + "",
                    Out = (fadeOut + blen) + "",
                    Title = "volume",
                    TrackID = audioContent.ClipData.TrackID,
                    Index = -1,
                    Property = dic1,
                    RawModel = audioContent.ClipData.RawModel
                };
                
                audioContent.Effects.Add(filterModel);
                var fadeIn1 = new JsonActionBase(MovieCommand.ADD_FILTER, filterModel);
                commandModel.Add(fadeIn1);
            }

            // The clip length in engine units, Out minus In. A fade-out filter is added only when
            // fadeOut stops short of it.
            var audioDiff = int.Parse(audioContent.ClipData.Out) - int.Parse(audioContent.ClipData.In);
            if (fadeOut != audioDiff)
            {
                var p= new VolumeFadeOutProperty() { Gain = volumeProperty.Gain };
                var d = p.ToDictionaryByDataMember(false);
                var dic = d.ToDictionary(k => (object)k.Key, k => k.Value);
                var filterOutModel = new AddFilterContent()
                {
                    In = (fadeOut + 1 + blen) + "",
                    Out = (audioDiff + blen) + "",
                    Title = "volumefadeout",
                    TrackID = audioContent.ClipData.TrackID,
                    Index = -1,
                    RawModel = audioContent.ClipData.RawModel,
                    Property = dic
                };
                audioContent.Effects.Add(filterOutModel);
                var fadeOut1 = new JsonActionBase(MovieCommand.ADD_FILTER, filterOutModel);
                commandModel.Add(fadeOut1);
            }
            return commandModel;
        }

    }
}
