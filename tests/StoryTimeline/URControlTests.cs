/*
 * Tests URControl's undo history with Step commands that log each Execute and UnExecute call. Push
 * only records a command: the first test's log holds just the undo and the redo. Undo and Redo
 * move one step back and forth, and a push after an undo removes what could have been redone. The
 * kept depth follows the UnReNum app setting, so DepthProbe runs the same sequence in a separate
 * AppDomain that has its own config file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelneTro.StoryTimeline.UndoRedo;
using Xunit;

namespace WelteTra.Tests.StoryTimeline
{
    public class URControlTests
    {
        private class Step : IExecuteCommand
        {
            public readonly List<string> Log;
            public readonly string Name;
            public Step(List<string> log, string name) { Log = log; Name = name; }
            public void Execute() { Log.Add("do " + Name); }
            public void UnExecute() { Log.Add("undo " + Name); }
        }

        [Fact]
        public void UndoThenRedoRunsTheCommandBackAndForth()
        {
            var log = new List<string>();
            var control = new URControl();
            control.Push(new Step(log, "a"));
            control.Push(new Step(log, "b"));
            control.Undo();
            Assert.True(control.CanRedo());
            control.Redo();
            // Only b moves, so a is never run or undone.
            Assert.Equal(new[] { "undo b", "do b" }, log);
            Assert.False(control.CanRedo());
        }

        [Fact]
        public void NewCommandAfterUndoDropsTheRedoBranch()
        {
            var log = new List<string>();
            var control = new URControl();
            control.Push(new Step(log, "a"));
            control.Undo();
            control.Push(new Step(log, "b"));
            Assert.False(control.CanRedo());
        }

        /// <summary>
        /// Runs URControl in an app domain whose config file holds the given UnReNum (none when
        /// null), pushes 8 commands and reports the undos it can run.
        /// </summary>
        public class DepthProbe : MarshalByRefObject
        {
            /// <summary>
            /// Undoes until CanUndo turns false, so the log shows how many commands the history
            /// kept, newest first.
            /// </summary>
            public string[] UndoAll(int pushes)
            {
                var log = new List<string>();
                var control = new URControl();
                for (int i = 1; i <= pushes; i++)
                    control.Push(new Step(log, i.ToString()));
                while (control.CanUndo())
                    control.Undo();
                return log.ToArray();
            }
        }

        private static string[] UndosWithConfig(string unReNum)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                + (unReNum == null ? "" : "<add key=\"UnReNum\" value=\"" + unReNum + "\" />")
                + "</appSettings></configuration>");
            // ApplicationBase lets the new domain load this test assembly, and ConfigurationFile
            // gives it the generated settings instead of the test process's own.
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file };
            var domain = AppDomain.CreateDomain("urcontrol-" + unReNum, null, setup);
            try
            {
                // DepthProbe derives from MarshalByRefObject, so UndoAll runs inside the new
                // domain under its config and only the string array comes back.
                var probe = (DepthProbe)domain.CreateInstanceAndUnwrap(typeof(DepthProbe).Assembly.FullName, typeof(DepthProbe).FullName);
                return probe.UndoAll(8);
            }
            finally
            {
                // The domain is unloaded before its config file is deleted.
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        [Fact]
        public void HistoryDepthComesFromUnReNumElseFive()
        {
            // With UnReNum 3, eight pushes leave only the newest three undoable: 8, 7 and 6.
            Assert.Equal(new[] { "undo 8", "undo 7", "undo 6" }, UndosWithConfig("3"));
            // With no setting, five of the eight pushes can be undone.
            Assert.Equal(5, UndosWithConfig(null).Length);
        }
    }
}
