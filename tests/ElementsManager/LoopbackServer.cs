using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using SelneTro.Common.WebService;
using System.Threading.Tasks;

namespace WelteTra.Tests.ElementsManager
{
    /// <summary>
    /// Serves fixed files on 127.0.0.1 with Content-Length, the way the catalogue server does, or chunked.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        public readonly string BaseUrl;
        /// <summary>Sends the files chunked, with no Content-Length.</summary>
        public bool SendChunked;

        public LoopbackServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
            // HttpWebService names its agent after the entry assembly, which the test domain has not.
            typeof(HttpWebService).GetField("_userAgent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "WelteTra.Tests");
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                byte[] body;
                if (Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body))
                {
                    if (SendChunked)
                        context.Response.SendChunked = true;
                    else
                        context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// Writes appSettings into the test domain's own config file and reloads them.
        /// </summary>
        public static void SetAppSettings(params string[] keyValues)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                config.AppSettings.Settings.Remove(keyValues[i]);
                config.AppSettings.Settings.Add(keyValues[i], keyValues[i + 1]);
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono keeps the configuration it read first: drop it so the file is read again.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
