using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace QUAMERA
{
    /// <summary>
    /// Côté programme contrôlé : signaux OK automatiques (toutes les intervalReponseOK secondes) pendant que
    /// le programme ne les donne pas lui-même, et démarrage/arrêt du contrôleur ProcessControleur.
    /// </summary>
    public static class ProcessAControler
    {
        const string PROCESS_CONTROLEUR = "ProcessControleur";
        static int _intervalReponseOK = 20;
        static Timer _timer;
        static ProcessReponse _reponse;

        static string applicationName
        {
            get
            {
                Assembly a = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return Path.GetFileName(a.Location);
            }
        }

        public static void setIntervalReponseOK(int sec)
        {
            _intervalReponseOK = sec;
        }

        /// <summary>Démarre les signaux automatiques, et le contrôleur s'il ne tourne pas quand startControleur.</summary>
        public static void start(bool startControleur)
        {
            stop(false);
            _reponse = new ProcessReponse(_intervalReponseOK, false, applicationName);
            _timer = new Timer(delegate { _reponse.signalReponseOK(); }, null, 0, _intervalReponseOK * 1000);
            if (startControleur && !ProcessTools.processIsRunning(PROCESS_CONTROLEUR))
            {
                // délai du contrôleur : cinq périodes, comme ProcessReponseSynchro
                ProcessRunning.startProcess(PROCESS_CONTROLEUR, ConfigAControler.toArgs(Path.GetFileNameWithoutExtension(applicationName), _intervalReponseOK * 5));
            }
        }

        /// <summary>Arrête les signaux automatiques, et le contrôleur quand stopControleur.</summary>
        public static void stop(bool stopControleur)
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            if (stopControleur) ProcessTools.KillProcess(PROCESS_CONTROLEUR);
        }
    }
}
