/*
 * Adds an overlay filter for a material to a video clip and sends the resulting actions as one
 * command. The int-index overload either appends a new clip built from the material, or uses
 * ClipHelper's actions to insert a clip at an inner position. It then builds an AddFilter entry
 * whose in and out come from the clip's place on the track. The new filter is recorded on the
 * clip's EffectIds and in Data.Logs._filters before the command is sent. The other AddFilterAsync
 * overloads and the delete and update methods throw NotImplementedException.
 */
using System.Dynamic;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Common.Base;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// opener filter serivce
    /// </summary>
    /// <seealso cref="SelneTro.Bll.Interfaces.FilterBase" />
    public class OpenerFilter : FilterBase
    {
        #region Fields

        /// <summary>
        /// These are set once by the constructor and returned by the Data, Loger and Transmitter
        /// overrides.
        /// </summary>
        IOperatorData _data;
        ILog _loger;
        ICommunication _transmitter;

        #endregion

        #region Override FilterBase Members

        public override IOperatorData Data
        {
            get { return _data; }
        }

        public override ILog Loger
        {
            get { return _loger; }
        }

        public override ICommunication Transmitter
        {
            get { return _transmitter; }
        }

        public OpenerFilter(IOperatorData data,
                                          ILog loger,
                                          ICommunication transmitter)
        {
            this._data = data;
            this._loger = loger;
            _transmitter = transmitter;
        }

        public override Task<AddFilterContent> AddFilterAsync(string clipID, MaterialModel data, string parentID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds the filter to specified clip async.
        /// </summary>
        /// <param name="clipIndex">Index of the clip.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public override async Task<AddFilterContent> AddFilterAsync(int clipIndex, MaterialModel data, string parentID)
        {
            try
            {
                // The work runs on a thread-pool thread. An exception inside it surfaces at the
                // await and is logged and turned into null by the catch below.
                return await Task.Run(() =>
                {
                    List<IAction> actions = new List<IAction>();

                    AddClipContent clip = null;

                    // An index equal to the clip count appends at the end. With 3 clips, index 3
                    // appends, indexes below 3 insert, and 4 or more is rejected with null.
                    if (clipIndex == Data.Logs._videos.Count)
                    {
                        // Add also records the new clip in Data.Logs._videos, so the clip count
                        // has grown before the filter is built.
                        clip = Add(clipIndex, data, parentID);

                        JsonActionBase action = new JsonActionBase(MovieCommand.Add.ToString(), clip);

                        actions.Add(action);
                    }
                    else if (clipIndex < Data.Logs._videos.Count)
                    {
                        #region Add Logo into the inner clip
                        var clipActions = ClipHelper.GetInsertClipAction(clipIndex, data, Data);
                        if (clipActions == null || clipActions.Count == 0)
                        {
                            WriteLog(LogType.DEBUG, "Add text title insert Clip failed");
                            return null;
                        }

                        // For an inner position, the clip is taken from the AddVideo action in the
                        // list ClipHelper returned.
                        clip = clipActions
                            .FirstOrDefault(a => a.Command == MovieCommand.AddVideo.ToString())
                            .Content as AddClipContent;

                        actions.AddRange(clipActions);
                        #endregion

                    }
                    else
                    {
                        WriteLog(LogType.DEBUG, "Add clip position out of range");
                        return null;
                    }

                    var property = new Dictionary<object, object>();

                    // 添加当前素材的 附带属性
                    if (data.EffectJson != null)
                    {
                        foreach (var kvp in data.EffectJson)
                        {
                            property.Add(kvp.Key, kvp.Value);
                        }
                    }

                    // The filter ID is the clip ID plus the clip's current filter count. A clip
                    // with ID clip5 holding two filters gives clip5_2. The count grows when this
                    // filter is added below, so the next one gets clip5_3.
                    var currentID = $"{clip.ID}_{clip.EffectIds.Count}";

                    // The resource is an HTML path named by that ID under TempFiles in the current
                    // working directory. The path is only built here, not written.
                    var resource = $@"{Environment.CurrentDirectory}/TempFiles/{currentID}.HTML";

                    // Setting through the indexer overrides any resource key copied from
                    // EffectJson.
                    property["resource"] = resource;

                    // In and out are the clip's position on the track, so the filter spans the
                    // whole clip. A null result stops here, but a clip appended above stays in
                    // Data.Logs._videos.
                    var inOut = ClipHelper.GetInOutInTrack(clip, Data.Logs._videos);
                    if (inOut == null)
                    {
                        WriteLog(LogType.DEBUG, $"Failed to add text effect，Failed to evaluate clip in out with ID {clip.ID}");
                        return null;
                    }


                    // 添加添加物体 对应的过滤器（视频叠加）
                    var filterContent = new AddFilterContent
                    {
                        ID = currentID,
                        In = inOut.Item1.ToString(),
                        Out = inOut.Item2.ToString(),
                        Title = data.EffectName,
                        Property = property,
                        Index = -1,
                        TrackID = clip.TrackID,
                        RawModel = data,
                        ParentID = parentID,
                        BeginTime = inOut.Item1,
                        EndTime = inOut.Item2
                    };

                    var filterAction = new JsonActionBase(MovieCommand.AddFilter.ToString(), filterContent);

                    actions.Add(filterAction);
                    // The filter is recorded on the clip and in the global filter list before
                    // sending, so the local state includes it whatever SendCommand does.
                    clip.EffectIds.Add(filterContent);
                    Data.Logs._filters.Add(filterContent);

                    if (actions.Count == 0)
                    {
                        WriteLog(LogType.DEBUG, $"Failed to add text title");
                        return null;
                    }

                    // Send Command
                    string command = CommandBuilder.BuildMultActionCommand(actions);

                    // The clip add or insert actions and the AddFilter action go out together in
                    // one command, in that order.
                    SendCommand(command);

                    return filterContent;
                });

            }
            catch (Exception ex)
            {
                WriteLog(LogType.ERROR, ex.Message, ex);
                return null;
            }
        }

        public override Task<AddFilterContent> AddFilterAsync(string inVal, string outVal, MaterialModel data, string trackID, string parentId)
        {
            throw new NotImplementedException();
        }

        public override Task<bool> DeleteFilterAsync(string id)
        {
            throw new NotImplementedException();
        }

        public override Task<bool> DeleteFiltersAsync(List<string> filterIDs)
        {
            throw new NotImplementedException();
        }


        public override Task UpdateFilterAsync(Func<AddFilterContent, bool> predicate, Action<AddFilterContent, AddFilterContent> update,
            AddFilterContent upValue)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// add a new mlt clip with the text/title Animation content to our list
        /// </summary>
        /// <param name="index">add new clip in the specified index of all other clips</param>
        /// <param name="data">MaterialModel type info</param>
        /// <param name="parentID">the id of the parent filter/route  that should embace current clip</param>
        /// <returns>The new clip appended in the container</returns>
        private AddClipContent Add(int index, MaterialModel data, string parentID)
        {
            // Pictures use the freeimage MLT service and every other category uses avformat.
            var service = data.Category == MediaType.Pictures ? "freeimage" :
            "avformat";

            // Out is the last frame index, so a material 250 frames long spans 0 to 249. The track
            // is always Track0.
            var clipModel = new AddClipContent
            {
                In = "0",
                Out = (data.FpsLength - 1).ToString(),
                Index = index,
                MltService = service,
                Resource = data.PreviewPath,
                Title = data.DisplayName,
                Type = ClipType.video.ToString(),
                TrackID = "Track0",
                RawModel = data
            };

            // The clip is appended at the end whatever index says, which matches the caller, which
            // passes an index equal to the count.
            this.Data.Logs._videos.Add(clipModel);

            return clipModel;
        }
        #endregion
    }
}
