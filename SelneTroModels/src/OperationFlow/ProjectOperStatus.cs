namespace SelneTro.Models.OperationFlow
{
    /// <summary>
    /// What the project side tells the timeline it has done (ProjectOperEntity.Status).
    /// </summary>
    public enum ProjectOperStatus
    {
        AddText,
        AddTextAnimation,
        AfterAudioSplit,
        AfterEditAnimation,
        AfterEditText,
        AfterMedisAudioEdit,
        AfterMedisBscApplyAll,
        AfterMedisCropEdit,
        AfterMedisMove,
        AfterMedisReverse,
        AfterMedisRotationChange,
        AfterMedisSplit,
        AfterMedisTrim,
        AfterMotionEffectDel,
        AfterPicBscApplyAll,
        AfterPicBscChange,
        AfterPicTrim,
        AfterSetSetSelection,
        AfterTextAniMaterialTrim,
        AfterTextAnimationMove,
        AfterTransitionMove,
        AlterTextAnimationTrack,
        AnimationText,
        BatchMaterialAdd,
        BatchMaterialDeleteEnd,
        BatchSplitEnd,
        ChangeAspectRatio,
        ClearAll,
        CreateProject,
        DeleteText,
        DeleteTextAnimation,
        FullSplitEnd,
        MaterailReplace,
        MaterialUploadSuccess,
        MediaEffectApplyAll,
        MedisAdd,
        MedisBscAudioChange,
        MedisBscChange,
        MedisDelete,
        MedisEffectChange,
        MedisMotionChange,
        MedisMove,
        MedisSpeedChange,
        MedisTrim,
        RestoreProject,
        SetSelection,
        TrackAdd,
        TrackDelete,
        TransitionAdd,
        TransitionApplyAll,
        TransitionApplyAllEdit,
        TransitionApplyAllEnd,
        TransitionDelete,
        TransitionDisabledApplyAll,
        TransitionEdit,
        TrimTextAnimationTime,
        UpdateMediaPanel,
        /// <summary>
        /// Music-track events (VideoPanel): AudioContent is the clip added, removed or changed.
        /// </summary>
        AudioAdd,
        AudioDelete,
        AfterAudioTrim,
        AfterAudioMove,
        AfterAudioSpeedChange
    }

    /// <summary>
    /// Which parts of the UI a project event asks to refresh; None by default.
    /// </summary>
    public enum RefreshUIProperty
    {
        None,
        EditPanel
    }

    /// <summary>
    /// Which part of a restored project a group of replayed events belongs to.
    /// </summary>
    public enum RestoreEnum
    {
        BackVideo,
        Audio,
        Media,
        Text,
        MediaEffect
    }
}
