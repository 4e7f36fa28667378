/*
 * A point with a name whose equality is by value: two points are equal when X, Y and Name all
 * match. The hash mixes the same three fields, so points can serve as dictionary keys or set
 * members.
 */
using System;

namespace SelneTro.Models.Model
{
    /// <summary>
    /// A named corner of a clip's frame, used to tell its rotation and flips.
    /// </summary>
    [Serializable]
    public class MyPoint
    {
        public MyPoint()
        {
        }

        public MyPoint(sbyte x, sbyte y, string spcType)
        {
            this.X = x;
            this.Y = y;
            this.Name = spcType;
        }

        public sbyte X { get; set; }
        public sbyte Y { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as MyPoint;
            // Name is compared with ==, which is ordinal and case-sensitive.
            return other != null && other.X == this.X && other.Y == this.Y && other.Name == this.Name;
        }

        public override int GetHashCode()
        {
            // For example, X=1, Y=-1 and Name null give (31-1)*31 = 930. Overflow wraps in the
            // default unchecked context. Changing X, Y or Name after a point is stored in a set or
            // used as a key breaks later lookups.
            return (this.X * 31 + this.Y) * 31 + (this.Name == null ? 0 : this.Name.GetHashCode());
        }
    }
}
