/*
 * Loads individual records from INDIVIDU joined with DIVISION, and with regime and tarif, filling
 * the inherited fields through LoadFromRow. getSQLClause picks the select text and switches to a
 * variant with BADGE_TEMPO columns when CheckAccesGeneralParams.generalParams.badgeTempoActif is
 * set. Those params must therefore be loaded before any query here. A static flag read once from
 * TOUCHPANEL_PARAMS decides whether single-individual loads also fetch MESSAGES. LoadListIndiv
 * returns a filtered array ordered by name, and loadBadgesLu attaches BADGE rows to the
 * individuals of such an array by badge number.
 */
using System;
using System.Collections;
using System.Data;
using MIVENIX;

namespace MIVENIX
{
    public class IndivInfo : IndivInfoBase
    {
        #region Statique
        /// <summary>
        /// Filter options for LoadListIndiv: each false flag adds an exclusion, so the defaults
        /// keep commensaux but drop unbadged individuals and TEMPO divisions.
        /// </summary>
        public class GetListIndivParams
        {
            public string otherWhereClause;
            public bool individuWithoutBadge = false;
            public bool commensaux = true;
            public bool tempo = false;
        }

        /// <summary>
        /// Cached DISPLAY_MESSAGES flag; LoadIndivInfos passes it to getSQLClause to choose the
        /// select that includes MESSAGES.
        /// </summary>
        private static bool _withMessage ;
       
        private static Object _lockStaticInfo = new Object();
        private static bool _staticInfoInitialized = false;
        public static bool withMessage { get => _withMessage; }

