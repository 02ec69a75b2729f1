/*
 * Shows a dialog where the user ticks sizes to show and picks a base size from the same list.
 * After it closes, the caller reads the ticked indices, the base index and size names by index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace piece
{
    /// <summary>Sceglie le taglie da mostrare e la taglia base.</summary>
    public class szsForm : Form
    {
        /// <summary>
        /// Both controls are filled from this list in the same order, so their indices map straight
        /// to names here.
        /// </summary>
        List<string> _taglie;
        CheckedListBox lista = new CheckedListBox();
        ComboBox tagliabase = new ComboBox();

        public szsForm(List<string> taglie)
        {
            _taglie = taglie;
            Text = "Taglie";
            lista.CheckOnClick = true;
            lista.Items.AddRange(taglie.ToArray());
            lista.SetBounds(8, 8, 200, 160);
            Label l = new Label { Text = "Taglia base" };
            l.SetBounds(8, 178, 70, 20);
            tagliabase.DropDownStyle = ComboBoxStyle.DropDownList;
            tagliabase.Items.AddRange(taglie.ToArray());
            // With an empty list nothing is selected, and IdbasicSize stays -1.
            if (taglie.Count > 0) tagliabase.SelectedIndex = 0;
            tagliabase.SetBounds(80, 175, 128, 21);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(52, 206, 75, 25);
            Button annulla = new Button { Text = "Annulla", DialogResult = DialogResult.Cancel };
            annulla.SetBounds(133, 206, 75, 25);
            Controls.AddRange(new Control[] { lista, l, tagliabase, ok, annulla });
            AcceptButton = ok;
            CancelButton = annulla;
            ClientSize = new System.Drawing.Size(216, 239);
        }

        /// <summary>Gli indici delle taglie spuntate.</summary>
        public List<int> selectedIdSizeToShow()
        {
            // Empty when nothing is ticked.
            return lista.CheckedIndices.Cast<int>().ToList();
        }

        public int IdbasicSize
        {
            get { return tagliabase.SelectedIndex; }
        }

        public string getNometaglia(int id)
        {
            // An id outside the list, such as -1, throws.
            return _taglie[id];
        }
    }
}
