namespace WelteTra.Modules.TextModule.Models
{
    /// <summary>
    /// Token of the drag message the view model sends to its view, which starts the drag.
    /// </summary>
    public enum TextMsgTokenType
    {
        Text_Token_MouseMove
    }
}
