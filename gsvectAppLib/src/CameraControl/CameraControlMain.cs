using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using CameraControl.Devices;
using CameraControl.Devices.Classes;

namespace CameraControl
{
    /// <summary>
    /// The controller of the Canon cameras. With an empty command it only lists them; with a command
    /// it runs it, then listens on port 11000+idcamera and runs each command that arrives, until
    /// timeout ms pass with none.
    /// </summary>
    public class CameraControlMain
    {
        CameraDeviceManager deviceManager = new CameraDeviceManager();
        List<CameraDevice> fotocamere;
        int numeroFotocamere;
        int selezionata;
        int timeout = 5000;

        public List<string> ConnectedDevice { get { return fotocamere.ConvertAll(d => d.DeviceName); } }

        public CameraControlMain(string command, int numeroFotocamere, int selectedFotocamera, bool allowAEmodeonload, bool timerAntiTurnOff, int timerAntiTurnOffDelay, int pixelW, int pixelH)
        {
            deviceManager.ConnectToCamera();
            fotocamere = deviceManager.ConnectedDevices.FindAll(d => d.DeviceName.StartsWith("Canon"));
            foreach (CameraDevice d in fotocamere) d.ImageSize = new Size(pixelW, pixelH);
            this.numeroFotocamere = numeroFotocamere;
            selezionata = selectedFotocamera;
            if (command == "") return;
            BlockingCollection<string> comandi = new BlockingCollection<string>();
            ricevitore r = new ricevitore(11000 + esegui(command));
            r.messaggioRicevuto += (s, m) => comandi.Add(m);
            string c;
            while (comandi.TryTake(out c, timeout)) esegui(c);
            r.chiudi();
        }

        public void setSelectCamera(int i) { selezionata = i; }

        public void dispose() { fotocamere.Clear(); }

        /// <summary>
        /// Runs a command ("name=value" words, as the controller's arguments): one photo from each of
        /// totfotocamere cameras from the selected one on, reversed with reversecamerasequence=true,
        /// saved in foto\ of the working folder. Returns its idcamera.
        /// </summary>
        int esegui(string command)
        {
            bool reverse = false;
            int tot = numeroFotocamere;
            int idcamera = 0;
            foreach (string s in command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = s.LastIndexOf("=");
                string valore = s.Substring(i + 1);
                switch (i >= 0 ? s.Substring(0, i) : s)
                {
                    case "reversecamerasequence": reverse = bool.Parse(valore); break;
                    case "totfotocamere": tot = int.Parse(valore); break;
                    case "idcamera": idcamera = int.Parse(valore); break;
                    case "timeout": timeout = int.Parse(valore); break;
                }
            }
            List<int> sequenza = new List<int>();
            for (int k = 0; k < tot; k++) sequenza.Add(selezionata + k);
            if (reverse) sequenza.Reverse();
            string cartella = Path.Combine(Directory.GetCurrentDirectory(), "foto");
            Directory.CreateDirectory(cartella);
            foreach (int k in sequenza)
                scatta(k, Path.Combine(cartella, idcamera + "_" + k + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg"));
            return idcamera;
        }

        /// <summary>One photo from camera k, waited for up to timeout ms; prints the saved path or why not.</summary>
        void scatta(int k, string file)
        {
            if (k < 0 || k >= fotocamere.Count)
            {
                Console.WriteLine("fotocamera " + k + " non collegata");
                return;
            }
            CameraDevice d = fotocamere[k];
            ManualResetEvent arrivata = new ManualResetEvent(false);
            PhotoCapturedEventHandler h = (s, e) =>
            {
                try
                {
                    e.CameraDevice.TransferFile(e.Handle, file);
                    Console.WriteLine(file);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("errore fotocamera " + k + ": " + ex.Message);
                }
                e.CameraDevice.IsBusy = false;
                arrivata.Set();
            };
            d.PhotoCaptured += h;
            d.IsBusy = true;
            d.CapturePhoto();
            if (!arrivata.WaitOne(timeout)) Console.WriteLine("fotocamera " + k + ": nessuna foto in " + timeout + " ms");
            d.PhotoCaptured -= h;
        }
    }
}
