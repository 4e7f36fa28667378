namespace SelneTro.Models
{
    public enum MaterialType
    {
        /// <summary>
        /// Media is pinned to 0 and the rest follow in order, so inserting a member shifts the
        /// values of every later one.
        /// </summary>
        Media=0, Transitions,Effects,Text,Animations,Magics,Music,PanAndZoom,SplitScreen,None,
        /// <summary>
        /// Kinds named by the loaders, catalogues and timeline; each is its own value, since the names are read as text.
        /// </summary>
        AbstractTypography, Animation, AnimationModel, Audios, Background, BubbleText, Effect, EffectEvent, Element, EmbelishmentAnimations, Filter, FilterModel, ImgEffect, KeyFrameAnimationModel, Logo, MediaMaterial, MusicModel, MyAlbumMusic, PanAndZoomEffect, Pan_Scan, Special, Subtitles, Template, TextAnimation, TextModel, Title, Titles, Transition, Video, VisualEffectModel, Volumn_GainAudio, effect, filter, mask_simple,
        /// <summary>
        /// The kind a library or an import sets, and the kind the timeline's add request sorts by, are one value.
        /// </summary>
        immediate = Media, Audio = Music, noChanged = Music, EFFECT = Effect, animation = Animation, Motion = PanAndZoom
    }
}
