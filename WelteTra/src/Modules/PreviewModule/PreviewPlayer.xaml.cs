/*
 * Shows a hover preview popup that plays materials and help videos through the shared preview
 * playback service. When the control loads, it opens a movie service tied to the play panel's
 * window handle and keeps that window's size matched to the panel. Messenger messages then show or
 * hide the popup at a screen point. Each show rebuilds a one-track timeline from nothing: remove
 * the track, add Track0, add the clips with an optional filter or transition, then send an
 * auto-play command. Hiding pauses playback and, for effects and transitions, first saves a
 * preview project file if none exists yet.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using System.Collections.Generic;
using System.IO;
using Interface = SelneTro.Models.Interfaces;
using Model = SelneTro.Models.Model;
using Services = SelneTro.Bll.Services;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.EnumType;
using SelneTro.Bll.Factoty;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using SelneTro.Bll.CoreServices;
using System.Linq;
using System.Threading;

namespace WelteTra.Modules.PreviewModule
{
    /// <summary>
    /// PreviewPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewPlayer : UserControl, IView
    {
        string m_effectClip; //效果测试片段
        /// <summary>
        /// First clip of the transition preview, placed at index 0. It and the other clip paths
        /// stay null until the Loaded handler runs, so previews must not be built before the
        /// control has loaded.
        /// </summary>
        string m_tranClipA;
        /// <summary>
        /// Second clip of the transition preview, placed at index 1. It is also the source video
        /// for pan-and-zoom previews.
        /// </summary>
        string m_tranClipB;
        /// <summary>
        /// Window handle of the play panel, sent as WindowID when the movie service is opened so
        /// playback renders into that panel.
        /// </summary>
        int PlayHandle = 0;
        /// <summary>
        /// Material most recently passed to ResetMovie. The effect, transition and pan-and-zoom
        /// builders read its name, effect name and EffectJson, and hiding the popup checks its type
        /// to decide whether to save a project.
        /// </summary>
        MaterialModel m_model;
        /// <summary>
        /// Set by the "IsTextEditMsg" message. While true, the popup is placed to the left of the
        /// hover point instead of to its right.
        /// </summary>
        bool m_isTextEditOpened = false;
        /// <summary>
        /// Name under which this view identifies itself through IView.
        /// </summary>
        public string ModuleName
        {
            get
            {
                return "PreviewPlayer";
            }
        }

        /// <summary>
        /// Region the view is placed in, the preview region.
        /// </summary>
        public string RegionName
        {
            get
            {
                return RegionNames.PreviewRegion;
            }
        }

        public void Activate()
        {
        }
        object _lock = new Object();
        public PreviewPlayer()
        {
            InitializeComponent();
            // Service setup waits for Loaded, because the panel's window handle and layout size
            // are needed to open the movie and to size its window.
            this.Loaded += (s, e) =>
            {
                // Registered inside Loaded, so resize commands are only sent once the service has
                // been opened. The IsLoaded check also skips events raised after the control
                // unloads.
                this.playPanel.SizeChanged += (ss, ee) =>
                {
                    if (this.IsLoaded)
                    {
                        ResizeWin rw = new ResizeWin
                        {
                            Width = this.playPanel.Width,
                            Height = this.playPanel.Height
                        };
                        string command = CommandBuilder.BuildCommand(MovieCommand.ResizeWin, rw);
                        bool result = SelneTroClient.PreviewContext.PlayControl(command);
                    }
                };
                // Read here rather than in the constructor, so the handle belongs to the panel
                // after it has been loaded.
                PlayHandle = playPanel.Handle.ToInt32();
                m_effectClip = Path.Combine(PathUtils.ResCachePath, "BaseVideo", "preview1.webm");
                m_tranClipA = Path.Combine(PathUtils.ResCachePath, "BaseVideo", "preview2.webm");
                m_tranClipB = Path.Combine(PathUtils.ResCachePath, "BaseVideo", "preview3.webm");
                // The cif_320p_25 profile sets the 25 fps rate that the fixed frame counts below
                // rely on; for example, 124 is the last frame of a 5 second clip.
                var openContent = new OpenMovieContent
                {
                    Profile = "cif_320p_25",
                    WindowID = PlayHandle,
                    CachePath = PathUtils.CachePath
                };
                string openCommand = CommandBuilder.BuildCommand(MovieCommand.OpenMovie, openContent);
                // Every later SendCommand and PlayControl call goes to the service created here;
                // the result is not checked.
                bool re = SelneTroClient.PreviewContext.CreateService(openCommand);
            };
            Messenger.Default.Register<bool>(this, "IsTextEditMsg", args => { m_isTextEditOpened = args; });
            // The tuple holds the hover point in screen coordinates, the material, and whether the
            // popup should be shown or hidden.
            Messenger.Default.Register<Tuple<System.Windows.Point, MaterialModel, Visibility>>(this, Model.EnumType.MessageTokenType.ViewMaterialPreview, args =>
            {
                // Invoke runs the body synchronously on this control's UI thread, since the
                // canvas, popup and text box may only be touched there.
                this.Dispatcher.Invoke(() =>
                {
                    if (args.Item3 == Visibility.Visible)
                    {
                        // An effect or pan-and-zoom entry named "None" has nothing to preview, so
                        // the popup stays closed.
                        if (args.Item2.DisplayName == "None" && (args.Item2._Type == MaterialType.EFFECT || args.Item2._Type == MaterialType.PanAndZoom))
                        {
                            return;
                        }
                        // Materials that are not downloaded are not previewed, because their files
                        // may not exist locally.
                        if (!args.Item2.IsDownload)
                        {
                            return;
                        }
                        // Converts the screen point into canvas coordinates so Canvas.SetLeft and
                        // SetTop can place the popup at the cursor.
                        System.Windows.Point p = this.CvsPreview.PointFromScreen(args.Item1);
                        if (m_isTextEditOpened)
                        {
                            // Shifting left by MaxWidth makes the popup's right edge fall at the
                            // hover point. For example, p.X = 500 with MaxWidth 320 gives Left =
                            // 180.
                            Canvas.SetLeft(this.preview, p.X - this.preview.MaxWidth);
                        }
                        else
                        {
                            Canvas.SetLeft(this.preview, p.X);
                        }
                        Canvas.SetTop(this.preview, p.Y);
                        // The timeline is rebuilt before the popup becomes visible, so the
                        // previous clip is replaced first.
                        ResetMovie(args.Item2);
                        this.preview.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // A hide message for a popup that is already hidden does nothing, which
                        // avoids extra pause commands and saves.
                        if (this.preview.Visibility == Visibility.Visible)
                        {
                            // m_model is the last material shown through ResetMovie. A help video
                            // does not change it, so the check applies to the last material rather
                            // than to whatever was just on screen.
                            if (m_model != null)
                            {
                                if (m_model._Type == MaterialType.EFFECT || m_model._Type == MaterialType.Transition)
                                {
                                    // Runs before Pause, while the timeline built for this effect
                                    // or transition is still loaded in the service.
                                    SaveProject();
                                }
                            }
                            string command = CommandBuilder.BuildCommand(MovieCommand.Pause, null);
                            bool result = SelneTroClient.PreviewContext.PlayControl(command);
                            this.preview.Visibility = Visibility.Hidden;
                        }
                    }
                });
            });
            // Works the same way as the material preview handler, but the tuple carries a help
            // video id instead of a material, and hiding never saves a project.
            Messenger.Default.Register<Tuple<System.Windows.Point, Visibility, Model.EnumType.HelpVideoEnum>>(this, Model.EnumType.MessageTokenType.ViewHelpVideoPreview, args =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (args.Item2 == Visibility.Visible)
                    {
                        System.Windows.Point p = this.CvsPreview.PointFromScreen(args.Item1);
                        if (m_isTextEditOpened)
                        {
                            Canvas.SetLeft(this.preview, p.X - this.preview.MaxWidth);
                        }
                        else
                        {
                            Canvas.SetLeft(this.preview, p.X);
                        }
                        Canvas.SetTop(this.preview, p.Y);
                        ResetHelpMovie(args.Item3);
                        this.preview.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (this.preview.Visibility == Visibility.Visible)
                        {
                            string command = CommandBuilder.BuildCommand(MovieCommand.Pause, null);
                            bool result = SelneTroClient.PreviewContext.PlayControl(command);
                            this.preview.Visibility = Visibility.Hidden;
                        }
                    }
                });
            });
        }
        #region 素材预览
        /// <summary>
        /// Clears the service's timeline and loads content chosen by the material's type. Effects,
        /// pan-and-zoom and transitions use the built-in sample clips, and any other type plays the
        /// material's own file. Each branch ends by auto-playing at position 1.
        /// </summary>
        public void ResetMovie(MaterialModel model)
        {
            m_model = model;
            // Must follow the assignment above, because the name comes from m_model.
            this.txtName.Text = m_model.DisplayName;
            if (model._Type == MaterialType.EFFECT)//特效素材
            {
                PreviewEffect();
            }
            else if (model._Type == MaterialType.PanAndZoom)//pand&Zoom 
            {
                PreviewPandAndZoom();
            }
            else if (model._Type == MaterialType.Transition)//转场预览
            {
                PreviewTransition();
            }
            else//视频文件预览
            {
                // Removing the track first keeps the new clip from being added next to the clips
                // of the previous preview.
                string command = CommandBuilder.BuildCommand(MovieCommand.RemoveTrack, null);
                bool result = SelneTroClient.PreviewContext.SendCommand(command);
                var addTrack = new AddTrackContent(TrackType.video, "Track0", true);
                command = CommandBuilder.BuildCommand(MovieCommand.AddTrack, addTrack);
                result = SelneTroClient.PreviewContext.SendCommand(command);
                var filePath = model.PreviewPath;
                var plugID = "avformat";
                // Only Media items in the Pictures category use the freeimage service; every other
                // file, including text videos, is opened with avformat.
                if (model._Type == MaterialType.Media)
                {
                    if (model.Category == MediaType.Pictures)
                    {
                        plugID = "freeimage";
                    }
                }
                // Out is the index of the last frame. For example, a FpsLength of 125 gives Out =
                // "124".
                var endTime = (model.FpsLength - 1).ToString();
                if (model._Type == MaterialType.Text)
                {
                    // Text materials play their rendered text video instead of PreviewPath.
                    filePath = model.TextVideoPath;
                }
                var addClip = new AddClipContent
                {
                    In = "0",
                    Out = endTime,
                    Index = 0,
                    MltService = plugID,
                    Resource = filePath,
                    Title = model.EffectName,
                    Type = ClipType.video.ToString(),
                    TrackID = "Track0"
                };
                command = CommandBuilder.BuildCommand(MovieCommand.AddClip, addClip);
                result = SelneTroClient.PreviewContext.SendCommand(command);
                //2020-09-27,MLT返回时刷新boolean不稳定，干脆采取自动播放
                RePlayContent rp = new RePlayContent()
                {
                    AutoPlay = true,
                    Height = (int)playPanel.Height,
                    Width = (int)playPanel.Width,
                    Position = 1
                };
                command = CommandBuilder.BuildCommand(MovieCommand.Play, rp);
                bool ret = SelneTroClient.PreviewContext.PlayControl(command);
            }
        }
        #endregion
        /// <summary>
        /// Plays the help video whose file name matches the enum name. It rebuilds Track0 the same
        /// way as a material preview and sizes the clip from the file's measured length.
        /// </summary>
        private void ResetHelpMovie(Model.EnumType.HelpVideoEnum helpVideoEnum)
        {
            this.txtName.Text = helpVideoEnum.ToString();
            string command = CommandBuilder.BuildCommand(MovieCommand.RemoveTrack, null);
            bool result = SelneTroClient.PreviewContext.SendCommand(command);
            var addTrack = new AddTrackContent(TrackType.video, "Track0", true);
            command = CommandBuilder.BuildCommand(MovieCommand.AddTrack, addTrack);
            result = SelneTroClient.PreviewContext.SendCommand(command);

            var filePath = Path.Combine(PathUtils.HelpVideoAppPath, $"{helpVideoEnum}.webm");
            var plugID = "avformat";
            // The clip length is read from the file itself. Length - 1 below is its last frame
            // index, as in the material path.
            Model.PropertiesInfo info = SelneTro.Bll.Services.FileOpration.GetVideoProperties(filePath, null,0);
            var endTime = (info.Video.Length - 1).ToString();
            var addClip = new AddClipContent
            {
                In = "0",
                Out = endTime,
                Index = 0,
                MltService = plugID,
                Resource = filePath,
                Title = txtName.Text,
                Type = ClipType.video.ToString(),
                TrackID = "Track0"
            };
            command = CommandBuilder.BuildCommand(MovieCommand.AddClip, addClip);
            result = SelneTroClient.PreviewContext.SendCommand(command);
            //2020-09-27,MLT返回时刷新boolean不稳定，干脆采取自动播放
            RePlayContent rp = new RePlayContent()
            {
                AutoPlay = true,
                Height = (int)playPanel.Height,
                Width = (int)playPanel.Width,
                Position = 1
            };
            command = CommandBuilder.BuildCommand(MovieCommand.Play, rp);
            bool ret = SelneTroClient.PreviewContext.PlayControl(command);
        }
        /// <summary>
        /// Forwards panel size changes to ResizeWin so the playback window keeps the panel's size.
        /// </summary>
        private void playPanel_SizeChanged(object sender, EventArgs e)
        {
            ResizeWin();
        }

        /// <summary>
        /// Plays the fixed sample clip with the selected effect applied. The clip and the filter
        /// are sent together in one multi-action command, so the filter exists as soon as the clip
        /// does.
        /// </summary>
        private void PreviewEffect()
        {
            var command = CommandBuilder.BuildCommand(MovieCommand.RemoveTrack, null);
            bool result = SelneTroClient.PreviewContext.SendCommand(command);
            var addTrack = new AddTrackContent(TrackType.video, "Track0", true);
            command = CommandBuilder.BuildCommand(MovieCommand.AddTrack, addTrack);
            result = SelneTroClient.PreviewContext.SendCommand(command);
            var actions = new List<Interface.IAction>();
            var filePath = m_effectClip;
            var plugID = "avformat";  // 124 = 5s * cif_320p_25
            var endTime = 124.ToString();
            var addClip = new AddClipContent
            {
                In = "0",
                Out = endTime,
                Index = 0,
                MltService = plugID,
                Resource = filePath,
                Title = m_model.DisplayName,
                Type = ClipType.video.ToString(),
                TrackID = "Track0"
            };
            JsonActionBase action = new JsonActionBase(MovieCommand.AddClip, addClip);
            actions.Add(action);
            // EffectJson entries become filter properties, with each key and value boxed to object
            // to fit AddFilterContent.Property.
            var propertys = m_model.EffectJson.ToDictionary(a => (object)a.Key, a => (object)a.Value);
            // The filter shares the clip's In and Out, so the effect covers every frame from 0 to
            // 124.
            var addFilter = new AddFilterContent
            {
                In = addClip.In,
                Out = addClip.Out,
                Title = m_model.EffectName,
                TrackID = "Track0",
                Property = propertys,
                Index = 0
            };
            JsonActionBase action1 = new JsonActionBase(MovieCommand.AddFilter, addFilter);
            actions.Add(action1);

            command = CommandBuilder.BuildMultActionCommand(actions);
            result = SelneTroClient.PreviewContext.SendCommand(command);
            //2020-09-27,MLT返回时刷新boolean不稳定，干脆采取自动播放
            RePlayContent rp = new RePlayContent()
            {
                AutoPlay = true,
                Height = (int)playPanel.Height,
                Width = (int)playPanel.Width,
                Position = 1
            };
            command = CommandBuilder.BuildCommand(MovieCommand.Play, rp);
            bool ret = SelneTroClient.PreviewContext.PlayControl(command);
            // Blocks the calling thread for 400 ms after play starts. Because this runs inside the
            // Dispatcher.Invoke handler, the UI thread is paused for that time.
            System.Threading.Thread.Sleep(400);
        }
        /// <summary>
        /// Puts sample clips A and B one after the other on Track0 and adds the selected transition
        /// between indexes 0 and 1, all in a single multi-action command.
        /// </summary>
        private void PreviewTransition()
        {
            var command = CommandBuilder.BuildCommand(MovieCommand.RemoveTrack, null);
            bool result = SelneTroClient.PreviewContext.SendCommand(command);
            var addTrack = new AddTrackContent(TrackType.video, "Track0", true);
            command = CommandBuilder.BuildCommand(MovieCommand.AddTrack, addTrack);
            result = SelneTroClient.PreviewContext.SendCommand(command);
            var actions = new List<Interface.IAction>();
            IAction clipAAction = GetAddClipAction(m_tranClipA, 0);
            IAction clipBAction = GetAddClipAction(m_tranClipB, 1);
            // With tranTime 2, fps 25 and the default Cut type, GetAddTranAction sets both In and
            // Out to 25 frames.
            IAction tranAction = GetAddTranAction("Track0", 0, 1, 2, m_model, 25);
            actions.Add(clipAAction);
            actions.Add(clipBAction);
            actions.Add(tranAction);
            command = CommandBuilder.BuildMultActionCommand(actions);
            result = SelneTroClient.PreviewContext.SendCommand(command);
            RePlayContent rp = new RePlayContent()
            {
                AutoPlay = true,
                Height = (int)playPanel.Height,
                Width = (int)playPanel.Width,
                Position = 1
            };
            command = CommandBuilder.BuildCommand(MovieCommand.Play, rp);
            bool ret = SelneTroClient.PreviewContext.PlayControl(command);
        }
        /// <summary>
        /// Same as PreviewEffect, but the source is clip B and Out is its measured length. When the
        /// length cannot be read, Out falls back to 124. The filter built from EffectJson spans the
        /// whole clip.
        /// </summary>
        private void PreviewPandAndZoom()
        {
            var command = CommandBuilder.BuildCommand(MovieCommand.RemoveTrack, null);
            bool result = SelneTroClient.PreviewContext.SendCommand(command);
            var addTrack = new AddTrackContent(TrackType.video, "Track0", true);
            command = CommandBuilder.BuildCommand(MovieCommand.AddTrack, addTrack);
            result = SelneTroClient.PreviewContext.SendCommand(command);
            var actions = new List<Interface.IAction>();
            var filePath = m_tranClipB;
            var endTime = 124.ToString();
            var info = SelneTro.Bll.Services.FileOpration.GetVideoProperties(m_tranClipB, "", 0);
            if (info != null && info.Video != null)
            {
                // Unlike the material and help paths, the measured length is used here without
                // subtracting 1.
                endTime = info.Video.Length.ToString();
            }
            var plugID = "avformat";
            var addClip = new AddClipContent
            {
                In = "0",
                Out = endTime,
                Index = 0,
                MltService = plugID,
                Resource = filePath,
                Title = m_model.DisplayName,
                Type = ClipType.video.ToString(),
                TrackID = "Track0"
            };
            JsonActionBase action = new JsonActionBase(MovieCommand.AddClip, addClip);
            actions.Add(action);
            var propertys = m_model.EffectJson.ToDictionary(a => (object)a.Key, a => (object)a.Value);
            var addFilter = new AddFilterContent
            {
                In = addClip.In,
                Out = addClip.Out,
                Title = m_model.EffectName,
                TrackID = "Track0",
                Property = propertys,
                Index = 0
            };
            JsonActionBase action1 = new JsonActionBase(MovieCommand.AddFilter, addFilter);
            actions.Add(action1);
            command = CommandBuilder.BuildMultActionCommand(actions);
            result = SelneTroClient.PreviewContext.SendCommand(command);
            RePlayContent rp = new RePlayContent()
            {
                AutoPlay = true,
                Height = (int)playPanel.Height,
                Width = (int)playPanel.Width,
                Position = 1
            };
            command = CommandBuilder.BuildCommand(MovieCommand.Play, rp);
            bool ret = SelneTroClient.PreviewContext.PlayControl(command);
            System.Threading.Thread.Sleep(400);
        }
        /// <summary>
        /// Asks the service to save the loaded timeline to the material's PreviewPath, but only if
        /// no file is there yet, so an existing preview file is never overwritten. The service's
        /// reply is ignored.
        /// </summary>
        private void SaveProject()
        {
            if (File.Exists(m_model.PreviewPath))
            {
                return;
            }
            //保存预览工程文件
            var fName = m_model.PreviewPath;
            var saveProject = new ProjectContent { FileName = fName };
            var command = CommandBuilder.BuildCommand(MovieCommand.SaveProject, saveProject);
            if (SelneTroClient.PreviewContext.SendCommand(command))
            {
            }
        }
        /// <summary>
        /// Builds an AddClip action for a sample file on Track0 at the given position. Out is the
        /// file's measured video length, or 124 when properties cannot be read. The title comes
        /// from m_model, so ResetMovie must have run first.
        /// </summary>
        private Interface.IAction GetAddClipAction(string clipFile, int index)
        {
            var filePath = clipFile;
            var plugID = "avformat";
            var endTime = 124.ToString();
            var info = SelneTro.Bll.Services.FileOpration.GetVideoProperties(clipFile, "", 0);
            if (info != null && info.Video != null)
            {
                endTime = info.Video.Length.ToString();
            }
            var addClip = new AddClipContent
            {
                In = "0",
                Out = endTime,
                Index = index,
                MltService = plugID,
                Resource = filePath,
                Title = m_model.DisplayName,
                Type = ClipType.video.ToString(),
                TrackID = "Track0"
            };
            IAction action = new JsonActionBase(MovieCommand.AddClip, addClip);
            return action;
        }
        /// <summary>
        /// Builds an AddTransition action between two clip indexes on one track, with properties
        /// copied from the material's EffectJson. tranTime is in seconds and fps turns it into In
        /// and Out frame counts that depend on tranType.
        /// </summary>
        private Interface.IAction GetAddTranAction(string trackID, int clipAIndex, int clipBIndex, int tranTime, MaterialModel model, double fps,
          Model.EnumType.TransitionType tranType = Model.EnumType.TransitionType.Cut)
        {
            var propertys = new Dictionary<Object, Object>();
            // Dictionary.Add throws on a duplicate key, so EffectJson keys must be unique.
            foreach (var item in model.EffectJson)
            {
                propertys.Add(item.Key, item.Value);
            }
            string inTime = "";
            string outTime = "";
            switch (tranType)
            {
                case Model.EnumType.TransitionType.Cut:
                    // Dividing by 2.0 keeps fractions: tranTime 1 gives 0.5 and In = Out = "12.5"
                    // at 25 fps. A tranTime of 0 is raised to 1, giving 25 frames on each side
                    // instead of none.
                    double transHalfTime = tranTime / 2.0;
                    transHalfTime = transHalfTime == 0 ? 1 : transHalfTime;
                    inTime = (fps * transHalfTime).ToString();
                    outTime = (fps * transHalfTime).ToString();
                    break;
                case Model.EnumType.TransitionType.CutEntry:
                    // CutEntry puts the whole duration on the In side. For example, tranTime 2 at
                    // 25 fps gives In = "50" and Out = "0". CutGoOut does the reverse.
                    inTime = (fps * tranTime).ToString();
                    outTime = 0.ToString();
                    break;
                case Model.EnumType.TransitionType.CutGoOut:
                    inTime = 0.ToString();
                    outTime = (fps * tranTime).ToString();
                    break;
            }
            var addTran = new AddTransitionContent
            {
                In = inTime,
                Out = outTime,
                Index_A = clipAIndex,
                Index_B = clipBIndex,
                Title = model.EffectName,
                TrackID_A = trackID,
                TrackID_B = trackID,
                Property = propertys,
                TrackType = Model.EnumType.TransitionCategory.transVideo
            };
            JsonActionBase action = new JsonActionBase(MovieCommand.AddTransition, addTran);
            return action;
        }

        /// <summary>
        /// Sends the panel's current width and height to the service only after the control has
        /// loaded, and writes the new size to the console when the service accepts it.
        /// </summary>
        private void ResizeWin()
        {
            if (this.IsLoaded)
            {
                ResizeWin rw = new ResizeWin
                {
                    Width = this.playPanel.Width,
                    Height = this.playPanel.Height
                };
                string command = CommandBuilder.BuildCommand(MovieCommand.ResizeWin, rw);
                bool result = SelneTroClient.PreviewContext.PlayControl(command);
                if (result)
                {
                    Console.WriteLine("{0},{1}", rw.Width, rw.Height);
                }
            }
        }
    }
}
