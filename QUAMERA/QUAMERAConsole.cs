using System;
using System.IO;
using System.Text;

namespace QUAMERA
{
    /// <summary>Texte d'une ligne de log, passé aux abonnés de QUAMERAConsole.OnText.</summary>
    public class MsgEventArgs : EventArgs
    {
        public string msg;
    }

    public delegate void MsgEventHandler(object sender, MsgEventArgs e);

    /// <summary>
    /// Log de l'application : console, fichier log (si Create l'a ouvert) et événement OnText.
    /// Un message est écrit quand son niveau est inférieur ou égal à logLevel.
    /// </summary>
    public static class QUAMERAConsole
    {
        /// <summary>
        /// Niveaux de log, du plus important au plus bavard. Plusieurs noms pour un même niveau :
        /// le premier nom de chaque niveau est celui écrit dans config.xml.
        /// </summary>
        public enum LogLevel
        {
            /// <summary>Toujours écrit : erreurs et messages importants</summary>
            LogNone = 0, ERROR = LogNone, logError = LogNone, HIGH = LogNone, Log_Important = LogNone, INFOS = LogNone,
            /// <summary>Messages normaux</summary>
            Info = 1, INFO = Info, log_normal = Info, Log_Normal = Info, log_info = Info, Log_Info = Info, LogToFile = Info,
            /// <summary>Détails</summary>
            log_detail = 2, INFO2 = log_detail,
            /// <summary>Mise au point</summary>
            DEBUG = 3, log_debug = DEBUG, INFO3 = DEBUG,
            /// <summary>Tout</summary>
            LogFull = 4, All = LogFull, Logall = LogFull
        }

        private static readonly object _lock = new object();
        private static string _logFile = null;
        private static bool _toConsole = true;
        private static bool _withDateTime = true;
        private static LogLevel _logLevel = LogLevel.Info;

        public static LogLevel logLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        /// <summary>Chaque ligne écrite est aussi envoyée aux abonnés.</summary>
        public static event MsgEventHandler OnText;

        /// <summary>
        /// Ouvre le log : logFile (écrit en fin de fichier), console oui/non, fichier oui/non, niveau,
        /// taille maxi du fichier en Ko (au-delà il est renommé en .old au démarrage), date et heure en tête de ligne.
        /// </summary>
        public static void Create(string logFile, bool toConsole, bool toFile, LogLevel level, int maxSizeKo, bool withDateTime)
        {
            lock (_lock)
            {
                _toConsole = toConsole;
                _withDateTime = withDateTime;
                _logLevel = level;
                _logFile = toFile ? logFile : null;
                if (_logFile != null && File.Exists(_logFile) && new FileInfo(_logFile).Length > (long)maxSizeKo * 1024)
                {
                    try
                    {
                        File.Delete(_logFile + ".old");
                        File.Move(_logFile, _logFile + ".old");
                    }
                    catch (Exception e) { Console.WriteLine("Log " + _logFile + " : " + e.Message); }
                }
            }
        }

        /// <summary>Ferme le log fichier (la console reste).</summary>
        public static void Unload()
        {
            lock (_lock) { _logFile = null; }
        }

        public static void WriteLine(string msg)
        {
            write(msg, LogLevel.LogNone, true);
        }

        public static void WriteLine(string msg, LogLevel level)
        {
            write(msg, level, true);
        }

        public static void Write(string msg)
        {
            write(msg, LogLevel.LogNone, false);
        }

        public static void Write(string msg, LogLevel level)
        {
            write(msg, level, false);
        }

        private static void write(string msg, LogLevel level, bool newLine)
        {
            if (level > _logLevel) return;
            string ligne = _withDateTime ? DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + msg : msg;
            lock (_lock)
            {
                if (_toConsole)
                {
                    if (newLine) Console.WriteLine(ligne); else Console.Write(ligne);
                }
                if (_logFile != null)
                {
                    try { File.AppendAllText(_logFile, newLine ? ligne + Environment.NewLine : ligne, Encoding.UTF8); }
                    catch (Exception e) { Console.WriteLine("Log " + _logFile + " : " + e.Message); }
                }
            }
            MsgEventHandler h = OnText;
            if (h != null) h(null, new MsgEventArgs { msg = ligne });
        }

        /// <summary>Copie du fichier log (même dossier) ; "" s'il n'y a pas de fichier log.</summary>
        public static string copyOfFileLog()
        {
            lock (_lock)
            {
                if (_logFile == null || !File.Exists(_logFile)) return "";
                string copie = _logFile + "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".copy";
                File.Copy(_logFile, copie, true);
                return copie;
            }
        }
    }
}
