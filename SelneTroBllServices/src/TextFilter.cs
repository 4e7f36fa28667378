/*
 * Manages text effects on timeline clips and keeps the in-memory lists Data.Logs._videos and
 * Data.Logs._filters in step with the commands sent through SendCommand. Add finds the clip, picks
 * a free filter ID, builds an AddFilterContent, sends the add command and then records the entry
 * on both the clip and the filter list. Delete sends a delete command and then removes the entry
 * from both places. Update edits a stored entry in place and sends a delete followed by an add in
 * one command. Each operation runs on Task.Run and turns an exception into a Fatal log and a null,
 * false or empty result.
 */
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using SelneTro.Models.Model.ProjectManagementModel;
using System.Xml.Linq;
using System.Xml.XPath;
using SelneTro.Models.JsonModels;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// 字幕
    /// </summary>
    public class TextFilter : FilterBase
    {
        IOperatorData _data;
        SelneTro.Common.Base.ILog _loger;
        ICommunication _transmitter;

        public override IOperatorData Data
        {
            get { return _data; }
        }
        public override SelneTro.Common.Base.ILog Loger
        {
            get { return _loger; }
        }
        public override ICommunication Transmitter
        {
            get { return _transmitter; }
        }
        public TextFilter(IOperatorData data, SelneTro.Common.Base.ILog loger, ICommunication transmitter)
        {
            _data = data;
            _loger = loger;
            _transmitter = transmitter;
        }

        /// <summary>
        /// 添加具体文字特效
        /// </summary>
        /// <param name="clipID"></param>
        /// <param name="data"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public async override Task<AddFilterContent> AddFilterAsync(string clipID, MaterialModel data, string parentID)
        {
            try
            {
                // An exception thrown inside the delegate is rethrown by await, so the catch below
                // logs it and returns null.
                return await Task.Run<AddFilterContent>(() =>
                {
                    AddClipContent clip = Data.Logs._videos.FirstOrDefault(a => a.ID == clipID);
                    if (clip == null)
                    {
                        WriteLog(LogType.Error,
                            string.Format("Failed to add text effect，Clicp with ID【{0}】not found", clipID));
                        return null;
                    }
                    Dictionary<object, object> kvPropertys = new Dictionary<object, object>();
                    // Effect properties are copied into a new dictionary, so the resource entry
                    // set below does not alter data.EffectJson.
                    if (data.EffectJson != null)
                    {
                        foreach (var item in data.EffectJson)
                        {
                            kvPropertys.Add(item.Key, item.Value);
                        }
                    }
                    // The filter ID is the clip ID plus the clip's current effect count, e.g.
                    // "c7_2" for a clip that already holds two effects. If that ID is already in
                    // use, the number is raised until the ID is free.
                    int effectIndex = clip.EffectIds.Count;
                    string filterID = string.Format("{0}_{1}", clip.ID, effectIndex);
                    // The ID must be unused both in the shared filter list and among the clip's
                    // own effects. The lock on _filters is held while the list is scanned.
                    lock (Data.Logs._filters)
                    {
                        while (Data.Logs._filters.Any(a => a.ID == filterID) || clip.EffectIds.Any(a => a.ID == filterID))
                        {
                            effectIndex++;
                            filterID = string.Format("{0}_{1}", clip.ID, effectIndex);
                        }
                    }
                    // Each filter gets its own relative resource path built from its ID, for
                    // example TempFiles\c7_2.HTML. This overwrites any resource key taken from
                    // EffectJson.
                    string resPath = string.Format("TempFiles\\{1}.HTML", Environment.CurrentDirectory, filterID);
                    kvPropertys["resource"] = resPath;
                    //获取入出点
                    Tuple<int, int> inout = ClipHelper.GetInOutInTrack(clip, Data.Logs._videos);
                    // A null in/out range from ClipHelper stops the add before anything is sent or
                    // stored.
                    if (inout == null)
                    {
                        WriteLog(LogType.Error,
                            string.Format("Failed to add text effect，Failed to evaluate clip in out with ID {0}", clipID));
                        return null;
                    }
                    // Out is capped at 100 units after In. A clip spanning 40 to 300 gets In 40
                    // and Out 140, and one spanning 40 to 90 gets Out 90. BeginTime and EndTime
                    // keep the full clip range.
                    AddFilterContent aContent = new AddFilterContent
                    {
                        ID = filterID,
                        In = inout.Item1.ToString(),
                        Out = Math.Min(inout.Item1 + 100, inout.Item2).ToString(),
                        Title = data.EffectName,
                        Property = kvPropertys,
                        Index = -1,
                        TrackID = clip.TrackID,
                        RawModel = data,
                        ParentID = parentID,
                        BeginTime = inout.Item1,
                        EndTime = inout.Item2
                    };

                    // The command is sent before the entry is stored. If SendCommand throws, the
                    // clip and the filter list stay unchanged.
                    string command = CommandBuilder.BuildCommand(MovieCommand.AddFilter, aContent);
                    SendCommand(command);
                    clip.EffectIds.Add(aContent);
                    lock (Data.Logs._filters)
                    {
                        Data.Logs._filters.Add(aContent);
                    }
                    return aContent;
                });
            }
            catch (Exception ex)
            {
                WriteLog(LogType.Fatal, ex.Message, ex);
                return null;
            }
        }

        public override async Task<bool> DeleteFilterAsync(string id)
        {
            try
            {
                return await Task.Run<bool>(() =>
                {
                    if (string.IsNullOrEmpty(id))
                    {
                        WriteLog(LogType.Error,
                                 string.Format("Effect ID is empty, failed to delete effect"));
                        return false;
                    }
                    AddFilterContent find = null;
                    lock (Data.Logs._filters)
                    {
                        // The lookup is done under the same lock that guards additions and
                        // removals on _filters.
                        find = Data.Logs._filters.FirstOrDefault(a => a.ID == id);
                    }
                    if (find == null)
                    {
                        WriteLog(LogType.Error,
                                 string.Format("The effect with ID {0} does not exist, deletion failed", id));
                        return false;
                    }
                    // The delete command identifies the filter by the ID, Index and TrackID stored
                    // when it was added.
                    DeleteFilterContent dContent = new DeleteFilterContent()
                    {
                        FilterID = find.ID,
                        Index = find.Index,
                        TrackID = find.TrackID
                    };
                    string command = CommandBuilder.BuildCommand(MovieCommand.DeleteFilter, dContent);
                    SendCommand(command);
                    // Local state changes only after the command has been sent. The entry is
                    // removed from the shared list and then from the first clip whose EffectIds
                    // contains it.
                    lock (Data.Logs._filters)
                    {
                        Data.Logs._filters.Remove(find);
                    }
                    var relatedClip = Data.Logs._videos.FirstOrDefault(a => a.EffectIds.Contains(find));
                    if (relatedClip != null)
                    {
                        relatedClip.EffectIds.Remove(find);
                    }
                    // True is returned once the entry was found in the filter list, even when no
                    // clip held it.
                    return true;
                });
            }
            catch (Exception ex)
            {
                WriteLog(LogType.Fatal, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 修改特效
        /// </summary>
        /// <param name="predicate">查找条件</param>
        /// <param name="update">修改方法</param>
        /// <param name="upValue"></param>
        public override async Task UpdateFilterAsync(Func<AddFilterContent, bool> predicate, Action<AddFilterContent, AddFilterContent> update, AddFilterContent upValue)
        {
            try
            {
                await Task.Run(() =>
                {
                    if (upValue == null)
                    {
                        WriteLog(LogType.Error,
                            "Failed to modify text effect,upValue is null");
                        return;
                    }
                    List<IAction> actions = new List<IAction>();
                    AddFilterContent aContent = null;
                    // The lookup runs on an array copy of the filter list. The array holds the
                    // same entry objects, so the update below changes the stored entry itself.
                    AddFilterContent[] filters = Data.Logs._filters.ToArray<AddFilterContent>();
                    if (filters != null && filters.Length > 0)
                    {
                        aContent = filters.FirstOrDefault(predicate);
                    }
                    if (aContent == null)
                    {
                        WriteLog(LogType.Error,
                           "Failed to modify the text effect. The effect was not found in the existing effect");
                        return;
                    }
                    // update receives the stored entry first and upValue second. Anything it
                    // writes to the first argument changes the object held in both _filters and
                    // the clip's EffectIds, since Add stored the same object in each.
                    update(aContent, upValue);

                    // This is built after update, so the delete carries the updated ID, Index and
                    // TrackID.
                    DeleteFilterContent dContent = new DeleteFilterContent()
                    {
                        FilterID = aContent.ID,
                        Index = aContent.Index,
                        TrackID = aContent.TrackID
                    };

                    // The delete is queued before the add, so the receiver gets the removal and
                    // the re-creation in that order within one multi-action command.
                    actions.Add(new JsonActionBase(MovieCommand.DeleteFilter, dContent));
                    actions.Add(new JsonActionBase(MovieCommand.AddFilter, aContent));

                    string command = CommandBuilder.BuildMultActionCommand(actions);
                    SendCommand(command);
                    System.Console.WriteLine("update Text Filter:" + command);
                });
            }
            catch (Exception ex)
            {
                // Exceptions, including any from predicate or update, are logged as Fatal and the
                // task completes normally.
                WriteLog(LogType.Fatal, ex.Message, ex);
            }
        }
    }
}
