using System;
using System.Collections.Generic;
using System.Linq;
using SelneTro.Models.JsonModels;

namespace SelneTro.Models.Model.ProjectManagementModel
{
    /// <summary>
    /// What the project holds on its tracks: clips, filters, transitions and audio.
    /// </summary>
    [Serializable]
    public class OperationLog
    {
        public TrackVideos _videos = new TrackVideos();
        public List<AddFilterContent> _filters = new List<AddFilterContent>();
        public TrackTransitions _transitions = new TrackTransitions();
        public List<AudioClipContent> _Audios = new List<AudioClipContent>();
        public List<SeparationAudioClipContent> _SeparationAudios = new List<SeparationAudioClipContent>();
        public AudioClipContent _DefaultAudio;

        /// <summary>
        /// Puts the audio clips in their order on the music track (start frame = BlankLength).
        /// </summary>
        public void UpdateAudioSort()
        {
            var sorted = _Audios.OrderBy(a => StartOf(a)).ToList();
            _Audios.Clear();
            _Audios.AddRange(sorted);
        }

        private static int StartOf(AudioClipContent audio)
        {
            int start;
            return audio?.ClipData != null && int.TryParse(audio.ClipData.BlankLength, out start) ? start : 0;
        }
    }

    [Serializable]
    public class OperationLogs : List<OperationLog>
    {
    }

    /// <summary>
    /// The clips of the main track.
    /// </summary>
    [Serializable]
    public class TrackVideos : List<AddClipContent>
    {
        /// <summary>
        /// Finds the first clip that matches and lets update copy newValue onto it.
        /// </summary>
        public void Update(Func<AddClipContent, bool> match, Action<AddClipContent, AddClipContent> update, AddClipContent newValue)
        {
            var old = this.FirstOrDefault(match);
            if (old != null)
            {
                update(old, newValue);
            }
        }
    }

    [Serializable]
    public class TrackTransitions : List<AddTransitionContent>
    {
    }

    /// <summary>
    /// A clip of a track with the filter content it carries.
    /// </summary>
    [Serializable]
    public class TrackVideo : AddClipContent
    {
    }
}
