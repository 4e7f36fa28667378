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
        Posfix,
        DISSOLVE,
        FADE,
        WIPE,
        Simple,
        Cut,
        CutEntry,
        CutGoOut,

        /// <summary>
        /// Other names of the three placements, as the timing code spells them.
        /// </summary>
        SuperPosition = Overlap,
        Cross = Overlap,
        InContact = Prefix,
        In = Prefix,
        Postfix = Posfix,
        OutContact = Posfix,
        Out = Posfix
    }
}
