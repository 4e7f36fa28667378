/*
 * Eight implicitly numbered kinds, from All at 0 to Friend at 7.
 */
namespace SelneTro.Models.Model.EnumType
{
    public enum TpType
    {
        All,
        Love,
        Holidays,
        Wedding,
        Category,
        Family,
        Pet,
        Friend,
    }
}
