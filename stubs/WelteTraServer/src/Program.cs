// Stand-in for the video engine WelteTraServer, the renderer process that the editor starts once per
// port (9090 default, 9099 preview, 9091 cut, 9100 export) and drives over TCP on 127.0.0.1. The real
// engine is outside this repository; this program renders nothing but keeps the timeline the commands
// describe and answers every query from that timeline and from the media files it names.
//
// Usage: WelteTraServer.exe <port> [<pid of the starting program>]
//
// Protocol (shared with SelneTro.Bll.CoreServices.SelneTroClient), UTF-8, one line each way:
//   request : the engine JSON {"ID":..,"Action":[{"Command":"<name>","Content":..},..]} on one line,
//             or QUIT (the engine answers "true" and exits).
//   reply   : one line. Commands answer "true" or "false"; play controls answer the resulting play
//             state (Playing, Pause, Stop, PlayCompleted); queries answer their value (JSON or a
//             number), or an empty line when there is none.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WelteTraServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: WelteTraServer <port> [<parent pid>]");
                return 2;
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("WelteTraServer: port " + port + " not available: " + ex.Message);
                return 1;
            }

            int parentPid;
            if (args.Length > 1 && int.TryParse(args[1], out parentPid))
                WatchParent(parentPid);

            var engine = new Engine(port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var thread = new Thread(() => Serve(engine, client)) { IsBackground = true };
                thread.Start();
            }
        }

        private static void Serve(Engine engine, TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var encoding = new UTF8Encoding(false);
                    var reader = new StreamReader(stream, encoding);
                    var writer = new StreamWriter(stream, encoding) { NewLine = "\n", AutoFlush = true };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim() == "QUIT")
                        {
                            writer.WriteLine("true");
                            Environment.Exit(0);
                        }
                        string reply = engine.Execute(line);
                        writer.WriteLine((reply ?? string.Empty).Replace("\r", " ").Replace("\n", " "));
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// The engine does not outlive the program that started it.
        /// </summary>
        private static void WatchParent(int pid)
        {
            var thread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (var parent = Process.GetProcessById(pid))
                        {
                            if (parent.HasExited)
                                Environment.Exit(0);
                        }
                    }
                    catch (ArgumentException)
                    {
                        Environment.Exit(0);
                    }
                    catch (InvalidOperationException)
                    {
                        Environment.Exit(0);
                    }
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true };
            thread.Start();
        }
    }
}
