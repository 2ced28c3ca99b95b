using System;

using System.Data;
using QUAMERA;
using QUAMERA.QUAMERAResources.Resources_QUAMERA;
using System.Resources;
namespace MIVENIX
{
    /// <summary>
    /// gestion de la réservation de repas
    /// </summary>
    public class ReservationControl
    {
        DataConnectionMIVENIX _data;

        private static object lockObject = new object();
        /// <summary>
        /// InBase means not loaded yet. After that the value is kept until
        /// forceloadgeneralParamsFrombase resets it.
        /// </summary>
        private static QUAMERABool isActive_ = QUAMERABool.InBase;

        public static bool isActive()
        { lock (lockObject) return isActive_ == QUAMERABool.True; }

        public static void loadgeneralParamsFrombase(DataConnectionMIVENIX dataConnection)
        {
            //
            // la variable est set déja chargé.
            if (isActive_ != QUAMERABool.InBase)
                return;
            QUAMERABool new_isActive_ = QUAMERABool.False;
            try
            {
                // Reservation is active when service 4 is actif and either some REPAS allows
                // booking or RESA_JOURS has rows. A failing query counts as active.
                if (dataConnection.SelectInt("select actif from SERVICE where id=4") == 1)
                {
                    if ((dataConnection.SelectInt("select count(*) as N" +
                    "   from REPAS where RESA_POSSIBLE = 1") > 0) || (dataConnection.SelectInt("select count(*) as N" +
                    " from RESA_JOURS") > 0))
                        new_isActive_ = QUAMERABool.True;
                    else
                        new_isActive_ = QUAMERABool.False;
                }
                else
                    new_isActive_ = QUAMERABool.False;
            }
            catch { new_isActive_ = QUAMERABool.True; }

            // Only the write is locked. Two concurrent loads both query the database, and the last
            // write wins.
            lock (lockObject)
            {
                if (isActive_ != new_isActive_)
                    isActive_ = new_isActive_;
            }
        }


        /// <summary>
        /// Resets the cache so the next load reads the database again.
        /// </summary>
        public static void forceloadgeneralParamsFrombase(DataConnectionMIVENIX dataConnection)
        {
            // isActive attend la fin du rechargement au lieu de lire la valeur remise à InBase
            lock (lockObject)
            {
                isActive_ = QUAMERABool.InBase;
                loadgeneralParamsFrombase(dataConnection);
            }
        }

        public ReservationControl(DataConnectionMIVENIX database)
        {
            _data = database;
            
        }
       

        /// <summary>
        /// A partir des donnees de _resa, on deduit le jour de reservation à mettre dans le champ DATE_REPAS_RESA 
        /// On set aussi le repas dans _resa
        /// </summary>
        public void loadJourReserver_fromTableResaJours(ResaInfos v_resa)
        {
            // On recupere tous les enregistrements correspondant soit a toutes les heures sinon aux heures comprises dans l'horaire de la reservation
            if (v_resa == null)
                v_resa = new ResaInfos();
            // Maps the moment onto the reference week used by RESA_JOURS: day number plus time of
            // day. A Tuesday at 11:30 becomes 1900-01-01 11:30.
            DateTime ref1DataMIVENIX = new DateTime(1899, 12, 30);
            DateTime datereservation = ref1DataMIVENIX.AddDays(QUAMERADateTime.DayOfWeekToInt(v_resa.jourOfResa)).Add(v_resa.jourOfResa.TimeOfDay);
            string sql;
            

            //les memes avec le prise en compte de la date.
            string datereservationFB = QUAMERAFirebird.ToSQLJourHeure(datereservation);

            // The window is either inside the week (debut < fin) or wraps past the end of the week
            // (debut > fin), in which case matching one side is enough. Both bounds are exclusive.
            sql = " select * from RESA_JOURS " +
                " where  (( " + datereservationFB + " > debut) and (" + datereservationFB + "< fin)) " +
                "  or ((" + datereservationFB + " > debut) and (debut > fin)) " +
                "  or ((" + datereservationFB + " < fin) and (debut > fin))";
            DataTable dt = _data.Select(sql);

            // No window is open at this moment, so the request is outside the booking period.
            if (dt.Rows.Count == 0)
            {
                throw new AccesException(codeAcces.resaHorsPeriode);
            }

            //on choisit en premier les lignes qui correspondent au lecteur
            DataRow[] dr0;
            // Rows for this reader are preferred. Otherwise the first row is taken, and the query
            // sets no order.
            dr0 = dt.Select(" lecteur = " + v_resa.lecteur.ToString());

            DataRow row = null;
            if (dr0.Length == 0)            
            {
                //pas de ligne correspondant au lecteur alors on prend la premiere
                row = dt.Rows[0];
            }
            else
            {                
                row = dr0[0];
            }

            //Si on a forcé le lecteur, on vérifie qu'il y a une ligne qui correspond au lecteur ou bien le lecteur est NULL.
            if (( v_resa.lecteur != 0) && ( row["lecteur"] != DBNull.Value) && ((int)(row["lecteur"]) != v_resa.lecteur))
            {
                // A reader given by the caller is rejected when the chosen row belongs to another
                // reader. Rows with a null reader accept any reader.
                throw new AccesException(codeAcces.resaHorsPeriode);
            }

            // The prestation comes from the row only when the caller gave none.
            if (v_resa.prestation == 0)
            {
                
                v_resa.prestation = (row["prestation"] != DBNull.Value)?(int)row["prestation"]:0;
            }
            // le repas est celui de la prestation (0 sans prestation), s'il n'est pas donné
            if (v_resa.repas == 0)
                v_resa.repas = Prestation.getRepasOfPrestation(_data, v_resa.prestation);
            
            
            // JOUR_RESERVER is the target weekday, Monday being 1. Booking on Wednesday (3) for
            // Friday (5) adds 2 days. On Friday for Tuesday (2) it adds 7 - 5 + 2 = 4 days. The
            // same weekday gives today.
            int jrr = (row["JOUR_RESERVER"] != DBNull.Value) ? 
                (int)row["JOUR_RESERVER"] : 0;
            
            if (QUAMERADateTime.DayOfWeek_Lundi1(v_resa.jourOfResa) <= jrr)
                v_resa.jourReserved = v_resa.jourOfResa.AddDays(jrr -
                QUAMERADateTime.DayOfWeek_Lundi1(v_resa.jourOfResa)).Date;
            else
                v_resa.jourReserved = v_resa.jourOfResa.AddDays(7 - QUAMERADateTime.DayOfWeek_Lundi1(v_resa.jourOfResa)+jrr).Date;
            

        }       

