/*
 * Runs the demo plugin the way the tray program would. It builds a DemoSSO for the local stub
 * server, logs in, and prints the login and verify states. It then shows a window with the
 * plugin's tile on a gradient background. Clicking the tile opens the site in IE, and closing the
 * window prints what Exit returns.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Bradanex.TrayNotify.Example
{
    /// <summary>
    /// 示例：代替托盘程序加载一个插件
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 指向本机 stubs/sso_server.py 的示例插件
        /// </summary>
        internal static DemoSSO NewDemo(string userId, string password)
        {
            // Every URL and the portal host use this one local address and port.
            string server = "127.0.0.1:18080";
            return new DemoSSO
            {
                Name = "Demo",
                Host = server,
                LoginUrl = "http://" + server + "/login",
                LogoutUrl = "http://" + server + "/logout",
                VerifyUrl = "http://" + server + "/verify",
                PortalHost = server,
                PortalId = userId,
                FormUserIdKey = "username",
                FormPasswordKey = "password",
                UserId = userId,
                Password = password,
                Start = (o, e) => Cursor.Current = Cursors.WaitCursor,
                Finish = (o, e) => Cursor.Current = Cursors.Default
            };
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Expects the user id and password as the first two arguments; with fewer, the
            // indexing throws IndexOutOfRangeException.
            DemoSSO sso = NewDemo(args[0], args[1]);
            // Storing the result in State is what enables or grays the tile, as the tile tests
            // show.
            sso.State = sso.Login();
            Console.WriteLine(sso.State);
            Console.WriteLine(sso.Verify());

            // This one bitmap is both the form background and the source SetPicture cuts the
            // tile's background from, so the tile matches the window behind it.
            Bitmap picture = new Bitmap(240, 120);
            using (Graphics graphics = Graphics.FromImage(picture))
            using (Brush brush = new LinearGradientBrush(new Point(0, 0), new Point(0, 120), Color.SteelBlue, Color.MidnightBlue))
            {
                graphics.FillRectangle(brush, 0, 0, 240, 120);
            }
            Form form = new Form { Text = sso.Name, ClientSize = picture.Size, BackgroundImage = picture };
            // The location is set before SetPicture, because the picture is cut from the area
            // under the tile's position.
            sso.LoginButton.Location = new Point(90, 30);
            form.Controls.Add(sso.LoginButton);
            sso.SetPicture(picture);
            sso.LoginButton.Click += (o, e) => sso.StartApp();
            form.FormClosed += (o, e) => Console.WriteLine(sso.Exit());
            Application.Run(form);
        }
    }
}
