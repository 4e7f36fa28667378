using SelneTro.Bll.Factoty;
using SelneTro.Bll.Services;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ProjectManagementModel;
using SelneTro.Models.Model.RatioModel;
using SelneTro.Models.OperationFlow;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace SelneTro.Bll.Bridge
{
    /// <summary>
    /// The project side of the bridge: does each timeline edit on the operation log through the
    /// OptManager services, sends the engine commands, keeps the undo stack and raises the
    /// ProjectOperEntity events the timeline redraws from. Text and animation items live on text
    /// tracks ("Track1", "Track2", ...) as track filters whose ID is the ID of the item's clip.
    /// </summary>
    public partial class ProjectBridge
    {
        public const string MainTrack = "Track0";
        public const string MusicTrack = "AudioTrack1";

        private readonly ISelneTroClient m_client;
        private readonly ProjectManagerImpl m_projectManager;
        private readonly object m_lock = new object();
        private OptManager m_opt;
        private ProjectManagementModel m_project;
        private Action<ProjectOperEntity> m_onEvent;
        // Events of the running edit, raised once its lock is left.
        private List<ProjectOperEntity> m_pending;
        // Text tracks in the order the timeline numbers them (TrackLevel 1 = first).
        private List<AddTrackContent> m_textTracks = new List<AddTrackContent>();
        // The text and animation clips the timeline items hold, by ID.
        private Dictionary<string, AddClipContent> m_texts = new Dictionary<string, AddClipContent>();
        private readonly Stack<Snapshot> m_undo = new Stack<Snapshot>();
        private readonly Stack<Snapshot> m_redo = new Stack<Snapshot>();

        public ProjectBridge(ISelneTroClient client, ProjectManagerImpl projectManager)
        {
            m_client = client;
            m_projectManager = projectManager;
            m_opt = new OptManager(client);
        }

        public OptManager Opt { get { return m_opt; } }

        private IOperatorData Data { get { return m_opt.OptData; } }

        private OperationLog Logs { get { return m_opt.OptData.Logs; } }

        private TrackVideos Videos { get { return m_opt.OptData.Logs._videos; } }

        #region events and engine

        public void SetProjectOperEvent(object data)
        {
            m_onEvent = (data as ProjectOperEventEntity)?.OnProjectOperEvent;
        }

        private void Raise(ProjectOperStatus status, Action<ProjectOperEntity> fill = null)
        {
            var oper = new ProjectOperEntity { Status = status };
            fill?.Invoke(oper);
            if (m_pending != null && Monitor.IsEntered(m_lock))
                m_pending.Add(oper);
            else
                m_onEvent?.Invoke(oper);
        }

        private void Send(List<IAction> actions)
        {
            if (actions != null && actions.Count > 0)
                m_opt.Transmitter.SendContent(CommandBuilder.BuildMultActionCommand(actions));
        }

        private void Send(MovieCommand command, object content)
        {
            m_opt.Transmitter.SendContent(CommandBuilder.BuildCommand(command, content));
        }

        /// <summary>
        /// Runs a service call on the pool, so its continuations never wait for the UI thread that
        /// is blocked here.
        /// </summary>
        private static T Run<T>(Func<Task<T>> call)
        {
            return Task.Run(call).Result;
        }

        #endregion

        #region times

        /// <summary>
        /// Last frame of the main track (length - 1); 0 when it is empty.
        /// </summary>
        public int GetProjectTotalTime()
        {
            var last = Videos.LastOrDefault();
            var inOut = ClipHelper.GetInOutInTrack(last, Videos);
            return inOut == null ? 0 : inOut.Item2;
        }

        private int StartOf(AddClipContent clip)
        {
            var inOut = ClipHelper.GetInOutInTrack(clip, Videos);
            return inOut == null ? -1 : inOut.Item1;
        }

        /// <summary>
        /// Clip numbers follow the track order again after an insert, removal or move.
        /// </summary>
        private void Renumber()
        {
            for (int i = 0; i < Videos.Count; i++)
                Videos[i].Index = i;
        }

        #endregion

        #region undo

        private class Snapshot
        {
            public OperationLog Log;
            public List<AddTrackContent> Tracks;
            public Dictionary<string, AddClipContent> Texts;
        }

        /// <summary>
        /// Runs one undoable edit: the state before it goes on the undo stack. An edit that
        /// raised nothing did nothing (its item was not found) and leaves the stacks as they were.
        /// Its events are raised after the lock is left (they are delivered synchronously on the
        /// UI thread).
        /// </summary>
        public void Edit(Action edit)
        {
            List<ProjectOperEntity> raised;
            lock (m_lock)
            {
                var before = TakeSnapshot();
                m_pending = new List<ProjectOperEntity>();
                edit();
                raised = m_pending;
                m_pending = null;
                if (raised.Count > 0)
                {
                    m_undo.Push(before);
                    m_redo.Clear();
                    m_projectManager.Changed = true;
                }
            }
            foreach (var oper in raised)
                m_onEvent?.Invoke(oper);
        }

        public bool CanUndo { get { return m_undo.Count > 0; } }

        public bool CanRedo { get { return m_redo.Count > 0; } }

        public void Undo()
        {
            Action raise;
            lock (m_lock)
            {
                if (m_undo.Count == 0) return;
                m_redo.Push(TakeSnapshot());
                raise = Install(m_undo.Pop());
            }
            raise();
        }

        public void Redo()
        {
            Action raise;
            lock (m_lock)
            {
                if (m_redo.Count == 0) return;
                m_undo.Push(TakeSnapshot());
                raise = Install(m_redo.Pop());
            }
            raise();
        }

        private Snapshot TakeSnapshot()
        {
            var map = new Dictionary<object, object>();
            var log = new OperationLog();
            log._filters.AddRange(Logs._filters.Select(f => Copy(f, map)));
            log._transitions.AddRange(Logs._transitions.Select(t => Copy(t, map)));
            foreach (var clip in Videos)
            {
                var copy = Copy(clip, map);
                copy.EffectIds = clip.EffectIds.Select(f => map.ContainsKey(f) ? (AddFilterContent)map[f] : f).ToList();
                log._videos.Add(copy);
            }
            log._Audios.AddRange(Logs._Audios.Select(a => new AudioClipContent
            {
                ClipData = Copy(a.ClipData, map),
                TranContent = a.TranContent,
                Effects = a.Effects.ToList(),
                AudioVolume = a.AudioVolume
            }));
            log._SeparationAudios.AddRange(Logs._SeparationAudios);
            log._DefaultAudio = Logs._DefaultAudio;
            return new Snapshot
            {
                Log = log,
                Tracks = m_textTracks.ToList(),
                Texts = m_texts.Values.Select(t => Copy(t, map)).ToDictionary(t => t.ID)
            };
        }

        /// <summary>
        /// Copies the settable properties of a content object; the material it came from is shared.
        /// </summary>
        private static T Copy<T>(T source, Dictionary<object, object> map) where T : class
        {
            if (source == null) return null;
            var copy = (T)Activator.CreateInstance(source.GetType());
            foreach (var p in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    p.SetValue(copy, p.GetValue(source));
            }
            map[source] = copy;
            return copy;
        }

        /// <summary>
        /// Makes a saved state the current one: the engine is cleared and given the whole project
        /// again, and the timeline is rebuilt from it.
        /// </summary>
        private Action Install(Snapshot snapshot)
        {
            SetLog(snapshot.Log);
            m_textTracks = snapshot.Tracks;
            m_texts = snapshot.Texts;
            m_projectManager.Changed = true;
            return RebuildAll();
        }

        private void SetLog(OperationLog log)
        {
            ((OptData)m_opt.OptData).Logs = log;
            if (m_project != null)
                m_project._OperationLogs = new List<OperationLog> { log };
        }

        /// <summary>
        /// Returns the raising of the timeline events, to be done once the lock is left (events are
        /// delivered synchronously on the UI thread).
        /// </summary>
        private Action RebuildAll()
        {
            Renumber();
            var actions = new List<IAction> { new JsonActionBase(MovieCommand.CLEAR_PROJECT, string.Empty) };
            actions.AddRange(m_textTracks.Select(t => (IAction)new JsonActionBase(MovieCommand.ADD_TRACK, t)));
            actions.AddRange(Videos.Select(c => (IAction)new JsonActionBase(MovieCommand.AddVideo, c)));
            actions.AddRange(Logs._transitions.Select(t => (IAction)new JsonActionBase(MovieCommand.ADD_TRANSITION, t)));
            actions.AddRange(Logs._filters.Select(f => (IAction)new JsonActionBase(MovieCommand.ADD_FILTER, f)));
            // The property panel's filters (colour, LUT, rotation, flips) of each clip, at its place.
            foreach (var clip in Videos.Where(c => c.AttributeInfo != null))
            {
                var info = clip.AttributeInfo;
                foreach (var f in new[] { info.FilterBsc, info.LutFilter, info.FilterRotate, info.FilterFlipH, info.FilterFlipV }.Where(f => f != null))
                {
                    f.Index = clip.Index;
                    f.TrackID = clip.TrackID;
                    actions.Add(new JsonActionBase(MovieCommand.ADD_FILTER, f));
                }
            }
            actions.AddRange(Logs._Audios.Select(a => (IAction)new JsonActionBase(MovieCommand.ADD_CLIP, a.ClipData)));
            Send(actions);

            var media = new RestoreProjectEntity { Type = RestoreEnum.Media };
            media.ProjectOpers.AddRange(Videos.Select(c => new ProjectOperEntity { Status = ProjectOperStatus.MedisAdd, ClipContent = c }));
            media.ProjectOpers.AddRange(Logs._transitions.Select(t => new ProjectOperEntity
            {
                Status = ProjectOperStatus.TransitionAdd,
                TransitionContent = t,
                Tag = Thumb(t.RawModel)
            }));
            var text = new RestoreProjectEntity { Type = RestoreEnum.Text };
            text.ProjectOpers.AddRange(m_textTracks.Select(t => new ProjectOperEntity { Status = ProjectOperStatus.TrackAdd, TrackContent = t }));
            text.ProjectOpers.AddRange(m_texts.Values.Select(t => new ProjectOperEntity { Status = TextAddStatus(t), ClipContent = t }));
            var effects = new RestoreProjectEntity { Type = RestoreEnum.MediaEffect };
            foreach (var clip in Videos)
            {
                if (clip.EffectIds.Any(f => IsEffect(f.RawModel, false)))
                    effects.ProjectOpers.Add(new ProjectOperEntity { Status = ProjectOperStatus.MedisEffectChange, ClipContent = clip, Tag = true });
                if (clip.EffectIds.Any(f => IsEffect(f.RawModel, true)))
                    effects.ProjectOpers.Add(new ProjectOperEntity { Status = ProjectOperStatus.MedisMotionChange, ClipContent = clip, Tag = true });
            }
            var audio = new RestoreProjectEntity { Type = RestoreEnum.Audio };
            audio.ProjectOpers.AddRange(Logs._Audios.Select(a => new ProjectOperEntity { Status = ProjectOperStatus.AudioAdd, AudioContent = a }));

            int total = GetProjectTotalTime();
            return () =>
            {
                Raise(ProjectOperStatus.ClearAll);
                Raise(ProjectOperStatus.RestoreProject, e =>
                {
                    e.Tag = new List<RestoreProjectEntity> { audio, media, text, effects };
                    e.TotalTime = total;
                });
            };
        }

        #endregion

        #region project

        public bool CreateProject(AspectRatioModel ratio)
        {
            lock (m_lock)
            {
                m_project = m_projectManager.CreateProject(ratio);
                m_opt = new OptManager(m_client);
                SetLog(m_project._OperationLogs[0]);
                m_textTracks = new List<AddTrackContent>();
                m_texts = new Dictionary<string, AddClipContent>();
                m_undo.Clear();
                m_redo.Clear();
                Send(MovieCommand.CLEAR_PROJECT, string.Empty);
            }
            Raise(ProjectOperStatus.ClearAll);
            Raise(ProjectOperStatus.CreateProject);
            Raise(ProjectOperStatus.ChangeAspectRatio, e => e.AspectRatio = ratio);
            return true;
        }

        /// <summary>
        /// Opens a saved project (Tuple of file and whether it is an automatic backup) and rebuilds
        /// the engine and the timeline from its log; replies whether it opened.
        /// </summary>
        public bool RestoreProject(Tuple<string, bool> file)
        {
            ProjectManagementModel project;
            string error;
            if (file == null || !m_projectManager.OpenProject(file.Item1, out project, out error))
                return false;
            if (file.Item2)
                m_projectManager.ResetProject(project, true);
            Action raise;
            lock (m_lock)
            {
                m_project = project;
                m_opt = new OptManager(m_client);
                var log = project._OperationLogs?.LastOrDefault() ?? new OperationLog();
                SetLog(log);
                // The file holds a clip's effects apart from the log's filters: they are one object again.
                foreach (var clip in log._videos)
                    clip.EffectIds = clip.EffectIds.Select(e => log._filters.FirstOrDefault(f => f.ID == e.ID) ?? e).ToList();
                m_undo.Clear();
                m_redo.Clear();
                // Text items are the filters on text tracks; the tracks follow from them.
                m_texts = log._filters.Where(f => IsTextTrack(f.TrackID) && !(f is AnimationModel)).Select(f => new AddClipContent
                {
                    ID = f.ID,
                    In = f.In,
                    Out = f.Out,
                    Title = f.Title,
                    TrackID = f.TrackID,
                    BeginTime = f.BeginTime,
                    EndTime = f.EndTime,
                    RawModel = f.RawModel
                }).ToDictionary(t => t.ID);
                m_textTracks = m_texts.Values.Select(t => t.TrackID).Distinct()
                    .OrderBy(id => int.Parse(id.Substring(5)))
                    .Select(id => new AddTrackContent(TrackType.composite, id)).ToList();
                raise = RebuildAll();
            }
            raise();
            return true;
        }

        public bool IsNewProject()
        {
            return string.IsNullOrEmpty(m_projectManager.CurrentProject?.SavePath);
        }

        public bool ProjectChanged()
        {
            return m_projectManager.Changed;
        }

        /// <summary>
        /// Saves to path; with none, where it was saved last, or (save as, never saved) where the
        /// user picks in the save dialog. False when no path is given or picked, or the save failed.
        /// </summary>
        public bool SaveProject(string path, bool isSaveAs)
        {
            if (string.IsNullOrEmpty(path) && !isSaveAs)
                path = m_project?.SavePath;
            if (string.IsNullOrEmpty(path))
                path = FileOpration.SaveFileByCommDialog(null, "(file)|*.mmm", null, m_project?.Name, ".mmm");
            if (string.IsNullOrEmpty(path)) return false;
            var project = m_project;
            string error;
            return isSaveAs
                ? m_projectManager.SaveAsProject(path, project, out error)
                : m_projectManager.SaveProject(path, project, out error);
        }

        #endregion

        #region shared rules

        private static string Thumb(MaterialModel material)
        {
            return material?.ThumImagePath ?? string.Empty;
        }

        private static bool IsMotion(MaterialModel material)
        {
            return material != null && (material._Type == MaterialType.Motion || material._Type == MaterialType.PanAndZoom
                || material._Type == MaterialType.PanAndZoomEffect || material._Type == MaterialType.Pan_Scan);
        }

        /// <summary>
        /// A clip effect of the given kind (motion or not); titles and texts are not effects.
        /// </summary>
        private static bool IsEffect(MaterialModel material, bool motion)
        {
            if (material == null || !string.IsNullOrEmpty(material.TextType) || material._Type == MaterialType.Text
                || material._Type == MaterialType.Title || material._Type == MaterialType.Transition)
                return false;
            return IsMotion(material) == motion;
        }

        private static bool IsAnimation(AddClipContent clip)
        {
            var type = clip.RawModel?._Type;
            return type == MaterialType.Animation || type == MaterialType.animation || type == MaterialType.Animations;
        }

        private static ProjectOperStatus TextAddStatus(AddClipContent clip)
        {
            return IsAnimation(clip) ? ProjectOperStatus.AddTextAnimation : ProjectOperStatus.AddText;
        }

        private static bool IsTextTrack(string trackId)
        {
            int level;
            return trackId != null && trackId.StartsWith("Track") && int.TryParse(trackId.Substring(5), out level) && level >= 1;
        }

        #endregion
    }
}
