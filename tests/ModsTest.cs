/*
 * Checks the edit history of pieces and bitmaps, the two CSV exports, the block area sums and vr2
 * reading with a comma decimal separator. Every test works in a folder of its own from
 * Comuni.NuovaCartella. pezzo writes piece text there and loads it, parametri writes a parameter
 * file, and guida acts on the next modal dialog while ShowDialog runs. History tests call
 * azzeracontatore first, then record steps with tempvr2 or tempBitmapEditor, and only then undo
 * and redo them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using imgbck;
using mods;
using piece;
using Xunit;

namespace tests
{
    public class ModsTest
    {
        /// <summary>
        /// One closed main outline, a 200 by 100 rectangle at scale 0.5, so the piece is 100 by 50
        /// mm at size 42. Each v= line is an x;y vertex with a dot as decimal point.
        /// </summary>
        const string PEZZO = "nome=Manica\ntaglia=42\nfattorescala=0.5\n" +
            "contorno=0\nBLOCK=0\ntipo=Contornoprincipale\nchiuso=1\nv=0;0\nv=200;0\nv=200;100\nv=0;100\n";
        /// <summary>
        /// Outlines 1 to 3 are measures: a vertical one 100 long, a horizontal one 100 long and a
        /// two-segment one 200 long. Outline 4 is a text at 0;300, which at scale 0.5 lies 150 mm
        /// down, and so it stretches the labelled block height to 150.
        /// </summary>
        const string MISURE = "contorno=1\ntipo=misura\nv=0;0\nv=0;100\ncontorno=2\ntipo=misura\nv=0;0\nv=100;0\n" +
            "contorno=3\ntipo=misura\nv=0;0\nv=100;0\nv=100;100\ncontorno=4\ntipo=testo\nstr=Taglia 42\nv=0;300\n";

        /// <summary>
        /// Loads with the invariant culture so the dot decimals of PEZZO parse. The file is always
        /// pezzo.vr2, so a second call in the same folder overwrites the first.
        /// </summary>
        static Poligono pezzo(string cartella, string testo)
        {
            string f = Path.Combine(cartella, "pezzo.vr2");
            File.WriteAllText(f, testo);
            Poligono p = new Poligono();
            p.load(f, true, NumberFormatInfo.InvariantInfo);
            return p;
        }

        /// <summary>
        /// Records three steps with vertex 1 at X 200, 300 and 400. The first step repeats the
        /// loaded value of 200, and every tempvr2 call must report success.
        /// </summary>
        static void treModifiche(gestioneStoriaModifiche st, Poligono p)
        {
            foreach (int x in new[] { 200, 300, 400 })
            {
                p.cntr[0].vertici[1].p.X = x;
                Assert.True(st.tempvr2(ref p));
            }
        }

        /// <summary>
        /// Writes the given tags, such as unitamisura, into arc.param and builds the parameters
        /// from it, so each test picks its units and steps in a few words.
        /// </summary>
        static paramM.param parametri(string cartella, string testo)
        {
            string f = Path.Combine(cartella, "arc.param");
            File.WriteAllText(f, testo);
            return new paramM.param(f);
        }

        /// <summary>
        /// ShowDialog blocks its caller, so this must be called before it. The timer ticks inside
        /// the dialog's message loop and finds the first visible modal form. It stops itself so the
        /// action runs once, then hands the form over. If no modal form ever opens, the timer keeps
        /// ticking.
        /// </summary>
        internal static void guida(Action<Form> a)
        {
            Timer t = new Timer();
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal && f.Visible) { t.Stop(); a(f); return; }
            };
            t.Start();
        }

        /// <summary>
        /// Walks undo and redo over the history built by treModifiche, checking both the vertex in
        /// memory and the text written to p.filevr2.
        /// </summary>
        [Fact]
        public void storiaSessione()
        {
            string d = Comuni.NuovaCartella();
            Poligono p = pezzo(d, PEZZO);
            var st = new gestioneStoriaModifiche(Path.Combine(d, "tmp"), false);
            bckimage b = new bckimage();
            st.azzeracontatore(ref p, d);
            treModifiche(st, p);
            p.cntr[0].vertici[2].selected = true;
            // Undo reports false here, yet it still moves back one step, from 400 to 300, and
            // rewrites the vr2 file.
            Assert.False(st.undo(ref p, ref b, d, 0));
            Assert.Equal(300, p.cntr[0].vertici[1].p.X);
            Assert.Contains("v=300;0", File.ReadAllText(p.filevr2));
            // The selection set after the last step survives the undo.
            Assert.True(p.cntr[0].vertici[2].selected);
            Assert.True(st.redo(ref p, ref b, d));
            Assert.Contains("v=400;0", File.ReadAllText(p.filevr2));
            // A second redo finds nothing left past 400.
            Assert.False(st.redo(ref p, ref b, d));
            // a new step after undo takes the place of the undone ones
            st.undo(ref p, ref b, d, 0);
            st.undo(ref p, ref b, d, 0);
            // Two undos from 400 leave the piece at 200. The step at 500 recorded now drops 300
            // and 400, so redo has nothing to reach.
            p.cntr[0].vertici[1].p.X = 500;
            st.tempvr2(ref p);
            Assert.False(st.redo(ref p, ref b, d));
            // Undoing the 500 step and redoing it returns to 500, so the new step stands where the
            // old ones were.
            st.undo(ref p, ref b, d, 0);
            Assert.True(st.redo(ref p, ref b, d));
            Assert.Contains("v=500;0", File.ReadAllText(p.filevr2));
            // A blank name makes tempvr2 refuse the step and return false.
            p.nome = " ";
            Assert.False(st.tempvr2(ref p));
        }

        /// <summary>
        /// With true as the second argument, the steps are written to a .tm folder inside the
        /// folder given to azzeracontatore, one file per step: three here.
        /// </summary>
        [Fact]
        public void storiaGlobale()
        {
            string stile = Comuni.NuovaCartella();
            Poligono p = pezzo(stile, PEZZO);
            var st = new gestioneStoriaModifiche(Path.Combine(stile, "x"), true);
            bckimage b = new bckimage();
            st.azzeracontatore(ref p, stile);
            treModifiche(st, p);
            Assert.Equal(3, Directory.GetFiles(Path.Combine(stile, ".tm")).Length);
            st.undo(ref p, ref b, stile, 0);
            st.undo(ref p, ref b, stile, 0);
            // Two undos from 400 reach the first step, 200.
            Assert.Contains("v=200;0", File.ReadAllText(p.filevr2));
            Assert.True(st.redo(ref p, ref b, stile));
            Assert.True(st.redo(ref p, ref b, stile));
            Assert.Contains("v=400;0", File.ReadAllText(p.filevr2));
            Assert.False(st.redo(ref p, ref b, stile));
            st.undo(ref p, ref b, stile, 0);
            p.cntr[0].vertici[1].p.X = 500;
            st.tempvr2(ref p);
            // As in storiaSessione, a step recorded after an undo leaves nothing to redo.
            Assert.False(st.redo(ref p, ref b, stile));
        }

        /// <summary>
        /// Starts from a 2 by 2 image with a red pixel at 0,0; changeimage turns it into the local
        /// path used from here on. Three edits paint that pixel lime, blue and black, and each edit
        /// is recorded with tempBitmapEditor.
        /// </summary>
        [Fact]
        public void passiImmagine()
        {
            string d = Comuni.NuovaCartella();
            string orig = Path.Combine(d, "foto.png");
            using (Bitmap o = new Bitmap(2, 2)) { o.SetPixel(0, 0, Color.Red); o.Save(orig); }
            bckimage b = new bckimage();
            string locale = b.changeimage(d, orig);
            var st = new gestioneStoriaModifiche(Path.Combine(d, "t"), false);
            foreach (Color c in new[] { Color.Lime, Color.Blue, Color.Black })
            {
                // Each edit paints a new Bitmap copy rather than the one already handed to the
                // history.
                b.Bmp_pezzo = new Bitmap(b.Bmp_pezzo);
                b.Bmp_pezzo.SetPixel(0, 0, c);
                st.tempBitmapEditor(ref b, locale);
            }
            // The first undo goes from black to blue. The second returns the local path itself and
            // the original red, not lime.
            st.undoBitmapeditor(ref b, locale);
            Assert.Equal(Color.Blue.ToArgb(), b.Bmp_pezzo.GetPixel(0, 0).ToArgb());
            Assert.Equal(locale, st.undoBitmapeditor(ref b, locale));
            Assert.Equal(Color.Red.ToArgb(), b.Bmp_pezzo.GetPixel(0, 0).ToArgb());
            // steps 1 and 2 are kept, and undo goes back past them
            Assert.EndsWith("tmpEditorBit3", st.tempBitmapEditor(ref b, locale));
            Assert.Equal(locale, st.undoBitmapeditor(ref b, locale));
        }

        /// <summary>
        /// Runs through Comuni.SuThread. guida drives the size dialog: it ticks 42 and 44, picks
        /// index 1 in the combo box and accepts. The expected numbers below treat 42 as the base
        /// size.
        /// </summary>
        [Fact]
        public void documentlistInCm() => Comuni.SuThread(() =>
        {
            string d = Comuni.NuovaCartella(), csv = Path.Combine(d, "doc.csv");
            szsForm sf = new szsForm(new List<string> { "40", "42", "44" });
            guida(f =>
            {
                CheckedListBox l = f.Controls.OfType<CheckedListBox>().First();
                l.SetItemChecked(1, true);
                l.SetItemChecked(2, true);
                f.Controls.OfType<ComboBox>().First().SelectedIndex = 1;
                ((Button)f.AcceptButton).PerformClick();
            });
            sf.ShowDialog();
            toCsv.documentlist(new List<Poligono> { pezzo(d, PEZZO) }, csv, sf,
                parametri(d, "<unitamisura>cm</unitamisura><passosviluppo>2</passosviluppo>"), false);
            // Row 2 is the piece's row, and fields 0 and 7 are checked together as one string.
            string[] r = File.ReadAllLines(csv), c = r[2].Split(';');
            Assert.Contains("Lunghezza( cm)", r[0]);
            // With passosviluppo 2, size 44 grows 2 mm on every side, to 104 by 54 against the
            // base 100 by 50. Fields 4 to 6 are then 20.4 cm of summed width (100 + 104 mm) and
            // 5.4 cm of height. The third is 100 times the 10600 mm² total area over the 204 by 54
            // rectangle.
            Assert.Equal("Manica Taglie 42 44;2;", c[0] + ";" + c[7] + ";");
            // 42 (base): 100x50 mm, 44: 104x54
            Assert.Equal(new[] { 20.4, 5.4, Math.Round(100 * 10600 / (204.0 * 54), 6) }, c.Skip(4).Take(3).Select(v => Math.Round(double.Parse(v), 6)));
        });

        /// <summary>
        /// Exports every outline in inches with one decimal. At scale 0.5 each straight measure is
        /// 50 mm, about 1.97 in, printed as 2. The two-segment one is 100 mm, 3.94 in, printed as
        /// 3.9. The 600 perimeter is 300 mm, 11.81 in, printed as 11.8.
        /// </summary>
        [Fact]
        public void elementlistInPollici()
        {
            string d = Comuni.NuovaCartella(), csv = Path.Combine(d, "el.csv");
            // Outline 5 is a line with a single vertex. Exactly five rows follow the header and
            // they end with outline 0, so it gets no row.
            toCsv.elementlist(new List<Poligono> { pezzo(d, PEZZO + MISURE + "contorno=5\ntipo=linea\nv=0;0\n") }, csv, null,
                parametri(d, "<unitamisura>inch</unitamisura><decimalimisura>1</decimalimisura>"), false);
            string[] r = File.ReadAllLines(csv);
            Assert.Matches("^Manica;;.+;1;$", r[2]);
            // Rows run from outline 4 down to 0, and the fifth field of each is the outline
            // number.
            Assert.Equal(new[] { ";testo;Taglia 42;;4; 0;", ";Misura Sezione;3.9 in;;3; 0;", ";Misura orizzontale;2 in;;2; 0;",
                ";Misura verticale;2 in;;1; 0;", ";contornoPrincipale1;Perimetro=11.8 in;;0; 0;" }, r.Skip(3));
        }

        [Fact]
        public void sommaAreeBlock()
        {
            Poligono p = pezzo(Comuni.NuovaCartella(), PEZZO + MISURE);
            RectangleF rt = default;
            List<Tuple<string, double, string>> lt = null;
            // lt is rebuilt on each call. Here it reads 110 by 50 against the 100 mm piece, then
            // 1, then 5000 (the 100 by 50 mm area) and 300 (its perimeter). Next come 5000 and
            // 5500, the 110 by 50 rectangle, and last 100 × 5000 / 5500.
            p.getSommaAreeBlock(true, true, true, ref rt, ref lt, new List<int>(), false, 10, 2, 0, false);
            Assert.Equal(new double[] { 110, 50, 1, 5000, 300, 5000, 5500, 100 * 5000 / 5500.0 }, lt.Select(t => t.Item2));
            // labels widen it, giraimmagine swaps the sides
            p.getSommaAreeBlock(true, true, true, ref rt, ref lt, new List<int>(), true, 0, 0, 0, true);
            // The text outline at 150 mm raises the height to 150, and the swap turns 100 by 150
            // into 150 by 100.
            Assert.Equal(new double[] { 150, 100 }, lt.Take(2).Select(t => t.Item2));
            // sizes 0, 2 on base 1, step 2: outlines 2 mm in, 2 mm out
            Assert.Equal(10000, p.getSommaAreeBlock(true, true, true, ref rt, ref lt, new List<int> { 0, 2 }, false, 0, 2, 1, false));
            // Size 0 is 96 wide and size 2 is 104 wide, so the widths add to 200. The height is
            // the larger 54, and the third value is 2.
            Assert.Equal(new double[] { 200, 54, 2 }, lt.Take(3).Select(t => t.Item2));
        }

        /// <summary>
        /// A fractional scale and vertex show whether the comma survives a save and reload. The
        /// selection flag, the name, the size and the text of outline 4 must also come back
        /// unchanged.
        /// </summary>
        [Fact]
        public void vr2ConLaVirgola()
        {
            Poligono p = pezzo(Comuni.NuovaCartella(), PEZZO + MISURE);
            p.fattorescala = 0.25;
            p.cntr[0].vertici[1] = new vertice { p = new PointF(1.5f, 2.75f), selected = true };
            p.savep(p.filevr2, ",");
            Poligono q = new Poligono();
            q.load(p.filevr2, true, new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." });
            Assert.Equal(0.25, q.fattorescala);
            Assert.Equal(new PointF(1.5f, 2.75f), q.cntr[0].vertici[1].p);
            Assert.True(q.cntr[0].vertici[1].selected);
            Assert.Equal(new[] { "Manica", "42", "Taglia 42" }, new[] { q.nome, q.taglia, q.cntr[4].str });
        }
    }
}
