/*
 * Polls the shared static restartProgram flag every 5 seconds on a thread-pool timer and raises
 * onDoRestart once when the flag is set.
 */
using System;

namespace OCSSynchro
{
    public class RestartSynchro
    {

        System.Threading.Timer _timer;
        const int _delayCheck_ms = 5000;
        public event System.EventHandler onDoRestart;
        static object lockRestartprogram = new object();
        static bool _restartprogram = false;
        public static bool restartProgram
        {
            get { return _restartprogram; }
            set { lock (lockRestartprogram) { _restartprogram = value; } }
        }

        public RestartSynchro()
        {
            if (_timer == null)
            {
                _timer = new System.Threading.Timer(check, null, _delayCheck_ms, _delayCheck_ms);
            }
            else
            {
                _timer.Change(_delayCheck_ms, _delayCheck_ms);
            }
        }
        void check(object state)
        {
            if (restartProgram)
            {
                // With no handler attached, the timer keeps polling. With a handler, the timer is
                // stopped first, so the event fires only once.
                if (onDoRestart != null)
                {
                    _timer.Change(-1, -1);
                    onDoRestart(this, null);
                }
            }
        }

 
        

        /// <summary>
        /// Compares the lower-cased message with the exact connection-failure text that
        /// WEBClientOCSSynchro also checks.
        /// </summary>
        public bool isErrorForRestart(string error)
        {
            return error.ToLower() == "impossible de se connecter au serveur distant";
        }

    }
}
