/*
 * Holds program settings as public fields with defaults, then overwrites each one found in the
 * given file by taking the text between its lowercase open and close tags. A missing file or tag
 * leaves the default in place. A value the parser rejects throws and leaves the remaining tags
 * unread.
 */
using System;
using System.Globalization;
using System.IO;

namespace paramM
{
    /// <summary>
    /// The program's settings, read from its param file as &lt;tag&gt;value&lt;/tag&gt;; a missing
    /// file or tag keeps the default.
    /// </summary>
    public class param
    {
        public enum measurementunits { mm, cm, inch }

        public measurementunits unitaMisura = measurementunits.mm;
        public int decimaliMisura = 2;
        public bool giraimmagine = false;
        public double vsquadratura = 0;
        public double passoSviluppo = 0;
        public bool storiaglobale = false;
        /// <summary>
        /// Resolved from the working folder when the object is built, not when the folder is later
        /// used.
        /// </summary>
        public string cartellastoria = Path.Combine(Directory.GetCurrentDirectory(), "storia");
        public int telecamereScanner = 1;
        /// <summary>Il file della griglia di ogni telecamera dello scanner; ##### è il suo numero.</summary>
        public string fileGrigliaScanner = "griglia#####.txt";
        public byte modoFuoco = 0;
        public int compressioneImg = 0;

        public param(string fileparam)
        {
            if (!File.Exists(fileparam)) return;
            string testo = File.ReadAllText(fileparam);
            string v;
            // Names are matched ignoring case, so MM or Inch also load.
            if ((v = leggi(testo, "unitamisura")) != null) unitaMisura = (measurementunits)Enum.Parse(typeof(measurementunits), v, true);
            if ((v = leggi(testo, "decimalimisura")) != null) decimaliMisura = int.Parse(v);
            if ((v = leggi(testo, "giraimmagine")) != null) giraimmagine = bool.Parse(v);
            // Decimals use the invariant culture, so the file needs a dot; integers parse with the
            // current culture.
            if ((v = leggi(testo, "vsquadratura")) != null) vsquadratura = double.Parse(v, CultureInfo.InvariantCulture);
            if ((v = leggi(testo, "passosviluppo")) != null) passoSviluppo = double.Parse(v, CultureInfo.InvariantCulture);
            if ((v = leggi(testo, "storiaglobale")) != null) storiaglobale = bool.Parse(v);
            if ((v = leggi(testo, "cartellastoria")) != null) cartellastoria = v;
            if ((v = leggi(testo, "telecamerescanner")) != null) telecamereScanner = int.Parse(v);
            if ((v = leggi(testo, "filegrigliascanner")) != null) fileGrigliaScanner = v;
            if ((v = leggi(testo, "modofuoco")) != null) modoFuoco = byte.Parse(v);
            if ((v = leggi(testo, "compressioneimg")) != null) compressioneImg = int.Parse(v);
        }

        static string leggi(string testo, string tag)
        {
            // Uses the first open tag and the first close tag, and trims the value. In
            // "<modofuoco>3</modofuoco>", istart moves from 0 to 0+9+2=11, past "<" and ">", and
            // iend is 12, giving "3".
            int istart = testo.IndexOf("<" + tag + ">");
            int iend = testo.IndexOf("</" + tag + ">");
            if (istart == -1 || iend == -1) return null;
            istart += tag.Length + 2;
            return testo.Substring(istart, iend - istart).Trim();
        }

        /// <summary>The full path of a settings file in the working folder; idprogramma names the
        /// program that asks (1 is Arc).</summary>
        public static string fileparametrigestione(int idprogramma, string nomefile)
        {
            // Joins the current working directory, read at call time, with nomefile.
            return Path.Combine(Directory.GetCurrentDirectory(), nomefile);
        }
    }
}
