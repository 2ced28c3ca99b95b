using System;
using System.Data;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Looks up badges in the BADGE table, which holds either clear numbers (BADGE, BADGE_NUM) or
    /// encrypted ones (NUM_CRP, LU_CRP).
    /// </summary>
    public class BadgeTable
    {
        /// <summary>
        /// Indique si la data base peut être cryptée
        /// -1 non test
        /// 0 non
        /// 1 oui
        /// </summary>
        static QUAMERA.QUAMERABool _tableIsCrypted = QUAMERABool.none;
        public static QUAMERABool tableIsCrypted { get { return _tableIsCrypted; } }

        /// <summary>
        /// Runs the probe only while the state is still none, so the column check hits the database
        /// once per process and the result is then cached for all callers.
        /// </summary>
        public static void setTableIsCrypted(DMISQLInterface dataconnection)
        {
            if (tableIsCrypted == QUAMERABool.none)
            {
                // The table counts as encrypted exactly when the BADGE table has a NUM_CRP column.
                _tableIsCrypted = QUAMERABoolConvert.fromBool(dataconnection.SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("BADGE", "NUM_CRP")) > 0);
            }
        }


        /// <summary>
        /// Retourn les information d'un badge sous la forme de l'object Badge donné par le lecteur
        /// Les informations sont lu dans la table BADGE necessaire pour affinez les informations sur le badge
        /// </summary>
        /// <param name="dataconnection"></param>
        /// <param name="v_badgeLu"></param>
        /// <returns></returns>
        public static Badge getBadgeNumFromTableBADGE(DMISQLInterface dataconnection, string v_badgeLu)
        {
            // Any failure, a bad SQL reply or a decrypted number that int.Parse rejects, gives
            // null, the same result as an unknown badge.
            try
            {
                Badge badge_on_table = null;
                Boolean first_zero_trouve = false;
                string v_badgeLu_modify = "";
                string badge_compare1 = string.Empty, badge_compare2 = string.Empty;
                string requete;

                // A code starting with "0A" is also tried without that prefix and without its
                // leading zeros, e.g. "0A000123456" gives "123456".
                if (v_badgeLu.IndexOf("0A") == 0)
                {
                    first_zero_trouve = false;
                    string cut_badge = v_badgeLu.Substring(2, v_badgeLu.Length - 2);
                    // Correction  pour pouvoir rechercher sous merlin gaia ou sous pelmeno
                    //               badgelu = badge hexa
                    // Suppression des zero de'but
                    foreach (char tmp in cut_badge)
                    {
                        if (tmp != '0')
                            first_zero_trouve = true;
                        if (first_zero_trouve)
                            badge_compare1 += tmp;
                    }
                }

                // Leading zeros are stripped from the full code too, e.g. "0000776426785" gives
                // "776426785"; a code of all zeros gives an empty string.
                first_zero_trouve = false;
                // Modification  pour pouvoir rechercher sous merlin gaia ou sous pelmeno
                //               badgelu = badge IDTECH
                // Suppression des zero de'but
                foreach (char tmp in v_badgeLu)
                {
                    if (tmp != '0')
                        first_zero_trouve = true;
                    if (first_zero_trouve)
                        v_badgeLu_modify += tmp;
                }


                if (_tableIsCrypted == QUAMERABool.none)
                {
                    setTableIsCrypted(dataconnection);
                }


                // modif requete
                requete = "select * from BADGE ";

                if (tableIsCrypted == QUAMERABool.yes)
                {
                    // Both the stripped and the raw code are encrypted and matched, because the
                    // stored form may keep or drop the leading zeros.
                    requete += " where LU_CRP = " + QUAMERAFirebird.quotedStr(CryptageTableBadge.crypt(v_badgeLu_modify)) // ex: badgelu 20000776426785: cb 000776426785
                    + " or LU_CRP = " + QUAMERAFirebird.quotedStr(CryptageTableBadge.crypt(v_badgeLu)); ; // ex: badgelu 020000776426785 : id tech 0000776426785
                }// Si table pas crypté
                else
                {
                    requete += " where BADGE_NUM = " + QUAMERAFirebird.quotedStr(v_badgeLu);

                    // Stripped forms shorter than 6 characters are not used, so short codes cannot
                    // match unrelated badges.
                    if (v_badgeLu_modify.Length >= 6) // ex: bdgelu '50307' : merlin gaia
                    {
                        requete += " or BADGE_NUM = " + QUAMERAFirebird.quotedStr(v_badgeLu_modify);
                    }
                    if (badge_compare1.Length >= 6) // id tech 0000776426785
                    {
                        requete += " or BADGE_NUM = " + QUAMERAFirebird.quotedStr(badge_compare1);
                    }
                    // Without modulo control, the last 8 characters minus the final one are
                    // matched, with any one trailing character allowed, e.g. "12345678" gives like
                    // '%1234567_'. As above, codes shorter than 6 characters are not matched this way.
                    if (!Badge.badgeParams.controler_modulo && v_badgeLu.Length >= 6)
                    {
                        // Recherche sur les 7 premier chiffres
                        string nuban = v_badgeLu;
                        if (v_badgeLu.Length > 8)
                        {
                            nuban = v_badgeLu.Substring(v_badgeLu.Length - 8, 8);
                        }
                        nuban = nuban.Substring(0, nuban.Length - 1);
                        requete += " or BADGE_NUM like " + QUAMERAFirebird.quotedStr("%" + nuban + "_");
                    }
                }
                // A substring match is added for codes over 5 characters. It only applies to clear
                // tables, since encrypted values cannot be compared in part.
                if (tableIsCrypted != QUAMERABool.yes)
                {
                    // Compat Merlin Gaia
                    if (v_badgeLu.Length > 5)
                        requete += " or BADGE_NUM like " + QUAMERAFirebird.quotedStr("%" + v_badgeLu + "%");
                }
                System.Data.DataTable badge_dt = dataconnection.Select(requete);

                // Several rows may match the OR conditions; only the first one returned is used,
                // and row order is not specified.
                if (badge_dt != null && badge_dt.Rows.Count > 0)
                {
                    DataRow dr = badge_dt.Rows[0];
                    int v_badgeIndividu = 0;
                    BadgeFonction v_fonctionTech = BadgeFonction.FB_Inconnue;
                    BadgeType v_type = BadgeType.BadgeClient;

                    if (tableIsCrypted == QUAMERABool.yes)
                    {
                        string badgeCrypte = QUAMERADataRow.getString(dr, "NUM_CRP");
                        // An empty NUM_CRP leaves the individual number at 0.
                        if (badgeCrypte != string.Empty)
                        {
                            v_badgeIndividu = int.Parse(CryptageTableBadge.decrypt(badgeCrypte));
                        }
                    }
                    else
                    {
                        if (dr["BADGE"] != System.DBNull.Value)
                            v_badgeIndividu = (int)dr["BADGE"];
                    }

                    if (dr["FONCTION_BADGES_TECH"] != System.DBNull.Value)
                        v_fonctionTech = (BadgeFonction)(int)dr["FONCTION_BADGES_TECH"];
                    if (dr["TYPE_BADGE"] != System.DBNull.Value)
                        v_type = (BadgeType)(int)dr["TYPE_BADGE"];


                    // The badge keeps the code as read, not the form that matched in the table.
                    badge_on_table = new Badge(v_badgeLu, v_badgeIndividu, v_fonctionTech, v_type);
                    badge_on_table.individuTableBadge = QUAMERADataRow.getInt_CheckExists(dr, "individu");
                }

                return badge_on_table;
            }
            catch 
            { return null; }
        }

        /// <summary>
        /// Retourn le code du badge (lu sur le badge) à partir du numero du badge
        /// </summary>
        /// <param name="dataconnection"></param>
        /// <param name="badgeIndividu"></param>
        /// <returns></returns>
        public static string getBadgeLuFromBadgeIndiv(DMISQLInterface dataconnection, int badgeIndividu)
        {
            // Reverse lookup from the individual number to the code read. With an encrypted table,
            // the number is encrypted and compared exactly on NUM_CRP, and the LU_CRP found is
            // decrypted.
            if (tableIsCrypted == QUAMERABool.none)
            {
                setTableIsCrypted(dataconnection);
            }

            if (tableIsCrypted == QUAMERABool.no)
            {
                return dataconnection.SelectString("select BADGE_NUM from BADGE where BADGE = " + badgeIndividu.ToString());
            }
            else
            {
                string badgeCrypte = CryptageTableBadge.crypt(badgeIndividu.ToString());
                return CryptageTableBadge.decrypt(dataconnection.SelectString("select LU_CRP from BADGE where NUM_CRP = " + QUAMERAFirebird.ToSQLString(badgeCrypte.ToString())));
            }

        }
    

    }
}
