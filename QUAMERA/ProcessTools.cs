using System;
using System.Diagnostics;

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
                Process.Start(psi);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("CreateProcess " + file + " : " + e.Message);
                return false;
            }
        }
    }
}
