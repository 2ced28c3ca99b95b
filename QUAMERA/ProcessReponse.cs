using System;
using System.IO;

namespace QUAMERA
{
    /// <summary>
    /// Signal "OK" du programme contrôlé vers le contrôleur ProcessControleur : l'heure du signal est écrite
    /// dans le fichier NOM.reponseOK du dossier du programme (NOM = nom du programme sans extension).
    /// Le contrôleur relance le programme quand ce fichier n'a pas changé pendant son délai.
    /// </summary>
    public class ProcessReponse
    {
        public const string EXTENSION_SIGNAL = ".reponseOK";
        static object _lockFile = new object();

        int _intervalSec;
        bool _log;
        string _fileSignal;
        DateTime _lastSignal = DateTime.MinValue;

        /// <param name="intervalSec">période des signaux en secondes</param>
        /// <param name="log">écrit chaque signal dans le log</param>
        /// <param name="appName">nom du programme contrôlé (avec ou sans .exe)</param>
        public ProcessReponse(int intervalSec, bool log, string appName)
        {
            _intervalSec = intervalSec;
            _log = log;
            _fileSignal = fileSignal(AppDomain.CurrentDomain.BaseDirectory, appName);
        }

        /// <summary>Fichier du signal OK d'un programme dans un dossier.</summary>
        public static string fileSignal(string directory, string appName)
        {
            return Path.Combine(directory, Path.GetFileNameWithoutExtension(appName) + EXTENSION_SIGNAL);
        }

        /// <summary>true quand la moitié de la période est passée depuis le dernier signal.</summary>
        public bool lastSignal_passedHalfReponseOKInterval
        {
            get { return (DateTime.Now - _lastSignal).TotalSeconds >= _intervalSec / 2.0; }
        }

        public void signalReponseOK()
        {
            try
            {
                lock (_lockFile)
                {
                    File.WriteAllText(_fileSignal, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                _lastSignal = DateTime.Now;
                if (_log) QUAMERAConsole.WriteLine("ProcessReponse : signal OK");
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("ProcessReponse : signal OK impossible : " + e.Message);
            }
        }
    }
}
