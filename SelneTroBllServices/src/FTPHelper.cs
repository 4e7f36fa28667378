/*
 * Uploads one local file to an FTP server whose base address, user name and password come from the
 * FtpAddress, FtpUser and FtpPwd app settings. UpFile builds the target URI from the base address
 * and the file name. It streams the file into the request in fixed-size chunks and reports success
 * as a bool. Upload failures are logged through the shared SolreVioLoger instance.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using System;
using System.Net;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Uploads one local file to the FTP server named by the FtpAddress setting, with the credentials
    /// of the FtpUser and FtpPwd settings.
    /// </summary>
    public class FTPHelper
    {
        FTPUtl desHelper = null;
        /// <summary>
        /// Ftp地址 (appSetting "FtpAddress", e.g. ftp://127.0.0.1:21/)
        /// </summary>
        private string FTPAddress = System.Configuration.ConfigurationManager.AppSettings["FtpAddress"];
        /// <summary>
        /// Ftp用户名
        /// </summary>
        private string FTPUsername = System.Configuration.ConfigurationManager.AppSettings["FtpUser"];
        /// <summary>
        /// Ftp用户密码
        /// </summary>
        private string FTPPwd = System.Configuration.ConfigurationManager.AppSettings["FtpPwd"];

        public FTPHelper()
        {
            
        }

        /// <summary>
        /// 上传文件到ftp
        /// </summary>
        /// <param name="LocalPath">文件本地路径</param>
        /// <param name="FileName">文件名字</param>
        public bool UpFile(string LocalPath, string FileName)
        {
            // A missing local file returns false without logging, so the result alone does not
            // tell it apart from a failed transfer.
            if (System.IO.File.Exists(LocalPath))//是否存在本地文件
            {
                //读本地文件流
                System.IO.FileInfo f = new System.IO.FileInfo(LocalPath);
                //ftp上传路径，名字
                FtpWebRequest fwr = (FtpWebRequest)WebRequest.Create(new Uri(FTPAddress + FileName));
                fwr.UseBinary = true;
                fwr.Credentials = new NetworkCredential(FTPUsername, FTPPwd);
                // With KeepAlive off, the control connection closes after this one request.
                fwr.KeepAlive = false;
                fwr.Method = WebRequestMethods.Ftp.UploadFile;

                // ContentLength is the file size in bytes, taken before the stream is opened.
                fwr.ContentLength = f.Length;
                int buffLength = 2048;
                byte[] buff = new byte[buffLength];
                int contentLen;
                //打开一个文件流 (System.IO.FileStream) 去读上传的文件
                System.IO.FileStream fs = f.OpenRead();
                // strm stays null until GetRequestStream succeeds, and the null check in the catch
                // depends on that.
                System.IO.Stream strm = null;
                // Exceptions thrown before this try, such as from WebRequest.Create or OpenRead,
                // are not caught here and reach the caller.
                try
                {
                    //把上传的文件写入流
                    strm = fwr.GetRequestStream();
                    // The file is copied in 2048-byte chunks. A 5000-byte file goes as writes of
                    // 2048, 2048 and 904 bytes, and the fourth Read returns 0, which ends the
                    // loop.
                    contentLen = fs.Read(buff, 0, buffLength);
                    //通过每次读取固定长度byte[] 写入strm，循环写入，直到结束
                    while (contentLen != 0)
                    {
                        strm.Write(buff, 0, contentLen);
                        contentLen = fs.Read(buff, 0, buffLength);
                    }
                    //关流
                    strm.Close();
                    fs.Close();
                    buff=null;
                    return true;
                }
                catch (Exception ex)
                {
                    // A failure while getting the request stream or copying is logged with the
                    // full exception text. Any opened streams are then closed and the method
                    // returns false.
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, "User data file upload failed:" + ex.ToString());
                    if (strm != null)
                    {
                        strm.Close();
                    }
                    fs.Close();
                    buff=null;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        private static readonly object locker = new object();
    }
}
