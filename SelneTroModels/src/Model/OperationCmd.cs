using System;

namespace SelneTro.Models.Model
{
    /// <summary>
    /// A rotation (degrees) with horizontal and vertical flips (1 = flipped); a dictionary key.
    /// </summary>
    [Serializable]
    public class OperationCmd
    {
        public short Angle { get; set; }
        public int FlipH { get; set; }
        public int FlipV { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as OperationCmd;
            return other != null && other.Angle == this.Angle && other.FlipH == this.FlipH && other.FlipV == this.FlipV;
        }

        public override int GetHashCode()
        {
            return (this.Angle * 31 + this.FlipH) * 31 + this.FlipV;
        }
    }
}
