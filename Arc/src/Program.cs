/*
 * Starts the Arc Windows Forms application, or hands a command to an instance that is already
 * running. Main first reads the allowconsolecommand flag from arc.param. When that flag is true
 * and Windows Management Instrumentation lists at least two processes named Arc.exe, one argument
 * is passed with a port to CameraControl.sender, and this process exits. Otherwise the debug flags
 * are read from the first argument, the update and parameter-file steps run, and MainFormgs is
 * shown with the parameter file name, the port and the flags.
 */
using distribution;

using gsvectAppLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Management;
using System.IO;
using tpsoftenc;


namespace Arc
{
    static class Program
    {

        /// <summary>
        /// Returns true when arc.param is absent or has no allowconsolecommand start tag. Otherwise
        /// the text between the tags goes through bool.Parse, so text such as True or false is
        /// accepted and any other text throws.
        /// </summary>
        static bool getparamallowconsolecommand()
            {
            bool allowconsolecommand = true;
            if (File.Exists("arc.param"))
                {
                StreamReader reader = new StreamReader("arc.param");
                string vlist = reader.ReadToEnd();
                reader.Close();
                int istart = vlist.IndexOf("<allowconsolecommand>");
                int iend = vlist.IndexOf("</allowconsolecommand>");
                if (istart != -1)
                    {
                    string sm = vlist.Substring(istart + "<allowconsolecommand>".Length, iend - (istart + "<allowconsolecommand>".Length));
                    allowconsolecommand = bool.Parse(sm);

                    }
                }
            return allowconsolecommand;
            }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            versionR.checkframework();

            bool debugmode = false;
            string nameprocess = "Arc.exe";
            int port = 12000;
            bool allowconsolecommand = getparamallowconsolecommand();
            int iporparam = 0;
            
            if (allowconsolecommand)
                {
                List<string> procesList = new List<string>();
                // Enumerating every Win32_Process instance counts this process too, so a count of
                // two or more means another Arc.exe is already running.
                ManagementClass processClass = new ManagementClass("Win32_Process");
                foreach (ManagementObject process in processClass.GetInstances())
                    {
                    if (process["Name"].Equals(nameprocess))
                        {
                        procesList.Add(process["Name"] as string);
                        }
                    }
                if (procesList.Count >= 2)
                    {
                    // iporparam ends at the last argument without "-port", other than the port number.
                    // If every argument has "-port", it stays 0. The port text is the rest of that
                    // argument, e.g. "-port 12001" gives 12001, else the next argument.
                    for (int i = 0; i < args.Length; i++)
                        {
                        if (args[i].Contains("-port"))
                            {
                            string porta = args[i].Replace("-port", "").Trim();
                            if (porta == "" && i + 1 < args.Length)
                                {
                                // The pre-increment makes the loop skip the port number on its
                                // next pass, so that argument never becomes iporparam.
                                porta = args[++i];
                                }
                            // int.Parse throws if the port text is not a whole number.
                            port = int.Parse(porta);
                            continue;
                            }
                        if (!args[i].Contains("-port"))
                            iporparam = i;
                        }

                    // With arguments, the one at iporparam is sent to the running instance; with
                    // none, only a notice is shown. Either way this process returns without
                    // opening a window.
                    if (args.Length != 0)
                        {
                        CameraControl.sender sn = new CameraControl.sender();
                        sn.sendMessage(args[iporparam], port);
                        }
                    else
                        {
                        System.Windows.Forms.MessageBox.Show("application already running");
                        }
                    return;
                    }
                }

            // Contains is case-sensitive, so -NOdebugmode does not set debugmode. Only the first
            // argument is checked for either flag.
            if(args.Length>0)
            if (args[0].Contains("-debugmode"))
                {
                debugmode = true;
                }

            bool nodebugmode = false;

            if (args.Length > 0)
                if (args[0].Contains("-NOdebugmode"))
                    {
                    nodebugmode = true;
                    }

            //tpsoft
            tpsoftware.update(false);

            string fileparam = "arc.param";
            fileparam = paramM.param.fileparametrigestione(1, fileparam);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The port is changed only in the forwarding branch above, so a first instance always
            // passes 12000 here.
            Application.Run(new MainFormgs(1,fileparam, port, debugmode,nodebugmode));
        }
    }
}
