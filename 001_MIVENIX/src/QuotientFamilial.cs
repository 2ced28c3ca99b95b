/*
 * Loads family quotient tariff settings and works out the meal prices of one individual. Static
 * flags are read by loadQuotientFamilialParams, which the constructor calls, and the tri-state
 * _useQuotientFamilial (-1 until set) makes later calls return at once. loadIndividu then reads
 * the individual's quotient ids and ticket and forfait amounts for the current year. It falls back
 * to a default quotient id when none is found, and derives the base amounts that getAideTicket
 * subtracts from. In OGIL mode, checkQFIndividu first rewrites INDIVIDU.QUOTIENT_FAMILIAL to the
 * bracket returned by GET_TRANCHE_OGILINDIVIDU.
 */
using System;
using System.Data;
using QUAMERA;
using MIVENIXCommon;
namespace MIVENIX
{
    /// <summary>
    /// Gère les spécificités des tarifs utilisants le quotient familial.
    /// </summary>
    public class QuotientFamilial : DataConnectedMIVENIX
    {
        /// <summary>
        /// le quotient de l'individu
        /// </summary>
        public int QFIndiv = -1;
        /// <summary>
        /// quotient utilisé pour le ticket
        /// </summary>
        public int _QFIndivTicket = -1;

        /// <summary>
        /// montant du repas au forfait à utiliser pour le calcul de la facture
        /// </summary>
        public decimal montantRepasForfait = 0;

        /// <summary>
        /// montant du repas au  ticket à utiliser pour le calcul de la facture
        /// </summary>
        public decimal montantRepasTicket = 0;


        /// <summary>
        /// montant du repas de base pour le forfait(correspond a tarif de base)
        /// </summary>
        public decimal montantBaseForfait = 0;

        /// <summary>
        /// montant du repas de base pour le ticket(correspond a tarif de base)
        /// </summary>
        public decimal montantBaseTicket = 0;

        /// <summary>
        /// regime de l'individu pour OGIL. "" sinon.
        /// </summary>
        public string regimeOGIL = "";

        /// <summary>
        /// indique que les options quotient familial pour l'aide sont actives
        /// </summary>
        public static bool useQuotientFamilialAide = false;

        /// <summary>
        /// indique l'utilisation de l'aide pour OGIL
        /// </summary>
        public static bool useQuotientFamilialAideOGIL = false;

        /// <summary>
        /// indique si l'individu est de type college 
        /// </summary>
        public bool _isCollege = false;
        /// <summary>
        /// Read from OGIL_USE_COLLEGE only when the OGIL aid flag is on; it adds the college column
        /// to the individual query.
        /// </summary>
        public static bool useQuotientFamilialAideOGILCollege = false;
        /// <summary>
        /// When true, loadIndividu takes the quotient from QUOTIENT_FAMILIAL_INDIVIDU instead of
        /// INDIVIDU and the OGIL function.
        /// </summary>
        public static bool useQuotientFamilialDateValidation = false;
        /// <summary>
        /// Read only when the family quotient is in use; isInterneLimited requires it.
        /// </summary>
        public static bool interneLimiterATarifBase = false;
        public static bool newCalculResa = false;

        /// <summary>
        /// Last result of CalculAidesTicket; reset to 0 when the individual has no quotient.
        /// </summary>
        public decimal aideTicketTCourant = 0;
        public decimal consommeTicketTCourant = 0;

        public decimal aideForfaitTCourant = 0;
        public decimal montantForfaitTCourant = 0;

        /// <summary>
        /// Lowest non-zero quotient id of the current year whose ticket amount exceeds
        /// tarifBaseTicket. Example: if only ids 5 and 8 exceed 3.50, it is 5.
        /// </summary>
        public static int minQFIDTarifBaseTicket = 0;
        public static int minQFIDTarifBaseForfait = 0;

        /// <summary>
        /// constructeur
        /// </summary>
        /// <param name="v_dataConnection"></param>
        public QuotientFamilial(DataConnectionMIVENIX v_dataConnection)
            :base(v_dataConnection)
        {
            // After the first call the parameter load returns immediately, so creating many
            // instances queries the tables once.
            loadQuotientFamilialParams(v_dataConnection);
        }


        #region fonctions statics

