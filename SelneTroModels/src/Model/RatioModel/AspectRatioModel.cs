namespace SelneTro.Models.Model.RatioModel
{
    /// <summary>
    /// The picture ratio a new project is created with.
    /// </summary>
    public class AspectRatioModel
    {
    }
}
