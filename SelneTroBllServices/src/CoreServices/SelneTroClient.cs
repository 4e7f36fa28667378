using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Interfaces;

namespace SelneTro.Bll.CoreServices
{
    /// <summary>
    /// Client of the engine WelteTraServer: one context per engine process. OpenNew starts
    /// WelteTraServer.exe from the application folder with its port and talks to it over TCP.
    /// Each request is the engine JSON on one line; each reply is one line: "true"/"false" for a
    /// command, the play state for a play control, the value (JSON or number) for a query, and an
    /// empty line when a query has no answer. "QUIT" ends the engine.
    /// </summary>
    public class SelneTroClient : ISelneTroClient
    {
        /// <summary>Timeline editing and saving (9090).</summary>
        public static ISelneTroClient DefaultContext { get; } = new SelneTroClient();
        /// <summary>Material preview (9099).</summary>
        public static ISelneTroClient PreviewContext { get; } = new SelneTroClient();
        /// <summary>Snapshots for the cut and template views (9091).</summary>
        public static ISelneTroClient CutContext { get; } = new SelneTroClient();
        /// <summary>Template editing; nothing opens it, so its calls fail.</summary>
        public static ISelneTroClient TemplateContext { get; } = new SelneTroClient();
        /// <summary>Hardware probing at start-up (9100).</summary>
        public static ISelneTroClient ExportContext { get; } = new SelneTroClient();

        private const string ServerName = "WelteTraServer";
        private const int ConnectTimeout = 30000;
        private const int ReplyTimeout = 120000;

        private static string s_runtime;

        private readonly object m_lock = new object();
        private Process m_process;
        private TcpClient m_tcp;
        private StreamReader m_reader;
        private StreamWriter m_writer;

        /// <summary>
        /// Starts the engine on the port and connects to it; true once connected. An engine this
        /// context started before is ended first.
        /// </summary>
        public bool OpenNew(string ip, int port)
        {
            lock (m_lock)
            {
                KillProcess();
                m_process = StartServer(port);
                Stopwatch watch = Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < ConnectTimeout)
                {
                    var tcp = new TcpClient();
                    try
                    {
                        tcp.Connect(ip, port);
                        tcp.ReceiveTimeout = ReplyTimeout;
                        var encoding = new UTF8Encoding(false);
                        m_tcp = tcp;
                        m_reader = new StreamReader(tcp.GetStream(), encoding);
                        m_writer = new StreamWriter(tcp.GetStream(), encoding) { NewLine = "\n", AutoFlush = true };
                        return true;
                    }
                    catch (SocketException)
                    {
                        tcp.Close();
                        // an engine that ended cannot come up any more
                        if (m_process == null || m_process.HasExited)
                            break;
                        Thread.Sleep(100);
                    }
                }
                return false;
            }
        }

        public bool SendCommand(string command)
        {
            return IsSuccess(Request(command));
        }

        public bool PlayControl(string command)
        {
            return IsSuccess(Request(command));
        }

        public bool CreateService(string command)
        {
            return IsSuccess(Request(command));
        }

        public string GetProperty(string command)
        {
            return Request(command);
        }

        public string GetHwaccelAbility(string command)
        {
            return Request(command);
        }

        public int GetFramePos(string command)
        {
            int position;
            return int.TryParse(Request(command), out position) ? position : 0;
        }

        /// <summary>
        /// Ends the engine: asks it to quit, and kills it if it has not ended within 2 seconds.
        /// </summary>
        public void Close()
        {
            lock (m_lock)
            {
                Request("QUIT");
                Disconnect();
                if (m_process != null)
                {
                    if (!m_process.WaitForExit(2000))
                        KillProcess();
                    m_process?.Dispose();
                    m_process = null;
                }
            }
        }

        /// <summary>
        /// Closes every context (preview, cut, export and the default one).
        /// </summary>
        public void CloseAll()
        {
            foreach (ISelneTroClient context in new[] { PreviewContext, CutContext, TemplateContext, ExportContext, DefaultContext })
                context.Close();
        }

        public void KillProcess()
        {
            lock (m_lock)
            {
                Disconnect();
                if (m_process == null)
                    return;
                try
                {
                    if (!m_process.HasExited)
                        m_process.Kill();
                }
                catch (InvalidOperationException)
                {
                }
                m_process.Dispose();
                m_process = null;
            }
        }

        private static bool IsSuccess(string reply)
        {
            return !string.IsNullOrEmpty(reply) && reply != "false";
        }

        /// <summary>
        /// Sends one line and reads the reply line; null when not connected or the engine is gone.
        /// </summary>
        private string Request(string command)
        {
            if (command == null)
                return null;
            lock (m_lock)
            {
                if (m_writer == null)
                    return null;
                try
                {
                    m_writer.WriteLine(command.Replace('\r', ' ').Replace('\n', ' '));
                    return m_reader.ReadLine();
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
                {
                    Disconnect();
                    return null;
                }
            }
        }

        private void Disconnect()
        {
            m_writer = null;
            m_reader = null;
            m_tcp?.Close();
            m_tcp = null;
        }

        /// <summary>
        /// Starts WelteTraServer.exe from the application folder with the port and this process's
        /// id (the engine ends with the program); through the Mono runtime when not on Windows.
        /// </summary>
        private static Process StartServer(int port)
        {
            string exe = Path.Combine(PathUtils.AppPath, ServerName + ".exe");
            if (!File.Exists(exe))
                return null;
            string arguments = port + " " + Process.GetCurrentProcess().Id;
            var info = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new ProcessStartInfo(exe, arguments)
                : new ProcessStartInfo(MonoRuntime(), "\"" + exe + "\" " + arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WorkingDirectory = PathUtils.AppPath;
            return Process.Start(info);
        }

        /// <summary>
        /// The Mono runtime under the engine's name (a hard link in the temp folder), so the
        /// engine process is named WelteTraServer as on Windows; plain "mono" when no link can
        /// be made.
        /// </summary>
        private static string MonoRuntime()
        {
            lock (typeof(SelneTroClient))
            {
                if (s_runtime != null)
                    return s_runtime;
                s_runtime = "mono";
                try
                {
                    string mono = Process.GetCurrentProcess().MainModule.FileName;
                    string link = Path.Combine(Path.GetTempPath(), ServerName + "-runtime", ServerName);
                    Directory.CreateDirectory(Path.GetDirectoryName(link));
                    if (!File.Exists(link) || new FileInfo(link).Length != new FileInfo(mono).Length)
                    {
                        File.Delete(link);
                        Link(mono, link);
                    }
                    if (File.Exists(link))
                        s_runtime = link;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                }
                return s_runtime;
            }
        }

        [DllImport("libc", EntryPoint = "link", SetLastError = true)]
        private static extern int Link(string oldPath, string newPath);
    }
}
