/*
 * Keeps the scanner-wide settings as a one-row DataSet table named param, stored as XML in
 * OpticalScanner.param in the current directory. The constructor reads that file or, when it is
 * absent, writes one holding the camera count, a default frames folder and the extension tiff.
 * getParam and setParam address columns of row 0 by name, and setParam changes only the in-memory
 * table.
 */
using System.Data;
using System.IO;

namespace largformsca
{
    class OpticalScannerParam
    {
        string fileparampath;
        DataSet ds;

        public OpticalScannerParam(int scanCameraNumber)
        {
            fileparampath = Directory.GetCurrentDirectory() + @"\OpticalScanner.param";
            ds = new DataSet("OpticalScanner");
            if (File.Exists(fileparampath))
            {
                ds.ReadXml(fileparampath);
            }
            else
            {
                DataTable tb = new DataTable("param");
                tb.Columns.Add("scanCameraNumber");
                tb.Columns.Add("proveframesPath");
                tb.Columns.Add("extention");
                tb.Rows.Add(new object[] { scanCameraNumber.ToString(),  @"C:\basleremu", "tiff" });
                ds.Tables.Add(tb);
                ds.WriteXml(fileparampath);

            }
        }

        public string getParam(string Paramname)
        {
            return ds.Tables["param"].Rows[0][Paramname].ToString();
        }

        public void setParam(string Paramname, string value)
        {
            ds.Tables["param"].Rows[0][Paramname] = value;
        }
    }
}
