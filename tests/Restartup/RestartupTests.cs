/*
 * Calls the non-public static Main of RestartupApplication through reflection, passing the path of
 * a shell script that writes a marker file when run. The script's name carries a fresh GUID, so no
 * process of that name is running yet. The marker must appear within about five seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace WelteTra.Tests.Restartup
{
    public class RestartupTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "restartup_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void StartsTheGivenProgramWhenNoneOfThatNameRuns()
        {
            Directory.CreateDirectory(m_dir);
            string marker = Path.Combine(m_dir, "started");
            string program = Path.Combine(m_dir, "editor_" + Guid.NewGuid().ToString("N") + ".sh");
            File.WriteAllText(program, "#!/bin/sh\necho started > \"" + marker + "\"\n");
            // Without the execute bit the script could not be started as a program.
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();

            MethodInfo main = Assembly.Load("RestartupApplication").GetType("RestartupApplication.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            main.Invoke(null, new object[] { new[] { program } });

            // Main may return before the started script writes, so the test polls 50 times at 100
            // ms.
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(marker));
        }
    }
}
