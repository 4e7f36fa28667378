using System;

namespace SelneTro.Models.Model
{
    /// <summary>
    /// Kept so that project files of older versions still read (see AddClipContent.ProgressModel).
    /// </summary>
    [Serializable]
    public class ProgressModel
    {
    }
}
