/*
 * Carries a preview seek target: the Source and its Frame.
 */
namespace SelneTro.Bridge
{
    public class PreviewSeekRequestEntity
    {
        public string Source { get; set; }

        public int Frame { get; set; }
    }
}
