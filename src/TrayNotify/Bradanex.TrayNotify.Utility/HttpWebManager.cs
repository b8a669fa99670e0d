using System;
using System.Net;

namespace Bradanex.TrayNotify.Utility
{
    /// <summary>
    /// 带缓存的 HTTP 请求
    /// </summary>
    public class HttpWebManager : IDisposable
    {
        private HttpWebResponse _response;

        /// <summary>
        /// 请求地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 缓存
        /// </summary>
        public string Cookies { get; set; }

        /// <summary>
        /// 带缓存 GET 请求地址，不自动跳转
        /// </summary>
        /// <returns></returns>
        public HttpWebResponse GetLoginHttpWebResponse()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // A 3xx reply is returned as is, not followed.
            request.AllowAutoRedirect = false;
            request.Headers.Set("Cookie", Cookies);
            // GetResponse throws WebException on an error status. Dispose closes only the response
            // from the latest call.
            _response = (HttpWebResponse)request.GetResponse();
            return _response;
        }

        /// <summary>
        /// 关闭响应
        /// </summary>
        public void Dispose()
        {
            if (_response != null)
            {
                _response.Close();
            }
        }
    }
}
