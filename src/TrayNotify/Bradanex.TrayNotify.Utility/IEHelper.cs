using System.Diagnostics;

namespace Bradanex.TrayNotify.Utility
{
    /// <summary>
    /// IE 浏览器
    /// </summary>
    public static class IEHelper
    {
        /// <summary>
        /// 用 IE 打开地址
        /// </summary>
        /// <param name="url"></param>
        public static void StartIE(string url)
        {
            // Returns without waiting, so the cookies the browser needs must already be in
            // wininet.
            Process.Start("iexplore.exe", url);
        }
    }
}