        /// <summary>
        ///  Check si on a depassé la fin de resa
        /// </summary>
        /// <param name="v_resa"></param>
        public void checkFinResaAtteind(ResaInfos v_resa)
        {
            // A reserved day before today is refused before the end time is looked at.
            if (QUAMERADateTime.compareDate(v_resa.jourReserved,System.DateTime.Now)<0)
                throw new AccesException(codeAcces.resaPrest);
            DateTime fin = getFinResa(v_resa);
            checkFinResa(v_resa, fin);
        }

        /// <summary>
        /// Check si la fin de resa n'est pas dépasser
        /// </summary>
        /// <param name="v_resa"></param>
        public void checkFinResa(ResaInfos v_resa,DateTime fin)
        {
            // The booking moment must not be later than that day's end of reservation.
            if (fin < v_resa.jourOfResa)
                throw new AccesException(codeAcces.resaHorsPeriode);
        }

        /// <summary>
        ///  Obtention de  l'heure de fin de résa pou la journée. 
        ///  Pas de check sur la date
        /// </summary>
        /// <param name="v_resa"></param>
        /// <returns></returns>
        public DateTime getFinResa(ResaInfos v_resa)
        {
            // The prestation and reader filters apply only when set, and a null column matches any
            // value. Only the first row is used.
            string sql = " select * from RESA_JOURS where JOUR_RESERVER = " + QUAMERADateTime.DayOfWeek_Lundi1(v_resa.jourReserved).ToString() +
                 QUAMERAFunctions.IfThen(v_resa.prestation != 0, " and (prestation = " + v_resa.prestation.ToString() + " or prestation is null) ", "" ) +
                 QUAMERAFunctions.IfThen(v_resa.lecteur != 0, " and (lecteur = " + v_resa.lecteur.ToString() + " or lecteur is null)", "");
            DataTable dt = _data.Select(sql);
            if (dt.Rows.Count==0)
                throw new AccesException(codeAcces.resaHorsPeriode);

            Resa_jours_list.Item t = getResaJourFromRow(dt.Rows[0]);

            DateTime fin = t.getFinJourAReserver(v_resa.jourReserved);
            return fin;
        }


        protected Resa_jours_list.Item getResaJourFromRow(DataRow row)
        {
                Resa_jours_list.Item rej = new Resa_jours_list.Item();
                rej.debut = QUAMERADataRow.getDateTime(row, "debut");
                rej.fin = QUAMERADataRow.getDateTime(row, "fin");
                rej.jour_reserver = (byte)QUAMERADataRow.getInt(row, "jour_reserver");
                rej.lecteur = QUAMERADataRow.getInt(row, "lecteur");
                rej.prestation = QUAMERADataRow.getInt(row, "prestation");
                return rej;
        }


