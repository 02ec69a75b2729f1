using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    static class Comuni
    {
        public static string NuovaCartella()
        {
            string d = Path.Combine(Path.GetTempPath(), "gsvect-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Runs a test's dialogs on a new thread, whose message queue holds nothing that
        /// earlier tests left.</summary>
        public static void SuThread(Action a)
        {
            Exception errore = null;
            Thread t = new Thread(() => { try { a(); } catch (Exception e) { errore = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (errore != null) throw errore;
        }

        /// <summary>Starts a program of bin/ as its own process under mono.</summary>
        public static Process AvviaMono(string exe, string args, string cartella, string pnp = null)
        {
            ProcessStartInfo si = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + " " + args);
            si.WorkingDirectory = cartella;
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            if (pnp != null) si.EnvironmentVariables["PNP_DEVICES_DIR"] = pnp;
            return Process.Start(si);
        }

        /// <summary>Runs a program's own Main in this process and returns what it printed.</summary>
        public static string EseguiMain(string assembly, string classe, params string[] args)
        {
            TextWriter prima = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                Assembly.Load(assembly).GetType(classe).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                    .Invoke(null, new object[] { args });
            }
            finally { Console.SetOut(prima); }
            return sw.ToString();
        }
    }
}
