using System;
using System.IO;
using System.Reflection;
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
