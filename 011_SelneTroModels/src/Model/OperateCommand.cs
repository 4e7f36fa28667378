namespace SelneTro.Models.Model
{
    public enum OperateCommand
    {
        /// <summary>
        /// Values are explicit, so persisted numbers stay stable if members are reordered.
        /// </summary>
        Add = 0,
        Del = 1,
        Import = 2,
    }

    /// <summary>
    /// Numbers are explicit; spellings such as Meteria must stay as they are wherever names are
    /// matched as text.
    /// </summary>
    public enum UserOperateLogType
    {
        Text = 0,
        Effect = 1,
        PanAndZoom = 2,
        Transition = 3,
        Animation = 4,
        Mode = 5,
        Music = 6,
        ImportUserSourceMeteria = 7,
        AddUserSourceMeteria = 8,
        UserOperate = 9,
    }
}
