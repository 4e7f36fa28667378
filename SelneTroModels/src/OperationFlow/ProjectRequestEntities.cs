using System;
using System.Collections.Generic;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.Crop;
using SelneTro.Models.Model.PropertyEditModel;

namespace SelneTro.Models.OperationFlow
{
    /// <summary>
    /// Material added from the library in one go; a part is null when absent (Project.MaterialAddFromMaterial).
    /// </summary>
    public class BatchMaterialAddEntity
    {
        public BatchMediaAddEntity Media { get; set; }
        public BatchAudioAddEntity Audio { get; set; }
        public BatchBatchEffectAddEntity Effect { get; set; }
        public BatchMotionAddEntity Motion { get; set; }
        public BatchAnimationAddEntity Animation { get; set; }
        public BatchTextAddEntity Text { get; set; }
        public BatchTransAddEntity Trans { get; set; }
    }

    /// <summary>
    /// Media clips inserted at clip number Index (-1: no clip selected).
    /// </summary>
    public class BatchMediaAddEntity
    {
        public List<MaterialModel> Materials { get; set; }
        public int Index { get; set; }
        public int TitleIndex { get; set; }
    }

    /// <summary>
    /// Music added at StartTime as child Index of the music track.
    /// </summary>
    public class BatchAudioAddEntity
    {
        public List<MaterialModel> Materials { get; set; }
        public int Index { get; set; }
        public int StartTime { get; set; }
    }

