/*
 * View model for a media library that keeps four category lists, "My Album", "Videos", "Music" and
 * "Pictures", each starting with one shared "Import Media Files" placeholder at index 0. Imported
 * or cached materials go into My Album and also into the category named by their own Category, as
 * the same proxy object, so selection and flags stay in step between both lists. My Album, minus
 * placeholder and system items, is persisted through the media service whenever a
 * SaveMediaData_Token message arrives; deletes and each imported file send that message. Messenger
 * handlers registered in the constructor also flag items as added or no longer added by ID, and
 * rebuild every list when the culture changes. LoadData must have filled Categories before any
 * handler or command runs, since they all look categories up by name.
 */
using WelteTra.Modules.MediaModule.Models;
using SelneTro.Bll;
using SelneTro.Bll.Interfaces;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Enums;
using SelneTro.Models;
using SelneTro.Models.Base;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ResourceUpdateModels;
using WelteTra.Components.LoadingWait;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace WelteTra.Modules.MediaModule.ViewModels
{
    public class MediaMainWindowVM : ModulesBase
    {
        /// <summary>
        /// Loads the cached My Album materials in LoadData and on culture change, and is cleared
        /// and refilled by the save-message handler.
        /// </summary>
        private IMediaService m_mediaService;
        /// <summary>
        /// Used only to report a material whose Category matches no existing category.
        /// </summary>
        private readonly ILog m_loger;

        /// <summary>
        /// Enabled only while the current category has a selected item that is neither the import
        /// placeholder nor a system item.
        /// </summary>
        public ICommand CmdDelete
        {
            get;
            private set;
        }

        /// <summary>
        /// Enabled while any item in the current category is neither downloaded nor downloading;
        /// runs DoDnldAll.
        /// </summary>
        public ICommand CmdDnldAll
        {
            get;
            private set;
        }

        public MediaMainWindowVM(ILog loger)
        {
            m_loger = loger;
            m_mediaService = new MediaService();
            loader = new MusicLoader();
            CmdDelete = new CommandBase(DoDelete, args =>
            {
                // The predicate is re-evaluated on each query, so the button follows the live
                // selection.
                var selecteds = CurrentSelected.ItemsInfo.Where(n => n.IsSelected && !n.IsSystem && !n.IsImport);
                if (selecteds == null || selecteds.Count() == 0)
                {
                    return false;
                }
                return true;
            });

            CmdDnldAll = new CommandBase(DoDnldAll, args =>
            {
                return CurrentSelected.ItemsInfo.Any(it => !it.IsDownload && !it.IsDownloading);
            });

            //收到视频同步数据的消息
            Messenger.Default.Register<string>(this, MessageTokenType.SaveMediaData_Token, obj =>
            {
                System.Console.WriteLine("MediaModule 收到 SaveMediaData_Token");
                List<MaterialModel> list = new List<MaterialModel>();
                // The store is cleared before the early returns below, so when My Album has
                // nothing left to save the cache ends up empty rather than keeping the deleted
                // entries.
                m_mediaService.Clear();
                //只求"My Album"数据
                var all = Categories.FirstOrDefault(a => a.CategoryName.Equals("My Album", StringComparison.OrdinalIgnoreCase));
                if (all == null || all.Count == 0)
                {
                    return;
                }

                // Only real materials are saved; the placeholder and system items are rebuilt on
                // load, not cached.
                foreach (MaterialModelProxy dto in all.ItemsInfo)
                {
                    if (dto.IsImport || dto.IsSystem)
                    {
                        continue;
                    }
                    list.Add(dto.RealData);
                }
                if (list.Count == 0)
                {
                    return;
                }
                m_mediaService.SaveData(list);
            });

            //收到下载成功的消息
            Messenger.Default.Register<List<string>>(this, MessageTokenType.MediaDownloadSuccess, (ids) =>
            {
                // ids may be null; DoMediaSuccess ignores that case.
                DoMediaSuccess(ids);
            });

            //收到删除Media Room中的视频文件的消息
            Messenger.Default.Register<List<string>>(this, MessageTokenType.MediaRoomDeleteFile, (ids) =>
            {
                DoMediaDelete(ids);
            });

            //收到外部Import消息
            Messenger.Default.Register<string>(this, MessageTokenType.Import, (args) =>
            {
                // Runs the same file-picking import as a click on the placeholder, then shows the
                // first category, which is My Album.
                DoImport(null);
                CurrentSelected = Categories.FirstOrDefault();
            });

            //收到语言改变消息
            Messenger.Default.Register<string>(this, MessageTokenType.CultureChange, (args) =>
            {
                // Rebuilds every list from scratch. A fresh placeholder is made, all four lists
                // are cleared, My Album is refilled from the cache (which also refills Videos,
                // Pictures and Music through AddMaterialModelFromCache), music is reloaded, and
                // only then is the placeholder put back at index 0 of each list.
                MaterialModel importMedia = new MaterialModel();
                importMedia.Category = "None";
                importMedia.DisplayName = "Import Media Files";
                importMedia.ThumImagePath = Path.Combine(PathUtils.AppPath, "images/defult/lmport_big_nor.png");
                MaterialModelProxy importBox = new MaterialModelProxy(importMedia);
                importBox.IsImport = true;
                var musicCategory = Categories.FirstOrDefault(a => a.CategoryName == "Music");
                musicCategory.ItemsInfo.Clear();
                // Videos and Pictures get their items only from the cache step below.
                var otherCategories = Categories.Where(a => a.CategoryName == "Videos" || a.CategoryName == "Pictures").ToList();
                otherCategories.ForEach(a => a.ItemsInfo.Clear());
                var all = Categories.FirstOrDefault(a => a.CategoryName.Equals("My Album", StringComparison.OrdinalIgnoreCase));
                if (all != null)
                {
                    all.ItemsInfo.Clear();
                    //加载缓存数据
                    List<MaterialModel> cachedData = m_mediaService.LoadData();
                    if (cachedData != null && cachedData.Count > 0)
                    {
                        cachedData.ForEach(a => {
                            AddMaterialModelFromCache(a, all);
                        });
                    }
                }

                //加载Music数据
                var musicLoader = new MusicLoader();
                List<MaterialModel> musicList = null;
                // Music comes from the Configs/Templates/Music folder until the new element
                // configuration is ready, then from ElementsService.
                if (!ElementsService.IsNewConfigPrepared)
                {
                    string musicPath = Path.Combine(PathUtils.AppPath, "Configs", "Templates", "Music");
                    musicList = musicLoader.LoadMultipleMaterial(musicPath).ToList();
                }
                else
                {
                    List<ClientCategoryFile> lit = ElementsService.GetElementsByRscType(ResourceTypes.Music);
                    musicList = musicLoader.LoadMultipleMaterial(lit).ToList();
                }
                if (musicList != null && musicList.Count > 0)
                {
                    var orderList = musicList.OrderBy(a => a.SortIndex);
                    if (ElementsService.IsNewConfigPrepared)
                    {
                        // LINQ OrderBy is stable, so this second sort makes IsOldResource the main
                        // key and keeps SortIndex order inside each group. Example: A(SortIndex 2,
                        // new), B(1, old), C(3, new) sorts first to B, A, C and then to A, C, B.
                        orderList = orderList.OrderBy(a => ((Category)a.ElementModel).IsOldResource);
                    }
                    orderList.ToList().ForEach(a => {
                        musicCategory.ItemsInfo.Add(new MaterialModelProxy(a));
                    });
                }
                // Inserting the placeholder last puts it ahead of the cached and music items;
                // AddMaterialModel depends on it sitting at index 0.
                all.ItemsInfo.Insert(0, importBox);
                musicCategory.ItemsInfo.Insert(0, importBox);
                otherCategories.ForEach(a => { a.ItemsInfo.Insert(0, importBox); a.Count = -1; });
                all.Count = -1;
                musicCategory.Count = -1;
            });
        }

        /// <summary>
        /// Marks the current category's items whose IDs are in ids as added and deselects them.
        /// Duplicate IDs collapse in the set, and each match is removed so the loop can stop once
        /// every ID is found. Example: ids [a, b] over items a, x, b marks a, skips x, marks b, and
        /// the set is then empty.
        /// </summary>
        private void DoMediaSuccess(List<string> ids)
        {
            if (ids == null)
            {
                return;
            }
            HashSet<string> set = new HashSet<string>(ids);
            foreach (IListBoxItemData item in CurrentSelected.ItemsInfo)
            {
                if (set.Count == 0)
                {
                    break;
                }
                if (set.Contains(item.ID))
                {
                    if (!item.IsAdded)
                    {
                        item.IsAdded = true;
                    }
                    if (item.IsSelected)
                    {
                        item.IsSelected = false;
                    }
                    set.Remove(item.ID);
                }
            }
        }

        /// <summary>
        /// Clears IsAdded on items whose IDs are in ids, searching every category and returning as
        /// soon as all IDs are matched. Because My Album and a material's own category hold the
        /// same proxy, clearing it in My Album also clears it in the other list, even though the ID
        /// leaves the set at the first match.
        /// </summary>
        private void DoMediaDelete(List<string> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return;
            }
            HashSet<string> set = new HashSet<string>(ids);
            foreach (var category in Categories)
            {
                foreach (IListBoxItemData item in category.ItemsInfo)
                {
                    if (set.Count == 0)
                    {
                        return;
                    }
                    if (set.Contains(item.ID))
                    {
                        if (item.IsAdded)
                        {
                            item.IsAdded = false;
                        }
                        set.Remove(item.ID);
                    }
                }
            }
        }

        private void DeleteSelectedItem(ICategory category)
        {
            // Removes the selected deletable items from one category, in place.
            for (int i = 0; i < category.ItemsInfo.Count; i++)
            {
                IListBoxItemData item = category.ItemsInfo[i];
                if (!item.IsSelected)
                {
                    continue;
                }
                if (item.IsImport || item.IsSystem)
                {
                    continue;
                }
                // The index steps back after RemoveAt so the item that shifts into slot i is still
                // checked. Example: selected items at 1 and 2; removing 1 moves the old item 2
                // into 1, and i returns to 1 on the next pass.
                category.ItemsInfo.RemoveAt(i--);
            }
        }

        #region override
        public override void DoCmdAdd(object obj)
        {
            base.DoCmdAdd(obj);
            // GetDTOData returns null when nothing is selected, and deselects what it returns.
            var list = GetDTOData();
            if (list == null)
            {
                return;
            }

            //传递给ViewModelLocator
            Messenger.Default.Send(list, MessageTokenType.AddDTOData);
        }

        public override void DoDelete(object obj)
        {
            // Each selected material lives in My Album and in its own category, so both lists are
            // cleaned. A name listed twice does no harm: its selected items are already gone on
            // the second pass.
            List<string> categoryNames = CurrentSelected.ItemsInfo.Where(n => n.IsSelected && !n.IsSystem && !n.IsImport).Select(n => n.CategoryName).ToList();
            //添加My Album
            categoryNames.Add("My Album");
            foreach (var cName in categoryNames)
            {
                ICategory category = Categories.FirstOrDefault(a => a.CategoryName.Equals(cName, StringComparison.OrdinalIgnoreCase));
                if (category == null || category.Count == 0)
                {
                    continue;
                }
                //删除
                DeleteSelectedItem(category);
                category.Count = -1;
            }
            //同步视频数据
            Messenger.Default.Send(string.Empty, MessageTokenType.SaveMediaData_Token);
            GC.Collect();
        }

        private void DoDnldAll(object obj)
        {
            //iterate all items and launch tasks to download media materials
            DoDownloadAll(obj);
        }

        public override void DoSelectAll(object obj)
        {
            // Selects every item in the current category only.
            CurrentSelected.SelectedAll();
        }

        public override void DoMouseMove(object obj)
        {
            if (obj == null)
            {
                return;
            }
            //当按住ctrl或者shift建时，方法执行终止
            bool isCTRL = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool isShift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            if (isCTRL || isShift)
            {
                return;
            }
            // Without a modifier key, the item under the pointer is selected before the selection
            // is collected, so the hovered item is always part of what is sent.
            MaterialModelProxy item = obj as MaterialModelProxy;
            if (item != null)
            {
                if (!item.IsSelected)
                {
                    item.IsSelected = true;
                }
            }
            // Sending also deselects the items, through GetDTOData.
            var list = GetDTOData();
            if (list == null)
            {
                return;
            }
            //传递给ViewModelLocator
            Messenger.Default.Send(list, MediaMsgTokenType.Media_Token_MouseMove);
        }

        public override void DoImport(object obj)
        {
            // Returns when the picker yields null.
            List<string> files = FileOpration.GetFiles(true);
            if (files == null)
            {
                return;
            }
            // Each import is inserted at index 1, just after the placeholder, so working through
            // the files in reverse leaves them in picked order. Example: picked [a, b, c] are
            // processed c, b, a and end as placeholder, a, b, c.
            files.Reverse();
            LoadRawData loader = new LoadRawData();

            try
            {
                StringBuilder errorFiles = new StringBuilder();
                // Runs through LoadRawData. Cancellation is checked once per file, and list
                // changes go through the UI dispatcher.
                DoWorkEventHandler action = delegate(object ss, DoWorkEventArgs ee)
                {
                    ThumbManager manager = new ThumbManager();
                    BackgroundWorker worker = ss as BackgroundWorker;
                    ICategory all = Categories.FirstOrDefault(a => a.CategoryName.Equals("My Album", StringComparison.OrdinalIgnoreCase));
                    for (int i = 0; i < files.Count; i++)
                    {
                        if (worker.CancellationPending)
                        {
                            break;
                        }
                        //已导入则跳过
                        var item = all.ItemsInfo.FirstOrDefault(a => (a as MaterialModelProxy).RealData.SourceFileAddress == files[i]);
                        if (item != null)
                        {
                            continue;
                        }
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, "import material file [" + files[i] + "]");
                        // A file that yields no model is collected for the error dialog shown
                        // after the loader returns.
                        MaterialModel modelItem = FileOpration.GetModelByFileImport(files[i], manager);
                        if (modelItem == null)
                        {
                            errorFiles.AppendLine(files[i]);
                            continue;
                        }
                        // Progress is reported as the file's index in the reversed list, with its
                        // file name.
                        worker.ReportProgress(i, modelItem.FileName);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this.AddMaterialModel(modelItem, all);
                        });

                        //同步视频数据
                        Messenger.Default.Send(string.Empty, MessageTokenType.SaveMediaData_Token);
                        SingletonBase<UserOperateDataService>.Instance.SourceMateriaOperate(OperateCommand.Import, modelItem.DisplayName, System.IO.Path.GetExtension(files[i]), modelItem.FileSize.ToString(), modelItem.Width + "*" + modelItem.Height, modelItem.FpsLength, "Import source material:", modelItem);
                    }
                    GC.Collect();
                };

                // errorFiles is read only after ShowDialog returns.
                loader.SetMaxnum(files.Count);
                loader.DoWork(action);
                loader.ShowDialog();
                if (errorFiles.Length > 0)
                {
                    string message = "The following file cannot be imported." + Environment.NewLine + "Maybe because that the file is broken, format is not supported or effective information of the file cannot be get, etc." + Environment.NewLine + string.Join(Environment.NewLine, errorFiles);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SingletonBase<DialogViews.DialogService>.Instance.ShowMessageDialog(new DialogOptions()
                        {
                            Buttons = ButtonType.OK,
                            DialogMessage = message
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, "import file fail.", ex);
            }
            finally
            {
                // The loader is closed on every path, including when an exception was logged.
                loader.Close();
            }
        }

        public override void DoCmdPreviewMouseLeftButtonUp(object obj)
        {

        }

        /// <summary>
        /// Handles the press on an item. The placeholder starts an import; Shift selects a range;
        /// Ctrl toggles one item; a plain press selects only the pressed item, unless it is already
        /// selected.
        /// </summary>
        public override void DoCmdPreviewMouseLeftButtonDown(object obj)
        {
            IListBoxItemData item = obj as IListBoxItemData;
            if (item != null && item.IsImport)
            {
                //这两行代码解决不点击import就无法import文件的问题
                item.IsSelected = false;
                item.LastTimeSelectionStatus = false;
                DoImport(item);
            }
            else if (item != null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    // The range anchor is the most recently clicked item flagged IsLastClickItem.
                    // Without one, the range starts at index 0.
                    var sortResult = CurrentSelected.ItemsInfo.Where(n => n.IsLastClickItem).OrderBy(n => n.LastClickTime);
                    int lastClickIndex = 0;
                    if (sortResult != null && sortResult.Count() != 0)
                    {
                        IListBoxItemData lastItem = sortResult.LastOrDefault();
                        System.Console.WriteLine(lastItem.Name + ":" + lastItem.IsLastClickItem + "---" + lastItem.SelectedTime);
                        lastClickIndex = CurrentSelected.ItemsInfo.IndexOf(lastItem);
                    }

                    int index = CurrentSelected.ItemsInfo.IndexOf(item);
                    int start = lastClickIndex;
                    // The range is inclusive in either direction. Example: anchor at 2 and a click
                    // at 5 selects 2 to 5; a click at 1 selects 1 to 2. Every other
                    // non-placeholder item is deselected.
                    int end = index;
                    if (lastClickIndex > index)
                    {
                        start = index;
                        end = lastClickIndex;
                    }
                    for (int i = 0; i < CurrentSelected.ItemsInfo.Count; i++)
                    {
                        IListBoxItemData it = CurrentSelected.ItemsInfo[i];
                        if (it.IsImport)
                        {
                            continue;
                        }
                        if (i >= start && i <= end)
                        {
                            if (!it.IsSelected)
                            {
                                it.IsSelected = true;
                            }
                            it.LastTimeSelectionStatus = true;
                        }
                        else
                        {
                            if (it.IsSelected)
                            {
                                it.IsSelected = false;
                            }
                            it.LastTimeSelectionStatus = false;
                        }
                    }
                    // Shift leaves IsLastClickItem alone, so the anchor stays put for later Shift
                    // presses.
                    item.IsSelected = true;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    // Ctrl toggles only the pressed item, which becomes an anchor candidate.
                    item.IsSelected = !item.IsSelected;
                    item.LastTimeSelectionStatus = item.IsSelected;
                    item.IsLastClickItem = true;
                }
                else
                {
                    item.IsLastClickItem = true;
                    // Pressing an already selected item keeps the rest of the selection, so a
                    // group stays selected while the pointer moves.
                    if (item.IsSelected)
                    {
                        item.LastTimeSelectionStatus = item.IsSelected;
                    }
                    else
                    {
                        item.IsSelected = true;
                        item.LastTimeSelectionStatus = item.IsSelected;
                        // Every other item is deselected and loses its anchor flag, so this item
                        // alone is the next Shift anchor.
                        foreach (IListBoxItemData I in CurrentSelected.ItemsInfo)
                        {
                            if (I == item)
                            {
                                continue;
                            }

                            if (I.IsSelected)
                            {
                                I.IsSelected = false;
                            }
                            I.IsLastClickItem = false;
                            I.LastTimeSelectionStatus = I.IsSelected;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All four categories share one placeholder instance at index 0. The cached materials are
        /// appended after it, and music is appended to Music. The list order puts My Album first,
        /// so it is what CurrentSelected starts on.
        /// </summary>
        public override void LoadData()
        {
            //加载示例数据
            MaterialModel importMedia = new MaterialModel();
            importMedia.Category = "None";
            importMedia.DisplayName = "Import Media Files";
            importMedia.ThumImagePath = Path.Combine(PathUtils.AppPath, "images/defult/lmport_big_nor.png");
            MaterialModelProxy importBox = new MaterialModelProxy(importMedia);
            importBox.IsImport = true;
            List<string> cNames = new List<string>() { "My Album", "Videos", "Music", "Pictures" };
            cNames.ForEach(a =>
            {
                MaterialModelCategory category = new MaterialModelCategory
                {
                    CategoryName = a
                };
                category.ItemsInfo.Add(importBox);
                Categories.Add(category);
            });
            var all = Categories.FirstOrDefault(a => a.CategoryName.Equals("My Album", StringComparison.OrdinalIgnoreCase));
            //调用保存的缓存逻辑
            List<MaterialModel> cachedData = m_mediaService.LoadData();
            if (cachedData != null && cachedData.Count > 0)
            {
                cachedData.ForEach(a => {
                    // AddMaterialModelFromCache also adds each material to its own category, which
                    // must already exist, hence the categories are created first.
                    AddMaterialModelFromCache(a, all);
                });
            }

            //加载Music数据
            var musicLoader = new MusicLoader();
            List<MaterialModel> musicList = null;
            if (!ElementsService.IsNewConfigPrepared)
            {
                string musicPath = Path.Combine(PathUtils.AppPath, "Configs", "Templates", "Music");
                musicList = musicLoader.LoadMultipleMaterial(musicPath).ToList();
            }
            else
            {
                List<ClientCategoryFile> lit = ElementsService.GetElementsByRscType(ResourceTypes.Music);
                musicList = musicLoader.LoadMultipleMaterial(lit).ToList();
            }

            if (musicList != null && musicList.Count > 0)
            {
                var category = Categories.FirstOrDefault(a => a.CategoryName == "Music");
                if (category != null)
                {
                    var orderList = musicList.OrderBy(a => a.SortIndex);
                    if (ElementsService.IsNewConfigPrepared)
                    {
                        // Same stable re-sort as in the culture handler: IsOldResource first,
                        // SortIndex within each group.
                        orderList = orderList.OrderBy(a => ((Category)a.ElementModel).IsOldResource);
                    }
                    orderList.ToList().ForEach(a =>
                    {
                        category.ItemsInfo.Add(new MaterialModelProxy(a));
                    });
                }
            }
            //设置选中item
            CurrentSelected = Categories.FirstOrDefault();
        }
        #endregion

        /// <summary>
        /// Inserts a new import at index 1 of My Album and of the category named by model.Category
        /// (matched ignoring case), so the newest items come first after the placeholder. When no
        /// category matches, the error is logged and the item appears only in My Album. Must run on
        /// the UI thread, which DoImport ensures.
        /// </summary>
        public void AddMaterialModel(MaterialModel model, ICategory all)
        {
            MaterialModelProxy item = new MaterialModelProxy(model);

            all.ItemsInfo.Insert(1, item);
            all.Count = -1;

            //同步分类
            var category = Categories.FirstOrDefault(a => a.CategoryName.Equals(model.Category, StringComparison.OrdinalIgnoreCase));
            if (category == null)
            {
                m_loger.Log(LogType.ERROR, "MediaMainWindowVM AddMaterialModel,Category not found：" + model.Category, null);
                return;
            }
            category.ItemsInfo.Insert(1, item);
            category.Count = -1;
        }

        /// <summary>
        /// Appends instead of inserting, so cached materials keep their saved order. Otherwise it
        /// behaves like AddMaterialModel: the same proxy goes into My Album and into the matching
        /// category, or the error is logged.
        /// </summary>
        public void AddMaterialModelFromCache(MaterialModel model, ICategory all)
        {
            MaterialModelProxy item = new MaterialModelProxy(model);
            all.ItemsInfo.Add(item);
            all.Count = -1;

            //同步分类
            var category = Categories.FirstOrDefault(a => a.CategoryName.Equals(model.Category, StringComparison.OrdinalIgnoreCase));
            if (category == null)
            {
                m_loger.Log(LogType.ERROR, "MediaMainWindowVM AddMaterialModel,Category not found：" + model.Category, null);
                return;
            }
            category.ItemsInfo.Add(item);
            category.Count = -1;
        }

        #region 共用方法
        /// <summary>
        /// Returns the RealData of the current category's selected items, ordered by SelectedTime,
        /// or null when none is selected. It then deselects those items, so each call hands a
        /// selection on only once.
        /// </summary>
        private List<MaterialModel> GetDTOData()
        {
            var items = CurrentSelected.ItemsInfo.Where(n => n.IsSelected);
            if (items.Count() == 0)
            {
                return null;
            }
            // The list is built before the loop below deselects the items, so it already holds
            // every selected item.
            var list = items.OrderBy(n => n.SelectedTime).Select(n => (n as MaterialModelProxy).RealData).ToList();
            if (list == null)
            {
                return null;
            }
            foreach (IListBoxItemData t in items)
            {
                if (t.IsSelected)
                {
                    t.IsSelected = false;
                }
            }
            return list;
        }
        #endregion
    }
}
