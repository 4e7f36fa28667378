using SelneTro.Models;

namespace WelteTra.Components.FontPropertyEdit
{
    /// <summary>
    /// The caption being edited: its filter and the material it was made from.
    /// </summary>
    public class FontParameter
    {
        public string _FilterId { get; set; }
        public MaterialModel _MaterialModel { get; set; }
    }
}
