/*
 * Coordinates a set of ScanCamera objects that each hold frames for one camera, stitches their
 * images into one picture, and can serve itself as an IimagesScansionService over WCF net.tcp on
 * localhost:8001. The full constructor loads the global settings from OpticalScannerParam, builds
 * one ScanCamera per camera index and can host itself as the singleton service. Incoming
 * sendArgsString calls raise parametriModificati, and parseArgsString turns such a string into a
 * folder and a file list that the next loadFrames consumes. Frames go through loadFrames into each
 * camera, and unisciFramesHoriz turns each camera's frames into one corrected strip kept in
 * _imageCameras. unisciImmaginiScanner then pastes those strips at each camera's pointtopaste
 * after rescaling them by fattorescala, and per-camera geometry is stored as strings and parsed
 * back on every read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.ServiceModel;
using IDocumentLibraryService;
using commonbmptrasf;

namespace largformsca
{
    /// <summary>
    /// Carries a text message to parametriModificati subscribers: either the raw string received by
    /// sendArgsString or the fixed notice sent by aggiornaimmagineunita.
    /// </summary>
    public class parametriModificatiArgs : EventArgs
    {
        private string comunicazione;

        public parametriModificatiArgs(string s)
        {
            comunicazione = s;
        }

        public string Comunicazione
        {
            get
            {
                return comunicazione;
            }

            set
            {
                comunicazione = value;
            }
        }
    }
    public class OpticalScanner: IimagesScansionService
    {
        /// <summary>
        /// Host that receives remote calls; it is set only when the full constructor is asked to
        /// open it, which is why chiudiServerricezione checks for null.
        /// </summary>
        opticalscannerServer oss;        
        public Bitmap _immagineUnita;
        /// <summary>
        /// One entry per camera index from 0 to _numberofCamera - 1; index i here is also the
        /// position in _imageCameras and in the file list read by parseArgsString.
        /// </summary>
        List<ScanCamera> _scanCameras;
        /// <summary>
        /// Per-camera strips from the last unisciFramesHoriz; null until that has run, which
        /// unisciImmaginiScanner reports by returning null.
        /// </summary>
        List<Bitmap> _imageCameras;
        public Bitmap bmp;
        string _pathtemp;
        string _extention;
        bool _sessionscannerfolderauto;
        int _numberofCamera;

        #region semplicescambio
        public void UploadDocument()
    {
    }

    public void DownloadDocument()
    {
    }
    #endregion semplicescambio
    #region statoconnesione
    /// <summary>
    /// Returns true without condition, so a client that reaches this method at all is what
    /// testIfisAlreadyRunningServer counts as a running instance.
    /// </summary>
    public bool testConnection()
    {
        return true;
    }
    #endregion
    #region messaggiservercsca
    /// <summary>
    /// These exchange members do no work here and return an empty list or true, whatever the input.
    /// </summary>
    public List<Bitmap> sendScansioni()
    {
        return new List<Bitmap>();
    }
    public bool endScansioni()
    {
        return true;
    }
    
    public List<string> sendfilePathScansioni(List<string> listafs)
    {
        return new List<string>();
    }
    /// <summary>
    /// Raises parametriModificati with the received string and then echoes it back to the remote
    /// caller; the string is not parsed here.
    /// </summary>
    public string sendArgsString(string args)
        {
            OnParametriModificati(new parametriModificatiArgs(args));
            return args;
        }
        public event parametriModificatiHandler parametriModificati;
        public delegate void parametriModificatiHandler(object sender, parametriModificatiArgs a);

        public void OnParametriModificati(parametriModificatiArgs e)
        {
            // The delegate is copied to a local before the null check, so a subscriber removed
            // between the check and the call cannot leave a null invocation.
            parametriModificatiHandler handler = parametriModificati;

            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion messaggiservercsca


        public calibrationScanCamform Calibrationform { get => _calibrationform; set => _calibrationform = value; }
        public bool Sessionscannerfolderauto { get => _sessionscannerfolderauto; set => _sessionscannerfolderauto = value; }
        public int NumberofCamera { get => _numberofCamera; set => _numberofCamera = value; }
        public string Pathtemp { get => _pathtemp; set => _pathtemp = value; }
        public List<string> ListImageFromTelecamere { get => _listImageFromTelecamere; set => _listImageFromTelecamere = value; }
        public List<ScanCamera> ScanCameras { get => _scanCameras; set => _scanCameras = value; }
        internal OpticalScannerParam OscaParam { get => oscaParam; set => oscaParam = value; }
        OpticalScannerParam oscaParam;
        calibrationScanCamform _calibrationform;
        string _pathgridfile;
        List<string> _listImageFromTelecamere = new List<string>();
        List<string> _latestlistImageFromTelecamere;
        /// <summary>
        /// Factory behind the most recent client channel; createClient aborts it before replacing
        /// it, so only one factory is kept.
        /// </summary>
        ChannelFactory<IimagesScansionService> scf;
        private IimagesScansionService createClient(string serviceAdd, TimeSpan ts)
        {
            // Quotas are raised to Int32.MaxValue so large replies, such as bitmap lists, are not
            // rejected by the default limits; security is turned off and both timeouts come from
            // ts.
            NetTcpBinding binding = new NetTcpBinding();
            binding.MaxBufferPoolSize = Int32.MaxValue;
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.MaxBufferSize = Int32.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxDepth = Int32.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            binding.SendTimeout = ts;
            binding.ReceiveTimeout = ts;
            binding.Security.Mode = SecurityMode.None;

            // Aborting the old factory also ends the channels it created, including the probe
            // channel made by OpenChannel.
            if (scf != null)
            {
                scf.Abort();
            }
            scf = new ChannelFactory<IimagesScansionService>(binding, serviceAdd);
            return scf.CreateChannel();

        }
        private IimagesScansionService OpenChannel(string serviceAddress)
        {
            bool ok = false;
            try
            {
                // The probe uses a one-second timeout so a missing server fails fast; any
                // exception, such as no listener, counts as not reachable.
                ok = createClient(serviceAddress, new TimeSpan(0, 0, 1)).testConnection();
            }
            catch (Exception)
            {
                ok = false;
            }
            if (ok)
            {
                // On success a second channel with a 30-minute 4-second timeout is built for real
                // calls; creating it aborts the probe's factory.
                return createClient(serviceAddress, new TimeSpan(0, 30, 4));
            }
            else
                return null;
        }
        public bool testIfisAlreadyRunningServer()
        {
            IimagesScansionService remoteConn;
            // This is the same address the full constructor uses when it opens its own listener.
            string serverAddress = "net.tcp://localhost:8001";
            remoteConn = OpenChannel(serverAddress);
            if (remoteConn == null)
            {
                return false;
            }
            else
                return remoteConn.testConnection();


        }
        

        public double horizintalprosp=0;
        public double verticalprosp=0;
        public double ScaleOr=1;
        public double ScaleVE=1;
        public int righe=0;
        public int colonne=0;
        public double fattorecorrezionepoligono=1;

        /// <summary>
        /// Builds only the calibration form; the cameras, oscaParam and the paths stay unset, so
        /// the parameter and frame methods need the full constructor.
        /// </summary>
        public OpticalScanner()
        {
            _calibrationform = new calibrationScanCamform();
            
            
        }
        /// <summary>
        /// oscaParam must exist before the temp path and extension are read, and the cameras are
        /// loaded before the calibration form is given this instance. With openricezione true, this
        /// object becomes the single instance that serves remote calls on localhost:8001.
        /// </summary>
        public OpticalScanner(int numberOfCamera, string pathgridfile,bool filtroAliasing, bool mt,int mtv, int offsetBitmapMT, bool nearestmodo1,bool openricezione)
        {
            _sessionscannerfolderauto = false;
            oscaParam = new OpticalScannerParam(numberOfCamera);
            _pathtemp = oscaParam.getParam("proveframesPath");
            _extention = oscaParam.getParam("extention");
            _numberofCamera = numberOfCamera;
            _pathgridfile = pathgridfile;
            loadScanCam(pathgridfile, filtroAliasing, mt, mtv, offsetBitmapMT, nearestmodo1);
            _calibrationform = new calibrationScanCamform(this);

            if (openricezione)
            {
                openserverricezione("net.tcp://localhost:8001");
            }
        }
        public void chiudiServerricezione()
        {
            if (oss!=null)
            {
                oss.chiudi();
            }
        }
        private void openserverricezione(string serviceAddress)
        {
            
            oss = new opticalscannerServer();
            oss.openserverricezione(serviceAddress, this);

        }

        /// <summary>
        /// Rereads the global parameter file and rebuilds every ScanCamera from the stored grid
        /// path. This drops their loaded frames and rereads each camera's parameter file, so
        /// per-camera changes that were not saved are lost.
        /// </summary>
        public void reloadParam(bool filtroAliasing, bool mt, int mtv, int offsetBitmapMT, bool nearestmodo1)
        {
            oscaParam = new OpticalScannerParam(_numberofCamera);
            _pathtemp = oscaParam.getParam("proveframesPath");
            _extention = oscaParam.getParam("extention");
            loadScanCam(_pathgridfile,filtroAliasing,mt,mtv, offsetBitmapMT,nearestmodo1);

        }

        /// <summary>
        /// An idcam equal to the camera count means all cameras: with 3 cameras, 3 saves cameras 0,
        /// 1 and 2, while 1 saves only camera 1. Only per-camera tables are written here.
        /// </summary>
        internal void saveScanCamParam(int idcam)
        {
            if (idcam==_scanCameras.Count)
            {
                for (int i=0;i< _scanCameras.Count; i++)
                {
                    _scanCameras[i].saveParam();
                }
            }else
            _scanCameras[idcam].saveParam();
        }
        private void loadScanCam(string pathgridfile, bool filtroAliasing, bool mt, int mtv, int offsetBitmapMT, bool nearestmodo1)
        {
            // A new list replaces the old one, so the earlier camera objects and their frames are
            // no longer referenced here.
            _scanCameras = new List<ScanCamera>();
            for(int i=0;i<_numberofCamera;i++)
            {
                _scanCameras.Add(new ScanCamera(i, pathgridfile,filtroAliasing, mt,  mtv,  offsetBitmapMT, nearestmodo1));
            }
        }

        /// <summary>
        /// Parses Point.ToString-style text by blanking the braces, the letters and '=' and then
        /// splitting at the first comma: '{X=12,Y=34}' becomes '   12,  34 ' and gives (12,34). A
        /// parse failure leaves any coordinate not yet parsed at 0.
        /// </summary>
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

        /// <summary>
        /// Splits the text at the first 'W': the part before it, without the comma, becomes
        /// '{X=294,Y=0}' for the location, and the rest, '{Width=1934,Height=1536}', gives the
        /// size; cpoint reads both.
        /// </summary>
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
        /// <summary>
        /// These getters read and parse the stored string on each call, so they reflect any
        /// setParam change made since loading.
        /// </summary>
        public Rectangle getCutArea(int idScanCamera)
        {
            string co = getParam(idScanCamera, "cutarea");


            return crect(co);
        }
        public Rectangle getCutAreaFinale(int idScanCamera)
        {
            string co = getParam(idScanCamera, "cutareafinale");


            return crect(co);
        }
        public Point getPointtopaste(int idScanCamera)
        {
            string co = getParam(idScanCamera, "pointtopaste");
            return cpoint(co);
        }
        /// <summary>
        /// Parsed with float.Parse under the current culture, the same culture that
        /// setfattorescala's ToString writes with.
        /// </summary>
        public float getfattorescala(int idScanCamera)
        {
            string co = getParam(idScanCamera, "fattorescala");
            return float.Parse(co);
        }
        public float getAngolorotazione(int idScanCamera)
        {
            string co = getParam(idScanCamera, "rotatione");
            return float.Parse(co);
        }
        /// <summary>
        /// The setters store the value's ToString form, which is the format that cpoint and crect
        /// read back; changes stay in memory until saveScanCamParam.
        /// </summary>
        public void setCutArea(int idScanCamera, Rectangle value)
        {
            setParam(idScanCamera, "cutarea", value.ToString());
        }
        public void setCutAreaFinale(int idScanCamera, Rectangle value)
        {
            setParam(idScanCamera, "cutareafinale", value.ToString());
        }
        public void setPointtopaste(int idScanCamera, Point value)
        {
            setParam(idScanCamera, "pointtopaste", value.ToString());
        }
        public void setfattorescala(int idScanCamera, float value)
        {
            setParam(idScanCamera, "fattorescala", value.ToString());
        }
        public void setAngolorotazione(int idScanCamera, float value)
        {
            setParam(idScanCamera, "rotatione", value.ToString());
        }
        /// <summary>
        /// These read and write the global parameters in OpticalScanner.param; the overloads that
        /// take a camera index go to that camera's own table.
        /// </summary>
        public string getParam( string Paramname)
        {
            return oscaParam.getParam(Paramname);
        }
        public void setParam( string Paramname, string value)
        {
            oscaParam.setParam(Paramname,value);
        }
        public string getParam(int idScanCam, string Paramname)
        {
            return _scanCameras[idScanCam].getParam(Paramname);
        }
        public void setParam(int idScanCam, string Paramname, string value)
        {
            _scanCameras[idScanCam].setParam(Paramname,value);
        }
        /// <summary>
        /// Only sets each camera's frame folder to _pathtemp and creates the folder if it is
        /// missing.
        /// </summary>
        public void captureFrames(int session)
        {

            for (int i = 0; i < _scanCameras.Count; i++)
            {
                _scanCameras[i].captureFrames(_pathtemp);
            }
        }

        public Rectangle getFrameSize(int scancameraid)
        {
            return _scanCameras[scancameraid].getFrameSize();
        }

        /// <summary>
        /// Returns null when the camera holds no frames.
        /// </summary>
        public Bitmap getFrame(int scancameraid, int idframe)
        {
            return _scanCameras[scancameraid].getFrame(idframe);
        }
        /// <summary>
        /// If parseArgsString left file names, name i is loaded from Pathtemp into camera i in
        /// place of its frames, so the list must not be longer than the camera count. For example,
        /// '(dir,a.tif,b.tif)' loads a.tif into camera 0 and b.tif into camera 1. The list is then
        /// moved to _latestlistImageFromTelecamere and emptied, so the next call falls back to each
        /// camera's folder or to a dialog.
        /// </summary>
        public void loadFrames(bool opendialog)
        {
            if (_listImageFromTelecamere.Count > 0)
            {
                _latestlistImageFromTelecamere = new List<string>();
                for (int i = 0; i < _listImageFromTelecamere.Count; i++)
                {
                    _scanCameras[i].Frames.Clear();
                    _scanCameras[i].loadSingleFrame(System.IO.Path.Combine(this.Pathtemp, _listImageFromTelecamere[i]));
                }
                _latestlistImageFromTelecamere.AddRange(_listImageFromTelecamere.ToArray());
                _listImageFromTelecamere = new List<string>();
            }
            else
            loadFrames(_extention, opendialog);
        }
        public void loadFrames(int cameraid, bool opendialog)
        {
            
            loadFrames(cameraid, _extention, opendialog);
        }
        /// <summary>
        /// Each camera receives its own index, which picks the index-th sorted file in its folder.
        /// </summary>
        internal void loadFrames(string extention, bool opendialog)
        {
            for (int i = 0; i < _scanCameras.Count; i++)
            {
                _scanCameras[i].loadframes(i, extention, opendialog);
            }
        }
        internal void loadFrames(int cameraid, string extention, bool opendialog)
        {
            _scanCameras[cameraid].loadframes(cameraid, extention, opendialog);
        }

        /// <summary>
        /// Rebuilds _imageCameras with one strip per camera; a camera without frames adds null,
        /// which makes unisciImmaginiScanner return null.
        /// </summary>
        public void unisciFramesHoriz(bool firsframeonly)
        {
            _imageCameras = new List<Bitmap>();
            for (int i = 0; i < _scanCameras.Count; i++)
            {
                _imageCameras.Add(_scanCameras[i].unisciFramesHoriz(firsframeonly));
            }
        }

        /// <summary>
        /// Rebuilds _immagineUnita from the current strips and then notifies subscribers; the
        /// stored result can be null.
        /// </summary>
        public void aggiornaimmagineunita()
        {
            _immagineUnita = unisciImmaginiScanner();
            OnParametriModificati(new parametriModificatiArgs("  parametri poit to paste modificati "));
        }

        /// <summary>
        /// Returns null when there are no strips or any strip is null.
        /// </summary>
        public Bitmap unisciImmaginiScanner()
        {
            if (_imageCameras == null)
            {
                return null;
            }
            else if (_imageCameras.Count > 0 && !_imageCameras.Contains(null))
            {
                // Sizes the canvas: each strip is scaled by its fattorescala divided by camera
                // 0's, and the width ends as the last camera's paste X plus its scaled width,
                // because w + n1w + (p.X - w) equals p.X + n1w. For example, camera 0 at 1000×800
                // with factor 1 and camera 1 pasted at X=900 with factor 1.1 and size 1000×800
                // give n1w=1100 and n1h=880, so the canvas is 2000×880.
                int w = _imageCameras[0].Width;
                int h = _imageCameras[0].Height;
                float fscale = getfattorescala(0);
                float scalefactor = fscale;
                for (int i = 1; i < _imageCameras.Count; i++)
                {
                    Point p = getPointtopaste(i);
                    fscale = getfattorescala(i);
                    int n1w = _imageCameras[i].Width;
                    int n1h = _imageCameras[i].Height;
                    if (fscale / scalefactor != 1)
                    {
                        double nscale = fscale / scalefactor;
                        n1w = (int)Math.Round(n1w * nscale, 0);
                        n1h = (int)Math.Round(n1h * nscale, 0);
                    }
                    w = w + n1w + (p.X - w);
                    if (n1h > h)
                    {
                        h = n1h;
                    }
                }


                // The canvas takes camera 0's pixel format and resolution.
                Bitmap bmp = new Bitmap(w, h, _imageCameras[0].PixelFormat);
                bmp.SetResolution(_imageCameras[0].HorizontalResolution, _imageCameras[0].VerticalResolution);

                Graphics g1 = System.Drawing.Graphics.FromImage(bmp);
                h = 0;
                scalefactor = 1;
                // Draws every strip, camera 0 included, at its own pointtopaste; scaled copies
                // come from filter.scaleBMP and are disposed after drawing, while the original
                // strips stay in _imageCameras.
                for (int i = 0; i < _imageCameras.Count; i++)
                {
                    Point p = getPointtopaste(i);
                    fscale = getfattorescala(i);
                    if (i == 0)
                    {
                        scalefactor = fscale;
                    }
                    Bitmap n1bmp = _imageCameras[i];
                    if (fscale / scalefactor != 1)
                    {
                        double nscale = fscale / scalefactor;
                        n1bmp = filter.scaleBMP(n1bmp, nscale, nscale, true);
                    }
                    n1bmp.SetResolution(_imageCameras[i].HorizontalResolution, _imageCameras[i].VerticalResolution);
                    g1.DrawImage(n1bmp, p);
                    if (n1bmp != _imageCameras[i])
                    {
                        n1bmp.Dispose();
                    }



                }
                g1.Dispose();
                return bmp;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Expects a comma list in parentheses, such as 'scan(dir,a.tif,b.tif)': the first item
        /// becomes Pathtemp and the rest form the file list for the next loadFrames. Without '('
        /// the list stays empty and Pathtemp is unchanged; a ')' must follow the '(', and empty
        /// items between commas are dropped.
        /// </summary>
        public void parseArgsString(string argsString)
        {
            _listImageFromTelecamere = new List<string>(); 
            int p = argsString.IndexOf("(");
            if (p != -1)
            {
                string dopoAperta = argsString.Substring(p + 1);
                int chiusa = dopoAperta.IndexOf(")");
                string elenco = dopoAperta.Substring(0, chiusa);
                string[] voci = elenco.Split(new string[] { "," },StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < voci.Length; j++)
                {
                    if (j==0)
                    {
                        this.Pathtemp = voci[j];
                    }else
                    {
                        _listImageFromTelecamere.Add(voci[j]);
                    }
                }
            }
        }
    }
}
