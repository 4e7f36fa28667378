/*
 * Four sides plus NONE, numbered 0 to 4 clockwise from TOP.
 */
namespace SelneTro.Models.Model.EnumType
{
    public enum Directions
    {
        NONE = 0,
        TOP = 1,
        RIGHT = 2,
        BOTTOM = 3,
        LEFT = 4
    }
}
