namespace SelneTro.Models.Model.ResourceUpdateModels
{
    /// <summary>
    /// UnKnown is 0, so a default or unset value reads as unknown.
    /// </summary>
    public enum ResourceTypes
    {
        UnKnown = 0,
        Music = 1,
        Transition = 2,
        Effect = 3,
        /// <summary>
        /// Spelled PanAndRoom here, unlike PanAndZoom elsewhere; name-based matching must use this
        /// spelling.
        /// </summary>
        PanAndRoom = 4,
        Text = 5,
        Animation = 6,
        MultiEffects = 7, // 多宫格
        SplitScreen = 8,
        Template = 9,
    }
}
