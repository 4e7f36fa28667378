/*
 * Sends one local file to an FTP server in binary mode with the stored credentials, under the
 * file's own name.
 */
using System;
using System.IO;
using System.Net;

namespace SelneTro.Feedback
{
    /// <summary>
    /// Ftp上传
    /// </summary>
    public class FeedbackUpload
    {
        private string url;
        private string userName;
        private string password;
        public FeedbackUpload(string url, string user, string pwd)
        {
            this.url = url;
            this.userName = user;
            this.password = pwd;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="localFile"></param>
        public void UploadFile(string localFile)
        {
            if (string.IsNullOrEmpty(localFile))
            {
                // A missing path or file fails here, before any connection is made.
                throw new ArgumentNullException("upload feedback file path is empty");
            }
            if(!File.Exists(localFile))
            {
                throw new FileNotFoundException("upload feedback file not found");
            }
            var remoteFileName = Path.GetFileName(localFile);
            UploadFile(localFile, remoteFileName);
        }
        private void UploadFile(string filePath, string fileName)
        {
            var fileInf = new FileInfo(filePath);

            // The remote URI is the base address plus the file name, so the base must end with '/'
            // for the name to land inside that folder.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(url + fileName));
            request.UseBinary = true;
            request.Credentials = new NetworkCredential(userName, password);
            request.KeepAlive = false;
            request.Method = WebRequestMethods.Ftp.UploadFile;
            // The file size is declared as ContentLength before the request stream is opened.
            request.ContentLength = fileInf.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            int contentLen;
            using (FileStream fs = fileInf.OpenRead())
            using (Stream sm = request.GetRequestStream())
            {
                // The file is copied in 2048-byte chunks, and the loop ends when Read returns 0 at
                // end of file.
                contentLen = fs.Read(buff, 0, buffLength);
                while (contentLen != 0)
                {
                    sm.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }
            }

        }
    }
}
