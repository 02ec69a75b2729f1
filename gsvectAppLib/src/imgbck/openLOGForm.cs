using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace imgbck
{
    /// <summary>Elenca le istantanee dei pezzi (tmp&lt;globalid&gt;-&lt;passo&gt;) di una cartella, dalla più vecchia, ognuna con l'ora in cui è stata scritta;
    /// con OK _resultString è "percorso|ultima modifica".
    /// Le copie delle immagini (bck…) e i passi delle immagini (tmpEditorBit…) non sono pezzi e non si elencano.</summary>
    public class openLOGForm : Form
    {
        public string _resultString = "|";
        ListBox lista = new ListBox();
        string[] files;

        public openLOGForm(string directory, paramM.param parametri)
        {
            Text = "Apri log";
            files = Directory.Exists(directory) ? Directory.GetFiles(Path.GetFullPath(directory), "tmp*-*").OrderBy(File.GetLastWriteTime).ToArray() : new string[0];
            lista.Items.AddRange(files.Select(f => File.GetLastWriteTime(f) + "  " + Path.GetFileName(f)).ToArray());
            lista.SetBounds(8, 8, 300, 200);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(152, 216, 75, 25);
            ok.Click += (s, e) =>
            {
                if (lista.SelectedIndex >= 0)
                    _resultString = files[lista.SelectedIndex] + "|" + File.GetLastWriteTime(files[lista.SelectedIndex]);
            };
            Button annulla = new Button { Text = "Annulla", DialogResult = DialogResult.Cancel };
            annulla.SetBounds(233, 216, 75, 25);
            lista.DoubleClick += (s, e) => ok.PerformClick();
            Controls.AddRange(new Control[] { lista, ok, annulla });
            AcceptButton = ok;
            CancelButton = annulla;
            ClientSize = new System.Drawing.Size(316, 249);
        }
    }
}
