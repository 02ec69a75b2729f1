using System;
using System.Windows.Forms;

namespace distribution
{
    public static class versionR
    {
        /// <summary>Ends the program when the running framework is older than 4.</summary>
        public static void checkframework()
        {
            if (Environment.Version.Major < 4)
            {
                MessageBox.Show("È richiesto .NET Framework 4 o successivo");
                Environment.Exit(1);
            }
        }
    }
}
