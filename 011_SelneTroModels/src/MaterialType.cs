namespace SelneTro.Models
{
    public enum MaterialType
    {
        /// <summary>
        /// Media is pinned to 0 and the rest follow in order, so inserting a member shifts the
        /// values of every later one.
        /// </summary>
        Media=0, Transitions,Effects,Text,Animations,Magics,Music,PanAndZoom,SplitScreen,None
    }
}
