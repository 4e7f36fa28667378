using System;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// An animation laid over a clip: its own clip on the animation track and the composite
    /// transition that shows it, kept as one filter of the host clip.
    /// </summary>
    [Serializable]
    public class AnimationModel : AddFilterContent
    {
        public AnimationModel()
        {
        }

        public AnimationModel(AddClipContent clipContent, AddTransitionContent transitionContent)
        {
            this.ClipContent = clipContent;
            this.TransitionContent = transitionContent;
        }

        public AddClipContent ClipContent { get; set; }

        public AddTransitionContent TransitionContent { get; set; }
    }
}
