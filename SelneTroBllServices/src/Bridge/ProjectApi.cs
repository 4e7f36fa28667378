/*
 * Maps every "Project." bridge path onto one ProjectBridge, by registering a handler for each path
 * with the shared Entry instance. Each handler turns a RequestEntity into a ResponseEntity. Paths
 * that need no reply return an empty response, and query paths put the bridge's result in Data.
 * Timeline edits have their payload cast to the entity their method takes and are wrapped in
 * bridge.Edit, while project, save and undo paths call the bridge directly. The bridge is returned
 * so the caller holds the instance whose state every handler shares.
 */
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Services;
using SelneTro.Bridge;
using SelneTro.Common.Base;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.RatioModel;
using SelneTro.Models.OperationFlow;
using System;

namespace SelneTro.Bll.Bridge
{
    /// <summary>
    /// Registers the project side of the bridge: every "Project.*" path the timeline's ApiClient
    /// calls. Called once at program start; "Preview.*" and "ModulesStatus.*" belong to the
    /// player and the property panel.
    /// </summary>
    public static class ProjectApi
    {
        public static ProjectBridge Register()
        {
            // The parameterless form uses SelneTroClient.DefaultContext and the ProjectManagerImpl
            // singleton.
            return Register(SelneTroClient.DefaultContext, SingletonBase<ProjectManagerImpl>.Instance);
        }

        public static ProjectBridge Register(ISelneTroClient client, ProjectManagerImpl projectManager)
        {
            // Every handler below captures this one bridge, so all paths read and change the same
            // project state.
            var bridge = new ProjectBridge(client, projectManager);
            var entry = Entry.Instance;
            // Paths with no reply.
            Action<string, Action<RequestEntity>> on = (path, handler) =>
                entry.Register("Project." + path, r => { handler(r); return new ResponseEntity(); });
            // Paths whose reply ApiClient unboxes at once.
            Action<string, Func<RequestEntity, object>> ask = (path, handler) =>
                entry.Register("Project." + path, r => new ResponseEntity { Data = handler(r) });

            // SetProjectOperEvent receives the raw Data without a cast.
            on("SetProjectOperEvent", r => bridge.SetProjectOperEvent(r.Data));
            ask("GetProjectTotalTime", r => bridge.GetProjectTotalTime());
            // Each edit is handed to bridge.Edit as a lambda rather than run here. Cast yields
            // null when Data is missing or of another type, and the edit methods return early on a
            // null entity.
            on("MaterialAddFromMaterial", r => bridge.Edit(() => bridge.MaterialAdd(Cast<BatchMaterialAddEntity>(r))));
            on("MaterialBatchDelete", r => bridge.Edit(() => bridge.MaterialBatchDelete(Cast<MaterialBatchDeleteEntity>(r))));
            on("MediaFullSplit", r => bridge.Edit(() => bridge.MediaFullSplit(Cast<MediaFullSplitEntity>(r))));
            on("BatchSplit", r => bridge.Edit(() => bridge.BatchSplit(Cast<BatchSplitEntity>(r))));
            on("SwitchMedisReverse", r => bridge.Edit(() => bridge.SwitchMedisReverse(Cast<AddClipContent>(r))));
            on("SetMedisSpeedReverse", r => bridge.Edit(() => bridge.SetMedisSpeedReverse(Cast<MedisSpeedReverseEntity>(r))));
            on("MediaMove", r => bridge.Edit(() => bridge.MediaMove(Cast<MediaMoveEntity>(r))));
            on("MediaFullTrim", r => bridge.Edit(() => bridge.MediaFullTrim(Cast<MediaFullTrimEntity>(r))));
            on("TrimMedia", r => bridge.Edit(() => bridge.TrimMedia(Cast<MedisTrimEntity>(r))));
            on("SetMedisMute", r => bridge.Edit(() => bridge.SetMedisMute(Cast<MedisMuteEntity>(r))));
            on("MediaEffectApplyAll", r => bridge.Edit(() => bridge.MediaEffectApplyAll(Cast<MediaEffectApplyAllEntity>(r))));
            // Effect delete and motion delete share one method, and the flag picks which kind of
            // filter goes.
            on("MedisEffectDelete", r => bridge.Edit(() => bridge.MedisEffectDelete(Cast<MedisEffectDeleteEntity>(r).ClipContent, false)));
            on("MedisMotionDelete", r => bridge.Edit(() => bridge.MedisEffectDelete(Cast<MedisMotionDeleteEntity>(r).ClipContent, true)));
            on("MedisCropEdit", r => bridge.Edit(() => bridge.MedisCropEdit(Cast<MedisCropEditEntity>(r))));
            on("MedisCropDelete", r => bridge.Edit(() => bridge.MedisCropDelete(Cast<AddClipContent>(r))));
            on("AudioTrim", r => bridge.Edit(() => bridge.AudioTrim(Cast<AudioTrimEntity>(r))));
            on("AudioMove", r => bridge.Edit(() => bridge.AudioMove(Cast<AudioMoveEntity>(r))));
            on("SetAudioSpeedReverse", r => bridge.Edit(() => bridge.SetAudioSpeedReverse(Cast<AudioSpeedReverseEntity>(r))));
            // AnimationTrim and TextTrim reach the same method, as do AnimationMove and TextMove
            // below, because texts and animations are handled alike in the bridge.
            on("AnimationTrim", r => bridge.Edit(() => bridge.TextTrim(Cast<AnimationTextTrimEntity>(r))));
            on("TextTrim", r => bridge.Edit(() => bridge.TextTrim(Cast<AnimationTextTrimEntity>(r))));
            on("AnimationMove", r => bridge.Edit(() => bridge.TextMove(Cast<AnimationTextMoveEntity>(r))));
            on("TextMove", r => bridge.Edit(() => bridge.TextMove(Cast<AnimationTextMoveEntity>(r))));
            on("TransitionMove", r => bridge.Edit(() => bridge.TransitionMove(Cast<TransitionMoveEntity>(r))));
            on("TransitionApplyAll", r => bridge.Edit(() => bridge.TransitionApplyAll(Cast<TransitionApplyAllEntity>(r))));
            // The track paths ignore the request payload.
            on("AddEmptyTrack", r => bridge.Edit(() => bridge.AddTrack()));
            on("DeleteEmptyTrack", r => bridge.Edit(() => bridge.DeleteEmptyTracks()));
            // The as-casts give null on a payload of another type, and that null is what the
            // bridge method receives.
            ask("CreateProject", r => bridge.CreateProject(r.Data as AspectRatioModel));
            ask("RestoreProject", r => bridge.RestoreProject(r.Data as Tuple<string, bool>));
            ask("IsNewProject", r => bridge.IsNewProject());
            ask("ProjectChanged", r => bridge.ProjectChanged());
            // The target path comes from Data and the save-as choice from the request's IsSaveAs
            // flag.
            ask("SaveProject", r => bridge.SaveProject(r.Data as string, r.IsSaveAs));
            // CanUndo and CanRedo are read each time the path is asked, so the reply reflects the
            // state at that moment.
            ask("CanUndo", r => bridge.CanUndo);
            ask("CanRedo", r => bridge.CanRedo);
            // Undo and Redo are not wrapped in Edit.
            on("Undo", r => bridge.Undo());
            on("Redo", r => bridge.Redo());
            return bridge;
        }

        /// <summary>
        /// Returns null instead of throwing when Data is null or not a T.
        /// </summary>
        private static T Cast<T>(RequestEntity request) where T : class
        {
            return request.Data as T;
        }
    }
}
