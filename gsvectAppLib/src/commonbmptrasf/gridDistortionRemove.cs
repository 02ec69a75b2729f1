using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace commonbmptrasf
{
    /// <summary>
    /// Undoes a camera's distortion by a grid. The grid file is plain text; lines that begin with #
    /// are comments, numbers are separated by spaces and use a decimal point:
    ///   colonne righe passo        (first line: nodes per row, rows of nodes, grid step in pixels)
    ///   x y                        (then one line per node, row by row, each row from left to right)
    /// Node (c, r) belongs at (c*passo, r*passo) of the corrected image; x y is where it lies in the
    /// camera's image. Each corrected pixel is taken from the point that the four nodes of its cell
    /// give by bilinear interpolation (the outer cells extend past the grid's edge).
    /// removedistortionByGrid: origine is where the image's top-left lies in the grid's coordinates;
    /// filtroAliasing samples bilinearly, else the nearest pixel (nearestmodo1: by truncating the
    /// coordinates instead of rounding them); mt splits the rows into mtv bands run in parallel
    /// (offsetBitmapMT, the rows a band added at its edges when it had its own copy of the image, is
    /// not needed: all bands read one copy); ritaglia gives just the grid's area instead of the
    /// image's size. salvaProcesso (constructor) is not used: the scanner passes false.
    /// Points outside the camera's image come out with all bytes 0 (black).
    /// </summary>
    public class gridDistortionRemove
    {
        int colonne, righe;
        double passo;
        double[] nx, ny;

        public gridDistortionRemove(string gridfile, int id, bool salvaProcesso)
        {
            string[] v = File.ReadAllLines(gridfile).Where(l => !l.TrimStart().StartsWith("#"))
                .SelectMany(l => l.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            double[] n = v.Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            colonne = (int)n[0];
            righe = (int)n[1];
            passo = n[2];
            nx = new double[colonne * righe];
            ny = new double[colonne * righe];
            for (int i = 0; i < nx.Length; i++)
            {
                nx[i] = n[3 + 2 * i];
                ny[i] = n[4 + 2 * i];
            }
        }

        public Bitmap removedistortionByGrid(Point origine, Bitmap source, bool filtroAliasing, bool mt, int mtv, int offsetBitmapMT, bool ritaglia, bool nearestmodo1)
        {
            int sw = source.Width, sh = source.Height;
            int w = ritaglia ? (int)((colonne - 1) * passo) + 1 : sw;
            int h = ritaglia ? (int)((righe - 1) * passo) + 1 : sh;
            Bitmap ret = new Bitmap(w, h, source.PixelFormat);
            ret.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            int bpp = Image.GetPixelFormatSize(source.PixelFormat) / 8;
            BitmapData sd = source.LockBits(new Rectangle(0, 0, sw, sh), ImageLockMode.ReadOnly, source.PixelFormat);
            byte[] s = new byte[sd.Stride * sh];
            Marshal.Copy(sd.Scan0, s, 0, s.Length);
            int ss = sd.Stride;
            source.UnlockBits(sd);
            BitmapData rd = ret.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, source.PixelFormat);
            byte[] r = new byte[rd.Stride * h];
            int rs = rd.Stride;

            Action<int> riga = y =>
            {
                double gv = (y + origine.Y) / passo;
                int cr = Math.Max(0, Math.Min(righe - 2, (int)Math.Floor(gv)));
                double fy = gv - cr;
                for (int x = 0; x < w; x++)
                {
                    double gu = (x + origine.X) / passo;
                    int cc = Math.Max(0, Math.Min(colonne - 2, (int)Math.Floor(gu)));
                    double fx = gu - cc;
                    int n = cr * colonne + cc;
                    double a = (1 - fx) * (1 - fy), b = fx * (1 - fy), c = (1 - fx) * fy, d = fx * fy;
                    double px = a * nx[n] + b * nx[n + 1] + c * nx[n + colonne] + d * nx[n + colonne + 1] - origine.X;
                    double py = a * ny[n] + b * ny[n + 1] + c * ny[n + colonne] + d * ny[n + colonne + 1] - origine.Y;
                    if (px < 0 || py < 0 || px > sw - 1 || py > sh - 1) continue;
                    int o = y * rs + x * bpp;
                    if (filtroAliasing)
                    {
                        int x0 = (int)px, y0 = (int)py;
                        int x1 = Math.Min(x0 + 1, sw - 1), y1 = Math.Min(y0 + 1, sh - 1);
                        double ax = px - x0, ay = py - y0;
                        for (int k = 0; k < bpp; k++)
                        {
                            r[o + k] = (byte)Math.Round((1 - ay) * ((1 - ax) * s[y0 * ss + x0 * bpp + k] + ax * s[y0 * ss + x1 * bpp + k])
                                + ay * ((1 - ax) * s[y1 * ss + x0 * bpp + k] + ax * s[y1 * ss + x1 * bpp + k]));
                        }
                    }
                    else
                    {
                        int xs = nearestmodo1 ? (int)px : (int)Math.Round(px);
                        int ys = nearestmodo1 ? (int)py : (int)Math.Round(py);
                        Array.Copy(s, ys * ss + xs * bpp, r, o, bpp);
                    }
                }
            };
            if (mt)
            {
                Parallel.For(0, mtv, banda =>
                {
                    for (int y = banda * h / mtv; y < (banda + 1) * h / mtv; y++) riga(y);
                });
            }
            else
            {
                for (int y = 0; y < h; y++) riga(y);
            }
            Marshal.Copy(r, 0, rd.Scan0, r.Length);
            ret.UnlockBits(rd);
            return ret;
        }
    }
}
