using System.Collections.Generic;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// The engine's answer to HWACCEL: one entry per hardware decoder.
    /// </summary>
    public class HwaccelAbility
    {
        public List<HwaccelItem> HwList { get; set; }
    }

    public class HwaccelItem
    {
        public bool IsEnable { get; set; }
    }
}
