/*
 * Waits for a process to exit, then starts it again. Main takes one file path, derives a process
 * name from it, and checks every 200 ms for running processes with that name. Once none remain, it
 * launches the file. If 60 seconds pass first, it gives up without starting anything.
 */
using System.Linq;

namespace RestartupApplication
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;

    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("start restartup application");

            // With any other argument count, Main goes straight to the end message.
            if (args != null && args.Length == 1)
            {
                var processFilename = args[0];
                // For example, "C:\apps\tool.exe" gives "tool", which is the form
                // GetProcessesByName matches.
                var processName = Path.GetFileNameWithoutExtension(processFilename);

                var countdownTimeMs = 60000;    // -1 == wait forever
                var begTicks = Environment.TickCount;
                var diffTicks = 0;
                Process[] processes = null;

                Console.WriteLine("wait process exit " + processFilename);

                do
                {
                    processes = Process.GetProcessesByName(processName);

                    Task.Delay(200).Wait();

                    if (processes == null || !processes.Any())
                    {
                        Console.WriteLine("start run process " + processFilename);
                        Process.Start(processFilename);
                        Console.WriteLine("run process " + processFilename + " complete");
                        break;
                    }
                    else if (countdownTimeMs == -1
                        || (diffTicks = Environment.TickCount - begTicks) < countdownTimeMs)
                    {
                        continue;
                    }
                    else
                    {
                        // The timeout has elapsed while the process still runs, so Main leaves
                        // without restarting it.
                        break;
                    }
                }
                while (true);
            }

            Console.WriteLine("restartup application end.");
        }
    }
}
