/*
 * Holds access-check settings read from several configuration tables and exposes most of them as
 * read-only flags. loadFrombase runs one query per setting, each in its own try block, so a
 * failing query affects only that setting, and it ends by calling loadNotCheckFromBase. The three
 * NotCheck switches and a lastchange timestamp come from the first row of PARAM_CHECKACCES, and
 * loadNotCheckFromBaseIfChange compares that timestamp so it reloads them only when the timestamp
 * has moved. A shared instance is published through the static generalParams field, which Tarif
 * reads while loading rows, so it must be assigned before any tariff is loaded.
 */
using System;
using System.Data;

namespace MIVENIX
{
	/// <summary>
	/// Params généraux
	/// </summary>
    public class CheckAccesGeneralParams
	{
        #region membres privés
        private bool _calendrierIsActif = false;

		private bool _alarmCreditRepasExists;

		bool _bloquer_debiteur_forfait;
		bool _compteurForMidiSoir;
		bool _resaCheckFinance;
		bool _checkCongeOnRegime;
		bool _usePrestationNoControl;
        bool _restoUseMaxPass;
		bool _ATBActif;
		int _resaNJoursAvant;
		int _resaNJoursApres;
		bool _boissonAdd;

		bool _NotCheckDroit;
		bool _NotCheckAcces;
		bool _NotCheckResaObligatoire;
		bool _badgeTempoActif;
		/// <summary>
		/// Starts at DateTime(0), which is DateTime.MinValue, so the first
		/// loadNotCheckFromBaseIfChange call reloads unless the stored lastchange equals that
		/// value.
		/// </summary>
		DateTime _NotChecklastChange = new DateTime(0); //date de la derniere modif des params ( pour reload )
		#endregion

		#region Accesseurs
		public bool bloquer_debiteur_forfait { get { return _bloquer_debiteur_forfait; } }
        public bool calendrierIsActif() { return _calendrierIsActif; }
        public bool alarmCreditRepasExists { get { return _alarmCreditRepasExists; } }
        public bool ATBActif { get { return _ATBActif; } }
		public bool compteurForMidiSoir { get { return _compteurForMidiSoir; } }
		public bool resaCheckFinance  { get { return _resaCheckFinance; } }
		public int  resaNJoursAvant { get { return _resaNJoursAvant; }  }
		public int  resaNJoursApres { get { return _resaNJoursApres; } }
		public bool usePrestationNoControl  { get { return _usePrestationNoControl; } }
		public bool badgeTempoActif { get { return _badgeTempoActif; } }
        public bool restoUseMaxPass { get { return _restoUseMaxPass; } }
       
		/// <summary>
		/// The three setters take the static lockChange, so writes through these setters are
		/// serialized across every instance, while the getters do not lock.
		/// </summary>
		public bool NotCheckDroit { get { return _NotCheckDroit; } set { lock(lockChange) _NotCheckDroit = value; } }
		public bool NotCheckAcces { get { return _NotCheckAcces; } set { lock(lockChange) _NotCheckAcces = value; } }
		public bool NotCheckResaObligatoire { get { return _NotCheckResaObligatoire; } set { lock(lockChange) _NotCheckResaObligatoire = value; } }
		public bool boissonAdd { get { return _boissonAdd; } }
		#endregion

