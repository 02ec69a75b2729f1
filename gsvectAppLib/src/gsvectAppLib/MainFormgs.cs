/*
 * Main window of the piece editor. It loads the settings, keeps the opened pieces with one current
 * piece, and draws that piece's image with its outlines. Pieces arrive from the File menu or as
 * paths over a loopback TCP listener. Photos, scans and remote scanner results become the current
 * piece's image, and each change is recorded in gestioneStoriaModifiche for undo and redo. Menu
 * actions and cross-thread callbacks all run inside esegui, which shows errors in a message box
 * and then refreshes the title and view; callbacks from the listener, camera and scanner reach the
 * UI thread through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using CameraControl;
using commonbmptrasf;
using imgbck;
using largformsca;
using mods;
using piece;

namespace gsvectAppLib
{
    /// <summary>
    /// The main window: it reads the settings, keeps the open pieces with their history, opens
    /// each piece path that reaches it on its port, and hands on to the cameras and the scanner.
    /// </summary>
    public class MainFormgs : Form
    {
        /// <summary>
        /// Read from paramFile; supplies the history folder and global-history flag, the scanner's
        /// cameras and grid file, and the focus and compression settings.
        /// </summary>
        paramM.param parametri;
        gestioneStoriaModifiche storia;
        bckimage immagine = new bckimage();
        ricevitore ric;
        /// <summary>
        /// At most one entry per full file path, because apri first removes any earlier entry with
        /// that path; the CSV exports work on this list.
        /// </summary>
        List<Poligono> pezzi = new List<Poligono>();
        /// <summary>
        /// Null until a piece is opened; undo, redo, photo, scan and log actions need it.
        /// </summary>
        Poligono corrente;
        bool debug;
        string titolo = "Arc";
        NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
        Panel vista = new Panel();
        OpticalScanner scanner;
        /// <summary>
        /// fotocamera takes photos; dispositivi, made on first use by scelta, serves the chooser,
        /// focus, live view and controller commands. Both are disposed when the form closes.
        /// </summary>
        camDevice fotocamera, dispositivi;
        int idfotocamera;
        /// <summary>
        /// The stored path of the image the piece had when opened, or of its first new image, where
        /// Annulla immagine stops; null turns that item into a no-op.
        /// </summary>
        string immagineLocale;
        /// <summary>
        /// While this is non-null, the view paints only this frame.
        /// </summary>
        Bitmap liveview;
        Timer timerLive = new Timer();

        public MainFormgs(int idprogramma, string paramFile, int port, bool debugmode, bool nodebugmode)
        {
            // nodebugmode overrides debugmode: debug output only when the first is true and the
            // second false.
            debug = debugmode && !nodebugmode;
            if (debug) titolo += " - debug mode";
            Text = titolo;
            Size = new Size(900, 650);
            parametri = new paramM.param(paramFile);
            storia = new gestioneStoriaModifiche(parametri.cartellastoria, parametri.storiaglobale);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Apri", null, (s, e) => apriDialogo());
            file.DropDownItems.Add("Esporta elenco documenti CSV", null, (s, e) => esportaDocumenti());
            file.DropDownItems.Add("Esporta elenco elementi CSV", null, (s, e) => esportaElementi());
            file.DropDownItems.Add("Apri log", null, (s, e) => apriLog());
            file.DropDownItems.Add("Esci", null, (s, e) => Close());
            ToolStripMenuItem modifica = new ToolStripMenuItem("Modifica");
            // corrente and immagine go by reference so the history can replace them; with no piece
            // open, stylepath throws and esegui reports the error.
            modifica.DropDownItems.Add("Annulla", null, (s, e) => esegui(() => storia.undo(ref corrente, ref immagine, stylepath(), 0)));
            modifica.DropDownItems.Add("Ripeti", null, (s, e) => esegui(() => storia.redo(ref corrente, ref immagine, stylepath())));
            modifica.DropDownItems.Add("Annulla immagine", null, (s, e) => { if (immagineLocale != null) esegui(() => storia.undoBitmapeditor(ref immagine, immagineLocale)); });
            ToolStripMenuItem acquisizione = new ToolStripMenuItem("Acquisizione");
            acquisizione.DropDownItems.Add("Scatta foto", null, (s, e) => { if (corrente != null) esegui(scattaFoto); });
            acquisizione.DropDownItems.Add("Seleziona fotocamera", null, (s, e) => esegui(selezionaFotocamera));
            ToolStripMenuItem live = new ToolStripMenuItem("Live view");
            // The check mark copies the timer after the toggle, so a failed start leaves it
            // unchecked.
            live.Click += (s, e) => { esegui(liveView); live.Checked = timerLive.Enabled; };
            acquisizione.DropDownItems.Add(live);
            acquisizione.DropDownItems.Add("Fuoco +", null, (s, e) => esegui(() => scelta().setStepFocusValue(50)));
            acquisizione.DropDownItems.Add("Fuoco -", null, (s, e) => esegui(() => scelta().setStepFocusValue(-50)));
            // A list of name=value words; idcamera takes the camera picked in Seleziona
            // fotocamera.
            acquisizione.DropDownItems.Add("Avvia controller", null, (s, e) => esegui(() => scelta().startApp("command=run reversecamerasequence=false totfotocamere=1 idcamera=" + idfotocamera + " show=false timeout=30000 sizeimg=6000;4000")));
            acquisizione.DropDownItems.Add("Chiudi controller", null, (s, e) => esegui(() => scelta().killApp()));
            acquisizione.DropDownItems.Add("Scansione", null, (s, e) => { if (corrente != null) esegui(scansione); });
            acquisizione.DropDownItems.Add("Calibrazione scanner", null, (s, e) => scanner.Calibrationform.Show());
            menu.Items.Add(file);
            menu.Items.Add(modifica);
            menu.Items.Add(acquisizione);
            vista.Dock = DockStyle.Fill;
            vista.BackColor = Color.White;
            vista.Paint += disegna;
            vista.Resize += (s, e) => vista.Invalidate();
            // The fill panel is added before the menu, so the docked menu takes the top strip and
            // the panel fills the rest.
            Controls.Add(vista);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // The handle comes first: the listener and the scanner hand on to it through BeginInvoke.
            CreateHandle();
            try
            {
                ric = new ricevitore(port);
                // Runs on the listener thread; BeginInvoke queues the work on the UI thread and
                // returns at once, so the listener can accept the next connection.
                ric.messaggioRicevuto += (s, testo) => BeginInvoke(new Action(() =>
                {
                    scriviDebug("ricevuto: " + testo);
                    // Surrounding whitespace and quotes are removed, so "a.vr2" sent with quotes
                    // opens as a.vr2.
                    esegui(() => apri(testo.Trim().Trim('"')));
                }));
            }
            catch (SocketException ex)
            {
                // Without the listener the window still works, and ric stays null.
                scriviDebug("porta " + port + " non disponibile: " + ex.Message);
            }
            scanner = new OpticalScanner(parametri.telecamereScanner, parametri.fileGrigliaScanner, false, false, 1, 4, false, true);
            // A remote client sends "(folder,file of camera 0,…)" on its own thread.
            scanner.parametriModificati += (s, a) =>
            {
                // Texts without a parenthesis are ignored here.
                if (a.Comunicazione.Contains("(")) BeginInvoke(new Action(() => esegui(() =>
                {
                    scanner.parseArgsString(a.Comunicazione);
                    unisciScansione();
                    // The joined scan is only shown; unlike Scansione, it is neither saved nor
                    // recorded in the history.
                    immagine.Bmp_pezzo = scanner._immagineUnita;
                })));
            };
            // Every 100 ms a live frame is fetched and the view repainted.
            timerLive.Interval = 100;
            timerLive.Tick += (s, e) =>
            {
                Size reale = Size.Empty;
                Rectangle fuoco = Rectangle.Empty;
                liveview = scelta().imageFromLiveview(ref reale, ref fuoco);
                vista.Invalidate();
            };
            FormClosed += (s, e) =>
            {
                // The timer is stopped before the cameras are disposed, so no later tick reaches a
                // disposed camera.
                timerLive.Stop();
                ric?.chiudi();
                scanner.chiudiServerricezione();
                fotocamera?.Dispose();
                dispositivi?.Dispose();
            };
        }

        void scriviDebug(string testo)
        {
            if (debug) Console.WriteLine(testo);
        }

        /// <summary>
        /// Whether the action succeeds or throws, the title then shows the current piece's name and
        /// the view is repainted; exceptions from the action do not leave this method.
        /// </summary>
        void esegui(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                scriviDebug("errore: " + ex.Message);
                MessageBox.Show(ex.Message, titolo);
            }
            Text = corrente == null ? titolo : titolo + " - " + corrente.nome;
            vista.Invalidate();
        }

        string stylepath()
        {
            // Folder of the current piece's file; throws when no piece is open.
            return Path.GetDirectoryName(corrente.filevr2);
        }

        /// <summary>
        /// Opens a piece file: another piece becomes current with a new history; the current
        /// piece's own file is read anew and saved as its next step.
        /// </summary>
        void apri(string filevr2)
        {
            // The full path is the key for pieces, so relative and absolute paths to one file
            // match.
            filevr2 = Path.GetFullPath(filevr2);
            Poligono pezzo = new Poligono();
            // If loading throws, the list and the current piece stay as they were.
            pezzo.load(filevr2, false, nfi);
            pezzo.filevr2 = filevr2;
            // Must be computed before corrente is replaced.
            bool stesso = corrente != null && corrente.filevr2 == filevr2;
            pezzi.RemoveAll(p => p.filevr2 == filevr2);
            pezzi.Add(pezzo);
            corrente = pezzo;
            if (!stesso)
            {
                // A different piece starts its history anew; reopening the current one keeps its
                // chain.
                storia.azzeracontatore(ref corrente, stylepath());
            }
            // In both cases the loaded state becomes a history step.
            storia.tempvr2(ref corrente);
            caricaImmagine();
            scriviDebug("aperto: " + filevr2);
        }

        void caricaImmagine()
        {
            // Cleared first, so a piece with no linked image, or whose image file is missing,
            // shows only its outlines.
            immagine.Bmp_pezzo = null;
            immagineLocale = null;
            if (string.IsNullOrEmpty(corrente.linkedIMG)) return;
            // linkedIMG is relative to the piece's folder.
            string img = Path.Combine(stylepath(), corrente.linkedIMG);
            if (File.Exists(img))
            {
                immagineLocale = immagine.changeimage(parametri.cartellastoria, img);
                // The opened image is the first bitmap step, where Annulla immagine ends.
                storia.tempBitmapEditor(ref immagine, immagineLocale);
            }
        }

        /// <summary>A new photo or scan beside the piece becomes its image, as a step of the history;
        /// Annulla immagine ends at the image that the piece had when opened (else at the first new one).</summary>
        void nuovaImmagine(string file, int cameraid)
        {
            // Only the file name is stored, so the image must lie in the piece's folder;
            // fileAccanto puts photos and scans there.
            corrente.linkedIMG = Path.GetFileName(file);
            corrente.CameraID = cameraid;
            string copia = immagine.changeimage(parametri.cartellastoria, file);
            // Set only when the opened piece had no image, so Annulla immagine still returns to
            // the opened image.
            if (immagineLocale == null) immagineLocale = copia;
            // The piece with its new link is recorded before the bitmap step.
            storia.tempvr2(ref corrente);
            storia.tempBitmapEditor(ref immagine, immagineLocale);
        }

        string fileAccanto(string estensione)
        {
            // For piece a.vr2 this gives a_yyyyMMdd_HHmmss_fff plus the extension, in the same
            // folder; the milliseconds keep quick successive files apart.
            return Path.Combine(stylepath(), Path.GetFileNameWithoutExtension(corrente.filevr2) + DateTime.Now.ToString("_yyyyMMdd_HHmmss_fff") + estensione);
        }

        /// <summary>The photo arrives later, through fotoTrasferita on another thread.</summary>
        void scattaFoto()
        {
            if (fotocamera == null)
            {
                // Made once, so the handler below is attached once and each transfer produces one
                // update.
                fotocamera = new camDevice("");
                fotocamera.fotoTrasferita += (s, a) => BeginInvoke(new Action(() => esegui(() =>
                {
                    // Any other text is the camera's error, which esegui shows.
                    if (a.Comunicazione != "foto trasferita") throw new Exception(a.Comunicazione);
                    // Filetemp is read when the transfer arrives, so it holds the path set by the
                    // latest scattaFoto.
                    nuovaImmagine(fotocamera.Filetemp, fotocamera.SelectIDDevice);
                })));
            }
            fotocamera.SelectIDDevice = idfotocamera;
            fotocamera.Filetemp = fileAccanto(".jpg");
            string errore = "";
            // A non-zero result means the shot failed, and errore holds the reason.
            if (fotocamera.capture(false, ref errore) != 0) throw new Exception(errore);
        }

        /// <summary>The cameras' chooser and live view work on one camDevice, made on first use.</summary>
        camDevice scelta()
        {
            if (dispositivi == null)
            {
                dispositivi = new camDevice(false, false);
                // Selects the camera chosen so far, 0 until one is picked.
                dispositivi.setSelectedDevice(idfotocamera, "", false, false);
            }
            return dispositivi;
        }

        void selezionaFotocamera()
        {
            Form f = new Form { Text = "Seleziona fotocamera", Size = new Size(300, 250), StartPosition = FormStartPosition.CenterParent };
            ListBox lb = new ListBox { Dock = DockStyle.Fill };
            lb.Items.AddRange(scelta().ConnectedDevice.ToArray());
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            f.Controls.Add(lb);
            f.Controls.Add(ok);
            f.AcceptButton = ok;
            // Cancelling or choosing nothing leaves the camera unchanged.
            if (f.ShowDialog(this) != DialogResult.OK || lb.SelectedIndex < 0) return;
            // The list position serves as the camera id, so the order of ConnectedDevice decides
            // which camera an id means.
            idfotocamera = lb.SelectedIndex;
            dispositivi.setSelectedDevice(idfotocamera, (string)lb.SelectedItem, false, false);
            // Applies the configured focus mode and compression to the newly selected camera.
            dispositivi.setParametriOnDevice(idfotocamera, parametri.modoFuoco, parametri.compressioneImg);
        }

        void liveView()
        {
            if (!timerLive.Enabled)
            {
                scelta().startLiveviewf();
                timerLive.Start();
                return;
            }
            timerLive.Stop();
            // Clearing the frame returns the view to the piece's image.
            liveview = null;
            scelta().stopLiveviewf();
        }

        void unisciScansione()
        {
            // Frames are loaded, then joined side by side, then the joined image is refreshed;
            // _immagineUnita is read only after all three.
            scanner.loadFrames(false);
            scanner.unisciFramesHoriz(false);
            scanner.aggiornaimmagineunita();
        }

        void scansione()
        {
            scanner.captureFrames(0);
            unisciScansione();
            // A camera without its frame gives no joined image.
            if (scanner._immagineUnita == null) throw new Exception("nessuna immagine dallo scanner");
            string file = fileAccanto(".png");
            // Saved as PNG beside the piece so that nuovaImmagine can link it by file name.
            bmpgeotrasf.saveimageprocess(scanner._immagineUnita, file);
            // The piece keeps its CameraID, since no camera was chosen for a scan.
            nuovaImmagine(file, corrente.CameraID);
        }

        void apriDialogo()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Pezzi (*.vr2)|*.vr2";
            ofd.Multiselect = true;
            if (ofd.ShowDialog(this) == DialogResult.OK)
            {
                // Each file gets its own esegui, so one failure does not stop the others; the last
                // file opened becomes current.
                foreach (string f in ofd.FileNames) esegui(() => apri(f));
            }
        }

        string chiediCsv()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "CSV (*.csv)|*.csv";
            // Null when cancelled, which the callers take as no export.
            return sfd.ShowDialog(this) == DialogResult.OK ? sfd.FileName : null;
        }

        void esportaDocumenti()
        {
            // The size dialog lists each distinct taglia of the open pieces once.
            szsForm taglie = new szsForm(pezzi.Select(p => p.taglia).Distinct().ToList());
            if (taglie.ShowDialog(this) != DialogResult.OK) return;
            string f = chiediCsv();
            if (f != null) esegui(() => toCsv.documentlist(pezzi, f, taglie, parametri, false));
        }

        void esportaElementi()
        {
            string f = chiediCsv();
            if (f != null) esegui(() => toCsv.elementlist(pezzi, f, null, parametri, false));
        }

        /// <summary>The chosen snapshot's content becomes the current piece's next step. The snapshots
        /// are where the history keeps them: in .tm beside the piece with the global history.</summary>
        void apriLog()
        {
            if (corrente == null) return;
            // With global history the snapshots are in a .tm folder beside the piece; otherwise
            // they are in the shared history folder.
            string cartella = parametri.storiaglobale ? Path.Combine(stylepath(), ".tm") : parametri.cartellastoria;
            // The dialog's answer has fields separated by |; the first is the snapshot path, and
            // an empty one means nothing was chosen.
            string scelta = new mods.mods(cartella, parametri).openLogDialog().Split('|')[0];
            if (scelta == "") return;
            esegui(() =>
            {
                // The piece keeps its file and its own history chain.
                string filevr2 = corrente.filevr2, globalid = corrente.globalid, current = corrente.currentfiletimeMachine;
                // The path, global id and history position are saved beforehand because loading
                // the snapshot overwrites them.
                corrente.load(scelta, false, nfi);
                corrente.filevr2 = filevr2;
                corrente.globalid = globalid;
                corrente.currentfiletimeMachine = current;
                // Recorded as a new step, so the earlier state can still be undone.
                storia.tempvr2(ref corrente);
                caricaImmagine();
            });
        }

        /// <summary>Draws the piece's image fitted to the window, with its outlines over it.</summary>
        void disegna(object sender, PaintEventArgs e)
        {
            if (liveview != null)
            {
                // Drawn at its own size, unscaled, in place of the piece.
                e.Graphics.DrawImage(liveview, 0, 0, liveview.Width, liveview.Height);
                return;
            }
            Bitmap bmp = immagine.Bmp_pezzo;
            Contorno[] contorni = corrente != null ? corrente.cntr : new Contorno[0];
            // The drawing area is the union of the image rectangle and a 1x1 box at each vertex,
            // so outlines reaching past the image stay visible.
            RectangleF area = bmp != null ? new RectangleF(0, 0, bmp.Width, bmp.Height) : RectangleF.Empty;
            foreach (Contorno c in contorni)
                foreach (var v in c.vertici)
                    area = area.IsEmpty ? new RectangleF(v.p.X, v.p.Y, 1, 1) : RectangleF.Union(area, new RectangleF(v.p.X, v.p.Y, 1, 1));
            // Nothing to draw when there is no image and no vertex.
            if (area.IsEmpty) return;
            // One scale that fits both sides: a 2000x1000 area in an 800x600 view gives min(0.4,
            // 0.6) = 0.4.
            float scala = Math.Min(vista.Width / area.Width, vista.Height / area.Height);
            e.Graphics.ScaleTransform(scala, scala);
            // With the default Prepend order, points are translated first and then scaled, so the
            // area's top-left lands at the view's origin.
            e.Graphics.TranslateTransform(-area.X, -area.Y);
            if (bmp != null) e.Graphics.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
            // A width of 2/scala stays about 2 screen pixels after scaling.
            using (Pen pen = new Pen(Color.Red, 2 / scala))
            {
                foreach (Contorno c in contorni)
                {
                    PointF[] pt = c.vertici.Select(v => (PointF)v.p).ToArray();
                    // Text outlines draw their string at the first vertex; closed outlines with
                    // three or more points draw as polygons; other outlines with two or more
                    // points draw as open lines; a single point draws nothing.
                    if (c.Tipopoligono == Contorno.tipocontorno.testo && pt.Length > 0)
                        e.Graphics.DrawString(c.str, Font, Brushes.Blue, pt[0]);
                    else if (pt.Length > 2 && c.chiuso)
                        e.Graphics.DrawPolygon(pen, pt);
                    else if (pt.Length > 1)
                        e.Graphics.DrawLines(pen, pt);
                }
            }
        }
    }
}
