/*
 * Checks the hand-off to IE against the running stub server. StartIE should raise Start and then
 * Finish, copy the session cookie into the wininet store, and add one use at the portal. Exit
 * should clear those cookies and end the session at the server.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Bradanex.TrayNotify.IPlug;
using Xunit;

namespace Bradanex.TrayNotify.Tests
{
    public class BrowserTests
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetCookie(string url, string name, StringBuilder data, ref int size);

        private static string BrowserCookies()
        {
            StringBuilder data = new StringBuilder(4096);
            int size = data.Capacity;
            // The call fails and gives null when the URL has no cookies, which is what the Exit
            // test expects.
            return InternetGetCookie(Demo.Home, null, data, ref size) ? data.ToString() : null;
        }

        [Fact]
        public void StartIE_hands_the_session_to_the_browser_and_counts_the_use()
        {
            var sso = Demo.New();
            sso.Login();
            var events = new List<string>();
            sso.Start = (o, e) => events.Add("Start");
            sso.Finish = (o, e) => events.Add("Finish");
            int before = Demo.Count();

            sso.StartIE(Demo.Home);

            Assert.Equal(new[] { "Start", "Finish" }, events);
            Assert.Contains(sso.Cookies, BrowserCookies());
            // The count is polled because the use is recorded by a background request.
            Demo.WaitFor(() => Demo.Count() == before + 1);
        }

        [Fact]
        public void Exit_clears_the_browsers_cookies_and_signs_out()
        {
            var sso = Demo.New();
            sso.Login();
            sso.StartIE(Demo.Home);

            Assert.True(sso.Exit());
            Assert.Null(BrowserCookies());
            Demo.WaitFor(() => sso.Verify() == SSOState.Session无效);
        }
    }
}
