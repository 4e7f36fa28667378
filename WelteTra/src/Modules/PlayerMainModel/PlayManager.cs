/*
 * Controls the engine's preview playback by sending play-control commands through a client
 * obtained from a factory, and keeps its own copy of the current and total frame. While playing, a
 * 25 fps timer polls the engine for the current frame, stops at the timeline end and sets
 * PlayCompleted. Each command changes the local position and status only when the engine accepts
 * it, except Pause and Stop, which always change them. Every change raises OnPlayProgressChanged.
 * Status changes raise OnPlayStatusChanged.
 */
using System;
using SelneTro.Bll.Factoty;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Interfaces;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;

namespace WelteTra.Modules.PlayerMainModel
{
    /// <summary>
    /// The main preview player: drives the engine context through play-control commands and
    /// polls the frame position while playing.
    /// </summary>
    public class PlayManager : IPlay
    {
        /// <summary>
        /// Used both for the timer period (40 ms) and for turning frames into times.
        /// </summary>
        const int Fps = 25;

        /// <summary>
        /// Called for every command, so the client can change or be null; a null client makes
        /// commands return false.
        /// </summary>
        readonly Func<ISelneTroClient> m_client;
        /// <summary>
        /// System.Timers.Timer fires on a thread-pool thread, so the polling and the progress
        /// events it raises do not run on the UI thread.
        /// </summary>
        readonly System.Timers.Timer m_timer = new System.Timers.Timer(1000.0 / Fps);
        PlayStatus m_status = PlayStatus.Stop;
        int m_current;
        int m_total;

        public PlayManager(Func<ISelneTroClient> client)
        {
            m_client = client;
            m_timer.Elapsed += (s, e) => UpdateProgress();
        }

        public int PlayHandle { get; set; }
        public int PlayWidth { get; set; }
        public int PlayHeight { get; set; }

        public int TotalFrameNo { get { return m_total; } }
        public int CurrentFrameNo { get { return m_current; } }
        public string TotalTimeStr { get { return ToTimeStr(m_total); } }
        public string CurrentTimeStr { get { return ToTimeStr(m_current); } }

        /// <summary>
        /// Each read asks the engine directly; nothing is cached.
        /// </summary>
        public int ExportCurrentPos { get { return m_client().GetFramePos(CommandBuilder.BuildCommand(MovieCommand.PRE_GETEXPORTCURRENTPOS, null)); } }
        public int ExportTotalFrame { get { return m_client().GetFramePos(CommandBuilder.BuildCommand(MovieCommand.PRE_GETEXPORTTOTALFRAME, null)); } }

        public PlayStatus Status
        {
            get { return m_status; }
            set
            {
                // Setting the same status again raises nothing.
                if (m_status == value) return;
                m_status = value;
                OnPlayStatusChanged?.Invoke(this, value);
            }
        }

        public event EventHandler<PlayStatus> OnPlayStatusChanged;
        public event EventHandler<PlayProgressInfo> OnPlayProgressChanged;

        /// <summary>
        /// The length of the timeline, reported by the timeline (SendPlayerMaxTime).
        /// </summary>
        public void SetMaxTime(int current, int total)
        {
            // A negative total becomes 0, and a current frame past the new end is pulled back to
            // it.
            m_total = Math.Max(0, total);
            if (m_current > m_total) m_current = m_total;
            RaiseProgress();
        }

        public static string ToTimeStr(int frame)
        {
            // For example, frame 1537 is 61.48 s, shown as "00:01:01.48".
            return TimeSpan.FromSeconds((double)frame / Fps).ToString(@"hh\:mm\:ss\.ff");
        }

        /// <summary>
        /// A position above 0 plays from that frame; 0 resumes at the current frame, or from the
        /// start once the end was reached.
        /// </summary>
        public bool Play(int playIndex = 0)
        {
            // Example: with current 250 and total 250, Play() starts again at 0; Play(100) starts
            // at 100. A total of 0 means unknown, and the position is then never wrapped.
            int position = playIndex > 0 ? playIndex : m_current;
            if (m_total > 0 && position >= m_total) position = 0;
            return RePlay(PlayWidth, PlayHeight, position, true);
        }

