/*
 * Turns the placement of items on the timeline's back video panel into batches of JSON editing
 * actions for the movie engine. Each item's Tag carries a clip and its mix transition, and for
 * separated audio a volume filter. The builders read timing from the item control, write the new
 * values back into those models and emit clip, transition and filter actions in a fixed order.
 * UpdateVideo is the entry point: the panel reports which items changed, one command per item is
 * merged, and the result goes to the shared CommandFactory. The add, delete and audio helpers
 * return CommandModel objects for callers to submit, and the filter helpers also keep the clip's
 * EffectIds and the operator's filter log in step.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.Media;
using SelneTro.StoryTimeline.TimeLine.Video;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SelneTro.StoryTimeline.Unitity
{
    public class MediaVideoUpdate : UnitityLog
    {
        /// <summary>
        /// Source of the back video panel and the operator's filter log. Every builder reads the
        /// panel's current children, so results depend on its state at call time.
        /// </summary>
        TimeLinePanel timeLinePanel;
        public MediaVideoUpdate(TimeLinePanel timeLinePanel)
        {
            this.timeLinePanel = timeLinePanel;
        }

        /// <summary>
        /// Lets the back video panel compare itself with the media panel and collect the item
        /// controls that need updating, then submits one merged command flagged as a video update.
        /// Nothing is queued when there is no back panel or no item was collected.
        /// </summary>
        public void UpdateVideo()
        {
            var mPanel = timeLinePanel.GetMediaPanel();
            var vPanel = timeLinePanel.GetBackVideoPanel();
            if (vPanel != null)
            {
                var list = new List<TimeLineItemControl>();
                vPanel.RefreshItemControl(mPanel, ref list);
                if (list != null && list.Count > 0)
                {
                    var cmd = GetUpdateCommand(vPanel, list);
                    if (cmd != null)
                    {
                        cmd.IsVideoUpdate = true;
                        SingletonBase<CommandFactory>.Instance.AddCommand(cmd);
                    }
                }
            }
        }
        /// <summary>
        /// Merges the per-item commands into one CommandModel in list order. Items whose command
        /// has no actions add nothing, so the result can be empty; it is null only for a null or
        /// empty list.
        /// </summary>
        public CommandModel GetUpdateCommand(VideoPanel vPanel, List<TimeLineItemControl> itemsList)
        {
            if (itemsList == null || itemsList.Count == 0)
            {
                return null;
            }
            Log(LogType.INFO, "start update blank video.");
            var model = new CommandModel();
            foreach (var item in itemsList)
            {
                var tempCmd = GetOneUpdateCommand(vPanel, item);

                if (tempCmd != null && tempCmd.JsonContentList.Count > 0)
                {
                    model.Add(tempCmd.JsonContentList);
                }
            }
            Log(LogType.INFO, "end update blank video.");
            return model;
        }

        /// <summary>
        /// Rebuilds one item's update from its current position. Returns null when the timeline has
        /// no back video panel.
        /// </summary>
        public CommandModel GetUpdateCommand(TimeLineItemControl itemControl)
        {
            var vPanel = timeLinePanel.GetBackVideoPanel();
            if (vPanel == null)
            {
                return null;
            }
            return GetOneUpdateCommand(vPanel, itemControl);
        }

        /// <summary>
        /// The new in point is the item's start tick offset by the source clip's raw in point, and
        /// the out point comes from passing in plus the current duration through
        /// TimeConverter.GetOut. For example, a start tick of 20 over a raw in of 100 with duration
        /// 50 gives newIn 120 and newOut GetOut(170).
        /// </summary>
        CommandModel GetOneUpdateCommand(VideoPanel vPanel, TimeLineItemControl itemControl)
        {
            var model = new CommandModel();
            var audioModel = itemControl.Tag as AudioClipContent;
            var clipContent = audioModel.ClipData;

            int oldTime = (int)itemControl.Duration;
            int newIn = (int)itemControl.StartTick + clipContent.RawModel.In;

            int newOut = TimeConverter.GetOut(newIn + oldTime);

            return GetOneUpdateCommand(itemControl, newIn, newOut);
        }


        /// <summary>
        /// Moves one clip to newIn/newOut and rebuilds its mix transition. The clip and transition
        /// models are changed in place while the actions are built, so they hold the new values
        /// even if the command is never submitted.
        /// </summary>
        public CommandModel GetOneUpdateCommand(TimeLineItemControl itemControl, int newIn, int newOut)
        {
            var model = new CommandModel();
            var audioModel = itemControl.Tag as AudioClipContent;
            var clipContent = audioModel.ClipData;
            // Position of the item among the panel's children, written into the AlterClip action;
            // IndexOf yields -1 if the control is not a child.
            var selfIndex = timeLinePanel.GetBackVideoPanel().Children.IndexOf(itemControl);

            // The blank length is the item's start time on the timeline, stored as text.
            clipContent.BlankLength = itemControl.StartTime.ToString();
            Log(LogType.INFO, string.Format("update black video blanklength[{0}] out [{1}]", audioModel.ClipData.BlankLength, newOut));
            var alterClip = clipContent.ToAlterClip(newIn.ToString(), newOut.ToString(), selfIndex);
           
            // Copies the values actually placed in the AlterClip action back into the clip, so
            // later edits start from them.
            clipContent.In = alterClip.In;
            clipContent.Out = alterClip.Out;

            clipContent.Index = alterClip.Index;

            var alterClipCmd = new JsonActionBase(MovieCommand.AlterClip, alterClip);
            model.Add(alterClipCmd);

            // Transition length is the clip's new out minus its in. Both are numeric strings, and
            // int.Parse throws if either is not.
            int dur = int.Parse(clipContent.Out) - int.Parse(clipContent.In);
            // The existing transition is removed first and then re-sent with updated bounds under
            // the same ID and track.
            var delTran = new DeleteTransitionContent()
            {
                TransitionID = audioModel.TranContent.ID,
                TrackID = audioModel.TranContent.TrackID,
                TrackType = TransitionCategory.Mix
            };
            var deleteTran = new JsonActionBase(MovieCommand.DeleteTransition, delTran);
            model.Add(deleteTran);

            // The transition spans from the item's start time for the clip's length. For example,
            // start 100 with In 40 and Out 90 gives a transition from 100 to 150.
            audioModel.TranContent.In = ((int)itemControl.StartTime).ToString();
            audioModel.TranContent.Out = ((int)itemControl.StartTime + dur).ToString();

            var addTran = new JsonActionBase(MovieCommand.AlterTransition, audioModel.TranContent);
            model.Add(addTran);


            // Separated-audio items also get their volume filter retimed. For other tags this
            // returns null and nothing is appended.
            var cmd =GetAudioUpdateCommand(itemControl);
            if (cmd!=null)
            {
                model.Add(cmd.JsonContentList);
            }

            return model;
        }
        /// <summary>
        /// Puts the AddClip action ahead of the transition, so the transition is sent after the
        /// clip it belongs to.
        /// </summary>
        public CommandModel GetAddCommand(AddClipContent clipContent, AddTransitionContent tranContent)
        {
            var addClip = new JsonActionBase(MovieCommand.AddClip, clipContent);
            var addTran = new JsonActionBase(MovieCommand.AlterTransition,
                tranContent);
            var model = new CommandModel();

            model.Add(addClip);
            model.Add(addTran);
            return model;

        }
        /// <summary>
        /// Deletion goes from the inside out: the volume filter if there is one, then the mix
        /// transition, then the clip itself with index -1. Building this command already removes
        /// the volume filter from the clip and from the filter log.
        /// </summary>
        public CommandModel GetDeleteCommand(TimeLineItemControl itemControl)
        {
            var audioModel = itemControl.Tag as AudioClipContent;
            var model = new CommandModel();
            var audioCmd = GetAudioDeleteCommand(itemControl);
            if (audioCmd!=null &&audioCmd.JsonContentList.Count>0)
            {
                model.Add(audioCmd.JsonContentList);
            }
            var delTran = new DeleteTransitionContent()
            {
                TransitionID = audioModel.TranContent.ID,
                TrackID = audioModel.TranContent.TrackID,
                TrackType = TransitionCategory.Mix
            };
            var deleteTran = new JsonActionBase(MovieCommand.DeleteTransition, delTran);
            model.Add(deleteTran);

            var delClip = new DeleteClipContent()
            {
                ClipID = audioModel.ClipData.ID,
                TrackID = audioModel.ClipData.TrackID,
                Index = -1
            };
            var deleteclip = new JsonActionBase(MovieCommand.DeleteClip, delClip);
            model.Add(deleteclip);

            return model;

        }

        /// <summary>
        /// Collects updates for every item from position index to the end of the panel, skipping
        /// itemControl and any child that is not an item control. Each collected update carries
        /// that item's current position.
        /// </summary>
        public CommandModel GetBackUpdateCommand(TimeLineItemControl itemControl,int index)
        {
            var model1 = new CommandModel();

            var vPanel = timeLinePanel.GetBackVideoPanel();
            for (int i = index; i < vPanel.Children.Count; i++)
            {
                var backModel =(vPanel.Children[i] as TimeLineItemControl);
                if (backModel != null && backModel != itemControl)
                {
                    var itemModel = GetUpdateCommand(backModel);
                    if (itemModel != null)
                    {
                        model1.Add(itemModel.JsonContentList);
                    }
                }

            }
            return model1;
        }
        /// <summary>
        /// Returns null when the item is not separated audio, and an empty model when it has no
        /// gain volume filter. Otherwise the filter spans from the start time for GetOut of the
        /// duration; for example, start 200 and duration 30 give 200 to 200 + GetOut(30).
        /// </summary>
        public CommandModel GetAudioUpdateCommand(TimeLineItemControl itemControl)
        {
            var model = new CommandModel();
            var audioModel =itemControl.Tag as SeparationAudioClipContent;
            if (audioModel==null)
            {
                return null;
            }
            var volumeFilter = audioModel.ClipData.EffectIds.FirstOrDefault(t=>t.RawModel._Type== MaterialType.Volumn_GainAudio);
            if (volumeFilter!=null)
            {
                int newIn = (int)itemControl.StartTime;
                int newOut = newIn+ TimeConverter.GetOut((int)itemControl.Duration);
                volumeFilter.In=newIn.ToString();
                volumeFilter.Out = newOut.ToString();
                model.Add(MovieCommand.AlterFilterNotString, volumeFilter);
            }
            return model;
        }

        /// <summary>
        /// Emits DeleteFilter for the gain volume filter and removes it from both the clip's effect
        /// list and the operator's filter log. Returns null for items that are not separated audio,
        /// and an empty model when no such filter exists.
        /// </summary>
        public CommandModel GetAudioDeleteCommand(TimeLineItemControl itemControl)
        {
            var model = new CommandModel();
            var audioModel = itemControl.Tag as SeparationAudioClipContent;
            if (audioModel == null)
            {
                return null;
            }
            var volumeFilter = audioModel.ClipData.EffectIds.FirstOrDefault(t => t.RawModel._Type == MaterialType.Volumn_GainAudio);
            if (volumeFilter != null)
            {
               
                var delFilter = new DeleteFilterContent()
                {
                    TrackID = volumeFilter.TrackID,
                    Index =volumeFilter.Index,
                    FilterID=volumeFilter.ID

                };
                model.Add(MovieCommand.DeleteFilter, delFilter);
                audioModel.ClipData.EffectIds.Remove(volumeFilter);
                timeLinePanel.Operator.OptData.Logs._filters.Remove(volumeFilter);
              
                
            }
            return model;
        }
        /// <summary>
        /// Creates or rewrites the clip's gain volume filter, with gain set to 1 when isVolum is
        /// true and 0 otherwise. Returns null for items that are not separated audio.
        /// </summary>
        public CommandModel GetAudioAddCommand(TimeLineItemControl itemControl, bool isVolum)
        {
            int gainValue = isVolum ? 1 : 0;
            var audioModel = itemControl.Tag as SeparationAudioClipContent;
            if (audioModel == null)
            {
                return null;
            }
            var clipContent = audioModel.ClipData;

            int newIn = (int)itemControl.StartTime;
            int newOut = newIn + TimeConverter.GetOut((int)itemControl.Duration);

            // Properties for the volume service. The same dictionary replaces an existing filter's
            // properties, so any earlier key not listed here is dropped.
            var para = new Dictionary<object, object>();
            para.Add("gain", gainValue.ToString());
            para.Add("window", "75");
            para.Add("max_gain", "20dB");
            para.Add("mlt_service", "volume");

            var command = MovieCommand.AddFilterNotString;
            var volumeFilter = clipContent.EffectIds.FirstOrDefault(t => t.RawModel._Type == MaterialType.Volumn_GainAudio);
            // A new filter spans the item's current time range, takes the clip's track and raw
            // model, and is parented to the clip. It is registered in both the clip's effect list
            // and the filter log before being sent as AddFilterNotString.
            if (volumeFilter == null)
            {
                volumeFilter = new AddFilterContent()
                {
                    In = newIn.ToString(),
                    Out = newOut.ToString(),
                    Title = "volume",
                    TrackID = clipContent.TrackID,
                    Property =para,
                    Index = -1,
                    BeginTime = newIn,
                    EndTime = newOut,
                    RawModel = clipContent.RawModel,
                    ParentID = audioModel.ClipData.ID
                };
                clipContent.EffectIds.Add(volumeFilter);
                timeLinePanel.Operator.OptData.Logs._filters.Add(volumeFilter);
                command = MovieCommand.AddFilterNotString;
            }
            else
            {
                // An existing filter keeps its ID and track; only its properties and time range
                // change, and it is sent as AlterFilterNotString.
                volumeFilter.Property = para;
                volumeFilter.In=newIn.ToString();
                volumeFilter.Out = newOut.ToString();
                volumeFilter.BeginTime = newIn;
                volumeFilter.EndTime = newOut;
                command = MovieCommand.AlterFilterNotString;
            }
           
            var model = new CommandModel();
            model.Add(command, volumeFilter);
            return model;


        }
    }
}
