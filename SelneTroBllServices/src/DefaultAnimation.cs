/*
 * Adds and removes animation effects on the timeline. To add one, it looks up the target clip in
 * the shared operation log and builds two actions: a clip of the animation material on Track1, and
 * a bottom composite transition that lays it over the target clip's track. It sends both as one
 * multi-action command through the base class and records the result as an AnimationModel in the
 * log. Deleting gets its actions from ClipHelper and sends them the same way. Both methods run
 * their work on the thread pool, log failures and return null or false instead of throwing.
 */
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// 动画（特效）操作类
    /// </summary>
    public class DefaultAnimation : FilterBase
    {
        private IOperatorData _data;
        private ILog _loger;
        private ICommunication _transmitter;

        /// <summary>
        /// The base class reaches the data store, logger and transmitter through these overrides,
        /// which return the objects passed to the constructor.
        /// </summary>
        public override IOperatorData Data => _data;

        public override ILog Loger => _loger;

        public override ICommunication Transmitter => _transmitter;

        public DefaultAnimation(IOperatorData data, ILog log, ICommunication transmitter)
        {
            _data = data;
            _loger = log;
            _transmitter = transmitter;
        }


        /// <summary>
        /// Places the animation at the target clip's position in its track and returns the new
        /// AnimationModel, or null when the clip ID is unknown or any step throws.
        /// </summary>
        public override async Task<AddFilterContent> AddFilterAsync(string clipID, MaterialModel data, string parentID)
        {
            try
            {
                return await Task.Run(() =>
                {
                    List<IAction> actions = new List<IAction>();
                    // The lookup uses only the video list of the shared log, so clip IDs from
                    // other lists are reported as not found.
                    AddClipContent clipEffect = this.Data.Logs._videos.FirstOrDefault(a => a.ID == clipID);
                    if (clipEffect == null)
                    {
                        WriteLog(LogType.Fat, string.Format("Failed to add animation，Clicp with ID【{0}】not found", clipID));
                        return null;
                    }

                    // The returned pair is the clip's start and end position in its track, as
                    // computed by ClipHelper from the whole video list.
                    System.Tuple<int, int> inOut = ClipHelper.GetInOutInTrack(clipEffect, Data.Logs._videos);

                    //动画特效长度
                    int effLength = int.Parse(clipEffect.Out) - int.Parse(clipEffect.In);
                    // The animation is never longer than the target clip or the material: a clip
                    // with In 10 and Out 110 and material of 60 frames gives 60.
                    if (effLength > data.FpsLength) effLength = data.FpsLength;

                    int transEnd = inOut.Item2;
                    // The transition ends at the clip's track end, or earlier if the animation is
                    // shorter: a span of 200 to 300 with length 60 gives an end of 260.
                    if (inOut.Item2 > inOut.Item1 + effLength)
                    {
                        transEnd = effLength + inOut.Item1;
                    }

                    // BlankLength set to the clip's track start puts the new clip at the same time
                    // position as the target clip, and its range runs from 0 to the effect length.
                    AddClipContent tempClip = new AddClipContent
                    {
                        BlankLength = inOut.Item1.ToString(),
                        In = "0",
                        Out = effLength.ToString(),
                        Index = -1,
                        MltService = "avformat",
                        Resource = data.PreviewPath,
                        Title = data.DisplayName,
                        Type = ClipType.Vedio.ToString(),
                        TrackID = "Track1",
                        RawModel=data
                    };

                    JsonActionBase actClip = new JsonActionBase(MovieCommand.ADD_CLIP, tempClip);
                    actions.Add(actClip);

                    // The transition spans the same window as the animation and composites Track1
                    // over the target clip's track.
                    AddTransitionContent ts = new AddTransitionContent
                    {
                        In = inOut.Item1.ToString(),
                        Out = transEnd.ToString(),
                        TrackID_A = clipEffect.TrackID,
                        TrackID_B = tempClip.TrackID,
                        TrackType = TransitionCategory.BOTTOM,
                        Title = "composite"
                    };
                    JsonActionBase actTs = new JsonActionBase(MovieCommand.ADD_TRANSITION, ts);
                    actions.Add(actTs);

                    // Both actions go out in one command, so the clip and its transition are sent
                    // together.
                    string actStr = CommandBuilder.BuildMultActionCommand(actions);
                    this.SendCommand(actStr);

                    // The clip keeps the transition ID so that later deletions can find and remove
                    // the transition with it.
                    tempClip.TransitionId = ts.ID;
                    AnimationModel animat = new AnimationModel(tempClip, ts)
                    {
                        RawModel=data,
                        Title=data.DisplayName,
                        TrackID=tempClip.TrackID,
                        Index=tempClip.Index,
                        In = inOut.Item1.ToString(),
                        Out = transEnd.ToString()
                    };

                    // Registering the model in both the global filter list and the clip's
                    // EffectIds keeps it reachable from the log and from the clip it decorates.
                    this.Data.Logs._filters.Add(animat);
                    clipEffect.EffectIds.Add(animat);


                    return animat;
                });
            }
            catch (Exception ex)
            {
                // Exceptions inside Task.Run, such as int.Parse failing on a non-numeric In or
                // Out, surface at the await and end up here.
                WriteLog(LogType.Error, ex.Message, ex);
                return null;
            }
        }

        public override async Task<bool> DeleteFilterAsync(string id)
        {
            try
            {
                return await Task.Run(() =>
                 {
                     // A null result means ClipHelper could not find an effect with this ID, and
                     // in that case nothing is sent.
                     List<IAction> acts = ClipHelper.GetDelFilterAction(id, Data);
                     if (acts == null)
                     {
                         WriteLog(LogType.Fat,string.Format("Failed to delete animation，Effect with ID【{0}】not found",id));
                         return false;
                     }
                     string json = CommandBuilder.BuildMultActionCommand(acts);
                     SendCommand(json);
                     return true;
                 });
            }
            catch (Exception ex)
            {
                WriteLog(LogType.Error, ex.Message, ex);
                return false;
            }
        }

    }
}
