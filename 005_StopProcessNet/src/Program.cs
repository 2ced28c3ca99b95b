/*
 * Stops running processes named on the command line, after an optional wait. Main first calls
 * waitIfDelay, which scans the same arguments for a delay_ms=N setting, then kills each process
 * whose name equals an argument, ignoring case.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace StopProcessNet
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                try
                {
                    waitIfDelay(args);
                    foreach (string p in args)
                    {
                        // Liste déjà filtrée par nom : un processus qui se termine pendant le parcours n'interrompt pas la recherche.
                        foreach (Process pr in Process.GetProcessesByName(p))
                        {
                            // Both names are lowercased, so "Notepad" matches the argument
                            // "notepad".
                            if (pr.ProcessName.ToLower() == p.ToLower())
                            {
                                try
                                {
                                    pr.Kill();
                                    Console.WriteLine("Process arrêté " + p);
                                    // Every matching process is stopped, not only the first one.
                                }
                                catch
                                {
                                    // A failed kill is ignored so the other instances are still
                                    // tried.
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Reached when a lookup throws; the arguments are joined with no separator.
                    Console.WriteLine("Echec arrêt " + String.Concat(args));
                    Thread.Sleep(1500);
                }
            }
            catch
            {
            }

        }
        protected static void waitIfDelay(string[] args)
        {
            try
            {
                int delai = 0;
                foreach (string p in args)
                {
                    // This is a substring test, so any argument containing delay_ms counts, and a
                    // later one replaces an earlier value.
                    if (p.ToLower().Contains("delay_ms"))
                    {
                        string[] param = p.Split('=');
                        // With "delay_ms=500", param[1] is "500", giving a 500 ms sleep; a missing
                        // "=" or non-number throws, and the catch skips the wait.
                        delai = int.Parse(param[1]);
                    }
                }
                // Zero or negative values mean no wait.
                if (delai > 0)
                    Thread.Sleep(delai);
            }
            catch
            {
            }
        }
    }
}
