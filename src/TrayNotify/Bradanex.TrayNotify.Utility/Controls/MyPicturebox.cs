/*
 * A PictureBox that draws bands of BackGroundColor over its normal background, as BlendObject
 * describes, to dim a tile. Factor i gives alpha 255 × factor and fills from Positions[i] × Height
 * down to the bottom. The bands overlap, so lower areas end up darker.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Bradanex.TrayNotify.Utility.Controls
{
    /// <summary>
    /// 登录图块：按渐变系数在背景上叠加底色
    /// </summary>
    public class MyPicturebox : PictureBox
    {
        /// <summary>
        /// 底色
        /// </summary>
        public Color BackGroundColor { get; set; }

        /// <summary>
        /// 渐变：每个系数为底色浓度，从对应位置（高度的比例）向下叠加；为 null 时不叠加
        /// </summary>
        public Blend BlendObject { get; set; }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if (BlendObject == null)
            {
                return;
            }
            // Factors and Positions are read in pairs and need the same length. A factor outside
            // 0..1 gives an alpha outside 0..255, and FromArgb then throws.
            for (int i = 0; i < BlendObject.Factors.Length; i++)
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb((int)(255 * BlendObject.Factors[i]), BackGroundColor)))
                {
                    // With Height 56 and position 0.5, the band starts at 28 and fills the lower
                    // 28 pixels.
                    float top = Height * BlendObject.Positions[i];
                    e.Graphics.FillRectangle(brush, 0, top, Width, Height - top);
                }
            }
        }
    }
}
