/*
 * CompteurQUAMERA ties a counter's settings to a display and computes its count from the database.
 * Restauration counters count passages on their readers, narrowed to a prestation when one is set;
 * other services count meal reservations. CompteurManager starts every counter and runs a one-shot
 * timer that re-arms after each tick. On each tick, under a static lock, it recounts only when a
 * newer passage ID or a new reservation meal date shows up. It then writes changed counts to the
 * displays and raises OnCountChange. checkCountForce recounts without those conditions and forces
 * a redraw.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.Windows.Forms;

using QUAMERA;
using System.Runtime.CompilerServices;


namespace MIVENIX
{
  public class CompteurQUAMERA : Periph, CompteurQUAMERADisplayInterface
    {
      private CompteurQUAMERADisplayInterface _displayCompteur;
      private int _currentRepas = 0;
      private int[] _readerList;
      private int _prestation;

        public int prestation
        {
            get { return _prestation; }
        }
      /// <summary>
      /// Never changed in this class; it is passed as-is to the passage count queries.
      /// </summary>
      private bool _withPassageRegul = true;
      /// <summary>
      /// Starts at -1 so that the first computed count differs from it and gets written.
      /// </summary>
      private int _currentCount = -1;
      private bool _decompteResa = false;

      private int _idTouchPanel = -1;


        /// <summary>
        /// Writes only when the value changed, with no forced redraw.
        /// </summary>
        public bool displayCount(int value)
        {
          return displayCount(value,false);
        }


        /// <summary>
        /// The device is written only when the value differs or a redraw is forced, and each write
        /// result sets the online or offline state. The value is stored even when no display is
        /// attached, but not when the write fails, so it is sent again at the next check.
        /// </summary>
        public bool displayCount(int value,bool forceDisplay)
        {
           bool retour = true;
            if (_displayCompteur != null)
            {
                if (forceDisplay || (_currentCount != value))
                {
                    retour = _displayCompteur.displayCount(value);
                    // The online/offline state changes only when a write was actually attempted.
                    if (retour==false ) state = States.offline ;
                    else state = States.online;
                    
                }
            }
            if (retour) _currentCount = value;
            return retour;
           
        }

        public int currentCount { get { return _currentCount; } }

        public CompteurQUAMERA(CompteurQUAMERADisplayInterface v_displayCompteur)
            : base(0)
        {
            typePeriph = type.compteur;
            _displayCompteur = v_displayCompteur;
        }

        public CompteurQUAMERA(CompteurQUAMERADisplayInterface v_displayCompteur,int[] v_readerList)
            : base(0)
        {
            typePeriph = type.compteur ;
            _displayCompteur = v_displayCompteur;
            _readerList = v_readerList;
        }

        public CompteurQUAMERA(CompteurConfig config)
            : base(config.id)
        {
            this.typePeriph = type.compteur;
            // With an empty designation, the name is built from the id and port: id 12 on com 3
            // gives "Compteur 12 com3".
            if (config.designation != "") name = config.designation;
            else if (config.com != 0) name ="Compteur " + Id.ToString() + " com" + config.com.ToString();
            else name = "Compteur " + Id.ToString();
            this._idTouchPanel = config.idTouchPanel;
            // Virtual counters and touch-panel counters draw on a control; otherwise a COM port
            // gives a serial display. When neither applies, no display is created, start and stop
            // will then fail and test reports a failure.
            if (config.virtuel ||config.idTouchPanel != 0)  _displayCompteur = new CompteurQUAMERADisplayOnControl(name, (Control)null);
            else if (config.com != 0) _displayCompteur = new CompteurQUAMERASerial(config.com);
            // The reader list is the deduplicated, parsed form of the config string.
            this._readerList = config.getLecteurs();
            // The numeric service from the config is cast straight to the Service enum.
            this._service = (Service)config.service ;
            _prestation = config.prestation;
            _decompteResa = config.decompte;
        }

        private int[] getReaderIDList()
        {
            // A null reader list gives an empty array, so the count queries always receive a list.
            if (this._readerList == null) return new int[0];
            return this._readerList;
        }

        
        public int getCountPassage(DataConnectionOCS vdataconnection)
        {
             // Restauration counts passages on this counter's readers. Any other service counts
             // reservations of the meal, using the decompte flag and the prestation.
             if (base.service == Service.restauration)
             {
					if (prestation != 0)
						return DataOCSLoader.getCountPassageOfPrestation(vdataconnection, this._service, this._withPassageRegul, this.getReaderIDList(), _prestation);
					else
						return DataOCSLoader.getCountPassage(vdataconnection, this._service, this._withPassageRegul, this.getReaderIDList());
             }
             else return CompteurResaDejeuner.getCountResasOfDejeuner(vdataconnection,_decompteResa ,prestation); 
        }

        /// <summary>
        /// Static, so one highest-seen passage ID is shared by every counter and manager in the
        /// process.
        /// </summary>
        private static long _lastPassageID = 0;
        private static object lock_lastPassageID = new object();

        /// <summary>
        /// Test si les comptages doivent être effectués en tenant compte de l'ID du passage (rapidité)
        /// </summary>
        /// <param name="vdataconnection">Connexion Base</param>
        /// <returns>true = Comptages à effectuer</returns>
        public static bool newPassageAdded(DataConnectionOCS vdataconnection)
        {
            long lastPassageIDFromBase = DataOCSLoader.lastPassageAdded(vdataconnection);

            // Returns true only when the database ID has grown. For example, stored 500 and
            // database 503 stores 503 and returns true; a following call that still reads 503
            // returns false.
            if (lastPassageIDFromBase > _lastPassageID)
            {
                lock (lock_lastPassageID)
                {
                    _lastPassageID = lastPassageIDFromBase;
                }

                return true;
            }
            return false;
        }

        public bool start()
        {
            // Calling this without a display, when neither COM nor virtual/touch panel was
            // configured, throws NullReferenceException.
            if (_displayCompteur.start())
            {
                state = States.online;
                return true;
            }
            
            {
                state = States.offline;
                return false;
            }
        }

        public void stop()
        {
            _displayCompteur.stop();
        }

        public override bool test()
        {
            // Sans affichage (ni port COM, ni virtuel, ni écran tactile), le test est un échec.
            return _displayCompteur != null && _displayCompteur.test();
        }

        public override string ToString()
        {
            string retour = "";

            // Each part is appended only when it is set: id, name, prestation, reservation count
            // flag, readers, display.
            if (_id != 0) retour = _id.ToString() + " - ";
            if (_name != "") retour = retour + _name.ToString() + " - ";
            
            retour = retour + " - Service " + OCSCommon.serviceToString(service);

            if (_prestation != 0) retour = retour + " - Prestation : " + _prestation.ToString();


            if (_decompteResa) retour +=" - Decompte des réservations ";

            if (_readerList != null && _readerList.Length != 0)
            {
                retour += " - Lecteurs : ";
                foreach (int val in _readerList)
                {
                    retour = retour + val.ToString() + " , "; 
                }
            }

            if (_displayCompteur != null) retour = retour + " - Affichage sur : " + _displayCompteur.ToString();
            return retour;
        }

        public int idTouchpanel
        {
            get { return _idTouchPanel; }
        }
    
    }

	public class CompteurManager
	{
		public event CountChangeEventDelegate OnCountChange;
		private List<CompteurQUAMERA> _compteurList;
		private System.Threading.Timer _timer;
		private DataConnectionOCS _dataConnection;
		/// <summary>
		/// Compared with the reservation meal date read on each check; any difference triggers a
		/// recount and stores the new date.
		/// </summary>
		private DateTime _currentDateRepasResa=DateTime.Now ;
		private bool _threadtest;
		/// <summary>
		/// The first manager created becomes the default; later ones do not replace it.
		/// </summary>
		public static CompteurManager compteurManagerDefaut = null;
		private int _timerInterval_ms = 1000;
        /// <summary>
        /// Static, so timer ticks and forced checks of all managers never run checkCount at the
        /// same time.
        /// </summary>
        private static object lock_checkCount = new object();

        public List<CompteurQUAMERA> compteurList { get { return _compteurList; } }
		public CompteurManager (DataConnectionOCS vdataConnection,List<CompteurQUAMERA> v_compteurList)
		{
			_compteurList = v_compteurList;
			_dataConnection = vdataConnection;
			if ( compteurManagerDefaut == null ) compteurManagerDefaut = this ;
		}



		public void start()
		{
			// With a null or empty list, nothing starts and no timer is created.
			if ( _compteurList != null && _compteurList.Count > 0 )
			{
				foreach (CompteurQUAMERA compteur in _compteurList)
				{
					try
					{
						// Each start is caught separately, so one failing display does not stop
						// the others from starting.
						compteur.start();
					}
                    catch(Exception exp)
                    {
                        QUAMERAConsole.WriteLine("Erreur au démarrage du compteur :" + exp.Message);
                    }
				}

				// A period of -1 makes the timer fire once; each tick re-arms it.
				if ( _timer != null ) _timer.Change(_timerInterval_ms, -1);
				else _timer = new System.Threading.Timer(new TimerCallback(timerCheckCountOnTimer), null, _timerInterval_ms, -1);
			}
		}


        public void stop()
        {
            try
            {
                // A null list throws here, and the catch below logs it.
                foreach (CompteurQUAMERA CompteurinList in _compteurList)
                {
                    try
                    {
                        CompteurinList.stop();
                    }
                    catch { }
                }

                if (_timer == null) return;

                // The timer is disabled before Dispose so that no new tick is queued; the tick
                // handler tolerates a disposed timer.
                _timer.Change(-1, -1);
                _timer.Dispose();
                _timer = null;
            }
            catch (Exception exp)
            {
                DisplayMsg("Erreur compteur : " + exp.Message,QUAMERAConsole.LogLevel.logError);
            }
        }

        public void displayCompteToConsole()
        {
            if (_compteurList != null)
            {
                foreach (CompteurQUAMERA CompteurinList in _compteurList)
                {
                    try
                    {
                        QUAMERAConsole.WriteLine(CompteurinList.name + " : " + CompteurinList.currentCount.ToString());
                    }
                    catch (Exception exp)
                    {
                        QUAMERAConsole.WriteLine("Erreur displayCompteToConsole " + exp.Message);
                    }
                }
            }
        }

        public String test()
        {
            string retour = "";
            foreach (CompteurQUAMERA CompteurinList in _compteurList)
                if (CompteurinList.test()) retour = retour + CompteurinList.ToString() + " : OK " + System.Environment.NewLine;
                else retour = retour + CompteurinList.ToString() + " : Echec " + System.Environment.NewLine;
            return retour;
        }

        public void checkCountForce()
        {
            lock (lock_checkCount)
            {
                checkCount(true);
            }

        }


        public int getCountfromCompteurOnTouchPanel(int readerID_touchpanel)
        {
            CompteurQUAMERA compt = getCompteurOnTouchpanel(readerID_touchpanel);
            if (compt != null) return compt.currentCount;
            // -1 means no counter is bound to that touch panel.
            return -1;
        }

        public CompteurQUAMERA getCompteurOnTouchpanel(int readerID)
        {
            // Returns the first match in list order. Counters built from a config without a touch
            // panel have id 0, and those built by the other constructors have -1, so asking for 0
            // returns the first such config counter.
            foreach (CompteurQUAMERA compt in _compteurList)
            {
                if (compt.idTouchpanel == readerID) return compt;
            }
            return null;
        }
        

        private void checkCount(bool forceCkeck)
        {
            try
            {
                if ((_dataConnection != null) && _dataConnection.isConnectionOK())
                    if (forceCkeck || CompteurQUAMERA.newPassageAdded(_dataConnection) || this.currentDateRepasResaChange())
                    {
                        foreach (CompteurQUAMERA CompteurinList in _compteurList)
                        {
                            int oldCount = CompteurinList.currentCount;
                            int countNow = 0;
                            countNow = CompteurinList.getCountPassage(_dataConnection);

                            // Writes only when the count changed, or on a forced check, which
                            // redraws even an unchanged value.
                            if (forceCkeck || (countNow != oldCount))
                            {
                                // The write result is ignored and the event is raised anyway. A
                                // failed write leaves currentCount unchanged, so the next recount
                                // still sees a difference and tries again.
                                CompteurinList.displayCount(countNow, forceCkeck);
                                if (OnCountChange != null)
                                {

                                    // The handler is copied before Invoke so that an unsubscribe
                                    // from another thread cannot null it between the check and the
                                    // call.
                                    CountChangeEventDelegate handler = OnCountChange;
                                    handler?.Invoke(CompteurinList, new CountChangeEventArgs(countNow, CompteurinList.Id));
                                }
                            }
                        }
                    }
            }
            catch (Exception exp)
            {
                // An exception from any one counter ends the loop for the remaining counters on
                // this pass.
                DisplayMsg("Erreur compteur : " + exp.Message, QUAMERAConsole.LogLevel.logError);
            }
        }

        private bool currentDateRepasResaChange()
        {
            DateTime currentDate = CompteurResaDejeuner.getCurrentDateRepasResa(_dataConnection);
            if (currentDate != _currentDateRepasResa)
            {
                _currentDateRepasResa = currentDate;
                return true;
            }
            return false;
        }

        private void timerCheckCountOnTimer(object target)
        {
            lock (lock_checkCount)
            {
				checkCount(false);
            }
            // Re-armed at 1000 ms (150 ms in thread test mode), not _timerInterval_ms, and only while
            // the manager has not been stopped; stop() may dispose the timer on another thread meanwhile.
            try { _timer?.Change(_threadtest ? 150 : 1000, -1); }
            catch (ObjectDisposedException) { }
        }

        protected void DisplayMsg(string msg, QUAMERAConsole.LogLevel msgType)
        {
            QUAMERAConsole.WriteLine(msg, msgType);
        }

        public void Threadtest(bool value)
		{
			this._threadtest = value;
			// Switches the one-shot timer to 150 ms (true) or back to 1000 ms (false); each tick keeps this choice.
			if ( _timer != null )  _timer.Change(value ? 150 : 1000, -1);
		}
	}
}
