/*
 * Builds a calibration window around an OpticalScanner. Picking a camera reads its five values
 * through getParam. Both buttons first push the box values back through setParam. One then runs
 * the capture-to-merge calls and shows the result; the other saves the selected camera's
 * parameters.
 */
using System.Drawing;
using System.Windows.Forms;

namespace largformsca
{
    /// <summary>
    /// The scanner's calibration window: choose a camera (or all of them), edit its five values as
    /// they are written in its param file, load the frames, merge them and show _immagineUnita, save.
    /// Closing it only hides it, so the scanner can show it again.
    /// </summary>
    public class calibrationScanCamform : Form
    {
        OpticalScanner osca;
        /// <summary>
        /// Parameter names in the order of the valori boxes; each index pairs a label, a box and
        /// the name passed to getParam and setParam.
        /// </summary>
        static string[] nomi = { "cutarea", "cutareafinale", "pointtopaste", "fattorescala", "rotatione" };
        TextBox[] valori = new TextBox[nomi.Length];
        /// <summary>
        /// Entries 0 to NumberofCamera-1 are single cameras and the last entry means all of them,
        /// so an index equal to NumberofCamera selects all.
        /// </summary>
        ComboBox cbCamera = new ComboBox();
        PictureBox pb = new PictureBox();

        public calibrationScanCamform()
        {
            Text = "Calibrazione scanner";
            ClientSize = new Size(900, 600);
            Controls.Add(new Label { Text = "Telecamera", Location = new Point(10, 13), AutoSize = true });
            cbCamera.DropDownStyle = ComboBoxStyle.DropDownList;
            cbCamera.Bounds = new Rectangle(100, 10, 180, 24);
            Controls.Add(cbCamera);
            for (int i = 0; i < nomi.Length; i++)
            {
                Controls.Add(new Label { Text = nomi[i], Location = new Point(10, 48 + 30 * i), AutoSize = true });
                valori[i] = new TextBox { Bounds = new Rectangle(100, 45 + 30 * i, 180, 24) };
                Controls.Add(valori[i]);
            }
            Button unisci = new Button { Text = "Carica e unisci", Bounds = new Rectangle(10, 200, 270, 28) };
            Button salva = new Button { Text = "Salva", Bounds = new Rectangle(10, 235, 270, 28) };
            Controls.Add(unisci);
            Controls.Add(salva);
            pb.Bounds = new Rectangle(290, 10, 600, 580);
            pb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pb.SizeMode = PictureBoxSizeMode.Zoom;
            pb.BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(pb);

            cbCamera.SelectedIndexChanged += (s, e) =>
            {
                // With the all-cameras entry selected, the boxes are cleared and disabled, since
                // there is no single camera to read.
                bool una = cbCamera.SelectedIndex < osca.NumberofCamera;
                for (int i = 0; i < nomi.Length; i++)
                {
                    valori[i].Enabled = una;
                    valori[i].Text = una ? osca.getParam(cbCamera.SelectedIndex, nomi[i]) : "";
                }
            };
            unisci.Click += (s, e) =>
            {
                // The box values are written to the scanner before the capture, load and merge
                // calls run.
                imposta();
                osca.captureFrames(0);
                osca.loadFrames(false);
                osca.unisciFramesHoriz(false);
                osca.aggiornaimmagineunita();
                pb.Image = osca._immagineUnita;
            };
            salva.Click += (s, e) =>
            {
                imposta();
                // With all cameras selected, imposta writes nothing and the index passed here is
                // NumberofCamera.
                osca.saveScanCamParam(cbCamera.SelectedIndex);
            };
            VisibleChanged += (s, e) =>
            {
                // Shows the latest merged image again each time the hidden window reappears.
                if (Visible && osca != null) pb.Image = osca._immagineUnita;
            };
            FormClosing += (s, e) =>
            {
                // Only a close by the user becomes a hide; closes for other reasons go through.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        public calibrationScanCamform(OpticalScanner osca) : this()
        {
            this.osca = osca;
            for (int i = 0; i < osca.NumberofCamera; i++)
            {
                cbCamera.Items.Add("telecamera " + i.ToString());
            }
            cbCamera.Items.Add("tutte");
            // Setting the index fires SelectedIndexChanged now that osca is set, filling the boxes
            // from camera 0; with no cameras, index 0 is the all-cameras entry.
            cbCamera.SelectedIndex = 0;
        }

        void imposta()
        {
            if (cbCamera.SelectedIndex < osca.NumberofCamera)
            {
                for (int i = 0; i < nomi.Length; i++)
                {
                    osca.setParam(cbCamera.SelectedIndex, nomi[i], valori[i].Text);
                }
            }
        }
    }
}
