using System;
using System.IO;

namespace QUAMERA
{
    /// <summary>Démarrage d'un programme du dossier de l'application.</summary>
    public static class ProcessRunning
    {
        /// <summary>Démarre procName (.exe ajouté s'il manque) du dossier de l'application.</summary>
        public static bool startProcess(string procName, string args)
        {
            string file = procName.ToLower().EndsWith(".exe") ? procName : procName + ".exe";
            return ProcessTools.CreateProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), args);
        }
    }
}
