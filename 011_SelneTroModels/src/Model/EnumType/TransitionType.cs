namespace SelneTro.Models.Model.EnumType
{
    /// <summary>
    /// Says where a transition sits against its clips: overlapping both, before, or after.
    /// </summary>
    public enum TransitionType
    {
        /// <summary>
        /// 重合
        /// </summary>
        Overlap,
        /// <summary>
        /// 前置
        /// </summary>
        Prefix,
        /// <summary>
        /// 后置
        /// </summary>
        Posfix
    }
}
