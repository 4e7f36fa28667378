/*
 * Mirrors a playback manager's state for the bottom play bar. The constructor subscribes to the
 * manager's progress and status events, and the handlers push frame counts, time strings and
 * status into bindable properties. Property setters work out which buttons are usable and whether
 * the play or the pause button shows, so the order in which the progress handler sets values
 * decides the final flags. The back, next and play commands read those flags and call the manager,
 * which reports its results back through the same events.
 */
using System;
using SelneTro.Common.Base;
using SelneTro.Models.Base;
using SelneTro.Models.Interfaces;
using System.Windows.Input;
using System.Windows;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;

namespace WelteTra.Modules.TemplateModule.ViewModels
{
    public class PlayInfoViewModel : ViewModelBase, IPlayInfo
    {
        /// <summary>
        /// Playback manager passed to the constructor; every command and every event subscription
        /// goes through it.
        /// </summary>
        IPlay m_playMgr;

        #region 私有字段

        string _currentTimeStr;
        bool _canBack;
        bool _canNext;
        bool _canPlay = false;
        bool _canStop = false;

        int _playProgress;
        /// <summary>
        /// Public delegate field, invoked with the new frame number only when PlayProgress actually
        /// changes, right after the change notification.
        /// </summary>
        public Action<int> ProgressChanged;

        PlayStatus _playStatus;
        double _soundVolume = 0;
        int _totalProgress;
        string _totalTimeStr;

        Visibility _playButtonVisibility;
        Visibility _pauseButtonVisibility;

        #endregion 私有字段

        #region 属性

        /// <summary>
        /// 是否可后退
        /// </summary>
        public bool CanBack
        {
            get => _canBack;
            set
            {
                if (value == _canBack) return;
                _canBack = value;
                OnPropertyChanged(() => CanBack);
            }
        }

        /// <summary>
        /// 是否可前进
        /// </summary>
        public bool CanNext
        {
            get => _canNext;
            set
            {
                if (value == _canNext) return;
                _canNext = value;
                OnPropertyChanged(() => CanNext);
            }
        }

        /// <summary>
        /// 是否可播放
        /// </summary>
        public bool CanPlay
        {
            get => _canPlay;
            set
            {
                if (value == _canPlay) return;
                _canPlay = value;
                OnPropertyChanged(() => CanPlay);
            }
        }

        /// <summary>
        /// 是否可停止
        /// </summary>
        public bool CanStop
        {
            get => _canStop;
            set
            {
                if (value == _canStop) return;
                _canStop = value;
                OnPropertyChanged(() => CanStop);
            }
        }

