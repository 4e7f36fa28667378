/*
 * Base for material list view models that load elements and templates into category lists and
 * download them. ReloadElems loads material descriptors through the loader and merges them into
 * matching categories and the "all" category on the UI thread, skipping names already present.
 * Downloads run on background tasks, singly or three at a time. Each fetches an archive and
 * unpacks it under the cache's ElementsDirectory after checking that the target stays inside it.
 * It then copies a template's webm preview, reloads the material through loader and updates the
 * proxy's flags. IsDownloading marks an item in flight, so overlapping download paths skip it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WelteTra.DialogViews;
using SelneTro.Bll.Interfaces;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.ResourceUpdateModels;
using GalaSoft.MvvmLight.Messaging;
using ClientCategory = SelneTro.Models.Model.ResourceUpdateModels.ClientCategory;
using ClientCategoryFile = SelneTro.Models.Model.ResourceUpdateModels.ClientCategoryFile;
namespace WelteTra.Modules
{
    // 初始化响应元素库
    public abstract class ModulesBase : CustomerListBoxViewModelBase
    {
        #region 元素/模板 区别操作

        /// <summary>
        /// Shared material loader: ReloadElems and finished downloads both call it, and DnldElement
        /// replaces it with the loader it receives, so it must be set before either runs.
        /// </summary>
        public IMaterialLoader loader;

        public void ReloadElems(IEnumerable<ClientCategoryFile> datas)
        {
            // ToList materializes the inputs once; an empty result returns before any UI work.
            var rs = loader.LoadMultipleMaterial(datas.ToList()).ToList();
            if (rs.Count == 0) return;

            
            // Invoke runs synchronously on the UI thread, so Categories and the item lists change
            // only there, and the caller waits until the merge finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    var mds = new List<MaterialModelProxy>();
                    MaterialModelCategory itemCategory;
                    // The "all" category is matched ignoring case, and it must exist, because its
                    // list and Count are updated below.
                    var allItemCategory = Categories.FirstOrDefault(it => it.CategoryName.Equals("all", StringComparison.OrdinalIgnoreCase));
                    foreach (var group in rs.GroupBy(a => a.Category))
                    {
                        ICategory t;
                        // Category names are matched exactly here, unlike the lookup of "all"; an
                        // unknown name creates and appends a new category. A found category must
                        // be a MaterialModelCategory for the cast to succeed.
                        if ((t = Categories.FirstOrDefault(it => it.CategoryName == group.Key)) != null)
                        {
                            itemCategory = (MaterialModelCategory)t;
                        }
                        else
                        {
                            itemCategory = new MaterialModelCategory
                            {
                                CategoryName = group.Key,
                            };
                            Categories.Add(itemCategory);
                        }

                        foreach (var model in group.OrderBy(b => b.DisplayName))
                        {
                            var tmp = new MaterialModelProxy(model);
                            // Duplicates are judged by Name ignoring case, e.g. a loaded "Fade" is
                            // skipped when "fade" is already listed, so reloading the same data
                            // adds nothing.
                            if (itemCategory.ItemsInfo.Any(it => it.Name.Equals(tmp.Name, StringComparison.OrdinalIgnoreCase))) continue;
                            itemCategory.ItemsInfo.Add(tmp);
                            mds.Add(tmp);
                        }
                    }

                    // Only newly added items reach "all"; they are sorted by Name with
                    // culture-sensitive CompareTo and appended after its existing entries.
                    mds.Sort((a,b) => a.Name.CompareTo(b.Name));
                    mds.ForEach(a =>
                    {
                        allItemCategory.ItemsInfo.Add(a);
                    });

                    // Count is re-synced to the list size after the append.
                    allItemCategory.Count = allItemCategory.ItemsInfo.Count;
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
                }
            });
        }

        public void AddCategory(MaterialModelCategory category)
        {
            // Categories changes on the UI thread; any failure is logged rather than thrown.
            Application.Current.Dispatcher.Invoke(()=>
            {
                try
                {
                    Categories.Add(category);
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
                }
            });
        }

        #endregion

        #region Implements IMaterial

        public override void DoYoutubeDownload(object obj)
        {
            SingletonBase<UserOperateDataService>.Instance.GeneralOperate("Download YouTube", "Download YouTube Clicked.");
            var url = "https://youtubedownload.example/";
            // The utb_url app setting overrides the built-in address only when the key exists; an
            // empty value stops the launch with an info log.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config != null && config.AppSettings.Settings.AllKeys.Contains("utb_url"))
                url = config.AppSettings.Settings["utb_url"].Value;
            if (string.IsNullOrEmpty(url))
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "YouTube download url is empty");
                return;
            }
            Process.Start(url);
        }

        public override void DoDownloadAll(object obj)
        {
            // Snapshot of the current category taken now, excluding items already downloaded or in
            // flight.
            var toDnldItems =
                CurrentSelected.ItemsInfo.ToList().FindAll(it => !it.IsDownload && !it.IsDownloading);
            if (toDnldItems.Any())
            {
                AsyncDownloadAll(toDnldItems);
            }
        }

        async private void AsyncDownloadAll(List<IListBoxItemData> toDnldItems)
        {
            await Task.Factory.StartNew(() =>
            {
                // Items run in batches of three, and each batch finishes before the next starts.
                // Example: 7 items give countGroup 2 and remainder 1, so loopCount is 3 with batch
                // sizes 3, 3 and 1; 6 items give two full batches.
                var c = 3;
                var countGroup = toDnldItems.Count / c;
                var remainder = toDnldItems.Count % c;
                var loopCount = remainder > 0 ? countGroup + 1 : countGroup;
                for (var i = 0; i < loopCount; i++)
                {
                    // 批量数
                    var batchCount = remainder > 0 ? ((i == loopCount - 1) ? remainder : c) : c;

                    var tasks = new Task[batchCount];
                    for (var j = 0; j < batchCount; j++)
                    {
                        // Index i * c + j walks the snapshot in order, and each item must be a
                        // MaterialModelProxy. The flags are checked again because a single
                        // download may have started since the snapshot was taken.
                        var model = toDnldItems[i * c + j] as MaterialModelProxy;
                        if (model.IsDownload || model.IsDownloading)
                        {
                            // A completed placeholder keeps the slot filled, so WaitAll gets no
                            // null entries.
                            tasks[j] = Task.FromResult(true);
                            continue;
                        }
                        // The flag is set before the task starts, so other download paths see the
                        // item as busy.
                        model.IsDownloading = true;
                        tasks[j] = DnldFile(model);
                    }
                    // WaitAll blocks this background thread, not the UI thread; exceptions inside
                    // a download task are caught there, so a failed item does not stop later
                    // batches.
                    Task.WaitAll(tasks);
                }
            });
        }

        public override void DoDoubleClickDnld(object obj)
        {
            DoDownload(obj);
        }

        public override void DoDownload(object obj)
        {
            // Only a MaterialModelProxy with RealData and an ElementModel is downloaded; anything
            // else is ignored silently.
            if (obj == null) return;
            if (!(obj is MaterialModelProxy)) return;
            var modelProxy = obj as MaterialModelProxy;
            if (modelProxy.RealData == null||modelProxy.RealData.ElementModel==null) return;
            DnldElement(modelProxy, loader);
        }

        public async void DnldElement(MaterialModelProxy modelProxy, IMaterialLoader materialLoader)
        {
            if (materialLoader == null) return;
            // The flag is set before the async work starts (and only when a download will run),
            // so a batch download running at the same time skips this item.
            modelProxy.IsDownloading = true;
            // The given loader replaces the shared field, which DnldFile later uses to reload the
            // material.
            loader = materialLoader;
            await DnldFile(modelProxy);
        }

        private Task<bool> DnldFile(MaterialModelProxy modelProxy)
        {
            // ElementModel must be a ClientCategoryFile; this cast runs on the calling thread
            // before the task starts.
            var clientElem = modelProxy.RealData.ElementModel as ClientCategoryFile;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // download file
                    var helper = new Helper();
                    // Unpacking continues only if the download reports success and the archive is
                    // actually on disk; otherwise the item is marked not downloaded.
                    if (helper.HttpDownload(clientElem.DownloadUrl, clientElem.ElemStorePath, modelProxy)
                        && File.Exists(clientElem.ElemStorePath))
                    {
                        // 解压文件
                        var totalDir = Path.Combine(PathUtils.CachePath, "ElementsDirectory");
                        // RelativePath decides the unpack folder, so it must resolve inside
                        // ElementsDirectory; a value such as "..\other" throws and lands in the
                        // catch below.
                        var unZipDir = Path.Combine(totalDir, clientElem.RelativePath);
                        if (!IsInsideFolder(totalDir, unZipDir))
                        {
                            throw new InvalidOperationException("Element path is outside the elements directory: " + clientElem.RelativePath);
                        }
                        CompressUtl.DeCompressDirectory(clientElem.ElemStorePath, unZipDir);

                        if (modelProxy.DataType == MaterialType.Template)
                        {
                            // CreateDirectory returns the folder if it already exists; the preview
                            // is looked up as Title.webm in the unpacked Resource folder.
                            var unZipResDir = Directory.CreateDirectory(unZipDir + "\\Resource");
                            var resFiles = unZipResDir.GetFiles(clientElem.Title + ".webm");
                            if (resFiles.Length > 0)
                            {
                                // The first match is copied into Templates\<DataType>\Resource
                                // under the same cache root, overwriting an older preview, after
                                // checking that Title keeps the target inside that folder.
                                var str = $"{Path.Combine(PathUtils.CachePath, "ElementsDirectory")}\\Templates\\{modelProxy.DataType}\\Resource";
                                if (!Directory.Exists(str))
                                {
                                    Directory.CreateDirectory(str);
                                }
                                var newpath = $"{Path.Combine(PathUtils.CachePath, "ElementsDirectory")}\\Templates\\{modelProxy.DataType}\\Resource\\{clientElem.Title}.webm";
                                if (!IsInsideFolder(str, newpath))
                                {
                                    throw new InvalidOperationException("Template preview path is outside the resource directory: " + clientElem.Title);
                                }
                                File.Copy(resFiles[0].FullName, newpath, true);
                            }
                        }

                        // The archive is removed once its contents are unpacked.
                        if (File.Exists(clientElem.ElemStorePath))
                        {
                            File.Delete(clientElem.ElemStorePath);
                        }

                        clientElem.IsDownloaded = true;

                        // Listeners on the DnldTemplateSuccess token are notified before the
                        // loader reloads the material from unZipDir and the proxy flips to
                        // downloaded with progress 100.
                        Messenger.Default.Send<string>(string.Empty, SelneTro.Models.Model.EnumType.MessageTokenType.DnldTemplateSuccess);

                        loader.ReLoadSingleMaterial(modelProxy.RealData, unZipDir);

                        modelProxy.IsExist = true;
                        modelProxy.IsDownload = true;
                        modelProxy.DnldProgress = 100;
                    }
                    else
                    {
                        modelProxy.IsDownload = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a failed path check, is logged at Fatal level with
                    // only the message, and the item is marked not downloaded.
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Fatal, ex.Message);
                    modelProxy.IsDownload = false;
                }
                finally
                {
                    // IsDownloading is cleared in every outcome, so the item can be downloaded
                    // again.
                    modelProxy.IsDownloading = false;
                }
                // The task result is true whatever the outcome; success is read from the proxy's
                // IsDownload flag.
                return true;
            });
        }

        /// <summary>
        /// Both paths are made absolute, stripped of trailing separators and compared ignoring
        /// case. A path is inside when it equals the root or continues it after a separator: with
        /// root C:\Cache\ElementsDirectory, C:\Cache\ElementsDirectory\a passes, while
        /// C:\Cache\ElementsDirectory2 and C:\Cache\x fail.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var root = Path.GetFullPath(baseDir).TrimEnd(separators);
            var full = Path.GetFullPath(path).TrimEnd(separators);
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                   || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
