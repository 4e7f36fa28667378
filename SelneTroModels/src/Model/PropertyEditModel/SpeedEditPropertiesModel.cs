namespace SelneTro.Models.Model.PropertyEditModel
{
    /// <summary>
    /// Speed and direction of a clip, before and after an edit.
    /// </summary>
    public class SpeedEditPropertiesModel
    {
        public double MediaSpeed { get; set; }
        public bool MediaIsReverse { get; set; }
    }
}
