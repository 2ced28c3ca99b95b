/*
 * Runs the forgotten-badge feature. One shared instance reads its settings from the database once.
 * It then decides whether a person may pass without a badge and counts those passages per period.
 * checkBadgeOubli refuses access by throwing AccesException with a code, and
 * insertNewPassageBadgeOubli raises the count and flags the PASSAGE row. For printed tickets,
 * createBadgeOubliTicket checks a similar quota, stores a one-use ticket badge and counts it at
 * creation; BadgeOubli_getIndividu resolves that badge later and BadgeOubli_SetPassage consumes
 * it. Counts live in BADGE_OUBLI_INDIVIDU, one row per person and period, matched through
 * badgeOubli_SQLWhere.
 */
using System;

using System.Data;


using MIVENIXCommon;
using QUAMERADataConnection;
using QUAMERA;

namespace MIVENIX
{
    public class BadgeOubliControl : DataConnectedMIVENIX
    {
        /// <summary>
        /// Holds the one instance. It stays null until createBadgeOubliControl is called, so
        /// singleton returns null before that.
        /// </summary>
        static BadgeOubliControl _singleton;

        /// <summary>
        /// These flags are set only by the constructor. Each keeps its default false when the query
        /// that sets it throws.
        /// </summary>
        bool _active;
        bool _useBadgeOubliTicket;
        bool _noLimitTicket;
        bool _limitOnMois;

        const string _passAdmindefaut = "<ADMIN_PASSWORD>";
        /// <summary>
        /// Replaced by BADGE_OUBLI_PARAMS.PASS_ADMIN when that query succeeds, otherwise the
        /// built-in default stays. Supplying this value skips the per-person password check in
        /// checkBadgeOubli.
        /// </summary>
        string _passAdmin = _passAdmindefaut;

        protected BadgeOubliControl(DataConnectionMIVENIX v_dataConnection): base(v_dataConnection)
        {
            // Each setting is read in its own try block, so a missing table or column leaves only
            // that setting at its default. _active is true when the field-existence query for
            // INDIVIDU in BADGE_OUBLI_PASSAGE returns a positive count.
            try
            {
                _active = _dataConnection.SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("BADGE_OUBLI_PASSAGE", "INDIVIDU")) > 0;
            }
            catch
            { }

            if (_active)
            {
                // Tickets count as in use only when the feature is active and BADGE_OUBLI_PASSAGE
                // already holds at least one row.
                try
                {
                    _useBadgeOubliTicket = _dataConnection.SelectInt("select count(*) as N from BADGE_OUBLI_PASSAGE")>0;
                }
                catch
                { }
            }

            try
            {
                // A value of 1 makes quotas count per calendar month; any other value counts them
                // per trimester (see badgeOubli_SQLWhere).
                _limitOnMois = _dataConnection.SelectInt("select BADGE_OUBLI_MOIS from PARAMETRES_GENERAUX") == 1;
            }
            catch
            { }

            try
            {
                // A value of 1 lets createBadgeOubliTicket skip its quota check.
                _noLimitTicket = _dataConnection.SelectInt("select BADGE_OUBLI_NOLIMIT_TICKET from PARAMETRES_GENERAUX") == 1;
            }
            catch
            { }

            try
            {
                _passAdmin = _dataConnection.SelectString("select PASS_ADMIN from BADGE_OUBLI_PARAMS");
            }
            catch
            { }
            System.Threading.Thread.Sleep(1);

        }

        public static BadgeOubliControl singleton
        { 
            get 
            {
                return  _singleton; 
            } 
        }

        public static void createBadgeOubliControl(DataConnectionMIVENIX v_dataConnection)
        {
            // Only the first call builds the instance; later calls keep it and ignore their
            // connection argument.
            if (_singleton == null)
                _singleton = new BadgeOubliControl(v_dataConnection);
        }

        /// <summary>
        /// Le badge oublié est actif
        /// </summary>
        /// <returns></returns>
        public bool active { get { return _active; } }
        /// <summary>
        /// L'utilisateur sait imprimer/utiliser des ticket de badge oubli 
        /// </summary>
        /// <returns></returns>
        public bool useBadgeOubliTicket { get { return _useBadgeOubliTicket; } }
        /// <summary>
        /// Aucune limit pour les tickets
        /// </summary>
        /// <returns></returns>
        public bool noLimitTicket { get { return _noLimitTicket; } }
        /// <summary>
        /// La limit s'exprime en mois
        /// </summary>
        /// <returns></returns>
        public bool limitOnMois { get { return _limitOnMois; } }
        /// <summary>
        /// Le mot de profil administrateur
        /// </summary>
        /// <returns></returns>
        public string passAdmin { get { return _passAdmin; } }





