namespace SelneTro.Models.Model
{
    /// <summary>
    /// Whether the online catalogue holds new material of one kind, and its version.
    /// </summary>
    public class OnlineMaterialType
    {
        public MaterialType MaterialType { get; set; }
        public bool IsNew { get; set; }
        public string Version { get; set; }
    }
}
