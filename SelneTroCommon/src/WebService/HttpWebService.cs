/*
 * Performs HTTP GET requests off the calling thread and returns text, an object deserialized from
 * XML, or a file saved to disk. The RequestAsync methods share InitialitionResponse and turn any
 * failure into a logged null result. The download methods stream the response into a uniquely
 * named temp file in the target's folder and report progress through callbacks. They check for
 * cancellation between chunks, then rename the temp file to the target through
 * FileSystem.ReNameFile. Every request sends the same User-Agent, built once and kept in a static
 * field.
 */
namespace SelneTro.Common.WebService
{
    using Base;
    using Log4Net;
    using System;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Serialization;
    using Utls;

    public class HttpWebService : IWebService
    {
        /// <summary>
        /// Milliseconds to wait for a 100-Continue reply.
        /// </summary>
        private const int REQUEST_CONTINUETIMEOUT = 1000;
        private ILog m_logger;
        private static string _userAgent = "";

        /// <summary>
        /// These ServicePointManager settings are process-wide. They raise the per-host connection
        /// cap to 100 and stop later HTTP requests in the process from waiting for a 100-Continue
        /// reply.
        /// </summary>
        public HttpWebService(ILog in_logger)
        {
            ServicePointManager.DefaultConnectionLimit = 100;
            ServicePointManager.Expect100Continue = false;
            this.m_logger = in_logger;
        }

        /// <summary>
        /// Sends a GET that follows no redirects, uses no proxy and does not keep the connection
        /// open. timeout, in milliseconds, bounds both getting the response and each read or write.
        /// A redirect comes back as an ordinary response, while error statuses throw WebException,
        /// which the callers catch.
        /// </summary>
        private WebResponse InitialitionResponse(string address, int timeout)
        {
            HttpWebRequest request = WebRequest.CreateHttp(address);
            request.ContinueTimeout = REQUEST_CONTINUETIMEOUT;
            request.AllowAutoRedirect = false;
            request.ReadWriteTimeout = timeout;
            request.Proxy = null;
            request.Method = "GET";
            request.Timeout = timeout;
            request.KeepAlive = false;
            request.UserAgent = UserAgent;
            return request.GetResponse();
        }

        /// <summary>
        /// The format is the entry assembly's name and version, then HttpRequest/ and the OS
        /// version string in parentheses.
        /// </summary>
        private static void SetUserAgent()
        {
            if (string.IsNullOrEmpty(_userAgent))
            {
                OperatingSystem osVer = Environment.OSVersion;
                AssemblyName assemblyName = Assembly.GetEntryAssembly().GetName();
                _userAgent = $"{assemblyName.Name}/{assemblyName.Version.ToString()} HttpRequest/({osVer})";
            }
        }

        public static string UserAgent
        {
            get
            {
                if (string.IsNullOrEmpty(_userAgent))
                {
                    SetUserAgent();
                }
                return _userAgent;
            }
        }

