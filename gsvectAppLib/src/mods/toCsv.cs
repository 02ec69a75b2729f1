/*
 * Exports a list of Poligono items to semicolon-separated text files in two layouts. documentlist
 * writes one summary row per polygon, using values from the list that getSommaAreeBlock fills.
 * elementlist writes a row per polygon, followed by one row for each of its contours that is a
 * main outline, a measure or a text. Both methods convert millimetre values to the unit chosen in
 * the parameters with the same factor table, write through a StreamWriter opened on the given
 * path, and close it at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using piece;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
namespace mods
{
    public static class toCsv
    {
        /// <summary>
        /// Only the length and height values are multiplied by the unit factor; the values under
        /// the efficiency and variant-count headings are written as returned.
        /// </summary>
        public static void documentlist(List<Poligono> pols, string sfidFileName, szsForm sizesform, paramM.param parametri, bool includiareastampa)
        {
            string unitametriasymbol = " mm";
            double ufactor = 1;
            // A unit outside these three keeps the initial defaults, so values stay in millimetres
            // with the " mm" symbol.
            switch (parametri.unitaMisura)
            {
                case paramM.param.measurementunits.mm:
                    unitametriasymbol = " mm";
                    ufactor = 1;
                    break;
                case paramM.param.measurementunits.cm:
                    unitametriasymbol = " cm";
                    ufactor = 0.10;
                    break;
                case paramM.param.measurementunits.inch:
                    unitametriasymbol = " in";
                    // This factor is 1/25.4, so a 254 mm length is written as 10.
                    ufactor = 0.03937007874015748;
                    break;
                default:
                    break;
            }
            StreamWriter l = new StreamWriter(sfidFileName);
            // The symbol keeps its leading space, so the header reads "Lunghezza( mm)".
            l.WriteLine("Nome piazzamento;Tipo tessuto;Data di modifica;Stato;Lunghezza(" +
                 unitametriasymbol + ");Altezza del materiale(" + unitametriasymbol + ");Efficenza;Numero totale di varianti;Pezzi piazzati;");
            l.WriteLine(";;;;;;;;;");//placeholder
            List<int> si = new List<int>();
            int IdbasicSize = 0;
        
            foreach (Poligono pol in pols)
            {
                RectangleF rt = RectangleF.Empty;
              
                List<Tuple<string, double, string>>  lt=new List<Tuple<string, double, string>>();
                string tseq = "Taglie " + pol.taglia;
                // With a sizes form, the label lists the form's selected size names instead of
                // pol.taglia, and si and IdbasicSize carry that selection into the area call.
                // Without a form, the call gets an empty list and base size 0.
                if (sizesform != null)
                {
                    si = sizesform.selectedIdSizeToShow();
                    IdbasicSize = sizesform.IdbasicSize;
                    tseq = "Taglie ";
                    foreach (int S in si)
                        tseq += sizesform.getNometaglia(S) + " ";
                }
                pol.getSommaAreeBlock(true, true, true, ref rt, ref lt, si, parametri.giraimmagine, parametri.vsquadratura, parametri.passoSviluppo, IdbasicSize, includiareastampa);
                // After the name come four empty fields, then lt[0] under Lunghezza, lt[1] under
                // Altezza, lt[7] under Efficenza and lt[2] under the variant count. Numbers use
                // the current culture's formatting, with no comma replacement.
                string lastline = pol.nome + " " + tseq.Trim() + ";;;;" + (lt[0].Item2 * ufactor).ToString() + ";" + (lt[1].Item2 * ufactor).ToString() + ";" + lt[7].Item2 + ";" + lt[2].Item2 + ";";
                l.WriteLine(lastline);
            }

            l.Close();
        }

        /// <summary>
        /// Writes a row per polygon with its overall size, then one detail row per exported
        /// contour. Si stays empty and the base size stays 0 for every area call here.
        /// </summary>
        public static void elementlist(List<Poligono> pols, string sfidFileName, szsForm sizesform, paramM.param parametri, bool includiareastampa)
        {

            StreamWriter l = new StreamWriter(sfidFileName);
            l.WriteLine("Nome documento;tipo;valore;Numero Blocchi;internalid;block id;");
            List<int> si = new List<int>();
            int IdbasicSize = 0;
            string unitametriasymbol = " mm";
            double ufactor = 1;
            switch (parametri.unitaMisura)
            {
                case paramM.param.measurementunits.mm:
                    ufactor = 1;
                    unitametriasymbol = " mm";
                    break;
                case paramM.param.measurementunits.cm:
                    ufactor = 0.10;
                    unitametriasymbol = " cm";
                    break;
                case paramM.param.measurementunits.inch:
                    ufactor = 0.03937007874015748;
                    unitametriasymbol = " in";
                    break;
            }
            foreach (Poligono pol in pols)
            {
                l.WriteLine(";;;;;");//placeholder
                RectangleF rt = RectangleF.Empty;
                string measure = "";

                List<Tuple<string, double, string>> lt = new List<Tuple<string, double, string>>();
                string lastline = pol.nome + ";;;;;;";

                // Only a polygon whose main contour is found gets its size and block count;
                // otherwise the row keeps just the name followed by empty fields.
                if (pol.getMainContornoID() != -1)
                {
                    pol.getSommaAreeBlock(true, true, true, ref rt, ref lt, si, parametri.giraimmagine, parametri.vsquadratura, parametri.passoSviluppo, IdbasicSize, includiareastampa);
                    // Commas are turned into dots so the decimal separator is the same whatever
                    // the culture.
                    measure = (lt[0].Item2 * ufactor).ToString().Replace(",", ".") + " " + unitametriasymbol + " x" + (lt[1].Item2 * ufactor).ToString().Replace(",", ".") + unitametriasymbol;
                    lastline = pol.nome + ";;" + measure + ";" + lt[2].Item2 + ";";
                }
                l.WriteLine(lastline);
                Contorno item;
                // Contours are visited from the last index to the first, so rows appear in reverse
                // array order.
                for (int i = pol.cntr.Length - 1; i >= 0; i--)
                {
                    item = pol.cntr[i];
                    double perimetroLineare = 0;
                    
                    // Sums the lengths of consecutive segments. A closed contour adds the segment
                    // from the last vertex back to the first: a closed square
                    // (0,0),(10,0),(10,10),(0,10) gives 30 + 10 = 40.
                    for (int a = 0; a < item.vertici.Length - 1; a++)
                    {
                        
                        perimetroLineare += geo.distanza(item.vertici[a].p, item.vertici[a + 1].p);
                    }
                    if (item.chiuso)
                    {
                        perimetroLineare += geo.distanza(item.vertici[item.vertici.Length - 1].p, item.vertici[0].p);
                    }
                    // The length is scaled from drawing units by fattorescala, then by the unit
                    // factor, and rounded to decimaliMisura places.
                    string valore = Math.Round(perimetroLineare * pol.fattorescala*ufactor, parametri.decimaliMisura).ToString()+ unitametriasymbol;
                    switch (item.Tipopoligono)
                    {
                        case Contorno.tipocontorno.Contornoprincipale:
                            valore= "Perimetro=" + valore;
                            lastline = ";contornoPrincipale1;" + valore.Replace(",", ".") + ";;" + item._id.ToString() + "; " + item.BLOCK + ";";
                            break;
                        case Contorno.tipocontorno.misura:
                            string tipo = "misura";
                            // A measure with more than two vertices is a section. Otherwise it is
                            // classed by comparing the first and last points, with the differences
                            // truncated to int and a tie counted as horizontal: (0,0) to (3,10)
                            // gives 3 < 10, so vertical.
                            if(item.vertici.Length>2)
                            { tipo = "Misura Sezione"; }
                            else
                            {
                                int difx = (int)Math.Abs(item.vertici[0].p.X-item.vertici[item.vertici.Length-1].p.X);
                                int dify = (int)Math.Abs(item.vertici[0].p.Y - item.vertici[item.vertici.Length - 1].p.Y);
                                  if(difx < dify)
                                {  tipo = "Misura verticale"; }
                                else
                                {  tipo = "Misura orizzontale"; }
                            }
                            
                            lastline = ";" + tipo + ";" + valore.Replace(",", ".") + ";;" + item._id.ToString() + "; " + item.BLOCK + ";";
                            break;
                        case Contorno.tipocontorno.testo:
                            // The text value is written as stored, without the comma-to-dot
                            // replacement used for numbers.
                            lastline = ";testo;" + item.str + ";;" + item._id.ToString() + "; " + item.BLOCK + ";";
                            break;                        
                        // Other outline types write no line.
                        default:
                            continue;
                    }
                    l.WriteLine(lastline);
                }
                
            }

            l.Close();
        }
    }
}
