/*
 * Drives OpticalScanner along its whole path: frames saved as PNG files, a param file pointing at
 * them, then capture, load, a side-by-side join and a refresh of the joined image. Other tests
 * cover cut areas larger than a frame and missing frames. They also cover values saved from the
 * calibration form and read by a new scanner, a file list received over net.tcp, and the grid
 * correction of a bent line. The constructor moves the working folder into a fresh one and Dispose
 * moves it back, because the param file is read and written there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using IDocumentLibraryService;
using largformsca;
using Xunit;

namespace tests
{
    // The scanner's param files follow the working folder: each test has its own.
    public class ScannerTest : IDisposable
    {
        /// <summary>
        /// prima keeps the working folder found at construction so Dispose can restore it; d is
        /// this test's own folder.
        /// </summary>
        string prima = Directory.GetCurrentDirectory(), d = Comuni.NuovaCartella();

        public ScannerTest() { Directory.SetCurrentDirectory(d); }

        public void Dispose() { Directory.SetCurrentDirectory(prima); }

        /// <summary>
        /// A solid 24-bit image at 96 dpi, so every frame carries the same resolution.
        /// </summary>
        internal static Bitmap img(int w, int h, Color c)
        {
            Bitmap b = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            b.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(b)) g.Clear(c);
            return b;
        }

        // PNG frames: libgdiplus writes no resolution into a TIFF, and the scanner copies it.
        OpticalScanner scanner(int n, bool ricezione, params Bitmap[] frames)
        {
            string f = Path.Combine(d, "frames");
            Directory.CreateDirectory(f);
            // Frame i becomes cami.png. The param file names the camera count, the frames folder
            // and the png extension, and it lands in the working folder, which the constructor set
            // to d.
            for (int i = 0; i < frames.Length; i++) frames[i].Save(Path.Combine(f, "cam" + i + ".png"), ImageFormat.Png);
            File.WriteAllText("OpticalScanner.param", "<OpticalScanner><param><scanCameraNumber>" + n + "</scanCameraNumber><proveframesPath>"
                + f + "</proveframesPath><extention>png</extention></param></OpticalScanner>");
            // grigliaRaddrizzaLeLinee supplies grid0.txt against this ##### file name pattern.
            return new OpticalScanner(n, Path.Combine(d, "grid#####.txt"), false, false, 1, 4, false, ricezione);
        }

        /// <summary>
        /// The calls must run in this order: capture, load from the frames folder, join side by
        /// side, then refresh the joined image that is returned. The returned image is null when a
        /// camera has no frame.
        /// </summary>
        static Bitmap scansiona(OpticalScanner os)
        {
            os.captureFrames(0);
            os.loadFrames(false);
            os.unisciFramesHoriz(false);
            os.aggiornaimmagineunita();
            return os._immagineUnita;
        }

        /// <summary>
        /// First throws if no button carries the text.
        /// </summary>
        static void clic(Form f, string testo) => f.Controls.OfType<Button>().First(b => b.Text == testo).PerformClick();

        /// <summary>
        /// Camera 0 has a 100 by 60 red frame whose first 10 columns are white. Cutting from x 10
        /// drops the white strip, and the final cut keeps 80 by 50. Camera 1 has a 50 by 40 blue
        /// frame, scaled by 2 to 100 by 80 and pasted at x 80, so the joined image is 180 by 80.
        /// </summary>
        [Fact]
        public void scansioneConDueTelecamere()
        {
            Bitmap f0 = img(100, 60, Color.Red);
            using (Graphics g = Graphics.FromImage(f0)) g.FillRectangle(Brushes.White, 0, 0, 10, 60);
            OpticalScanner os = scanner(2, false, f0, img(50, 40, Color.Blue));
            os.setCutArea(0, new Rectangle(10, 0, 90, 60));
            os.setCutAreaFinale(0, new Rectangle(0, 0, 80, 50));
            os.setPointtopaste(1, new Point(80, 0));
            os.setfattorescala(1, 2);
            Bitmap u = scansiona(os);
            Assert.Equal(new Size(180, 80), u.Size);
            Assert.Equal(Color.Red.ToArgb(), u.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), u.GetPixel(79, 49).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), u.GetPixel(170, 70).ToArgb());
            // The area below camera 0's 50-pixel height, which nothing covers, stays black.
            Assert.Equal(Color.Black.ToArgb(), u.GetPixel(40, 70).ToArgb());
        }

        /// <summary>
        /// Values parse from the {X=..} text form, with or without spaces after the commas, and a
        /// negative Y is kept. On load, a cut area running past the 50 by 40 frame is replaced by
        /// the whole frame.
        /// </summary>
        [Fact]
        public void letturaValoriEAreaOltreIlFrame()
        {
            OpticalScanner os = scanner(1, false, img(50, 40, Color.Red));
            os.setParam(0, "cutarea", "{X=294,Y=-3,Width=1934,Height=1536}");
            os.setParam(0, "pointtopaste", "{X=12, Y=7}");
            Assert.Equal(new Rectangle(294, -3, 1934, 1536), os.getCutArea(0));
            Assert.Equal(new Point(12, 7), os.getPointtopaste(0));
            os.setCutArea(0, new Rectangle(20, 0, 40, 40));
            os.captureFrames(0);
            os.loadFrames(false);
            Assert.Equal(new Rectangle(0, 0, 50, 40), os.getFrameSize(0));
            Assert.Equal(new Rectangle(0, 0, 50, 40), os.getCutArea(0));
            // one that can't be read: the whole frame too, not one pixel
            os.setParam(0, "cutarea", "");
            os.loadFrames(false);
            Assert.Equal(new Rectangle(0, 0, 50, 40), os.getFrameSize(0));
        }

        // No file for camera 1, or the dialog cancelled: no frame, and no joined image.
        [Fact]
        public void telecameraSenzaFrame() => Comuni.SuThread(() =>
        {
            // Only cam0.png exists, so camera 1 has no frame to load.
            OpticalScanner os = scanner(2, false, img(50, 40, Color.Red));
            Assert.Null(scansiona(os));
            Assert.NotNull(os.getFrame(0, 0));
            Assert.Null(os.getFrame(1, 0));
            // an empty folder: Mono's dialog hangs when cancelled while it lists the files
            os.Pathtemp = Path.Combine(d, "vuota");
            os.captureFrames(0);
            // Registered before loadFrames, whose dialog blocks. The cancel leaves camera 0
            // without a frame.
            ModsTest.guida(m => ((Button)m.CancelButton).PerformClick());
            os.loadFrames(0, true);
            Assert.Null(os.getFrame(0, 0));
        });

        /// <summary>
        /// Values set for both cameras are saved from the calibration form. A second scanner then
        /// reads them back from the param file in the same working folder.
        /// </summary>
        [Fact]
        public void valoriSalvatiPerTutteERiletti()
        {
            OpticalScanner os = scanner(2, false);
            os.setCutArea(1, new Rectangle(1, 2, 3, 4));
            os.setCutAreaFinale(1, new Rectangle(5, 6, 7, 8));
            os.setPointtopaste(1, new Point(9, 10));
            os.setfattorescala(1, 1.5f);
            os.setAngolorotazione(1, 2.5f);
            os.setPointtopaste(0, new Point(11, 12));
            Form f = os.Calibrationform;
            f.Show();
            f.Controls.OfType<ComboBox>().First().SelectedIndex = 2;
            clic(f, "Salva");
            f.Dispose();
            OpticalScanner n = new OpticalScanner(2, "grid#####.txt", false, false, 1, 4, false, false);
            Assert.Equal(new Rectangle(1, 2, 3, 4), n.getCutArea(1));
            Assert.Equal(new Rectangle(5, 6, 7, 8), n.getCutAreaFinale(1));
            Assert.Equal(new Point(9, 10), n.getPointtopaste(1));
            Assert.Equal(1.5f, n.getfattorescala(1));
            Assert.Equal(2.5f, n.getAngolorotazione(1));
            Assert.Equal(new Point(11, 12), n.getPointtopaste(0));
        }

        [Fact]
        public void riceveIFileDaCaricare()
        {
            OpticalScanner os = scanner(2, true, img(50, 40, Color.Red), img(50, 40, Color.Blue), img(50, 40, Color.Green));
            string ricevuto = null;
            os.parametriModificati += (s, e) => ricevuto = e.Comunicazione;
            Assert.True(os.testIfisAlreadyRunningServer());
            string testo = "scansione(" + Path.Combine(d, "frames") + ",cam2.png,cam1.png)";
            IimagesScansionService c = new ChannelFactory<IimagesScansionService>(new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:8001").CreateChannel();
            Assert.Equal(testo, c.sendArgsString(testo));
            Assert.Equal(testo, ricevuto);
            // The files in the command are taken in the order listed: camera 0 gets cam2.png,
            // green, and camera 1 gets cam1.png, blue.
            os.parseArgsString(ricevuto);
            os.loadFrames(false);
            Assert.Equal(Color.Green.ToArgb(), os.getFrame(0, 0).GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), os.getFrame(1, 0).GetPixel(5, 5).ToArgb());
            // Once the server is closed, none is found running.
            os.chiudiServerricezione();
            Assert.False(os.testIfisAlreadyRunningServer());
        }

        /// <summary>
        /// The list sent is kept in Lfs, and the result event reports 0.
        /// </summary>
        [Fact]
        public void servizioTieneLaListaDeiFile()
        {
            imagesScanLibraryService s = new imagesScanLibraryService();
            int esito = -1;
            s._messageSentREsult += (o, a) => esito = a.Result;
            s.sendfilePathScansioni(new List<string> { "a.tiff", "b.tiff" });
            Assert.Equal(new[] { "a.tiff", "b.tiff" }, s.Lfs);
            Assert.Equal(0, esito);
        }

        // Node (2,2) of a 5x5 grid with step 20 lies 8 pixels to the right: the line x=40 bends there.
        [Fact]
        public void grigliaRaddrizzaLeLinee()
        {
            Bitmap f0 = img(81, 81, Color.White);
            // The line runs at x 40 and bends to x 48 at y 40. At y 30 or 50 it is at 44, and
            // above y 20 and below y 60 it is straight.
            for (int y = 0; y <= 80; y++) f0.SetPixel((int)Math.Round(40 + 8 * Math.Max(0, 1 - Math.Abs(y - 40) / 20.0)), y, Color.Black);
            // A comment line, then 5 5 20 for the 5 by 5 grid with step 20. Then come 25 nodes row
            // by row as x y, all on the regular grid except node (2,2) at 48 40.
            string t = "# prova\n5 5 20\n";
            for (int r = 0; r < 5; r++) for (int c = 0; c < 5; c++) t += (c * 20 + (r == 2 && c == 2 ? 8 : 0)) + " " + r * 20 + "\n";
            File.WriteAllText(Path.Combine(d, "grid0.txt"), t);
            Bitmap u = scansiona(scanner(1, false, f0));
            // After correction the whole column x 40 is black, and the bent peak at 48,40 is
            // white.
            for (int y = 0; y <= 80; y++) Assert.Equal(Color.Black.ToArgb(), u.GetPixel(40, y).ToArgb());
            Assert.Equal(Color.White.ToArgb(), u.GetPixel(48, 40).ToArgb());
        }

        [Fact]
        public void finestraDiCalibrazione()
        {
            OpticalScanner os = scanner(2, false, img(50, 40, Color.Red), img(50, 40, Color.Blue));
            Form f = os.Calibrationform;
            f.Show();
            f.Controls.OfType<ComboBox>().First().SelectedIndex = 1;
            string[] v = { "{X=0,Y=0,Width=30,Height=20}", "{X=0,Y=0,Width=0,Height=0}", "{X=50, Y=0}", "1", "0" };
            TextBox[] tb = f.Controls.OfType<TextBox>().ToArray();
            // The first and third boxes hold the cut area and the paste point, as the values saved
            // for camera 1 show.
            for (int i = 0; i < 5; i++) tb[i].Text = v[i];
            clic(f, "Carica e unisci");
            // Camera 0 keeps its 50 by 40 frame and camera 1's 30 by 20 cut is pasted at x 50. The
            // joined image is therefore 80 by 40, and the picture box shows that same bitmap.
            Assert.Same(os._immagineUnita, f.Controls.OfType<PictureBox>().First().Image);
            Assert.Equal(new Size(80, 40), os._immagineUnita.Size);
            clic(f, "Salva");
            f.Dispose();
            OpticalScanner n = new OpticalScanner(2, "grid#####.txt", false, false, 1, 4, false, false);
            Assert.Equal(new Rectangle(0, 0, 30, 20), n.getCutArea(1));
            Assert.Equal(new Point(50, 0), n.getPointtopaste(1));
            // Camera 0 had no cut area set, and the empty rectangle is saved as it is.
            Assert.Equal(new Rectangle(0, 0, 0, 0), n.getCutArea(0));
        }
    }
}