        /// <summary>
        /// A blank address gives an already completed task with null. Otherwise the body is read as
        /// UTF-8 text on a thread-pool task, and any failure is logged and gives null.
        /// </summary>
        public Task<string> RequestAsync(string address, int timeout)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return Task.FromResult<string>(null);
            }
            return Task.Factory.StartNew(delegate {
                string str;
                try
                {
                    using (WebResponse response = this.InitialitionResponse(address, timeout))
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            return new StreamReader(stream, Encoding.GetEncoding("utf-8")).ReadToEnd();
                        }
                    }
                }
                catch (Exception exception)
                {
                    this.m_logger.Log(LogType.Error, exception.StackTrace, exception);
                    str = null;
                }
                return str;
            });
        }

        /// <summary>
        /// Follows the same pattern as RequestAsync but deserializes the body as XML into T. It
        /// returns null for a blank address, a missing stream, any failure, or a result that is not
        /// a T.
        /// </summary>
        public Task<T> RequestAsync<T>(string address, int timeout) where T: class
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return Task.FromResult<T>(null);
            }
            return Task.Factory.StartNew<T>(delegate {
                try
                {
                    using (WebResponse response = this.InitialitionResponse(address, timeout))
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            if (stream == null)
                            {
                                return default(T);
                            }
                            // DTDs are rejected and no external resources are resolved, so the
                            // document cannot pull in outside entities.
                            XmlReaderSettings settings = new XmlReaderSettings
                            {
                                DtdProcessing = DtdProcessing.Prohibit,
                                XmlResolver = null
                            };
                            using (XmlReader reader = XmlReader.Create(stream, settings))
                            {
                                return new XmlSerializer(typeof(T)).Deserialize(reader) as T;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    this.m_logger.Log(LogType.Error, exception.StackTrace, exception);
                    return default(T);
                }
            });
        }

        /// <summary>
        /// Argument checks run before the task starts and throw synchronously. A blank address or
        /// localPath throws ArgumentNullException, and a localPath without an extension throws
        /// ArgumentException. The task returns true after the rename and false on any failure.
        /// </summary>
        public Task<bool> RequestDownLoadAsync(string address, string localPath, Action<int, int> reportProgressEvent, Action<Exception> downLoadErrorEvent, CancellationTokenSource cancellationTokenSource = null, bool deleteExists = true)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException("address");
            }
            if (string.IsNullOrWhiteSpace(localPath))
            {
                throw new ArgumentNullException("localPath");
            }
            if (!Path.HasExtension(localPath))
            {
                throw new ArgumentException("localPath");
            }
            Path.GetFileName(localPath);
            // Without a caller-supplied source, nothing outside this method can cancel the
            // download.
            if (cancellationTokenSource == null)
            {
                cancellationTokenSource = new CancellationTokenSource();
            }
            string localFileName = Path.GetFileName(localPath);
            // Passing the token also lets StartNew skip the body entirely if cancellation is
            // requested before it starts.
            return Task.Factory.StartNew<bool>(delegate
            {
                string tempFile = string.Empty;
                try
                {
                    this.m_logger.Log(LogType.Info, "Start downloading:" + localFileName, null);
                    CancellationToken cancellationToken = cancellationTokenSource.Token;
                    string path = $"Temp{Guid.NewGuid()}.temp";
                    // A new GUID for each call means concurrent downloads into one folder never
                    // share a temp file.
                    tempFile = Path.Combine(Path.GetDirectoryName(localPath), path);
                    HttpWebRequest request = WebRequest.Create(address) as HttpWebRequest;
                    request.UserAgent = UserAgent;
                    HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                    using (Stream stream = request.GetResponse().GetResponseStream())
                    {
                        using (Stream fileStream = new FileStream(tempFile, FileMode.Create))
                        {
                            int contentLength = (int) response.ContentLength;
                            this.m_logger.Log(LogType.Info, $"localFileName:{localFileName},leng:{contentLength}", null);
                            double totalRead = 0.0;
                            byte[] buffer = new byte[0x1800];
                            int bytesRead = stream.Read(buffer, 0, buffer.Length);
                            while (bytesRead > 0)
                            {
                                // Cancellation is checked once per chunk, so it takes effect only
                                // between reads. The exception it throws is handled by the catch
                                // below.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    this.m_logger.Log(LogType.Info, "Cancel Download", null);
                                    cancellationToken.ThrowIfCancellationRequested();
                                }
                                fileStream.Write(buffer, 0, bytesRead);
                                bytesRead = stream.Read(buffer, 0, buffer.Length);
                                totalRead += bytesRead;
                                // Example: a contentLength of 12288 and a totalRead of 6144 give
                                // 50.
                                int percent = (int) ((totalRead / contentLength) * 100.0);
                                Action<int, int> action = reportProgressEvent;
                                if (action != null)
                                {
                                    action(contentLength, percent);
                                }
                            }
                            Action<int, int> action2 = reportProgressEvent;
                            if (action2 != null)
                            {
                                // A final 100 is always reported once the loop ends, whatever the
                                // computed percentages reached.
                                action2(contentLength, 100);
                            }
                        }
                    }
                    this.m_logger.Log(LogType.Info, "Download complete:" + localFileName, null);
                    // With deleteExists true, an existing target is removed before the temp file
                    // is renamed onto it.
                    if (deleteExists && File.Exists(localPath))
                    {
                        File.Delete(localPath);
                    }
                    // Runs only after both streams are closed, so the temp file is complete and no
                    // longer held open.
                    FileSystem.ReNameFile(tempFile, localPath, this.m_logger);
                    return true;
                }
                catch (Exception exception)
                {
                    // A cancellation deletes the temp file and does not call downLoadErrorEvent.
                    // Any other failure calls downLoadErrorEvent. Both are logged and return
                    // false.
                    if (exception is OperationCanceledException)
                    {
                        try
                        {
                            if (File.Exists(tempFile))
                            {
                                File.Delete(tempFile);
                            }
                        }
                        catch (Exception exception2)
                        {
                            this.m_logger.Log(LogType.Error, string.Concat("localPath:", localPath, ",msg:", exception2.Message, "StackTrace:", exception.StackTrace), null);
                        }
                    }
                    else
                    {
                        Action<Exception> action3 = downLoadErrorEvent;
                        if (action3 != null)
                        {
                            action3(exception);
                        }
                    }
                    this.m_logger.Log(LogType.Error, "localPath:" + localPath + ",StackTrace:" + exception.StackTrace, exception);
                    return false;
                }
            }, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Same as the overload below, with no way to cancel.
        /// </summary>
        public Task<bool> DownloadAsync(string address, string localFile, Action<int, int> progressAction, Action<Exception> errorAction)
        {
            return this.DownloadAsync(address, localFile, progressAction, errorAction, CancellationToken.None);
        }

        /// <summary>
        /// Renames the temp file to localFile only when DownloadFile reports a complete download.
        /// The finally block deletes any temp file still present. A cancellation during the body
        /// reaches errorAction as an OperationCanceledException and returns false. A token
        /// cancelled before the task starts cancels the task itself instead.
        /// </summary>
        public Task<bool> DownloadAsync(string address, string localFile, Action<int, int> progressAction, Action<Exception> errorAction, CancellationToken token)
        {
            return Task.Run(delegate {
                bool flag = false;
                this.m_logger.Log(LogType.Info, "Start downloading", null);
                string str = Path.Combine(Path.GetDirectoryName(localFile), $"Temp{Guid.NewGuid()}.temp");
                try
                {
                    flag = this.DownloadFile(address, str, progressAction, token);
                    if (flag)
                    {
                        FileSystem.ReNameFile(str, localFile, this.m_logger);
                    }
                }
                catch (Exception exception)
                {
                    Action<Exception> action = errorAction;
                    if (action != null)
                    {
                        action(exception);
                    }
                    this.m_logger.Log(LogType.Error, exception.StackTrace, exception);
                    flag = false;
                }
                finally
                {
                    if (File.Exists(str))
                    {
                        File.Delete(str);
                    }
                }
                this.m_logger.Log(LogType.Info, $"Download complete:{flag}", null);
                return flag;
            }, token);
        }

        /// <summary>
        /// Returns true when the bytes written equal ContentLength, or when the length is negative
        /// (unknown) and so cannot be checked. Request and stream errors propagate to
        /// DownloadAsync.
        /// </summary>
        private bool DownloadFile(string address, string localFile, Action<int, int> progressAction, CancellationToken token)
        {
            bool flag = false;
            HttpWebRequest request = WebRequest.CreateHttp(address);
            request.UserAgent = UserAgent;
            using (WebResponse response = request.GetResponse())
            {
                long totalByteLength = response.ContentLength;
                long downloadFileBytesLength = 0L;
                using (Stream stream = response.GetResponseStream())
                {
                    downloadFileBytesLength = this.DownloadFileByStream(stream, totalByteLength, localFile, progressAction, token);
                }
                flag = (totalByteLength < 0L) || this.ValidateDownloadComplete(totalByteLength, downloadFileBytesLength);
            }
            return flag;
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. Returns the number of bytes written.
        /// </summary>
        private long DownloadFileByStream(Stream responseStream, long totalByteLength, string localFile, Action<int, int> progressAction, CancellationToken token)
        {
            int byteLength = 0x1800;
            long num2 = 0L;
            using (FileStream stream = new FileStream(localFile, FileMode.Create))
            {
                num2 = this.ReadAndWriterStream(responseStream, stream, totalByteLength, byteLength, progressAction, token);
            }
            return num2;
        }

        /// <summary>
        /// Checks the token before each read, then writes the chunk and reports progress after
        /// every read, including the final zero-byte read that ends the loop. Example with
        /// totalByteLength 12288 and full 6144-byte reads: it reports 50, then 100, then 100 again.
        /// </summary>
        private long ReadAndWriterStream(Stream responseStream, FileStream fileStream, long totalByteLength, int byteLength, Action<int, int> progressAction, CancellationToken token)
        {
            long totalRead = 0L;
            byte[] buffer = new byte[byteLength];
            int bytesRead;
            do
            {
                token.ThrowIfCancellationRequested();
                bytesRead = responseStream.Read(buffer, 0, byteLength);
                fileStream.Write(buffer, 0, bytesRead);
                totalRead += bytesRead;
                int percent = (int) (((totalRead * 1.0) / ((double) totalByteLength)) * 100.0);
                if (progressAction != null)
                {
                    progressAction((int) totalByteLength, percent);
                }
            }
            while (bytesRead > 0);
            return totalRead;
        }

        private bool ValidateDownloadComplete(long totalBytesLength, long downloadFileBytesLength)
        {
            // Requires exact equality, so a body shorter than ContentLength, as from a dropped
            // connection, makes this false.
            return (totalBytesLength == downloadFileBytesLength);
        }
    }
}