        /// <summary>
        /// Calcul de la date du jour courant de résa  à partir des dates du champs debut, fin de la table RESA_JOURS.
        /// </summary>
        /// <param name="dateheureTableResaJour">dateheureTableResaJour date pouvant etre l'heure de 
        /// debut de resa(table RESA_JOUR) ou la fin de resa. 
        /// On utilise seulement les heures. La date est ignorée.</param>
        /// <returns></returns>        
        public static DateTime currentDateFromResaJourFinOrDebut(DateTime dateheureTableResaJour)
        {
            // Keeps the offset from the day after dateO and applies it to Monday of the current
            // week.
            TimeSpan ts = (dateheureTableResaJour.Subtract(QUAMERAFirebird.dateO.AddDays(1)));
            return QUAMERADateTime.lundiOfWeek(System.DateTime.Now).Add(ts);
        }

        /// <summary>
        /// Calcul de la date de la semaine prochaine  à partir des dates du champs debut, fin de la table RESA_JOURS.
        /// </summary>
        /// <param name="dateheureTableResaJour">dateheureTableResaJour date pouvant etre l'heure de 
        /// debut de resa(table RESA_JOUR) ou la fin de resa. 
        /// On utilise seulement les heures. La date est ignorée.</param>
        /// <returns></returns>        
        public static DateTime getFinNextWeek(DateTime dateheureTableResaJour)
        {
            TimeSpan ts = (dateheureTableResaJour.Subtract(QUAMERAFirebird.dateO.AddDays(1)));
            // Same offset, applied to Monday of next week.
            return QUAMERADateTime.lundiOfWeek(System.DateTime.Now).AddDays(7).Add(ts);
        }


        public struct JourRepasResa
        {
            public DateTime jour;
            public int repas;
        }

        /// <summary>
        /// Uses the current moment with no reader restriction. Throws AccesException when no window
        /// is open.
        /// </summary>
        public static ReservationControl.JourRepasResa getJourRepasResa(DataConnectionMIVENIX v_data)
        {
            ReservationControl rc = new ReservationControl(v_data);
            ResaInfos resa = new ResaInfos();
            resa.jourOfResa = System.DateTime.Now;
            resa.lecteur = 0;
            rc.loadJourReserver_fromTableResaJours(resa);
            JourRepasResa ret = new JourRepasResa();
            ret.jour = resa.jourReserved;
            ret.repas = resa.repas;
            return ret;
        }

        #region verifie si une resa est faisable pour l'individu

        /// <summary>
        /// Order matters: checkRepasAlreadyReserved also fills _resa.repas and the per-regime
        /// limits. The first rule that fails throws AccesException. _resa is kept for
        /// checkNRepasSemaine, which must be called after this.
        /// </summary>
        public void checkReservation(ResaInfos v_resa)
        {
            _resa = v_resa;
            checkConges();
            checkRepasAlreadyReserved();
            checkNResaMaxForPrestation();
        }

        private void checkConges()
        {
            
            // A failing holiday query counts as no holiday.
            string sql = "select count(*) as N from conge where " + QUAMERAFirebird.ToSQLJour(_resa.jourReserved) + " between debut and fin";
            bool congeDetecte = false;
            try
            {
                congeDetecte = _data.SelectInt(sql)>0;
            }
            catch{}
            if (congeDetecte)
                throw new AccesException(codeAcces.resaHorsPeriode, "Jour de congé");
        }

        /// <summary>
        /// Retourne le prochain jour qui n'est pas un congé
        /// Si pas d'erreur alors jourReserved, sinon jour après fin de congé.
        /// </summary>
        /// <param name="jourReserved"></param>
        /// <returns></returns>
        public DateTime getNextJourNotCongeIfConge(DateTime jourReserved)
        {

            try
            {
                // Only one holiday period is skipped. The day after its end is returned without
                // being checked again.
                string sql = "select debut, fin from conge where " + QUAMERAFirebird.ToSQLJour(jourReserved) + " between debut and fin";
                DataTable dt = _data.Select(sql);
                if (dt.Rows.Count > 0)
                {
                    DateTime fin = (DateTime)(dt.Rows[0][1]);
                    DateTime next = fin.AddDays(1);
                   return next.Date;
                }
                return jourReserved;
            }
            catch
            {
                return jourReserved;
            }
        }



