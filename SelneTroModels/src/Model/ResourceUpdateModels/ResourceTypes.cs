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
        PanAndZoom = 4,
        Text = 5,
        Animation = 6,
        MultiEffects = 7, // 多宫格
        SplitScreen = 8,
        Template = 9,
        /// <summary>
        /// Names are keys of the online version list, so each is its own value.
        /// </summary>
        BubbleText = 10,
        Effects = 11,
        Filter = 12,
        LogoElement = 13,
        Material = 14,
        Motions = 15,
        Music_Resource = 16,
        MyAlbumMusic = 17,
        None = 18,
        TP = 19,
        Unknow = 20,
    }
}
