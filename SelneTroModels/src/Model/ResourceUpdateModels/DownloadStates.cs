namespace SelneTro.Models.Model.ResourceUpdateModels
{
    public enum DownloadStates
    {
        ToDownload = 0,
        DownloadOk = 1,
        DownloadException = 2,

        /// <summary>
        /// The loaders' other names for "downloaded" and "not downloaded": compared only, so they share the values.
        /// </summary>
        Completed = DownloadOk,
        DownloadOvered = DownloadOk,
        Downloaded = DownloadOk,
        FinishDownload = DownloadOk,
        已下载 = DownloadOk,
        None = ToDownload,
        Undownload = ToDownload,
        未下载 = ToDownload,
        /// <summary>
        /// Only the cover is there: the element itself is not downloaded.
        /// </summary>
        ThumDownload = ToDownload,
    }

    public enum ResourceLoadingStates
    {
        UnLoaded = 0,
        Loading = 1,
        Loaded = 2,

    }
}
