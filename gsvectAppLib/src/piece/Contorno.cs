using System.Drawing;

namespace piece
{
    /// <summary>Un vertice di un contorno.</summary>
    public class vertice
    {
        public PointF p;
        public bool selected;
    }

    /// <summary>
    /// Un contorno di un pezzo: il contorno principale di un blocco, una misura, un testo o una linea;
    /// i punti sono in unità dell'immagine (fattorescala del pezzo li porta in mm).
    /// </summary>
    public class Contorno
    {
        public enum tipocontorno { Contornoprincipale, misura, testo, linea }

        public vertice[] vertici = new vertice[0];
        public bool chiuso;
        public tipocontorno Tipopoligono = tipocontorno.Contornoprincipale;
        public int _id;
        public int BLOCK;
        public string str = "";

        /// <summary>Lunghezza del contorno (con il lato di chiusura se chiuso) per scala.</summary>
        public double perimetro(double scala)
        {
            double p = 0;
            for (int i = 0; i < vertici.Length - 1; i++)
                p += geo.distanza(vertici[i].p, vertici[i + 1].p);
            if (chiuso && vertici.Length > 1)
                p += geo.distanza(vertici[vertici.Length - 1].p, vertici[0].p);
            return p * scala;
        }
    }
}
