using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using imgbck;

namespace piece
{
    /// <summary>
    /// Un pezzo (o un piazzamento di pezzi): contorni raggruppati in blocchi, la foto da cui è
    /// digitalizzato e i nomi della catena di modifiche. Si salva nel file di testo .vr2:
    /// una riga chiave=valore, poi per ogni contorno "contorno=_id", BLOCK, tipo, chiuso (1/0), str
    /// e una riga "v=x;y;selezionato(1/0)" per vertice.
    /// </summary>
    public class Poligono
    {
        public string nome = "";
        public string taglia = "";
        public string globalid = "";
        /// <summary>Il file .vr2 del pezzo (non scritto nel file).</summary>
        public string filevr2 = "";
        /// <summary>La foto del pezzo, nella cartella del modello.</summary>
        public string linkedIMG = "";
        public int CameraID;
        /// <summary>mm per unità dei punti.</summary>
        public double fattorescala = 1;
        public string prevfiletimeMachine = "";
        public string currentfiletimeMachine = "";
        public string nextfiletimeMachine = "";
        public Contorno[] cntr = new Contorno[0];
        /// <summary>Per blocco: la foto ritagliata sul suo contorno principale.</summary>
        public Dictionary<int, Bitmap> immaginiBlocchi = new Dictionary<int, Bitmap>();
        /// <summary>Per blocco: il baricentro del contorno principale rispetto all'angolo della sua immagine.</summary>
        public Dictionary<int, PointF> centriBlocchi = new Dictionary<int, PointF>();

        public void savep(string path, string separatoredecimale)
        {
            NumberFormatInfo f = new NumberFormatInfo();
            f.NumberDecimalSeparator = separatoredecimale;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("nome=" + nome);
            sb.AppendLine("taglia=" + taglia);
            sb.AppendLine("globalid=" + globalid);
            sb.AppendLine("linkedIMG=" + linkedIMG);
            sb.AppendLine("CameraID=" + CameraID);
            sb.AppendLine("fattorescala=" + fattorescala.ToString("R", f));
            sb.AppendLine("prevfiletimeMachine=" + prevfiletimeMachine);
            sb.AppendLine("currentfiletimeMachine=" + currentfiletimeMachine);
            sb.AppendLine("nextfiletimeMachine=" + nextfiletimeMachine);
            foreach (Contorno c in cntr)
            {
                sb.AppendLine("contorno=" + c._id);
                sb.AppendLine("BLOCK=" + c.BLOCK);
                sb.AppendLine("tipo=" + c.Tipopoligono);
                sb.AppendLine("chiuso=" + (c.chiuso ? "1" : "0"));
                sb.AppendLine("str=" + c.str);
                foreach (vertice v in c.vertici)
                    sb.AppendLine("v=" + v.p.X.ToString("R", f) + ";" + v.p.Y.ToString("R", f) + ";" + (v.selected ? "1" : "0"));
            }
            File.WriteAllText(path, sb.ToString());
        }

        /// <summary>Legge un .vr2; impostafilevr2 fa di path il file del pezzo.</summary>
        public void load(string path, bool impostafilevr2, NumberFormatInfo nfi)
        {
            List<Contorno> l = new List<Contorno>();
            Contorno c = null;
            foreach (string riga in File.ReadAllLines(path))
            {
                int i = riga.IndexOf('=');
                if (i < 0) continue;
                string v = riga.Substring(i + 1);
                switch (riga.Substring(0, i).Trim())
                {
                    case "nome": nome = v; break;
                    case "taglia": taglia = v; break;
                    case "globalid": globalid = v; break;
                    case "linkedIMG": linkedIMG = v; break;
                    case "CameraID": CameraID = int.Parse(v); break;
                    case "fattorescala": fattorescala = double.Parse(v, nfi); break;
                    case "prevfiletimeMachine": prevfiletimeMachine = v; break;
                    case "currentfiletimeMachine": currentfiletimeMachine = v; break;
                    case "nextfiletimeMachine": nextfiletimeMachine = v; break;
                    case "contorno": c = new Contorno(); c._id = int.Parse(v); l.Add(c); break;
                    case "BLOCK": c.BLOCK = int.Parse(v); break;
                    case "tipo": c.Tipopoligono = (Contorno.tipocontorno)Enum.Parse(typeof(Contorno.tipocontorno), v.Trim()); break;
                    case "chiuso": c.chiuso = v.Trim() == "1"; break;
                    case "str": c.str = v; break;
                    case "v":
                        string[] s = v.Split(';');
                        vertice vt = new vertice();
                        vt.p = new PointF(float.Parse(s[0], nfi), float.Parse(s[1], nfi));
                        vt.selected = s.Length > 2 && s[2].Trim() == "1";
                        Array.Resize(ref c.vertici, c.vertici.Length + 1);
                        c.vertici[c.vertici.Length - 1] = vt;
                        break;
                }
            }
            cntr = l.ToArray();
            if (impostafilevr2)
                filevr2 = path;
        }

