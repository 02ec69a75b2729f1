/*
 * Resizes a bitmap by separate horizontal and vertical factors with GDI+, keeping its pixel format
 * and resolution.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace commonbmptrasf
{
    public static class filter
    {
        /// <summary>The image scaled by sx, sy; altaqualita: bicubic, else nearest pixel.</summary>
        public static Bitmap scaleBMP(Bitmap bmp, double sx, double sy, bool altaqualita)
        {
            // Sizes are rounded, banker's style: width 1001 at sx 0.5 gives 500.5, which rounds to
            // 500. A size of 0 makes the Bitmap constructor throw.
            Bitmap ret = new Bitmap((int)Math.Round(bmp.Width * sx), (int)Math.Round(bmp.Height * sy), bmp.PixelFormat);
            ret.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
            using (Graphics g = Graphics.FromImage(ret))
            {
                g.InterpolationMode = altaqualita ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
                // Samples at pixel centres, so edges are not shifted by half a pixel.
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.DrawImage(bmp, new Rectangle(0, 0, ret.Width, ret.Height));
            }
            return ret;
        }
    }
}
