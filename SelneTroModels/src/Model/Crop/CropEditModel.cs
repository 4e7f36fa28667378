namespace SelneTro.Models.Model.Crop
{
    /// <summary>
    /// Crop settings of a clip, before and after an edit.
    /// </summary>
    public class CropEditModel
    {
    }
}
