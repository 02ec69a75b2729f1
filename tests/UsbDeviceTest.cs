/*
 * Tests the usbDeviceDIsEn program on a fake device tree, where each device is a folder holding a
 * product file with its name and an authorized file with its state. One test runs the program in a
 * separate Mono process and polls the authorized files while it runs, to catch a device set to 0
 * and then back to 1. The other calls its Main in this process with PNP_DEVICES_DIR pointing at
 * the tree. It checks that only the device with the exact name is written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace tests
{
    public class UsbDeviceTest
    {
        /// <summary>
        /// Returns the authorized file's path. product ends with a newline while authorized has
        /// none, so tests can compare its whole text.
        /// </summary>
        static string dispositivo(string radice, string cartella, string nome, string authorized)
        {
            string d = Path.Combine(radice, cartella);
            Directory.CreateDirectory(d);
            File.WriteAllText(Path.Combine(d, "product"), nome + "\n");
            File.WriteAllText(Path.Combine(d, "authorized"), authorized);
            return Path.Combine(d, "authorized");
        }

        [Fact]
        public void disabilitaPoiAbilitaOgniDispositivoNominato()
        {
            string radice = Comuni.NuovaCartella();
            string a1 = dispositivo(radice, "1-1", "Name one", "1");
            string a2 = dispositivo(radice, "1-2", "Name two", "1");
            // A process of its own: Mono would refuse the program's writes while this one reads.
            Process p = Comuni.AvviaMono("usbDeviceDIsEn.exe", "\"d=Name one\" \"d=Name two\" \"d=Name three\" t=300", radice, radice);
            // Standard output is read in the background so the loop can poll the files while the
            // child runs.
            Task<string> run = p.StandardOutput.ReadToEndAsync();
            bool vistoDisabilitato = false;
            // Polls every 20 ms, and any read of 0 on either device counts as having seen it
            // disabled.
            while (!p.HasExited)
            {
                if (File.ReadAllText(a1) == "0" || File.ReadAllText(a2) == "0") vistoDisabilitato = true;
                Thread.Sleep(20);
            }
            string output = run.Result;
            Assert.True(vistoDisabilitato);
            Assert.Equal("1", File.ReadAllText(a1));
            Assert.Equal("1", File.ReadAllText(a2));
            // Four si lines for the two devices found, and no -1 for Name three, which has no
            // folder.
            Assert.Equal(4, output.Split('\n').Count(l => l.Trim() == "si"));
            Assert.Contains("no -1", output);
        }

        [Fact]
        public void likeConJollyTrovaPiuNomiMaSoloQuelloEsattoEToccato()
        {
            string radice = Comuni.NuovaCartella();
            string esatto = dispositivo(radice, "2-1", "Cam_1", "1");
            string simile = dispositivo(radice, "2-2", "camX1", "x");
            // Set for the whole process and not cleared afterwards.
            Environment.SetEnvironmentVariable("PNP_DEVICES_DIR", radice);
            string output = Comuni.EseguiMain("usbDeviceDIsEn", "usbDeviceDIsEn.Program", "d=Cam_1", "t=0");
            // The underscore in Cam_1, read as a LIKE wildcard, also fits camX1. Still, camX1's
            // authorized file keeps its x, and the exact device reads 1.
            Assert.Equal(2, output.Split('\n').Count(l => l.Trim() == "si"));
            Assert.Equal("1", File.ReadAllText(esatto));
            Assert.Equal("x", File.ReadAllText(simile));
        }
    }
}
