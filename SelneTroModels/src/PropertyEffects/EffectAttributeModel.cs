using System;
using System.Collections.Generic;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;

namespace SelneTro.Models.PropertyEffects
{
    /// <summary>
    /// Picture settings of a clip (colour, flips, rotation, LUT) with the filters that apply them.
    /// </summary>
    [Serializable]
    public class EffectAttributeModel
    {
        public float Brightness { get; set; }
        public float Contrast { get; set; }
        public float Saturation { get; set; }
        public bool FlipH { get; set; }
        public bool FlipV { get; set; }
        /// <summary>
        /// Name of the chosen LUT; "None" for none.
        /// </summary>
        public string LUT3D { get; set; }
        public List<string> LUTS { get; set; }

        public AddFilterContent FilterBsc { get; set; }
        public AddFilterContent FilterFlipH { get; set; }
        public AddFilterContent FilterFlipV { get; set; }
        public AddFilterContent FilterRotate { get; set; }
        public AddFilterContent LutFilter { get; set; }

        /// <summary>
        /// Corners of the frame now and before any rotation or flip.
        /// </summary>
        public List<MyPoint> CurrentState { get; set; }
        public List<MyPoint> OriginalState { get; set; }
    }
}
