/*
 * Gathers log directories into one temporary folder and packs that folder into an archive.
 * Compress derives the temporary folder from the archive path, CopyLogToZip copies each existing
 * source directory into it through the recursive CopyDir, and RunCompress packs the folder with
 * CompressUtl, keeps the archive only if it is non-empty, and then removes the temporary folder.
 * Copy failures are logged or printed rather than thrown, so packing runs on whatever was copied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SelneTro.Common.Utls;
using System.Diagnostics;

namespace SelneTro.Feedback
{
    /// <summary>
    /// 压缩日志
    /// </summary>
    public class FeedbackCompress
    {
        public FeedbackCompress()
        {
        }
        /// <summary>
        /// 压缩指定目录
        /// </summary>
        /// <param name="zipFilePath">压缩文件存储目录</param>
        /// <param name="dirs">要压缩的目录集合</param>
        public void Compress(string zipFilePath,params string[] dirs)
        {
            // Only a missing source list or an empty archive path is rejected, and both checks
            // throw before any file work.
            if(dirs==null || dirs.Length==0)
            {
                throw new ArgumentNullException("compress directory is empty");
            }
            if(string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("feedback zip path is empty");
            }
            // The temporary folder sits beside the archive and takes the archive's name without
            // its extension: for C:\cache\gz\abc.gz it is C:\cache\gz\abc.
            var zipFileDir = Path.GetDirectoryName(zipFilePath);
            var zipName = Path.GetFileNameWithoutExtension(zipFilePath);
            var tmpLogDir = Path.Combine(zipFileDir, zipName);
            // A copy failure is only traced, so compression still runs on a partial or absent
            // folder.
            try
            {
                CopyLogToZip(dirs.ToList(), tmpLogDir);
            }
            catch(Exception e)
            {
                Trace.WriteLine(e);
            }
            RunCompress(tmpLogDir, zipFilePath);
        }
        private void CopyLogToZip(List<string> logDirs,string targetPath)
        {
            // Every existing directory is copied into the same target, so files with equal
            // relative paths from later directories overwrite earlier ones; missing directories
            // are skipped silently.
            foreach (var logDir in logDirs)
            {
                var srcDir = new DirectoryInfo(logDir);
                if (!srcDir.Exists) continue;
                CopyDir(logDir, targetPath);
            }
        }
        private void CopyDir(string srcPath, string aimPath)
        {
            // An exception at this level ends the loop for this level only and writes a console
            // message, while the caller's loop goes on.
            try
            {
                // 检查目标目录是否以目录分割字符结束如果不是则添加
                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    aimPath += Path.DirectorySeparatorChar;
                }
                // 判断目标目录是否存在如果不存在则新建
                if (!Directory.Exists(aimPath))
                {
                    Directory.CreateDirectory(aimPath);
                }
                // 得到源目录的文件列表，该里面是包含文件以及目录路径的一个数组
                var fileList = Directory.GetFileSystemEntries(srcPath);
                // 遍历所有的文件和目录
                foreach (string file in fileList)
                {
                    // 先当作目录处理如果存在这个目录就递归Copy该目录下面的文件
                    if (Directory.Exists(file))
                    {
                        CopyDir(file, aimPath + Path.GetFileName(file));
                    }
                    // 否则直接Copy文件
                    else
                    {
                        // Overwrite is true, so a same-named file already in the target is
                        // replaced.
                        File.Copy(file, aimPath + Path.GetFileName(file), true);
                    }
                }
            }
            catch
            {
                Console.WriteLine("无法复制!");
            }
        }
        /// <summary>
        /// 运行压缩
        /// </summary>
        /// <param name="tmpLogDir"></param>
        /// <param name="saveFileName"></param>
        /// <returns></returns>
        private string RunCompress(string tmpLogDir, string saveFileName)
        {
            var result = string.Empty;
            try
            {
                // Success is judged only by the archive file left on disk afterwards.
                CompressUtl.CompressDirectory(tmpLogDir,saveFileName);
                if (File.Exists(saveFileName))
                {
                    var fileInfo = new FileInfo(saveFileName);
                    // An empty archive is deleted, the temporary folder is kept, and the empty
                    // string is returned.
                    if (fileInfo.Length == 0)
                    {
                        try
                        {
                            fileInfo.Delete();
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(e);
                        }
                        return result;
                    }
                    //删除临时文件夹
                    DeleteDirectory(tmpLogDir);
                    // The temporary folder is removed only when a non-empty archive exists.
                    result = saveFileName;
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine(e);
            }
            return result;
        }
        /// <summary>
        /// 删除文件夹下所有文件
        /// </summary>
        /// <param name="dirPath"></param>
        private void DeleteDirectory(string dirPath)
        {
            if (Directory.Exists(dirPath))
            {
                try
                {
                    Directory.Delete(dirPath, true);
                }
                 catch(Exception e)
                {
                    Trace.WriteLine(e);
                }
            }
        }
    }
}
