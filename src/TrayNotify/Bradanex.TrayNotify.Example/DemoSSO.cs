/*
 * Logs the demo user in by posting the login form and keeps the session cookie the reply sets,
 * then opens the site in IE. Login maps each outcome to an SSOState, and StartApp hands the site
 * root to StartIE, so Login should run first if the browser is to get a session.
 */
using System.IO;
using System.Net;
using System.Text;
using Bradanex.TrayNotify.IPlug;

namespace Bradanex.TrayNotify.Example
{
    /// <summary>
    /// 示例插件：表单登录，保存登录返回的缓存
    /// </summary>
    public class DemoSSO : SSOBase
    {
        public override string Id
        {
            get
            {
                return "demo";
            }
        }

        public override SSOState Login()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(LoginUrl);
                request.Method = "POST";
                // Redirects stay off so the Set-Cookie header is read from the login reply itself
                // and not from a page it redirects to.
                request.AllowAutoRedirect = false;
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(GetPostData());
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string cookie = response.Headers.Get("Set-Cookie");
                    // A reply without a cookie is taken as rejected credentials, since its status
                    // code is not checked.
                    if (string.IsNullOrEmpty(cookie))
                    {
                        return SSOState.用户名或密码错误;
                    }
                    // Only the first name=value pair is kept: "sid=abc; Path=/" gives "sid=abc".
                    Cookies = cookie.Split(';')[0];
                    return SSOState.登录正常;
                }
            }
            catch (WebException)
            {
                // A host that can't be reached and a 4xx or 5xx reply both throw WebException, so
                // both are reported as server unavailable.
                return SSOState.服务器不可用;
            }
        }

        public override void StartApp()
        {
            StartIE("http://" + Host + "/");
        }
    }
}
