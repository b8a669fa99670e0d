/*
 * Checks login, verify, portal counting and logout against the stub server. Port 1 on the local
 * host serves as an unreachable server, and such a failure gives 服务器不可用 or false instead of
 * throwing.
 */
using Bradanex.TrayNotify.IPlug;
using Xunit;

namespace Bradanex.TrayNotify.Tests
{
    public class ServerTests
    {
        [Fact]
        public void Login_answers_by_the_servers_reply()
        {
            Assert.Equal(SSOState.登录正常, Demo.New().Login());
            Assert.Equal(SSOState.用户名或密码错误, Demo.New("wrong").Login());
            var sso = Demo.New();
            sso.LoginUrl = "http://127.0.0.1:1/login";
            Assert.Equal(SSOState.服务器不可用, sso.Login());
        }

        [Fact]
        public void Verify_tells_the_session_state()
        {
            var sso = Demo.New();
            sso.VerifyUrl = null;
            // With no verify URL there is nothing to ask, so a separate state is returned.
            Assert.Equal(SSOState.没有验证接口, sso.Verify());
            sso = Demo.New();
            sso.Cookies = "";
            Assert.Equal(SSOState.Session无效, sso.Verify());

            sso.Login();
            Assert.Equal(SSOState.登录正常, sso.Verify());
            // A cookie the server doesn't know counts as an ended session.
            sso.Cookies = "sid=ended";
            Assert.Equal(SSOState.Session无效, sso.Verify());
            sso.VerifyUrl = "http://127.0.0.1:1/verify";
            Assert.Equal(SSOState.服务器不可用, sso.Verify());
        }

        [Fact]
        public void CountSSO_counts_one_use_at_the_portal()
        {
            int before = Demo.Count();
            Demo.New().CountSSO(Demo.Home);
            // CountSSO returns before the count changes, so the test polls.
            Demo.WaitFor(() => Demo.Count() == before + 1);
        }

        [Fact]
        public void Logout_ends_the_session()
        {
            var sso = Demo.New();
            sso.Login();
            Assert.True(sso.Logout());
            Assert.Equal(SSOState.Session无效, sso.Verify());

            sso.LogoutUrl = "http://127.0.0.1:1/logout";
            Assert.False(sso.Logout());
        }
    }
}
