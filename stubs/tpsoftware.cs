// Stand-in for the maker's update service (tpsoftenc.tpsoftware): its server can't be had here,
// so update only says so on the console and returns.
using System;

namespace tpsoftenc
{
    public static class tpsoftware
    {
        public static void update(bool mostra)
        {
            Console.WriteLine("servizio aggiornamenti non disponibile");
        }
    }
}
