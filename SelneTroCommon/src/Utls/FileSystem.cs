using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using System;
using System.IO;

namespace SelneTro.Common.Utls
{
    public static class FileSystem
    {
        /// <summary>
        /// Moves src to dst, replacing a file already there; a failure is logged and thrown on.
        /// </summary>
        public static void ReNameFile(string src, string dst, ILog logger)
        {
            try
            {
                if (File.Exists(dst))
                    File.Delete(dst);
                File.Move(src, dst);
            }
            catch (Exception ex)
            {
                logger?.Log(LogType.Error, string.Format("ReNameFile {0} -> {1} fail:{2}", src, dst, ex.Message), ex);
                throw;
            }
        }

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public static FileInfo GetFileInfo(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return null;
            return new FileInfo(filePath);
        }

        /// <summary>
        /// Copies the folder tree of src into dst, overwriting files of the same name.
        /// </summary>
        public static void CopyFolder(string src, string dst)
        {
            if (!Directory.Exists(src))
                return;
            Directory.CreateDirectory(dst);
            foreach (string file in Directory.GetFiles(src))
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(src))
                CopyFolder(dir, Path.Combine(dst, Path.GetFileName(dir)));
        }
    }
}
