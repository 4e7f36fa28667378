/*
 * Keeps the clip list in Data.Logs._videos in step with a remote editor by turning add, insert,
 * move and delete requests into JSON commands sent through the Transmitter. These operations
 * update the clip list, gather actions from ClipHelper and join them with CommandBuilder. The text
 * then goes onto a chain of sends, so commands leave in the order they were queued. Batch inserts
 * split the work: BeginInsertMedia only collects actions, and EndInsertMedia later sends them all
 * as one command. Deletes of several clips are likewise merged into one DeleteRange command.
 */
namespace SelneTro.Bll.Services
{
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

    public class DefaultMediaOperator : MediaOperationalBase
    {
        /// <summary>
        /// Actions collected by BeginInsertMedia. They wait here until EndInsertMedia sends them
        /// and clears the list.
        /// </summary>
        private List<IAction> _cacheActions;
        private IOperatorData _data;
        private ILog _loger;
        /// <summary>
        /// Held by EndInsertMedia while it reads, sends and clears _cacheActions. BeginInsertMedia
        /// adds to the list without taking it.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Guards the read-and-replace of _sendChain, so two callers cannot chain onto the same
        /// tail.
        /// </summary>
        private object _sendLock = new object();
        /// <summary>
        /// Tail of the send queue. It starts as a finished task so the first queued send runs at
        /// once, and each later send is chained after the one before it.
        /// </summary>
        private Task _sendChain = Task.FromResult<object>(null);
        private ICommunication _transmitter;

        #region Contreters

        /// <summary>
        /// Stores the three dependencies as given. A null transmitter is tolerated, because both
        /// send methods then do nothing.
        /// </summary>
        public DefaultMediaOperator(IOperatorData data, ILog loger, ICommunication transmitter)
        {
            this._data = data;
            this._loger = loger;
            this._transmitter = transmitter;
            this._cacheActions = new List<IAction>();
        }

        #endregion

        #region Prop

        public override IOperatorData Data
        {
            get
            {
                return this._data;
            }
        }

        public override ILog Loger
        {
            get
            {
                return this._loger;
            }
        }

        public override ICommunication Transmitter
        {
            get
            {
                return this._transmitter;
            }
        }
        #endregion

        #region Service methos

        /// <summary>
        /// Sorts by the Command string, highest first, so actions of one command kind end up
        /// together. OrderByDescending is stable, so actions with the same command keep the order
        /// they were added in.
        /// </summary>
        private List<IAction> GetOrderedActions(List<IAction> actions)
        {
            if (actions == null)
                return null;

            return actions.OrderByDescending(a => a.Command).ToList();
        }

        #endregion

        #region Call back

        /// <summary>
        /// Appends a clip at the end of the track. Its Index is the current clip count, it joins
        /// the cache before the AddClip command is queued, and the model is returned without
        /// waiting for the send to finish.
        /// </summary>
        protected override Task<ContentBase> AddMediaCore(MaterialModel data)
        {
            return Task.Run<ContentBase>(() =>
            {
                // Material other than video yields null and sends nothing.
                if (data._Type != MaterialType.Video)
                {
                    return null;
                }

                // Pictures are read by the freeimage service; every other category uses avformat.
                string mltService = data.Category == MediaType.Pictures ? "freeimage" : "avformat";
                //add model
                int clipCount = Data.Logs._videos.Count;
                // Out is the last frame, inclusive: a clip with FpsLength 250 spans In 0 to Out
                // 249.
                AddClipContent addModel = new AddClipContent()
                {
                    In = "0",
                    Out = (data.FpsLength - 1).ToString(),
                    Index = clipCount,
                    MltService = mltService,
                    Resource = data.PreviewPath,
                    Title = data.DisplayName,
                    Type = ClipType.Standard.ToString(),
                    TrackID = "Track0",
                    RawModel = data
                };
                Data.Logs._videos.Add(addModel);

                string content = CommandBuilder.BuildCommand(MovieCommand.AddClip, addModel);
                this.SendCommandSync(content);

                return addModel;
            });
        }

