/*
 * Names transition categories; members take implicit positional values, so inserting one shifts
 * every later value.
 */
namespace SelneTro.Models.Model.EnumType
{
    public enum TransitionCategory
    {
        /// <summary>
        /// Common is the default value.
        /// </summary>
        Common,
        Animation,
        Music,
        AddAudio,
        Audio,
        AudioTransition,
        Avfilter,
        BOTTOM,
        Composite,
        Mix,
        /// <summary>
        /// VIDEO and Video differ only in case, yet each is a separate member with its own value.
        /// </summary>
        VIDEO,
        Video,
        transVideo
    }
}
