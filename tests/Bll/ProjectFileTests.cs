/*
 * Saves a one-clip project through ProjectManagerImpl, reopens it with a second manager and looks
 * for it in the recent-project list; it also runs an auto-save over a real socket context. Each
 * instance works in its own temp directory. The constructor creates that directory, and Dispose
 * removes it together with the recent-projects cache folder of any project the instance made. The
 * class is in the SelneTroClient.DefaultContext collection because the auto-save test opens and
 * closes that process-wide context.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Repostories;
using SelneTro.Bll.Services;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.ProjectManagementModel;
using Xunit;

namespace WelteTra.Tests.Bll
{
    /// <summary>
    /// Shares a process-wide resource (SelneTroClient.DefaultContext) with tests of other areas: same collection, no overlap.
    /// </summary>
    [Collection("SelneTroClient.DefaultContext")]
    public class ProjectFileTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens) gives each instance its own directory,
        /// so separate runs never share files.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "bll-project-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// NewProjectWithOneClip sets this so Dispose can find the project's cache folder by Id; it
        /// stays null if no project was made.
        /// </summary>
        private ProjectManagementModel m_project;

        public ProjectFileTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
            // The cache folder is removed only when it exists, because the auto-save test never
            // saves to a named path.
            if (m_project != null && Directory.Exists(Path.Combine(PathUtils.RecentProjectsCachePath, m_project.Id)))
                Directory.Delete(Path.Combine(PathUtils.RecentProjectsCachePath, m_project.Id), true);
        }

        /// <summary>
        /// Creates the project through the given manager, so that manager's state holds it. It then
        /// writes a thumbnail file and appends one clip, frames 0 to 99 on Track0, to the videos of
        /// the first operation log.
        /// </summary>
        private ProjectManagementModel NewProjectWithOneClip(ProjectManagerImpl manager)
        {
            m_project = manager.CreateProject(null);
            string thumb = Path.Combine(m_dir, "a.png");
            // Only the thumbnail is written to disk; the clip's a.mp4 preview is never created.
            File.WriteAllText(thumb, "png");
            m_project._OperationLogs[0]._videos.Add(new AddClipContent
            {
                In = "0",
                Out = "99",
                Title = "a",
                TrackID = "Track0",
                RawModel = new MaterialModel { DisplayName = "a", PreviewPath = Path.Combine(m_dir, "a.mp4"), ThumImagePath = thumb }
            });
            return m_project;
        }

        [Fact]
        public void SavedProjectOpensAgainAndIsListedAmongRecentProjects()
        {
            var client = new RecordingEngineClient();
            var manager = new ProjectManagerImpl();
            var project = NewProjectWithOneClip(manager);
            string path = Path.Combine(m_dir, "trip.mmm");
            project.SavePath = path;

            // The save sends one SaveProject_CPP, and the recording client answers by writing the
            // engine file that the command names.
            Assert.True(manager.SaveProject(project, client, false));
            Assert.True(File.Exists(path));
            Assert.Equal(new[] { "SaveProject_CPP" }, client.WaitFor(1));

            // A fresh manager reads the file, so everything it checks comes from disk. The name
            // "trip" comes from the file name without its .mmm extension.
            var reader = new ProjectManagerImpl();
            Assert.True(reader.OpenProject(path, out ProjectManagementModel opened, out string error), error);
            Assert.Same(opened, reader.CurrentProject);
            Assert.Equal(project.Id, opened.Id);
            Assert.Equal("trip", opened.Name);
            Assert.Equal("a", opened._OperationLogs[0]._videos.Single().Title);
            Assert.True(File.Exists(opened.CppProjectSavePath));

            // The saved project must appear among the first 100 recent entries with its path and
            // name, and must not be marked as an auto-save.
            var recent = RecentProjectRepository.GetTopN(100);
            Assert.Contains(recent, r => r.SavePath == path && r.Name == "trip" && !r.IsAutoSave);
        }

        [Fact]
        public void AutoSaveWritesABackupOfTheChangedProject()
        {
            // Binding port 0 makes the OS choose a free loopback port, which is released again
            // before the context is opened on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Assert.True(SelneTroClient.DefaultContext.OpenNew("127.0.0.1", port));
            var manager = new ProjectManagerImpl();
            NewProjectWithOneClip(manager);
            // Backups are picked by last write time from one second before the call, so a file
            // written during this test passes the >= filter.
            DateTime start = DateTime.Now.AddSeconds(-1);
            string backupDir = Path.Combine(PathUtils.CachePath, "Backup", "Project");
            try
            {
                // as after an earlier save: a new change allows the next auto-save
                manager.AutoSaved = true;
                manager.Changed = true;
                manager.AutoSaveProject();

                // The backups are deleted before the assertions, so they are cleaned up even when
                // the count check fails.
                var backups = Directory.GetFiles(backupDir, "unnamed-*.mmm").Where(f => File.GetLastWriteTime(f) >= start).ToList();
                backups.ForEach(File.Delete);
                Assert.Single(backups);
                Assert.True(manager.AutoSaved);
            }
            finally
            {
                // Closes the shared context whether or not the assertions pass, so it is not left
                // open after this test.
                SelneTroClient.DefaultContext.Close();
            }
        }
    }
}
