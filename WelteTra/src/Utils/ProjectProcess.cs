/*
 * Runs a background auto-save loop for the open project. A lazily created singleton owns one task
 * and its CancellationTokenSource. Start launches RunThread, which every five seconds saves
 * through ProjectManagerImpl once CommandFactory reports its commands complete. Stop cancels and
 * drops both, and Clear also deletes the "Project" auto-save.
 */
using WelteTra.AppStart;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Models.Model;
using SelneTro.StoryTimeline.Manage;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelteTra.Utils
{
    public class ProjectProcess
    {
        private static object lockObj = new object();
        private static ProjectProcess instance;

        public static ProjectProcess Instance
        {
            get
            {
                // The outer test skips the lock once the instance exists; the inner one stops two
                // racing threads from both creating it.
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new ProjectProcess();
                        }
                    }
                }

                return instance;
            }
        }

        private Task task;
        private CancellationTokenSource tokenSource;

        public void Start()
        {
            // After Stop clears the fields, a later Start makes a fresh source and task; while a
            // task is set, Start does nothing.
            if (tokenSource == null)
            {
                tokenSource = new CancellationTokenSource();
            }

            if (task == null)
            {
                // RunThread is async void, so the started task finishes at its first await and
                // does not track the loop itself.
                task = Task.Factory.StartNew(() =>
                {
                    this.RunThread();

                }, tokenSource.Token);
            }
        }

        private async void RunThread()
        {
            var source = tokenSource;
            while (source != null && !source.IsCancellationRequested)
            {
                // The source is taken once at loop start, because Stop sets tokenSource to null
                // and a later Start replaces it from another thread.
                var token = source.Token;
                try
                {
                    // A cancelled delay throws; the exception is swallowed and the token check
                    // below ends the loop.
                    await Task.Delay(5000, token);
                }
                catch (Exception ex)
                {
                }

                if (token.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    var isComplete = SingletonBase<CommandFactory>.Instance.IsCommandComplete();
                    if (!isComplete)
                    {
                        // Saving waits while commands are still running; the loop tries again
                        // after the next delay.
                        continue;
                    }

                    SingletonBase<ProjectManagerImpl>.Instance.AutoSaveProject();
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
                    // An error in the check or the save ends the loop; because the task field
                    // stays set, Start relaunches only after Stop.
                    break;
                }
            }
        }

        public void Stop()
        {
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource = null;
            }
            if (task != null)
            {
                try
                {
                    // Disposing a task that has not finished throws; that is logged and the field
                    // is still cleared in finally.
                    task.Dispose();
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
                }
                finally
                {
                    task = null;
                }
            }
        }

        public void Clear()
        {
            Stop();
            try
            {
                SingletonBase<ProjectManagerImpl>.Instance.DeleteAutoSaveProject("Project");
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }
    }
}
