namespace SelneTro.Common.Rule
{
    /// <summary>
    /// Direction of FileNameSort.
    /// </summary>
    public enum SortByType
    {
        OrderByASC,
        OrderByDESC,
    }
}
