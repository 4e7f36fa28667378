namespace SelneTro.Models.Model.EnumType
{
    /// <summary>
    /// Kind of an effect element; AR for the "AR Stickers" category.
    /// </summary>
    public enum EffectType
    {
        Normal,
        AR
    }

    /// <summary>
    /// Kind of a video effect as the catalogue's "EffectType" text names it; Normal when it names none.
    /// </summary>
    public enum VideoEffectType
    {
        Normal
    }
}
