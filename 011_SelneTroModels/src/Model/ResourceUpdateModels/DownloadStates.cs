namespace SelneTro.Models.Model.ResourceUpdateModels
{
    public enum DownloadStates
    {
        ToDownload = 0,
        DownloadOk = 1,
        DownloadException = 2,
    }

    public enum ResourceLoadingStates
    {
        UnLoaded = 0,
        Loading = 1,
        Loaded = 2,

    }
}