        /// <summary>
        /// Moves a clip from sourceIndex to destIndex and sends one combined command. It holds the
        /// deletion of the transitions touching the old and new neighbours, then an Alter carrying
        /// both indices, then effect updates for the positions between the two indices.
        /// </summary>
        protected override Task<bool> ChangeMediaIndexCore(int sourceIndex, int destIndex, AddClipContent sourceClip, AddClipContent sourceClipPre, AddClipContent destClipPre)
        {
            return Task.Run<bool>(() =>
            {
                // Only the upper bound is checked here. Either index at or past the clip count
                // gives false, and nothing is sent.
                if (sourceIndex >= Data.Logs._videos.Count || destIndex >= Data.Logs._videos.Count)
                {
                    return false;
                }

                List<IAction> actions = new List<IAction>();
                var srcClip = Data.Logs._videos[sourceIndex];
                if (srcClip == null)
                {
                    this.Log(LogType.Error, $"Update clip failed");
                    return false;
                }

                //先删除revert clip掉与前一个clip的transiton
                if (destClipPre != null)
                {
                    IAction delTranAction = ClipHelper.GetDelTranAction(destClipPre, Data);

                    if (delTranAction != null)
                        actions.Add(delTranAction);
                }
                //先删除move clip掉与后一个clip的transiton
                if (sourceClip != null)
                {
                    IAction delTranAction = ClipHelper.GetDelTranAction(sourceClip, Data);

                    if (delTranAction != null)
                        actions.Add(delTranAction);
                }

                //先删除move clip掉与前一个clip的transiton
                if (sourceClipPre != null)
                {
                    IAction delTranAction = ClipHelper.GetDelTranAction(sourceClipPre, Data);

                    if (delTranAction != null)
                        actions.Add(delTranAction);
                }

                // The Alter model copies the clip's fields and carries both IndexOld and Index, so
                // the command states where the clip came from and where it goes.
                AlertClip alertModel = new AlertClip()
                {
                    ID = srcClip.ID,
                    In = srcClip.In,
                    Out = srcClip.Out,
                    Title = srcClip.Title,
                    Type = srcClip.Type,
                    MltService = srcClip.MltService,
                    Resource = srcClip.Resource,
                    TrackID = srcClip.TrackID,
                    Index = destIndex,
                    IndexOld = sourceIndex
                };

                srcClip.Index = destIndex;
                actions.Add(new JsonActionBase(MovieCommand.Alter, alertModel));

                //替换向量数据
                var orderclip = Data.Logs._videos[sourceIndex];
                // orderclip is the same object as srcClip, read at sourceIndex before removal.
                // Example: with clips A,B,C,D, source 1 and dest 3, removing B gives A,C,D and
                // inserting at 3 gives A,C,D,B.
                Data.Logs._videos.RemoveAt(sourceIndex);
                Data.Logs._videos.Insert(destIndex, orderclip);

                //获取transition action list
                int effectStart = sourceIndex > destIndex ? destIndex : sourceIndex;
                int effectEnd = sourceIndex > destIndex ? sourceIndex : destIndex;
                var actionList = ClipHelper.GetUpdateEffectAction(effectStart, effectEnd, Data);

                if (actionList != null)
                    actions.AddRange(actionList);

                string content = CommandBuilder.BuildMultActionCommand(actions);
                this.SendCommandSync(content);

                return true;
            });
        }

        /// <summary>
        /// Builds the actions that remove one clip, in this order: its filters, the previous clip's
        /// transition, its own transition, the Delete, then effect updates for the clips that
        /// shifted. It also removes the clip from the cache, so in a loop each later id is found in
        /// the already shortened list. An unknown id is logged and gives null.
        /// </summary>
        private List<IAction> GetDelOneClipActions(string id)
        {
            //find element
            var ele = Data.Logs._videos.FirstOrDefault(a => a.ID == id);
            if (ele == null)
            {
                this.Log(LogType.Error, string.Format("Not find the clip id={0}", id));
                return null;
            }

            List<IAction> result = new List<IAction>();

            if (ele.EffectIds.Count > 0)
            {
                var filterActions = ClipHelper.GetDelFilterActions(ele.EffectIds.ToArray().Select(n => n.ID).ToList(), Data);
                if (filterActions != null)
                    result.AddRange(filterActions);
            }

            int del_pos = Data.Logs._videos.IndexOf(ele);

            // The first clip has no predecessor. Only clips past position 0 also drop the
            // transition of the clip before them.
            if (del_pos != 0)
            {
                int pre_index = del_pos - 1;
                //remove tran action
                IAction tran_model = ClipHelper.GetDelTranAction(Data.Logs._videos[pre_index], Data);
                if (tran_model != null)
                {
                    result.Add(tran_model);
                }
            }

            IAction delTranAction = ClipHelper.GetDelTranAction(ele, Data);
            if (delTranAction != null)
            {
                result.Add(delTranAction);
            }

            // Index is the clip's position taken before it leaves the cache.
            var del_model = new DeleteClipContent()
            {
                Index = del_pos,
                TrackID = ele.TrackID,
                ClipID = ele.ID
            };

            var deleteOneActionModel = new JsonActionBase(MovieCommand.Delete, del_model);
            result.Add(deleteOneActionModel);

            //remove cache
            Data.Logs._videos.Remove(ele);

            // Effects are refreshed from the vacated position to the new last index. Deleting
            // position 2 of five clips leaves four and updates positions 2 to 3.
            var actionList = ClipHelper.GetMediaUpdateEffectAction(del_pos, Data.Logs._videos.Count - 1, Data);
            if (actionList != null)
                result.AddRange(actionList);

            return result;
        }

