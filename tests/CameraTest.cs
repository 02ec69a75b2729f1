/*
 * Tests camDevice, CameraControlMain and the reflexControlAppValleLix program. STANDIN_CAMERAS
 * sets the connected cameras for each test, and each test runs in a fresh folder that is also made
 * the working directory. Some tests call camDevice in process and wait for its fotoTrasferita
 * event; others start the program under mono or run its Main in process, then check the JPEG files
 * in foto and the paths that were printed. Dispose restores the working directory and clears
 * STANDIN_CAMERAS.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace tests
{
    public class CameraTest : IDisposable
    {
        readonly string prima = Directory.GetCurrentDirectory();

        public void Dispose()
        {
            Directory.SetCurrentDirectory(prima);
            Environment.SetEnvironmentVariable("STANDIN_CAMERAS", null);
        }

        static string cartella(string camere)
        {
            // null unsets the variable, which gives the default pair of cameras.
            Environment.SetEnvironmentVariable("STANDIN_CAMERAS", camere);
            string d = Comuni.NuovaCartella();
            // The programs write their photos under foto in this folder.
            Directory.SetCurrentDirectory(d);
            return d;
        }

        static string[] attendiFoto(string d, int n)
        {
            string f = Path.Combine(d, "foto");
            // Polls up to 300 times, 50 ms apart (about 15 s), until foto holds at least n files;
            // if foto never appears, GetFiles throws.
            for (int i = 0; i < 300 && !(Directory.Exists(f) && Directory.GetFiles(f).Length >= n); i++) Thread.Sleep(50);
            return Directory.GetFiles(f);
        }

        // By the path that startApp makes; in a test host Application.StartupPath is the SDK's.
        static Process avvia(string d, string args, bool leggi, string pnp = null)
        {
            ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "\\reflexControlAppValleLix.exe\" " + args)
                { UseShellExecute = false, RedirectStandardOutput = leggi, WorkingDirectory = d };
            // PNP_DEVICES_DIR points the USB device search at the test's usb folder.
            if (pnp != null) si.EnvironmentVariables["PNP_DEVICES_DIR"] = pnp;
            return Process.Start(si);
        }

        /// <summary>
        /// Photo paths are the printed lines that end in .jpg.
        /// </summary>
        static string[] fotoStampate(string o) => o.Split('\n').Select(l => l.Trim()).Where(l => l.EndsWith(".jpg")).ToArray();

        [Fact]
        public void elencaSceglieEImpostaLeFotocamere()
        {
            cartella(null);
            camDevice cd = new camDevice(false, false);
            // The default list when STANDIN_CAMERAS is unset.
            Assert.Equal(new[] { "Nikon D850", "Canon EOS 5D" }, cd.ConnectedDevice);
            // Index 2 is out of range for two cameras, so the call returns false.
            Assert.False(cd.setSelectedDevice(2, "", false, false));
            Assert.True(cd.setSelectedDevice(0, "", false, false));
            Assert.Equal("Nikon D850", cd.SelectDevice);
            cd.setParametriOnDevice(0, 2, 3);
            Assert.Equal(2, cd.Cc.ConnectedDevices[0].FocusMode);
            Assert.Equal(3, cd.Cc.ConnectedDevices[0].CompressionSetting);
        }

        [Fact]
        public void laFotoArrivaComeJpegOLErrore()
        {
            string d = cartella(null);
            camDevice cd = new camDevice("");
            string msg = null;
            AutoResetEvent arrivata = new AutoResetEvent(false);
            cd.fotoTrasferita += (s, a) => { msg = a.Comunicazione; arrivata.Set(); };
            // The folder nuova does not exist yet, so the transfer has to create it.
            cd.Filetemp = Path.Combine(d, "nuova", "foto.jpg");
            string err = "";
            Assert.Equal(0, cd.capture(true, ref err));
            // The photo arrives later, on another thread.
            Assert.True(arrivata.WaitOne(5000));
            Assert.Equal("foto trasferita", msg);
            using (Image i = Image.FromFile(cd.Filetemp)) Assert.Equal(ImageFormat.Jpeg, i.RawFormat);
            // A folder can't be written as a file; after the error the camera is free again.
            cd.Filetemp = Directory.CreateDirectory(Path.Combine(d, "cartella.jpg")).FullName;
            Assert.Equal(0, cd.capture(true, ref err));
            Assert.True(arrivata.WaitOne(5000));
            // After the fixed prefix and newline, the message carries the error text.
            Assert.StartsWith("Error download photo from camera:\n", msg);
            Assert.Equal(0, cd.capture(true, ref err));
            Assert.True(arrivata.WaitOne(5000));
        }

        [Fact]
        public void senzaNikonOOccupataCaptureDaErrore()
        {
            string d = cartella("Canon EOS 5D");
            string err = "";
            // Returns -1 when no connected camera is a Nikon.
            Assert.Equal(-1, new camDevice("").capture(false, ref err));
            Assert.Equal("nessuna fotocamera Nikon collegata", err);
            cartella("Nikon D850");
            camDevice cd = new camDevice("") { Filetemp = Path.Combine(d, "f.jpg") };
            ManualResetEvent arrivata = new ManualResetEvent(false);
            cd.fotoTrasferita += (s, a) => arrivata.Set();
            Assert.Equal(0, cd.capture(false, ref err));
            // A second capture made before the first photo arrives returns -2.
            Assert.Equal(-2, cd.capture(false, ref err));
            Assert.Equal("fotocamera occupata", err);
            Assert.True(arrivata.WaitOne(5000));
        }

        [Fact]
        public void liveViewMostraIlFuocoCheSiSposta()
        {
            cartella(null);
            camDevice cd = new camDevice(false, false);
            cd.setSelectedDevice(0, "", false, false);
            cd.startLiveviewf();
            Size reale = Size.Empty;
            Rectangle fuoco = default;
            // segno returns the first column whose bottom-row pixel is red, which is the focus
            // mark.
            Func<Bitmap, int> segno = b => Enumerable.Range(0, b.Width).First(x => b.GetPixel(x, b.Height - 1).ToArgb() == Color.Red.ToArgb());
            int x0 = segno(cd.imageFromLiveview(ref reale, ref fuoco));
            Assert.Equal(new Size(1500, 1000), reale);
            // The focus frame is centred and a tenth of the 1500x1000 image: 150x100 at (675,
            // 450).
            Assert.Equal(new Rectangle(675, 450, 150, 100), fuoco);
            cd.setStepFocusValue(100);
            // The focus moves from 500 to 600, so the mark moves from 500*319/1000 = 159 to
            // 600*319/1000 = 191, which is 32 pixels.
            Assert.Equal(x0 + 32, segno(cd.imageFromLiveview(ref reale, ref fuoco)));
            cd.stopLiveviewf();
            // Outside live view, the image is null.
            Assert.Null(cd.imageFromLiveview(ref reale, ref fuoco));
        }

        [Fact]
        public void killAppChiudeOgniControllore()
        {
            string d = cartella("Canon EOS 5D");
            // Two controllers, for cameras 21 and 25, run in the same folder; the 60 s timeout
            // keeps both running.
            Process[] p = new[] { 21, 25 }.Select(i => avvia(d, "idcamera=" + i + " timeout=60000 sizeimg=60;40", false)).ToArray();
            // Waits until each of them has written a photo.
            attendiFoto(d, 2);
            new camDevice("").killApp();
            // killApp must end both within 5 s, long before their timeout.
            Assert.All(p, x => Assert.True(x.WaitForExit(5000)));
        }

        [Fact]
        public void unaFotoDaOgniFotocameraInOrdineInverso()
        {
            string d = cartella("Canon EOS 5D;Canon EOS R");
            // Runs the program's Main in process and collects the printed photo paths.
            string[] foto = fotoStampate(Comuni.EseguiMain("reflexControlAppValleLix", "reflexControlAppValleLix.Program",
                "idcamera=3", "totfotocamere=2", "reversecamerasequence=true", "timeout=300", "sizeimg=60;40"));
            Assert.Equal(2, foto.Length);
            // With reversecamerasequence set, camera index 1 shoots first; file names start with
            // idcamera_index_.
            Assert.StartsWith(Path.Combine(d, "foto", "3_1_"), foto[0]);
            Assert.StartsWith(Path.Combine(d, "foto", "3_0_"), foto[1]);
            foreach (string f in foto)
                using (Image i = Image.FromFile(f)) Assert.Equal(new Size(60, 40), i.Size);
        }

        [Fact]
        public void unSecondoAvvioPassaIlComandoAlPrimo()
        {
            string d = cartella("Canon EOS 5D");
            Process primo = avvia(d, "idcamera=22 timeout=3000 sizeimg=60;40", false);
            // The first instance, id 22, has taken its first photo.
            attendiFoto(d, 1);
            // camera 2 is another camera
            Process due = avvia(d, "idcamera=2 timeout=1000 sizeimg=60;40", true);
            // A second start with id 22 prints 'running 2 processi'.
            Assert.Contains("running 2 processi", avvia(d, "idcamera=22 sizeimg=60;40", true).StandardOutput.ReadToEnd());
            // Id 2 runs on its own and prints run!!!.
            Assert.Contains("run!!!", due.StandardOutput.ReadToEnd());
            Assert.True(primo.WaitForExit(10000));
            // The three starts leave three photos in the folder.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(d, "foto")).Length);
        }

        [Fact]
        public void ilComandoSiLeggeParolaPerParola()
        {
            string d = cartella("Nikon D850;Canon EOS 5D;Canon EOS R");
            TextWriter prima = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            var m = new CameraControl.CameraControlMain("command=run  run idcamera=24 totfotocamere=2 starttime=1|2|2026-10:00 timeout=200 ", 1, 1, false, false, 30000, 60, 40);
            Console.SetOut(prima);
            // Only the two Canon cameras are listed.
            Assert.Equal(new[] { "Canon EOS 5D", "Canon EOS R" }, m.ConnectedDevice);
            // Only one photo, from camera index 1, is printed, and camera 2 is reported as not
            // connected.
            Assert.StartsWith(Path.Combine(d, "foto", "24_1_"), fotoStampate(sw.ToString()).Single());
            Assert.Contains("fotocamera 2 non collegata", sw.ToString());
        }

        [Fact]
        public void conDIS_EN_usb_on_LoadRiavviaLUsb()
        {
            string d = cartella("Canon EOS 5D");
            string param = Path.Combine(d, "cameraControl23.param");
            // Constructing gestioneParametri(23) writes cameraControl23.param with its defaults,
            // which the test then edits.
            new CameraControl.gestioneParametri(23);
            // Turns on DIS_EN, names the two USB devices and shortens both delays.
            File.WriteAllText(param, File.ReadAllText(param).Replace(">false</DIS_EN", ">true</DIS_EN").Replace("<usbDeviceName />", "<usbDeviceName>Cam uno, Cam due</usbDeviceName>")
                .Replace(">2000</delayUSB>", ">100</delayUSB>").Replace(">5000</delayUSB2>", ">2000</delayUSB2>"));
            string[] aut = new[] { "Cam uno", "Cam due" }.Select(n =>
            {
                // Each device is a folder holding a product file with its name, which the device
                // search matches against.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(d, "usb", n)).FullName, "product"), n);
                // authorized starts as x, so a 1 there afterwards can only have been written by
                // Enable.
                File.WriteAllText(Path.Combine(d, "usb", n, "authorized"), "x");
                return Path.Combine(d, "usb", n, "authorized");
            }).ToArray();
            string o = avvia(d, "idcamera=23 enabledisabe=true timeout=100 sizeimg=60;40", true, Path.Combine(d, "usb")).StandardOutput.ReadToEnd();
            Assert.Contains("usbdeviceDisEN.exe run", o);
            // Every device ends enabled, with 1 in its authorized file.
            Assert.All(aut, a => Assert.Equal("1", File.ReadAllText(a)));
        }
    }
}
