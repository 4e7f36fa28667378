namespace SelneTro.Infrastructure.Entities
{
    /// <summary>
    /// Buttons a message dialog shows.
    /// </summary>
    public enum ButtonType
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        ContinueExit,
        /// <summary>
        /// Other spellings of OK and OKCancel.
        /// </summary>
        Ok = OK,
        OkCancel = OKCancel
    }
}
