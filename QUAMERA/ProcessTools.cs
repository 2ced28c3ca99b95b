using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace QUAMERA
{
    /// <summary>Démarrage, recherche et arrêt de processus par nom.</summary>
    public static class ProcessTools
    {
        /// <summary>Démarre un programme (ou ouvre un fichier par le shell) ; false si le démarrage échoue.</summary>
        public static bool CreateProcess(string file, string args)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(file, args);
                psi.UseShellExecute = true;
                // Mono n'ouvre par le shell que des programmes (sinon "Access denied") : un autre fichier est ouvert par xdg-open
                try { Process.Start(psi); }
                catch (System.ComponentModel.Win32Exception) when (Type.GetType("Mono.Runtime") != null && File.Exists(file)) { Process.Start(new ProcessStartInfo("xdg-open", "\"" + file + "\"") { UseShellExecute = false }); }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("CreateProcess " + file + " : " + e.Message);
                return false;
            }
        }

        /// <summary>true si un processus de ce nom (sans .exe, casse ignorée) tourne.</summary>
        public static bool processIsRunning(string name)
        {
            return getProcesses(name).Count > 0;
        }

        /// <summary>Arrête tous les processus de ce nom (sans .exe, casse ignorée).</summary>
        public static void KillProcess(string name)
        {
            foreach (Process p in getProcesses(name))
            {
                try
                {
                    p.Kill();
                }
                catch (Exception e)
                {
                    Console.WriteLine("KillProcess " + name + " : " + e.Message);
                }
            }
        }

        /// <summary>
        /// Processus de ce nom, hors le processus courant. Sous Mono un programme .NET est vu des autres
        /// sous le nom "mono-sgen" : on lit alors sa ligne de commande (/proc/PID/cmdline) pour y trouver NOM.exe.
        /// </summary>
        static List<Process> getProcesses(string name)
        {
            name = Path.GetFileNameWithoutExtension(name).ToLower();
            int current = Process.GetCurrentProcess().Id;
            List<Process> list = new List<Process>();
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (p.Id == current) continue;
                    bool same = p.ProcessName.ToLower() == name;
                    string cmdline = "/proc/" + p.Id + "/cmdline";
                    if (!same && p.ProcessName.ToLower().StartsWith("mono") && File.Exists(cmdline))
                    {
                        foreach (string arg in File.ReadAllText(cmdline).Split('\0'))
                        {
                            if (arg.ToLower().EndsWith(".exe") && Path.GetFileNameWithoutExtension(arg).ToLower() == name) same = true;
                        }
                    }
                    if (same) list.Add(p);
                }
                catch
                {
                }
            }
            return list;
        }
    }
}
