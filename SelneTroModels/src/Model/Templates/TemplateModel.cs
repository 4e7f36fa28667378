namespace SelneTro.Models.Model.Templates
{
    /// <summary>
    /// A movie template of the template list.
    /// </summary>
    public class TemplateModel
    {
        public string Name { get; set; }
    }
}