        /// <summary>
        /// Deletes one clip on a worker thread, sorts its actions and queues them as one command.
        /// The task finishes with true once the command is queued.
        /// </summary>
        protected override Task<bool> DeleteMediaCore(string id)
        {
            return Task.Run<bool>(() =>
            {
                List<IAction> multActions = GetDelOneClipActions(id);

                List<IAction> actions = GetOrderedActions(multActions);

                string content = CommandBuilder.BuildMultActionCommand(actions);
                this.SendCommandSync(content);
                return true;
            });
        }

        /// <summary>
        /// Deletes several clips synchronously. Actions from all ids are merged and sorted so each
        /// command kind is grouped. Their contents are then wrapped into a single DeleteRange
        /// action, so one command goes out whatever the number of clips. Ids that are not found add
        /// no actions.
        /// </summary>
        protected override bool DeleteMediaRange(List<string> ids)
        {
            List<IAction> actions = new List<IAction>();

            ids.ForEach(a =>
            {
                List<IAction> multActions = GetDelOneClipActions(a);

                if (multActions != null)
                    actions.AddRange(multActions);
            });

            List<IAction> ac = GetOrderedActions(actions);

            string content = string.Empty;
            // Both branches wrap the sorted contents into one DeleteRange action; with a single
            // action, the list holds just that one content.
            if(ac.Count>1)
            {
                JsonActionBase all = new JsonActionBase(MovieCommand.DeleteRange);
                List<Object> content_new = new List<Object>();

                for (int i = 0; i < ac.Count; i++)
                {
                    content_new.Add(ac[i].Content);
                }

                all.Content = content_new;

                actions = new List<IAction>();
                actions.Add(all);

                content = CommandBuilder.BuildMultActionCommand(actions);
            }
            else
            {
                JsonActionBase all = new JsonActionBase(MovieCommand.DeleteRange);
                List<Object> content_new = new List<Object>();

                for (int i = 0; i < ac.Count; i++)
                {
                    content_new.Add(ac[i].Content);
                }

                all.Content = content_new;

                actions = new List<IAction>();
                actions.Add(all);

                content = CommandBuilder.BuildMultActionCommand(actions);
            }
         
            // The command text goes to the log and the console before it is queued.
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "delete range:" + content, null);
            Console.WriteLine("delete range:" + content);
            this.SendCommandSync(content);
            return true;
        }

        /// <summary>
        /// Returns null, not an empty list, when no clip matches. The predicate runs once for Count
        /// and again for ToList, so it should have no side effects.
        /// </summary>
        protected override List<ContentBase> FindAll(Func<ContentBase, bool> predicate)
        {
            var eles = Data.Logs._videos.Where(n => predicate(n));

            if (eles == null || eles.Count() == 0)
                return null;

            return eles.ToList<ContentBase>();
        }

        /// <summary>
        /// retrun null if not find
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected override ContentBase FindByID(string id)
        {
            return Data.Logs._videos.FirstOrDefault(a => a.ID == id);
        }

        /// <summary>
        /// Inserts a clip at index on a worker thread. ClipHelper builds the actions from index and
        /// the current data, and the whole set goes out as one queued command. Non-video material
        /// or an empty action set gives null.
        /// </summary>
        protected override Task<ContentBase> InsertMediaCore(MaterialModel data, int index)
        {
            return Task.Run<ContentBase>(() =>
            {
                if (data._Type != MaterialType.Video)
                {
                    return null;
                }

                List<IAction> actions = new List<IAction>();

                var insertActions = ClipHelper.GetInsertClipAction(index, data, Data);

                if (insertActions == null || insertActions.Count == 0)
                {
                    this.Log(LogType.Error, "Insert clip failed");
                    return null;
                }

                actions.AddRange(insertActions);

                // The returned model is the content of the AddVideo action among the insert
                // actions.
                AddClipContent model = insertActions.FirstOrDefault(a => a.Command == MovieCommand.AddVideo.ToString()).Content as AddClipContent;

                string content = CommandBuilder.BuildMultActionCommand(actions);
                this.SendCommandSync(content);

                return model;
            });
        }

