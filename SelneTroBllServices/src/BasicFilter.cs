/*
 * Applies filter and effect edits to clips by turning each request into one or more JSON actions,
 * sending them through SendCommand, and then mirroring the change in the in-memory lists
 * Data.Logs._filters and each clip's EffectIds. Each public method runs its work inside Task.Run
 * and awaits it, so an exception thrown inside reaches the surrounding catch. The catch logs it
 * through WriteLog and returns null or false instead of rethrowing. The log lists are updated only
 * after the command has been sent, so a failed send leaves them unchanged.
 */
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SelneTro.Bll.Factoty;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Filter service whose three dependencies are fixed at construction and exposed read-only
    /// through the overridden properties.
    /// </summary>
    public class BasicFilter:FilterBase
    {
        private IOperatorData _data;
        public override IOperatorData Data {
            get { return _data; }                
        }

        private ILog _loger;
        /// <summary>
        /// 日志实体
        /// </summary>
        public override ILog Loger
        {
            get {return _loger;}   
        }

        private ICommunication _transmitter;
        public override ICommunication Transmitter
        {
            get {return _transmitter; }
        }

        /// <summary>
        /// Only data is checked for null; log and transmitter are stored as given.
        /// </summary>
        public BasicFilter(IOperatorData data, ILog log, ICommunication transmitter)
        {
            if (data == null)
            { throw new ArgumentNullException("data is null"); }
            this._data = data;
            _loger = log;
            _transmitter = transmitter;
        }

        /// <summary>
        /// Adds an effect to an existing clip, taking its time range from the clip's position in
        /// its track and recording the new filter against that clip.
        /// </summary>
        public override async Task<AddFilterContent> AddFilterAsync(string clipID, MaterialModel data, string parentId)
        {
            try
            {
               return await Task.Run(() =>
                {
                    AddClipContent addClip = Data.Logs._videos.FirstOrDefault(a => a.ID == clipID);
                    // An unknown clip ID is logged as a warning and yields null without sending
                    // anything.
                    if (addClip == null)
                    {
                        WriteLog(LogType.WARN,string.Format("Clicp with ID【{0}】not found" ,clipID), null);
                            return null;
                    }
                    var actions = new List<IAction>();
                   
                    // For a transition, the first transition already on the clip is removed in the
                    // same batch, so the clip ends up holding the new one in its place.
                    if (data._Type == MaterialType.Transition)
                    {
                        AddFilterContent findExistTransitionEffect = addClip.EffectIds.FirstOrDefault(a => a.RawModel._Type == MaterialType.Transition);
                        if (findExistTransitionEffect != null)
                        {
                            var logItem = Data.Logs._filters.FirstOrDefault(a => a.ID == findExistTransitionEffect.ID);
                            // If the old transition is missing from the filter log, no delete
                            // action is queued, but it is still detached from the clip below.
                            if (logItem == null)
                            {
                                WriteLog(LogType.WARN, string.Format("Effect with ID【{0}】not found", findExistTransitionEffect.ID), null);
                            }
                            else
                            {
                            var content = new DeleteFilterContent
                            {
                                TrackID = logItem.TrackID,
                                Index = logItem.Index,
                                FilterID = logItem.ID
                            };
                            var act = new JsonActionBase(MovieCommand.CMD_DELETE_FILTER, content);
                            actions.Add(act);
                            Data.Logs._filters.Remove(logItem);
                            }
                            addClip.EffectIds.Remove(findExistTransitionEffect);
                        }
                    }

                    // Item1 and Item2 are used both as the In/Out strings and as the numeric
                    // BeginTime/EndTime, so both forms always agree.
                    var inOut = ClipHelper.GetInOutInTrack(addClip, Data.Logs._videos);
                    // Copies the effect properties into an object-keyed dictionary for the command
                    // payload; a duplicate key would make ToDictionary throw, ending in the catch
                    // with a null result.
                    var json = data.EffectJson.ToDictionary(a => a.Key as object, a => a.Value as object);
                    AddFilterContent newFilter = new AddFilterContent
                    {
                        In = inOut.Item1.ToString(),
                        Out = inOut.Item2.ToString(),
                        Title = data.EffectName,
                        TrackID = addClip.TrackID,
                        Property = json,
                        Index = -1,
                        BeginTime = inOut.Item1,
                        EndTime = inOut.Item2,
                        RawModel = data,
                        ParentID = parentId
                    };
                    JsonActionBase action1 = new JsonActionBase(MovieCommand.CMD_ADD_FILTER, newFilter);
                    actions.Add(action1);
                    // The delete (if any) comes before the add in one multi-action command, so the
                    // old transition is removed before the new one is applied.
                    var command = CommandBuilder.BuildMultActionCommand(actions);
                    SendCommand(command);

                    Data.Logs._filters.Add(newFilter);
                    addClip.EffectIds.Add(newFilter);
                    return newFilter;
                });
            }
            catch (Exception exc)
            {
                // Any failure, including one from the send, is logged and turned into a null
                // result for the caller.
                WriteLog(LogType.ERROR, exc.Message, exc);
                return null;
            }
        }

        /// <summary>
        /// Adds an effect with an explicit range on a track rather than a clip. Nothing is added to
        /// any clip's EffectIds, and no transition is replaced.
        /// </summary>
        public override async Task<AddFilterContent> AddFilterAsync(string inVal, string outVal, MaterialModel data, string trackID, string parentId)
        {
            try
            {
                return await Task.Run(() =>
                {
                    var json = data.EffectJson.ToDictionary(a => a.Key as object, a => a.Value as object);
                    // int.Parse means inVal and outVal must be integer strings; for example "abc"
                    // throws a FormatException, which is logged, and null is returned.
                    AddFilterContent newFilter = new AddFilterContent
                    {
                        In = inVal,
                        Out = outVal,
                        Title = data.EffectName,
                        TrackID = trackID,
                        Property = json,
                        Index = -1,
                        BeginTime = int.Parse(inVal),
                        EndTime = int.Parse(outVal),
                        ParentID = parentId,
                        RawModel = data
                    };
                    string command = CommandBuilder.BuildCommand(MovieCommand.CMD_ADD_FILTER, newFilter);
                    SendCommand(command);

                    Data.Logs._filters.Add(newFilter);
                    return newFilter;
                });
            }
            catch (Exception exc)
            {
                WriteLog(LogType.ERROR, exc.Message, exc);
                return null;
            }
        }

        /// <summary>
        /// Deletes one filter by ID, sending a single delete command built from the logged track,
        /// index and ID.
        /// </summary>
        public override async Task<bool> DeleteFilterAsync(string id)
        {
            try
            {
                return await Task.Run(() =>
                {
                    var logItem = Data.Logs._filters.FirstOrDefault(a => a.ID == id);
                    if (logItem == null)
                    {
                        WriteLog(LogType.WARN, string.Format("Effect with ID【{0}】not found", id), null);
                            return false;
                    }
                    var content = new DeleteFilterContent
                    {
                        TrackID = logItem.TrackID,
                        Index = logItem.Index,
                        FilterID = logItem.ID
                    };
                    string command = CommandBuilder.BuildCommand(MovieCommand.CMD_DELETE_FILTER, content);
                    SendCommand(command);

                    Data.Logs._filters.Remove(logItem);
                    // Where is lazy and never returns null. Count() and FirstOrDefault() each walk
                    // the clips, and only the first clip holding the filter has it removed.
                    var clips = Data.Logs._videos.Where(n => n.EffectIds.Contains(logItem));
                    if (clips != null && clips.Count() != 0)
                    {
                        clips.FirstOrDefault().EffectIds.Remove(logItem);
                    }
                    return true;
                });
            }
            catch (Exception exc)
            {
                WriteLog(LogType.ERROR, exc.Message, exc);
                return false;
            }
        }

        /// <summary>
        /// Deletes several filters in one command, with the actions built by ClipHelper from the
        /// IDs and Data. This method changes no log list itself.
        /// </summary>
        public override async Task<bool> DeleteFiltersAsync(List<string> filterIDs)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // A null or empty ID list returns false without sending anything.
                    if (filterIDs == null || filterIDs.Count == 0)
                    { return false; }
                    
                    var delActions = new List<IAction>();
                   var actions= ClipHelper.GetDelFilterActions(filterIDs, Data);
                    if (actions != null)
                    {
                        delActions.AddRange(actions);
                    }

                    // If no actions come back, for example when none of the IDs match, false is
                    // returned and nothing is sent.
                    if (delActions.Count == 0)
                    { return false; }

                    string command = CommandBuilder.BuildMultActionCommand(delActions);
                    SendCommand(command);
                     
                    return true;
                });
            }
            catch (Exception exc)
            {
                WriteLog(LogType.ERROR, exc.Message, exc);
                return false;
            }
        }
    }
}
