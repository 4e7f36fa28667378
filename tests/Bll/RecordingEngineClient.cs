using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SelneTro.Infrastructure.Interfaces;
using Xunit;

namespace WelteTra.Tests.Bll
{
    /// <summary>
    /// Test-side engine client: records every command it is sent; SaveProject_CPP writes the
    /// engine project file it names.
    /// </summary>
    internal class RecordingEngineClient : ISelneTroClient
    {
        public readonly ConcurrentQueue<JObject> Commands = new ConcurrentQueue<JObject>();

        public bool SendCommand(string command)
        {
            var json = JObject.Parse(command);
            Commands.Enqueue(json);
            foreach (var action in json["Action"].Where(a => (string)a["Command"] == "SaveProject_CPP"))
                File.WriteAllText((string)action["Content"]["FileName"], "<SelneTro><Filters/></SelneTro>");
            return true;
        }

        /// <summary>
        /// Waits until count commands have arrived (they are sent on pool threads) and returns
        /// the command names of the actions in the last one.
        /// </summary>
        public string[] WaitFor(int count)
        {
            for (int i = 0; i < 100 && Commands.Count < count; i++)
                Thread.Sleep(50);
            Assert.Equal(count, Commands.Count);
            return Commands.Last()["Action"].Select(a => (string)a["Command"]).ToArray();
        }

        public bool OpenNew(string ip, int port) { return true; }
        public bool PlayControl(string command) { return SendCommand(command); }
        public string GetProperty(string command) { SendCommand(command); return string.Empty; }
        public bool CreateService(string command) { return true; }
        public string GetHwaccelAbility(string command) { return string.Empty; }
        public int GetFramePos(string command) { return 0; }
        public void Close() { }
        public void CloseAll() { }
        public void KillProcess() { }
    }
}
