/*
 * Fixes the form bodies built for login and for PKI sign-in. Pairs are URL-encoded as key=value
 * and joined by &, and the parameter string comes first. A "&&" in a form key and in its value
 * splits both into fields that pair up by position.
 */
using System.Text;
using Xunit;

namespace Bradanex.TrayNotify.Tests
{
    public class PostDataTests
    {
        [Fact]
        public void Login_form_body_from_keys_values_and_parameters()
        {
            var sso = Demo.New("p&w");
            Assert.Equal("username=alice&password=p%26w", sso.GetPostData());
            sso.UserId = "张三";
            // With gb2312 the name is percent-encoded from that encoding's bytes, not from
            // UTF-8's.
            Assert.Equal("username=%d5%c5%c8%fd&password=p%26w", sso.GetPostData(Encoding.GetEncoding("gb2312")));

            sso.FormParmKey = "lang=zh";
            sso.FormUserIdKey = "user&&domain";
            sso.UserId = "alice&&corp";
            sso.FormPasswordKey = "pass&&pin";
            sso.Password = "secret&&1 2";
            // Each part of the key takes the matching part of the value, and spaces become +.
            Assert.Equal("lang=zh&user=alice&domain=corp&pass=secret&pin=1+2", sso.GetPostData());
            Assert.Equal("lang=zh&user=alice&domain=corp&pass=secret&pin=1+2", sso.GetPostData(Encoding.UTF8));
            sso.UserId = "alice";
            sso.Password = "";
            // When the value has fewer parts than the key, the remaining fields stay in the body
            // with empty values.
            Assert.Equal("lang=zh&user=alice&domain=&pass=&pin=", sso.GetPostData());
            Assert.Equal("lang=zh&user=alice&domain=&pass=&pin=", sso.GetPostData(Encoding.UTF8));

            sso.SignCode = "a b";
            sso.MiKey = "k";
            // The PKI body uses the fixed keys signCode and miKey and ignores the form keys and
            // parameter set above.
            Assert.Equal("signCode=a+b&miKey=k", sso.GetPKIPostData());
        }
    }
}
