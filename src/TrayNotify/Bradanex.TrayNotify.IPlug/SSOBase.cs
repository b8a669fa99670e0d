/*
 * Provides the shared base for single sign-on entries: per-system settings, a picture-box login
 * button with hover highlighting, and HTTP helpers for session verification, logout, usage
 * counting and form post bodies. The constructor builds the button from template images named
 * after the concrete class. Setting State switches the button between its normal and greyed-out
 * look. Session cookies live in one static dictionary keyed by Id and shared by every instance.
 * Verify, StartIE, Logout and Exit all read those cookies, so Cookies should be set after a
 * successful Login for them to carry a session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Drawing;
using System.Windows.Forms;
using Bradanex.TrayNotify.Utility;
using Bradanex.TrayNotify.Utility.Controls;
using Bradanex.TrayNotify.Utility.ImageUtil;
using System.Drawing.Drawing2D;
using System.Threading;

namespace Bradanex.TrayNotify.IPlug
{
    public abstract class SSOBase : ILogin
    {

        /// <summary>
        /// StartIE invokes Start and Finish directly with no null check, so both must be assigned
        /// before it is called.
        /// </summary>
        public EventHandler Start { get; set; }
        public EventHandler Finish { get; set; }
        public EventHandler ButtonAction { get; set; }

        private MyPicturebox _loginButton;

        private Label _lblName = new Label();
        private Image _image;
        private Image _imageMove;
        /// <summary>
        /// Filled by SetPicture; while it is null, the hover handlers change only the button image
        /// and leave BackgroundImage as it is.
        /// </summary>
        public Image imageBackground;
        private string _name;
        private SSOState _ssoState;

        /// <summary>
        /// ID
        /// </summary>
        public abstract string Id { get; }

        public abstract void StartApp();

        public abstract SSOState Login();

        /// <summary>
        /// 名称
        /// </summary>
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                _lblName.Text = value;
            }
        }

        /// <summary>
        /// 域名
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// 登录地址
        /// </summary>
        public string LoginUrl { get; set; }

        /// <summary>
        /// 注销地址
        /// </summary>
        public string LogoutUrl { get; set; }

        /// <summary>
        /// PKI登录地址
        /// </summary>
        public string PKILoginUrl { get; set; }

        public string PortalId { get; set; }

        public string PortalHost { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 缓存
        /// </summary>
        public string Cookies
        {
            get
            {
                // The lock guards the static dictionary that all instances share. The linear scan
                // returns the value stored under this Id, or an empty string when none is stored.
                lock (_cookiesDictionary)
                {
                    foreach (KeyValuePair<string, string> kvp in _cookiesDictionary)
                    {
                        if (kvp.Key == this.Id)
                        {
                            return kvp.Value;
                        }
                    }
                    return "";
                }
            }
            set
            {
                // Remove followed by Add replaces any earlier value, so setting Cookies twice for
                // the same Id overwrites it instead of throwing a duplicate-key error.
                lock (_cookiesDictionary)
                {
                    _cookiesDictionary.Remove(Id);
                    _cookiesDictionary.Add(Id, value);
                }
            }
        }

        /// <summary>
        /// 表单用户
        /// </summary>
        public string FormUserIdKey { get; set; }

        /// <summary>
        /// 表单密码
        /// </summary>
        public string FormPasswordKey { get; set; }

        /// <summary>
        /// 表单参数
        /// </summary>
        public string FormParmKey { get; set; }

        /// <summary>
        /// 参数
        /// </summary>
        public string Parm { get; set; }


        /// <summary>
        /// 是否PKI
        /// </summary>
        public bool HasPKI { get; set; }

        /// <summary>
        /// 心跳接口或用户接口
        /// </summary>
        public string VerifyUrl { get; set; }

        public SSOState State
        {
            get
            {
                return _ssoState;
            }
            set
            {
                // The button look is updated before the field is stored, so LoginScccess and
                // LoginFault still see the previous state. Every value other than 登录正常 takes the
                // greyed-out path.
                if (value == SSOState.登录正常)
                {
                    LoginScccess();
                }
                else
                {
                    LoginFault();
                }
                _ssoState = value;
            }
        }

        /// <summary>
        /// 电子签章
        /// </summary>
        public string SignCode { get; set; }

        /// <summary>
        /// 密钥
        /// </summary>
        public string MiKey { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        protected SSOBase()
        {
            try
            {
                _loginButton = new MyPicturebox();
                _loginButton.Width = 57;
                _loginButton.Height = 56;
                _loginButton.SizeMode = PictureBoxSizeMode.CenterImage;
                State = SSOState.没有验证接口;

                // The icon name is the class name minus its last three characters, lower-cased;
                // for a class named OaSSO this gives "oa", which loads template\sso\oa.png. A
                // class name shorter than three characters makes Substring throw, and the catch
                // below logs it.
                string name = this.GetType().Name;
                name = name.Substring(0, name.Length - 3).ToLower();
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "template\\sso\\" + name + ".png"))
                {
                    _image = Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + "template\\sso\\" + name + ".png");
                    _loginButton.Image = _image;
                    
                    // If the base .png exists but the _move.png does not, FromFile throws here,
                    // and the catch skips everything after it, including the name label.
                    _imageMove = Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + "template\\sso\\" + name + "_move.png");
                    LoginButton.Image = _imageMove;

                    LoginButton.Enabled = false;
                    // Hovering swaps in the lit version of the plain icon and, when one is set, of
                    // the background. MouseLeave restores the plain icon and the default-light
                    // background.
                    LoginButton.MouseMove += (o, e) =>
                    {
                        LoginButton.Image = BackgroundProcess.LightIMG(_image, BackgroundProcess.SelectLight);
                        if (imageBackground != null)
                            LoginButton.BackgroundImage = BackgroundProcess.LightIMG(imageBackground, BackgroundProcess.SelectLight);
                    };
                    LoginButton.MouseLeave += (o, e) =>
                    {
                        _loginButton.Image = _image;
                        if (imageBackground != null)
                            _loginButton.BackgroundImage = BackgroundProcess.LightIMG(imageBackground, BackgroundProcess.DefaultLight);
                    };
                    // Draws a white rectangle inset one pixel inside a gray outer border around
                    // the button's edge.
                    _loginButton.Paint += new PaintEventHandler((o, e) =>
                    {
                        PictureBox picturebox = (PictureBox)o;
                        picturebox.SuspendLayout();

                        Pen p = new Pen(Color.White);
                        e.Graphics.DrawRectangle(p, 1, 1, picturebox.Width - 3, picturebox.Height - 3);
                        p = new Pen(Color.Gray);
                        e.Graphics.DrawRectangle(p, 0, 0, picturebox.Width - 1, picturebox.Height - 1);

                        picturebox.ResumeLayout();
                    });
                }

                // Replaces the label made by the field initializer, and the Name setter writes to
                // this new one. Top 40 and width 57 place the text along the bottom of the 57×56
                // button.
                _lblName = new Label()
                {
                    Text = this.Name,
                    BackColor = Color.Transparent,
                    Top = 40,
                    Width = 57,
                    TextAlign = ContentAlignment.TopCenter
                };
                // The label is a child control, so the mouse over it does not raise the button's
                // own MouseMove. These handlers repeat the button's hover behaviour so the
                // highlight stays on over the text.
                _lblName.MouseMove += (o, e) =>
                {
                    LoginButton.Image = BackgroundProcess.LightIMG(_image, BackgroundProcess.SelectLight);
                    if (imageBackground != null)
                        LoginButton.BackgroundImage = BackgroundProcess.LightIMG(imageBackground, BackgroundProcess.SelectLight);
                };
                _lblName.MouseLeave += (o, e) =>
                {
                    _loginButton.Image = _image;
                    if (imageBackground != null)
                        _loginButton.BackgroundImage = BackgroundProcess.LightIMG(imageBackground, BackgroundProcess.DefaultLight);
                };

                _loginButton.Controls.Add(_lblName);
            }
            catch (Exception e)
            {
                // Any failure during setup is only logged, which can leave the button without an
                // image or label.
                Log.Error(e.Message + "：" + e.StackTrace);
            }
        }

        /// <summary>
        /// 登录成功事件
        /// </summary>
        public void LoginScccess()
        {
            _loginButton.Image = _image;
            _loginButton.BackGroundColor = Color.White;
            _loginButton.BlendObject = null;
            LoginButton.Enabled = true;  
        }

        /// <summary>
        /// 登录失败事件
        /// </summary>
        public void LoginFault()
        {
            // The failed look combines a greyscale icon, a black background colour and a Blend
            // with a single factor of 0.8 at position 0.1, handed to the button's BlendObject.
            // LoginScccess clears it back to null.
            _loginButton.Image = BackgroundProcess.ColorGray(_image);
            _loginButton.BackGroundColor = Color.Black;

            float[] factor = { 0.8f };
            float[] pos = { 0.1f};
            Blend blend = new Blend();
            blend.Factors = factor;
            blend.Positions = pos;
            _loginButton.BlendObject = blend;

            LoginButton.Enabled = false;
        }

        /// <summary>
        /// 验证
        /// </summary>
        /// <returns></returns>
        public SSOState Verify()
        {
            HttpWebManager manager = null;

            try
            {
                // The checks run in order: no verify URL gives 没有验证接口, and no stored cookie gives
                // Session无效. Only after both pass is a request made.
                if (string.IsNullOrEmpty(VerifyUrl))
                {
                    return SSOState.没有验证接口;
                }

                if (string.IsNullOrEmpty(Cookies))
                {
                    return SSOState.Session无效;
                }

                manager = new HttpWebManager();
                manager.Url = this.VerifyUrl;
                // Turns "a = b" pairs into "a=b" before sending.
                manager.Cookies = this.Cookies.Replace(" = ", "=");

                // The server reports its state in an "ssoState" response header, and a missing or
                // empty header is treated as having no verify interface.
                string code = manager.GetLoginHttpWebResponse().Headers.Get("ssoState");
                if(string.IsNullOrEmpty(code))
                {
                    return SSOState.没有验证接口;
                }
                else
                {
                    // The number maps straight onto the enum, so a header of "401" gives
                    // Session无效. A non-numeric header throws and falls to the catch below.
                    return (SSOState)int.Parse(code);
                }
            }
            catch (Exception)
            {
                // Every failure, whether network, parsing or response, is reported as 服务器不可用.
                return SSOState.服务器不可用;
            }
            finally
            {
                if (manager != null)
                {
                    manager.Dispose();
                }
            }
        }

        public void CountSSO(string url)
        {
            // Builds the portal's ssoCount.jsp address from PortalHost, the URL-encoded PortalId,
            // this Id and the target url, then hands it to ThreadManager.HttpThread.
            ThreadManager.HttpThread(
                    string.Format("http://{0}/html/portlet/sso_app/ssoCount.jsp?userid={1}&loginsystem={2}&url={3}&{4}",
                    PortalHost,
                    HttpUtility.UrlEncode(PortalId),
                    this.Id,
                    url,
                    "logintype=sso"
                    )
                );
        }

        /// <summary>
        /// 缺省启动系统IE
        /// </summary>
        /// <param name="url"></param>
        public void StartIE(string url)
        {
            Start(null, null);
            if(!string.IsNullOrEmpty(Cookies))
            {
                CookieManager.SetCookie(string.Format("http://{0}", this.Host), Cookies);
            }
            Finish(null, null);

            // Sends the same count request as CountSSO before launching the browser.
            ThreadManager.HttpThread(
                    string.Format("http://{0}/html/portlet/sso_app/ssoCount.jsp?userid={1}&loginsystem={2}&url={3}&{4}",
                    PortalHost,
                    HttpUtility.UrlEncode(PortalId),
                    this.Id,
                    url,
                    "logintype=sso"
                    )
                );
            
            IEHelper.StartIE(url);
        }

        /// <summary>
        /// 登录按钮
        /// </summary>
        public MyPicturebox LoginButton
        {
            get
            {
                return _loginButton;
            }
        }

        /// <summary>
        /// 注销
        /// </summary>
        public bool Logout()
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                // Redirects are not followed, so a redirect reply counts as a successful logout.
                // Error statuses and the two-second timeout throw and return false.
                request = (HttpWebRequest)WebRequest.Create(LogoutUrl);
                request.Timeout = 2000;
                request.AllowAutoRedirect = false;
                request.Headers.Set("Cookie", Cookies);

                response = (HttpWebResponse)request.GetResponse();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Aborts the request and closes the response whether the call succeeded or failed.
                if (request != null)
                {
                    request.Abort();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// 退出系统
        /// </summary>
        /// <returns></returns>
        public virtual bool Exit()
        {
            // The logout request runs on its own thread and is not awaited. The returned value is
            // only the result of deleting the local cookies for Host.
            new Thread(() =>
            {
                Logout();
            }).Start();
            return CookieManager.Delete(Host);
        }

        /// <summary>
        /// 对参数进行编码
        /// </summary>
        /// <param name="paramer"></param>
        /// <returns></returns>
        public string GetEncode(string paramer)
        {
            return HttpUtility.UrlEncode(paramer);
        }

        /// <summary>
        /// 获取提交表单的字符串
        /// </summary>
        /// <returns></returns>
        public string GetPostData()
        {
            return GetPostData(null);
        }

        /// <summary>
        /// 获取提交表单的字符串
        /// </summary>
        /// <param name="encode"></param>
        /// <returns></returns>
        public string GetPostData(Encoding encode)
        {
            string result = "";
            // FormParmKey is put in front as given, without encoding, followed by "&".
            if (!string.IsNullOrEmpty(FormParmKey))
            {
                result = FormParmKey + "&";
            }
            // Both FormUserIdKey and FormPasswordKey must be non-null here. When neither contains
            // "&&", the body is a single user pair and a single password pair. With no encoding
            // given, HttpUtility uses UTF-8.
            if (FormUserIdKey.IndexOf("&&") == -1 && FormPasswordKey.IndexOf("&&") == -1)
            {
                if (encode == null)
                {
                    result += HttpUtility.UrlEncode(FormUserIdKey)
                        + "=" + HttpUtility.UrlEncode(UserId)
                        + "&" + HttpUtility.UrlEncode(FormPasswordKey)
                        + "=" + HttpUtility.UrlEncode(Password);
                }
                else
                {
                    result += HttpUtility.UrlEncode(FormUserIdKey, encode)
                        + "=" + HttpUtility.UrlEncode(UserId, encode)
                        + "&" + HttpUtility.UrlEncode(FormPasswordKey, encode)
                        + "=" + HttpUtility.UrlEncode(Password, encode);
                }
            }
            else
            {
                // In the multi-field form, keys and values are split on "&&" and paired by index,
                // and a missing value becomes empty. For example, keys "user&&dept" with values
                // "u1&&d1" give "user=u1&dept=d1&". Because empty entries are removed, values
                // "&&d1" shrink to ["d1"], which then pairs with "user".
                string[] FormUserIdKeys = FormUserIdKey.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
                string[] UserIds = UserId.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < FormUserIdKeys.Length; i++)
                {
                    if (encode == null)
                    {
                        result += HttpUtility.UrlEncode(FormUserIdKeys[i])
                            + "=" + HttpUtility.UrlEncode(i < UserIds.Length ? UserIds[i] : "")
                            + "&";
                    }
                    else
                    {
                        result += HttpUtility.UrlEncode(FormUserIdKeys[i], encode)
                            + "=" + HttpUtility.UrlEncode(i < UserIds.Length ? UserIds[i] : "", encode)
                            + "&";
                    }
                }

                // Password pairs follow the user pairs, which always end in "&". Only the last
                // password pair gets no trailing "&", so an empty password key list leaves the
                // body ending in "&".
                string[] FormPasswordKeys = FormPasswordKey.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
                string[] Passwords = Password.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < FormPasswordKeys.Length; i++)
                {
                    if (encode == null)
                    {
                        result += HttpUtility.UrlEncode(FormPasswordKeys[i])
                        + "=" + HttpUtility.UrlEncode(i < Passwords.Length ? Passwords[i] : "");
                        if (i < FormPasswordKeys.Length - 1)
                        {
                            result += "&";
                        }
                    }
                    else
                    {
                        result += HttpUtility.UrlEncode(FormPasswordKeys[i], encode)
                        + "=" + HttpUtility.UrlEncode(i < Passwords.Length ? Passwords[i] : "", encode);
                        if (i < FormPasswordKeys.Length - 1)
                        {
                            result += "&";
                        }
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// 返回电子签章格式
        /// </summary>
        /// <returns></returns>
        public string GetPKIPostData()
        {
            // SignCode is URL-encoded, while MiKey is inserted unchanged.
            return string.Format("signCode={0}&miKey={1}", HttpUtility.UrlEncode(SignCode), MiKey);
        }

        private void SetBacground()
        {
            // The background always uses the default light. The icon is greyed unless the state is
            // 登录正常.
            LoginButton.BackgroundImage = BackgroundProcess.LightIMG(imageBackground, BackgroundProcess.DefaultLight);
            if (State != SSOState.登录正常)
                _loginButton.Image = BackgroundProcess.ColorGray(_image);
            else
                _loginButton.Image = BackgroundProcess.LightIMG(_image, BackgroundProcess.DefaultLight);
        }

        public void SetPicture(Image picBacground)
        {
            if (picBacground != null)
            {
                // Cuts the button's background out of the larger picture at the button's current
                // location, so the button must already be positioned. A null picture changes
                // nothing.
                imageBackground = BackgroundProcess.GetBackgroundImage(LoginButton, picBacground, LoginButton.Location.X, LoginButton.Location.Y);
                SetBacground();
            }
        }

        /// <summary>
        /// Static, so every SSOBase instance reads and writes the same table. Two instances with
        /// the same Id share one cookie string.
        /// </summary>
        private static Dictionary<string, string> _cookiesDictionary = new Dictionary<string, string>();
    }


    public interface ILogin
    {
        SSOState Login();

        bool Exit();
    }

    /// <summary>
    /// The values follow HTTP status numbering, because Verify casts the numeric ssoState header
    /// directly to this enum.
    /// </summary>
    public enum SSOState
    {
        登录正常 = 200,
        Session有效 = 201,
        用户名或密码错误 = 400,
        Session无效 = 401,

        服务器不可用 = 500,       
       没有验证接口 = 501
    }
}
