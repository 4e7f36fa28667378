using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelneTro.Common.WebService
{
    /// <summary>
    /// Downloads a file; true when it arrived whole.
    /// </summary>
    public interface IWebService
    {
        Task<bool> DownloadAsync(string address, string localFile, Action<int, int> progressAction, Action<Exception> errorAction, CancellationToken token);
    }
}