        /// <summary>Indice in cntr del primo contorno principale, -1 se non c'è.</summary>
        public int getMainContornoID()
        {
            return Array.FindIndex(cntr, c => c.Tipopoligono == Contorno.tipocontorno.Contornoprincipale);
        }

        /// <summary>Per indice di contorno, gli indici dei vertici selezionati.</summary>
        public Dictionary<int, List<int>> getSelectedIndexPoints()
        {
            Dictionary<int, List<int>> d = new Dictionary<int, List<int>>();
            for (int i = 0; i < cntr.Length; i++)
                for (int j = 0; j < cntr[i].vertici.Length; j++)
                    if (cntr[i].vertici[j].selected)
                    {
                        if (!d.ContainsKey(i)) d[i] = new List<int>();
                        d[i].Add(j);
                    }
            return d;
        }

        public void setSelectedIndexPoints(Dictionary<int, List<int>> d)
        {
            for (int i = 0; i < cntr.Length; i++)
                for (int j = 0; j < cntr[i].vertici.Length; j++)
                    cntr[i].vertici[j].selected = d.ContainsKey(i) && d[i].Contains(j);
        }

        /// <summary>
        /// Ritaglia la foto del pezzo (linkedIMG nella cartella del modello, letta da una copia in
        /// pathtemp) su ogni contorno principale: i pixel fuori dal contorno prendono alpha
        /// trasparenza (0-255).
        /// </summary>
        public void setListImageBlockInside(string stylepath, int trasparenza, string pathtemp)
        {
            immaginiBlocchi.Clear();
            string f = Path.Combine(stylepath, linkedIMG);
            if (linkedIMG == "" || !File.Exists(f)) return;
            bckimage b = new bckimage();
            b.changeimage(pathtemp, f);
            foreach (Contorno c in cntr)
            {
                if (c.Tipopoligono != Contorno.tipocontorno.Contornoprincipale || c.vertici.Length < 3) continue;
                Rectangle r = Rectangle.Truncate(limiti(c, 1));
                Bitmap bb = new Bitmap(r.Width + 1, r.Height + 1, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bb))
                using (GraphicsPath gp = new GraphicsPath())
                {
                    g.Clear(Color.FromArgb(trasparenza, Color.White));
                    gp.AddPolygon(c.vertici.Select(v => new PointF(v.p.X - r.X, v.p.Y - r.Y)).ToArray());
                    g.SetClip(gp);
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.DrawImage(b.Bmp_pezzo, new Rectangle(0, 0, bb.Width, bb.Height), new Rectangle(r.X, r.Y, bb.Width, bb.Height), GraphicsUnit.Pixel);
                }
                immaginiBlocchi[c.BLOCK] = bb;
            }
            b.Bmp_pezzo.Dispose();
        }

        public void setRelativeCenterblock()
        {
            centriBlocchi.Clear();
            foreach (Contorno c in cntr)
            {
                PointF g;
                if (c.Tipopoligono != Contorno.tipocontorno.Contornoprincipale || area(c, out g) == 0) continue;
                RectangleF r = limiti(c, 1);
                centriBlocchi[c.BLOCK] = new PointF(g.X - (int)r.X, g.Y - (int)r.Y);
            }
        }