        /// <summary>
        /// charger les parametres 
        /// </summary>
        /// <param name="v_dataConnection"></param>
        public static void loadQuotientFamilialParams(DataConnectionMIVENIX v_dataConnection)
        {
            // The assignment just below also marks the parameters as read, so later calls return
            // here even if a query further down throws.
            if (useQuotientFamilialDefined)
                return;
            useQuotientFamilial = false;
            try
            {
                // Aid is on when no PARAM_APPLI row has a null or empty designation. Example: two
                // rows that both have a designation give a count of 0, so aid is on. A failing
                // query leaves the flag unchanged.
                QuotientFamilial.useQuotientFamilialAide =
                    v_dataConnection.SelectInt("select count(*) as N from PARAM_APPLI where QF_AIDE_DESIGNATION is null or  QF_AIDE_DESIGNATION = '' ") == 0;
                if (QuotientFamilial.useQuotientFamilialAide)
                    useQuotientFamilial = true;
            }catch { }
            
            // All general flags below come from the first row of PARAMETRES_GENERAUX.
            DataTable dt = v_dataConnection.Select("select * from PARAMETRES_GENERAUX");
            DataRow row = dt.Rows[0];


            // Active aid already forces the feature on; otherwise the USE_QUOTIENT_FAMILIAL column
            // decides.
            if (!useQuotientFamilial)
             useQuotientFamilial = QUAMERADataRow.getbool_ifNotNullAndExists(row,"USE_QUOTIENT_FAMILIAL", false);

            useQuotientFamilialAideOGIL = QUAMERADataRow.getbool_ifNotNullAndExists(row, "USE_QUOTIENT_FAMILIAL_OGIL", false);
            // OGIL mode forces both the feature and aid on, whatever the earlier reads gave.
            if (useQuotientFamilialAideOGIL)
            {
                useQuotientFamilial = true;
                useQuotientFamilialAide = true;
                useQuotientFamilialAideOGILCollege = QUAMERADataRow.getbool_ifNotNullAndExists(row, "OGIL_USE_COLLEGE", false);
            }

            useQuotientFamilialDateValidation = QUAMERADataRow.getbool_ifNotNullAndExists(row, "QUOTIENT_FAMILIAL_DATE", false);

            if (useQuotientFamilial)
            {
                interneLimiterATarifBase = QUAMERADataRow.getbool_ifNotNullAndExists(row, "OGIL_InterneLimited", false); 

                // Quotient id 0 of the current year holds the base ticket and forfait prices that
                // aids are measured against.
                tarifBaseTicket = v_dataConnection.SelectDecimal("select MONTANT_TICKET from QUOTIENT_FAMILIAL where id=0 and ANNEE = (select anneecourante from parametres_generaux)");
                tarifBaseForfait = v_dataConnection.SelectDecimal("select MONTANT from QUOTIENT_FAMILIAL where id=0 and ANNEE = (select anneecourante from parametres_generaux)");
                minQFIDTarifBaseTicket = v_dataConnection.SelectInt("select min(id) as minid from quotient_familial where annee = (select anneecourante from parametres_generaux)  and id <> 0 and montant_ticket > " + QUAMERAFirebird.ToSqlFloat((double)tarifBaseTicket));
                minQFIDTarifBaseForfait = v_dataConnection.SelectInt("select min(id) as minid from quotient_familial where annee = (select anneecourante from parametres_generaux) and id <> 0  and montant > " + QUAMERAFirebird.ToSqlFloat((double)tarifBaseForfait));

                // Records whether the passage table has an aide column; aideOnPassageActive also
                // needs this.
                _aideOnPassageActive = v_dataConnection.fieldExistsInTable("passage", "aide");
                newCalculResa = QUAMERADataRow.getbool_ifNotNullAndExists(row, "OGIL_newCalculResa", false);
            }
        }


        /// <summary>
        /// indique si le système doit utiliser le quotient familial. 
        /// </summary>
        public static bool useQuotientFamilialDefined
        {
            get
            {
                // Any assignment to useQuotientFamilial moves the field away from -1, which is
                // what marks the parameters as loaded.
                return _useQuotientFamilial != -1;
            }
        }



