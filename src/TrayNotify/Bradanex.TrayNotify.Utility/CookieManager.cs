/*
 * Moves session cookies into and out of the wininet cookie store that IE reads. SetCookie writes
 * each pair of a cookie string as a cookie for the URL that lasts a day. Delete reads all cookies
 * of a host and overwrites each with an empty value and a past expiry date, which removes them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Bradanex.TrayNotify.Utility
{
    /// <summary>
    /// IE 缓存（wininet）
    /// </summary>
    public static class CookieManager
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetSetCookie(string url, string name, string data);

        [DllImport("wininet.dll")]
        private static extern bool InternetGetCookie(string url, string name, StringBuilder data, ref int size);

        /// <summary>
        /// 把 "a=1; b=2" 逐个写入 IE 缓存，一天后过期
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cookies"></param>
        public static void SetCookie(string url, string cookies)
        {
            // The "R" format gives the RFC 1123 date that a cookie expiry needs, and a future date
            // makes the cookie persist.
            string expires = "; expires=" + DateTime.UtcNow.AddDays(1).ToString("R");
            // Empty pieces, such as from a trailing semicolon, are skipped, and whether each write
            // succeeded is not checked.
            foreach (string cookie in cookies.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                InternetSetCookie(url, null, cookie.Trim() + expires);
            }
        }

        /// <summary>
        /// 删除域名下的 IE 缓存，全部删除（或没有）时返回 true
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static bool Delete(string host)
        {
            string url = "http://" + host;
            StringBuilder data = new StringBuilder(4096);
            int size = data.Capacity;
            // A host with no cookies counts as already cleared.
            if (!InternetGetCookie(url, null, data, ref size))
            {
                return true;
            }

            bool result = true;
            string expires = "=; expires=" + DateTime.UtcNow.AddDays(-1).ToString("R");
            foreach (string cookie in data.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // "sid=abc" is rewritten as "sid=" with yesterday's date, and result stays true
                // only if every write succeeds.
                result &= InternetSetCookie(url, null, cookie.Split('=')[0].Trim() + expires);
            }
            return result;
        }
    }
}
