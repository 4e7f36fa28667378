/*
 * Reports network connectivity by asking wininet's InternetGetConnectedState.
 */
using System.Runtime.InteropServices;

namespace SelneTro.Common.Utls
{
    /// <summary>
    /// 网络相关工具类
    /// </summary>
    public class InternetUtil
    {
        #region System native methods

        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(int Description, int ReservedValue);
        #endregion
        /// <summary>
        /// 是否联网标志
        /// </summary>
        /// <returns>true：联网，false：未联网。</returns>
        public static bool IsConnectInternet()
        {
            // Both arguments are passed as zero, and the native boolean result is returned
            // unchanged.
            return InternetGetConnectedState(0, 0);
        }

    }
}