        /// <summary>
        /// indique si le systèle doit utiliser le quotient familial. 
        /// Ceci ne prend pas en compte si le passage de l'individu se fait avec un repas avec l'option cocher
        /// ou pas
        /// </summary>
        public static bool useQuotientFamilial
        {
            get
            {
                return _useQuotientFamilial == 1;
            }
            set
            {
                _useQuotientFamilial = QUAMERAConvert.boolToInt(value);
            }
        }
        private static int _useQuotientFamilial = -1;
        /// <summary>
        /// Quotient ids used when loading finds no quotient for the individual; the college variant
        /// applies when isCollege is true.
        /// </summary>
        public static int defautQuotientID_J = 10;
        public static int defautQuotientID_J_College = 110;

        /// <summary>
        /// individu : zombie("I" de OGIL), interne("Int" OGIL),interne interne (INT-INTERN et INT-EXTERN OGIL
        /// externe(JOU-EXTE OGIL)
        /// </summary>
        /// <param name="regime_OGIL"></param>
        /// <returns></returns>
        public static bool isInterne(string regime_OGIL)
        {
            // Exact, case-sensitive comparison with the two regime codes.
            return regime_OGIL == "INTERNE" || regime_OGIL == "INT-EXTERN";
        }

        public static bool isInterneLimited(string regime_OGIL)
        {
            // Same codes as isInterne, but only when the limit option read from
            // OGIL_InterneLimited is on.
            return interneLimiterATarifBase && (regime_OGIL == "INTERNE" || regime_OGIL == "INT-EXTERN");
        }


        public static bool aideOnPassageActive()
        {
            // All three conditions must hold: OGIL aid, the new reservation calculation, and the
            // aide column on passage.
            return useQuotientFamilialAideOGIL && newCalculResa && _aideOnPassageActive;
        }
        public static decimal tarifBaseTicket = 0;
        public static decimal tarifBaseForfait = 0;
        private static bool _aideOnPassageActive = false;

        #endregion

        /// <summary>
        /// Calcul le quotient pour le  ticket.Utile seulement si l'individu est interne
        /// </summary>
        public int QFIndivTicket
        {
            get
            {
                // A positive ticket quotient wins; zero or -1 falls back to QFIndiv.
                if (_QFIndivTicket > 0)
                    return _QFIndivTicket;
                else
                    return QFIndiv;
            }
        }

        /// <summary>
        /// indique que l'individu appartient au collége
        /// </summary>
        public bool isCollege
        {
            get
            {
                return _isCollege;
            }
        }

        /// <summary>
        /// indique que l'individu est présent dans la table quotient familial
        /// </summary>
        public bool individuHasQuotient
        {
            get
            {
                // QFIndiv starts at -1 and stays there until loadIndividu finds a row.
                return QFIndiv > 0;
            }
        }

