namespace SelneTro.Models.Model.PropertyEditModel
{
    /// <summary>
    /// Size and place of an animation edited in the preview.
    /// </summary>
    public class ResizeEditPropertiesModel
    {
    }
}
