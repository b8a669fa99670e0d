/*
 * Sends a request to a URL on a background thread and returns at once. The response is closed
 * unread, and a failure only goes to the error log with the URL.
 */
using System;
using System.Net;
using System.Threading;

namespace Bradanex.TrayNotify.Utility
{
    /// <summary>
    /// 后台线程
    /// </summary>
    public static class ThreadManager
    {
        /// <summary>
        /// 在后台线程请求地址，失败只记日志
        /// </summary>
        /// <param name="url"></param>
        public static void HttpThread(string url)
        {
            // Marking the thread as background lets the program exit without waiting for the
            // request.
            new Thread(() =>
            {
                try
                {
                    WebRequest.Create(url).GetResponse().Close();
                }
                catch (Exception e)
                {
                    Log.Error(e.Message + "：" + url);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
