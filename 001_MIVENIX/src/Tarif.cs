/*
 * Loads one tariff row, holding the price and payment rules for a regime and a prestation, into
 * public fields, and offers static queries over an individual's tariffs. Each public load builds
 * SQL that selects the trimester's price column as tarif; for example, trimester 3 gives "SELECT
 * Tarif3 as tarif". It then passes the SQL to the private loadFromBase, which takes the first row
 * or throws tarifNotFound, and that calls loadFromRow to map the columns to fields. The nested
 * DaysCheck keeps, as seven flags parsed from a string, the weekdays on which a reservation is
 * blocking.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIVENIX
{
	/// <summary>
	/// Tarif
	/// </summary>
	public class Tarif
	{
		public enum PaiementType	{ postpaiement, prepaiement, postpaiement_if_prelevement};
		
		public int id;
		public int Prestation;
		public int regime;
		public bool Forfait;
		public bool Prepaiement;
		public bool PostPaiementIfPrelevement;
		public bool debitResa;
		public int NJoursSemaine;
		public decimal Montant;
		public bool useQuotientfamilial;
		public bool boissonAdd;
		
		/// <summary>
		/// Blocking-day flags for this tariff, filled from DAYS_RESA_BLOQUANT and all false until
		/// loaded.
		/// </summary>
		DaysCheck daysResa_ = new DaysCheck();
		
		internal class DaysCheck 
		{
			/// <summary>
			/// Indexes 0 to 6, where index i matches day number i+1 as returned by DayOfWeekToInt.
			/// </summary>
			bool[] daysCheck = new bool[7];

			/// <summary>
			/// Writes one '1' or '0' per flag, the same seven-character form that fromString
			/// accepts.
			/// </summary>
			public override string ToString()
			{
				string ss= "";
				for (int i = daysCheck.GetLowerBound(0); i <= daysCheck.GetUpperBound(0); i++)
					if (daysCheck[i]) ss += "1";
					else ss += "0";
				return ss ;
			}
			public void fromString(string value)
			{
				// Any length other than 7 clears every day. With exactly 7 characters, only '1'
				// sets a day, so "1100000" checks indexes 0 and 1, and any other character
				// unchecks its day.
				if (value.Length != 7)
					setAlldaysChecked(false);
				else
				{
				  for (int i = 0; i < value.Length; i++)
					daysCheck[i] = value[i] == '1';
				}
			}
			//--------------------------------
			public void setAlldaysChecked(bool value)
			{
				for (int i = daysCheck.GetLowerBound(0); i <= daysCheck.GetUpperBound(0); i++)
					daysCheck[i] = value ;
			}

			//--------------------------------

			public bool dayofWeekIsChecked(DateTime adate)
			{
				// A day number outside 1..7 returns false instead of indexing out of range, and
				// day 1 reads index 0.
				int i = QUAMERA.QUAMERADateTime.DayOfWeekToInt(adate);
				if (i > 7 || i < 1)
					return false;
				return daysCheck[i-1];
			}
		}
		//--------------------------------
		public bool resaBloquant(DateTime aDay) 
		{
			return daysResa_.dayofWeekIsChecked(aDay);
		}
		//--------------------------------
		public PaiementType paiementType
		{
			get
			{
				// PostPaiementIfPrelevement takes precedence over Prepaiement, so with both true
				// the type is postpaiement_if_prelevement. The type is prepaiement only when
				// Prepaiement is true and PostPaiementIfPrelevement is false.
				if (this.PostPaiementIfPrelevement)
					return PaiementType.postpaiement_if_prelevement;
				else if (this.Prepaiement == false)
					return PaiementType.postpaiement;
				else return PaiementType.prepaiement;
			}
		}
		//--------------------------------
        public void LoadFromBase_individu(DataConnectionMIVENIX dataConnection, int vtrimestre, int individu, int vprestation)
		{
            // Goes through the individual's regime. For example, individu 12, prestation 4 and
            // trimester 2 select Tarif2 as tarif from the TARIF rows whose regime equals that
            // individual's regime.
            string sql = "SELECT Tarif" + vtrimestre.ToString() +
                     " as tarif, t.*  from TARIF t " +
                     " join individu i on i.regime = t.regime " +
                     " where i.id = " + individu.ToString() + " and t.prestation=" + vprestation.ToString();
            loadFromBase(dataConnection, sql);
		}
		//--------------------------------
        public void LoadFromBase(DataConnectionMIVENIX dataConnection, int vtrimestre, int vregime, int vprestation)
		{
            string sql = "SELECT Tarif" + vtrimestre.ToString() +
					 " as tarif, t.*  from TARIF t " +
					 " where t.REGIME=" + vregime.ToString() + " and prestation=" + vprestation.ToString();
            loadFromBase(dataConnection, sql);
		}
		//--------------------------------
        public void loadFromBase(DataConnectionMIVENIX dataConnection, int Tarifid, int vtrimestre)
		{
            // Looks up by tariff id, where the trimester only chooses which price column becomes
            // Montant.
            string sql = "SELECT Tarif" + vtrimestre.ToString() +
					 " as tarif, t.*  from TARIF t " +
					 " where t.id=" + Tarifid.ToString();
            loadFromBase(dataConnection, sql);
		}
		//--------------------------------
        private void loadFromBase(DataConnectionMIVENIX dataConnection, string sql)
		{
			DataTable dTable;

			dTable = dataConnection.Select(sql);
			// A null or empty result throws AccesException(tarifNotFound), and when there are
			// several rows only the first one is used.
			if (dTable == null ||dTable.Rows.Count == 0)
				throw new AccesException(codeAcces.tarifNotFound);
			loadFromRow(dTable.Rows[0]);
		}
		//--------------------------------
		private void loadFromRow(DataRow r) 
		{
			// ID, PRESTATION and REGIME are cast without a null test, so they must hold non-null
			// ints. The other columns keep the field's current value when they are null.
			id = (int)r["ID"];
			Prestation = (int)r["PRESTATION"];
			regime = (int)r["REGIME"];
			if (r["FORFAIT_TICKET"] != DBNull.Value)
				Forfait = (int)r["FORFAIT_TICKET"] == 1;

			if (r["PREPAIEMENT"] != DBNull.Value)
				Prepaiement = (int)r["PREPAIEMENT"] == 1;
			// The column's existence is checked because some queries, such as the one in
			// getTarifsRestoIndividu, do not select this column.
			if (r.Table.Columns.Contains("POSTPAIEMENT_IF_PRELEV") && !r.IsNull("POSTPAIEMENT_IF_PRELEV"))
				PostPaiementIfPrelevement = (int)r["POSTPAIEMENT_IF_PRELEV"] == 1 ;
            if (r["DEBIT_RESA"] != DBNull.Value)
				debitResa = (int)r["DEBIT_RESA"] == 1;
			if (r["NB_JOUR_SEM"] != DBNull.Value)
				NJoursSemaine = (int)r["NB_JOUR_SEM"];
			if (r["Tarif"] != DBNull.Value)
				Montant = (decimal)r["Tarif"];
			// The value goes to DaysCheck.fromString, so anything not exactly seven characters
			// long clears every blocking day.
			if (r["DAYS_RESA_BLOQUANT"] != DBNull.Value)
				daysResa_.fromString(r["DAYS_RESA_BLOQUANT"].ToString() );
			if (r.Table.Columns.Contains("USE_QUOTIENT_FAMILIAL") && !r.IsNull("USE_QUOTIENT_FAMILIAL"))
				useQuotientfamilial = (int)r["USE_QUOTIENT_FAMILIAL"] == 1;
			// Requires generalParams to be assigned. The column is read only when the general
			// boissonAdd setting is on, with false as the fallback.
			if (CheckAccesGeneralParams.generalParams.boissonAdd)
				boissonAdd = QUAMERA.QUAMERADataRow.getbool_ifNotNullAndExists(r, "boissonadd", false);

		}
		public static List<Tarif> getTarifsRestoIndividu(DataConnectionMIVENIX dataConnection, int individu, int vtrimestre)
		{
			List<Tarif> tarifs = new List<Tarif>();
			 // Builds one Tarif per TARIF row of the individual's regime, across all prestations
			 // and with no year filter. The select list covers every column that loadFromRow reads
			 // unconditionally, and an individual with no tariff yields an empty list.
			 string sql = "SELECT t.ID ,Tarif" + vtrimestre.ToString() +
						" as tarif, t.PRESTATION, i.REGIME , t.PREPAIEMENT, t.FORFAIT_TICKET, NB_JOUR_SEM, DEBIT_RESA , DAYS_RESA_BLOQUANT " +
						" from TARIF t join individu i on i.regime = t.regime where i.id = " + individu.ToString();
			DataTable dTable = dataConnection.Select(sql);
			foreach (DataRow r in dTable.Rows)
			{
				Tarif tarif = new Tarif();
				tarif.loadFromRow(r);
				tarifs.Add(tarif);
			}
			return tarifs;
		}
		//--------------------------------
		public static bool hasTarifTicket(DataConnectionMIVENIX dataConnection, int individu)
		{
			// Ticket tariffs are those with forfait_ticket = 2, while hasTarifForfait passes 1.
			return hasTarifTicketForfait(dataConnection, individu, 2);
		}
		//--------------------------------
		public static bool hasTarifForfait(DataConnectionMIVENIX dataConnection, int individu)
		{
			return hasTarifTicketForfait(dataConnection, individu, 1);
		}

		//--------------------------------
		private static bool hasTarifTicketForfait(DataConnectionMIVENIX dataConnection, int individu, int sous_service)
		{
			// Limited to prestations of service 1 and to the current year read from
			// PARAMETRES_GENERAUX. The first matching tariff id is tested with > 0.
			string sql = 
			" select t.id from TARIF t join PRESTATION p on t.PRESTATION = p.id join INDIVIDU i on t.REGIME = i.REGIME " +
			"  where t.forfait_ticket = " + sous_service.ToString() + " and  p.service=1  " +
			" and annee = (select ANNEECOURANTE from PARAMETRES_GENERAUX) " +
			" and i.id=" + individu.ToString() ;
 
			return dataConnection.SelectInt(sql) > 0;
		}
		//--------------------------------
		public static int getTarifTicketForfaitOfPrestation(DataConnectionMIVENIX dataConnection, int individu, int prestationID)
		{
			string sql =
			" select t.FORFAIT_TICKET from TARIF t join PRESTATION p on t.PRESTATION = p.id join INDIVIDU i on t.REGIME = i.REGIME " +
			"  where  t.prestation = " + prestationID.ToString()  +
			" and annee = (select ANNEECOURANTE from PARAMETRES_GENERAUX) " +
			" and i.id=" + individu.ToString();

			// Returns the FORFAIT_TICKET code of the individual's current-year tariff for that
			// prestation, which is 1 for forfait and 2 for ticket by the mapping above.
			return dataConnection.SelectInt(sql);
		}
        //--------------------------------
        public static bool hasTarifCafet(DataConnectionMIVENIX dataConnection, int individu)
        {
            // Same test as hasTarifTicketForfait, but for service 5 and with any forfait_ticket
            // value.
            string sql =
            " select t.id from TARIF t join PRESTATION p on t.PRESTATION = p.id join INDIVIDU i on t.REGIME = i.REGIME " +
            "  where  p.service= " + 5 + " and t.annee = " +
            " (select ANNEECOURANTE from PARAMETRES_GENERAUX) " +
            " and i.id=" + individu.ToString();

            return dataConnection.SelectInt(sql) > 0;
        }
    }
}
