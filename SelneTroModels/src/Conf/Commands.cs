namespace SelneTro.Models.Conf
{
    /// <summary>
    /// The engine commands the template editor sends, by what they do.
    /// </summary>
    public static class Commands
    {
        public const MovieCommand AlterMultiClipContent = MovieCommand.ALTER_COMPOSE_CLIP;
        public const MovieCommand SnapPic = MovieCommand.SnapPic;
        public const MovieCommand RepalceClip = MovieCommand.AlertClip;
    }
}