        public bool RePlay(int width, int height, int playIndex, bool autoPlay)
        {
            var content = new RePlayContent { Width = width, Height = height, Position = playIndex, AutoPlay = autoPlay };
            // If the engine refuses, the position and status stay as they were.
            if (!Control(MovieCommand.PRE_PLAY, content)) return false;
            m_current = playIndex;
            // Without autoPlay the engine is only positioned: the timer does not start and the
            // status is unchanged.
            if (autoPlay)
            {
                Status = PlayStatus.Playing;
                m_timer.Start();
            }
            RaiseProgress();
            return true;
        }

        public bool Pause()
        {
            // The timer stops first so no poll overwrites the position; the status becomes Pause
            // even if the command fails.
            m_timer.Stop();
            bool result = Control(MovieCommand.PRE_PAUSE, null);
            Status = PlayStatus.Pause;
            return result;
        }

        public bool Stop()
        {
            m_timer.Stop();
            bool result = Control(MovieCommand.PRE_STOP, null);
            // Stop always goes back to frame 0.
            m_current = 0;
            Status = PlayStatus.Stop;
            RaiseProgress();
            return result;
        }

        public bool Next()
        {
            // Clamped to the total: from 249 of 250 the next is 250 and stays 250; with a total of
            // 0 the tracked frame stays 0.
            return Step(MovieCommand.PRE_NEXT_FRAME, Math.Min(m_current + 1, m_total));
        }

        public bool Back()
        {
            // Never goes below frame 0.
            return Step(MovieCommand.PRE_LAST_FRAME, Math.Max(m_current - 1, 0));
        }

        /// <summary>
        /// The caller chooses the seek command; the position is clamped first, so -5 becomes 0 and
        /// 300 becomes 250 when the total is 250.
        /// </summary>
        public bool Seek(int position, MovieCommand cmd)
        {
            if (position < 0) position = 0;
            if (m_total > 0 && position > m_total) position = m_total;
            if (!Control(cmd, new PreSeekContent { Position = position })) return false;
            m_current = position;
            RaiseProgress();
            return true;
        }

        public bool ResizeWin(int newWidth, int newHeight)
        {
            PlayWidth = newWidth;
            PlayHeight = newHeight;
            return Control(MovieCommand.PRE_RESIZE_WIN, new ResizeWin { Width = newWidth, Height = newHeight });
        }

        public bool SetVolume(double volume)
        {
            return Control(MovieCommand.PRE_VOLUME, new PreVolume { Volume = volume });
        }

        bool Step(MovieCommand cmd, int position)
        {
            // Stepping while playing pauses first, so the timer doesn't overwrite the stepped
            // frame.
            if (Status == PlayStatus.Playing) Pause();
            if (!Control(cmd, null)) return false;
            m_current = position;
            RaiseProgress();
            return true;
        }

        bool Control(MovieCommand cmd, object content)
        {
            var client = m_client();
            return client != null && client.PlayControl(CommandBuilder.BuildCommand(cmd, content));
        }

        void UpdateProgress()
        {
            var client = m_client();
            // A tick that fires after a pause or stop is ignored, because only the Playing status
            // polls.
            if (client == null || Status != PlayStatus.Playing) return;
            m_current = client.GetFramePos(CommandBuilder.BuildCommand(MovieCommand.PRE_GETCURRENTPOS, null));
            // Reaching or passing the end fixes the position at the total and ends playback as
            // PlayCompleted.
            if (m_total > 0 && m_current >= m_total)
            {
                m_current = m_total;
                m_timer.Stop();
                Status = PlayStatus.PlayCompleted;
            }
            RaiseProgress();
        }

        void RaiseProgress()
        {
            // Position and CurrentFrameNo always carry the same frame.
            OnPlayProgressChanged?.Invoke(this, new PlayProgressInfo
            {
                Position = m_current,
                TotalFrameNo = m_total,
                CurrentFrameNo = m_current,
                CurrentTimeStr = CurrentTimeStr,
                TotalTimeStr = TotalTimeStr
            });
        }
    }
}