        /// <summary>
        /// Verifie que le badgeLu est un badgeOublie non utilisé
        /// </summary>
        /// <param name="dataconnection"></param>
        /// <param name="v_badgeLu"></param>
        /// <returns></returns>
        public int BadgeOubli_getIndividu(DataConnectionMIVENIX dataconnection, string v_badgeLu)
        {
            // Returns the person's id for an unused ticket badge and 0 when the badge is unknown
            // or the query fails. It throws BADGEOUBLI_BADGE_DEJA_UTILISE when the ticket already
            // has a passage time.
            try
            {
                int idIndividu = 0;
                DataTable dt = dataconnection.Select("select b.num, i.badge, b.individu, b.JOURHEURE_PASSAGE " +
                    " from BADGE_OUBLI_PASSAGE B join INDIVIDU i on i.id = b.individu" +
                    " where b.badge = " + QUAMERAFirebird.quotedStr(v_badgeLu));
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first matching row is read.
                    DataRow dr = dt.Rows[0];
                    idIndividu = (int)dr["individu"];
                    // BadgeOubli_SetPassage writes this time, so each ticket opens one passage.
                    if (dr["JOURHEURE_PASSAGE"] != System.DBNull.Value)
                        throw new AccesException(codeAcces.BADGEOUBLI_BADGE_DEJA_UTILISE);
                }
                return idIndividu;
            }
            catch(AccesException)
            {
                // Rethrown so the already-used code reaches the caller instead of being turned
                // into 0 by the general handler below.
                throw;
            }
            catch (Exception e1)
            {
                QUAMERAConsole.WriteLine(e1.Message, QUAMERAConsole.LogLevel.ERROR);
                return 0;
            }
            
        }

        /// <summary>
        /// Effectue l'acte de passage associé au Badge Oublié
        /// </summary>
        /// <param name="dataconnection"></param>
        /// <param name="v_badgeLu"></param>
        public void BadgeOubli_SetPassage(DataConnectionMIVENIX dataconnection, string v_badgeLu)
        {
            try
            {
                // Stamps the ticket as used, after which BadgeOubli_getIndividu throws for this
                // badge. Errors are logged and not rethrown, so the caller is not told when the
                // stamp fails.
                dataconnection.Exec("update BADGE_OUBLI_PASSAGE" +
                    " set JOURHEURE_PASSAGE = CURRENT_TIMESTAMP" +
                    " where badge =" + QUAMERAFirebird.quotedStr(v_badgeLu));
            }
            catch (Exception e1)
            {
                QUAMERAConsole.WriteLine("Erreur MAJ BADGE_OUBLI_PASSAGE " + e1.Message);
            }

        }

        public int BadgeOubli_getIndividu(string badgeLu)
        {
            string soc; int type, n;
            // Only badges that Badge.isbadgeOubli accepts are looked up; the parts it returns are
            // not used here, and any other badge yields 0.
            if (Badge.isbadgeOubli(badgeLu, out soc, out type, out n))
            {
                int individuID = BadgeOubli_getIndividu(getDataConnection(), badgeLu);
                return individuID;


            }
            return 0;
        }



        /// <summary>
        /// Builds the WHERE clause that selects a person's counter row for the current period.
        /// Example: person 42 with _limitOnMois set in March gives "where INDIVIDU=42 and TRIMESTRE
        /// = 3 and ANNEE = (select ANNEECOURANTE ...)". Without _limitOnMois, TRIMESTRE is compared
        /// with the TRIMESTRECOURANT subquery. The month comes from the local clock, while the year
        /// comes from PARAMETRES_GENERAUX.
        /// </summary>
        private string badgeOubli_SQLWhere(int individuID)
        {
            string mois = "";
            if (_limitOnMois)
                mois = System.DateTime.Now.Month.ToString();
            else
                mois = "(select TRIMESTRECOURANT from PARAMETRES_GENERAUX)";

            return "where INDIVIDU=" + individuID.ToString() + " and TRIMESTRE =  " + mois +
                        " and ANNEE = (select ANNEECOURANTE from PARAMETRES_GENERAUX)";
        }


        /// <summary>
        /// Returns normally when the passage is allowed and throws AccesException when it must be
        /// refused. It reads the quota but does not raise the count.
        /// </summary>
        public void checkBadgeOubli(string badge, string pass, int userID)
        {
            int individuID = 0;
            // A non-zero userID takes precedence over the badge. If both are missing, or the badge
            // matches no person, individuID stays 0 and BADGE_INCONUS is thrown.
            if (userID != 0)
                individuID = userID;
            else if (badge != null && badge != String.Empty)
                individuID = _dataConnection.SelectInt("select ID from individu where badge=" + QUAMERAFirebird.quotedStr(badge));
            if (individuID == 0)
                throw new AccesException(codeAcces.BADGE_INCONUS);




            // Otherwise the person's BADGE_OUBLI_PASS must equal pass as text, and a missing value
            // refuses with BADGEOUBLI_BADPASS.
            if (pass != _passAdmin)
            {
                object p = _dataConnection.SelectValue("select BADGE_OUBLI_PASS from individu where id=" + individuID.ToString());
                if (p == null || p.ToString() != pass)
                    throw new AccesException(codeAcces.BADGEOUBLI_BADPASS, "");

            }
            int maxAutorise = 0;
            DataTable dt_max = _dataConnection.Select("select i.BADGE_OUBLI_N_MAX as max_Individu, r.BADGE_OUBLI_N_MAX as max_regime " +
                " from INDIVIDU i join REGIME r on i.REGIME=r.ID where i.id=" + individuID.ToString());

            // The per-person maximum overrides the regime maximum. When both are NULL, or no
            // INDIVIDU/REGIME row matches, the maximum is 0, which refuses access.
            if (dt_max.Rows.Count > 0)
                if (dt_max.Rows[0][0] != DBNull.Value)
                    maxAutorise = (int)dt_max.Rows[0][0];
                else
                    if (dt_max.Rows[0][1] != DBNull.Value)
                    maxAutorise = (int)dt_max.Rows[0][1];

            if(maxAutorise == 0)
                throw new AccesException(codeAcces.BADGEOUBLI_QUOTA_ATTEINT);

            // Example: with a maximum of 3, an NPASSAGE of 2 for this period passes, while 3 is
            // refused. Having no counter row yet reads as the first use.
            int n =_dataConnection.SelectInt("select NPASSAGE" +
                        " from BADGE_OUBLI_INDIVIDU " + badgeOubli_SQLWhere(individuID));
            if (n >= maxAutorise)
                throw new AccesException(codeAcces.BADGEOUBLI_QUOTA_ATTEINT);
            



        }

        public void insertNewPassageBadgeOubli(int individu, long IdPassage)
        {
            // A person id of 0 means there is no forgotten-badge passage to record, so nothing is
            // counted or flagged.
            if (individu == 0)
                return;

            string sql = "";
            
            string mois = "";
            // Uses the same period value as badgeOubli_SQLWhere, so the inserted row is the one
            // that clause matches later.
            if (_limitOnMois)
                mois = System.DateTime.Now.Month.ToString();
            else
                mois = "(select TRIMESTRECOURANT from PARAMETRES_GENERAUX)";
            
            // The first passage of the period creates the counter with NPASSAGE 1, and later
            // passages add 1. The insert values are positional: person, period, year, count.
            if (getDataConnection().SelectInt("select count(*) from BADGE_OUBLI_INDIVIDU " + badgeOubli_SQLWhere(individu)) == 0)
                sql = "insert into BADGE_OUBLI_INDIVIDU values (" + individu.ToString() + "," +
                        mois + ",(select ANNEECOURANTE from PARAMETRES_GENERAUX),1)";
            else
                sql = "update BADGE_OUBLI_INDIVIDU set NPASSAGE = NPASSAGE+1 " + badgeOubli_SQLWhere(individu);

            getDataConnection().Exec(sql);

            // Flagging the PASSAGE row is best effort: a failure is swallowed after the counter
            // has already changed.
            try
            {
                this.getDataConnection().Exec("update PASSAGE set BADGE_OUBLI=1, MESSAGES = 'Badge oublié' where id=" + IdPassage.ToString());
            }
            catch
            { }


        }

        /// <summary>
        /// Insert a new badge in the table BADGE_OUBLI_PASSAGE for a a particular individule.
        /// </summary>
        /// <param name="individu"></param>
        /// <returns></returns>
        private string insertbadgeOubliPassage(int individu)
        {
            // Takes the next BADGE_OUBLI_PASSAGE generator value. It numbers the ticket and,
            // together with the person's own badge, forms the ticket badge string.
            int num = getDataConnection().SelectInt("select gen_id(BADGE_OUBLI_PASSAGE,1) from rdb$database");
            int individu_badge = getDataConnection().SelectInt("select badge from individu where id = " + individu.ToString());

            string badgeLu = Badge.badgeOubliNumToBadgeLu(num, individu_badge);

            // JOURHEURE_PASSAGE is left unset, so BadgeOubli_getIndividu treats the new ticket as
            // unused.
            getDataConnection().Exec("insert into BADGE_OUBLI_PASSAGE (num,individu,badge,JOURHEURE_CREATE, N_TICKET_PRINTED) " +
                " values (" + num.ToString() + "," + individu.ToString() + "," + DMISQLFormat.toSQL(badgeLu) + ",CURRENT_TIMESTAMP,1)");

            return badgeLu;
        }

        /// <summary>
        /// Creates a new badgeOubli and insert it in the BADGE_OUBLI_PASSAGE table
        /// Count is increased in BADGE_OUBLI_INDIVIDU table.
        /// </summary>
        /// <param name="individu"></param>
        /// <returns></returns>
        public string createBadgeOubliTicket(int individu)
        {

            string badgeOubli = "";
            int maxPassage=0;
            // When noLimitTicket is set, no quota is read and the ticket is issued without any
            // check.
            if (!noLimitTicket)
            {
                DataTable dtreq = getDataConnection().Select("select i.BADGE_OUBLI_N_MAX as max_Individu, r.BADGE_OUBLI_N_MAX as max_regime " +
                    " from INDIVIDU i join REGIME r on i.REGIME=r.ID where i.id=" + individu.ToString());
                DataRow req = null;
                if (dtreq.Rows.Count > 0)
                {
                    req = dtreq.Rows[0];
                    // The person's maximum applies unless it reads as 0, in which case the
                    // regime's applies; if both are 0, the ticket is refused. When the
                    // INDIVIDU/REGIME join returns no row, no check is made and the ticket is
                    // still created.
                    maxPassage = QUAMERADataRow.getInt(req, "max_Individu");
                    if (maxPassage == 0)
                        maxPassage = QUAMERADataRow.getInt(req, "max_regime");

                    if (maxPassage == 0)
                        throw new AccesException(codeAcces.BADGEOUBLI_QUOTA_ATTEINT, "Badge oublié non autorisé");

                    int n = getDataConnection().SelectInt("select NPASSAGE" +
                        " from BADGE_OUBLI_INDIVIDU " + badgeOubli_SQLWhere(individu));
                    if (n >= maxPassage)
                        throw new AccesException(codeAcces.BADGEOUBLI_QUOTA_ATTEINT, "Vous avez atteint votre quota de 'Badge oublié'");
                }
            }
                
                // Creating the ticket counts as a use: the row is stored and the period counter
                // raised before any passage happens.
                badgeOubli = insertbadgeOubliPassage(individu);
                update_BADGE_OUBLI_INDIVIDU(individu);
            
            return badgeOubli;
        }

        private void update_BADGE_OUBLI_INDIVIDU(int individu)
        {
            string sql, mois;
            
            // Unlike insertNewPassageBadgeOubli, the trimester is read first and written into the
            // insert as a number. The WHERE clause still uses the subquery.
            if (_limitOnMois)
                mois = System.DateTime.Now.Month.ToString();
            else
                mois = getDataConnection().SelectInt("select TRIMESTRECOURANT from PARAMETRES_GENERAUX").ToString();
            
            if (getDataConnection().SelectInt("select count(*) from BADGE_OUBLI_INDIVIDU " + badgeOubli_SQLWhere(individu)) == 0)
                sql = "insert into BADGE_OUBLI_INDIVIDU values (" + individu.ToString() + "," +
                        mois + ",(select ANNEECOURANTE from PARAMETRES_GENERAUX),1)";
            else
                sql = "update BADGE_OUBLI_INDIVIDU set NPASSAGE = NPASSAGE+1 " + badgeOubli_SQLWhere(individu);

            getDataConnection().Exec(sql);
        }
    }
}
