/*
 * Opens a feedback page with the system's default handler, then packs log directories into an
 * archive in the background and uploads it over FTP. Feedback builds a unique archive name, tags
 * the page address with it, and starts the page. It then runs compression on a worker task whose
 * continuation calls StartUploadFile. The FTP and sign properties can only be set from outside and
 * are read when the name is built and when the upload runs, so they should be set before Feedback
 * is called.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;

namespace SelneTro.Feedback
{
    /// <summary>
    /// 反馈
    /// </summary>
    public class FeedbackManage
    {
        private string feedbackUrl;
        /// <summary>
        /// Ftp 服务器地址
        /// </summary>
        public string FtpUrl
        {
            private get;set;
        }
        /// <summary>
        /// Ftp 用户名
        /// </summary>
        public string FtpUser
        {
            private get ;set;
        }
        /// <summary>
        /// Ftp 密码
        /// </summary>
        public string FtpPwd
        {
            private get;set;
        }
        /// <summary>
        /// 软件标记
        /// </summary>
        public string SoftwareSign
        {
            private get ;set;
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="feedbackUrl">反馈地址</param>
        public FeedbackManage(string feedbackUrl)
        {
            this.feedbackUrl = feedbackUrl;
         }
        /// <summary>
        /// 执行反馈
        /// </summary>
        /// <param name="cacheDir">临时存储目录</param>
        /// <param name="recordDirs">要压缩的目录集合</param>
        public void Feedback(string cacheDir, params string[] recordDirs)
        {
            var feedback_url = feedbackUrl;
            
            var gzipZipDir = Path.Combine(cacheDir, "gzipcompress");
            if(!Directory.Exists(gzipZipDir))
            {
                Directory.CreateDirectory(gzipZipDir);
            }
            var gzipFileName = GetGZipFileName();
            var savedGzipFilePath = Path.Combine(gzipZipDir, gzipFileName);
            if(!string.IsNullOrEmpty(gzipFileName))
            {
                var attachPassStart = "?";
                // The address takes the archive name as a query value, appended with '&' when it
                // already holds '?', otherwise opening the query with '?'.
                if (feedbackUrl.Contains(attachPassStart))
                {
                    attachPassStart = "&";
                }
                // attachid carries the archive name without its .gz extension, e.g.
                // guid-[time]-[signfd].
                feedback_url = feedbackUrl + attachPassStart + "attachid=" + Path.GetFileNameWithoutExtension(gzipFileName);
            }
            // The page is started before compression begins, so it does not wait for the archive.
            Process.Start(feedback_url);
            //压缩
            Task.Run(() =>
            {
                Compress(savedGzipFilePath, recordDirs);
                return savedGzipFilePath;
            }).ContinueWith((t) =>
            {
                // Compress catches its own exceptions, so the task ends with the path. Only an
                // archive still on disk, which RunCompress keeps only if it is non-empty, is
                // uploaded.
                if (t.IsCompleted && File.Exists(t.Result))
                {
                    StartUploadFile(t.Result);
                }
            });
           
        }

        private string GetGZipFileName()
        {
            var post_sign= "";
            if (!string.IsNullOrEmpty(SoftwareSign))
            {
                post_sign = SoftwareSign ?? "";
            }
            var zip_datetime= DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
            var guid = Guid.NewGuid().ToString("N");
            // The name is a 32-hex-digit GUID, the UTC time to milliseconds, then the sign
            // followed by fd; an empty sign gives [fd].
            return guid + "-[" + zip_datetime + "]-[" + post_sign + "fd].gz";
        }

        private void Compress(string zipFilePath,params string[] dirs)
        {
            var compress = new FeedbackCompress();
            try
            {
                compress.Compress(zipFilePath, dirs);
            }
            catch(Exception e)
            {
                Trace.WriteLine(e);
            }
        
        }

        private  void StartUploadFile(string filePath)
        {
            // Upload is skipped when any FTP setting is empty, which leaves the archive in the
            // cache folder.
            if (string.IsNullOrEmpty(FtpUrl) || string.IsNullOrEmpty(FtpUser) || string.IsNullOrEmpty(FtpPwd))
            {
                return;
            }
            try
            {
                var feedUpload = new FeedbackUpload(FtpUrl, FtpUser, FtpPwd);
                feedUpload.UploadFile(filePath);
                // The local archive is deleted only after the upload returns without an exception.
                File.Delete(filePath);
            }
            catch(Exception e)
            {
                Trace.WriteLine(e);
            }
        }
        
    }
}
