/*
 * Builds the client's catalogue of downloadable editing resources and tells resource modules when
 * their items are ready. The constructor reads app settings, fetches the server category JSON and
 * a TP package, then merges them with the local category file. Server nodes become
 * ClientCategoryFile objects held in static fields both as a tree and as a flat list, with folders
 * created and paths checked to stay inside their roots. Cover images are then downloaded in the
 * background and matched to categories by title. A module receives its items by message only after
 * its own load-complete message and its cover batch have both arrived.
 */
using SelneTro.Common;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ResourceUpdateModels;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelneTro.ElementsManager
{
    /// <summary>
    /// 提供修改模版模块的服务
    /// </summary>
    public class ElementsService
    {


        /// <summary>
        /// Filled by LoadOnlineConfigs; null when the server returned nothing, which
        /// LoadLocalConfigs treats the same as an empty list.
        /// </summary>
        static List<CategoryFile> ServerCatesEntities=new List<CategoryFile>();//获取的服务器端的分类的对象
        /// <summary>
        /// Top-level client categories with nested Childs; this is what ResaveConfigs writes back
        /// to the local file.
        /// </summary>
        static List<ClientCategoryFile> ClientCatesTree = new List<ClientCategoryFile>();//分类的树形结构
        /// <summary>
        /// Every client category at any depth, appended by GetLocalCates and
        /// CreateCatesListFromTree. It is static and is never cleared here, so it is shared by all
        /// instances.
        /// </summary>
        static List<ClientCategoryFile> ClientCatesList = new List<ClientCategoryFile>();//分类的列表结构
        /// <summary>
        /// Filled by GetLocalCates only when sumNeedFace is true, then copied into the cover
        /// download batch.
        /// </summary>
        static List<ClientCategoryFile> categoriesNeedFace = new List<ClientCategoryFile>();//类目需要face图标元素列表
        /// <summary>
        /// Static, so it reflects the outcome of the most recently run constructor.
        /// </summary>
        static bool _configInitialized = false;//配置文件是否初始化
        /// <summary>
        /// Per instance, so it serializes config writes made through this object, such as writes
        /// from the constructor, from message handlers and from the cover download continuation.
        /// </summary>
        ReaderWriterLockSlim writerLock;//配置文件写入锁

        /// <summary>
        /// 获取配置文件是否成功初始化<see cref="ElementsService"/> class.
        /// </summary>
        public static bool IsNewConfigPrepared => _configInitialized;//属性

        /// <summary>
        /// 初始化模块数据
        /// </summary>
        public ElementsService()
        {
            // Every step below can throw, for example when CatesConfigUrl is missing or JSON fails
            // to parse. Any exception skips the remaining steps and leaves IsNewConfigPrepared
            // false.
            try
            {
                // Read first because LoadOnlineConfigs uses TpUrl and DnldSurfaces uses
                // surfaceImagesUrl.
                surfaceImagesUrl = ConfigurationManager.AppSettings["SurfaceImagesUrl"];
                TpUrl = ConfigurationManager.AppSettings["TpUrl"];

                // Must exist before LoadLocalConfigs, which calls GenerateConfigFile.
                writerLock = new ReaderWriterLockSlim();
                #region 创建用于存放资源元素的文件夹
                // The TP download, the category folders and the config file all go under this
                // folder, so it must exist first.
                if (!Directory.Exists(PathUtils.LocalConfigsPath))
                {
                    Directory.CreateDirectory(PathUtils.LocalConfigsPath);
                }
                #endregion
                // Must come before LoadLocalConfigs, because the background cover download may
                // call SurfaceDnldOver, and that reads moduleLoadStates.
                InitModuleLoadStates();//初始化模块加载状态
                // Fills ServerCatesEntities, which LoadLocalConfigs depends on, so the order of
                // these two calls matters.
                LoadOnlineConfigs();
                LoadLocalConfigs();//加载本地数据
                InitMvvmMessages();
                _configInitialized = true;//表明服务初始化成功
            }
            catch (Exception ex)
            {
              
              
                // The interpolated string keeps its doubled braces as {0} and {1}, so
                // string.Format fills in the stack trace and then the message.
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, string.Format($@"StackInfo: {{0}}, ExceptionInfo: {{1}}", new StackTrace().ToString(), ex.Message));

                _configInitialized = false;//表明服务初始化失败
            }
        }

        /// <summary>
        /// Subscribes this instance to two MVVM Light message tokens; the handlers run whenever
        /// another component sends on those tokens.
        /// </summary>
        private void InitMvvmMessages()
        {
            #region 当主界面借助配置数据生成对象后发送消息给此实体类以重新保存配置文件
            // The string payload is ignored; the handler only rewrites the tree.
            Messenger.Default.Register<string>(this, MessageTokenType.DataBindCompleted, ResaveConfigs);
            #endregion

            #region 当各元素模块完成向数据实体类的设置和绑定操作后，发送消息给MovieEditor
            // The payload names the module that finished binding, and feeds the readiness check in
            // GetElemsLoadOverNotice.
            Messenger.Default.Register<ResourceTypes>(this, MessageTokenType.ModuleLoadCompleted, GetElemsLoadOverNotice);
            #endregion
        }

        #region MVVM事件
        private void ResaveConfigs(string arg)
        {
            // LocalCatesConfigPath is already absolute, so the Path.Combine inside
            // GenerateConfigFile returns it unchanged.
            GenerateConfigFile(ClientCatesTree, LocalCatesConfigPath);
        }
        #endregion
        private static string LocalCatesConfigPath = null;//本地用来存储分类的配置文件的路径
        private static string surfaceImagesUrl = null;//封面图下载地址
        private static string TpUrl = null;//TP资源下载地址
        /// <summary>
        /// 加载在线配置文件
        /// </summary>
        void LoadOnlineConfigs()
        {
            // A missing or empty setting throws, which aborts the constructor.
            string categoryUrl = ConfigurationManager.AppSettings["CatesConfigUrl"];
            if (string.IsNullOrEmpty(categoryUrl))
                throw new Exception("Config file name not configed.");
            // An empty result leads to the null branch below.
            string categoryConfig = Helper.GetOnlineConfig(categoryUrl);

            //下载tp资源
            string tpSavePath = Path.Combine(PathUtils.LocalConfigsPath, "TP.tpl");
            // The download result is not checked here; a failed TP download does not stop the
            // category load.
            new Helper().HttpDownload(TpUrl, tpSavePath);

            if (string.IsNullOrEmpty(categoryConfig))
            {
                ServerCatesEntities = null;
            }
            else
                ServerCatesEntities = JsonConvert.DeserializeObject<List<CategoryFile>>(categoryConfig);

        }

        /// <summary>
        /// 加载本地配置文件 读取在线与本地进行对比,完成分类列表创建以及本地分类路径的创建
        /// </summary>
        void LoadLocalConfigs()
        {
            // The local category file name comes from the LocalCatesConfig app setting and is
            // placed under the local configs folder.
            LocalCatesConfigPath = Path.Combine(PathUtils.LocalConfigsPath, ConfigurationManager.AppSettings["LocalCatesConfig"]);
            // Collects the categories whose cover images should be fetched; whichever branch runs
            // below fills it, and DnldSurfaces consumes it.
            List<ClientCategoryFile> toDnldSurfaceElems = new List<ClientCategoryFile>();

            //本地如果已有配置文件  
            if (File.Exists(LocalCatesConfigPath))
            {
                //如果存在云端配置文件
                if (ServerCatesEntities != null && ServerCatesEntities.Any())
                {
                    // Rebuilds the tree from server data, which also appends every accepted node
                    // to ClientCatesList and creates its folder.
                    ClientCatesTree = GetLocalCates(ServerCatesEntities);//创建客户端分类列表
                    // The local file now mirrors the current server tree before any further
                    // merging.
                    GenerateConfigFile(ClientCatesTree, LocalCatesConfigPath);//更新本地配置文件

                    #region 当有网络时，比本地多出来的目录读取远端数据去更新本地列表
                    //比本地多出来的需要更新的目录
                    List<CategoryFile> needCheckFromServer = new List<CategoryFile>();
                    // Only top-level server entries are checked, by Id, against the flat list that
                    // GetLocalCates has just filled.
                    foreach (var serverCate in ServerCatesEntities)
                    {
                        if (!ClientCatesList.Exists(it => it.Id == serverCate.Id))
                        {
                            needCheckFromServer.Add(serverCate);
                        }
                    }
                    if (needCheckFromServer.Any())
                    {
                        // Entries built here are added to toDnldSurfaceElems through the ref
                        // parameter unless they are music or old resources.
                        var newAddCates = GetLocalElems(needCheckFromServer, ref toDnldSurfaceElems);
                        ClientCatesList.AddRange(newAddCates);
                        // Writes the flat list, new entries included, to the same path as the tree
                        // written above.
                        this.GenerateConfigFile(ClientCatesList, LocalCatesConfigPath);//更新本地列表
                    }
                    #endregion
                    #region 将之前没有下载face图标的元素列表加进来下载
                    //将未完成下载face的类目加入下载列表
                    if (!toDnldSurfaceElems.Any())
                    {
                        // Used only when nothing new was queued: it retries covers for non-old,
                        // non-music categories whose cover state is not DownloadOvered.
                        List<ClientCategoryFile> toDnldSurfaceClients =
                            ClientCatesList.FindAll(it => !it.IsOldResource && it.CateType != ResourceTypes.Music && it.SurfaceDnldState != DownloadStates.DownloadOvered);
                        if (toDnldSurfaceClients.Any())
                        {
                            toDnldSurfaceElems.AddRange(toDnldSurfaceClients);
                        }
                    }
                    #endregion


                }
                else//若不存在云端配置文件
                {
                    // Without server data the saved tree is used as it is; no folders are created
                    // and no covers are queued.
                    ClientCatesTree = JsonConvert.DeserializeObject<List<ClientCategoryFile>>(Helper.ReadFile(LocalCatesConfigPath));
                    // The flat list is rebuilt from the tree so that lookups by Id or Title still
                    // work.
                    CreateCatesListFromTree(ClientCatesTree);
                }
            }//若未存过本地资源
            else
            {
                if (File.Exists(LocalCatesConfigPath))
                {
                    File.Delete(LocalCatesConfigPath);
                }
                if (ServerCatesEntities != null && ServerCatesEntities.Any())
                {
                    // Cleared so that the sumNeedFace pass below collects only this run's
                    // categories.
                    categoriesNeedFace.Clear();
                    // With sumNeedFace true, every accepted non-old, non-music end category is
                    // queued for its cover image.
                    ClientCatesTree = GetLocalCates(ServerCatesEntities, true);
                    toDnldSurfaceElems.AddRange(categoriesNeedFace);
                }
                //生成配置文件
                this.GenerateConfigFile(ClientCatesTree, LocalCatesConfigPath);
            }

            #region 开始下载材料和资源覆盖图
            // Runs without being awaited; the constructor continues while the download goes on in
            // the background.
            if (toDnldSurfaceElems.Any())
            {
                DnldSurfaces(toDnldSurfaceElems);
            }
            #endregion

            #region 刷新元素和类目列表的关联
            RefreshRelation();
            #endregion
        }

        /// <summary>
        /// 初始化有效类目集
        /// </summary>
        /// <param name="serverCates">服务器类目集</param>
        List<ClientCategoryFile> GetLocalCates(List<CategoryFile> serverCates, bool sumNeedFace = false)
        {
            List<ClientCategoryFile> cates = new List<ClientCategoryFile>();
            foreach (var serverCate in serverCates)
            {
                // Non-end categories are always kept; end categories are dropped only when titled
                // none, in any case. For example, an end category titled NONE is skipped, while a
                // parent titled none is kept.
                if (!serverCate.IsEndCategory || !serverCate.Title.Equals("none", StringComparison.OrdinalIgnoreCase))
                {
                    // Forward slashes from the server path are turned into backslashes before the
                    // containment check.
                    string cateAbsPath = Path.Combine(PathUtils.LocalConfigsPath, serverCate.RelativePath).Replace('/', '\\');
                    // A RelativePath that resolves outside the configs folder, for example through
                    // .. segments, is logged and skipped together with all its children.
                    if (!IsPathInside(PathUtils.LocalConfigsPath, cateAbsPath))
                    {
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "Invalid category path " + serverCate.RelativePath);
                        continue;
                    }
                    // CreateDirectory does nothing if the folder already exists.
                    Directory.CreateDirectory(cateAbsPath);
                    ClientCategoryFile clientCate = new ClientCategoryFile()
                    {
                        Id = serverCate.Id,
                        IsEndCategory = serverCate.IsEndCategory,
                        ParentId = serverCate.ParentId,
                        Title = serverCate.Title,
                        IsOldResource = serverCate.IsOldResource,
                        Childs = new List<ClientCategoryFile>(),
                        CatePath = cateAbsPath,
                        RelativePath = serverCate.RelativePath,
                        DownloadUrl = serverCate.DownloadUrl,
                        CateType = serverCate.CateType,
                    };
                    // Only new-style end categories carry a download package; old resources and
                    // inner nodes skip path and cover handling.
                    if (clientCate.IsEndCategory && !clientCate.IsOldResource)
                    {
                        #region 根据下载地址，获取元素在资源库目录里存储的相对路径
                        // For a URL ending in /pkg/fade.zip, index points just past the last slash
                        // and packName becomes fade.zip. A URL with no slash gives index 0, so the
                        // whole URL is used as the name.
                        int index = clientCate.DownloadUrl.LastIndexOf('/') + 1;
                        //获取下载包的包名
                        string packName = clientCate.DownloadUrl.Substring(index, clientCate.DownloadUrl.Length - index);
                        string libPath = Path.Combine(PathUtils.CachePath, "ElementsDirectory");
                        string elemsRoot = libPath;
                        libPath = Path.Combine(libPath, clientCate.RelativePath.Replace('/', '\\'));
                        clientCate.RelativePath = clientCate.RelativePath.Replace('/', '\\');
                        // Packages are stored under
                        // CachePath\ElementsDirectory\RelativePath\packName, separate from the
                        // configs folder.
                        clientCate.ElemStorePath = Path.Combine(libPath, packName);
                        // Both checks are needed: the first keeps RelativePath inside the elements
                        // root, and the second stops a package name such as ..\x from climbing out
                        // of its category folder.
                        if (!IsPathInside(elemsRoot, libPath) || !IsPathInside(libPath, clientCate.ElemStorePath))
                        {
                            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "Invalid element path " + clientCate.ElemStorePath);
                            // At this point the category folder has already been created, but the
                            // node is neither returned nor listed.
                            continue;
                        }
                        #endregion
                        if (clientCate.CateType == ResourceTypes.Music)//音乐资源不需要处理face
                        {//音乐不需要下载face，设置其face状态为已下载
                            // Marking music as finished keeps it out of the retry filter used in
                            // LoadLocalConfigs.
                            clientCate.SurfaceDnldState = DownloadStates.DownloadOvered;
                        }
                        else if (sumNeedFace)
                        {
                            categoriesNeedFace.Add(clientCate);
                        }
                    }
                    if (serverCate.Childs.Any())//增加层级关系
                    {
                        clientCate.Childs.AddRange(GetLocalCates(serverCate.Childs, sumNeedFace));
                    }
                    cates.Add(clientCate);
                    // The flat list receives children before their parent, because the recursive
                    // call above finishes first.
                    ClientCatesList.Add(clientCate);
                }
            }
            return cates;
        }

        /// <summary>
        /// 由树形结构创建分类的列表结构
        /// </summary>
        void CreateCatesListFromTree(List<ClientCategoryFile> cateItems)
        {
            // Visits parents before their children; a node with an empty Childs list ends the
            // recursion.
            foreach (var item in cateItems)
            {
                ClientCatesList.Add(item);
                if (item.Childs.Any())
                {
                    CreateCatesListFromTree(item.Childs);
                }
            }
        }

        /// <summary>
        /// 由服务器类目生成本地缺少的类目，返回需要加入本地列表的类目
        /// </summary>
        /// <param name="serverCates">服务器类目</param>
        /// <param name="catesNeedFace">需要下载face元素的类目</param>
        /// <returns></returns>
        List<ClientCategoryFile> GetLocalElems(List<CategoryFile> serverCates, ref List<ClientCategoryFile> catesNeedFace)
        {
            List<ClientCategoryFile> cates = new List<ClientCategoryFile>();
            foreach (var serverCate in serverCates)
            {
                // Any category titled none is skipped here, whether or not it is an end category.
                if (!serverCate.Title.Equals("none", StringComparison.OrdinalIgnoreCase))
                {
                    #region 初始化类目列表
                    ClientCategoryFile clientCate = new ClientCategoryFile()
                    {
                        DisplayOrder = serverCate.DisplayOrder,
                        DownloadUrl = serverCate.DownloadUrl,
                        Id = serverCate.Id,
                        IsDownloaded = false,
                        ParentId = serverCate.ParentId,
                        Title = serverCate.Title,
                        IsOldResource = serverCate.IsOldResource,
                        RelativePath = serverCate.RelativePath,
                        CateType=serverCate.CateType
                    };
                    #endregion

                    if (!clientCate.IsOldResource)
                    {
                        // The parent is looked up by ParentId in the flat list built earlier.
                        var parentCate = ClientCatesList.FirstOrDefault(it => it.Id == clientCate.ParentId);
                        #region 根据下载地址，获取元素在资源库目录里存储的相对路径
                        int index = clientCate.DownloadUrl.LastIndexOf('/') + 1;
                        //获取下载包的包名
                        string packName = clientCate.DownloadUrl.Substring(index, clientCate.DownloadUrl.Length - index);
                        string libPath = Path.Combine(PathUtils.CachePath, "ElementsDirectory");
                        string elemsRoot = libPath;
                        // The package goes under the parent's folder, so the entry's own server
                        // RelativePath is not used.
                        libPath = Path.Combine(libPath, parentCate.RelativePath.Replace('/', '\\'));//资源目录存储根目录+相对路径
                        
                        clientCate.RelativePath = parentCate.RelativePath.Replace('/', '\\');
        
                        clientCate.ElemStorePath = Path.Combine(libPath, packName);//用于存放下载包的目录路径
                        // The same two containment checks as in GetLocalCates; a failing entry is
                        // logged and left out of the result.
                        if (!IsPathInside(elemsRoot, libPath) || !IsPathInside(libPath, clientCate.ElemStorePath))
                        {
                            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "Invalid element path " + clientCate.ElemStorePath);
                            continue;
                        }
                        #endregion
                        if (clientCate.CateType == ResourceTypes.Music)//音乐资源不需要处理face
                        {//音乐不需要下载face
                            clientCate.SurfaceDnldState = DownloadStates.DownloadOvered;
                        }
                        else
                        {
                            // The list arrives by ref, and each non-music entry is added to the
                            // caller's cover download batch.
                            catesNeedFace.Add(clientCate);
                        }
                    }
                    cates.Add(clientCate);
                }
            }
            return cates;
        }

        /// <summary>
        /// 刷新元素和类目列表的关联
        /// </summary>
        void RefreshRelation()
        {

        }

        /// <summary>
        /// 执行封面图的下载操作
        /// </summary>
        async void DnldSurfaces(List<ClientCategoryFile> toDnldSurfaceElems)
        {
            string pkgStorePath = Path.Combine(PathUtils.LocalConfigsPath, "SurfaceImages.gz");//封面图下载包的存储路径
            // Used as a success flag between the download task and its continuation.
            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

            try
            {
            await Task .Factory.StartNew(() =>
              {
                  // HttpDownload returns false on failure, which cancels the token.
                  if (!new Helper().HttpDownload(surfaceImagesUrl, pkgStorePath))
                  {
                      cancelTokenSource.Cancel();
                  }
              }, cancelTokenSource.Token).ContinueWith(t =>
                  {
                      // ContinueWith runs whether or not the download succeeded, so this check is
                      // what separates the success path from the failure path.
                      if (!cancelTokenSource.IsCancellationRequested)
                      {
                          #region 解压封面图缓存包
                          DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(PathUtils.LocalConfigsPath, "SurfaceImages"));
                          // The gz package is unpacked into the SurfaceImages folder, and only
                          // files at its top level are listed.
                          CompressUtl.DeCompressDirectory(pkgStorePath, dir.FullName);
                          List<FileInfo> surfaceImgs = dir.GetFiles().ToList();
                          #endregion
                          #region 遍历元素辨别多少封面图和元素匹配
                          foreach (ClientCategoryFile clientElem in toDnldSurfaceElems)
                          {
                              // The first file whose name starts with the category title, ignoring
                              // case, is taken. For example, a title of Fade matches fade_01.png.
                              var surface = surfaceImgs.FirstOrDefault(it => it.Name.StartsWith(clientElem.Title, StringComparison.OrdinalIgnoreCase));
                              if (surface != null)
                              {
                                  clientElem.SurfaceDnldState = DownloadStates.DownloadOvered;
                                  clientElem.SurfaceStorePath = surface.FullName;
                              }

                          }
                          #endregion
                          // Saves the updated cover states and paths. The write goes through
                          // writerLock because this runs on a background thread.
                          this.GenerateConfigFile(ClientCatesList, LocalCatesConfigPath);//更新本地配置
                          if (File.Exists(pkgStorePath))
                          {
                              File.Delete(pkgStorePath);
                          }
                          //把元素按类型分组，一个个来通知
                          var elemGroups = from info in toDnldSurfaceElems
                                           group info by info.CateType;

                          // Groups are split by CateType. Each group includes entries that found
                          // no image, so SurfaceElems is set even when some covers are missing.
                          foreach (var group in elemGroups)
                          {
                              SurfaceDnldOver(group.Key, group.ToList());

                          }
                      }
                  });
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, string.Format($@"StackInfo: {{0}}, ExceptionInfo: {{1}}", new StackTrace().ToString(), ex.Message));
            }
        }

        #region 工具方法
        /// <summary>
        /// 判断路径是否位于指定目录之内
        /// </summary>
        private static bool IsPathInside(string baseFolder, string path)
        {
            // Both paths are resolved with GetFullPath, their trailing separators are trimmed, and
            // exactly one separator is added back. For example, base Configs with path
            // Configs\Music gives a match, and a path equal to the base also matches. ConfigsOld\x
            // does not match because Configs\ is not its prefix. An empty argument means the
            // current directory, and any exception from path resolution returns false.
            try
            {
                string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The comparison ignores case, following Windows path rules.
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 生成配置文件
        /// </summary>
        /// <param name="configObjs">数据源</param>
        /// <param name="configFileName">配置文件名</param>
        public void GenerateConfigFile<T>(List<T> configObjs, string configFileName)
        {
            // Replaces the file in two steps, delete then create, while holding the write lock; a
            // reader between the two steps would find no file. Failures are logged and not
            // rethrown.
            try
            {
                writerLock.EnterWriteLock();//加写入锁

                #region 写入配置
                string fileBody = JsonConvert.SerializeObject(configObjs);
                // An absolute configFileName is returned unchanged by Path.Combine, so callers can
                // pass either a bare name or a full path.
                string fileAbsPath = Path.Combine(PathUtils.LocalConfigsPath, configFileName);

                if (File.Exists(fileAbsPath))
                {
                    try
                    {
                        File.Delete(fileAbsPath);
                    }
                    catch (Exception ex)
                    {
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, string.Format($@"StackInfo: {{0}}, ExceptionInfo: {{1}}", new StackTrace().ToString(), ex.Message));
                        // Returning here still runs the finally block, so the lock is released and
                        // the old file stays in place.
                        return;
                    }
                }
                using (FileStream fs = File.Create(fileAbsPath))
                {
                    Byte[] info = new UTF8Encoding(true).GetBytes(fileBody);
                    fs.Write(info, 0, info.Length);
                }
                #endregion
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Fatal, ex.Message);
            }
            finally
            {
                // The lock is taken inside the try block, so this release runs on every path after
                // it.
                writerLock.ExitWriteLock();//退出写入锁
            }
        }

        /// <summary>
        /// 通过资源类型获取分类列表
        /// </summary>
        /// <param name="rscType">资源类型</param>
        /// <returns>对应类型的分类列表</returns>
        public static List<ClientCategoryFile> GetElementsByRscType(ResourceTypes rscType)
        {
            string rscTypeStr = null;
            switch (rscType)
            {
                case ResourceTypes.Transition:
                    rscTypeStr = @"TransitionNew";
                    break;
                case ResourceTypes.Effect:
                    rscTypeStr = @"EffectNew";
                    break;
                case ResourceTypes.Text:
                    rscTypeStr = @"Text";
                    break;
                case ResourceTypes.PanAndZoom:
                    rscTypeStr = @"PanAndZoom";
                    break;
                case ResourceTypes.Music:
                    rscTypeStr = @"Music";
                    break;
                case ResourceTypes.TP:
                    rscTypeStr = @"TP";
                    break;
            }
            if (string.IsNullOrEmpty(rscTypeStr))
            {
                return new List<ClientCategoryFile>();
            }
            // The first category with a matching title in the flat list is used, so a duplicate
            // title elsewhere in the tree could be picked instead.
            var tempCates = ClientCatesList.FirstOrDefault(it => it.Title.Equals(rscTypeStr, StringComparison.OrdinalIgnoreCase));
            if (tempCates != null)
            {
                //X版模板层级为Template->重要(此处为3级按钮),非模板层级直接从模块获取3级按钮
                if (rscType != ResourceTypes.TP)
                {
                    //先访问Template主类
                    var tempTemplate = ClientCatesList.FirstOrDefault(it => it.Title.Equals("Templates", StringComparison.OrdinalIgnoreCase));
                    //HC版下是比较3级按钮，X版时为比较2级按钮
                    if (tempTemplate != null && tempCates.ParentId == tempTemplate.Id)
                    {
                        return GetEndCates(tempCates);
                    }
                    else
                    {
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "Can't find the resource category " + rscTypeStr);
                        return new List<ClientCategoryFile>();
                    }
                }
                else
                {
                    // A TP root is used wherever it sits in the tree.
                    return GetEndCates(tempCates);
                }
            }
            else
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "Can't find the resource category " + rscTypeStr);

                return new List<ClientCategoryFile>();
            }
        }

        /// <summary>
        /// 递归获得末级类目集
        /// </summary>
        static List<ClientCategoryFile> GetEndCates(ClientCategoryFile prntCate)
        {
            List<ClientCategoryFile> cates = new List<ClientCategoryFile>();
            foreach (var cate in prntCate.Childs)
            {
                if (cate.IsEndCategory)
                {
                    cates.Add(cate);
                }
                else if (cate.Childs.Any())
                {
                    cates.AddRange(GetEndCates(cate));
                }
            }
            return cates;
        }

        #endregion

        #region 资源元素下载通知
        /// <summary>
        /// Only these five types take part in the notification handshake. Music and any other type
        /// find no state entry, so their messages are ignored.
        /// </summary>
        void InitModuleLoadStates()
        {
            moduleLoadStates = new List<ResourceModuleLoadState>();
            #region 初始化最基本的元素模块，第一个为转场
            moduleLoadStates.Add(new ResourceModuleLoadState() { ResourceType = ResourceTypes.Transition });
            moduleLoadStates.Add(new ResourceModuleLoadState() { ResourceType = ResourceTypes.Effect });
            moduleLoadStates.Add(new ResourceModuleLoadState() { ResourceType = ResourceTypes.Text });
            moduleLoadStates.Add(new ResourceModuleLoadState() { ResourceType = ResourceTypes.PanAndZoom });
            moduleLoadStates.Add(new ResourceModuleLoadState() { ResourceType = ResourceTypes.TP });
            #endregion
        }
        List<ResourceModuleLoadState> moduleLoadStates = null;//各模块的加载状态
        /// <summary>
        /// Handles the module's own load-complete message, which is accepted only once per type;
        /// repeat messages are ignored.
        /// </summary>
        void GetElemsLoadOverNotice(ResourceTypes rscType)
        {
            var resTypeState = moduleLoadStates.FirstOrDefault(it => it.ResourceType == rscType);
            if (resTypeState != null && !resTypeState.IsModuleDataInitialized)
            {
                resTypeState.IsModuleDataInitialized = true;//已经注册过了数据，不再注册
                NoticeReloadMaterials(resTypeState);
            }
        }

        /// <summary>
        /// 执行发送封面图下载完成的逻辑
        /// </summary>
        /// <param name="rscType"></param>
        /// <param name="dnldElems"></param>
        void SurfaceDnldOver(ResourceTypes rscType, List<ClientCategoryFile> dnldElems)
        {
            // Only the first cover batch for a type is stored. A later download run for the same
            // type cannot replace it.
            var resTypeState = moduleLoadStates.FirstOrDefault(it => it.ResourceType == rscType);
            if (resTypeState != null && resTypeState.SurfaceElems == null)
            {
                resTypeState.SurfaceElems = dnldElems;
                NoticeReloadMaterials(resTypeState);
            }
        }

        /// <summary>
        /// 如果已经初始化了数据以及已经下载了封面图则发送通知给相关模块
        /// </summary>
        /// <param name="loadState"></param>
        void NoticeReloadMaterials(ResourceModuleLoadState loadState)
        {
            // Whichever of the two arrivals comes second triggers the send, because both the
            // module's data flag and a non-empty cover batch are required. If the batch came from
            // a failed download, nothing is ever sent.
            if (loadState.IsModuleDataInitialized && loadState.SurfaceElems != null && loadState.SurfaceElems.Any())
            {
                switch (loadState.ResourceType)
                {
                    // These types never have a state entry here, so these cases send nothing.
                    case ResourceTypes.Material:
                    case ResourceTypes.Unknow:
                    case ResourceTypes.LogoElement://这三种不用发消息到元素列表加载面板
                        break;
                    case ResourceTypes.Transition:
                        // Each type has its own message token, so each module panel receives only
                        // its own categories.
                        Messenger.Default.Send(loadState.SurfaceElems, MessageTokenType.ElementsReceived1);
                        break;
                    case ResourceTypes.Effect:
                        Messenger.Default.Send(loadState.SurfaceElems, MessageTokenType.ElementsReceived2);
                        break;
                    case ResourceTypes.Text:
                        Messenger.Default.Send(loadState.SurfaceElems, MessageTokenType.ElementsReceived3);
                        break;
                    case ResourceTypes.PanAndZoom:
                        Messenger.Default.Send(loadState.SurfaceElems, MessageTokenType.ElementsReceived4);
                        break;
                    case ResourceTypes.TP:
                      
                        // TP uses ElementsReceived8, not the next number in the sequence.
                        Messenger.Default.Send(loadState.SurfaceElems, MessageTokenType.ElementsReceived8);
                        break;
                }
            }
        }
        #endregion
    }
}
