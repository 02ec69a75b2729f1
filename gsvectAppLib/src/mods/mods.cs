/*
 * Wraps the log-opening dialog for a log folder and a param set and hands back its result string.
 */
using imgbck;
using paramM;

namespace mods
{
    public class mods
    {
        string _directoryPathLog;
        param _parametri;

        public mods(string directorypathLog,param parametri)
        {
            _parametri = parametri;
            _directoryPathLog = directorypathLog;
        }
        /// <summary>
        /// Returns the dialog's _resultString on OK, otherwise the fixed string "|".
        /// </summary>
        public string openLogDialog()
        {
            //apertura log
            openLOGForm openlog = new openLOGForm(_directoryPathLog,_parametri);
            if (openlog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return openlog._resultString;
            }
            else
            {
                return "|";
            }
        }
    }
}
