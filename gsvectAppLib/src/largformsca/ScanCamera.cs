/*
 * Represents one camera slot: it holds the frames loaded for that camera, its own parameter table
 * from scanCameraParam and, when a grid file exists, a gridDistortionRemove used to correct
 * images. Frames come in through loadframes or loadSingleFrame, which crop each one to the stored
 * cutarea. unisciFramesHoriz then crops them to cutareafinale, lays them side by side, converts
 * the result to 24 bpp and removes distortion, returning the strip that OpticalScanner stitches.
 * Rectangles and points are stored as their ToString text and parsed back by cpoint and crect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using commonbmptrasf;


namespace largformsca
{
    public class ScanCamera
    {
        public bool _filtroAliasing = false;
        public bool _mt = false;
        public int _mtv = 1;
        public int _offsetBitmapMT = 4;
        public bool _nearestmodo1 = false;
        string _pathframes;
        List<Bitmap> _frames;
        int _id;
        string _pathgridfile;
        gridDistortionRemove gdr;
        public ScanCamera(int id, string pathgridfile, bool filtroAliasing, bool mt, int mtv, int offsetBitmapMT, bool nearestmodo1)
        {
            _filtroAliasing = filtroAliasing;
            _mt = mt;
            _mtv = mtv;
            _offsetBitmapMT = offsetBitmapMT;
            _nearestmodo1 = nearestmodo1;

            _id = id;
            _frames = new List<Bitmap>();
            // The '#####' placeholder is replaced by the camera id, so 'grid#####' becomes 'grid2'
            // for camera 2; if that file is missing, gdr stays null and images pass through
            // uncorrected.
            _pathgridfile = pathgridfile.Replace("#####",id.ToString());
            if (File.Exists(_pathgridfile))
            {
                gdr = new gridDistortionRemove(_pathgridfile, id,false);
            }
            scParam = new scanCameraParam(_id); 
            

        }

        public string getParam(string Paramname)
        {
            return scParam.getParam(Paramname);
           
        }
        public void setParam(string Paramname, string value)
        {
             scParam.setParam(Paramname, value);
           
        }

        public string Pathframes { get => _pathframes; set => _pathframes = value; }
        public List<Bitmap> Frames { get => _frames; set => _frames = value; }
        internal scanCameraParam ScParam { get => scParam; set => scParam = value; }

        
        /// <summary>
        /// Only records path as the folder for later loads and creates it if needed; no image is
        /// taken here.
        /// </summary>
        public void captureFrames(string path)
        {
            _pathframes = path;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

        }
        /// <summary>
        /// Same as captureFrames, then blocks the calling thread for one second.
        /// </summary>
        public void captureFrame(string path)
        {
            _pathframes = path;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Uses the folder last set by captureFrames; id picks which sorted file this camera takes.
        /// </summary>
        public void loadframes(int id, string extention,bool opendialog)
        {
            loadimageframes(id,_pathframes, extention, opendialog);
        }
        public void loadSingleFrame(string path)
        {
            Bitmap bmp = new Bitmap(path);
            // An 8 bpp indexed image is converted to 24 bit because Graphics.FromImage, which the
            // joining step uses on a canvas of the first frame's format, cannot draw on an indexed
            // format; the bitmap read from the file is then disposed.
            if (bmp.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                Bitmap bmpfile = bmp;
                bmp = bmpgeotrasf.to24bit(bmp);
                bmpfile.Dispose();
            }
            string co = getParam("cutarea");
            Rectangle cutArea = crect(co);
            // A cut area that is empty or not fully inside the image is replaced by the whole
            // image and written back in memory; for example, the default
            // {X=0,Y=0,Width=0,Height=0} on a 2048×1536 frame becomes
            // {X=0,Y=0,Width=2048,Height=1536}.
            if (!((cutArea.Width >= 1) && (cutArea.Height >= 1) && new Rectangle(0, 0, bmp.Width, bmp.Height).Contains(cutArea)))
            {
                cutArea = new Rectangle(0, 0, bmp.Width, bmp.Height);
                setParam("cutarea", cutArea.ToString());
            }
            Bitmap bmpintera = bmp;
            bmp = bmp.Clone(cutArea, bmp.PixelFormat);
            bmpintera.Dispose();
            // The list keeps its own clone and the cropped copy is disposed; each call appends, so
            // a caller that wants a single frame clears Frames first.
            _frames.Add((Bitmap)bmp.Clone());
            bmp.Dispose();
        }
        /// <summary>
        /// Discards the current frame list and then loads at most one frame: either the file picked
        /// in the dialog, or the id-th of the folder's files sorted by path, so with a.tiff, b.tiff
        /// and c.tiff camera 1 gets b.tiff.
        /// </summary>
        public void loadimageframes(int id, string path, string extention,bool opendialog)
        {
           
            string[] ph = new string[0];
            _frames = new List<Bitmap>();
            string pth;
            if (opendialog)
            {
                System.Windows.Forms.OpenFileDialog opf = new System.Windows.Forms.OpenFileDialog();
                opf.Filter = "File " + extention + " (*." + extention + ")|*." + extention;
                opf.InitialDirectory = path;
                if (opf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ph = new string[] { opf.FileName };
                }
            }else
            { 
            if (Directory.Exists(path))
            {
                ph = Directory.GetFiles(path, "*." + extention);
                Array.Sort(ph);
            }
            }
            // A cancelled dialog, or a folder with no file for this camera, leaves it with no frames.
            if (ph.Length == 0 || (!opendialog && ph.Length <= id))
            {
                return;
            }
            pth = opendialog ? ph[0] : ph[id];
            loadSingleFrame(pth);
        }

        scanCameraParam scParam;
        internal void saveParam()
        {
            scParam.saveparam();
        }

        internal Bitmap getFrame(int idframe)
        {
            // Null when no frames are loaded.
            if (_frames.Count > 0)
            {
                return _frames[idframe];
            }
            else
                return null;
        }
        internal Rectangle getFrameSize()
        {
            if (_frames.Count > 0)
            {
                return new Rectangle(0, 0, _frames[0].Width, _frames[0].Height);
            }
            else
                return Rectangle.Empty;
        }

        static Point cpoint(String co)
        {
            int x = 0;
            int y = 0;
            try
            {
                co = co.Replace("{", " ");
                co = co.Replace("}", " ");
                co = co.Replace("X", " ");
                co = co.Replace("Y", " ");
                co = co.Replace("Width", " ");
                co = co.Replace("Height", " ");
                co = co.Replace("=", " ");
                x = int.Parse(co.Substring(0, co.IndexOf(",")));
                y = int.Parse(co.Substring(co.IndexOf(",") + 1));
            }
            catch
            {

            }
            return new Point(x, y);
        }
        static Rectangle crect(String co)
        {
            //{X=294,Y=0,Width=1934,Height=1536}; one that can't be read gives an empty area
            Point p1 = new Point(0, 0);
            Point p2 = new Point(0, 0);

            try
            {
                String co1 = co.Substring(0, co.IndexOf("W") - 1) + "}";
                String co2 = "{" + co.Substring(co.IndexOf("W"));
                p1 = cpoint(co1);
                p2 = cpoint(co2);
            }
            catch
            {

            }
            return new Rectangle(p1, new Size(p2.X, p2.Y));
        }

        public Rectangle getCutArea()
        {

            string co = getParam("cutarea");
            

            return crect(co);
        }
        public Rectangle getCutAreafinale()
        {

            string co = getParam("cutareafinale");


            return crect(co);
        }

        public float getrotazioneangle()
        {
            string co = getParam("rotatione");
            return float.Parse(co);
        }


        public Bitmap unisciFramesHoriz(bool firsframeonly)
        {
            Rectangle cutareafinale=getCutAreafinale();
            float angle = getrotazioneangle();
            // A stored cutareafinale narrower than one pixel falls back to the first frame's full
            // size; with no frames the result is null.
            if (cutareafinale.Width <1)
            {
                Rectangle size = getFrameSize();
                cutareafinale = new Rectangle(0, 0, size.Width, size.Height);
            }
            if (_frames.Count > 0)
            {
                return unisciFramesHorizBase(_frames, angle, cutareafinale, firsframeonly);
            }
            else
                return null;

        }

        /// <summary>
        /// Returns source itself when no grid was loaded, otherwise the corrected bitmap from gdr;
        /// callers compare references to know whether to dispose the input.
        /// </summary>
        Bitmap removedistortion(Bitmap source, double angle)
        {
            Bitmap ret = source;
            if (gdr != null)
            {
                ret = gdr.removedistortionByGrid(new Point(0, 0), source, _filtroAliasing, _mt,_mtv,_offsetBitmapMT, false, _nearestmodo1);
            }
            return ret;
        }
        public Bitmap unisciFramesHorizBase(List<Bitmap> framesDaUnire, float angle, Rectangle cutareafinale, bool firsframeonly)
        {
            if (framesDaUnire.Count > 0)
            {
                int NumberofCamera = framesDaUnire.Count;
                if (firsframeonly)
                {
                    NumberofCamera = 1;
                }
                // The canvas is cutareafinale.Width times the frame count wide (once when
                // firsframeonly is set) and cutareafinale.Height high, so three frames with a
                // 1900×1500 area give 5700×1500.
                Bitmap bmp = new Bitmap(cutareafinale.Width * NumberofCamera, cutareafinale.Height, framesDaUnire[0].PixelFormat);
                bmp.SetResolution(framesDaUnire[0].HorizontalResolution, framesDaUnire[0].VerticalResolution);

                Graphics g1 = System.Drawing.Graphics.FromImage(bmp);
                for (int i = 0; i < NumberofCamera; i++)
                {
                    Bitmap nbmp = framesDaUnire[i];
                    System.Drawing.GraphicsUnit us = System.Drawing.GraphicsUnit.Pixel;
                    // A frame is cropped only when the area lies inside its bounds and differs
                    // from them; otherwise it is drawn whole at X = i × width, and only the crops
                    // made here are disposed.
                    if ((cutareafinale) != nbmp.GetBounds(ref us))
                    {
                        if (nbmp.GetBounds(ref us).Contains(cutareafinale))
                        {
                            nbmp = nbmp.Clone(cutareafinale, nbmp.PixelFormat);
                        }
                    }
                    nbmp.SetResolution(framesDaUnire[i].HorizontalResolution, framesDaUnire[i].VerticalResolution);
                    g1.DrawImage(nbmp, new System.Drawing.PointF(i * cutareafinale.Width, 0));
                    if (nbmp != framesDaUnire[i])
                    {
                        nbmp.Dispose();
                    }

                }
                g1.Dispose();

                // The joined image is converted to 24 bpp before distortion removal, and each
                // intermediate bitmap is disposed once a new one replaces it.
                if (bmp.PixelFormat != PixelFormat.Format24bppRgb)
                {
                    Bitmap bmpunita = bmp;
                    bmp = bmpgeotrasf.to24bit(bmp);
                    bmpunita.Dispose();
                }
                Bitmap bmpdistorta = bmp;
                bmp = removedistortion(bmp, 0);
                if (bmp != bmpdistorta)
                {
                    bmpdistorta.Dispose();
                }
                
                return bmp;
            }
            else
            {
                return null;
            }
        }
    }
}
