/*
 * Registers the preview player's handlers on the shared bridge entry, each under a "Preview."
 * path, and answers each request with a ResponseEntity. Pause, play and status requests act on the
 * given IPlay directly, while a seek is handed to the command factory so that it runs after the
 * queued edits.
 */
using SelneTro.Bridge;
using SelneTro.Common.Base;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Manage;

namespace WelteTra.Modules.PlayerMainModel
{
    /// <summary>
    /// The player's side of the bridge: the "Preview.*" paths the timeline's ApiClient calls.
    /// </summary>
    public static class PreviewApi
    {
        public static void Register(IPlay play)
        {
            var entry = Entry.Instance;
            // The seek waits behind the edit commands still queued, then runs IPlay.Seek.
            entry.Register("Preview.SeekMainPreview", r =>
            {
                // A request whose data is not a seek request does nothing but still gets an
                // answer.
                var seek = r.Data as PreviewSeekRequestEntity;
                if (seek != null)
                    SingletonBase<CommandFactory>.Instance.AddSeek(seek.Frame);
                return new ResponseEntity();
            });
            entry.Register("Preview.PauseMainPreview", r =>
            {
                // ExecFinish runs after the pause, so the caller can continue knowing playback has
                // stopped.
                play.Pause();
                (r.Data as PauseRequestEntity)?.ExecFinish?.Invoke();
                return new ResponseEntity();
            });
            entry.Register("Preview.DragStartMainPreview", r =>
            {
                // Unlike the pause route, dragging only pauses when something is playing, so no
                // needless pause command reaches the engine.
                if (play.Status == PlayStatus.Playing)
                    play.Pause();
                return new ResponseEntity();
            });
            entry.Register("Preview.PlayMainPreview", r =>
            {
                // No position is given, so Play resumes at the current frame or starts over from
                // the end.
                play.Play();
                return new ResponseEntity();
            });
            // The current status comes back as the response data.
            entry.Register("Preview.MainPreviewStatus", r => new ResponseEntity { Data = play.Status });
        }
    }
}
