using System.Drawing;

namespace SelneTro.Models.Model
{
    /// <summary>
    /// A caption style or animation of Configs\Font\StyleAndAnimation.xml.
    /// </summary>
    public class FontConfigModel
    {
        public string Name { get; set; }
        public string FunName { get; set; }
        public Image _Image { get; set; }
    }
}
