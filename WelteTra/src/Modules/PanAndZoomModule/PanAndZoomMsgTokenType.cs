namespace WelteTra.Modules.PanAndZoomModule
{
    /// <summary>
    /// Token of the drag message the view model sends to its view, which starts the drag.
    /// </summary>
    public enum PanAndZoomMsgTokenType
    {
        PanAndZoom_Token_MouseMove
    }
}
