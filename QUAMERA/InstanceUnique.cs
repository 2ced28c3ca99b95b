using System;
using System.IO;

namespace QUAMERA
{
    /// <summary>
    /// Une seule instance d'un programme : le premier qui demande IsRunning verrouille le fichier
    /// NOM.lock du dossier temporaire et le garde jusqu'à sa fin. Le verrou (FileStream.Lock) vaut
    /// entre processus, aussi sous Mono (où un Mutex nommé ne le fait pas).
    /// </summary>
    public class InstanceUnique
    {
        static FileStream _lock;
        string _appName;

        public InstanceUnique(string appName)
        {
            _appName = appName;
        }

        /// <summary>true si une autre instance du programme tourne déjà.</summary>
        public bool IsRunning()
        {
            if (_lock != null) return false;
            FileStream fs = null;
            try
            {
                fs = new FileStream(Path.Combine(Path.GetTempPath(), _appName + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                fs.Lock(0, 1);
                _lock = fs;
                return false;
            }
            catch (IOException)
            {
                if (fs != null) fs.Close();
                return true;
            }
        }
    }
}
