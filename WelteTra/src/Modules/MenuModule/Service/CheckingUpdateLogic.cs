/*
 * Checks for a newer version and downloads its installer, keeping the result in one shared
 * instance. IsCheckUpdate makes a blocking request to the configured address and stores the
 * server's answer in UpdateInfo. HttpDownLoadFile, which needs that answer, starts an asynchronous
 * download into the download folder. The download reports progress through ReportProcess and ends
 * by raising either FullyDownloaded, with FullyDownLoadPath set, or DownLoadError. A cancelled
 * download raises neither. CleanUp stops the download and drops the stored answer.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;

namespace WelteTra.Modules.MenuModule.Service
{
    /// <summary>
    /// Asks the update server (appSettings "update_url") for the latest version and downloads its
    /// installer into the download folder. The server answers with JSON
    /// {"LatestVersion": "x.y.z", "Description": "...", "DownloadUrl": "..."}.
    /// </summary>
    public class CheckingUpdateLogic : SingletonBase<CheckingUpdateLogic>
    {
        /// <summary>
        /// Property names match the JSON keys the server returns.
        /// </summary>
        public class UpdateInfoModel
        {
            public string LatestVersion { get; set; }
            public string Description { get; set; }
            public string DownloadUrl { get; set; }
        }

        /// <summary>
        /// The client of the download in progress; null when no download is running.
        /// </summary>
        WebClient m_client;

        private CheckingUpdateLogic()
        {
        }

        /// <summary>
        /// Receives the percentage, 0 to 100, reported by the WebClient.
        /// </summary>
        public event Action<int> ReportProcess;
        public event EventHandler FullyDownloaded;
        public event Action<Exception> DownLoadError;

        public UpdateInfoModel UpdateInfo { get; private set; }

        public string UpdateVersionDisPlayStr
        {
            get { return UpdateInfo == null ? string.Empty : "SolreVio SelneTro " + UpdateInfo.LatestVersion; }
        }

        public string UpdateDescription
        {
            get { return UpdateInfo == null ? string.Empty : UpdateInfo.Description; }
        }

        /// <summary>
        /// Set once the installer is completely downloaded.
        /// </summary>
        public string FullyDownLoadPath { get; private set; }

        /// <summary>
        /// True when the server names a version newer than this program. Without "update_url"
        /// there is nothing to ask and no update.
        /// </summary>
        public bool IsCheckUpdate()
        {
            var url = ConfigurationManager.AppSettings["update_url"];
            if (string.IsNullOrEmpty(url))
                return false;
            using (var client = new WebClient())
            {
                // Blocking call; network and JSON errors go to the caller. A body of "null" leaves
                // UpdateInfo null, and the check then returns false.
                UpdateInfo = JsonConvert.DeserializeObject<UpdateInfoModel>(client.DownloadString(url));
            }
            // If the entry assembly is missing, the current version is null and the answer is
            // false.
            return IsNewer(UpdateInfo?.LatestVersion, Assembly.GetEntryAssembly()?.GetName().Version);
        }

        public static bool IsNewer(string latest, Version current)
        {
            Version latestVersion;
            if (current == null || !Version.TryParse(latest, out latestVersion))
                return false;
            return latestVersion > current;
        }

        public void HttpDownLoadFile()
        {
            if (UpdateInfo == null || string.IsNullOrEmpty(UpdateInfo.DownloadUrl))
                throw new InvalidOperationException("No update to download.");
            // A new download first stops and drops any running one, so only one client is active
            // at a time.
            CancelDownLoad();
            Directory.CreateDirectory(PathUtils.DownLoadPath);
            // The installer keeps the file name from the URL path; a path ending in "/" gives an
            // empty name, so a fixed name is used instead.
            var fileName = Path.GetFileName(new Uri(UpdateInfo.DownloadUrl).LocalPath);
            if (string.IsNullOrEmpty(fileName))
                fileName = "SelneTroSetup.exe";
            var target = Path.Combine(PathUtils.DownLoadPath, fileName);
            // Cleared so a path from an earlier download is not reported while this one runs.
            FullyDownLoadPath = null;
            m_client = new WebClient();
            m_client.DownloadProgressChanged += (s, e) => ReportProcess?.Invoke(e.ProgressPercentage);
            // The target is captured here so the completion handler can publish the path of this
            // download.
            m_client.DownloadFileCompleted += (s, e) => OnDownloadCompleted(e, target);
            // Returns at once; the outcome arrives later in OnDownloadCompleted.
            m_client.DownloadFileAsync(new Uri(UpdateInfo.DownloadUrl), target);
        }

        void OnDownloadCompleted(AsyncCompletedEventArgs e, string target)
        {
            // A cancel raises no event and leaves FullyDownLoadPath null.
            if (e.Cancelled)
                return;
            if (e.Error != null)
            {
                // Failures are logged and then passed on with DownLoadError.
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, e.Error.Message, e.Error);
                DownLoadError?.Invoke(e.Error);
                return;
            }
            FullyDownLoadPath = target;
            FullyDownloaded?.Invoke(this, EventArgs.Empty);
        }

        public void CancelDownLoad()
        {
            if (m_client != null)
            {
                // Cancelling makes the completion handler run with Cancelled set, so it raises
                // nothing.
                m_client.CancelAsync();
                m_client.Dispose();
                m_client = null;
            }
        }

        /// <summary>
        /// Forgets the last check and stops a running download.
        /// </summary>
        public void CleanUp()
        {
            CancelDownLoad();
            UpdateInfo = null;
        }
    }
}
