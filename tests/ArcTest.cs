using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using gsvectAppLib;
using Xunit;

namespace tests
{
    public class ArcTest
    {
        const string PEZZO = "nome=Davanti\ntaglia=44\ncontorno=0\nBLOCK=0\ntipo=Contornoprincipale\nchiuso=1\nv=0;0\nv=200;0\nv=200;100\n";

        static Process arc(string cartella, string args) => Comuni.AvviaMono("Arc.exe", args, cartella);

        static bool attendi(Func<bool> condizione)
        {
            for (int i = 0; i < 150 && !condizione(); i++) Thread.Sleep(100);
            return condizione();
        }

        [Fact]
        public void secondoAvvioInoltraIlPezzoAllaPrimaFinestra()
        {
            string d = Comuni.NuovaCartella(), f = Path.Combine(d, "davanti.vr2");
            File.WriteAllText(f, PEZZO);
            Process primo = arc(d, "-debugmode");
            string log = "";
            primo.OutputDataReceived += (s, e) => log += e.Data + "\n";
            primo.BeginOutputReadLine();
            try
            {
                // The second start forwards the path and exits once the first runs; it fails until the first listens.
                Assert.True(attendi(() => log.Contains("aggiornamenti")));
                Assert.True(attendi(() => { Process p = arc(d, f); p.WaitForExit(); return p.ExitCode == 0; }));
                Assert.True(attendi(() => log.Contains("aperto: " + f)), log);
                Assert.Contains("ricevuto: " + f, log);
            }
            finally { primo.Kill(); }
        }

        [Fact]
        public void senzaConsoleCommandSiApreUnaSecondaFinestra()
        {
            string d = Comuni.NuovaCartella();
            File.WriteAllText(Path.Combine(d, "arc.param"), "<allowconsolecommand>false</allowconsolecommand>");
            Process primo = arc(d, ""), secondo = null;
            try
            {
                Thread.Sleep(3000);
                secondo = arc(d, "x.vr2");
                Assert.False(secondo.WaitForExit(4000));
                Assert.False(primo.HasExited);
            }
            finally { primo.Kill(); secondo?.Kill(); }
        }

        [Fact]
        public void finestraLeggeParamApreAnnullaRipeti()
        {
            string d = Comuni.NuovaCartella(), f = Path.Combine(d, "davanti.vr2"), param = Path.Combine(d, "arc.param");
            File.WriteAllText(f, PEZZO);
            File.WriteAllText(param, "<storiaglobale>true</storiaglobale><cartellastoria>" + Path.Combine(d, "storia") + "</cartellastoria>");
            MainFormgs form = new MainFormgs(1, param, 12050, true, false);
            form.Show();
            Func<string> titolo = () => { Application.DoEvents(); return form.Text; };
            Action<string> menu = voce => form.MainMenuStrip.Items.OfType<ToolStripMenuItem>()
                .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).First(m => m.Text == voce).PerformClick();
            try
            {
                Assert.Contains("debug mode", form.Text);
                new CameraControl.sender().sendMessage(f, 12050);
                Assert.True(attendi(() => titolo().EndsWith(" - Davanti")));
                Assert.True(Directory.Exists(Path.Combine(d, ".tm")));
                // The file changed by hand and sent again becomes the next step.
                File.WriteAllText(f, File.ReadAllText(f).Replace("nome=Davanti", "nome=Davanti B"));
                new CameraControl.sender().sendMessage(f, 12050);
                Assert.True(attendi(() => titolo().EndsWith(" - Davanti B")));
                menu("Annulla");
                Assert.EndsWith(" - Davanti", titolo());
                Assert.Contains("nome=Davanti\n", File.ReadAllText(f).Replace("\r", ""));
                menu("Ripeti");
                Assert.EndsWith(" - Davanti B", titolo());
                Assert.Contains("nome=Davanti B", File.ReadAllText(f));
            }
            finally { form.Close(); }
        }
    }
}
