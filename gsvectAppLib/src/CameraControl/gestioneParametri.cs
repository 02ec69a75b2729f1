/*
 * Loads one camera's controller settings from a DataSet XML file in the working folder, creating
 * that file with default values when it does not exist. The constructor either reads the file or
 * builds a one-row table named param and writes it out, then parses every field from that table's
 * first row. An existing file without that table, row or column, or with text that is not a valid
 * boolean or integer, makes the constructor throw.
 */
using System.Data;
using System.IO;

namespace CameraControl
{
    /// <summary>
    /// The controller's settings for one camera, in cameraControl&lt;idcamera&gt;.param of the working
    /// folder (DataSet XML, written with the defaults when missing).
    /// </summary>
    public class gestioneParametri
    {
        public bool DIS_EN_usb_on_Load, allowAEmodeonload, TimerAntiTurnOff;
        public string usbDeviceName;
        public int delayUSB, delayUSB2, NumeroFotocamere, SelectedFotocamera, TimerAntiTurnOffDelay;

        public gestioneParametri(int idcamera)
        {
            // For idcamera 2 this is cameraControl2.param, so each camera id has its own file,
            // resolved against the current directory.
            string fileparampath = Path.Combine(Directory.GetCurrentDirectory(), "cameraControl" + idcamera.ToString() + ".param");
            DataSet ds = new DataSet("cameraControl");
            if (File.Exists(fileparampath))
            {
                ds.ReadXml(fileparampath);
            }
            else
            {
                DataTable tb = new DataTable("param");
                foreach (string c in new[] { "DIS_EN_usb_on_Load", "usbDeviceName", "delayUSB", "delayUSB2", "NumeroFotocamere", "SelectedFotocamera", "allowAEmodeonload", "TimerAntiTurnOff", "TimerAntiTurnOffDelay" })
                    tb.Columns.Add(c);
                // Values match the column names above by position, all as text, so the parsing
                // below treats a read file and a freshly written one alike.
                tb.Rows.Add(new object[] { "false", "", "2000", "5000", "1", "0", "false", "false", "30000" });
                ds.Tables.Add(tb);
                ds.WriteXml(fileparampath);
            }
            DataRow r = ds.Tables["param"].Rows[0];
            DIS_EN_usb_on_Load = bool.Parse(r["DIS_EN_usb_on_Load"].ToString());
            usbDeviceName = r["usbDeviceName"].ToString();
            delayUSB = int.Parse(r["delayUSB"].ToString());
            delayUSB2 = int.Parse(r["delayUSB2"].ToString());
            NumeroFotocamere = int.Parse(r["NumeroFotocamere"].ToString());
            SelectedFotocamera = int.Parse(r["SelectedFotocamera"].ToString());
            allowAEmodeonload = bool.Parse(r["allowAEmodeonload"].ToString());
            TimerAntiTurnOff = bool.Parse(r["TimerAntiTurnOff"].ToString());
            TimerAntiTurnOffDelay = int.Parse(r["TimerAntiTurnOffDelay"].ToString());
        }
    }
}
