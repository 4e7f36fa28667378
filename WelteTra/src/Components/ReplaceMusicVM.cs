/*
 * Backs a dialog that lets the user pick, preview, import and soft-delete background music, then
 * rewrites the audio recorded in the first operation log and sends the change to the template
 * engine. The constructor reads the current and default music paths from the logs, and
 * InitilDefaultMusic then fills ItemsInfo in a fixed order: an "Add music" import entry, the
 * bundled tracks, and the user's saved music. ReplaceMusicCommand turns the selection into one
 * batch of delete and add actions built by ReplaceMusicMethod. That method also records what it
 * added in the log's audio list, so a later replacement can remove it. Previewing goes through a
 * separate preview context that is rebuilt on each PlayMusic call and polled by a 100 ms timer,
 * while deletions only flag items until SaveUserImportMusic writes the library back.
 */
using Microsoft.Win32;
using WelteTra.Components.LoadingWait;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Base;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ProjectManagementModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace WelteTra.Components
{
    public class ReplaceMusicVM : ViewModelBase
    {
        /// <summary>
        /// Log set whose first entry holds the background audio: its _Audios list is read for the
        /// current music, and ReplaceMusicMethod clears it and appends the newly added clips.
        /// </summary>
        private OperationLogs operationLogs;
        /// <summary>
        /// Frame count the music has to cover; the initial int.MaxValue is replaced by the
        /// constructor argument. Example: 250 with a 100-frame track means two full plays plus a
        /// 50-frame remainder.
        /// </summary>
        private int totalProgress = int.MaxValue;

        //创建数据服务对象
        private SelneTro.Bll.Interfaces.IMediaService m_mediaService;

        /// <summary>
        /// Every entry added by this class is a MaterialModelProxy; the lookups cast with as and
        /// read RealData at once, and SaveUserImportMusic casts each item in its foreach, so other
        /// item types must not be added.
        /// </summary>
        private ObservableCollection<IListBoxItemData> itemsInfo;

        public ObservableCollection<IListBoxItemData> ItemsInfo
        {
            get { return itemsInfo; }
            set { SetProperty(ref itemsInfo, value); }
        }

        /// <summary>
        /// Set by ItemSelectedChangeCommand, by an import (the last item) and at start-up;
        /// ReplaceMusicCommand reads it and treats null as a request for the default music.
        /// </summary>
        private IListBoxItemData selectedItemInfo;

        public IListBoxItemData SelectedItemInfo
        {
            get { return selectedItemInfo; }
            set { SetProperty(ref selectedItemInfo, value); }
        }

        /// <summary>
        /// currentMusicPath is the Resource of the clip now in the log, which ReplaceMusicMethod
        /// fills from the model's PreviewPath, so it is matched on PreviewPath at start-up;
        /// defaultMusicPath is matched against SourceFileAddress instead.
        /// </summary>
        private string currentMusicPath;
        private string defaultMusicPath;
        /// <summary>
        /// 定时器
        /// </summary>
        System.Timers.Timer m_timer;

        /// <summary>
        /// Becomes true once a replace command has been sent or a user item has been flagged
        /// deleted; nothing here resets it.
        /// </summary>
        private bool isReplaced;

        public bool IsReplaced
        {
            get { return isReplaced; }
            private set { isReplaced = value; }
        }

        /// <summary>
        /// 所有声音
        /// </summary>
        private List<MaterialModel> materialModels;

        #region 构造函数

        /// <summary>
        /// Both paths are read before InitilDefaultMusic runs, since that method uses them to
        /// reorder and preselect items. With an empty log set both stay null, so nothing is moved
        /// or preselected. Any exception is only logged, which can leave the view model partly
        /// built.
        /// </summary>
        public ReplaceMusicVM(OperationLogs operationLogs, int totalProgress)
        {
            try
            {
                this.operationLogs = operationLogs;
                this.totalProgress = totalProgress;
                this.currentMusicPath = operationLogs.FirstOrDefault()?._Audios.FirstOrDefault()?.ClipData.Resource;
                this.defaultMusicPath = operationLogs.FirstOrDefault()?._DefaultAudio?.ClipData.Resource;
                InitiCommand();
                InitilDefaultMusic();
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        #endregion

        #region 命令
        /// <summary>
        /// 导入本地音乐素材
        /// </summary>
        public ICommand ImportMusicCommand { get; private set; }
        /// <summary>
        /// 替换音乐
        /// </summary>
        public ICommand ReplaceMusicCommand { get; private set; }
        /// <summary>
        /// item选择改变事件
        /// </summary>
        public ICommand ItemSelectedChangeCommand { get; private set; }


        private void InitiCommand()
        {
            ImportMusicCommand = new CommandBase(ImportMusicCommandExecute);
            ReplaceMusicCommand = new CommandBase(ReplaceMusicCommandExecute);
            ItemSelectedChangeCommand = new CommandBase(ItemSelectedChangeCommandExecute);

        }

        /// <summary>
        /// Lets the user pick audio files and appends each new one to ItemsInfo behind a progress
        /// dialog, then selects the last item. A file already listed under the same
        /// SourceFileAddress and not flagged deleted is skipped, so a deleted item can be imported
        /// again as a second entry.
        /// </summary>
        private void ImportMusicCommandExecute(object obj)
        {
            try
            {
                //获取所有已经支持的音频文件
                List<string> files = FileOpration.GetOnlyAudioFiles(true);
                if (files != null && files.Count > 0)
                {
                    // The files are processed from the last picked to the first, and items are
                    // appended in that order.
                    files.Reverse();
                    var loading = new LoadRawData();
                    try
                    {
                        // The maximum equals the file count, and ReportProgress below passes the
                        // loop index. Over 5 files this reports values from 0 to 4, and skipped
                        // files report nothing.
                        loading.SetMaxnum(files.Count);
                        StringBuilder errorFiles = new StringBuilder();
                        // The sender is cast to a BackgroundWorker, whose work runs off the UI
                        // thread, so additions to the bound collection are marshalled through the
                        // dispatcher.
                        loading.DoWork((ss, ee) =>
                        {
                            try
                            {
                                var thumbManager = new ThumbManager();
                                var backgroundWorker = ss as BackgroundWorker;
                                for (int i = 0; i < files.Count; i++)
                                {
                                    // Cancelling from the dialog stops before the next file; items
                                    // already added stay in the list.
                                    if (backgroundWorker.CancellationPending)
                                    {
                                        break;
                                    }

                                    //判断是音频切是存在了，则跳过
                                    if (ItemsInfo.Any(t => (t as MaterialModelProxy).RealData.SourceFileAddress == files[i] && !(t as MaterialModelProxy).IsDeleted))
                                    {
                                        continue;
                                    }

                                    // A null model means the file could not be turned into a
                                    // material; its path goes into errorFiles and the loop moves
                                    // on.
                                    var modelItem = FileOpration.GetModelByFileImport(files[i], thumbManager);
                                    if (modelItem == null)
                                    {
                                        errorFiles.AppendLine(files[i]);
                                        continue;
                                    }
                                    backgroundWorker.ReportProgress(i, Path.GetFileName(modelItem.PreviewPath));
                                    // Invoke blocks until the UI thread has added the item, so the
                                    // duplicate check on the next pass already sees it.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ItemsInfo.Add(new MaterialModelProxy(modelItem) { IsImportAdd = true });
                                    });

                                    //埋点
                                    SingletonBase<UserOperateDataService>.Instance.SourceMateriaOperate(
                                     OperateCommand.ImportSourceMaterial, modelItem.DisplayName, modelItem.FileFormat, modelItem.FileSize.ToString(),
                                     modelItem.Width.ToString() + "*" + modelItem.Height.ToString(), modelItem.FpsLength, "Import source material:", modelItem);
                                }
                            }
                            catch (Exception ex)
                            {
                                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
                            }

                            // Runs after the loop, and also after a caught error. Whatever was
                            // added last ends up as the only selected item; when nothing new was
                            // added, that is the last existing entry.
                            ItemsInfo.ToList().ForEach(t => t.IsSelected = false);
                            SelectedItemInfo = ItemsInfo.LastOrDefault();
                            if (SelectedItemInfo != null) SelectedItemInfo.IsSelected = true;
                        });
                        // The dialog is modal; the finally closes it even when showing it throws.
                        loading.ShowDialog();
                    }
                    finally
                    {
                        loading.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// item点击
        /// </summary>
        /// <param name="obj"></param>
        private void ItemSelectedChangeCommandExecute(object obj)
        {
            // Null and items of other types are ignored, leaving the selection as it was.
            if (obj != null && obj is IListBoxItemData)
                SelectedItemInfo = obj as IListBoxItemData;
        }
        /// <summary>
        /// 替换音频
        /// </summary>
        /// <param name="obj"></param>
        private void ReplaceMusicCommandExecute(object obj)
        {
            // Picks the path to apply. The import entry, a deleted item or no selection all pass
            // an empty path, which ReplaceMusicMethod turns into the default music. Choosing the
            // music already in use sends nothing, but the window is still asked to close.
            try
            {
                if (SelectedItemInfo != null)
                {
                    var proxy = SelectedItemInfo as MaterialModelProxy;
                    if (proxy.IsImport || proxy.IsDeleted)
                    {
                        ReplaceMusicMethod("");
                    }

                    else
                    {
                        // The chosen item's SourceFileAddress is compared case-insensitively with
                        // currentMusicPath.
                        if (!proxy.RealData.SourceFileAddress.Equals(currentMusicPath, StringComparison.OrdinalIgnoreCase))
                            ReplaceMusicMethod(proxy.RealData.SourceFileAddress);
                    }
                }
                else
                {
                    ReplaceMusicMethod("");

                }

                // Raised after the replace step whether or not anything was sent;
                // ReplaceMusicMethod logs its own errors, so a failed replace still closes the
                // window.
                OnRequestColse?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }

        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        public EventHandler OnRequestColse;

        #endregion

        #region 视频相关操作
        /// <summary>
        /// 替换音频
        /// </summary>
        /// <param name="sourceFullPath"></param>
        private void ReplaceMusicMethod(string sourceFullPath)
        {
            // Builds one batch of actions: delete every clip and transition recorded in the first
            // log, then add the new music as a repeated clip with a mix transition, plus a shorter
            // tail clip when a remainder is left. The added clips and transitions are appended to
            // the log's audio list, so the next call deletes exactly these.
            try
            {
                if (string.IsNullOrWhiteSpace(sourceFullPath))
                {
                    sourceFullPath = this.defaultMusicPath;
                }

                //之前有没有音频数据
                var tempActions = new List<IAction>();
                List<AudioClipContent> oldClipList = this.operationLogs.FirstOrDefault()?._Audios;


                // With no recorded audio there is nothing to delete, and the batch holds only the
                // adds.
                if (oldClipList?.Count > 0)
                {
                    foreach (var item in oldClipList)
                    {
                        //删除已添加的clip
                        var oldClip = item.ClipData;
                        // Each recorded entry yields a clip delete followed by a transition
                        // delete, all queued before any add, so the batch removes the old music
                        // first.
                        DeleteClipContent deleteClip = new DeleteClipContent()
                        {
                            ClipID = oldClip.ID,
                            Index = -1,
                            TrackID = oldClip.TrackID,
                        };
                        JsonActionBase jsonDeleteClipBase = new JsonActionBase(MovieCommand.DeleteClip, deleteClip);
                        tempActions.Add(jsonDeleteClipBase);


                        //删除已添加的背景音乐过渡
                        var oldTran = item.TranContent;
                        DeleteTransitionContent deleteTran = new DeleteTransitionContent()
                        {
                            TransitionID = oldTran.ID,
                            TrackID = oldTran.TrackID,
                            TrackType = oldTran.TrackType
                        };
                        JsonActionBase jsonDeleteTran = new JsonActionBase(MovieCommand.DeleteTransition, deleteTran);
                        tempActions.Add(jsonDeleteTran);
                    }
                    //清空背景音乐数据
                    this.operationLogs.FirstOrDefault()?._Audios.Clear();

                }


                // The music of sourceFullPath (the default one when none was chosen); without it
                // only the delete actions above are sent.
                MaterialModel model = string.IsNullOrWhiteSpace(sourceFullPath) ? null
                    : (ItemsInfo.FirstOrDefault(t => (t as MaterialModelProxy)?.RealData.SourceFileAddress == sourceFullPath) as MaterialModelProxy)?.RealData;
                if (model != null)
                {
                    //更换clip背景


                    int dataFpsToIndex = model.FpsLength - 1;
                    // audioOut is the last frame index of the first clip, capped by totalProgress:
                    // with FpsLength 100, a totalProgress of 250 gives 99 and a totalProgress of
                    // 60 gives 60.
                    int audioOut = totalProgress < dataFpsToIndex ? totalProgress : dataFpsToIndex;
                    //值需要几个完整的音频
                    int repeat = totalProgress / model.FpsLength;
                    //需要剩下的不完整的
                    int surplusNum = totalProgress - (model.FpsLength * repeat);
                    // repeat and surplusNum are the quotient and remainder of totalProgress
                    // divided by FpsLength: 250 over 100 gives repeat 2 and surplusNum 50, while
                    // 60 over 100 gives 0 and 60. An FpsLength of 0 throws on the division; the
                    // catch logs it and no command is sent, after the log's audio list has already
                    // been cleared.
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $" >>>> ReplaceMusic AddClip _TotalProgress:{totalProgress} repeat:{repeat} surplusNum:{surplusNum} audioOut:{audioOut} dataFpsToIndex:{dataFpsToIndex}");

                    // The first clip plays frames 0 to audioOut on AudioTrack0 at index 0 with no
                    // leading blank and carries repeat as its Repeat value, which is 0 when the
                    // music is longer than the project.
                    AddClipContent addClip = new AddClipContent()
                    {
                        In = "0",
                        Out = audioOut.ToString(),
                        Title = model.EffectName,
                        Type = ClipType.Audio.ToString(),
                        MltService = "avformat",
                        Resource = model.PreviewPath,
                        TrackID = "AudioTrack0",
                        BlankLength = "0",
                        Index = 0,
                        RawModel = model,

                        Repeat = repeat.ToString()
                    };
                    JsonActionBase jsonAddClipBase = new JsonActionBase(MovieCommand.AddClip, addClip);

                    tempActions.Add(jsonAddClipBase);

                    //添加背景音乐过渡
                    var dicProperty = new Dictionary<object, object>();
                    dicProperty.Add("start", "0.5");
                    dicProperty.Add("end", "0.5");

                    // The mix transition pairs Track0 with AudioTrack0 from frame 0. It ends at
                    // audioOut when repeat is 0, and otherwise at FpsLength times repeat, which is
                    // 200 in the 250-over-100 example.
                    AddTransitionContent addTransition = new AddTransitionContent()
                    {
                        ID = Guid.NewGuid().ToString("n"),
                        In = "0",
                        Out = repeat == 0
                             ? audioOut.ToString()
                             : (model.FpsLength * repeat).ToString(),
                        Index_A = 0,
                        Index_B = 0,
                        TrackID_A = "Track0",
                        TrackID_B = "AudioTrack0",
                        TrackType = TransitionCategory.AudioTransition,
                        Property = dicProperty,
                        Title = "mix"
                    };
                    JsonActionBase jsonAddTran = new JsonActionBase(MovieCommand.AddTransition, addTransition);
                    tempActions.Add(jsonAddTran);

                    //操作日志添加
                    oldClipList.Add(new AudioClipContent() { ClipData = addClip, TranContent = addTransition });


                    //如果剩下的时间至少3帧
                    if (repeat > 0 && surplusNum >= 3)
                    {
                        //之前添加的数据结尾作为空白

                        AddClipContent addClip1 = new AddClipContent()
                        {
                            In = "0",
                            Out = (surplusNum - 1).ToString(),
                            Title = model.EffectName,
                            Type = ClipType.Audio.ToString(),
                            MltService = "avformat",
                            Resource = model.PreviewPath,
                            TrackID = "AudioTrack0",
                            BlankLength = (model.FpsLength * repeat + 1).ToString(),
                            Index = 1,
                            RawModel = model
                        };
                        // The tail clip covers frames 0 to surplusNum - 1 at index 1, after a
                        // blank of FpsLength * repeat + 1 frames. With 250 over 100 it holds
                        // frames 0 to 49 after a blank of 201, and its transition runs from 201 to
                        // totalProgress + 1, that is 251. A remainder under 3 frames, or no full
                        // play at all, adds no tail.
                        JsonActionBase jsonAddClipBase1 = new JsonActionBase(MovieCommand.AddClip, addClip1);

                        tempActions.Add(jsonAddClipBase1);

                        //添加背景音乐过渡
                        var dicProperty1 = new Dictionary<object, object>();
                        dicProperty1.Add("start", "0.5");
                        dicProperty1.Add("end", "0.5");

                        AddTransitionContent addTransition1 = new AddTransitionContent()
                        {
                            ID = Guid.NewGuid().ToString("n"),
                            In = (model.FpsLength * repeat + 1).ToString(),
                            Out = (totalProgress + 1).ToString(),
                            Index_A = 0,
                            Index_B = 0,
                            TrackID_A = "Track0",
                            TrackID_B = "AudioTrack0",
                            TrackType = TransitionCategory.AudioTransition,
                            Property = dicProperty1,
                            Title = "mix"
                        };
                        // This second clip and transition are recorded in the log too, so both
                        // pairs are deleted on the next replace.
                        JsonActionBase jsonAddTran1 = new JsonActionBase(MovieCommand.AddTransition, addTransition1);
                        tempActions.Add(jsonAddTran1);

                        //操作日志添加
                        oldClipList.Add(new AudioClipContent() { ClipData = addClip1, TranContent = addTransition1 });

                    }

                }


                // The whole list becomes a single command, so deletes and adds reach the template
                // context in one call.
                var result = CommandBuilder.BuildMultActionCommand(tempActions);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, result);
                SelneTroClient.TemplateContext.SendCommand(result);


                // Set once the command has been sent, also when it held only deletes.
                IsReplaced = true;
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, $"IsReplaced:{IsReplaced}");

                SingletonBase<UserOperateDataService>.Instance.GeneralOperate("Replaced Music", "Replace Music");

            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }


        #region 给相机或音乐使用
        /// <summary>
        /// 初始化默认背景音乐
        /// </summary>
        private void InitilDefaultMusic()
        {
            // Fills ItemsInfo in display order: the import entry at index 0, the bundled tracks
            // from Configs/Templates/Music sorted by SortIndex, then the user's saved music.
            // Finally it preselects the music the log currently uses.
            try
            {
                m_mediaService = new MediaService();
                // The backing field is assigned directly, so no property change is raised for the
                // new collection.
                itemsInfo = new ObservableCollection<IListBoxItemData>();
                var modelImport = new MaterialModel();
                modelImport.Category = "None";
                modelImport.DisplayName = "Add music";
                modelImport.ThumImagePath = System.IO.Path.Combine(PathUtils.AppPath, "images/defult/lmport_big_nor.png");
                var sourceImport = new MaterialModelProxy(modelImport);
                // IsImport marks the "Add music" tile. ReplaceMusicCommand treats selecting it as
                // choosing the default music, and SaveUserImportMusic never stores it.
                sourceImport.IsImport = true;
                ItemsInfo.Add(sourceImport);


                //获取系统给出的默认音乐
                var loader = new MusicLoader();
                string path = System.IO.Path.Combine(PathUtils.AppPath, "Configs", "Templates", "Music");
                var systemMusic = loader.LoadMultipleMaterial(path).ToList();
                if (systemMusic != null && systemMusic.Count != 0)
                {
                    systemMusic.OrderBy(a => a.SortIndex).ToList().ForEach(a => { ItemsInfo.Add(new MaterialModelProxy(a)); });
                }

                // When the default track is found by SourceFileAddress among the entries added so
                // far, it moves to index 1, right after the import entry; user music is added
                // later, so it is not part of this search.
                if (!string.IsNullOrWhiteSpace(defaultMusicPath))
                {
                    var music = ItemsInfo.FirstOrDefault(t => ((t as MaterialModelProxy).RealData.SourceFileAddress) == defaultMusicPath);
                    if (music != null)
                    {
                        ItemsInfo.Remove(music);
                        itemsInfo.Insert(1, music);
                    }
                }


                // Only entries whose Category is "music" in any case are shown. The full list is
                // kept in materialModels because SaveUserImportMusic writes the non-music entries
                // back unchanged.
                materialModels = m_mediaService.LoadData();
                if (materialModels != null && materialModels.Count != 0)
                {
                    materialModels.ForEach(a =>
                    {
                        if (a.Category.Equals("music", StringComparison.OrdinalIgnoreCase))
                        {
                            var model = new MaterialModelProxy(a);
                            ItemsInfo.Add(model);
                        }
                    });
                }

                // The current track is matched on PreviewPath, because that is what
                // ReplaceMusicMethod writes as the clip Resource; when there is no match, nothing
                // is selected.
                if (!string.IsNullOrWhiteSpace(currentMusicPath))
                {
                    var music = ItemsInfo.FirstOrDefault(t => ((t as MaterialModelProxy).RealData.PreviewPath) == currentMusicPath);
                    if (music != null)
                    {
                        SelectedItemInfo = music;
                        music.IsSelected = true;
                    }
                }

            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }

        }

        /// <summary>
        /// 初始化模板
        /// </summary>
        /// <param name="model"></param>
        private void InitialPalyProject(MaterialModel model)
        {
            // Rebuilds the preview project from scratch for one item: it closes the current
            // project, adds the video track Track0 and places the file on it as a single clip from
            // frame 0 to FpsLength - 1.
            var command = CommandBuilder.BuildCommand(MovieCommand.CloseProject, null);
            bool result = SelneTroClient.PreviewContext.SendCommand(command);

            //添加track
            var track = new AddTrackContent(TrackType.V, "Track0", true);
            command = CommandBuilder.BuildCommand(MovieCommand.AddTrack, track);
            result = SelneTroClient.PreviewContext.SendCommand(command);

            //添加clip
            string filePath = model.PreviewPath;
            string mltServices = "avformat";
            string Out = (model.FpsLength - 1).ToString();
            var clip = new AddClipContent()
            {
                In = "0",
                Out = Out,
                Index = 0,
                MltService = mltServices,
                Resource = filePath,
                Title = model.EffectName,
                Type = ClipType.Video.ToString(),
                TrackID = "Track0",
            };
            command = CommandBuilder.BuildCommand(MovieCommand.AddClip, clip);
            result = SelneTroClient.PreviewContext.SendCommand(command);
        }


        private void UpdatePro(MaterialModelProxy model)
        {
            // Called on each timer tick: asks the preview for its frame position, stores it on the
            // item, and pauses once the position equals TotalFrameNo while the item is still
            // playing.
            try
            {
                string strCmd = CommandBuilder.BuildCommand(MovieCommand.GetPlayControlFrameIndex, null);
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "ReplaceMusicVM -- UpdatePro " + strCmd);

                int framePos = SelneTroClient.PreviewContext.GetFramePos(strCmd);

                model.CurrentFrameNo = framePos;
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, string.Format("{0} -- UpdatePro  CurrentFrameNo:{1}", "ReplaceMusicVM", framePos));

                if (model.TotalFrameNo == framePos && model.IsPlaying)
                {
                    PauseMusic(model);
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Deleting only flags the item: it stays in ItemsInfo, the import duplicate check ignores
        /// it, ReplaceMusicCommand swaps it for the default music, and SaveUserImportMusic drops it
        /// from storage.
        /// </summary>
        public void DeleteUserImportMusic(MaterialModelProxy model)
        {
            try
            {
                // A playing item is paused first, so the preview stops and the item's polling
                // timer stops itself on its next tick.
                if (model.IsPlaying)
                {
                    PauseMusic(model);
                }
                model.IsDeleted = true;

                //删除已经选中的，改为选中默认音乐
                if (model.IsSelected)
                {
                    // When the deleted item was selected, the default track becomes the selection,
                    // while the deleted item's own IsSelected flag is left as it was. Without a
                    // default path or a match, the selection stays on the deleted item, and
                    // ReplaceMusicCommand then falls back to the default anyway.
                    if (!string.IsNullOrWhiteSpace(defaultMusicPath))
                    {
                        var music = ItemsInfo.FirstOrDefault(t => ((t as MaterialModelProxy).RealData.SourceFileAddress) == defaultMusicPath);
                        if (music != null)
                        {
                            SelectedItemInfo = music;
                            music.IsSelected = true;
                        }
                    }
                }
                // A flagged deletion counts as a change even though no command is sent.
                IsReplaced = true;
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }


        #endregion

        #endregion
        #region 视频播放相关方法


        /// <summary>
        /// 播放音乐
        /// </summary>
        /// <param name="model"></param>
        public void PlayMusic(MaterialModelProxy model)
        {
            // Starting an item that is already playing does nothing.
            if (model.IsPlaying)
                return;

            //将其他正在播放的变为不播放
            ItemsInfo.Where(t => (t as MaterialModelProxy).IsPlaying)
         .ToList().ForEach(a => (a as MaterialModelProxy).IsPlaying = false);

            // Clearing the other items' IsPlaying flags first makes their old timers stop on the
            // next tick; the preview itself switches because its project is rebuilt below.
            model.IsPlaying = true;
            InitialPalyProject(model.RealData);

            var jsonReplay = new RePlayContent()
            {
                AutoPlay = true,
                Height = 1,
                Width = 1,
                Position = 0
            };

            string cmd = CommandBuilder.BuildCommand(MovieCommand.ReplayControl, jsonReplay);
            SelneTroClient.PreviewContext.PlayControl(cmd);

            // Each call creates a new timer and replaces the reference in m_timer. Elapsed of a
            // System.Timers.Timer fires on a thread-pool thread every 100 ms, so UpdatePro runs
            // off the UI thread.
            m_timer = new System.Timers.Timer();
            m_timer.Interval = 100;//执行间隔时间,单位为毫秒  
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler((s, e) =>
            {
                // The handler stops its own timer, not the latest one in m_timer, but still calls
                // UpdatePro once more on that tick.
                if (!model.IsPlaying)
                    ((System.Timers.Timer)s).Stop();

                UpdatePro(model);
            });
            m_timer.Start();
        }
        /// <summary>
        /// 暂停音乐
        /// </summary>        
        public void PauseMusic(MaterialModelProxy model)
        {
            // Sends StopControl to the preview whichever item is passed; a null model only skips
            // the flag update. The timer is left alone here, because it stops itself once it sees
            // IsPlaying false.
            string cmd = CommandBuilder.BuildCommand(MovieCommand.StopControl, null);
            SelneTroClient.PreviewContext.PlayControl(cmd);
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "ReplaceMusicVM -- PauseMusic " + cmd);

            if (model != null)
                model.IsPlaying = false;
        }

        #endregion

        /// <summary>
        /// Rewrites the stored library only when isSave is true. The store is cleared, non-music
        /// entries are kept as loaded, stored music is kept unless a deleted list item has the same
        /// PreviewPath, and list items not yet stored are appended. A ClientReset message with an
        /// empty payload is sent afterwards.
        /// </summary>
        public void SaveUserImportMusic(bool isSave)
        {
            if (isSave)
            {
                //step1:清空数据
                m_mediaService.Clear(); //清空原数据

                //step2:重构数据
                var newModelDatas = new List<MaterialModel>();

                // When nothing was loaded at start-up, only list items are saved; the store has
                // been cleared above in either case.
                if (materialModels != null)
                {
                    foreach (var item in materialModels)
                    {
                        //删除原素材中 背景音乐数据
                        if (item.Category.Equals("music", StringComparison.OrdinalIgnoreCase))
                        {
                            //step1:当前素材是否删除
                            var result = ItemsInfo.Any(t => (t as MaterialModelProxy).IsDeleted
                            && (t as MaterialModelProxy).RealData.PreviewPath == item.PreviewPath);

                            if (result)
                                continue;
                            else
                                newModelDatas.Add(item);
                        }
                        //保留原素材中 非音乐类数据数据
                        else
                            newModelDatas.Add(item);
                    }
                }

                //删除原素材中 音乐类，添加客户端临时添加的数据（系统初始化默认显示的不要保留，导入则保留）
                foreach (MaterialModelProxy item in ItemsInfo)
                {
                    // The import tile, deleted items and items flagged IsSystem are left out.
                    // isSave is true inside this branch, so the last clause passes for every item
                    // and files imported in this session are kept. An entry whose PreviewPath is
                    // already in the list is not added twice.
                    if (item.IsImport != true && item.IsDeleted != true && item.IsSystem != true && (isSave || item.IsImportAdd != true))
                        if (!newModelDatas.Any(t => t.PreviewPath == item.RealData.PreviewPath))
                            newModelDatas.Add(item.RealData);
                }

                // SaveData receives the full rebuilt list, because the store was emptied before.
                m_mediaService.SaveData(newModelDatas);
                Messenger.Default.Send(string.Empty, MessageTokenType.ClientReset);

            }
        }

        /// <summary>
        /// The collection and the commands are released only when disposing, while the close
        /// handler and the timer are released on both paths. Only the latest timer in m_timer is
        /// stopped here; earlier ones stop on their own tick once their item's IsPlaying is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (itemsInfo != null)
                {
                    // Clearing before dropping the reference empties the list for any view still
                    // bound to it.
                    itemsInfo.Clear();
                    itemsInfo = null;
                }



                ImportMusicCommand = null;
                ReplaceMusicCommand = null;
                ItemSelectedChangeCommand = null;
            }

            OnRequestColse = null;

            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Dispose();
                m_timer = null;
            }

            base.Dispose(disposing);
        }
    }
}
