/*
 * Adds and removes transitions between two video clips held in Data.Logs, keeping the in-memory
 * _transitions list and each clip's TransitionId in step and sending matching command text through
 * Transmitter. AddTranAsync looks up both clips, queues a delete action for any transition clipA
 * already owns, computes In and Out positions for the chosen type, records the new
 * AddTransitionContent and sends all queued actions as one command. AddTranAsync and
 * DeleteTranAsync share GetDelTranAction, which removes the entry from _transitions as soon as it
 * is found. Both public methods run on a thread-pool task, log failures and return null or false
 * instead of throwing.
 */
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelneTro.Bll.Services
{
    public class DefaultTransition : ITransition, IOperitional
    {
        /// <summary>
        /// Data is used without a null check, while Log and SenMsg do nothing when the logger or
        /// transmitter is null.
        /// </summary>
        private IOperatorData _data;
        private ILog _loger;
        private ICommunication _transmitter;

        /// <summary>
        /// 操作数据层
        /// </summary>
        public IOperatorData Data { get { return _data; } }

        /// <summary>
        /// 日志操作类
        /// </summary>
        public ILog Loger { get { return _loger; } }

        /// <summary>
        /// 消息发送类
        /// </summary>
        public ICommunication Transmitter { get { return _transmitter; } }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="data">数据操作类</param>
        /// <param name="loger">日志类</param>
        /// <param name="transmitter">消息发送类</param>
        public DefaultTransition(IOperatorData data, ILog loger, ICommunication transmitter)
        {
            this._data = data;
            this._loger = loger;
            this._transmitter = transmitter;
        }

        /// <summary>
        /// 添加转场特效异步方法
        /// </summary>
        /// <param name="clipAID">片段A的ID</param>
        /// <param name="clipBID">片段B的ID</param>
        /// <param name="tranType">转场特效类型</param>
        /// <param name="data">Json模型</param>
        /// <param name="tranTime">转场特效持续时间</param>
        /// <returns>素材落地添加的转场特效JSON模型本身</returns>
        public async Task<ContentBase> AddTranAsync(string clipAID, string clipBID, TransitionType tranType, MaterialModel data, double tranTime)
        {
            try
            {
                // Any exception raised inside the task, such as a FormatException from int.Parse
                // on a clip's In or Out, resurfaces at the await and is logged by the catch below,
                // which then returns null.
                return await Task.Run(() =>
                {
                    AddClipContent clipA = Data.Logs._videos.FirstOrDefault(a => a.ID == clipAID);
                    if (clipA == null)
                    {
                        Log(LogType.WARN, string.Format("Cannot find clip with ID {0}", clipAID));
                        return null;
                    }

                    AddClipContent clipB = Data.Logs._videos.FirstOrDefault(a => a.ID == clipBID);
                    if (clipB == null)
                    {
                        Log(LogType.WARN, string.Format("Cannot find clip with ID {0}", clipBID));
                        return null;
                    }

                    // Actions are sent in list order, so a delete for the old transition always
                    // comes before the new add in the same command.
                    List<IAction> actions = new List<IAction>();

                    //在添加新的转场特效之前，需要移除老的转场特效
                    if (!string.IsNullOrEmpty(clipA.TransitionId))
                    {
                        IAction delTranAction = GetDelTranAction(clipA.TransitionId);
                        if (delTranAction != null)
                        {
                            actions.Add(delTranAction);
                            // Only clipA's link is cleared; the old entry has already been dropped
                            // from _transitions by GetDelTranAction.
                            clipA.TransitionId = string.Empty;
                        }
                    }

                    int indexA = Data.Logs._videos.IndexOf(clipA);
                    int indexB = Data.Logs._videos.IndexOf(clipB);
                    // Copies EffectJson into an object-keyed dictionary for Property; a null
                    // EffectJson throws here and ends in the catch.
                    Dictionary<object, object> property = data.EffectJson.ToDictionary(a => (object)a.Key, a => (object)a.Value);
                    string inPos = "";
                    string outPos = "";
                    double intime = 0;
                    double outtime = 0;
                    switch (tranType)
                    {
                        case TransitionType.SuperPosition:
                            // Example: tranTime 2.0 gives totalFrame 50 and intime 25; if clipA
                            // has In 0 and Out 19 its length is 20, so intime is cut to 19,
                            // outtime becomes 50 - 19 = 31 and stays 31 unless clipB's length is
                            // below 31. An odd total such as 51 splits as 25 and 26 because the
                            // halving is integer division.
                            int totalFrame = (int)(tranTime * 25);
                            intime = totalFrame / 2;
                            // Lengths count both ends, Out - In + 1, and a value over the length
                            // is clamped to one less than that length.
                            int clipAdurTime = int.Parse(clipA.Out) - int.Parse(clipA.In) + 1;
                            if (intime > clipAdurTime)//剪辑时长小于添加时长的情况下，特效处理方式问题
                                intime = clipAdurTime - 1;
                            inPos = intime.ToString();
                            outtime = totalFrame - intime;
                            int clipBDurTime = int.Parse(clipB.Out) - int.Parse(clipB.In) + 1;
                            if (outtime > clipBDurTime)
                                outtime = clipBDurTime - 1;
                            outPos = outtime.ToString();
                            break;
                        // InContact puts the whole scaled time on the clipA side and fixes Out at
                        // 0; OutContact below is the mirror image on the clipB side.
                        case TransitionType.InContact:
                            intime = (int)(tranTime * 25);
                            int clipAdurTime2 = int.Parse(clipA.Out) - int.Parse(clipA.In) + 1;
                            if (intime > clipAdurTime2)
                                intime = clipAdurTime2 - 1;
                            inPos = intime.ToString();
                            outPos = "0";
                            break;
                        case TransitionType.OutContact:
                            inPos = "0";
                            outtime = (int)(tranTime * 25);
                            int clipBDurTime2 = int.Parse(clipB.Out) - int.Parse(clipB.In) + 1;
                            if (outtime > clipBDurTime2)
                                outtime = clipBDurTime2 - 1;
                            outPos = outtime.ToString();
                            break;
                        // Returning here sends no command, although any previous transition of
                        // clipA has by now been taken out of _transitions and its TransitionId
                        // cleared.
                        default:
                            Log(LogType.WARN, "Transition type is not supported：" + tranType);
                            return null;
                    }

                    // BeginTime and EndTime are placed 25 before and 20 after Item2 of the pair
                    // that ClipHelper.GetInOutInTrack returns for clipA.
                    Tuple<int, int> inOutInTrack = ClipHelper.GetInOutInTrack(clipA, Data.Logs._videos);

                    AddTransitionContent transition = new AddTransitionContent()
                    {
                        TrackID = clipA.TrackID,
                        In = inPos,
                        Out = outPos,
                        Index_A = indexA,
                        Index_B = indexB,
                        Title = data.EffectName,
                        TrackID_A = clipA.TrackID,
                        TrackID_B = clipA.TrackID,
                        TrackType = TransitionCategory.VIDEO,
                        Property = property,
                        RawModel = data,
                        TransitionType = tranType,
                        BeginTime = inOutInTrack.Item2 - 25,
                        EndTime = inOutInTrack.Item2 + 20,
                        ClipAID = clipAID,
                        ClipBID = clipBID,
                        Duration = tranTime,//总的持续时间
                    };

                    JsonActionBase action = new JsonActionBase(MovieCommand.ADD_TRANSITION, transition);
                    actions.Add(action);

                    //添加转场条目
                    clipA.TransitionId = transition.ID;
                    Data.Logs._transitions.Add(transition);

                    string json = CommandBuilder.BuildMultActionCommand(actions);
                    // SenMsg is not awaited, so the transition is recorded and returned before the
                    // command has necessarily been sent.
                    SenMsg(json);
                    return transition;
                });
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 删除转场特效
        /// </summary>
        /// <param name="id"></param>
        /// <returns>删除成功返回true，否则返回false</returns>
        public async Task<bool> DeleteTranAsync(string id)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // A non-null result means the entry has already been removed from
                    // _transitions; clips' TransitionId values are not changed here.
                    IAction delAction = GetDelTranAction(id);
                    if (delAction == null)
                    {
                        Log(LogType.WARN, string.Format("Failed to delete transition，Cannot find transition with ID {0}", id));
                        return false;
                    }

                    // Only the action's Content is reused, wrapped in a single DELETE_TRANSITION
                    // command rather than the multi-action form.
                    string json = CommandBuilder.BuildCommand(MovieCommand.DELETE_TRANSITION, delAction.Content);
                    SenMsg(json);
                    return true;
                });
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns null when no transition has the given ID; otherwise removes that entry from
        /// _transitions at once and returns a delete action carrying its ID and TrackID.
        /// </summary>
        private IAction GetDelTranAction(string tranID)
        {
            AddTransitionContent tranModel = Data.Logs._transitions.FirstOrDefault(a => a.ID == tranID);
            if (tranModel == null)
                return null;

            //1-删除其他信息集合里面的条目
            DeleteTransitionContent deleteTransitionContent = new DeleteTransitionContent()
            {
                TransitionID = tranID,
                TrackID = tranModel.TrackID,
            };
            Data.Logs._transitions.Remove(tranModel);

            return new JsonActionBase(MovieCommand.DELETE_TRANSITION, deleteTransitionContent);
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="content"></param>
        private async void SenMsg(string content)
        {
            // Being async void, callers cannot await it and an exception thrown here does not
            // reach their catch blocks.
            await Task.Run(() =>
            {
                if (Transmitter == null)
                    return;

                Transmitter.SendContentSync(content);
            });
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="content"></param>
        /// <param name="ex"></param>
        private void Log(LogType logType, string content, Exception ex = null)
        {
            if (Loger == null)
                return;

            Loger.Log(logType, content, ex);
        }
    }
}
