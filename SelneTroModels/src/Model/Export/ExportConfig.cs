using System;

namespace SelneTro.Models.Model.Export
{
    /// <summary>
    /// Root of Configs\Export\ExportConfig.xml (XmlSerializer).
    /// </summary>
    [Serializable]
    public class ExportConfig
    {
    }
}
