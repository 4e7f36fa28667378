using System;
using System.Collections.Generic;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.RatioModel;

namespace SelneTro.Models.OperationFlow
{
    /// <summary>
    /// One event of the project side to the timeline: what happened and the contents it touched.
    /// </summary>
    public class ProjectOperEntity
    {
        public ProjectOperStatus Status { get; set; }
        public AddClipContent ClipContent { get; set; }
        public AddTransitionContent TransitionContent { get; set; }
        public AddTrackContent TrackContent { get; set; }
        /// <summary>
        /// Frame to put the playhead on; -1 leaves it where it is.
        /// </summary>
        public int SeekTime { get; set; } = -1;
        public int? TotalTime { get; set; }
        public object Tag { get; set; }
        public ProjectSelectionEntity Selection { get; set; }
        public AspectRatioModel AspectRatio { get; set; }
        public RefreshUIProperty RefreshProperty { get; set; }
        public AudioClipContent AudioContent { get; set; }
    }

    /// <summary>
    /// The selection a project event sets on the timeline.
    /// </summary>
    public class ProjectSelectionEntity
    {
        public bool UpdateSelectionEdit { get; set; }
        public List<AddClipContent> AddClips { get; set; } = new List<AddClipContent>();
        public List<AddTransitionContent> AddTransitions { get; set; } = new List<AddTransitionContent>();
        public List<AddClipContent> TextAnimationClips { get; set; } = new List<AddClipContent>();
    }

    /// <summary>
    /// The timeline's callback for project events (Project.SetProjectOperEvent).
    /// </summary>
    public class ProjectOperEventEntity
    {
        public Action<ProjectOperEntity> OnProjectOperEvent { get; set; }
    }

    /// <summary>
    /// The events that rebuild one part of a reopened project.
    /// </summary>
    public class RestoreProjectEntity
    {
        public RestoreEnum Type { get; set; }
        public List<ProjectOperEntity> ProjectOpers { get; set; } = new List<ProjectOperEntity>();
    }
}
