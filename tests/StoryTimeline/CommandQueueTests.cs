/*
 * Drives CommandFactory, which sends CommandModel batches to an engine client from its own worker,
 * against a FakeClient that records each sent string. StartBlocked holds the worker inside the
 * send of a first command, so the commands added next pile up in the queue. Opening the gate then
 * shows which queued commands survive. The tests expect a newer text or video update to replace
 * the pending one of its kind, a delete-all to drop what is pending, an empty model to be ignored,
 * and a batch add to go out as one upload action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.StoryTimeline.Manage;
using Xunit;

namespace WelteTra.Tests.StoryTimeline
{
    public class CommandQueueTests
    {
        /// <summary>
        /// Engine client that records what it is sent; while Gate is closed the first send waits,
        /// so later commands stay queued.
        /// </summary>
        private class FakeClient : ISelneTroClient
        {
            /// <summary>
            /// Written by the queue's worker and read by the test thread, so every access locks the
            /// list.
            /// </summary>
            public readonly List<string> Sent = new List<string>();
            /// <summary>
            /// Starts open, so sends finish at once until a test resets it.
            /// </summary>
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
            /// <summary>
            /// Set at the start of every send, which tells the test the worker has taken up a
            /// command.
            /// </summary>
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim(false);

            public bool SendCommand(string command)
            {
                Entered.Set();
                // The wait is bounded, so a test that never opens the gate still lets the worker
                // finish after five seconds instead of hanging it.
                Gate.Wait(5000);
                lock (Sent) Sent.Add(command);
                return true;
            }

            public bool OpenNew(string ip, int port) { return true; }
            public bool PlayControl(string command) { return true; }
            public string GetProperty(string command) { return string.Empty; }
            public bool CreateService(string command) { return true; }
            public string GetHwaccelAbility(string command) { return string.Empty; }
            public int GetFramePos(string command) { return 0; }
            public void Close() { }
            public void CloseAll() { }
            public void KillProcess() { }
        }

        /// <summary>
        /// Builds a one-action model whose content carries Name, so each sent JSON string can be
        /// traced back to its label; the flags choose how the queue treats the model.
        /// </summary>
        private static CommandModel Command(string name, bool textUpdate = false, bool videoUpdate = false, bool deleteAll = false)
        {
            var model = new CommandModel { IsTextUpdate = textUpdate, IsVideoUpdate = videoUpdate, IsDeleteAll = deleteAll };
            model.Add(MovieCommand.ALTER_CLIP, new { Name = name });
            return model;
        }

        private static List<string> WaitForSent(FakeClient client, int count)
        {
            // Polls up to 100 times at 50 ms; a short list is returned rather than failing here,
            // so the caller's assertion reports what actually arrived.
            for (int i = 0; i < 100; i++)
            {
                lock (client.Sent)
                {
                    if (client.Sent.Count >= count)
                        break;
                }
                Thread.Sleep(50);
            }
            // The extra pause lets a command that arrives late still show up, so an assertion also
            // catches surplus sends.
            Thread.Sleep(200);
            lock (client.Sent)
                return client.Sent.Select(s => s.Contains("\"Name\":\"") ? s.Split(new[] { "\"Name\":\"" }, System.StringSplitOptions.None)[1].Split('"')[0] : s).ToList();
        }

        /// <summary>
        /// Starts the queue and parks its worker in the send of a first command, so the next
        /// commands wait in the queue.
        /// </summary>
        private static CommandFactory StartBlocked(FakeClient client)
        {
            var factory = new CommandFactory();
            // No player is passed; these tests only watch what reaches the client.
            factory.BuildCommand(client, null);
            // The gate closes after BuildCommand, so the next send, the one for first, blocks.
            client.Gate.Reset();
            factory.AddCommand(Command("first"));
            // Once Entered is set, the worker is holding first inside SendCommand, and everything
            // added afterwards waits in the queue.
            Assert.True(client.Entered.Wait(5000));
            return factory;
        }

        [Fact]
        public void CommandReachesTheClientAsEngineJson()
        {
            var client = new FakeClient();
            var factory = new CommandFactory();
            factory.BuildCommand(client, null);
            factory.AddCommand(Command("clip"));
            var sent = WaitForSent(client, 1);
            Assert.Equal(new[] { "clip" }, sent);
            Assert.Contains("ALTER_CLIP", client.Sent[0]);
            // After the only command has gone, the running queue is empty and reports complete.
            Assert.True(factory.IsCommandComplete());
        }

        [Fact]
        public void NewerTextOrVideoUpdateReplacesThePendingOne()
        {
            var client = new FakeClient();
            var factory = StartBlocked(client);
            factory.AddCommand(Command("text1", textUpdate: true));
            factory.AddCommand(Command("video1", videoUpdate: true));
            factory.AddCommand(Command("other"));
            factory.AddCommand(Command("text2", textUpdate: true));
            factory.AddCommand(Command("video2", videoUpdate: true));
            client.Gate.Set();
            // text1 and video1 are gone; text2 and video2 come out after other, in their own
            // arrival order, not in the places of the commands they replaced.
            Assert.Equal(new[] { "first", "other", "text2", "video2" }, WaitForSent(client, 4));
        }

        [Fact]
        public void DeleteAllDropsEveryPendingCommand()
        {
            var client = new FakeClient();
            var factory = StartBlocked(client);
            factory.AddCommand(Command("a"));
            factory.AddCommand(Command("b"));
            factory.AddCommand(Command("clear", deleteAll: true));
            client.Gate.Set();
            // a and b are dropped, while the delete-all command itself is still sent.
            Assert.Equal(new[] { "first", "clear" }, WaitForSent(client, 2));
        }

        [Fact]
        public void CompleteOnlyWhenTheQueueIsRunningAndEmpty()
        {
            // A factory that BuildCommand never started is not complete.
            Assert.False(new CommandFactory().IsCommandComplete());

            var client = new FakeClient();
            var factory = StartBlocked(client);
            factory.AddCommand(Command("pending"));
            // One command waits in the queue, so the factory is not complete.
            Assert.False(factory.IsCommandComplete());
            client.Gate.Set();
            WaitForSent(client, 2);
            Assert.True(factory.IsCommandComplete());
        }

        [Fact]
        public void CommandWithoutActionsIsNotQueued()
        {
            var client = new FakeClient();
            var factory = StartBlocked(client);
            factory.AddCommand(new CommandModel());
            // The result is true while first is still blocked in the send: only queued commands
            // count, and the empty model added none.
            Assert.True(factory.IsCommandComplete());
            // Opens the gate so the parked worker can finish.
            client.Gate.Set();
        }

        [Fact]
        public void BatchAddSendsAllClipsAsOneUploadAction()
        {
            var client = new FakeClient();
            var factory = new CommandFactory();
            factory.BuildCommand(client, null);
            var model = new CommandModel { IsBatchAdd = true };
            model.Add(MovieCommand.ADD_CLIP, new { Name = "one" });
            model.Add(MovieCommand.ADD_CLIP, new { Name = "two" });
            factory.AddCommand(model);
            WaitForSent(client, 1);
            // Single throws unless exactly one string was sent, so both clips went out in one
            // message.
            string json = client.Sent.Single();
            Assert.Contains("BatchAddClipUploadInfo", json);
            Assert.DoesNotContain("ADD_CLIP", json);
            // The clips keep the order in which they were added.
            Assert.True(json.IndexOf("one") < json.IndexOf("two"));
        }
    }
}
