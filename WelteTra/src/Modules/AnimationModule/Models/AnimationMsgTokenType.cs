namespace WelteTra.Modules.AnimationModule.Models
{
    /// <summary>
    /// Token of the drag message the view model sends to its view, which starts the drag.
    /// </summary>
    public enum AnimationMsgTokenType
    {
        Animation_Token_MouseMove
    }
}
