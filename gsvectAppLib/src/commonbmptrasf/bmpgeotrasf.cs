using System.Drawing;
using System.Drawing.Imaging;

namespace commonbmptrasf
{
    public static class bmpgeotrasf
    {
        /// <summary>A 24-bit RGB copy of the image, for indexed or other formats.</summary>
        public static Bitmap to24bit(Bitmap bmp)
        {
            Bitmap ret = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format24bppRgb);
            ret.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
            using (Graphics g = Graphics.FromImage(ret))
            {
                g.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            }
            return ret;
        }

        /// <summary>Saves a processing step of an image, without loss (PNG).</summary>
        public static void saveimageprocess(Bitmap bmp, string file)
        {
            bmp.Save(file, ImageFormat.Png);
        }
    }
}
