namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Records a visit to the given URL without blocking the caller.
    /// </summary>
    public interface IRecordGA
    {
        /// <summary>
        /// HideRecordAsync
        /// </summary>
        /// <param name="url"></param>
        void HideRecordAsync(string url);
    }
}
