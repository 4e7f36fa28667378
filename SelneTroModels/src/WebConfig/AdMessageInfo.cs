namespace SelneTro.Models.WebConfig
{
    /// <summary>
    /// An ad message of the web config.
    /// </summary>
    public class AdMessageInfo
    {
    }
}
