/*
 * Computes all application and cache folder paths once, in the static constructor.
 * Install-relative paths hang off the application base directory. Cache paths hang off a fixed
 * folder under the user's LocalApplicationData. Only the root cache folder is created there; it is
 * created with an access rule for Everyone. The other folders are created by callers or by the
 * cleanup and check helpers. It also provides helpers that delete temporary, thumbnail and stale
 * XML files, and a hidden folder under CommonApplicationData used for register flag files.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SelneTro.Common.Utls
{
    public static class PathUtils
    {
        /// <summary>
        /// 配置文件中指明了cmd集合项，用以标记是否在收集cmds
        /// </summary>
        public static bool IsCollectCmds = false;

        /// <summary>
        /// Every derived cache path is computed from CachePath here. Assigning CachePath later
        /// through its public setter does not move any of the derived paths.
        /// </summary>
        static PathUtils()
        {
            AppPath = AppDomain.CurrentDomain.BaseDirectory;

            CachePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolreVio SelneTro");

            var configSetting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (IsCollectCmds)
            {
                CachePath = System.IO.Path.Combine(AppPath, "CacheFiles");
            }
            // Failures to create the cache root or set its access rule are ignored, so later file
            // operations under CachePath may fail instead.
            if (!System.IO.Directory.Exists(CachePath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(CachePath);

                    //set directory security
                    SetDirectorySecurity(CachePath);
                }
                catch (Exception ex)
                {
                }
            }
            TempFilesAppPath = System.IO.Path.Combine(AppPath, "TempFiles");
            ConfigAppPath = System.IO.Path.Combine(AppPath, "Configs");
            TplMaterialAppPath = System.IO.Path.Combine(ConfigAppPath, "TplMaterial");
            PhotoalbumAppPath = System.IO.Path.Combine(AppPath, "webvfx");
            ResCacheAppPath = System.IO.Path.Combine(AppPath, "ResCache");
            MusicAppPath = System.IO.Path.Combine(ConfigAppPath, "Templates", "Music");
            HelpVideoAppPath = System.IO.Path.Combine(ConfigAppPath, "HelpVideo");
            TextResourcePath = System.IO.Path.Combine(ConfigAppPath, "Templates", "Text", "Resource");
            ImagesAppPath = System.IO.Path.Combine(AppPath, "Images");

            TempFilesCachPath = System.IO.Path.Combine(CachePath, "TempFiles");
            TplMaterialCachPath = System.IO.Path.Combine(CachePath, "TplMaterial");
            ProjectTempCachPath = System.IO.Path.Combine(CachePath, "ProjectTemp");
            SkinCachPath = System.IO.Path.Combine(CachePath, "Skin");
            ThumbCachePath = System.IO.Path.Combine(CachePath, "ThumbCache");
            PhotoalbumCachePath = System.IO.Path.Combine(CachePath, "webvfx");
            RecentProjectsCachePath = System.IO.Path.Combine(CachePath, "RecentProjects");
            // The timeline caches are nested under ThumbCachePath, so DeleteThumbCache removes
            // them as well.
            TimeLineCachePath = System.IO.Path.Combine(ThumbCachePath, "TimeLineCache");
            AudioCachePath = System.IO.Path.Combine(TimeLineCachePath, "AudioCache");
            AudioImageCachePath = System.IO.Path.Combine(TimeLineCachePath, "AudioImageCache");
            MediaCachePath = System.IO.Path.Combine(TimeLineCachePath, "Media");
            ResCachePath = System.IO.Path.Combine(CachePath, "ResCache");
            MaterialCachePath = System.IO.Path.Combine(CachePath, "Material");
            VideoConvertCachePath = System.IO.Path.Combine(ThumbCachePath, "VideoCache");
            MusicConvertCachePath = System.IO.Path.Combine(ThumbCachePath, "MusicCache");
            LogPath = System.IO.Path.Combine(CachePath, "Logs");
            BackupPath = System.IO.Path.Combine(CachePath, "Backup");
            BackupProjPath = System.IO.Path.Combine(BackupPath, "Project");
            BackupTemplatePath = System.IO.Path.Combine(BackupPath, "Template");
            DownLoadPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

            RptFullPath = Path.Combine(LogPath, "weltetra.rpt");
            DmpFullPath = Path.Combine(LogPath, "WelteTra.DMP");


            IsFirstRunCachePath = System.IO.Path.Combine(CachePath, "IsRunning.tpl");
            UserPreferencesCachePath = System.IO.Path.Combine(CachePath, "UserPreferences.xml");

            WebBrowserExePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelneTro.WebBrowser.exe");

            LocalConfigsPath = Path.Combine(PathUtils.CachePath, @"ElementsDirectory");

            PasCheckAppPath = Path.Combine(AppPath, "PasCheck");
        }

        #region 注册文件路径

        /// <summary>
        /// Each read goes through GetSoftwareCommonDataPath, which creates the parent folder if it
        /// is missing.
        /// </summary>
        public static string PasCheckCachePath
        {
            get
            {
                return GetRegisterCommonDataPath();
            }
        }
        /// <summary>
        /// store register flag files in the PasCheck folder under the common application data directory
        /// </summary>
        /// <returns></returns>
        private static string GetRegisterCommonDataPath()
        {
            return Path.Combine(GetSoftwareCommonDataPath(), "PasCheck");
        }

        /// <summary>
        /// Check whether the files of the destination directory differ from those of the source directory.
        /// </summary>
        /// <param name="srcDirPath">Source Directory</param>
        /// <param name="desDirPath">Destination Directory</param>
        /// <returns></returns>
        private static bool CheckRegisterReleationFiles(string srcDirPath, string desDirPath)
        {
            // Starts true, so any exception while listing either directory is reported as "files
            // differ".
            bool flag = true;
            try
            {
                var srcDir = new DirectoryInfo(srcDirPath);
                var srcFiles = srcDir.GetFiles("*", SearchOption.AllDirectories);
                var desDir = new DirectoryInfo(desDirPath);
                var desFiles = desDir.GetFiles("*", SearchOption.AllDirectories).ToList();
                // .ini and .key files in the destination are left out before comparing.
                desFiles.RemoveAll(t => t.Extension.Equals(".ini") || t.Extension.Equals(".key"));
                FileCompare fileComparer = new FileCompare();
                // SequenceEqual is order-sensitive and uses FileCompare, so files match only by
                // name and length, in enumeration order. For example, source {a.dll, 100 bytes}
                // and destination {a.dll, 100 bytes; x.ini} compare equal, and the method returns
                // false.
                flag = !srcFiles.SequenceEqual(desFiles, fileComparer);
            }
            catch (Exception)
            { }

            return flag;
        }
        #endregion

        /// <summary>
        /// 获取本机数据存放路径
        /// </summary>
        /// <returns></returns>
        private static string GetSoftwareCommonDataPath()
        {
            // Creating the directory is not guarded, so a failure here propagates to the caller.
            // The later security and attribute steps swallow their own failures.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "tool.agent.re.ch.ck.bin");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                //set directory security
                SetDirectorySecurity(path);
                try
                {
                    var dirInfo = new DirectoryInfo(path);
                    // Assigning Hidden replaces the folder's attribute set instead of adding to
                    // it.
                    dirInfo.Attributes = FileAttributes.Hidden;
                }
                catch (Exception)
                {
                }
            }
            return path;
        }

        public static string AppPath { get; private set; }
        public static string TplMaterialAppPath { get; private set; }
        public static string TempFilesAppPath { get; private set; }
        public static string PhotoalbumAppPath { get; private set; }
        public static string ResCacheAppPath { get; private set; }
        public static string ConfigAppPath { get; private set; }
        public static string MusicAppPath { get; private set; }
        public static string HelpVideoAppPath { get; private set; }
        public static string ImagesAppPath { get; private set; }

        public static string PasCheckAppPath { get; private set; }
        public static string UseExportNumFilePath
        {
            get
            {
                // Like PasCheckCachePath, this creates the shared data folder on first use.
                return Path.Combine(GetSoftwareCommonDataPath(), "cache.mm.use.lmt");
            }
        }

        public static string LogPath { get; private set; }
        public static string BackupPath { get; private set; }
        public static string BackupProjPath { get; private set; }
        public static string BackupTemplatePath { get; private set; }

        /// <summary>
        /// cache路径 某些资料保存的位置
        /// </summary>
        public static string CachePath { get; set; }
        public static string TplMaterialCachPath { get; private set; }
        public static string TempFilesCachPath { get; private set; }
        public static string ProjectTempCachPath { get; private set; }
        public static string SkinCachPath { get; private set; }
        public static string ThumbCachePath { get; private set; }
        public static string TimeLineCachePath { get; private set; }

        public static string AudioCachePath { get; private set; }
        public static string AudioImageCachePath { get; private set; }
        public static string MediaCachePath { get; private set; }
        public static string PhotoalbumCachePath { get; private set; }
        public static string RecentProjectsCachePath { get; private set; }
        public static string ResCachePath { get; private set; }
        public static string MaterialCachePath { get; private set; }
        public static string VideoConvertCachePath { get; private set; }
        public static string MusicConvertCachePath { get; private set; }
        public static string IsFirstRunCachePath { get; private set; }

        public static string UserPreferencesCachePath { get; private set; }
        /// <summary>
        /// 本地文字素材路径
        /// </summary>
        public static string TextResourcePath { get; private set; }

        public static string WebBrowserExePath { get; private set; }
        public static string LocalConfigsPath { get; private set; }

        public static string DownLoadPath { get; private set; }

        //dump file
        public static string RptFullPath { get; private set; }
        public static string DmpFullPath { get; private set; }

        /// <summary>
        /// Set directory security.
        /// </summary>
        /// <param name="dirPath"></param>
        private static void SetDirectorySecurity(string dirPath)
        {
            //set directory security
            DirectoryInfo currCachDirInfo = new DirectoryInfo(dirPath);
            // Adds an inheritable FullControl allow rule for "Everyone" on the directory, its
            // subfolders and its files. Failures are only written to the console.
            if (currCachDirInfo.Exists)
            {
                try
                {
                    DirectorySecurity fileSecurity = currCachDirInfo.GetAccessControl(AccessControlSections.All);
                    InheritanceFlags inheritanceFlags = InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit;
                    FileSystemAccessRule porfileAccessRule = new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, inheritanceFlags, PropagationFlags.None, AccessControlType.Allow);
                    bool isModify = false;
                    fileSecurity.ModifyAccessRule(AccessControlModification.Add, porfileAccessRule, out isModify);
                    currCachDirInfo.SetAccessControl(fileSecurity);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("set " + dirPath + " security fail." + ex.Message);
                }
            }
        }


        /// <summary>
        /// 清空应用程序下的临时文件
        /// </summary>
        public static void DeleteAppPathFiles(Func<string, bool> filter)
        {
            // A null filter deletes nothing. Only files directly in AppPath are checked, not
            // subfolders.
            if (filter == null)
                return;
            var subPaths = Directory.GetFiles(AppPath);
            try
            {
                // The try block wraps the whole loop, so the first failed delete stops all
                // remaining deletes.
                foreach (var path in subPaths)
                {
                    if (filter(path))
                    {
                        File.Delete(path);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 清空缩略图
        /// </summary>
        public static void DeleteThumbCache()
        {
            try
            {
                // Deletes the whole thumbnail tree recursively, including the timeline, audio,
                // media, video and music caches. A missing folder or a locked file is ignored.
                Directory.Delete(ThumbCachePath, true);
                Console.WriteLine(">> Delete ThumbCache Success");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 清空时间线缩略
        /// </summary>
        public static void DeleteTimelineCache()
        {
            try
            {
                Directory.Delete(TimeLineCachePath, true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 删除Temp files 文件  去除Apply图片的文件及以mmp结尾的文件
        /// </summary>
        public static void DeleteTempFilesHtml()
        {
            // GetFiles throws if TempFilesCachPath does not exist. Files are checked only at the
            // top level.
            var files = Directory.GetFiles(TempFilesCachPath);
            if (files != null && files.Length != 0)
            {
                foreach (var file in files)
                {
                    try
                    {
                        var extendstion = Path.GetExtension(file);
                        // Files are kept if they have no extension, have a .mmp extension in any
                        // case, or end with "htmlediter.html". Each delete failure is ignored on
                        // its own.
                        if ((!string.IsNullOrEmpty(extendstion) && extendstion.ToUpper() != ".MMP") && (!file.EndsWith("htmlediter.html")))
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                Console.WriteLine(">> Delete TempFiles Success");
            }
        }

        /// <summary>
        /// Deletes top-level XML files in CachePath whose last write was more than one day ago. The
        /// user preferences file is always kept.
        /// </summary>
        public static void DeleteTempXmlFile()
        {
            var xmlFiles = Directory.GetFiles(CachePath, "*.xml", SearchOption.TopDirectoryOnly);
            if (xmlFiles != null)
            {
                DateTime dtNow = DateTime.UtcNow;
                TimeSpan tsAllowedDifference = TimeSpan.FromDays(1.0);
                try
                {
                    foreach (var xmlFile in xmlFiles)
                    {
                        FileInfo fi = new System.IO.FileInfo(xmlFile);
                        DateTime writeTime = fi.LastWriteTimeUtc;
                        // Both times are UTC. For example, a file last written 30 hours ago
                        // exceeds the one-day limit and is deleted. The preferences file is
                        // matched by full path, ignoring case.
                        if (dtNow - writeTime > tsAllowedDifference
                            && !string.Equals(fi.FullName, Path.GetFullPath(UserPreferencesCachePath), StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                fi.Delete();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 查看文件夹的读写权限
        /// </summary>
        /// <param name="dir">文件夹路径</param>
        /// <returns></returns>
        public static bool CheckDirectoryPermissions(string dir, out Exception exception)
        {
            // Checks writability by creating and deleting a probe file. The directory is created
            // first if it is missing, so calling this can leave a new empty folder behind.
            exception = null;
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                var path = Path.Combine(dir, "mmm_permissions_check.txt");
                File.Create(path).Dispose();
                File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, whether creating the folder, creating the file or deleting it, is
                // returned through the out parameter with false.
                exception = ex;
                return false;
            }
        }
    }


    /// <summary>
    /// Treats two files as equal when both their name and length match; the contents are not
    /// compared.
    /// </summary>
    public class FileCompare : IEqualityComparer<FileInfo>
    {
        public FileCompare() { }

        public bool Equals(FileInfo f1, FileInfo f2)
        {
            return (f1.Name == f2.Name && f1.Length == f2.Length);
        }

        public int GetHashCode(FileInfo fi)
        {
            // The hash uses the same name and length as Equals, so equal files always hash alike.
            string s = $"{fi.Name}{fi.Length}";
            return s.GetHashCode();
        }
    }
}
