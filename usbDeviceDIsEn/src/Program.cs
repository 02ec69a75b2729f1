/*
 * Disables and then re-enables Windows Plug and Play devices named on the command line, using WMI.
 * Arguments are parsed first into device names and a pause length. Each name is then looked up in
 * Win32_PnPEntity. Each matching device is disabled, and after the pause it is enabled again. The
 * process exit code reports the last failure seen.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace usbDeviceDIsEn
{
    class Program
    {
        static int Main(string[] args)
        {
            // Exit code is 0 if nothing fails, -1 when a name matches no entity, -2 for a failed
            // disable and -3 for a failed enable; a later failure overwrites an earlier one.
            int exit = 0;

            List<string> names = new List<string>();

            int pausa = 1000;
            if (args.Length != 0)
            {
                foreach (string s in args)
                {

                    System.Console.WriteLine(s);
                    // The prefix runs up to and including the last "=", so "d=USB Hub" yields "d="
                    // and "USB Hub"; an argument without "=" matches no case and is ignored.
                    switch (s.Substring(0, s.LastIndexOf("=") + 1))
                    {
                        case "d=":
                            names.Add(s.Substring(s.LastIndexOf("=") + 1)); break;
                        case "t=":
                            // int.Parse throws on non-numeric text, ending the program before any
                            // device is touched.
                            pausa = int.Parse(s.Substring(s.LastIndexOf("=") + 1)); break;

                    }

                }
            }

            foreach (string name in names)
            {
                // The name becomes a WQL LIKE pattern, so % and _ act as wildcards; embedded
                // double quotes are backslash-escaped so the quoted literal stays intact.
                string WmiStatement = @"SELECT * FROM Win32_PnPEntity where Name Like """ + name.Replace("\"", "\\\"") + @"""";

                ManagementObjectSearcher query = new ManagementObjectSearcher(WmiStatement);
                ManagementObjectCollection queryCollection = query.Get();
                if (queryCollection.Count > 0)
                {
                    foreach (ManagementObject mo in queryCollection)
                    {
                        // LIKE can match more entities than intended, so only those whose Name
                        // equals the argument exactly are cycled.
                        if (mo["Name"].ToString() == name)
                        {
                            try
                            {
                                mo.InvokeMethod("Disable", null); //disable first
                                System.Console.WriteLine("si");

                            }
                            catch (Exception ex)
                            {

                                exit = -2;
                                System.Console.WriteLine(ex.Message + " no " + exit.ToString());
                            }

                            try
                            {
                                // Enable is still attempted after a failed disable, following the
                                // pause of pausa milliseconds (default 1000).
                                System.Threading.Thread.Sleep(pausa);
                                mo.InvokeMethod("Enable", null); //enable second
                                System.Console.WriteLine("si");

                            }
                            catch (Exception ex)
                            {
                                exit = -3;
                                System.Console.WriteLine(ex.Message + "no " + exit.ToString());
                            }

                        }
                    }
                }
                else
                {
                    exit = -1;
                    System.Console.WriteLine("no " + exit.ToString());
                }
                queryCollection.Dispose();
                query.Dispose();
            }
            return exit;

        }

    }
}
