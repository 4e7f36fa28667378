// Stand-in for the timeline and player of the video engine WelteTraServer: it keeps the tracks,
// clips, transitions and filters that the editor's commands describe, a play clock at the profile
// frame rate, and answers the editor's queries from them. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelteTraServer
{
    internal class Engine
    {
        private class Track
        {
            public string ID;
            public JObject Data;
            public readonly List<JObject> Clips = new List<JObject>();
        }

        private const string True = "true";

        private readonly object m_lock = new object();
        private readonly int m_port;
        private readonly List<Track> m_tracks = new List<Track>();
        private readonly List<JObject> m_transitions = new List<JObject>();
        private readonly List<JObject> m_filters = new List<JObject>();
        private double m_fps = 25;
        private string m_profile = string.Empty;
        private string m_logPath;

        private string m_state = "Stop";
        private int m_position;
        private int m_playFrom;
        private DateTime m_playStart;

        public Engine(int port)
        {
            m_port = port;
        }

        /// <summary>
        /// Runs one request line (all its actions, in order) and gives the reply line.
        /// </summary>
        public string Execute(string line)
        {
            JArray actions;
            try
            {
                JObject message = JObject.Parse(line);
                actions = message["Action"] as JArray
                    ?? (message["Command"] != null ? new JArray(message) : null);
            }
            catch (JsonException)
            {
                actions = null;
            }
            string reply;
            bool polling = actions != null && actions.All(a => Polls.Contains(Key((string)a["Command"] ?? string.Empty)));
            if (actions == null)
            {
                reply = "false";
            }
            else
            {
                bool ok = true;
                string value = True;
                foreach (JToken action in actions)
                {
                    string result;
                    try
                    {
                        result = Run((string)action["Command"] ?? string.Empty, action["Content"]);
                    }
                    catch (Exception ex) when (!(ex is OutOfMemoryException))
                    {
                        // a content the engine cannot use fails that action, as the engine would
                        result = null;
                    }
                    if (result == null)
                        ok = false;
                    else if (result != True)
                        value = result;
                }
                reply = value != True ? value : (ok ? True : "false");
            }
            // the player asks for its position many times a second: those requests are not logged
            if (!polling)
                Log(line, reply);
            return reply;
        }

        /// <summary>
        /// A command name in either spelling (ADD_CLIP / AddClip) reduced to one key.
        /// </summary>
        private static string Key(string command)
        {
            return command.Replace("_", string.Empty).ToLowerInvariant();
        }

        private static readonly HashSet<string> Polls = new HashSet<string> { "getplaycontrolframeindex", "pregetcurrentpos", "pregettotalframe", "pregetexportcurrentpos", "pregetexporttotalframe" };
        private static readonly HashSet<string> ClipAdd = new HashSet<string> { "addclip", "addvideo", "addvideoclip", "add", "appendnewclip", "addbackvedioclip", "batchaddclipuploadinfo", "insertrange" };
        private static readonly HashSet<string> ClipAlter = new HashSet<string> { "alterclip", "alertclip", "alter", "updatevideoclip", "altercomposeclip" };
        private static readonly HashSet<string> ClipDelete = new HashSet<string> { "deleteclip", "delclip", "delete", "deleteaudioclip", "batchdeletevideo", "deleterange" };
        private static readonly HashSet<string> FilterAdd = new HashSet<string> { "addfilter", "cmdaddfilter", "addfilternotstring", "addfiltercontent", "filter", "filtertext", "modifyfilter" };
        private static readonly HashSet<string> FilterAlter = new HashSet<string> { "updatefilter", "alterfilter", "alterfilternotstring", "updatefilterbaseattribute" };
        private static readonly HashSet<string> FilterDelete = new HashSet<string> { "deletefilter", "delfilter", "cmddeletefilter", "removefilter", "deletefiltercontent" };
        private static readonly HashSet<string> TransitionAdd = new HashSet<string> { "addtransition", "apptransadd", "addimagetransition" };
        private static readonly HashSet<string> TransitionDelete = new HashSet<string> { "deletetransition", "deltransition", "tracktransitionremove", "apptransdelete", "apptransdeletebatch" };

        private string Run(string command, JToken content)
        {
            string key = Key(command);
            JObject obj = content as JObject;
            switch (key)
            {
                // media queries and files: no timeline state, run outside the lock
                case "getinfo":
                case "getproperty":
                    return MediaProbe.Properties(Text(obj, "FileName"), Text(obj, "FileType"), Fps)?.ToString(Formatting.None) ?? string.Empty;
                case "hwaccel":
                case "gethwaccelability":
                    return MediaProbe.HwaccelAbility().ToString(Formatting.None);
                case "snap":
                case "snappic":
                case "createpreview":
                    return SnapPicture(obj) ? True : null;
                case "getaudiodata":
                    return MediaProbe.AudioData(Text(obj, "FileName"), Text(obj, "OutFile")) ? True : null;
            }

            lock (m_lock)
            {
                if (ClipAdd.Contains(key))
                    return Each(content, Insert);
                if (ClipAlter.Contains(key))
                    return Each(content, AlterClip);
                if (ClipDelete.Contains(key))
                    return Each(content, item => Remove(item, "clip"));
                if (FilterAdd.Contains(key))
                    return Each(content, item => Upsert(m_filters, item, false));
                if (FilterAlter.Contains(key))
                    return Each(content, item => Upsert(m_filters, item, true));
                if (FilterDelete.Contains(key))
                    return Each(content, item => Remove(item, "filter"));
                if (TransitionAdd.Contains(key))
                    return Each(content, item => Upsert(m_transitions, item, false));
                if (key == "altertransition")
                    return Each(content, item => Upsert(m_transitions, item, true));
                if (TransitionDelete.Contains(key))
                    return Each(content, item => Remove(item, "transition"));

                switch (key)
                {
                    case "addtrack":
                        return AddTrack(obj) != null ? True : null;
                    case "deletetrack":
                    case "removetrack":
                        RemoveTracks(Text(obj, "TrackID") ?? Text(obj, "ID"));
                        return True;

                    case "new":
                    case "openmovie":
                    case "clearproject":
                    case "closeproject":
                        if (key == "new" || key == "openmovie")
                            SetProfile(Text(obj, "Profile"));
                        m_tracks.Clear();
                        m_transitions.Clear();
                        m_filters.Clear();
                        m_state = "Stop";
                        m_position = 0;
                        return True;
                    case "saveproject":
                    case "saveprojectcpp":
                        return SaveProject(Text(obj, "FileName")) ? True : null;
                    case "log":
                        m_logPath = MediaProbe.LocalPath(Text(obj, "LogPath"));
                        return string.IsNullOrEmpty(m_logPath) ? null : True;

                    // player
                    case "play":
                    case "preplay":
                    case "replaycontrol":
                        Position();
                        if (obj?["Position"] != null)
                            m_position = Clamp((int)obj["Position"]);
                        SetState(((bool?)obj?["AutoPlay"] ?? true) ? "Playing" : "Pause");
                        return m_state;
                    case "pause":
                    case "prepause":
                        Position();
                        SetState(m_state == "Stop" ? "Stop" : "Pause");
                        return m_state;
                    case "stopcontrol":
                    case "prestop":
                        Position();
                        SetState("Stop");
                        return m_state;
                    case "seek":
                        Position();
                        m_position = Clamp(Int(obj != null ? obj["Position"] : content, m_position));
                        SetState(m_state);
                        return m_state;
                    case "prenextframe":
                    case "prelastframe":
                        Position();
                        m_position = Clamp(m_position + (key == "prenextframe" ? 1 : -1));
                        SetState(m_state == "Playing" ? "Pause" : m_state);
                        return m_state;

                    // player queries
                    case "getplaycontrolframeindex":
                    case "pregetcurrentpos":
                        return Position().ToString(CultureInfo.InvariantCulture);
                    case "pregettotalframe":
                        return Total().ToString(CultureInfo.InvariantCulture);
                    case "pregetexportcurrentpos":
                    case "pregetexporttotalframe":
                        // no export is ever started on this engine
                        return "0";
                }
            }
            // window, volume, consumer, suspend/resume and other settings that change nothing here
            return True;
        }

        private static string Text(JObject obj, string name)
        {
            return obj?[name]?.Type == JTokenType.Null ? null : (string)obj?[name];
        }

        /// <summary>
        /// A content is one item, or a list of items (DeleteRange, InsertRange, batch commands)
        /// that each say by their shape what they are.
        /// </summary>
        private string Each(JToken content, Func<JObject, bool> action)
        {
            var list = content as JArray;
            if (list == null)
                return content is JObject ? (action((JObject)content) ? True : null) : True;
            bool ok = true;
            foreach (JObject item in list.OfType<JObject>())
                ok &= Apply(item);
            return ok ? True : null;
        }

        /// <summary>
        /// One item of a batch: a delete (ClipID, FilterID, TransitionID), a transition
        /// (TrackID_A), a clip move (IndexNew), a clip (Resource, MltService, Type) or a filter.
        /// </summary>
        private bool Apply(JObject item)
        {
            if (item["ClipID"] != null)
                return Remove(item, "clip");
            if (item["FilterID"] != null)
                return Remove(item, "filter");
            if (item["TransitionID"] != null)
                return Remove(item, "transition");
            if (item["TrackID_A"] != null || item["Index_A"] != null)
                return Upsert(m_transitions, item, false);
            if (item["IndexNew"] != null)
                return AlterClip(item);
            if (item["Resource"] == null && item["MltService"] == null && item["Type"] == null)
                return Upsert(m_filters, item, false);
            return Insert(item);
        }

        #region timeline

        private double Fps
        {
            get { lock (m_lock) return m_fps; }
        }

        private void SetProfile(string profile)
        {
            m_profile = profile ?? string.Empty;
            // MLT profile names end with their rate: hdv_720_25p, cif_320p_25, atsc_1080p_30
            Match match = Regex.Match(m_profile, @"(\d+)p?$");
            double fps;
            // The rate comes only from the digits that end the profile name, and it is 25 when
            // there are no such digits or they fall outside 10 to 120. MLT itself reads
            // frame_rate_num and frame_rate_den from the profile. So dv_ntsc runs at 30000/1001
            // frames a second in MLT but at 25 here, and no rate here is ever fractional.
            m_fps = match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out fps) && fps >= 10 && fps <= 120 ? fps : 25;
        }

        private Track FindTrack(string id)
        {
            return m_tracks.FirstOrDefault(t => t.ID == id);
        }

        private Track AddTrack(JObject data)
        {
            string id = Text(data, "ID") ?? Text(data, "TrackID");
            if (string.IsNullOrEmpty(id))
                return null;
            Track track = FindTrack(id);
            if (track == null)
            {
                track = new Track { ID = id, Data = data };
                m_tracks.Add(track);
            }
            return track;
        }

        private void RemoveTracks(string id)
        {
            var removed = m_tracks.Where(t => id == null || t.ID == id).Select(t => t.ID).ToList();
            m_tracks.RemoveAll(t => removed.Contains(t.ID));
            m_filters.RemoveAll(f => id == null || (string)f["TrackID"] == id);
            m_transitions.RemoveAll(t => id == null || removed.Contains((string)t["TrackID"]) || removed.Contains((string)t["TrackID_A"]) || removed.Contains((string)t["TrackID_B"]));
        }

        private Track TrackOf(JObject clip)
        {
            return m_tracks.FirstOrDefault(t => t.Clips.Contains(clip));
        }

        private JObject FindClip(string id)
        {
            return string.IsNullOrEmpty(id) ? null : m_tracks.SelectMany(t => t.Clips).FirstOrDefault(c => (string)c["ID"] == id);
        }

        /// <summary>
        /// Adds a clip at its Index on its track (made when missing); a clip whose ID is already
        /// known is altered instead.
        /// </summary>
        private bool Insert(JObject item)
        {
            JObject known = FindClip(Text(item, "ID"));
            if (known != null)
                return AlterClip(item);
            string trackId = Text(item, "TrackID") ?? "Track0";
            Track track = FindTrack(trackId) ?? AddTrack(new JObject { ["ID"] = trackId });
            int index = (int?)item["Index"] ?? -1;
            JObject clip = (JObject)item.DeepClone();
            if (index >= 0 && index < track.Clips.Count)
                track.Clips.Insert(index, clip);
            else
                track.Clips.Add(clip);
            return true;
        }

        private bool AlterClip(JObject item)
        {
            JObject clip = FindClip(Text(item, "ID"));
            Track track;
            if (clip == null)
            {
                track = FindTrack(Text(item, "TrackID"));
                int old = (int?)item["IndexOld"] ?? -1;
                if (track == null || old < 0 || old >= track.Clips.Count)
                    return item["ID"] == null;
                clip = track.Clips[old];
            }
            else
            {
                track = TrackOf(clip);
            }
            foreach (JProperty property in item.Properties())
                clip[property.Name] = property.Value.DeepClone();

            Track target = FindTrack(Text(item, "TrackID")) ?? track;
            int newIndex = (int?)item["IndexNew"] ?? -1;
            if (target != track || (newIndex >= 0 && newIndex != track.Clips.IndexOf(clip)))
            {
                track.Clips.Remove(clip);
                if (newIndex >= 0 && newIndex < target.Clips.Count)
                    target.Clips.Insert(newIndex, clip);
                else
                    target.Clips.Add(clip);
            }
            return true;
        }

        private static bool Upsert(List<JObject> list, JObject item, bool alter)
        {
            string id = Text(item, "ID") ?? Text(item, "FilterID") ?? Text(item, "TransitionID");
            JObject known = id == null ? null : list.FirstOrDefault(f => (string)f["ID"] == id);
            if (known == null)
            {
                if (alter)
                    return id == null;
                list.Add((JObject)item.DeepClone());
                return true;
            }
            foreach (JProperty property in item.Properties())
                known[property.Name] = property.Value.DeepClone();
            return true;
        }

        /// <summary>
        /// Deletes a clip (ClipID, or Index on TrackID), filter (FilterID) or transition
        /// (TransitionID); items of a DeleteRange say by their shape which they are.
        /// </summary>
        private bool Remove(JObject item, string kind)
        {
            string id;
            if ((id = Text(item, "FilterID")) != null || (kind == "filter" && (id = Text(item, "ID")) != null))
                return m_filters.RemoveAll(f => (string)f["ID"] == id) > 0;
            if ((id = Text(item, "TransitionID")) != null || (kind == "transition" && (id = Text(item, "ID")) != null))
                return m_transitions.RemoveAll(t => (string)t["ID"] == id) > 0;

            JObject clip = FindClip(Text(item, "ClipID") ?? Text(item, "ID"));
            Track track = clip != null ? TrackOf(clip) : FindTrack(Text(item, "TrackID"));
            if (clip == null)
            {
                int index = (int?)item["Index"] ?? -1;
                if (track == null || index < 0 || index >= track.Clips.Count)
                    return false;
                clip = track.Clips[index];
            }
            track.Clips.Remove(clip);
            return true;
        }

        private static int Int(JToken token, int fallback)
        {
            int value;
            return token != null && int.TryParse(token.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>
        /// Frames a clip plays: Out - In + 1, or the whole file when In/Out are not given.
        /// </summary>
        private int ClipLength(JObject clip)
        {
            int clipIn = Int(clip["In"], 0);
            int clipOut = Int(clip["Out"], -1);
            if (clipOut < 0)
                clipOut = MediaProbe.Frames(Text(clip, "Resource"), m_fps) - 1;
            return Math.Max(0, clipOut - clipIn + 1);
        }

        /// <summary>
        /// Start frame of every clip of a track: its BlankLength (an absolute position) when given,
        /// else right after the clip before it.
        /// </summary>
        private IEnumerable<Tuple<JObject, int, int>> Layout(Track track)
        {
            int cursor = 0;
            foreach (JObject clip in track.Clips)
            {
                int start = Int(clip["BlankLength"], cursor);
                int end = start + ClipLength(clip);
                yield return Tuple.Create(clip, start, end);
                cursor = end;
            }
        }

        /// <summary>
        /// Total frames of the timeline: the end of its longest track.
        /// </summary>
        private int Total()
        {
            return m_tracks.Select(t => Layout(t).Select(c => c.Item3).DefaultIfEmpty(0).Max()).DefaultIfEmpty(0).Max();
        }

        #endregion

        #region player

        private int Clamp(int position)
        {
            return Math.Max(0, Math.Min(position, Total()));
        }

        /// <summary>
        /// The play clock: while playing the position runs at the profile rate from where play
        /// started, until the end of the timeline.
        /// </summary>
        private int Position()
        {
            if (m_state == "Playing")
            {
                int total = Total();
                double elapsed = (DateTime.UtcNow - m_playStart).TotalSeconds;
                m_position = Math.Max(0, Math.Min(total, m_playFrom + (int)(elapsed * m_fps)));
                if (m_position >= total)
                    m_state = "PlayCompleted";
            }
            return m_position;
        }

        private void SetState(string state)
        {
            m_state = state;
            m_playFrom = m_position;
            m_playStart = DateTime.UtcNow;
        }

        #endregion

        #region files

        /// <summary>
        /// SnapPic/Snap/CreatePreview: the picture at Position of FileName, or of the timeline at
        /// Position (or the play position) when no file is named.
        /// </summary>
        private bool SnapPicture(JObject content)
        {
            string file = Text(content, "FileName");
            int position = Int(content?["Position"], -1);
            string outFile = Text(content, "OutFile");
            double fps;
            lock (m_lock)
            {
                fps = m_fps;
                if (string.IsNullOrEmpty(file))
                {
                    if (position < 0)
                        position = Position();
                    var hit = m_tracks.SelectMany(Layout).FirstOrDefault(c => c.Item2 <= position && position < c.Item3);
                    if (hit == null)
                        return false;
                    file = Text(hit.Item1, "Resource");
                    position = position - hit.Item2 + Int(hit.Item1["In"], 0);
                }
            }
            return MediaProbe.Snapshot(file, Math.Max(0, position), outFile, fps, Int(content?["Width"], 0), Int(content?["Height"], 0));
        }

        /// <summary>
        /// Writes the timeline as XML: /SelneTro/Tracks[@type='composition']/Track (clips and the
        /// transitions on it) and /SelneTro/Filters/Filter.
        /// </summary>
        private bool SaveProject(string fileName)
        {
            fileName = MediaProbe.LocalPath(fileName);
            if (string.IsNullOrEmpty(fileName))
                return false;
            var tracks = new XElement("Tracks", new XAttribute("type", "composition"));
            foreach (Track track in m_tracks)
            {
                var clips = new XElement("Clips", Layout(track).Select(c => ToXml("Clip", c.Item1, new XAttribute("start", c.Item2), new XAttribute("end", c.Item3))));
                var transitions = new XElement("Transitions", m_transitions
                    .Where(t => ((string)t["TrackID"] ?? (string)t["TrackID_B"] ?? (string)t["TrackID_A"]) == track.ID)
                    .Select(t => ToXml("Transition", t)));
                tracks.Add(new XElement("Track", new XAttribute("id", track.ID), clips, transitions));
            }
            var orphan = m_transitions.Where(t => FindTrack((string)t["TrackID"] ?? (string)t["TrackID_B"] ?? (string)t["TrackID_A"]) == null).ToList();
            if (orphan.Count > 0)
                tracks.Add(new XElement("Track", new XAttribute("id", string.Empty), new XElement("Transitions", orphan.Select(t => ToXml("Transition", t)))));
            var root = new XElement("SelneTro",
                new XAttribute("profile", m_profile),
                new XAttribute("fps", m_fps.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("length", Total()),
                tracks,
                new XElement("Filters", m_filters.Select(f => ToXml("Filter", f))));
            try
            {
                string dir = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                new XDocument(root).Save(fileName);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static XElement ToXml(string name, JObject data, params object[] attributes)
        {
            var element = new XElement(name, attributes);
            foreach (JProperty property in data.Properties())
            {
                if (property.Value is JObject child)
                    element.Add(new XElement(XmlName(property.Name), child.Properties().Select(p => new XElement("Property", new XAttribute("name", p.Name), p.Value.ToString()))));
                else
                    element.Add(new XElement(XmlName(property.Name), property.Value.Type == JTokenType.Null ? string.Empty : property.Value.ToString(Formatting.None).Trim('"')));
            }
            return element;
        }

        private static string XmlName(string name)
        {
            return System.Xml.XmlConvert.EncodeLocalName(name);
        }

        private void Log(string request, string reply)
        {
            string dir = m_logPath;
            if (string.IsNullOrEmpty(dir))
                return;
            try
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "WelteTraServer_" + m_port + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + request + " => " + reply + Environment.NewLine);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
        }

        #endregion
    }
}
