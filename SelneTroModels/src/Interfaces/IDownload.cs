/*
 * Exposes one settable download progress value as a double.
 */
namespace SelneTro.Models.Interfaces
{
    public interface IDownload
    {
        double DnldProgress { get; set; }
    }
}
