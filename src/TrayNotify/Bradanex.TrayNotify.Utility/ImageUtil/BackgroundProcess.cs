/*
 * Image helpers for the tiles: lightening, graying, and cutting out the part of a background under
 * a control. Both color operations pass a 5×5 GDI+ color matrix to Draw. Draw paints the image
 * into a new bitmap of the same size and returns that copy, leaving the input untouched; a null
 * image gives null.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Bradanex.TrayNotify.Utility.ImageUtil
{
    /// <summary>
    /// 图片处理
    /// </summary>
    public static class BackgroundProcess
    {
        /// <summary>
        /// 鼠标经过时的亮度
        /// </summary>
        public const float SelectLight = 0.2f;

        /// <summary>
        /// 平时的亮度
        /// </summary>
        public const float DefaultLight = 0.1f;

        /// <summary>
        /// 调亮图片，返回副本
        /// </summary>
        public static Bitmap LightIMG(Image image, float light)
        {
            // The last row adds light to red, green and blue on the 0..255 scale, so 0.1 adds
            // about 25 and red 10 becomes 35 or 36. Alpha is unchanged, and results are clipped at
            // 255.
            return Draw(image, new ColorMatrix(new float[][]
            {
                new float[] { 1, 0, 0, 0, 0 },
                new float[] { 0, 1, 0, 0, 0 },
                new float[] { 0, 0, 1, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { light, light, light, 0, 1 }
            }));
        }

        /// <summary>
        /// 灰度图片，返回副本
        /// </summary>
        public static Bitmap ColorGray(Image image)
        {
            // Every output channel gets 0.3 R + 0.59 G + 0.11 B of the input, so all three come
            // out equal: (10, 20, 30) gives about 18.
            return Draw(image, new ColorMatrix(new float[][]
            {
                new float[] { 0.3f, 0.3f, 0.3f, 0, 0 },
                new float[] { 0.59f, 0.59f, 0.59f, 0, 0 },
                new float[] { 0.11f, 0.11f, 0.11f, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { 0, 0, 0, 0, 1 }
            }));
        }

        /// <summary>
        /// 取控件在 (x, y) 处所遮住的那部分背景
        /// </summary>
        public static Bitmap GetBackgroundImage(Control control, Image background, int x, int y)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // The source rectangle starts at the control's place on the background, so the
                // copy lines up with what the control covers.
                graphics.DrawImage(background, new Rectangle(0, 0, control.Width, control.Height), new Rectangle(x, y, control.Width, control.Height), GraphicsUnit.Pixel);
            }
            return bitmap;
        }

        private static Bitmap Draw(Image image, ColorMatrix matrix)
        {
            if (image == null)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(image.Width, image.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(matrix);
                // The source and target rectangles are the same size, so only colors change, not
                // scale.
                graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            return bitmap;
        }
    }
}
