namespace WelteTra.Modules.MediaModule.Models
{
    /// <summary>
    /// Token of the drag message the view model sends to its view, which starts the drag.
    /// </summary>
    public enum MediaMsgTokenType
    {
        Media_Token_MouseMove
    }
}
