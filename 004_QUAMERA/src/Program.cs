/*
 * Starts the program named by the first argument and passes it the remaining arguments, after an
 * optional pause and an optional kill of running processes. Main sets filename first, because
 * checkstop falls back to it for the process name. Then waitIfDelay sleeps, checkstop kills, and
 * the filtered arguments go to ProcessTools.CreateProcess. A "stop" argument does not prevent the
 * launch, so the target is ended and then started again.
 */
using System;
using QUAMERA;
using System.Diagnostics;
using System.Threading;
using System.IO;
namespace QUAMERA
{
    class Program
    {
        private static String filename = "";
        private static Boolean doStop = false;
        private static String stopProcessname = "";
        static void Main(string[] args)
        {
            try
            {
                String s = "";
                if (args.Length > 0)
                {
                    filename = args[0];
                    // The delay is waited out before any process is killed.
                    waitIfDelay(args);
                    checkstop(args);
                    for (Int32 i = 1; i < args.Length; i++)
                    {
                        // An argument containing "delay_ms", or being "stop" or "stop=name", in any case,
                        // is not forwarded. Every other argument is appended with a leading space.
                        if ((args[i].ToLower().Contains("delay_ms")== false) && (isStop(args[i]) == false))
                        {
                            // For example, arguments "app.exe a delay_ms=500 b" give s = " a b",
                            // keeping the leading space.
                            s += " " + args[i];
                        }
                    }

                    if (filename !="")
                    {
                        // A false return is turned into an exception with the generic message, so
                        // it reaches the same failure output as any other error.
                        if (ProcessTools.CreateProcess(filename, s) == false)
                            throw new Exception();
                    }

                }

            }
            catch (Exception e)
            {
                // String.Concat joins with no separator, so "app.exe" and "x" print as "app.exex".
                Console.WriteLine("Echec du démarrage " + String.Concat(args) + " : " + e.Message);
                 // The program pauses two seconds and then Main returns.
                 Thread.Sleep(2000);
            }


        }
        // "stop" ou "stop=nom", en toute casse : seul argument qui arrête un programme
        private static bool isStop(String s)
        {
            return (s.ToLower() == "stop") || (s.ToLower().StartsWith("stop="));
        }
        private static void checkstop(String[] args)
        {
            try
            {
                // Every argument is scanned, including the program path in args[0]; only "stop" or
                // "stop=name" counts, not a path or word merely containing those letters.
                foreach (String s in args)
                {
                    if (isStop(s) == true)
                    {
                        doStop = true;
                        // "stop=notepad" gives the name "notepad"; for "stop=a=b" only "a" is
                        // used.
                        String[] sp = s.Split('=');
                        if (sp.Length > 1)
                        {
                            stopProcessname = sp[1];
                        }
                        else
                        {
                            // A plain "stop" targets the launched program: "C:\tools\app.exe"
                            // gives "app".
                            stopProcessname = Path.GetFileNameWithoutExtension(filename);
                        }
                        if (doStop == true)
                        {
                            // Liste déjà filtrée par nom : un processus qui se termine pendant le parcours n'interrompt pas la recherche.
                            foreach (Process p in Process.GetProcessesByName(stopProcessname))
                                if (p.ProcessName.ToLower() == stopProcessname.ToLower())
                                {
                                    try
                                    {
                                        // A failing Kill is swallowed, so the remaining matches
                                        // are still tried.
                                        p.Kill();
                                        Console.WriteLine("Process arrêté " + stopProcessname);
                                    }
                                    catch
                                    {
                                    }
                                }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        protected static void waitIfDelay(String[] args)
        {
            try
            {
                Int32 delay_ms = 0;
                // The last argument containing "delay_ms" wins, and "delay_ms=1500" waits 1.5 s. A
                // missing '=' or a non-number throws into the empty catch, so no wait happens.
                // Zero or negative values skip the sleep.
                foreach (String s in args)
                {
                    if (s.ToLower().Contains("delay_ms") == true)
                    {
                        String[] sp = s.Split('=');
                        delay_ms = int.Parse(sp[1]);
                    }
                }
                if (delay_ms > 0)
                {
                    Console.WriteLine("Démarrage de " + filename + " dans " + delay_ms.ToString() + " ms");
                    Thread.Sleep(delay_ms);
                }
            }
            catch
            {
            }

        }
    }
}
