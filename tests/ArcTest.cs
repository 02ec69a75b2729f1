/*
 * Tests Arc's window and process from end to end. Most tests build a MainFormgs in a fresh
 * temporary folder with an arc.param written there, send a piece file's path to its port with
 * CameraControl.sender, and then poll the window's title or the colour of its first panel until it
 * shows the expected piece or image. Menu commands run by clicking items found by their text, and
 * the actions handed to ModsTest.guida answer the dialogs that those clicks bring up. Two tests
 * instead start Arc.exe under mono and read its console output. Dispose restores the working
 * directory, which finestra changes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using gsvectAppLib;
using IDocumentLibraryService;
using piece;
using Xunit;

namespace tests
{
    public class ArcTest : IDisposable
    {
        /// <summary>
        /// Working directory at construction; finestra moves it into the test folder, so Dispose
        /// sets it back.
        /// </summary>
        readonly string prima = Directory.GetCurrentDirectory();

        public void Dispose() => Directory.SetCurrentDirectory(prima);

        /// <summary>
        /// A minimal piece named Davanti with three v= vertex lines; tests see the name in the
        /// window title and rewrite it in the file to make a change.
        /// </summary>
        const string PEZZO = "nome=Davanti\ntaglia=44\ncontorno=0\nBLOCK=0\ntipo=Contornoprincipale\nchiuso=1\nv=0;0\nv=200;0\nv=200;100\n";

        /// <summary>
        /// Comuni.AvviaMono redirects standard output, so a test can read what Arc prints.
        /// </summary>
        static Process arc(string cartella, string args) => Comuni.AvviaMono("Arc.exe", args, cartella);

        static bool attendi(Func<bool> condizione)
        {
            // Polls up to 150 times, 100 ms apart (about 15 s), then returns the condition's last
            // result so that a late success still counts; this loop only sleeps, so titolo and
            // punto pump the window's messages themselves.
            for (int i = 0; i < 150 && !condizione(); i++) Thread.Sleep(100);
            return condizione();
        }

        /// <summary>
        /// Searches only the items under each top-level menu for an exact text match; First throws
        /// if none matches, which fails the test.
        /// </summary>
        static void clic(Form form, string voce) => form.MainMenuStrip.Items.OfType<ToolStripMenuItem>()
            .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).First(m => m.Text == voce).PerformClick();

        // The colour that the window shows 30 pixels in from its top left corner.
        static int punto(Form form)
        {
            // Handles pending messages first so that the panel is drawn in its latest state.
            Application.DoEvents();
            // The view is taken to be the first Panel among the form's direct controls.
            Panel vista = form.Controls.OfType<Panel>().First();
            using (Bitmap b = new Bitmap(vista.Width, vista.Height))
            {
                vista.DrawToBitmap(b, vista.ClientRectangle);
                // Returned as ARGB so it compares directly with Color.ToArgb().
                return b.GetPixel(30, 30).ToArgb();
            }
        }

        // As Arc makes it, in the working folder d, where the scanner keeps its files.
        static MainFormgs finestra(string d, string param, int port)
        {
            // Set before the form is built, so the form starts with d as its working folder.
            Directory.SetCurrentDirectory(d);
            // Each test passes only the tags it needs in param.
            File.WriteAllText(Path.Combine(d, "arc.param"), param);
            // Each test uses its own port (12050, 12052, 12053, 12054), and every sendMessage must
            // use that same number.
            MainFormgs form = new MainFormgs(1, Path.Combine(d, "arc.param"), port, true, false);
            form.Show();
            return form;
        }

        static string titolo(Form form)
        {
            // Pumps messages so that title changes from received pieces are applied before Text is
            // read.
            Application.DoEvents();
            return form.Text;
        }

        // The piece reaches the window on its port, then again changed by hand: the change becomes the next step.
        static void apriEModifica(Form form, string f, int port)
        {
            // Sends the file's path to the window's port; once the piece is open, the title ends
            // with its name.
            new CameraControl.sender().sendMessage(f, port);
            Assert.True(attendi(() => titolo(form).EndsWith(" - Davanti")));
            // Renaming the piece in the file and sending it again makes a second step, which
            // Annulla and Ripeti then move between.
            File.WriteAllText(f, File.ReadAllText(f).Replace("nome=Davanti", "nome=Davanti B"));
            new CameraControl.sender().sendMessage(f, port);
            Assert.True(attendi(() => titolo(form).EndsWith(" - Davanti B")));
        }

        [Fact]
        public void secondoAvvioInoltraIlPezzoAllaPrimaFinestra()
        {
            string d = Comuni.NuovaCartella(), f = Path.Combine(d, "davanti.vr2");
            File.WriteAllText(f, PEZZO);
            // The first instance runs with -debugmode; the assertions below find the words
            // aggiornamenti, ricevuto and aperto in its output.
            Process primo = arc(d, "-debugmode");
            string log = "";
            // Lines are appended as the first process prints them, and the checks below only use
            // Contains, so the order of lines is not relied on.
            primo.OutputDataReceived += (s, e) => log += e.Data + "\n";
            primo.BeginOutputReadLine();
            try
            {
                // The second start forwards the path and exits once the first runs; it fails until the first listens.
                Assert.True(attendi(() => log.Contains("aggiornamenti")));
                // Each attempt starts a new second process with the path as its only argument and
                // waits for it; exit code 0 means it handed the path on.
                Assert.True(attendi(() => { Process p = arc(d, f); p.WaitForExit(); return p.ExitCode == 0; }));
                // The log is passed as the failure message, so a timeout shows what the first
                // instance printed.
                Assert.True(attendi(() => log.Contains("aperto: " + f)), log);
                Assert.Contains("ricevuto: " + f, log);
                // the port may come as an argument of its own
                string f2 = Path.Combine(d, "dietro.vr2");
                File.WriteAllText(f2, PEZZO);
                Process secondo = arc(d, "-port 12000 " + f2);
                secondo.WaitForExit();
                Assert.Equal(0, secondo.ExitCode);
                // The path that follows '-port 12000' must still reach the first window.
                Assert.True(attendi(() => log.Contains("aperto: " + f2)), log);
            }
            finally { primo.Kill(); }
        }

        [Fact]
        public void senzaConsoleCommandSiApreUnaSecondaFinestra()
        {
            string d = Comuni.NuovaCartella();
            // With allowconsolecommand false, a second start is expected to stay running instead
            // of handing its path on and exiting.
            File.WriteAllText(Path.Combine(d, "arc.param"), "<allowconsolecommand>false</allowconsolecommand>");
            Process primo = arc(d, ""), secondo = null;
            try
            {
                // A fixed 3 s wait gives the first instance time to start before the second.
                Thread.Sleep(3000);
                secondo = arc(d, "x.vr2");
                // WaitForExit(4000) returning false means the second process is still running
                // after 4 s.
                Assert.False(secondo.WaitForExit(4000));
                Assert.False(primo.HasExited);
            }
            finally { primo.Kill(); secondo?.Kill(); }
        }

        [Fact]
        public void finestraLeggeParamApreAnnullaRipeti()
        {
            string d = Comuni.NuovaCartella(), f = Path.Combine(d, "davanti.vr2");
            File.WriteAllText(f, PEZZO);
            // The param turns on storiaglobale and names a cartellastoria folder, but the step
            // snapshots are still expected in d/.tm.
            MainFormgs form = finestra(d, "<storiaglobale>true</storiaglobale><cartellastoria>" + Path.Combine(d, "storia") + "</cartellastoria>", 12050);
            try
            {
                // A window built by finestra shows 'debug mode' in its title.
                Assert.Contains("debug mode", form.Text);
                apriEModifica(form, f, 12050);
                Assert.True(Directory.Exists(Path.Combine(d, ".tm")));
                // Annulla brings back the first step in both the title and the file on disk.
                clic(form, "Annulla");
                Assert.EndsWith(" - Davanti", titolo(form));
                // \r is stripped so the check holds whichever line ends the file is written with.
                Assert.Contains("nome=Davanti\n", File.ReadAllText(f).Replace("\r", ""));
                clic(form, "Ripeti");
                Assert.EndsWith(" - Davanti B", titolo(form));
                Assert.Contains("nome=Davanti B", File.ReadAllText(f));
            }
            finally { form.Close(); }
        }

        // The frames come in a message from another program; a second list replaces the first frames.
        [Fact]
        public void scansioneRemotaNellaFinestra()
        {
            string d = Comuni.NuovaCartella();
            // Solid 50x40 images, red and blue, whose colours the view pixel is compared with.
            ScannerTest.img(50, 40, Color.Red).Save(Path.Combine(d, "rosso.png"), ImageFormat.Png);
            ScannerTest.img(50, 40, Color.Blue).Save(Path.Combine(d, "blu.png"), ImageFormat.Png);
            // With telecamerescanner set, the window is expected to answer the
            // IimagesScansionService client on localhost:8001.
            MainFormgs form = finestra(d, "<telecamerescanner>1</telecamerescanner>", 12052);
            // The client binding has security off, and a net.tcp client and service must agree on
            // that.
            IimagesScansionService c = new ChannelFactory<IimagesScansionService>(new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:8001").CreateChannel();
            try
            {
                foreach (Color colore in new[] { Color.Red, Color.Blue })
                {
                    // The message has the form scansione(folder,file), naming the image to show.
                    string testo = "scansione(" + d + "," + (colore == Color.Red ? "rosso.png" : "blu.png") + ")";
                    // The call runs on a task so that this thread stays free to pump the window's
                    // messages in punto while the call is pending.
                    Task<string> t = Task.Run(() => c.sendArgsString(testo));
                    // On timeout, the message shows the pixel in hex together with the task's
                    // status and any exception.
                    Assert.True(attendi(() => punto(form) == colore.ToArgb()), punto(form).ToString("X") + " " + t.Status + t.Exception);
                    // The service's reply is the same text that was sent.
                    Assert.Equal(testo, t.Result);
                }
            }
            finally { form.Close(); }
        }

        [Fact]
        public void fotoPassoDellaStoria() => Comuni.SuThread(() =>
        {
            string d = Comuni.NuovaCartella(), f = Path.Combine(d, "davanti.vr2");
            ScannerTest.img(40, 30, Color.Red).Save(Path.Combine(d, "a.png"), ImageFormat.Png);
            // linkedIMG=a.png links the red image to the piece, so the window shows red once the
            // piece opens.
            File.WriteAllText(f, "linkedIMG=a.png\n" + PEZZO);
            MainFormgs form = finestra(d, "<storiaglobale>true</storiaglobale>", 12053);
            try
            {
                new CameraControl.sender().sendMessage(f, 12053);
                Assert.True(attendi(() => punto(form) == Color.Red.ToArgb()));
                clic(form, "Scatta foto");
                Assert.True(attendi(() => punto(form) != Color.Red.ToArgb()));
                string uno = File.ReadAllText(f);
                // The photo is saved as a davanti_*.jpg file, and the piece's linkedIMG is
                // rewritten to point to it.
                Assert.Matches("linkedIMG=davanti_.*\\.jpg", uno);
                // a second photo: Annulla immagine goes back to the first, then to the opened image
                clic(form, "Scatta foto");
                // Waits, pumping messages, until the second photo has rewritten the file.
                Assert.True(attendi(() => { Application.DoEvents(); return File.ReadAllText(f) != uno; }));
                clic(form, "Annulla immagine");
                // After one Annulla immagine the first photo is shown, which is not red.
                Assert.NotEqual(Color.Red.ToArgb(), punto(form));
                clic(form, "Annulla immagine");
                Assert.Equal(Color.Red.ToArgb(), punto(form));
                // Annulla goes back a photo a step, each time asking
                for (int i = 0; i < 2; i++)
                {
                    // Before each click, guida is given the Yes button to press on the dialog that
                    // Annulla opens.
                    ModsTest.guida(m => m.Controls.OfType<Button>().First(b => b.Text.Contains("Yes")).PerformClick());
                    clic(form, "Annulla");
                }
                // Two steps back, both photos are undone and linkedIMG is a.png again.
                Assert.Equal(Color.Red.ToArgb(), punto(form));
                Assert.Contains("linkedIMG=a.png", File.ReadAllText(f));
            }
            finally { form.Close(); }
        });

        // Apri log offers the piece's snapshots in .tm, oldest first with their times, and no picture; the first one becomes the next step.
        // The last one written is named so that it sorts first by name.
        [Fact]
        public void apriLogStoriaGlobale() => Comuni.SuThread(() =>
        {
            string d = Comuni.NuovaCartella(), f = Path.Combine(d, "davanti.vr2"), tm = Path.Combine(d, ".tm");
            File.WriteAllText(f, PEZZO);
            MainFormgs form = finestra(d, "<storiaglobale>true</storiaglobale>", 12054);
            string[] voci = null;
            try
            {
                apriEModifica(form, f, 12054);
                // Extra files in .tm that must not appear in the list; nomi below holds the only
                // three entries expected.
                File.WriteAllText(Path.Combine(tm, "tmpEditorBit0"), "");
                File.WriteAllText(Path.Combine(tm, "bck0.png"), "");
                // The first Apri log is cancelled and must leave the current step, Davanti B, in
                // place.
                ModsTest.guida(m => ((Button)m.CancelButton).PerformClick());
                clic(form, "Apri log");
                Assert.EndsWith(" - Davanti B", titolo(form));
                Poligono p = new Poligono();
                p.load(f, false, CultureInfo.CurrentCulture.NumberFormat);
                // Expected entries: the previous and current snapshot names that the piece
                // records, then a copy named tmp<globalid>-0.
                string[] nomi = { p.prevfiletimeMachine, p.currentfiletimeMachine, "tmp" + p.globalid + "-0" };
                // The copy is written last, with the current snapshot's content.
                File.WriteAllText(Path.Combine(tm, nomi[2]), File.ReadAllText(Path.Combine(tm, nomi[1])));
                ModsTest.guida(m =>
                {
                    ListBox lb = m.Controls.OfType<ListBox>().First();
                    voci = lb.Items.Cast<string>().ToArray();
                    // Index 0 is the oldest entry, the previous snapshot, which holds the name
                    // Davanti.
                    lb.SelectedIndex = 0;
                    ((Button)m.AcceptButton).PerformClick();
                });
                clic(form, "Apri log");
                // Each entry is the file's last write time, two spaces, then its name, ordered by
                // time rather than by name.
                Assert.Equal(nomi.Select(n => File.GetLastWriteTime(Path.Combine(tm, n)) + "  " + n), voci);
                Assert.EndsWith(" - Davanti", titolo(form));
                Assert.Contains("nome=Davanti\n", File.ReadAllText(f));
                // Annulla after loading a snapshot returns to Davanti B, showing that the load
                // counted as a step.
                clic(form, "Annulla");
                Assert.EndsWith(" - Davanti B", titolo(form));
            }
            finally { form.Close(); }
        });
    }
}
