using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using CameraControl;
using imgbck;
using mods;
using piece;

namespace gsvectAppLib
{
    /// <summary>
    /// The main window: it reads the settings, keeps the open pieces with their history, and
    /// opens each piece path that reaches it on its port.
    /// </summary>
    public class MainFormgs : Form
    {
        paramM.param parametri;
        gestioneStoriaModifiche storia;
        mods.mods modifiche;
        bckimage immagine = new bckimage();
        ricevitore ric;
        List<Poligono> pezzi = new List<Poligono>();
        Poligono corrente;
        bool debug;
        string titolo = "Arc";
        NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
        Panel vista = new Panel();

        public MainFormgs(int idprogramma, string paramFile, int port, bool debugmode, bool nodebugmode)
        {
            debug = debugmode && !nodebugmode;
            if (debug) titolo += " - debug mode";
            Text = titolo;
            Size = new Size(900, 650);
            parametri = new paramM.param(paramFile);
            storia = new gestioneStoriaModifiche(parametri.cartellastoria, parametri.storiaglobale);
            modifiche = new mods.mods(parametri.cartellastoria, parametri);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Apri", null, (s, e) => apriDialogo());
            file.DropDownItems.Add("Esporta elenco documenti CSV", null, (s, e) => esportaDocumenti());
            file.DropDownItems.Add("Esporta elenco elementi CSV", null, (s, e) => esportaElementi());
            file.DropDownItems.Add("Apri log", null, (s, e) => apriLog());
            file.DropDownItems.Add("Esci", null, (s, e) => Close());
            ToolStripMenuItem modifica = new ToolStripMenuItem("Modifica");
            modifica.DropDownItems.Add("Annulla", null, (s, e) => esegui(() => storia.undo(ref corrente, ref immagine, stylepath(), 0)));
            modifica.DropDownItems.Add("Ripeti", null, (s, e) => esegui(() => storia.redo(ref corrente, ref immagine, stylepath())));
            menu.Items.Add(file);
            menu.Items.Add(modifica);
            vista.Dock = DockStyle.Fill;
            vista.BackColor = Color.White;
            vista.Paint += disegna;
            vista.Resize += (s, e) => vista.Invalidate();
            Controls.Add(vista);
            Controls.Add(menu);
            MainMenuStrip = menu;

            try
            {
                ric = new ricevitore(port);
                ric.messaggioRicevuto += (s, testo) => BeginInvoke(new Action(() =>
                {
                    scriviDebug("ricevuto: " + testo);
                    esegui(() => apri(testo.Trim().Trim('"')));
                }));
            }
            catch (SocketException ex)
            {
                scriviDebug("porta " + port + " non disponibile: " + ex.Message);
            }
            FormClosed += (s, e) => ric?.chiudi();
        }

        void scriviDebug(string testo)
        {
            if (debug) Console.WriteLine(testo);
        }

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
            return Path.GetDirectoryName(corrente.filevr2);
        }

        /// <summary>
        /// Opens a piece file: another piece becomes current with a new history; the current
        /// piece's own file is read anew and saved as its next step.
        /// </summary>
        void apri(string filevr2)
        {
            filevr2 = Path.GetFullPath(filevr2);
            Poligono pezzo = new Poligono();
            pezzo.load(filevr2, false, nfi);
            pezzo.filevr2 = filevr2;
            bool stesso = corrente != null && corrente.filevr2 == filevr2;
            pezzi.RemoveAll(p => p.filevr2 == filevr2);
            pezzi.Add(pezzo);
            corrente = pezzo;
            if (!stesso)
            {
                storia.azzeracontatore(ref corrente, stylepath());
            }
            storia.tempvr2(ref corrente);
            caricaImmagine();
            scriviDebug("aperto: " + filevr2);
        }

        void caricaImmagine()
        {
            immagine.Bmp_pezzo = null;
            if (string.IsNullOrEmpty(corrente.linkedIMG)) return;
            string img = Path.Combine(stylepath(), corrente.linkedIMG);
            if (File.Exists(img)) immagine.changeimage(parametri.cartellastoria, img);
        }

        void apriDialogo()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Pezzi (*.vr2)|*.vr2";
            ofd.Multiselect = true;
            if (ofd.ShowDialog(this) == DialogResult.OK)
            {
                foreach (string f in ofd.FileNames) esegui(() => apri(f));
            }
        }

        string chiediCsv()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "CSV (*.csv)|*.csv";
            return sfd.ShowDialog(this) == DialogResult.OK ? sfd.FileName : null;
        }

        void esportaDocumenti()
        {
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

        /// <summary>The chosen snapshot's content becomes the current piece's next step.</summary>
        void apriLog()
        {
            if (corrente == null) return;
            string scelta = modifiche.openLogDialog().Split('|')[0];
            if (scelta == "") return;
            esegui(() =>
            {
                // The piece keeps its file and its own history chain.
                string filevr2 = corrente.filevr2, globalid = corrente.globalid, current = corrente.currentfiletimeMachine;
                corrente.load(scelta, false, nfi);
                corrente.filevr2 = filevr2;
                corrente.globalid = globalid;
                corrente.currentfiletimeMachine = current;
                storia.tempvr2(ref corrente);
                caricaImmagine();
            });
        }

        /// <summary>Draws the piece's image fitted to the window, with its outlines over it.</summary>
        void disegna(object sender, PaintEventArgs e)
        {
            if (corrente == null) return;
            Bitmap bmp = immagine.Bmp_pezzo;
            RectangleF area = bmp != null ? new RectangleF(0, 0, bmp.Width, bmp.Height) : RectangleF.Empty;
            foreach (Contorno c in corrente.cntr)
                foreach (var v in c.vertici)
                    area = area.IsEmpty ? new RectangleF(v.p.X, v.p.Y, 1, 1) : RectangleF.Union(area, new RectangleF(v.p.X, v.p.Y, 1, 1));
            if (area.IsEmpty) return;
            float scala = Math.Min(vista.Width / area.Width, vista.Height / area.Height);
            e.Graphics.ScaleTransform(scala, scala);
            e.Graphics.TranslateTransform(-area.X, -area.Y);
            if (bmp != null) e.Graphics.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
            using (Pen pen = new Pen(Color.Red, 2 / scala))
            {
                foreach (Contorno c in corrente.cntr)
                {
                    PointF[] pt = c.vertici.Select(v => (PointF)v.p).ToArray();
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
