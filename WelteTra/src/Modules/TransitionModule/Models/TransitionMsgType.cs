namespace WelteTra.Modules.TransitionModule.Models
{
    /// <summary>
    /// Token of the drag message the view model sends to its view, which starts the drag.
    /// </summary>
    public enum TransitionMsgType
    {
        Transition_Token_MouseMove
    }
}
