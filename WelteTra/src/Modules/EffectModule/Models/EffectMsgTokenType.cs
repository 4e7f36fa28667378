namespace WelteTra.Modules.EffectModule.Models
{
    /// <summary>
    /// Token of the drag message the view model sends to its view, which starts the drag.
    /// </summary>
    public enum EffectMsgTokenType
    {
        Effect_Token_MouseMove
    }
}
