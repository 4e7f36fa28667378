/*
 * Fetches text from a URL or a local file as UTF-8, and downloads a URL's body to a path, logging
 * failures through the shared logger singleton. GetOnlineConfig returns null and HttpDownload
 * returns false on any error, while ReadFile lets its exceptions reach the caller. HttpDownload
 * streams the body in 1 KB chunks into a temporary file, reports percentage progress to an
 * optional IDownload, then passes the finished file to FileSystem.ReNameFile.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using System.IO;
using System.Net;
using System.Text;

 namespace SelneTro.ElementsManager
{
    /// <summary>
    /// The two readers are static, but HttpDownload is an instance method and needs a Helper
    /// object.
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// 读入在线配置文件信息
        /// </summary>
        public static string GetOnlineConfig(string url)
        {
            var request = WebRequest.Create(url);
            request.Method = "GET";
            // The 5000 ms limit applies to waiting for the response.
            request.Timeout = 5000;//5秒超时
            string str = null;
            try
            {
                using (var wr = request.GetResponse())
                {
                    var stream = wr.GetResponseStream();
                    // With no response stream, str stays null, so the caller gets the same null as
                    // on failure.
                    if (stream != null)
                    {
                        str = new StreamReader(stream, Encoding.GetEncoding("utf-8")).ReadToEnd();
                    }
                }
                return str;
            }
            catch (System.Exception e)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, e.StackTrace, e);
                return null;
            }
        }

        /// <summary>
        /// 读取本地文件
        /// </summary>
        public static string ReadFile(string filePath)
        {
            using (FileStream fsRead = File.OpenRead(filePath))
            {
                // The whole file is taken into one buffer sized to its length and decoded as
                // UTF-8.
                int fsLen = (int)fsRead.Length;
                byte[] heByte = new byte[fsLen];
                fsRead.Read(heByte, 0, heByte.Length);
                return Encoding.UTF8.GetString(heByte, 0, fsLen);
            }
        }

        /// <summary>
        /// 下载文件到指定路径
        /// </summary>
        public bool HttpDownload(string url, string path, IDownload baseMaterial = null)
        {
            string tempPath = Path.GetDirectoryName(path);
            Directory.CreateDirectory(tempPath); //创建临时文件目录  
            // The download goes to a temporary file beside the target, which replaces the target
            // only once the download is whole; a failed download leaves an existing file as it was.
            string tempFile = tempPath + @"\" + Path.GetFileName(path) + ".tmp"; //临时文件  
            // A temporary file left by an earlier failed attempt is removed first, because the
            // stream below opens in Append mode and would otherwise add to old bytes.
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
            FileStream fs = null;
            HttpWebResponse response = null;
            Stream stream = null;
            try
            {
                fs = new FileStream(tempFile, System.IO.FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Timeout = 5000;//5秒超时
                response = request.GetResponse() as HttpWebResponse;
                stream = response.GetResponseStream();
                
                int totalBytes = (int)response.ContentLength; 
                int downloadedBytes = 0;
                byte[] bytes = new byte[1024];
                int size = stream.Read(bytes, 0, bytes.Length);
                while (size > 0)
                {
                    fs.Write(bytes, 0, size);
                    // Bytes are counted only when a progress target is given.
                    if (baseMaterial != null)
                    {
                        downloadedBytes += size;
                        // For example, 3072 of 4096 bytes gives 75; the shown value stays at or
                        // below 99 even after every byte has arrived.
                        var present = (int)(((double)downloadedBytes / (double)totalBytes) * 100);
                        baseMaterial.DnldProgress = present >= 99 ? 99 : present;
                    }
                    size = stream.Read(bytes, 0, bytes.Length);
                }
                // Both streams are closed before the rename, so the temporary file is no longer
                // held open while it is renamed.
                fs.Close();
                stream.Close();
                FileSystem.ReNameFile(tempFile, path, null);

                return true;
            }
            catch (System.Exception ex)
            {
                // Any failure, a timeout included, is logged and reported as false; a leftover
                // temporary file is deleted on the next call.
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
                return false;
            }
            finally
            {
                if (fs != null) fs.Close();
                if (stream != null) stream.Close();
                if (response != null) response.Close();
            }
        }
    }
}
