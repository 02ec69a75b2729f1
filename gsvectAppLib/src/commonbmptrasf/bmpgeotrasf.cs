using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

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

        /// <summary>Saves a processing step of an image, without loss (PNG); through a FileStream, so
        /// that Mono maps the backslash paths of the callers.</summary>
        public static void saveimageprocess(Bitmap bmp, string file)
        {
            using (FileStream fs = new FileStream(file, FileMode.Create))
                bmp.Save(fs, ImageFormat.Png);
        }
    }
}