        /// <summary>
        /// 当前播放进度
        /// </summary>
        public int PlayProgress
        {
            get => _playProgress;
            set
            {
                // Runs before the equality check, so CanBack is refreshed on every set, even when
                // the frame repeats: frame 0 disables back and any other frame enables it.
                CanBack = value != 0;
                if (value == _playProgress) return;
                _playProgress = value;
                OnPropertyChanged(() => PlayProgress);
                ProgressChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// 播放状态
        /// </summary>
        public PlayStatus PlayStatus
        {
            get => _playStatus;
            set
            {

                if (value == _playStatus) return;
                // Both step buttons are re-enabled on each real status change; only PlayCompleted
                // then takes back away again.
                CanBack = true;
                CanNext = true;

                // A status other than these three leaves both button visibilities as they were.
                switch (value)
                {
                    case PlayStatus.Playing:
                        PlayButtonVisibility = Visibility.Collapsed;
                        PauseButtonVisibility = Visibility.Visible;
                        break;
                    case PlayStatus.Pause:
                        PlayButtonVisibility = Visibility.Visible;
                        PauseButtonVisibility = Visibility.Collapsed;
                        break;
                    case PlayStatus.PlayCompleted:
                        PlayButtonVisibility = Visibility.Visible;
                        PauseButtonVisibility = Visibility.Collapsed;
                        CanBack = false;
                        CanNext = true;
                        break;
                }

                // The field is stored after the switch, so PlayStatus still reports the old value
                // while the flag notifications above are raised.
                _playStatus = value;
                OnPropertyChanged(() => PlayStatus);
            }
        }

        /// <summary>
        /// 声音
        /// </summary>
        public double SoundVolume
        {
            get => _soundVolume;
            set
            {
                if (value == _soundVolume) return;
                _soundVolume = value;
                OnPropertyChanged(() => SoundVolume);
            }
        }

        /// <summary>
        /// 总播放帧数
        /// </summary>
        public int TotalProgress
        {
            get => _totalProgress;
            set
            {
                // All four ability flags follow whether any frames exist, and they are reset on
                // every set, even an unchanged total; a later PlayProgress set then overrides
                // CanBack.
                var b = value != 0;
                CanPlay = b; CanStop = b; CanNext = b; CanBack = b;

                if (value == _totalProgress) return;
                _totalProgress = value;
                OnPropertyChanged(() => TotalProgress);
            }
        }

        /// <summary>
        /// 后退命令
        /// </summary>
        public ICommand CmdBack { get; set; }

        /// <summary>
        /// 前进命令
        /// </summary>
        public ICommand CmdNext { get; set; }

        /// <summary>
        /// 播放命令
        /// </summary>
        public ICommand CmdPlay { get; set; }

        /// <summary>
        /// 暂停命令
        /// </summary>
        public ICommand CmdPause { get; set; }

        /// <summary>
        /// 停止命令
        /// </summary>
        public ICommand CmdStop { get; set; }

        /// <summary>
        /// 总时长字符串
        /// </summary>
        public string TotalTimeStr
        {
            get => _totalTimeStr;
            set
            {
                if (value == _totalTimeStr) return;
                _totalTimeStr = value;
                OnPropertyChanged(() => TotalTimeStr);
            }
        }

        /// <summary>
        /// 当前时长字符串
        /// </summary>
        public string CurrentTimeStr
        {
            get => _currentTimeStr;
            set
            {
                if (value == _currentTimeStr) return;
                _currentTimeStr = value;
                OnPropertyChanged(() => CurrentTimeStr);
            }
        }

        /// <summary>
        /// 播放按钮显示状态
        /// </summary>
        public Visibility PlayButtonVisibility
        {
            get => _playButtonVisibility;
            set
            {
                if (value == _playButtonVisibility) return;
                _playButtonVisibility = value;
                OnPropertyChanged(() => PlayButtonVisibility);
            }
        }

       
        /// <summary>
        /// 暂停按钮显示状态
        /// </summary>
        public Visibility PauseButtonVisibility
        {
            get => _pauseButtonVisibility;
            set
            {
                if (value == _pauseButtonVisibility) return;
                _pauseButtonVisibility = value;
                OnPropertyChanged(() => PauseButtonVisibility);
            }
        }

        /// <summary>
        /// Unlike the other setters, IsPlayEnable and IsPauseEnable raise a change notification on
        /// every set, even when the value is unchanged.
        /// </summary>
        private bool isPlayEnable = true;
        public bool IsPlayEnable
        {
            get => isPlayEnable;
            set
            {
               
                isPlayEnable = value;
                OnPropertyChanged(() => IsPlayEnable);
            }
        }

        private bool isPauseEnable = false;
        public bool IsPauseEnable
        {
            get => isPauseEnable;
            set
            {
             
                isPauseEnable = value;
                OnPropertyChanged(() => IsPauseEnable);
            }
        }
        #endregion 属性

        #region constructor

        /// <summary>
        /// 创建新对象
        /// </summary>
        /// <param name="playMgr"></param>
        public PlayInfoViewModel(IPlay playMgr)
        {
            // Both time strings start at zero so the bar shows a time before the manager's first
            // progress event.
            CurrentTimeStr = "00:00:00.00";
            TotalTimeStr = "00:00:00.00";
            m_playMgr = playMgr;
            // Subscribing here means events arrive from construction on; calling
            // HookPlayProgressChanged again would add a second subscription and run each handler
            // twice per event.
            HookPlayProgressChanged();

            PauseButtonVisibility = Visibility.Collapsed;
            PlayButtonVisibility = Visibility.Visible;

            CanNext = true;
            CanBack = false;
            //初始化按钮命令
            CmdBack = new CommandBase(DoCmdBack);
            CmdNext = new CommandBase(DoCmdNext);
            CmdPlay = new CommandBase(DoCmdPlay);
        }

        /// <summary>
        /// 侦听播放进度变化
        /// </summary>
        public void HookPlayProgressChanged()
        {
            m_playMgr.OnPlayProgressChanged += M_playMgr_OnPlayProgressChanged;
            m_playMgr.OnPlayStatusChanged += M_playMgr_OnPlayStatusChanged;
        }

        /// <summary>
        /// 卸载侦听播放进度变化
        /// </summary>
        public void UnHookPlayProgressChanged()
        {
            // Removes the handlers added by HookPlayProgressChanged, so the manager's events stop
            // calling into this view model and no longer reference it.
            m_playMgr.OnPlayProgressChanged -= M_playMgr_OnPlayProgressChanged;
            m_playMgr.OnPlayStatusChanged -= M_playMgr_OnPlayStatusChanged;
        }

        #endregion constructor

        #region 命令操作

        /// <summary>
        /// 播放/暂停
        /// </summary>
        /// <param name="obj"></param>
        private void DoCmdPlay(object obj)
        {
            // Both enable flags are cleared while the manager is called and then set back to true
            // whichever branch ran, so IsPauseEnable becomes true after the first press even
            // though it starts false.
            IsPlayEnable = false;
            IsPauseEnable = false;
            if (CanPlay && m_playMgr != null)
            {
                // Branches on the manager's live Status rather than the cached PlayStatus
                // property. Visibility is flipped before the manager call so the buttons change at
                // once; if the manager then raises a status change, the PlayStatus setter applies
                // the same visibilities again.
                switch (m_playMgr.Status)
                {
                    case PlayStatus.Playing:
                        PlayButtonVisibility = Visibility.Visible;
                        PauseButtonVisibility = Visibility.Collapsed;
                        m_playMgr.Pause();
                        break;
                    case PlayStatus.Pause:
                        PlayButtonVisibility = Visibility.Collapsed;
                        PauseButtonVisibility = Visibility.Visible;
                        // Resuming continues from the manager's current frame, whereas a completed
                        // run restarts from frame 0.
                        int startIndex = m_playMgr.CurrentFrameNo;
                        m_playMgr.Play(startIndex);
                        break;
                    case PlayStatus.PlayCompleted:
                        PlayButtonVisibility = Visibility.Collapsed;
                        PauseButtonVisibility = Visibility.Visible;
                        m_playMgr.Play(0);
                        break;
                }
            }
            IsPlayEnable = true;
            IsPauseEnable = true;
        }

        /// <summary>
        /// 前进
        /// </summary>
        /// <param name="obj"></param>
        private void DoCmdNext(object obj)
        {
            // Stepping is gated by the flags the setters derive; for example, after PlayCompleted
            // CanNext is true and CanBack false, so only Next reaches the manager.
            if (CanNext && m_playMgr != null)
            {
                m_playMgr.Next();
            }
        }

        /// <summary>
        /// 后退
        /// </summary>
        /// <param name="obj"></param>
        private void DoCmdBack(object obj)
        {
            if (CanBack && m_playMgr != null)
            {
                m_playMgr.Back();
            }
        }

        #endregion 命令操作

        #region event

        /// <summary>
        /// 播放状态发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void M_playMgr_OnPlayStatusChanged(object sender, PlayStatus e)
        {
            // Routes the manager's status through the PlayStatus setter so button visibility and
            // the step flags follow it.
            PlayStatus = e;
        }

        /// <summary>
        /// 播放进度变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void M_playMgr_OnPlayProgressChanged(object sender, PlayProgressInfo e)
        {
            // Order matters: TotalProgress sets all flags from the total, then PlayProgress
            // overrides CanBack from the current frame. With a total of 100 and a current frame of
            // 0, CanBack ends false while CanPlay, CanStop and CanNext end true.
            TotalProgress = e.TotalFrameNo;
            PlayProgress = e.CurrentFrameNo;
            CurrentTimeStr = e.CurrentTimeStr;

            var tStr = e.TotalTimeStr;
            // A total time of exactly "00:00:00.01" is shown as "00:00:00.00"; any other string
            // passes through unchanged.
            if (tStr == "00:00:00.01")
            {
                tStr = "00:00:00.00";
            }
            TotalTimeStr = tStr;
        }

        #endregion event
    }
}
