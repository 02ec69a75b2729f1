/*
 * Starts the camera-control program for one camera id. It reads name=value command-line arguments
 * into capture settings, can run the helper usbDeviceDIsEn.exe with a list of device names, and
 * then uses WMI to decide whether to open the camera form itself or pass its command text to an
 * instance already serving the same camera. A later argument overwrites an earlier one. An
 * idcamera argument rebuilds gesParam, so values stored into it are set after parsing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows.Forms;

namespace reflexControlAppValleLix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Console.WriteLine("reflexControlAppValleLix 1.0");
            CameraControl.gestioneParametri gesParam = new CameraControl.gestioneParametri(0);
            bool EnDis = false;
            bool restart = false;
            bool reverseTakeOrder = false;
            // DateTime.Now.ToString() first turns each space into " - " and then drops every
            // space, so the date/time gap ends as one hyphen, and '/' becomes '|'; the text
            // follows the current culture's format.
            string cmdGetPreview = "command=run reversecamerasequence=false totfotocamere=1 idcamera=0 show=false _enabledisabe=true timeout=5000 sizeimg=6100,4100 starttime=" + DateTime.Now.ToString().Replace(" ", " - ").Replace("/", "|").Replace(" ", "");
            string strCommExtern = "command=run reversecamerasequence=false totfotocamere=1 idcamera=0 show=false _enabledisabe=true sizeimg=6000,4000 timeout=5000 starttime=" + DateTime.Now.ToString().Replace(" ", " - ").Replace("/", "|").Replace(" ", "");
            int port = 11000;
            int idcamera = 0;
            string orario = "";
            // An instance's port is 11000 plus its camera id, so no idcamera argument keeps 11000
            // and idcamera=3 gives 11003 through the addition in the loop.
            port = 11000 + idcamera;
            int pixelW = 6000;
            int pixelH = 4000;
            int continuosShotTime = 3000;
            int numeroFotoCamere = 1;
            Console.WriteLine(args.Length.ToString());
            if (args.Length > 0)
            {
                // With arguments, the command text becomes every argument, unrecognised ones
                // included, each followed by a space, so it can be forwarded as given.
                strCommExtern = "";
                foreach (string s in args)
                {
                    strCommExtern += s + " ";
                    int separatorIndex = s.LastIndexOf("=");
                    // The name is the text before the last '=', so a bare word such as run or
                    // service is its own name, and the value is the text after it.
                    string prmName = separatorIndex >= 0 ? s.Substring(0, separatorIndex) : s;
                    switch (prmName)
                    {
                        case "service":
                            Console.WriteLine("service");
                            restart = true;
                            // service swaps in the fixed preview command, and arguments after it
                            // are still appended to that text.
                            strCommExtern = cmdGetPreview;
                            break;
                        case "run":
                            Console.WriteLine("run");
                            break;
                        case "enabledisabe":
                            // Boolean.Parse accepts only true or false, in any case, and throws on
                            // any other value, which ends startup.
                            EnDis = Boolean.Parse(s.Substring(s.LastIndexOf("=") + 1));
                            Console.WriteLine(EnDis.ToString());
                            break;
                        case "idcamera":
                            idcamera = int.Parse(s.Substring(s.LastIndexOf("=") + 1));
                            port += idcamera;
                            // Settings are reloaded for the chosen camera in place of those for
                            // camera 0, and everything read from gesParam afterwards, USB options
                            // included, comes from this object.
                            gesParam = new CameraControl.gestioneParametri(idcamera);
                            Console.WriteLine(idcamera.ToString());
                            break;
                        case "reversecamerasequence":
                            reverseTakeOrder = Boolean.Parse(s.Substring(s.LastIndexOf("=") + 1));
                            Console.WriteLine(reverseTakeOrder.ToString());
                            break;
                        case "totfotocamere":
                            numeroFotoCamere = int.Parse(s.Substring(s.LastIndexOf("=") + 1));
                            Console.WriteLine(numeroFotoCamere.ToString());
                            break;
                        case "starttime":
                            orario = s.Substring(s.LastIndexOf("=") + 1);
                            Console.WriteLine(orario.ToString());
                            break;
                        case "sizeimg":
                            string sizeimg = s.Substring(s.LastIndexOf("=") + 1);
                            // The size is written width;height, so sizeimg=6000;4000 gives 6000
                            // and 4000, while a value with no semicolon makes Substring get -1 and
                            // throw.
                            pixelW = int.Parse(sizeimg.Substring(0, sizeimg.IndexOf(";")));
                            pixelH = int.Parse(sizeimg.Substring(sizeimg.IndexOf(";") + 1));
                            break;
                        case "continuosshottime":
                            continuosShotTime = int.Parse(s.Substring(s.LastIndexOf("=") + 1));
                            break;
                    }
                }
            }
            if (orario == "")
            {
                orario = DateTime.Now.ToString().Replace(" ", "-").Replace("/", "|");
                Console.WriteLine(orario.ToString());
            }
            Console.WriteLine("enable disable usb= " + gesParam.DIS_EN_usb_on_Load.ToString() + " && " + EnDis.ToString());
            // Devices are handled only when both the stored setting and the enabledisabe=true
            // argument ask for it.
            if (gesParam.DIS_EN_usb_on_Load && EnDis)
            {
                Console.WriteLine("delay usb= " + gesParam.delayUSB2.ToString());
                string param = "";
                string[] deviceName = gesParam.usbDeviceName.Split(
            new char[] { ',' },
            StringSplitOptions.RemoveEmptyEntries);

                // If a devicescompcamera.dev file sits beside the executable, its non-empty
                // CRLF-separated lines replace the comma-separated names from the settings.
                if (File.Exists(Application.StartupPath + "\\devicescompcamera.dev"))
                {
                    StreamReader file = new StreamReader(Application.StartupPath + "\\devicescompcamera.dev");
                    deviceName = file.ReadToEnd().Split(
            new string[] { "\r\n" },
            StringSplitOptions.RemoveEmptyEntries);
                    file.Close();
                }
                foreach (string name in deviceName)
                {
                    // Each name is trimmed, its quotes are backslash-escaped and it is wrapped as
                    // d="…", so Cam A and Cam B give d="Cam A" d="Cam B", then t= and the delay.
                    param += " d=\"" + name.Trim().Replace("\"", "\\\"") + "\"";
                }

                param += " t=" + gesParam.delayUSB.ToString();
                Process process = new Process();
                process.StartInfo.FileName = Application.StartupPath + "\\usbDeviceDIsEn.exe";
                process.StartInfo.Arguments = param;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Nothing waits for the helper to exit; only the sleep of delayUSB2 milliseconds
                // gives it time before the program continues.
                process.Start();
                System.Threading.Thread.Sleep(gesParam.delayUSB2);
                Console.WriteLine("usbdeviceDisEN.exe run");
            }
            // This is set after the loop because an idcamera argument replaces gesParam and would
            // drop an earlier value.
            gesParam.NumeroFotocamere = numeroFotoCamere;
            Console.WriteLine("numero fotocamere " + gesParam.NumeroFotocamere.ToString());
            bool alreadyRunning = false;
            string processName = "reflexControlAppValleLix.exe";

            List<string> processiStessaCamera = new List<string>();

            // WMI lists every process on the machine. This copy is counted too when its own
            // command line holds the same idcamera argument (idcamera=1 is not idcamera=10).
            var searcher = new ManagementClass("Win32_Process");
            foreach (ManagementObject process in searcher.GetInstances())
            {
                if (process["Name"].Equals(processName))
                {
                    string p = (string)process["CommandLine"];
                    if (Array.IndexOf(p.Split(' '), "idcamera=" + idcamera.ToString()) >= 0)
                    {
                        processiStessaCamera.Add((string)process["Name"]);
                        alreadyRunning = true;
                    }
                }

            }
            // A count of two means this copy plus one other instance for the camera, which
            // receives the command text on the camera's port while this copy exits; more than two
            // only prints a message.
            if (processiStessaCamera.Count > 2)
            {
                Console.WriteLine("troppi processi " + processName + " avviati");
            }
            else if (processiStessaCamera.Count == 2)
            {
                Console.WriteLine("running 2 processi ");
                CameraControl.sender sn = new CameraControl.sender();
                sn.sendMessage(strCommExtern, port);
            }
            else
            {
                if (alreadyRunning)
                {
                    Console.WriteLine("alreadyRunning");
                }

                Console.WriteLine("run!!!");


                // Otherwise this copy builds the main form with the command text, camera settings
                // and image size, and disposes it and exits right after the constructor returns.
                CameraControl.CameraControlMain form1 = new CameraControl.CameraControlMain(strCommExtern, gesParam.NumeroFotocamere, gesParam.SelectedFotocamera, gesParam.allowAEmodeonload, gesParam.TimerAntiTurnOff, gesParam.TimerAntiTurnOffDelay, pixelW, pixelH);
                form1.dispose();
                Application.Exit();
            }
        }
    }
}
