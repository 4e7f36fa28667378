using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Common.Base;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Base;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Extensions;

namespace WelteTra.Modules.PlayerMainModel
{
    /// <summary>
    /// View model of the main player: one play manager shared by the player view, the full
    /// screen window and every module that resolves IPlay.
    /// </summary>
    public class PlayerMainVM : ViewModelBase
    {
        public static PlayManager PlayManager { get; } = new PlayManager(() => ClientProxy);

        /// <summary>
        /// The engine context that renders the main preview.
        /// </summary>
        public static ISelneTroClient ClientProxy
        {
            get { return SelneTroClient.DefaultContext; }
        }

        string _currentTimeStr = PlayManager.ToTimeStr(0);
        string _totalTimeStr = PlayManager.ToTimeStr(0);
        bool _playEnable;
        bool _isHiddenPlayPanel = true;

        public PlayerMainVM()
        {
            PlayCommand = new CommandBase(ExecutePlay, o => PlayEnable);
            PlayManager.OnPlayProgressChanged += (s, e) =>
            {
                CurrentTimeStr = e.CurrentTimeStr;
                TotalTimeStr = e.TotalTimeStr;
                TotalFrameNo = e.TotalFrameNo;
                CurrentFrameNo = e.CurrentFrameNo;
            };
            Messenger.Default.Register<Tuple<int, int>>(this, MessageTokenType.SendPlayerMaxTime, t =>
            {
                PlayManager.SetMaxTime(t.Item1, t.Item2);
                PlayEnable = t.Item2 > 0;
            });
            Messenger.Default.Register<bool>(this, "IsTextEditMsg", t => IsEditFont = t);
        }

        public ICommand PlayCommand { get; private set; }

        public bool PlayEnable
        {
            get { return _playEnable; }
            set { _playEnable = value; OnPropertyChanged("PlayEnable"); }
        }

        /// <summary>
        /// True while the caption editor is open; the player keys are then left to the editor.
        /// </summary>
        public bool IsEditFont { get; set; }

        public bool IsFullScreen { get; set; }

        public bool IsHiddenPlayPanel
        {
            get { return _isHiddenPlayPanel; }
            set { _isHiddenPlayPanel = value; OnPropertyChanged("IsHiddenPlayPanel"); }
        }

        public string CurrentTimeStr
        {
            get { return _currentTimeStr; }
            set { _currentTimeStr = value; OnPropertyChanged("CurrentTimeStr"); }
        }

        public string TotalTimeStr
        {
            get { return _totalTimeStr; }
            set { _totalTimeStr = value; OnPropertyChanged("TotalTimeStr"); }
        }

        int _currentFrameNo;
        int _totalFrameNo;

        /// <summary>
        /// Position and length of the progress slider, in frames.
        /// </summary>
        public int CurrentFrameNo
        {
            get { return _currentFrameNo; }
            set { _currentFrameNo = value; OnPropertyChanged("CurrentFrameNo"); }
        }

        public int TotalFrameNo
        {
            get { return _totalFrameNo; }
            set { _totalFrameNo = value; OnPropertyChanged("TotalFrameNo"); }
        }

        public int Soundvolume { get; set; } = 100;

        public int oldsliderVolum { get; set; } = 100;

        /// <summary>
        /// Binds the engine's main movie to the player panel's window.
        /// </summary>
        public void InitiPlayManager(int handle, int width, int height)
        {
            PlayManager.PlayHandle = handle;
            PlayManager.PlayWidth = width;
            PlayManager.PlayHeight = height;
            var openContent = new OpenMovieContent
            {
                Profile = "atsc_450p_25",
                WindowID = handle,
                Width = width,
                Height = height,
                CachePath = PathUtils.CachePath
            };
            ClientProxy.CreateService(CommandBuilder.BuildCommand(MovieCommand.OpenMovie, openContent));
        }

        public void ResizePlayPanel(int width, int height)
        {
            PlayManager.ResizeWin(width, height);
        }

        /// <summary>
        /// Opens the full screen window (the player view listens on RenameHtmlAfter_Token).
        /// </summary>
        public void SaveEditFont()
        {
            Messenger.Default.Send<bool>(true, TimeLineTokenType.RenameHtmlAfter_Token);
        }

        void ExecutePlay(object obj)
        {
            if (PlayManager.Status == PlayStatus.Playing)
                PlayManager.Pause();
            else
                PlayManager.Play(PlayManager.CurrentFrameNo);
        }
    }
}