        /// <summary>
        /// Calls update with the first clip the predicate accepts and upValue. Nothing is sent, and
        /// when no clip matches nothing happens.
        /// </summary>
        protected override Task UpdateMediaCore(Func<ContentBase, bool> predicate, Action<ContentBase, ContentBase> update, ContentBase upValue)
        {
            return Task.Run(() =>
            {
                var data = Data.Logs._videos.FirstOrDefault(a => predicate(a));
                if (data == null)
                {
                    return;
                }

                update(data, upValue);
            });
        }
        #endregion

        /// <summary>
        /// First half of a batch insert. It builds the same actions as InsertMediaCore but only
        /// adds them to _cacheActions and returns the AddVideo model; nothing is sent until
        /// EndInsertMedia. Any exception is logged and gives null.
        /// </summary>
        public override ContentBase BeginInsertMedia(MaterialModel data, int index)
        {
            try
            {
                if (data._Type != MaterialType.Video)
                {
                    return null;
                }

                var insertActions = ClipHelper.GetInsertClipAction(index, data, Data);

                if (insertActions == null || insertActions.Count == 0)
                {
                    this.Log(LogType.Error, "Insert clip failed");
                    return null;
                }

                AddClipContent model = insertActions.FirstOrDefault(a => a.Command == MovieCommand.AddVideo.ToString()).Content as AddClipContent;
                _cacheActions.AddRange(insertActions);
                
                return model;
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Fatal, ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends every cached insert action as one command. When more than one action is cached,
        /// even from a single clip, their contents are wrapped in one InsertRange action.
        /// </summary>
        public override void EndInsertMedia(Action callBack)
        {
            lock (_lock)
            {
                try
                {
                    // An empty cache returns early, but the finally block still runs, clearing the
                    // cache and invoking callBack.
                    if (_cacheActions.Count == 0)
                        return;

                    string content;
                    if (_cacheActions.Count > 1)
                    {
                        JsonActionBase all = new JsonActionBase(MovieCommand.InsertRange);
                        List<Object> content_new = new List<Object>();

                        for (int i = 0; i < _cacheActions.Count; i++)
                        {
                            content_new.Add(_cacheActions[i].Content);
                        }

                        all.Content = content_new;
                        content = CommandBuilder.BuildMultActionCommand(new List<IAction>() { all });
                    }
                    else //if the ele count =1 ,then do no thing,all =ele[0]
                        content = CommandBuilder.BuildMultActionCommand(_cacheActions);

                    // This send bypasses the chain used by SendCommandSync, so it is not ordered
                    // after commands queued there.
                    SendCommand(content);
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Fatal, ex.Message, ex);
                }
                finally
                {
                    // The cache is cleared and callBack runs even when building or sending fails,
                    // so a failed batch is dropped rather than kept for another try.
                    _cacheActions.Clear();
                    if (callBack != null)
                        callBack();
                }
            }
        }
        
        /// <summary>
        /// Prints each clip's position and transition id to the console, with an empty string for a
        /// clip that has none. It does nothing when the data or the list is missing or empty.
        /// </summary>
        private void TestPrint()
        {
            if (Data == null || Data.Logs == null || Data.Logs._videos == null || Data.Logs._videos.Count == 0)
                return;

            for (int i = 0; i < Data.Logs._videos.Count; i++)
            {
                Console.WriteLine(
                    string.Format("clipIndex:{0},tranID:{1}",i, (Data.Logs._videos[i].TransitionId == null ? "" : Data.Logs._videos[i].TransitionId)));
            }
        }

        #region  communication method

        /// <summary>
        /// Queues content behind all earlier sends, so commands reach the transmitter in call
        /// order. The method usually returns to its caller at the await, so callers go on before
        /// the send ends. A failed send is logged here, and since ContinueWith runs after any
        /// outcome, it does not stop later sends.
        /// </summary>
        private async void SendCommandSync(string content)
        {
            Task send;
            lock (_sendLock)
            {
                send = _sendChain = _sendChain.ContinueWith(_ =>
                {
                    if (Transmitter == null)
                    {
                        return;
                    }

                    // Wait blocks this pool thread until the transmitter finishes, so the chain's
                    // next step cannot start early.
                    Transmitter.SendContentSync(content).Wait();
                }, TaskScheduler.Default);
            }

            try
            {
                await send;
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Fatal, ex.Message, ex);
            }
        }

        /// <summary>
        /// Hands the text straight to the transmitter, without waiting or queuing; a null
        /// transmitter makes it a no-op.
        /// </summary>
        private void SendCommand(string cmdJson)
        {
            if (Transmitter == null) return;

            Transmitter.SendContent(cmdJson);
        }
        #endregion
    }
}
