using System.Collections.Generic;
using System.Configuration;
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

        private static void SetUnReNum(string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("UnReNum");
            if (value != null)
                config.AppSettings.Settings.Add("UnReNum", value);
            config.Save(ConfigurationSaveMode.Full);
        }

        private static List<string> PushAndUndoAll(URControl control, int count)
        {
            var log = new List<string>();
            for (int i = 1; i <= count; i++)
                control.Push(new Step(log, i.ToString()));
            while (control.CanUndo())
                control.Undo();
            return log;
        }

        [Fact]
        public void HistoryDepthComesFromUnReNumElseFive()
        {
            URControl configured;
            URControl unset;
            try
            {
                SetUnReNum("3");
                configured = new URControl();
                SetUnReNum(null);
                unset = new URControl();
            }
            finally
            {
                SetUnReNum(null);
            }
            Assert.Equal(new[] { "undo 5", "undo 4", "undo 3" }, PushAndUndoAll(configured, 5));
            Assert.Equal(5, PushAndUndoAll(unset, 7).Count);
        }
    }
}