        /// <summary>
        /// Somma delle aree dei blocchi (contorni principali) in ogni taglia scelta (senza taglie,
        /// la sola taglia base): nella taglia t i contorni si spostano in fuori di
        /// d = (t - IdbasicSize) * passoSviluppo, quindi l'area cresce di perimetro * d e il
        /// rettangolo di 2d per lato; le taglie stanno una dopo l'altra lungo la lunghezza.
        /// lt riceve: [0] lunghezza (somma dei lati x del rettangolo, y con giraimmagine, più
        /// vsquadratura), [1] altezza del materiale, [2] numero di blocchi per taglie, [3] area e
        /// [4] perimetro dei blocchi in taglia base, [5] area in tutte le taglie, [6] area del
        /// materiale, [7] efficienza (%).
        /// scalato: in mm (per fattorescala) invece che in unità dei punti; solochiusi: contano solo
        /// i contorni chiusi; aggiornarect: rt diventa il rettangolo dei blocchi (con i testi se
        /// includiareastampa), altrimenti si usa rt dato.
        /// </summary>
        public double getSommaAreeBlock(bool scalato, bool solochiusi, bool aggiornarect, ref RectangleF rt, ref List<Tuple<string, double, string>> lt,
            List<int> taglie, bool giraimmagine, double vsquadratura, double passoSviluppo, int IdbasicSize, bool includiareastampa)
        {
            double k = scalato ? fattorescala : 1;
            string u = scalato ? "mm" : "pt";
            double area0 = 0, per0 = 0;
            int nblocchi = 0;
            bool primo = true;
            RectangleF r = RectangleF.Empty;
            foreach (Contorno c in cntr)
            {
                PointF g;
                bool blocco = c.Tipopoligono == Contorno.tipocontorno.Contornoprincipale && (c.chiuso || !solochiusi);
                if (blocco)
                {
                    area0 += Math.Abs(area(c, out g)) * k * k;
                    per0 += c.perimetro(k);
                    nblocchi++;
                }
                if (c.vertici.Length > 0 && (blocco || (includiareastampa && c.Tipopoligono == Contorno.tipocontorno.testo)))
                {
                    r = primo ? limiti(c, k) : RectangleF.Union(r, limiti(c, k));
                    primo = false;
                }
            }
            if (aggiornarect)
                rt = r;
            List<int> tt = taglie.Count > 0 ? taglie : new List<int> { IdbasicSize };
            double somma = 0, lung = vsquadratura, alt = 0;
            foreach (int t in tt)
            {
                double d = (t - IdbasicSize) * passoSviluppo;
                somma += Math.Max(0, area0 + per0 * d);
                lung += (giraimmagine ? rt.Height : rt.Width) + 2 * d;
                alt = Math.Max(alt, (giraimmagine ? rt.Width : rt.Height) + 2 * d);
            }
            lt = new List<Tuple<string, double, string>>
            {
                Tuple.Create("Lunghezza", lung, u),
                Tuple.Create("Altezza del materiale", alt, u),
                Tuple.Create("Numero blocchi", (double)(nblocchi * tt.Count), ""),
                Tuple.Create("Area blocchi taglia base", area0, u + "²"),
                Tuple.Create("Perimetro blocchi taglia base", per0, u),
                Tuple.Create("Area blocchi", somma, u + "²"),
                Tuple.Create("Area materiale", lung * alt, u + "²"),
                Tuple.Create("Efficenza", lung * alt > 0 ? 100 * somma / (lung * alt) : 0, "%")
            };
            return somma;
        }

        /// <summary>Area con segno (formula di Gauss) e baricentro del contorno.</summary>
        static double area(Contorno c, out PointF g)
        {
            double a = 0, gx = 0, gy = 0;
            for (int i = 0; i < c.vertici.Length; i++)
            {
                PointF p = c.vertici[i].p, q = c.vertici[(i + 1) % c.vertici.Length].p;
                double x = (double)p.X * q.Y - (double)q.X * p.Y;
                a += x;
                gx += (p.X + q.X) * x;
                gy += (p.Y + q.Y) * x;
            }
            g = a == 0 ? PointF.Empty : new PointF((float)(gx / (3 * a)), (float)(gy / (3 * a)));
            return a / 2;
        }

        static RectangleF limiti(Contorno c, double k)
        {
            float x0 = c.vertici.Min(v => v.p.X), y0 = c.vertici.Min(v => v.p.Y);
            float x1 = c.vertici.Max(v => v.p.X), y1 = c.vertici.Max(v => v.p.Y);
            return new RectangleF((float)(x0 * k), (float)(y0 * k), (float)((x1 - x0) * k), (float)((y1 - y0) * k));
        }
    }
}