        /// <summary>
        /// L'individu de _resa peut réserver son repas ?
        /// </summary>
        protected void checkRepasAlreadyReserved()
        {
            //Check si  il y a un passage qui implique le couple individu IidSansTiret, restaurant R et jour.
            DataTable dt = _data.Select("select NPASSAGERESTO, RESA_MULTIPLE "
                + " from INDIVIDU I "
                + " join REGIME R on r.id = i.regime "
                + " where i.id=" + _resa.individu.ToString());
            // Without a row, _NResaMax and _resaMultiple keep their previous values (0 and false
            // on a new instance).
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["NPASSAGERESTO"] != DBNull.Value)
                    _NResaMax = (int)dt.Rows[0]["NPASSAGERESTO"];
                if (dt.Rows[0]["RESA_MULTIPLE"] != DBNull.Value)
                    _resaMultiple = (int)dt.Rows[0]["RESA_MULTIPLE"] == 1;
            }
            // When the meal is known, reservations are counted by meal; otherwise by prestation.
            if (_resa.repas == 0)
                _resa.repas = Prestation.getRepasOfPrestation(_data, _resa.prestation);
            int NReservation = _data.SelectInt("select count(id) from PASSAGE p where "
                + QUAMERAFunctions.IfThen(_resa.repas != 0, " IDRepas = " + _resa.repas.ToString(), " prestation = " + _resa.prestation.ToString())
                + " and INDIVIDU = " + _resa.individu.ToString()
                + " and DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(_resa.jourReserved)
                + " and (REFUS =0 or forced = 1)");

            // In single mode any reservation that day blocks a new one. In multiple mode the limit
            // is NPASSAGERESTO, and 99 or more means no limit. With a limit of 2, two existing
            // reservations block a third.
            if (!_resaMultiple & (NReservation > 0))
                throw new AccesException(codeAcces.resaAlready, QUAMERADateTime.getFrenchJourMonthShort(_resa.jourReserved));
            if (_resaMultiple)
                if ((NReservation >= _NResaMax) && _NResaMax < 99)
                    throw new AccesException(codeAcces.resaAlreadyMultiple);
        }


        /// <summary>
        /// Throws repasSemaine when the individual already has NJoursSemaine or more distinct days of
        /// passages or pending reservations in the week of jourReserved. A value of 7, 0 or below
        /// skips the check.
        /// </summary>
        public void checkNRepasSemaine(int NJoursSemaine)
        {
            if ((NJoursSemaine != 7) && (NJoursSemaine > 0))
            {
                int JourSemaine = QUAMERADateTime.DayOfWeekToInt(_resa.jourReserved);//1 lundi ... 7 dimanche
                // Thursday (4) gives Monday 3 days earlier and Sunday 3 days later.
                DateTime lundi = _resa.jourReserved.Date.AddDays(-(JourSemaine - 1));
                DateTime dimanche = _resa.jourReserved.Date.AddDays(7 - JourSemaine);
                if (_data.SelectInt("select count(distinct iif(service = " + ((int)Service.RESERVATION).ToString() + ", DATE_REPAS_RESA, jour)) from PASSAGE p1 " +
                    " where (INDIVIDU = " + _resa.individu.ToString() + ") and (REFUS = 0 or FORCED = 1) " +
                    " and ((service=1 " +
                    " and jour >= " + QUAMERAFirebird.ToSQLJour(lundi) + " and jour <= " + QUAMERAFirebird.ToSQLJour(dimanche) + ")" +
                    " or (service = " + ((int)Service.RESERVATION).ToString() + " and DATE_REPAS_RESA >= " + QUAMERAFirebird.ToSQLJour(lundi) +
                    " AND DATE_REPAS_RESA <= " + QUAMERAFirebird.ToSQLJour(dimanche) +
                    " and not exists (select RESERVATION from PASSAGE p2 where p1.id = p2.RESERVATION) )) " +
                    " and prestation=" + _resa.prestation.ToString()) >= NJoursSemaine)
                    throw new AccesException(codeAcces.repasSemaine);
            }
        }

        protected void checkNResaMaxForPrestation()
        {
            int NResaMaxPrest = _data.SelectInt("select NB_RESERVATION " +
                                " from PRESTATION where id = " + _resa.prestation.ToString());
            // A quota of 0 or below means no limit. The count covers all individuals on service 4
            // that day.
            if (NResaMaxPrest > 0)
            {
                if (_data.SelectInt(" select count(*) from PASSAGE where  " +
                    " DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(_resa.jourReserved) + " and service = 4" +
                    " and (refus = 0 or forced = 1) and prestation = " + _resa.prestation.ToString()) >= NResaMaxPrest)
                    throw new AccesException(codeAcces.resaAlreadyMultiple);//trop de réservation pour cette prestation pour cette journée.
            }
        }
        #endregion

        #region private fields
        private ResaInfos _resa;
        private bool _resaMultiple;
        private int _NResaMax;
        #endregion




    }
}
