/*
 * Reads recent-project records from the .projconfig files kept under the recent projects cache
 * folder. ExistRecentProject collects those file paths, and GetTopN sorts them newest first by
 * last write time, deserializes up to topN of them with the XML serializer and returns the ones
 * that pass their own usability check, one per save path.
 */
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
namespace SelneTro.Bll.Repostories
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Common.Base;
    using Common.Factory;
    using Common.Model;
    using Models.Model.ProjectManagementModel;
    using Newtonsoft.Json;

    public class RecentProjectRepository
    {
        [Obsolete("已废弃，若存在1000个工程文件，则存在内存效率问题")]
        public static List<RecentProjectModel> GetAll()
        {
            return null;
        }

        /// <summary>
        /// Searches the cache folder and all its subfolders, and returns null both when the folder
        /// is missing and when it holds no matching file, so callers never receive an empty array.
        /// </summary>
        public static string[] ExistRecentProject()
        {
            //所有文件路径
            string cachePath = PathUtils.RecentProjectsCachePath;
            //存在判断
            if (!Directory.Exists(cachePath))
                return null;
            var files = Directory.GetFiles(cachePath, "*.projconfig", SearchOption.AllDirectories);
            //文件数量判断
            if (files == null || files.Length == 0)
                return null;
            return files;
        }

        /// <summary>
        /// 获取最新工程列表
        /// </summary>
        /// <param name="topN"></param>
        /// <returns></returns>
        public static List<RecentProjectModel> GetTopN(int topN)
        {
            // No config files at all gives null, while files that yield no usable project give an
            // empty list.
            var files = ExistRecentProject();
            if (files == null)
            {
                return null;
            }
            // 用来存储所有文件信息
            List<FileInfo> listFiles = new List<FileInfo>(files.Length);
            foreach (string file in files)
            {
                // Paths for which FileSystem.GetFileInfo returns null are dropped before sorting.
                var fInfo = FileSystem.GetFileInfo(file);
                if (fInfo != null)
                    listFiles.Add(fInfo);
            }

            var ofiles = listFiles.OrderByDescending(n => n.LastWriteTimeUtc);
            // The cut to topN happens before deserializing and filtering, so the result can be
            // shorter than topN. With topN 5 and two of the five newest files unreadable or
            // unusable, three projects come back even if older valid files exist. A topN of zero
            // or less gives an empty list.
            var filesToValidate = ofiles.Take(topN);//筛选这么多个

            List<RecentProjectModel> result = new List<RecentProjectModel>(filesToValidate.Count());
            ISerializer serilizer = SerializerFactory.GetSerilizer(SerializerProviderType.XML);
            foreach (FileInfo file in filesToValidate)
            {
                RecentProjectModel recent = serilizer.DeSerialize<RecentProjectModel>(file.FullName);
                if (recent == null)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(Common.Log4Net.LogType.Error
                        , "Deserialization failed,File:" + file.FullName);
                }
                else
                {
                    //初始化一些可变值
                    recent.VerifyCanUse();
                    recent.InitProjectTime();
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, string.Format("read rectent project name[{0}] project file[{1}] can use[{2}]", recent.Name, recent.SavePath, recent.CanUse));
                    //加载可用工程文件
                    if (recent.CanUse && !result.Exists(t => t.SavePath == recent.SavePath))
                    {
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, "add rectent project name[" + recent.Name + "] project file[" + recent.SavePath + "]");
                        result.Add(recent);
                    }
                }
            }
            return result;
        }

        public static void Delete(RecentProjectModel model)
        {

        }

        public static void Add(RecentProjectModel model)
        {

        }
    }
}