		public void loadFrombase(DataConnectionMIVENIX dataConnection)
		{
			try
			{
				// A count query becomes a flag: any row in CALENDRIER_ACCES turns the calendar on.
				// On a query error the flag is forced back to false rather than kept.
				_calendrierIsActif = dataConnection.SelectInt("select count(*) as N from CALENDRIER_ACCES") > 0;
			}
			catch
			{
				_calendrierIsActif = false;
			}
			
			try
            {
                _ATBActif = dataConnection.SelectInt("select count(*) as N from LECTEUR where ATB_ACTIF = 1 ") > 0;
            }
            catch
            {
                _ATBActif = false;
            }
			try
			{

                // From here on an empty catch keeps the field's previous value when its query
                // fails, which is false or 0 on a first load.
                _alarmCreditRepasExists = dataConnection.SelectInt("select count(*) from REGIME where ALARM_CREDITREPAS > 0 ") > 0;

			}
			catch { }
			try
			{

                // Only the value 1 sets this flag, so 2 or -1 leave it false, unlike the > 0 tests
                // used for BADGE_TEMPO_ACTIF and RESTO_USE_MAX_PASS.
                _bloquer_debiteur_forfait = dataConnection.SelectInt("select bloquer_debiteur_forfait from PARAMETRES_GENERAUX") == 1;

			}
			catch { }

			try
			{

                _compteurForMidiSoir = dataConnection.SelectInt("select COMPTEUR_MIDI_SOIR from PARAMETRES_GENERAUX") == 1;

			}
			catch { }

			try
			{
                _resaCheckFinance = dataConnection.SelectInt("select RESA_CHECK_FINANCE  from PARAM_APPLI")  == 1;

			}
			catch { }
			try
			{
              
				_usePrestationNoControl = dataConnection.SelectInt("select count(*) as N from PRESTATION where NO_CONTROL = 1") > 0;
			}
			catch { }
			try
			{

                // The day counts are stored exactly as read, with no range check, and a failed
                // read leaves the previous count.
                _resaNJoursApres =  dataConnection.SelectInt("select N_JOURS_APRES  from PARAM_RESA");

			}
			catch { }
			try
			{

                _resaNJoursAvant = dataConnection.SelectInt("select N_JOURS_AVANT  from PARAM_RESA");

			}
			catch { }
			try
			{

                _badgeTempoActif = dataConnection.SelectInt("select BADGE_TEMPO_ACTIF  from PARAM_APPLI") > 0;

			}
			catch { }
            try
            {

                _restoUseMaxPass = dataConnection.SelectInt("select RESTO_USE_MAX_PASS from PARAM_APPLI") > 0;

            }
            catch { }
            try
			{

                _boissonAdd = dataConnection.SelectInt("select boissonAdd from PARAM_APPLI") == 1;

			}
			catch { }

			try
			{
                // Reset first so that an empty CONGE table, or a failure of either query, leaves
                // the flag false. Otherwise the flag takes the RESA_CHECK_FINANCE value from
                // PARAM_APPLI.
                _checkCongeOnRegime = false;
                if (dataConnection.SelectInt("select count(*) from CONGE") > 0)
                    _checkCongeOnRegime = dataConnection.SelectInt("select RESA_CHECK_FINANCE  from PARAM_APPLI") == 1;

			}
			catch { }

			// Also refreshes _NotChecklastChange, so a later loadNotCheckFromBaseIfChange reports
			// no change until the table's timestamp moves.
			loadNotCheckFromBase(dataConnection);
		}

		//--------------------------------------------------
		public void loadNotCheckFromBase(DataConnectionMIVENIX dataConnection)
		{
            // A missing or empty table leaves the switches untouched. Only the first row counts,
            // and an exception partway through keeps the fields already assigned.
            if (dataConnection.tableExists("PARAM_CHECKACCES"))
            {
                try
                {
                    DataTable dt = dataConnection.Select("select * from PARAM_CHECKACCES");
                    if (dt.Rows.Count > 0)
                    {
                        this._NotCheckAcces = QUAMERA.QUAMERADataRow.getInt(dt.Rows[0], "NotCheckAcces") == 1;
                        this._NotCheckDroit = QUAMERA.QUAMERADataRow.getInt(dt.Rows[0], "NotCheckDroit") == 1;
                        this._NotCheckResaObligatoire = QUAMERA.QUAMERADataRow.getInt(dt.Rows[0], "NotCheckResaObligatoire") == 1;
                        this._NotChecklastChange = QUAMERA.QUAMERADataRow.getDateTime(dt.Rows[0], "lastchange");
                    }
                }
                catch
                {
                }
            }
		}
		//--------------------------------------------------
		public bool loadNotCheckFromBaseIfChange(DataConnectionMIVENIX dataConnection)
		{
			bool ischanged = false;
            if (dataConnection.tableExists("PARAM_CHECKACCES"))
            {
                try
                {
                    // Any difference, earlier or later, triggers a full reload. True is still
                    // returned when that reload then fails silently inside its own catch.
                    if (dataConnection.SelectDateTime("select lastchange from PARAM_CHECKACCES") != this._NotChecklastChange)
                    {
                        ischanged = true;
                        loadNotCheckFromBase(dataConnection);
                    }
                }
                catch
                {
                }
            }
			// False when the table is missing, the timestamp is unchanged, or the timestamp query
			// throws.
			return ischanged;
		}
		// le plus simple : static pour accéder aux paramGenereaux
		public static CheckAccesGeneralParams generalParams;

		/// <summary>
		/// Static, so this single lock covers the NotCheck setters of every instance.
		/// </summary>
		private static object lockChange = new object();

	}
}
