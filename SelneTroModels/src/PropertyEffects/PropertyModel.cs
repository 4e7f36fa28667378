using System;

namespace SelneTro.Models.PropertyEffects
{
    /// <summary>
    /// Property settings of a clip (AddClipContent.Property).
    /// </summary>
    [Serializable]
    public class PropertyModel
    {
    }
}