    /// <summary>
    /// An effect put on clip number Index (-1: none).
    /// </summary>
    public class BatchBatchEffectAddEntity
    {
        public MaterialModel Material { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// A motion put on clip number Index (-1: none).
    /// </summary>
    public class BatchMotionAddEntity
    {
        public MaterialModel Material { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// An animation at StartTime on text track TrackLevel (1-based; -1: a new track).
    /// </summary>
    public class BatchAnimationAddEntity
    {
        public MaterialModel Material { get; set; }
        public int StartTime { get; set; }
        public int TrackLevel { get; set; }
        public int Duration { get; set; }
    }

    /// <summary>
    /// A text at StartTime on text track TrackLevel (1-based; -1: a new track).
    /// </summary>
    public class BatchTextAddEntity
    {
        public MaterialModel Material { get; set; }
        public int StartTime { get; set; }
        public int TrackLevel { get; set; }
        public int Duration { get; set; }
    }

    /// <summary>
    /// A transition put in slot Index (-1: none).
    /// </summary>
    public class BatchTransAddEntity
    {
        public MaterialModel Material { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// What the timeline selection deletes (Project.MaterialBatchDelete); Transitions may hold nulls.
    /// </summary>
    public class MaterialBatchDeleteEntity
    {
        public List<AddClipContent> Medias { get; set; }
        public List<AddClipContent> Texts { get; set; }
        public List<AddClipContent> Animations { get; set; }
        public List<AudioClipContent> Audios { get; set; }
        public List<AddTransitionContent> Transitions { get; set; }
    }

    /// <summary>
    /// A clip cut into the pieces SplitTimes names (Project.MediaFullSplit).
    /// </summary>
    public class MediaFullSplitEntity
    {
        public AddClipContent ClipContent { get; set; }
        public List<Tuple<int, int, string, string>> SplitTimes { get; set; }
    }

    /// <summary>
    /// Items cut at frame SplitTime (Project.BatchSplit).
    /// </summary>
    public class BatchSplitEntity
    {
        public List<AddClipContent> Medias { get; set; }
        public List<AddClipContent> Texts { get; set; }
        public List<AddClipContent> Animations { get; set; }
        public List<AudioClipContent> Audios { get; set; }
        public int SplitTime { get; set; }
    }

    /// <summary>
    /// New speed of a clip, and whether its direction flips (Project.SetMedisSpeedReverse).
    /// </summary>
    public class MedisSpeedReverseEntity
    {
        public AddClipContent ClipContent { get; set; }
        public double Speed { get; set; }
        public bool Reverse { get; set; }
        public SpeedEditPropertiesModel SrcModel { get; set; }
        public SpeedEditPropertiesModel DestModel { get; set; }
    }

    /// <summary>
    /// A clip moved to clip number ToIndex (Project.MediaMove).
    /// </summary>
    public class MediaMoveEntity
    {
        public AddClipContent ClipContent { get; set; }
        public int ToIndex { get; set; }
    }

    /// <summary>
    /// New in and out frames of a clip (Project.MediaFullTrim).
    /// </summary>
    public class MediaFullTrimEntity
    {
        public AddClipContent ClipContent { get; set; }
        public int In { get; set; }
        public int Out { get; set; }
    }

    /// <summary>
    /// Frames a clip's ends move by (Project.TrimMedia).
    /// </summary>
    public class MedisTrimEntity
    {
        public AddClipContent ClipContent { get; set; }
        public int TrimLeft { get; set; }
        public int TrimRight { get; set; }
    }

    /// <summary>
    /// Sound of a clip off or on (Project.SetMedisMute).
    /// </summary>
    public class MedisMuteEntity
    {
        public AddClipContent ClipContent { get; set; }
        public bool Mute { get; set; }
    }

    /// <summary>
    /// An effect put on the clips Medias (null: all clips) (Project.MediaEffectApplyAll).
    /// </summary>
    public class MediaEffectApplyAllEntity
    {
        public MaterialModel Material { get; set; }
        public List<AddClipContent> Medias { get; set; }
    }

    /// <summary>
    /// The effect of a clip removed (Project.MedisEffectDelete).
    /// </summary>
    public class MedisEffectDeleteEntity
    {
        public AddClipContent ClipContent { get; set; }
    }

    /// <summary>
    /// The motion of a clip removed (Project.MedisMotionDelete).
    /// </summary>
    public class MedisMotionDeleteEntity
    {
        public AddClipContent ClipContent { get; set; }
    }

    /// <summary>
    /// Crop of a clip before and after an edit (Project.MedisCropEdit).
    /// </summary>
    public class MedisCropEditEntity
    {
        public AddClipContent ClipContent { get; set; }
        public CropEditModel SrcEditProperties { get; set; }
        public CropEditModel DesEditProperties { get; set; }
    }

    /// <summary>
    /// Frames a music clip's ends move by (Project.AudioTrim).
    /// </summary>
    public class AudioTrimEntity
    {
        public AudioClipContent AudioClipContent { get; set; }
        public int LeftChanged { get; set; }
        public int RightChanged { get; set; }
    }

    /// <summary>
    /// A music clip moved to frame BeginTime (Project.AudioMove).
    /// </summary>
    public class AudioMoveEntity
    {
        public AudioClipContent AudioClipContent { get; set; }
        public int BeginTime { get; set; }
    }

    /// <summary>
    /// New speed and direction of a music clip (Project.SetAudioSpeedReverse).
    /// </summary>
    public class AudioSpeedReverseEntity
    {
        public AudioClipContent ClipContent { get; set; }
        public double Speed { get; set; }
        public bool Reverse { get; set; }
    }

    /// <summary>
    /// Frames a text's or animation's ends move by (Project.TextTrim, Project.AnimationTrim).
    /// </summary>
    public class AnimationTextTrimEntity
    {
        public AddClipContent ClipContent { get; set; }
        public int LeftChanged { get; set; }
        public int RightChanged { get; set; }
    }

    /// <summary>
    /// A text or animation moved to frame DestTime on track DesTrackId (Project.TextMove, Project.AnimationMove).
    /// </summary>
    public class AnimationTextMoveEntity
    {
        public AddClipContent ClipContent { get; set; }
        public int DestTime { get; set; }
        public string DesTrackId { get; set; }
    }

    /// <summary>
    /// A transition moved to slot ToIndex (Project.TransitionMove).
    /// </summary>
    public class TransitionMoveEntity
    {
        public AddTransitionContent TransitionContent { get; set; }
        public int ToIndex { get; set; }
    }

    /// <summary>
    /// A transition put between the clips Medias (null: all clips) (Project.TransitionApplyAll).
    /// </summary>
    public class TransitionApplyAllEntity
    {
        public MaterialModel Material { get; set; }
        public List<AddClipContent> Medias { get; set; }
    }
}
