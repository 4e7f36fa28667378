/*
 * Unsigned values 1 to 4; the default value 0 has no name.
 */
namespace SelneTro.Models.Model.EnumType
{
    public enum HelpVideoEnum : uint
    {
        Speed = 1,
        Motion = 2,
        BeginDynamics = 3,
        SpeedVideo = 4
    }
}
