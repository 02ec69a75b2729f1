using System;
using System.Drawing;
using System.IO;

namespace imgbck
{
    /// <summary>L'immagine del pezzo in lavorazione.</summary>
    public class bckimage
    {
        public Bitmap Bmp_pezzo;

        /// <summary>
        /// Carica una copia locale di imagefile fatta in pathtemp, così l'originale non resta aperto;
        /// restituisce il percorso della copia. La si legge da un FileStream, perché Mono
        /// non mappa le barre rovesciate nei percorsi che GDI+ apre da sé.
        /// </summary>
        public string changeimage(string pathtemp, string imagefile)
        {
            string locale = Path.Combine(pathtemp, "bck" + Guid.NewGuid().ToString("N") + Path.GetExtension(imagefile));
            File.Copy(imagefile, locale);
            Bmp_pezzo = new Bitmap(new FileStream(locale, FileMode.Open, FileAccess.Read));
            return locale;
        }
    }
}
