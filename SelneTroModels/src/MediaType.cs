namespace SelneTro.Models
{
    /// <summary>
    /// Category names of the media library, compared with MaterialModel.Category.
    /// </summary>
    public static class MediaType
    {
        public static readonly string Pictures = "Pictures";
        public static readonly string Videos = "Videos";
        public static readonly string Music = "Music";
    }
}
