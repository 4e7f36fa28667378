/*
 * Logs a tracking URL and hands it to an external executable under the application's GA folder,
 * started as a hidden child process. The constructor fixes the executable path and creates a
 * WebView2 cache folder if it is missing. HideRecordAsync then passes the encoded URL and that
 * folder to the executable as two quoted arguments.
 */
using SelneTro.Common.Utls;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace SelneTro.Bll.Services
{
    public class RecordGAImpl : IRecordGA
    {
        private readonly ILog _logger;
        private readonly string _moreInfo;
        private string _gaExePath;
        private string _webViewCachePath;

        public RecordGAImpl(ILog logger)
        {
            _logger = logger;
            _gaExePath = Path.Combine(PathUtils.AppPath, "GA", "experience.exe");
            // Appended verbatim to each URL; the leading '&' works as an extra query parameter
            // only when the URL already has a query string.
            _moreInfo = "&web_tool=webview2";
            
            // 初始化WebView2缓存目录
            _webViewCachePath = Path.Combine(PathUtils.CachePath, "WebviewCache");
            
            // 确保缓存目录存在
            if (!Directory.Exists(_webViewCachePath))
            {
                Directory.CreateDirectory(_webViewCachePath);
            }
        }

        public void HideRecordAsync(string trackingUrl)
        {
            try
            {
                trackingUrl += _moreInfo;
                _logger?.Log(LogType.INFO, "GA Upload:" + trackingUrl, null);
                // Base64 keeps spaces and quotes in the URL from breaking the quoted command-line
                // argument built below.
                string param = Convert.ToBase64String(Encoding.UTF8.GetBytes(trackingUrl));
                // A missing executable ends the call silently, after the URL has already been
                // logged.
                if (!File.Exists(_gaExePath))
                {
                    return;
                }
                Process process = new Process();
                process.StartInfo.FileName = _gaExePath;
                process.StartInfo.Arguments = "\"" + param + "\" \"" + _webViewCachePath + "\"";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // The process is neither awaited nor disposed; any failure is only logged, never
                // rethrown.
                process.Start();
            }
            catch (Exception e)
            {
                _logger?.Log(LogType.ERROR, e.Message, e);
            }
        }
    }
}
