/*
 * Checks the login tile's size, icon, label and enabled state. It also checks hover brightening,
 * the gray and dim look on a failed state, and how SetPicture cuts out and lightens the
 * background. Center samples pixel (20, 20). Raise simulates mouse events. Painted renders the
 * whole control and samples (5, 10), so the overlay from OnPaintBackground is included.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Bradanex.TrayNotify.IPlug;
using Xunit;

namespace Bradanex.TrayNotify.Tests
{
    public class TileTests
    {
        private static Color Center(Image image)
        {
            return ((Bitmap)image).GetPixel(20, 20);
        }

        private static void Raise(Control control, string method)
        {
            // OnMouseMove and OnMouseLeave are protected, so reflection is used to raise them
            // without a real mouse.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.None, 0, 1, 1, 0) });
        }

        private static Color Painted(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
            return bitmap.GetPixel(5, 10);
        }

        [Fact]
        public void New_tile_shows_icon_and_name_and_brightens_on_hover()
        {
            var sso = Demo.New();
            Color icon = Center(new Bitmap(Demo.Icons + "demo.png"));

            Assert.Equal(new Size(57, 56), sso.LoginButton.Size);
            // A new tile starts disabled and shows the hover icon before any state is set.
            Assert.Equal(Center(new Bitmap(Demo.Icons + "demo_move.png")), Center(sso.LoginButton.Image));
            Assert.Equal("Demo", sso.LoginButton.Controls[0].Text);
            Assert.False(sso.LoginButton.Enabled);

            Raise(sso.LoginButton, "OnMouseMove");
            // Hover lightens the icon, so the red channel rises above the plain icon's.
            Assert.True(Center(sso.LoginButton.Image).R > icon.R);
            Raise(sso.LoginButton, "OnMouseLeave");
            Assert.Equal(icon, Center(sso.LoginButton.Image));
        }

        [Fact]
        public void Login_state_enables_or_grays_and_dims_the_tile()
        {
            var sso = Demo.New();
            Color icon = Center(new Bitmap(Demo.Icons + "demo.png"));

            sso.State = SSOState.登录正常;
            Assert.True(sso.LoginButton.Enabled);
            Assert.Equal(icon, Center(sso.LoginButton.Image));
            Assert.Null(sso.LoginButton.BlendObject);
            // With no blend, nothing darkens the painted tile.
            Assert.True(Painted(sso.LoginButton).GetBrightness() > 0.6);

            sso.State = SSOState.Session无效;
            Assert.False(sso.LoginButton.Enabled);
            Color gray = Center(sso.LoginButton.Image);
            // Equal channels show the image was turned gray, and it must differ from the colored
            // icon.
            Assert.True(gray.R == gray.G && gray.G == gray.B && gray != icon);
            Assert.NotNull(sso.LoginButton.BlendObject);
            // After an invalid session the blend overlay darkens the painted tile below 0.3
            // brightness.
            Assert.True(Painted(sso.LoginButton).GetBrightness() < 0.3);
        }

        [Fact]
        public void SetPicture_takes_the_lightened_background_under_the_tile()
        {
            var sso = Demo.New();
            Bitmap picture = new Bitmap(200, 100);
            using (Graphics graphics = Graphics.FromImage(picture))
            {
                // Only the tile's own 57×56 area is filled, so the sampled corners prove the
                // background was cut at the tile's location and not at the picture's origin.
                graphics.FillRectangle(new SolidBrush(Color.FromArgb(10, 20, 30)), 30, 20, 57, 56);
            }
            sso.LoginButton.Location = new Point(30, 20);

            sso.SetPicture(picture);

            foreach (Point corner in new[] { new Point(0, 0), new Point(56, 55) })
            {
                Color background = ((Bitmap)sso.LoginButton.BackgroundImage).GetPixel(corner.X, corner.Y);
                // Lightening by DefaultLight 0.1 adds about 25.5 to each channel, so R 10 becomes
                // 35 or 36 and B 30 becomes 55 or 56, depending on rounding.
                Assert.InRange(background.R, 35, 36);
                Assert.InRange(background.B, 55, 56);
            }
            Color gray = Center(sso.LoginButton.Image);
            Assert.True(gray.R == gray.G && gray.G == gray.B);
        }
    }
}