        private int _individu ;
        /// <summary>
        /// charge les information du recordset donné en parametre
        /// </summary>
        /// <param name="v_individu">individu à rechercher. Si 0 alors on force avec un id donnée</param>
        public void loadIndividu(int v_individu)
        {
            // With the feature off nothing is loaded, so prices keep their default of 0.
            if (!useQuotientFamilial)
                return;
            _individu = v_individu;
            string sql = "";

            // In date-validation mode the same quotient id serves as both the individual and
            // ticket quotient, and both amount aliases read the same columns.
            if (useQuotientFamilialDateValidation)
                sql = "select qfi.quotient as qfi, qfi.quotient as QFID_TICKET, qf.montant_ticket as qfimontant_ticket, qf.montant as qfimontant, " +
                    " qf.montant_ticket as qftMONTANT_TICKET, qf.montant as qffMONTANT " +
                    " from QUOTIENT_FAMILIAL_INDIVIDU qfi " +
                    " join individu i on i.id = qfi.individu " +
                    " join QUOTIENT_FAMILIAL qf on qf.id = qfi.QUOTIENT and qf.annee = (select anneecourante from parametres_generaux) " +
                    " where i.id = " + _individu.ToString();
            else
            {
                // Corrects the stored quotient first, so the select below reads the
                // bracket-derived value.
                if (useQuotientFamilialAideOGIL)
                    checkQFIndividu();
                // The inner join on TARIF requires a current-year tariff for the regime with the
                // quotient flag set; without one no row returns and the fields stay unchanged.
                sql = "select distinct   i.QUOTIENT_FAMILIAL as qfi, qfi.montant_ticket qfimontant_ticket, qfi.montant qfimontant, p.QFID_TICKET, qft.MONTANT_TICKET as qftMONTANT_TICKET, "
                  + " p.QFID_FORFAIT, qff.MONTANT as qffMONTANT "
                  + QUAMERAFunctions.IfThen(useQuotientFamilialAideOGIL, " , R.REGIME_OGIL ","")
                  + QUAMERAFunctions.IfThen(useQuotientFamilialAideOGILCollege, " , e.OGIL_LYCEE0_COLLEGE1 ", "")
                  + " from GET_TRANCHE_OGILINDIVIDU(" + _individu.ToString() + ") p cross join INDIVIDU i "
                  + "    join TARIF t on t.REGIME = i.REGIME and t.ANNEE =  (select anneecourante from parametres_generaux) " +
                  " and t.USE_QUOTIENT_FAMILIAL = 1 "
                  + "  left join QUOTIENT_FAMILIAL qfi on qfi.id = i.QUOTIENT_FAMILIAL and qfi.annee = (select anneecourante from parametres_generaux) "
                  + "  left join QUOTIENT_FAMILIAL qft "
                  + "      on qft.id = p.QFID_TICKET and qft.annee = (select anneecourante from parametres_generaux) "
                  + "  left join QUOTIENT_FAMILIAL qff "
                  + "      on qff.id = p.QFID_FORFAIT and qff.annee = (select anneecourante from parametres_generaux) "
                + QUAMERAFunctions.IfThen(useQuotientFamilialAideOGIL, " left join REGIME r on r.ID = i.REGIME ","")
                + QUAMERAFunctions.IfThen(useQuotientFamilialAideOGILCollege, " left join etablissement e on e.id = i.etablissement ", "")
                + " where i.id = " + _individu.ToString();
            }
            DataTable dt = getDataConnection().Select(sql);
            // No matching row leaves every price field as it was before the call.
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                QFIndiv = QUAMERADataRow.getInt(row, "qfi");
                _QFIndivTicket = QUAMERADataRow.getInt(row, "QFID_TICKET");
                // The individual's own quotient amounts are read first, then replaced by the
                // bracket amounts when those are not null. Example: own ticket 4.00 and bracket
                // 3.20 gives 3.20; a null bracket keeps 4.00.
                montantRepasTicket = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal(row, "qfimontant_ticket"));
                montantRepasForfait = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal(row, "qfimontant"));
                montantRepasTicket = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal_ifNotNull(row, "qftMONTANT_TICKET", montantRepasTicket));
                montantRepasForfait = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal_ifNotNull(row, "qffMONTANT", montantRepasForfait));
                // REGIME_OGIL is only selected in OGIL mode without date validation, which is why
                // both conditions are tested.
                if (useQuotientFamilialAideOGIL && !useQuotientFamilialDateValidation)
                    regimeOGIL = QUAMERADataRow.getString(row, "REGIME_OGIL");
                if (useQuotientFamilialAideOGILCollege)
                    _isCollege = QUAMERADataRow.getInt_CheckExists(row, "OGIL_LYCEE0_COLLEGE1") == 1;
                // A quotient of -1 becomes the default id (10, or 110 for college), and its
                // amounts are reloaded. If that id has no row for the year, the earlier amounts
                // stay.
                if (QFIndiv == -1)
                {
                    if (isCollege)
                        QFIndiv = defautQuotientID_J_College;
                    else
                        QFIndiv = defautQuotientID_J;
                    dt = getDataConnection().Select("select qf.montant_ticket, qf.montant from QUOTIENT_FAMILIAL qf "
                    + " where qf.annee = (select anneecourante from parametres_generaux) "
                    + " and id = " +QFIndiv.ToString());
                    if (dt.Rows.Count > 0)
                    {
                        row = dt.Rows[0];
                        montantRepasTicket = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal(row, "montant_ticket"));
                        montantRepasForfait = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal(row, "montant"));
                    }
                }
                // A limited interne pays the base ticket price, so base equals meal price and
                // getAideTicket returns 0.
                if (isInterneLimited(regimeOGIL))
                {
                    montantBaseTicket = tarifBaseTicket;
                    montantRepasTicket = tarifBaseTicket;
                }
                else  if (QFIndivTicket>=minQFIDTarifBaseTicket)
                    montantBaseTicket = montantRepasTicket;
                else
                    montantBaseTicket =tarifBaseTicket;


                if (isInterneLimited(regimeOGIL))
                {
                    montantBaseForfait = tarifBaseForfait;
                    montantRepasForfait = tarifBaseForfait;
                }
                else if (QFIndiv >=minQFIDTarifBaseForfait)
                    montantBaseForfait = montantRepasForfait;
                else
                    montantBaseForfait = tarifBaseForfait;
            }
        }

        /// <summary>
        /// vérifie que le quotient individu dans INDIVIDU est correct
        /// </summary>
        
        private void checkQFIndividu()
        {
            try
            {
                int q = 0;

                // q stays 0 when the function returns no row, and 0 is then written to INDIVIDU on
                // a mismatch.
                DataTable dt = getDataConnection().Select("select qfid_Forfait as qfid from GET_TRANCHE_OGILINDIVIDU(" + _individu.ToString() + ") ");
                if (dt.Rows.Count > 0)
                    q = QUAMERADataRow.getInt(dt.Rows[0], "qfid");


                QFIndiv = getDataConnection().SelectInt("select i.QUOTIENT_FAMILIAL from INDIVIDU i where i.id = " + _individu.ToString());
                // On a mismatch the stored quotient is overwritten with q. The old and new ids are
                // logged in OGIL_ERREUR_QF when the existence check returns a positive count.
                if (QFIndiv != q)
                {
                    try
                    {
                        getDataConnection().Exec("update INDIVIDU set QUOTIENT_FAMILIAL = " + q.ToString() + " where id = " + _individu.ToString() + "");
                        if (getDataConnection().SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("OGIL_ERREUR_QF", "individu")) > 0)
                            getDataConnection().Exec("insert into OGIL_ERREUR_QF (individu,jourheure,QFPasBon,qfbon,program,msg)  "
                                          + "values (" + _individu.ToString() + ",CURRENT_TIMESTAMP," + QFIndiv.ToString() + "," + q.ToString() + "," + DMISQLFormat.toSQL(QUAMERAFileNameFunctions.GetApplicationName()) + ",null)");
                    }
                  
                   
                    catch (Exception e)
                    {
                        QUAMERAConsole.WriteLine("Erreur checkQFIndividu : " + e.Message);
                    }


                    // QFIndiv takes the bracket value even when the update or log failed.
                    QFIndiv = q;
                }
            }
            catch (Exception e)
            {
                // Any failure is only written to the console, so loadIndividu goes on with its own
                // query.
                QUAMERAConsole.WriteLine("Erreur checkQFIndividu : " + e.Message);
            }
        }


        /// <summary>
        /// Calcul les aides perçus.
        ///
        /// </summary>
        /// <returns></returns>
        public decimal CalculAidesTicket()
        {
            // With the feature off, aideTicketTCourant is left untouched; this relies on
            // loadIndividu having set _individu and QFIndiv.
            if (!useQuotientFamilial)
                return 0;
     
            if (QFIndiv <= 0)
            {
                aideTicketTCourant = 0;
                return 0;
            }
            // Sums the aides column that OGIL_CONSOMME_INDIVIDU returns for the individual.
            string sql=" select sum(aides) as aides from OGIL_CONSOMME_INDIVIDU(" + _individu.ToString() + ")";


            aideTicketTCourant = getDataConnection().SelectDecimal(sql);
            return aideTicketTCourant;
        }


        /// <summary>
        /// retourne l'aide pour un ticket
        /// </summary>
        /// <returns></returns>
        public decimal getAideTicket()
        {
            // The aid is the gap between base and meal price, only when the meal price is
            // positive. Example: base 3.50 and meal 2.10 give 1.40; a meal at 0 or above the base
            // gives 0.
            if (montantRepasTicket > 0 && montantBaseTicket > montantRepasTicket)
                return montantBaseTicket - montantRepasTicket;
            else
                return 0;
        }

    }

}
