/*
 * Keeps one camera's settings as a one-row param table stored in scanCamera<id>.param in the
 * current directory, such as scanCamera0.param for camera 0. A missing file is created with
 * defaults: empty cut areas, rotation 0, paste point at the origin, scale 1 and subfolder cam<id>.
 * Those empty areas make ScanCamera fall back to the full frame. setParam edits only the in-memory
 * table until saveparam rewrites the file.
 */
using System.Data;
using System.IO;

namespace largformsca
{
    class scanCameraParam
    {
        string fileparampath;
        DataSet ds;
        public scanCameraParam(int id)
        {
            fileparampath = Directory.GetCurrentDirectory() + @"\scanCamera" + id.ToString() + ".param";
            ds = new DataSet("scanCamera");
            if (File.Exists(fileparampath))
            {
                ds.ReadXml(fileparampath);
            }
            else
            {
                DataTable tb = new DataTable("param");
                tb.Columns.Add("id");
                tb.Columns.Add("cutarea");
                tb.Columns.Add("rotatione");
                tb.Columns.Add("cutareafinale");
                tb.Columns.Add("pointtopaste");
                tb.Columns.Add("fattorescala");
                tb.Columns.Add("subfolderframes");
                tb.Rows.Add(new object[] { id.ToString(),"{X=0,Y=0,Width=0,Height=0}", "0", "{X=0,Y=0,Width=0,Height=0}", "{X=0, Y=0}", "1", "cam" + id.ToString() });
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

        internal void saveparam()
        {
            ds.WriteXml(fileparampath);
        }

    }


}