        /// <summary>
        /// The guard is set before the query, so a failing query leaves _withMessage unchanged
        /// (false at start) and is not retried until forceloadStaticInfos; a value of 1 gives true,
        /// any other value false.
        /// </summary>
        public static void loadStaticInfos(DataConnectionOCS dataConnection)
        {
            if (_staticInfoInitialized)
                return;

             _staticInfoInitialized = true;
            try
            {
                bool newVal = dataConnection.SelectInt("select DISPLAY_MESSAGES from TOUCHPANEL_PARAMS") == 1;
                lock (_lockStaticInfo)
                {
                    _withMessage = newVal;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Clearing the guard makes the following loadStaticInfos read TOUCHPANEL_PARAMS again.
        /// </summary>
        public static void forceloadStaticInfos(DataConnectionOCS dataConnection)
        {
            _staticInfoInitialized = false;
            loadStaticInfos(dataConnection);
        }
        public static IndivInfo[] LoadListIndiv(DataConnectionOCS dataConnection)
        {
            return LoadListIndiv(dataConnection, null);
        }
        /// <summary>
        /// Fragments are joined with " and " and prefixed with " where " only when one exists; null
        /// params mean no filter. With commensaux false, other flags at default and badgeTempoActif
        /// false, the clause becomes statut &lt;&gt; 2 and badge is not null and the DESIGNATION
        /// test.
        /// </summary>
        public static IndivInfo[] LoadListIndiv(DataConnectionOCS dataConnection, GetListIndivParams listIndivParams)
        {
            
            string  whereClause = "";

            if (listIndivParams != null)
            {
                // pas de commensaux
                if (!listIndivParams.commensaux)
                    whereClause += " statut <> 2 ";

                // sans badge
                if (!listIndivParams.individuWithoutBadge)
                {
                    if (whereClause != "")
                        whereClause += " and ";

                    
                    // With temporary badges active, an individual counts as badged when either the
                    // main badge or an active temporary badge is present.
                    if (CheckAccesGeneralParams.generalParams.badgeTempoActif)
                        whereClause += " (badge is not null or (badge_tempo_actif = 1 and badge_tempo is not null))";
                    else   
                        whereClause += " badge is not null ";
                }
                // tempos
                if (!listIndivParams.tempo)
                {
                    if (whereClause != "")
                        whereClause += " and ";

                    // The null test keeps individuals with no division, whose left-joined
                    // designation is null.
                    whereClause += @" (d.DESIGNATION not like '%TEMPO%'  or d.DESIGNATION is null) ";
                    
                }
                // otherWhereClause is spliced in verbatim as raw SQL, after the built fragments.
                if (listIndivParams.otherWhereClause != null &&  listIndivParams.otherWhereClause != "")
                {
                    if (whereClause != "")
                        whereClause += " and ";
                    whereClause += listIndivParams.otherWhereClause;
                }

                if (whereClause != "")
                    whereClause = " where " + whereClause;
            }

            // No MESSAGES column here, but the regime and tarif joins are included because every
            // select list references the t alias.
            string sql = getSQLClause(false, true)
                            + whereClause +
                            " order by nom,prenom ";

            DataTable w =dataConnection.Select(sql);

            // The array is sized to the row count; a row that fails LoadFromRow is logged and
            // skipped without advancing i, leaving null slots at the end.
            IndivInfo[] list = new IndivInfo[w.Rows.Count];
            int i = 0;
            foreach (DataRow r in w.Rows)
            {
                try
                {
                    IndivInfo O = new IndivInfo();
                    O.LoadFromRow(r);
                    list[i] = O;
                    i++;
                }
                catch (Exception e)
                {
                    QUAMERA.QUAMERAConsole.WriteLine(e.Message);
                }
            }
            return list;
        }
        /// <summary>
        /// Indexes the array by Badge text; null slots and empty badges are skipped, and on
        /// duplicate badges the first individual wins.
        /// </summary>
        public static void loadBadgesLu(DataConnectionOCS dataConnection, IndivInfo[] indivList)
        {
            SortedList indivByBadge = new SortedList();
            foreach(IndivInfo i in indivList)
                if( i != null && i.Badge != string.Empty  && ! indivByBadge.ContainsKey(i.Badge))
                    indivByBadge.Add(i.Badge, i);

            DataTable w = dataConnection.Select("select * from BADGE" );

            foreach (DataRow r in w.Rows)
            {
                 // The BADGE row's badge is read as an int and compared as its decimal text, so a
                 // zero badge is ignored and a match needs Badge to hold the same digits.
                 string badgelu = QUAMERA.QUAMERADataRow.getInt(r,"badge").ToString();
                 if (badgelu != "0")
                 {
                     if (indivByBadge.ContainsKey(badgelu))
                     {
                         IndivInfo indiv = (IndivInfo)indivByBadge.GetByIndex(indivByBadge.IndexOfKey(badgelu));
                         indiv.addBadgeLu(QUAMERA.QUAMERADataRow.getString(r,"badge_num"));
                     }
                 }
            }
        }  
         #endregion



        /// <summary>
        /// For a badge, the text is validated as a number before being spliced into SQL. With
        /// temporary badges active, the main badge matches only when no temporary badge is active,
        /// and the temporary badge matches only when active. Otherwise ident is parsed as an ID
        /// with int.Parse.
        /// </summary>
        public void LoadIndivInfos(DataConnectionOCS dataConnection, string ident, bool isBadge)
        {
            if (isBadge)
            {
                Badge = ident;
                string badgeSql = toSqlNumber(Badge);
                if (CheckAccesGeneralParams.generalParams.badgeTempoActif)
                    LoadIndiv(dataConnection, getSQLClause(withMessage, true) + " where (i.badge=" + badgeSql + " and (i.badge_tempo_actif = 0 or i.badge_tempo_actif is null)) or (i.badge_tempo_actif = 1 and i.badge_tempo = " + badgeSql + ")");
                else
                    LoadIndiv(dataConnection, getSQLClause(withMessage, true) + " where i.badge=" + badgeSql);
            }
            else
            {
                ID = int.Parse(ident);
                LoadIndiv(dataConnection, getSQLClause(withMessage, true) + " where i.id=" + ID.ToString());
            }
        }

        /// <summary>
        /// Accepts optional surrounding spaces, an optional minus sign and digits, and returns the
        /// trimmed text: " 123 " gives "123". "12a" or null raises AccesException badgeInconnu.
        /// </summary>
        private static string toSqlNumber(string value)
        {
            if (value == null || !System.Text.RegularExpressions.Regex.IsMatch(value, @"^\s*-?[0-9]+\s*$"))
                throw new AccesException(codeAcces.badgeInconnu);
            return value.Trim();
        }

        public void LoadIndivInfos(DataConnectionOCS dataConnection, int indivID)
        {
           LoadIndivInfos(dataConnection, indivID.ToString(), false);
        }
        public void LoadIndivInfos(DataConnectionOCS dataConnection, string v_badge)
        {
            LoadIndivInfos(dataConnection, v_badge,true);
        }

        public IndivInfo()
        {
        }
        /// <summary>
        /// Only the first row is used. A null REGIME, or a null REGIMET from a missing tarif under
        /// the left joins, raises individuSansRegime, and no row raises badgeInconnu.
        /// </summary>
        private void LoadIndiv(DataConnectionOCS dataConnection, string sql)
        {
            
            DataTable w = dataConnection.Select(sql);
            if (w.Rows.Count > 0)
            {
                if (w.Rows[0]["REGIME"] == System.DBNull.Value)
                    throw new AccesException(codeAcces.individuSansRegime);

                if (w.Rows[0]["REGIMET"] == System.DBNull.Value)
                    throw new AccesException(codeAcces.individuSansRegime);

                LoadFromRow(w.Rows[0]);
            }
            else
                throw new AccesException(codeAcces.badgeInconnu);
        }

        /// <summary>
        /// Null columns leave the field untouched; STATUT 1 sets IsEleve and NomPrenom becomes NOM
        /// plus a space plus PRENOM. divisionDes and message are appended with a leading space
        /// rather than replaced, so loading the same object twice accumulates text.
        /// </summary>
        public void  LoadFromRow(DataRow r)
        {
          
            ID = (int)r["ID"];

            if (r["BADGE"] != System.DBNull.Value)
                Badge = r["BADGE"].ToString();

            if (r["STATUT"] != System.DBNull.Value)
                IsEleve = (int)r["STATUT"] == 1;

            if (r["REGIME"] != System.DBNull.Value)
                regime = (int)r["REGIME"];

            if (r["DIVISION"] != System.DBNull.Value)
                division = (int)r["DIVISION"];

            if (r["NOM"] != System.DBNull.Value)
                NomPrenom = r["NOM"].ToString();
            if (r["PRENOM"] != System.DBNull.Value)
                NomPrenom += " " + r["PRENOM"].ToString();

            if (r["DIVISION_DES"] != System.DBNull.Value)
                divisionDes += " " + r["DIVISION_DES"].ToString();

            // MESSAGES exists only in selects built with withMessage, hence the column check
            // before reading it.
            if (r.Table.Columns.Contains("MESSAGES"))
                if (r["MESSAGES"] != System.DBNull.Value  && r["MESSAGES"].ToString().Trim() != "")
                    message += " " +  r["MESSAGES"].ToString();

            // When active and positive, the temporary badge number replaces Badge, so Badge then
            // holds the temporary number.
            if (CheckAccesGeneralParams.generalParams.badgeTempoActif)
            {
                if (QUAMERA.QUAMERADataRow.getInt(r,"BADGE_TEMPO_ACTIF") == 1 && QUAMERA.QUAMERADataRow.getInt(r, "BADGE_TEMPO") > 0)
                    Badge =  QUAMERA.QUAMERADataRow.getInt(r, "BADGE_TEMPO" ).ToString();
            }

        }
        /// <summary>
        /// Uses its own connection, passed separately from the one used for individual data.
        /// </summary>
        public void LoadPhoto(DataConnectionOCS dataConnectionPhoto)
        {
            _photo = DataOCSLoader.GetPhoto(dataConnectionPhoto, _ID);
        }
        public void LoadMessage(DataConnectionOCS dataConnection)
        {
            try
            {
                // ID 0 means not loaded. Any error, including a null MESSAGES, leaves message
                // unchanged.
                if (ID != 0)
                    message = dataConnection.SelectValue("select MESSAGES from INDIVIDU where ID=" + ID.ToString()).ToString();
            }
            catch
            {
            }
        }


        /// <summary>
        /// sqlClauseSelect and sqlClauseFrom are the pieces assembled by the badge-tempo variant,
        /// while sqlClause and sqlClauseWithMessage already contain select and from.
        /// sqlClauseFromTarif must follow a from clause and supplies the r and t aliases.
        /// </summary>
        const string sqlClauseSelect = "SELECT distinct i.ID, i.BADGE, i.NOM, i.PRENOM, i.STATUT, i.REGIME," +
                                  " t.REGIME as REGIMET, i.DIVISION, d.DESIGNATION as DIVISION_DES ";

        const string sqlClauseFrom =  " from INDIVIDU i left join DIVISION d on i.division=d.id ";
        const string sqlClauseFromTarif =  " left join regime r on i.regime = r.id left join tarif t on t.regime = r.id ";

        const string sqlClause ="SELECT distinct i.ID, i.BADGE, i.NOM, i.PRENOM, i.STATUT, i.REGIME, t.REGIME as REGIMET, i.DIVISION, d.DESIGNATION as DIVISION_DES " +
                                " from INDIVIDU i left join DIVISION d on i.division=d.id " ;

        const string sqlClauseWithMessage ="SELECT distinct i.ID, i.BADGE, i.NOM, i.PRENOM, i.STATUT, i.REGIME, t.REGIME as REGIMET, i.DIVISION, d.DESIGNATION as DIVISION_DES " +
                                " ,i.MESSAGES " +
                                 " from INDIVIDU i left join DIVISION d on i.division=d.id " ;

        /// <summary>
        /// Returns select plus from, plus the tarif joins when asked; callers append their where
        /// and order clauses.
        /// </summary>
        private static string getSQLClause(bool withMessage, bool withRegimeAndTarifNotNull)
        {
            if (CheckAccesGeneralParams.generalParams.badgeTempoActif)
                return getSQLClauseWithBadgeTempo(withMessage, withRegimeAndTarifNotNull);

            string result = ""; 
            if (withMessage)
                result = sqlClauseWithMessage;
            else
                result = sqlClause;

            if (withRegimeAndTarifNotNull)
                result += sqlClauseFromTarif;

            return result;
        }
        /// <summary>
        /// Builds the same text with BADGE_TEMPO and BADGE_TEMPO_ACTIF added to the select list
        /// before the from clause.
        /// </summary>
        private static string getSQLClauseWithBadgeTempo(bool withMessage, bool withRegimeAndTarifNotNull)
        {
            string result = "";
            if (withMessage)
                result = "SELECT distinct i.ID, i.BADGE, i.NOM, i.PRENOM, i.STATUT, i.REGIME, t.REGIME as REGIMET, i.DIVISION, d.DESIGNATION as DIVISION_DES " +
                                      " ,i.MESSAGES";
            else
                result = sqlClauseSelect;

            result += " , BADGE_TEMPO, BADGE_TEMPO_ACTIF ";
            result += sqlClauseFrom;

            if (withRegimeAndTarifNotNull)
                result += sqlClauseFromTarif;

            return result;
        }
    }
}
