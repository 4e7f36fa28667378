namespace SelneTro.Models.Model.EnumType
{
    public enum TransitionCategory
    {
        /// <summary>
        /// Common is the default value.
        /// </summary>
        Common,
        Animation,
        Music
    }
}
