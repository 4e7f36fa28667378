namespace SelneTro.Infrastructure.Enums
{
    /// <summary>
    /// 对播放器控制器类型
    /// </summary>
    public enum ControllerModeType
    {
        /// <summary>
        /// 预览模式
        /// </summary>
        PreviewMode = 0,
        /// <summary>
        /// 编辑模式
        /// </summary>
        EditingMode = 1,
    }
}
