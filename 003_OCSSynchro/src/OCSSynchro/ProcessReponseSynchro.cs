/*
 * Keeps this process reporting that it is alive, and can start or stop a separate
 * ProcessControleur monitor. All state is static. The first signalReponseOK while reporting is
 * active creates _reponse, and signalReponseOKIfNecessary sends nothing until that first explicit
 * signal exists. stop, stopReponse and startReponse only switch _activeReponse, while
 * startSignalReponseOK and stopSignalReponseOK drive the separate automatic reporting in
 * ProcessAControler.
 */
using QUAMERA;

namespace OCSSynchro
{
    public class ProcessReponseSynchro
    {

        private static ProcessReponse _reponse = null;
        static bool _activeReponse = true;

        static string _monitorProcessName = "ProcessControleur";
        static bool isTimeToSendASignalreponseOK()
        {
            return (_reponse != null) && _reponse.lastSignal_passedHalfReponseOKInterval;
        }

        /// <summary>
        /// Seconds between OK signals: config.periodeGetDatasSec once the configuration is loaded,
        /// else 20.
        /// </summary>
        public static int intervalReponseOK
        {
            get
            {
                if (ConfigSynchro.config != null)
                {
                    return ConfigSynchro.config.periodeGetDatasSec;
                }
                else
                {
                    return 20;
                }
            }
        }

        /// <summary>
        /// Starts the monitor only if no process of that name is running. It passes this program's
        /// name and a limit of five intervals, for example 100 with the default 20.
        /// </summary>
        public static void startProcessMonitor()
        {
            if (!ProcessTools.processIsRunning(_monitorProcessName))
            {
                QUAMERAConsole.WriteLine("Le process contrôlé lance le contrôleur " + _monitorProcessName);
                string args = ConfigAControler.toArgs(QUAMERAFileNameFunctions.GetApplicationNameNoExt(), intervalReponseOK*5);
                ProcessRunning.startProcess(_monitorProcessName, args);
            }
        }

        public static void start(bool v_startProcessMonitor)
        {
            _activeReponse = true;
            if (v_startProcessMonitor)
            {
                startProcessMonitor();
            }
        }

        public static void signalReponseOKIfNecessary()
        {
            if (isTimeToSendASignalreponseOK()) signalReponseOK();
        }

        public static void signalReponseOK()
        {
            // While reporting is off, signals are dropped and no ProcessReponse is created.
            if (!_activeReponse) return;
            if (_reponse == null)
            {
                _reponse = new ProcessReponse(intervalReponseOK, false, QUAMERAFileNameFunctions.GetApplicationName());
            }
            _reponse.signalReponseOK();
        }

        internal static void stop(bool stopMonitor)
        {
            _activeReponse = false; 
            if (stopMonitor) ProcessTools.KillProcess(_monitorProcessName);
        }

        internal static void stopReponse()
        {
            _activeReponse = false;
            QUAMERAConsole.WriteLine("ProcessReponse : Réponse désactivé");
        }
        internal static void startReponse()
        {
            _activeReponse = true;
            QUAMERAConsole.WriteLine("ProcessReponse : Réponse activé");
        }

        internal static void startSignalReponseOK()
        {
            QUAMERAConsole.WriteLine("ProcessReponse : Réponse automatique démarrée", QUAMERAConsole.LogLevel.Logall);
            ProcessAControler.setIntervalReponseOK(intervalReponseOK);
            ProcessAControler.start(false);
        }

        internal static void stopSignalReponseOK()
        {
            QUAMERAConsole.WriteLine("ProcessReponse : Réponse automatique arrêtée", QUAMERAConsole.LogLevel.Logall);
            ProcessAControler.stop(false);
        }
    }
}
