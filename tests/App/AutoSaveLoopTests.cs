using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline.Manage;
using WelteTra.Utils;
using Xunit;

namespace WelteTra.Tests.App
{
    /// <summary>
    /// The shell's auto-save loop (ProjectProcess, plain logic): a pass every 5 s saves a backup
    /// of the changed project while the command queue is idle, and closing the shell removes it.
    /// Uses the process-wide engine client and the project singleton, as the shell does.
    /// </summary>
    [Collection("SelneTroClient.DefaultContext")]
    public class AutoSaveLoopTests
    {
        private static readonly string BackupDir = Path.Combine(PathUtils.CachePath, "Backup", "Project");

        private static List<string> Backups()
        {
            return Directory.Exists(BackupDir) ? Directory.GetFiles(BackupDir).ToList() : new List<string>();
        }

        [Fact]
        public void APassBacksUpTheChangedProjectAndClosingStopsTheLoopAndDeletesTheBackup()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Assert.True(SelneTroClient.DefaultContext.OpenNew("127.0.0.1", port));
            string dir = Path.Combine(Path.GetTempPath(), "app-autosave-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var manager = SingletonBase<ProjectManagerImpl>.Instance;
            // Backups other tests left behind are not this loop's.
            var earlier = new HashSet<string>(Backups());
            Func<List<string>> newBackups = () => Backups().Where(f => !earlier.Contains(f)).ToList();
            var project = manager.CreateProject(null);
            try
            {
                string thumb = Path.Combine(dir, "a.png");
                File.WriteAllText(thumb, "png");
                project._OperationLogs[0]._videos.Add(new AddClipContent
                {
                    In = "0",
                    Out = "99",
                    Title = "a",
                    TrackID = "Track0",
                    RawModel = new MaterialModel { DisplayName = "a", PreviewPath = Path.Combine(dir, "a.mp4"), ThumImagePath = thumb }
                });
                manager.AutoSaved = false;
                manager.Changed = true;

                // AppContextManager.Start builds the command queue before the shell starts the loop
                // (a test of another area may have built it already: then it stays as it is).
                if (!SingletonBase<CommandFactory>.Instance.IsCommandComplete())
                    SingletonBase<CommandFactory>.Instance.BuildCommand(SelneTroClient.DefaultContext, null);

                ProjectProcess.Instance.Start();
                var watch = Stopwatch.StartNew();
                while (newBackups().Count == 0 && watch.ElapsedMilliseconds < 9000)
                    Thread.Sleep(200);
                // The first pass, 5 s in, saved one backup of the changed project.
                Assert.InRange(watch.ElapsedMilliseconds, 4500, 9000);
                Assert.Single(newBackups());
                Assert.True(manager.AutoSaved);

                // Closing the shell with nothing to save: the loop stops and the backup goes.
                ProjectProcess.Instance.Clear();
                Assert.Empty(Backups());
            }
            finally
            {
                ProjectProcess.Instance.Stop();
                SelneTroClient.DefaultContext.Close();
                newBackups().ForEach(File.Delete);
                Directory.Delete(dir, true);
                if (Directory.Exists(Path.Combine(PathUtils.RecentProjectsCachePath, project.Id)))
                    Directory.Delete(Path.Combine(PathUtils.RecentProjectsCachePath, project.Id), true);
            }
        }
    }
}
