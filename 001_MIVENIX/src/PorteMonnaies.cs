/*
 * Loads the current quarter's PORTE_MONNAIE rows of one individual into a PorteMonnaieForfait and
 * a PorteMonnaieTicket, then totals that individual's bourses and aides and passes them to a
 * Ventilation. The Ventilation splits those totals between the two, and the shares are written
 * back as BoursesCalcul and AidesCalcul. CalculSolde is the entry point. It creates the static
 * TrimestreInfo.trimestreInfo and ParamBourses.paramBourses objects on first use, and the
 * ParamBourses flags decide which kinds of bourse and aide are counted. loadPorteMonnaieCafet and
 * loadPorteMonnaieFrais read other services for the current year using FIndividu, so they must run
 * after a CalculSolde call. PorteMonnaiePhotocopie reads its PORTE_MONNAIE row, or inserts one,
 * and ParamBourses holds the flags of the first PARAM_BOURSES row.
 */
using System;
using System.Data;
using QUAMERA;
using DMIDB;
using OCSCommon;
namespace MIVENIX
{
    /// <summary>
    /// Keeps the PorteMonnaie objects of the individual given to the last CalculSolde call, plus
    /// the bourse excedent computed for it; one instance can be reused for several individuals
    /// because CalculSolde rebuilds the forfait and ticket objects on each call.
    /// </summary>
    public class PorteMonnaiesIndiv : DataConnectedOCS
    {
        /// <summary>
        /// Ids read from BOURSES rows with TRAITER=1 for the current individual; rebuilt in
        /// CalculSolde just before any IsBourseTreated check, and null until that point.
        /// </summary>
        private int[] ListBoursesTreated;
        /// <summary>
        /// Set only by CalculSolde(int) and used by every query in this class, including the Cafet,
        /// Frais and aide loaders.
        /// </summary>
        private int FIndividu;
        public PorteMonnaieForfait PMForfait;
        public PorteMonnaieTicket PMTicket;
        public PorteMonnaieFrais PMFrais;
        public PorteMonnaieCafet PMCafet;
        /// <summary>
        /// Kept between calls: CalculSolde(int) reuses whatever tarif and force flag the last
        /// three-argument call stored, and a null tarif means the full calculation with no early
        /// return.
        /// </summary>
        Tarif _tarif;
        bool _forcerCalculSolde;
        static bool use_POSTPAIEMENT_IF_PRELEV;
        /// <summary>
        /// Written only at the very end of CalculSolde, so an early return for postpaiement leaves
        /// the value from the previous call.
        /// </summary>
        public decimal ExcedentBoursePayable;
        /// <summary>
        /// Only ever set to true (on the postpaiement early return), so once set it stays true for
        /// the life of this instance.
        /// </summary>
        public bool nocheckFinanceDoneSuitePostpaiement = false;
        /// <summary>
        /// Loads the static quotient familial parameters first; quotientFamilial is created only
        /// when useQuotientFamilial is on, so it stays null otherwise and every use of it sits
        /// behind that flag.
        /// </summary>
        public PorteMonnaiesIndiv(DataConnectionOCS v_dataConnection)
            : base(v_dataConnection)
        {
            QuotientFamilial.loadQuotientFamilialParams(v_dataConnection);
            if (QuotientFamilial.useQuotientFamilial)
                quotientFamilial = new QuotientFamilial(v_dataConnection);
        }

        /// <summary>
        /// True when the bourse id was read from BOURSES with TRAITER=1; such bourses are skipped
        /// in the extra calculations of CalculSolde.
        /// </summary>
        private bool IsBourseTreated(int val)
        {
            return QUAMERA.QUAMERACompare.In(val, this.ListBoursesTreated);
        }
        /// <summary>
        /// Same membership test, with the TypeBourse value cast to its int id.
        /// </summary>
        private bool IsBourseTreated(TypeBourse val)
        {
            return QUAMERA.QUAMERACompare.In((int)val, this.ListBoursesTreated);
        }
        /// <summary>
        /// Runs the calculation with a tarif but without forcing, so a postpaiement tarif can end
        /// it early.
        /// </summary>
        public void CalculSolde(int vindividu, Tarif vTarif)
        {
            CalculSolde(vindividu, vTarif, false);
        }
        /// <summary>
        /// Both fields must be stored before delegating, because CalculSolde(int) reads them
        /// instead of taking parameters.
        /// </summary>
        public void CalculSolde(int vindividu, Tarif vTarif, bool forcerCalculSolde)
        {
            _forcerCalculSolde = forcerCalculSolde;
            _tarif = vTarif;
            CalculSolde(vindividu);
        }
        /// <summary>
        /// Null unless the constructor saw QuotientFamilial.useQuotientFamilial set.
        /// </summary>
        public QuotientFamilial quotientFamilial;
        /// <summary>
        /// Returns mtForfait times the sum, over FINANCES rows of TYPE_ENREG 2 linked to this
        /// porte-monnaie through VENTILATION, of NB_JOURS / JOURS_THEO; e.g. rows 10/30 and 5/30
        /// give 0.5, so a forfait of 120 yields 60. The cast needs a numeric sum, and CalculSolde
        /// catches any exception from this call.
        /// </summary>
        public decimal calculRO_FromNJoursEncaissements(int pmid, decimal mtForfait)
        {
            // The numeric(10,3) casts make the division fractional in SQL, so 10 over 30 gives
            // 0.333 and not an integer quotient of 0.
            decimal percent = (decimal)(getDataConnection().SelectValue(@" select sum(cast(f.NB_JOURS as numeric(10, 3)) / cast(f.JOURS_THEO as numeric(10, 3) ))
   from VENTILATION v join FINANCES f on v.ENCAISSEMENT = f.id and f.TYPE_ENREG = 2
  where v.PORTE_MONNAIE = " + pmid.ToString()));

            return percent * mtForfait;
        }
        /// <summary>
        /// Loads both restaurant porte-monnaies of vindividu, possibly stops early for
        /// postpaiement, then builds bourse and aide totals and ventilates them; later steps read
        /// values set by earlier ones, so the order of the blocks matters.
        /// </summary>
        public void CalculSolde(int vindividu)
        {
            // Fresh objects on every call keep values of a previous individual out of the result;
            // PMCafet and PMFrais are left as they were.
            PMForfait = new PorteMonnaieForfait();
            PMTicket = new PorteMonnaieTicket();
            this.FIndividu = vindividu;
            // Static and created once, so every instance works on the quarter and year loaded
            // first.
            if (TrimestreInfo.trimestreInfo == null)
                TrimestreInfo.trimestreInfo = new TrimestreInfo(this.getDataConnection(), true);
            if (ParamBourses.paramBourses == null)
                ParamBourses.paramBourses = new ParamBourses(this.getDataConnection(), true);

            DataTable dt;
            string trimestre = TrimestreInfo.trimestreInfo.trimestre.ToString();
            string annee = TrimestreInfo.trimestreInfo.annee.ToString();
            PMForfait.trimestre = TrimestreInfo.trimestreInfo.trimestre;
            PMForfait.Annee = TrimestreInfo.trimestreInfo.annee;
            PMTicket.trimestre = TrimestreInfo.trimestreInfo.trimestre;
            PMTicket.Annee = TrimestreInfo.trimestreInfo.annee;

            // Quotient familial amounts are loaded when the feature is on and the tarif is absent
            // or uses it; with no tarif, only when the individual actually has a quotient tarif.
            if (QuotientFamilial.useQuotientFamilial && (_tarif == null || _tarif.useQuotientfamilial))
            {
                if (_tarif == null)
                {
                    if (QuotientFamilialFunctions.individusHasTarifQuotient(FIndividu, this.getDataConnection()))
                        loadQuotientFamilialInfos();
                }
                else
                    loadQuotientFamilialInfos();
            }

            // Finds the forfait porte-monnaie id for this individual, quarter and year; the ticket
            // lookup below differs only by passing 2 instead of 1 as the fourth argument.
            PMForfait.IDPorteMonnaie = PorteMonnaieDB.getPorteMonnaieID(this.getDataConnection(), this.FIndividu, 1, 1, TrimestreInfo.trimestreInfo.trimestre, TrimestreInfo.trimestreInfo.annee);
            dt = this.getDataConnection().Select("select *  from PORTE_MONNAIE where ID=" + PMForfait.IDPorteMonnaie.ToString());
            // Rows[0] throws if no PORTE_MONNAIE row has the returned id.
            DataRow dr = dt.Rows[0];
            // Each DBNull check keeps the object's default value when the column is empty.
            if (!(dr["Prepaiement"] == System.DBNull.Value))
                PMForfait.Prepaiement = (int)dr["Prepaiement"] == 1;
            if (!(dr["RESPECT_REGIME"] == System.DBNull.Value))
                PMForfait.respect_regime = (int)dr["RESPECT_REGIME"] == 1;
            if (!(dr["paye"] == System.DBNull.Value))
                PMForfait.Payed = (decimal)dr["paye"];
            if (!(dr["Remise_Ordre"] == System.DBNull.Value))
                PMForfait.RemiseOrdre = (decimal)dr["Remise_Ordre"];
            if (!(dr["bourses"] == System.DBNull.Value))
                PMForfait.BoursesTraited = (decimal)dr["bourses"];
            if (!(dr["aides"] == System.DBNull.Value))
                PMForfait.Aides = (decimal)dr["aides"];
            if (!(dr["Solde_Anterieur"] == System.DBNull.Value))
                PMForfait.Solde_Anterieur = (decimal)dr["Solde_Anterieur"];
            if (dr.IsNull("PRELEVEMENT")==false)
                PMForfait.PrelevementAuto = (int)dr["PRELEVEMENT"] == 1;
            PMForfait.IsCurrentPorteMonnaie = true;


            // The forfait amount is fetched only with no tarif, or with a forfait tarif that is
            // prepaid, with the general postpaiement display flag on, or when forced; otherwise
            // montant keeps its default.
            if (_tarif == null || (_tarif.Forfait
                && (PMForfait.IsPrepaiement(_tarif.paiementType)
                || ReaderBase.displaySoldePostpaiementGeneral
                || _forcerCalculSolde)))
            {
                // The quotient familial variant of the amount function is chosen by the same
                // global flag that decides whether quotient data was loaded above.
                if (QuotientFamilial.useQuotientFamilial)
                    dt = this.getDataConnection().Select("select * from GET_MT_FORFAIT_QT(" + this.FIndividu.ToString() + "," + trimestre + "," + annee + ")");
                else
                    dt = this.getDataConnection().Select("select * from GETMONTANTFORFAIT(" + this.FIndividu.ToString() + "," + trimestre + "," + annee + ")");

                if (dt.Rows.Count > 0)
                {
                    // Column 0 is the forfait amount and column 1 MontantRemisePrincipe; both are
                    // read as float, then converted to decimal and rounded with RoundCurrency.
                    if (!(dt.Rows[0][0] == System.DBNull.Value))
                        PMForfait.montant = OCS_Common.RoundCurrency((decimal)(float)(dt.Rows[0][0]));

                    if (!(dt.Rows[0][1] == System.DBNull.Value))
                        PMForfait.MontantRemisePrincipe = OCS_Common.RoundCurrency((decimal)(float)(dt.Rows[0][1]));

                    // A stored positive RemiseOrdre is replaced by the share of montant from
                    // calculRO_FromNJoursEncaissements; if that call throws, the error is logged
                    // and the stored value stays.
                    if (QuotientFamilial.useQuotientFamilial && PMForfait.RemiseOrdre > decimal.Zero)
                    {
                        try
                        {
                            PMForfait.RemiseOrdre = calculRO_FromNJoursEncaissements(PMForfait.IDPorteMonnaie, PMForfait.montant);
                        }
                        catch (Exception err)
                        {
                            QUAMERAConsole.WriteLine("Erreur calculRO_FromNJoursEncaissements " + err.Message);
                        }
                    }
                }
            }
            // Ticket porte-monnaie of the same individual and quarter, read the same way as the
            // forfait one plus CONSOMME, CONSOMME_REMISEPRINCIPE and DECOUVERT.
            PMTicket.IDPorteMonnaie = PorteMonnaieDB.getPorteMonnaieID(this.getDataConnection(), this.FIndividu, 1, 2, TrimestreInfo.trimestreInfo.trimestre, TrimestreInfo.trimestreInfo.annee);
            dt = this.getDataConnection().Select("select * from PORTE_MONNAIE where ID=" + PMTicket.IDPorteMonnaie.ToString());
            dr = dt.Rows[0];
            if (!(dr["Prepaiement"] == System.DBNull.Value))
                PMTicket.Prepaiement = (int)dr["Prepaiement"] == 1;
            if (!(dr["RESPECT_REGIME"] == System.DBNull.Value))
                PMTicket.respect_regime = (int)dr["RESPECT_REGIME"] == 1;
            if (!(dr["paye"] == System.DBNull.Value))
                PMTicket.Payed = (decimal)dr["paye"];
            if (!(dr["bourses"] == System.DBNull.Value))
                PMTicket.BoursesTraited = (decimal)dr["bourses"];
            if (!(dr["aides"] == System.DBNull.Value))
                PMTicket.Aides = (decimal)dr["aides"];
            if (!(dr["Solde_Anterieur"] == System.DBNull.Value))
                PMTicket.Solde_Anterieur = (decimal)dr["Solde_Anterieur"];
            if (!(dr["CONSOMME"] == System.DBNull.Value))
                PMTicket.consomme = (decimal)dr["CONSOMME"];
            if (!(dr["CONSOMME_REMISEPRINCIPE"] == System.DBNull.Value))
                PMTicket.ConsommeRemisePrincipe = (decimal)dr["CONSOMME_REMISEPRINCIPE"];
            if (dr.IsNull("PRELEVEMENT") == false) PMTicket.PrelevementAuto = (int)dr["PRELEVEMENT"] == 1;
            // DECOUVERT defaults to 0 when the column is null.
            PMTicket.DecouvertAutorise = QUAMERA.QUAMERADataRow.getDecimal_ifNotNull(dr, "DECOUVERT", 0);
            PMTicket.IsCurrentPorteMonnaie = true;

            // With a non-quotient tarif and no forcing, a non-prepaid side of the tarif's type
            // stops here: e.g. a forfait tarif whose forfait porte-monnaie is postpaid returns
            // before any bourse or aide is computed, so BoursesCalcul and AidesCalcul keep their
            // defaults.
            if (_tarif != null && !_forcerCalculSolde)
            {
                if (!_tarif.useQuotientfamilial)
                {
                    if (_tarif.Forfait && !PMForfait.IsPrepaiement(_tarif.paiementType))
                    {
                        this.nocheckFinanceDoneSuitePostpaiement = true;
                        return;
                    }
                    if (!_tarif.Forfait && !PMTicket.IsPrepaiement(_tarif.paiementType))
                    {
                        this.nocheckFinanceDoneSuitePostpaiement = true;
                        return;
                    }
                }
            }

            // Running totals: bourses subtracted from the balances, bourses paid out, and the base
            // used by remise principe, quotient and reduction.
            decimal totalBourseAdeduire = 0;
            decimal totalBourseAPayer = 0;
            decimal SommeBourseForRemisePrincipe = 0;

            // May have no row; every later Rows[0] read of this table sits inside a try, so a
            // missing row just leaves those options unset.
            DataTable dtBourseIndiv = this.getDataConnection().Select("select * from BOURSE_INDIV where individu=" + this.FIndividu.ToString());

            dt = this.getDataConnection().Select("select BOURSE from BOURSES where TRAITER=1 and individu=" + this.FIndividu.ToString());
            ListBoursesTreated = new int[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
                ListBoursesTreated[i] = (int)(dt.Rows[i][0]);

            // Each active, untreated bourse goes to the deduction total when paye is 0 and to the
            // pay total otherwise; e.g. rows (0, 50, type 1) and (1, 20, type 2) give 50 to
            // deduct, 20 to pay and 50 in SommeBourseForRemisePrincipe, since only TYPE_BOURSE 1,
            // 3, 5, 6 or 7 feed that base.
            dt = this.getDataConnection().Select("select paye, montant, TYPE_BOURSE  from MONTANT_BOURSES_ONE_INDIV(" + this.FIndividu.ToString() + ",0) where actif=1 and traiter=0");
            foreach (DataRow dr1 in dt.Rows)
            {
                if ((int)dr1[0] == 0)
                    totalBourseAdeduire += (decimal)dr1[1];
                else
                    totalBourseAPayer += (decimal)dr1[1];
                if (QUAMERA.QUAMERACompare.In(dr1[2], 1, 3, 5, 6, 7))
                    SommeBourseForRemisePrincipe += (decimal)dr1[1];
            }
            // Aides are based on the forfait amount net of RemiseOrdre, so this must follow the
            // RemiseOrdre recalculation; if the forfait amount was not fetched it is 0 and
            // percentage aides add nothing.
            AidesTotal aidesTotal = CalculAidesTotal(this.PMForfait.montant - this.PMForfait.RemiseOrdre);

            int remiseprincipe1 = 0;
            Ventilation _ventilation = new Ventilation();
            // A missing BOURSE_INDIV row or a null REMISE_PRINCIPE makes the reads throw, which
            // sets the rate to 0 and skips the remise principe; PayerExcedant keeps whatever was
            // set before the throw.
            try
            {
                _ventilation.PayerExcedant = QUAMERA.QUAMERADataRow.getInt(dtBourseIndiv.Rows[0], "PAYE_EXCEDANT") == 1;
                remiseprincipe1 = (int)dtBourseIndiv.Rows[0]["REMISE_PRINCIPE"];
            }
            catch
            {
                remiseprincipe1 = 0;
            }
            RemisePrincipe _remiseprincipe = new RemisePrincipe();
            // Applied only for a positive rate and when the remise principe bourse is not already
            // marked TRAITER.
            if (remiseprincipe1 > 0)
            {
                if (IsBourseTreated(TypeBourse.RemisePrincipe) == false)
                {
                    _remiseprincipe.Payer = ParamBourses.paramBourses.REMISEPRINCIPEPAYE;
                    _remiseprincipe.SommeBourse = SommeBourseForRemisePrincipe;
                    _remiseprincipe.ConsommeTicket = PMTicket.ConsommeRemisePrincipe;
                    _remiseprincipe.MontantForfait = PMForfait.MontantRemisePrincipe;

                    if (QuotientFamilial.useQuotientFamilial && quotientFamilial != null && quotientFamilial.individuHasQuotient)
                        //Conversion Montants Forfait et Ticket en base de Montants
                        //recalculés par l'application de sur les montants facturatrés du Quotient Familial
                        // C'est la méthode employée pour les montants de bourses ci-dessous                        
                    {
                        // Converts a billed amount into a number of meals and prices them at the
                        // base rate: e.g. 30 billed at montantRepasForfait 1.5 is 20 meals, times
                        // montantBaseForfait 3 gives 60; both zero checks avoid a division by
                        // zero.
                        if (PMForfait.MontantRemisePrincipe != decimal.Zero && quotientFamilial.montantRepasForfait != decimal.Zero)
                            _remiseprincipe.MontantForfait = QUAMERACurrency.RoundCentime((PMForfait.MontantRemisePrincipe / quotientFamilial.montantRepasForfait) * quotientFamilial.montantBaseForfait);
                        if (PMTicket.ConsommeRemisePrincipe != decimal.Zero && quotientFamilial.montantRepasTicket != decimal.Zero)
                            _remiseprincipe.ConsommeTicket = QUAMERACurrency.RoundCentime((PMTicket.ConsommeRemisePrincipe / quotientFamilial.montantRepasTicket) * quotientFamilial.montantBaseTicket);
                    }

                    _remiseprincipe.TauxRemise = remiseprincipe1;
                    // REMISEPRINCIPEPAYE decides whether the remise is added to the paid total or
                    // to the deducted total.
                    if (_remiseprincipe.Payer)
                        totalBourseAPayer += _remiseprincipe.getRemise();
                    else
                        totalBourseAdeduire += _remiseprincipe.getRemise();
                }
            }
            try
            {
                // Computed only when USE_QUOTIENT_BOURSE is on and Quotient_Bourses1 is not
                // treated; an exception anywhere in the block is caught and the totals keep what
                // they held before it.
                if (ParamBourses.paramBourses.USE_QUOTIENT_BOURSE  //0.1.4.7 utilisation du paramétre USE_QUOTIENT
                    & (IsBourseTreated(TypeBourse.Quotient_Bourses1) == false))
                {
                    QuotientBourse _quotientbourse = null;
                    _quotientbourse = new QuotientBourse();
                    _quotientbourse.QuotientBeforeDeductionBourse = ParamBourses.paramBourses.QUOTIENT_BEFORE_VENTIL;
                    dt = this.getDataConnection().Select("select id,quotient1,quotient2,quotient3,quotient4 from BOURSE_INDIV where individu=" + this.FIndividu.ToString());
                    if (dt.Rows.Count > 0)
                    {
                        // Payer starts false; the amount goes to the paid total only if
                        // CalculMontants sets it to true.
                        _quotientbourse.Payer = false;
                        // The quotient base is the typed bourse sum plus the remise principe
                        // amount from getRemise.
                        if (_remiseprincipe != null)
                            _quotientbourse.SommeBourse = SommeBourseForRemisePrincipe + _remiseprincipe.getRemise();
                        else
                            _quotientbourse.SommeBourse = SommeBourseForRemisePrincipe;
                        _quotientbourse.ConsommeTicket = PMTicket.ConsommeRemisePrincipe;
                        _quotientbourse.MontantForfait = PMForfait.MontantRemisePrincipe;

                        if (!(dt.Rows[0]["Quotient1"] == System.DBNull.Value))
                            _quotientbourse.Quotient1 = (decimal)dt.Rows[0]["Quotient1"];
                        if (!(dt.Rows[0]["Quotient2"] == System.DBNull.Value))
                            _quotientbourse.Quotient2 = (decimal)dt.Rows[0]["Quotient2"];
                        if (!(dt.Rows[0]["Quotient3"] == System.DBNull.Value))
                            _quotientbourse.Quotient3 = (decimal)dt.Rows[0]["Quotient3"];
                        if (!(dt.Rows[0]["Quotient4"] == System.DBNull.Value))
                            _quotientbourse.Quotient4 = (decimal)dt.Rows[0]["Quotient4"];
                        _quotientbourse.CalculMontants();
                        if (_quotientbourse.Payer)
                            totalBourseAPayer += _quotientbourse.getMontantTotal();
                        else
                            totalBourseAdeduire += _quotientbourse.getMontantTotal();
                    }
                }
            }
            catch (Exception err)
            {
                string s = err.Message;
            }
            // The reduction definition comes from REDUCTION_BOURSES_DEF in BOURSE_INDIV and is
            // skipped when that id is in the treated list or has no BOURSES_DEF row; any exception
            // is caught and adds nothing.
            if (ParamBourses.paramBourses.USE_REDUCTION)
            {
                try
                {
                    ReductionBourses _reduction = new ReductionBourses();
                    _reduction.ReductionID = (int)dtBourseIndiv.Rows[0]["REDUCTION_BOURSES_DEF"];
                    if (IsBourseTreated(_reduction.ReductionID) == false)
                    {
                        dt = this.getDataConnection().Select("select * from BOURSES_DEF where id=" + _reduction.ReductionID.ToString());
                        if (dt.Rows.Count > 0)
                        {
                            _reduction.ReductionPourcent = (decimal)dt.Rows[0]["REDUCTION"];
                            _reduction.Designation = dt.Rows[0]["designation"].ToString();
                            // A null paye leaves Payer at its default, so the reduction then goes
                            // by whatever that default is.
                            if (!(dt.Rows[0]["paye"] == System.DBNull.Value))
                                _reduction.Payer = (int)dt.Rows[0]["paye"] == 1;
                            if (_remiseprincipe != null)
                                _reduction.SommeBourse = SommeBourseForRemisePrincipe + _remiseprincipe.getRemise();
                            else
                                _reduction.SommeBourse = SommeBourseForRemisePrincipe;
                            _reduction.ConsommeTicket = PMTicket.ConsommeRemisePrincipe;
                            _reduction.MontantForfait = PMForfait.MontantRemisePrincipe;
                            _reduction.QuotientBeforeDeductionBourse = ParamBourses.paramBourses.QUOTIENT_BEFORE_VENTIL;
                            _reduction.CalculMontant();
                            if (_reduction.Payer)
                                totalBourseAPayer += _reduction.GetMontant();
                            else
                                totalBourseAdeduire += _reduction.GetMontant();
                        }
                    }
                }
                catch (Exception err)
                {
                    string s = err.Message;
                }
            }

            // The balances passed in already include the values loaded above, before BoursesCalcul
            // and AidesCalcul are set.
            _ventilation.SoldeForfait = PMForfait.getSolde();
            _ventilation.Soldeticket = PMTicket.getSolde();
            _ventilation.ForfaitActif = PMForfait.IsActif();
            _ventilation.TicketActif = PMTicket.IsActif();
            // FraisActif is not assigned in this method; when no side is active, the ticket side
            // is marked active.
            if (!_ventilation.ForfaitActif & !_ventilation.TicketActif & !_ventilation.FraisActif)
                _ventilation.TicketActif = true;
            _ventilation.BourseADeduire = totalBourseAdeduire;
            _ventilation.BourseAPayer = totalBourseAPayer;
            try
            {
                // DEDUCTION_TYPE 1 makes DEDUCTION_MONTANT a limit and 2 a forced amount; other
                // types, null columns or a missing row leave both unset.
                if ((dtBourseIndiv.Rows[0].IsNull("DEDUCTION_TYPE") == false)
                    && (dtBourseIndiv.Rows[0].IsNull("DEDUCTION_MONTANT") == false))
                {
                    if ((int)dtBourseIndiv.Rows[0]["DEDUCTION_TYPE"] == 1)
                        _ventilation.DeductionLimit = (decimal)dtBourseIndiv.Rows[0]["DEDUCTION_MONTANT"];
                    else if ((int)dtBourseIndiv.Rows[0]["DEDUCTION_TYPE"] == 2)
                        _ventilation.DeductionForced = (decimal)dtBourseIndiv.Rows[0]["DEDUCTION_MONTANT"];
                }
            }
            catch { }
            // Fills the remaining Ventilation inputs, then distributes aides first and bourses
            // second.
            _ventilation.PayerFrais = ParamBourses.paramBourses.FRAISPAYE;
            _ventilation.TotalAides = aidesTotal.TotalAidesDirect + aidesTotal.TotalAidesPourcent;
            _ventilation.TotalAidesTicketRepas = aidesTotal.TotalAidesTicketRepas;
            _ventilation.ventilerAides();
            _ventilation.VentilerBourses();

            // The Ventilation results are copied back to the porte-monnaies, and the excedent
            // payable is kept for the caller.
            this.PMForfait.BoursesCalcul = _ventilation.VentilOnForfait;
            this.PMForfait.AidesCalcul = _ventilation.AidesOnForfait;

            this.PMTicket.BoursesCalcul = _ventilation.VentilOnTicket;
            this.PMTicket.AidesCalcul = _ventilation.AidesOnTicket;

            ExcedentBoursePayable = _ventilation.ExcedentPayable;

        }

        /// <summary>
        /// Sum of both restaurant balances; PMForfait and PMTicket are null until CalculSolde has
        /// run, so calling this earlier throws.
        /// </summary>
        public decimal getSoldeResto()
        {
            return this.PMForfait.getSolde() + PMTicket.getSolde();
        }
        /// <summary>
        /// Sum of the stored Solde_Anterieur values of both restaurant porte-monnaies, with the
        /// same need for a prior CalculSolde.
        /// </summary>
        public decimal getSoldeAnterieurResto()
        {
            return this.PMForfait.Solde_Anterieur + PMTicket.Solde_Anterieur;
        }
        /// <summary>
        /// Adds the three aide totals into one amount, based on the given net forfait.
        /// </summary>
        private decimal CalculAides(decimal MontantNetForfait)
        {
            AidesTotal _ret = this.CalculAidesTotal(MontantNetForfait);
            return _ret.TotalAidesDirect + _ret.TotalAidesPourcent + _ret.TotalAidesTicketRepas;
        }

        /// <summary>
        /// Needs quotientFamilial non-null and PMTicket and PMForfait already created; CalculSolde
        /// calls it only after both and under the useQuotientFamilial check.
        /// </summary>
        protected void loadQuotientFamilialInfos()
        {
            this.quotientFamilial.loadIndividu(this.FIndividu);
            this.PMTicket.quotientFamilialMontant = this.quotientFamilial.montantRepasTicket;
            this.PMForfait.quotientFamilialMontant = this.quotientFamilial.montantRepasForfait;
        }

        /// <summary>
        /// Totals the current quarter's aides: direct amounts, percentages applied in turn to what
        /// is left of the net forfait, and ticket-repas aides based on meals eaten; all three are
        /// rounded before returning.
        /// </summary>
        private AidesTotal CalculAidesTotal(decimal MontantNetForfait)
        {
            AidesTotal ret = new AidesTotal();
            decimal mtAides = 0;
            decimal dejaUtilise = 0;
            string filterQuotientFamilial = "";

            try
            {
                // In quotient familial aide mode, aides tied to a PRESTATION_QUOTIENT_F are left
                // out of these sums.
                if (QuotientFamilial.useQuotientFamilialAide)
                    filterQuotientFamilial = " and ai.PRESTATION_QUOTIENT_F is null ";

                if (ParamBourses.paramBourses.USE_AIDES_POURCENT)
                {
                    // Direct aides are those whose AIDES row has no percentage.
                    object o = this.getDataConnection().SelectValue(@" select sum(MONTANT) as SumMontant from AIDE_INDIV  ai
  join AIDES a on ai.AIDE=a.id
  where (pourcent=0 or pourcent is null) 
  and  trimestre = " + TrimestreInfo.trimestreInfo.trimestre.ToString()
                        + " and annee = " + TrimestreInfo.trimestreInfo.annee.ToString() + filterQuotientFamilial
                        + " and individu = " + this.FIndividu.ToString());
                    if (o != null)
                        ret.TotalAidesDirect = (decimal)o;
                    DataTable DT = this.getDataConnection().Select(@" select a.pourcent, ai.id from AIDE_INDIV ai 
  join AIDES a on ai.AIDE=a.id 
  where  pourcent<>0 and pourcent is not null and trimestre = " + TrimestreInfo.trimestreInfo.trimestre.ToString()
                        + " and annee = " + TrimestreInfo.trimestreInfo.annee.ToString()
                        + " and individu = " + this.FIndividu.ToString() + filterQuotientFamilial
                        + " order by DATE_ATTRIBUTION, ai.id");
                    // Percentages apply one after another to what remains, in DATE_ATTRIBUTION
                    // order: net 100, direct 20, then 10% of 80 gives 8, and 50% of 100-20-8=72
                    // gives 36, for 44 in total.
                    foreach (DataRow dr in DT.Rows)
                    {
                        mtAides = MontantNetForfait - ret.TotalAidesDirect - ret.TotalAidesPourcent;
                        // Once direct and earlier percentage aides cover the net amount, later
                        // percentages add nothing.
                        if (mtAides > 0)
                        {
                            dejaUtilise = ((decimal)dr[0] / 100) * mtAides;
                            ret.TotalAidesPourcent += dejaUtilise;
                        }
                    }
                }
                else
                {
                    // Without percentage mode every aide's MONTANT is summed as direct, with no
                    // join to AIDES.
                    object o = this.getDataConnection().SelectValue(@" select sum(MONTANT) as SumMontant from AIDE_INDIV ai 
  where  trimestre = " + TrimestreInfo.trimestreInfo.trimestre.ToString()
                            + " and annee = " + TrimestreInfo.trimestreInfo.annee.ToString() + filterQuotientFamilial
                            + " and individu = " + this.FIndividu.ToString());
                    if (o != null)
                        ret.TotalAidesDirect = (decimal)o;
                }

                // Ticket-repas aides pay a fixed amount per meal: e.g. 0.5 per meal and 40
                // REPAS_CONSOMMES on the ticket porte-monnaie give 20.
                if (ParamBourses.paramBourses.USE_AIDE_TICKET_REPAS)
                {
                    object o = this.getDataConnection().SelectValue(@" select  sum(a.MONTANT_TICKET_REPAS) as SumMontant  from AIDE_INDIV  ai
  join AIDES a on ai.AIDE=a.id
  where a.TICKET_REPAS = 1 and a.MONTANT_TICKET_REPAS > 0 
  and  trimestre = " + TrimestreInfo.trimestreInfo.trimestre.ToString()
 + " and annee = " + TrimestreInfo.trimestreInfo.annee.ToString() + filterQuotientFamilial
 + " and individu = " + this.FIndividu.ToString());
                    if (o != null)
                    {
                        decimal montantAide = (decimal)o;
                        int consomme = this.getDataConnection().SelectInt(@"select REPAS_CONSOMMES from PORTE_MONNAIE 
 where TRIMESTRE=" + TrimestreInfo.trimestreInfo.trimestre.ToString()
                 + " and ANNEE=" + TrimestreInfo.trimestreInfo.annee.ToString()
                 + " and service=" + ((int)TypeService.Restaurant).ToString()
                 + " and sous_service=" + ((int)TypeSousService.Ticket).ToString()
                 + " and individu=" + this.FIndividu.ToString());
                        ret.TotalAidesTicketRepas = consomme * montantAide;
                    }
                }

                decimal QF_montantTotalAidesTitreTicket = 0;
                // Quotient familial ticket aides are added when that mode is on and the tarif is
                // absent or uses quotient familial.
                if (QuotientFamilial.useQuotientFamilialAide
                    && (_tarif == null || _tarif.useQuotientfamilial))
                    QF_montantTotalAidesTitreTicket = quotientFamilial.CalculAidesTicket();

                ret.TotalAidesTicketRepas += QF_montantTotalAidesTitreTicket;
            }
            catch
            {
                // Any failure turns USE_AIDES_POURCENT off on the shared static ParamBourses,
                // which changes later calls for every instance; totals reached before the failure
                // are still rounded and returned.
                ParamBourses.paramBourses.USE_AIDES_POURCENT = false;
            }
            ret.TotalAidesTicketRepas = OCS_Common.RoundCurrency(ret.TotalAidesTicketRepas);
            ret.TotalAidesDirect = OCS_Common.RoundCurrency(ret.TotalAidesDirect);
            ret.TotalAidesPourcent = OCS_Common.RoundCurrency(ret.TotalAidesPourcent);
            return ret;
        }

        /// <summary>
        /// Reads the Cafet porte-monnaie for the current year from PARAMETRES_GENERAUX, with no
        /// quarter filter, using the first row found; with no row PMCafet stays a new object with
        /// default values.
        /// </summary>
        public void loadPorteMonnaieCafet()
        {
            this.PMCafet = new PorteMonnaieCafet();
            DataTable DT = this.getDataConnection().Select(@"select *  from PORTE_MONNAIE
 where individu = " + this.FIndividu + @" and service = " + ((int)TypeService.Cafet).ToString()
                + " and annee = (select anneecourante from parametres_generaux) ");
            if (DT.Rows.Count > 0)
            {
                DataRow dr = DT.Rows[0];
                PMCafet.IDPorteMonnaie = (int)dr["id"];
                if (!(dr["CONSOMME"] == System.DBNull.Value))
                    PMCafet.consomme = (decimal)dr["CONSOMME"];
                if (!(dr["Prepaiement"] == System.DBNull.Value))
                    PMCafet.Prepaiement = (int)dr["Prepaiement"] == 1;
                if (!(dr["RESPECT_REGIME"] == System.DBNull.Value))
                    PMCafet.respect_regime = (int)dr["RESPECT_REGIME"] == 1;
                if (!(dr["paye"] == System.DBNull.Value))
                    PMCafet.Payed = (decimal)dr["paye"];
                if (!(dr["Solde_Anterieur"] == System.DBNull.Value))
                    PMCafet.Solde_Anterieur = (decimal)dr["Solde_Anterieur"];
                if (dr.IsNull("PRELEVEMENT") == false) PMCafet.PrelevementAuto = (int)dr["PRELEVEMENT"] == 1;
            }
        }
        /// <summary>
        /// Reads the Frais porte-monnaie for the current year together with the individual's regime
        /// and division, then takes its amount from MTFRAISINDIV; with no row PMFrais keeps its
        /// defaults.
        /// </summary>
        public void loadPorteMonnaieFrais()
        {
            this.PMFrais = new PorteMonnaieFrais();
            DataTable DT = this.getDataConnection().Select(@"select pm.*, i.regime, i.division
 from PORTE_MONNAIE 
 pm join individu i on pm.individu = i.id
 where individu = " + this.FIndividu + @" and service = " + ((int)TypeService.Frais).ToString()
                + " and annee = (select anneecourante from parametres_generaux) ");
            if (DT.Rows.Count > 0)
            {
                DataRow dr = DT.Rows[0];
                PMFrais.IDPorteMonnaie = (int)dr["id"];
                PMFrais.montant = 0;
                if (!(dr["paye"] == System.DBNull.Value))
                    PMFrais.Payed = (decimal)dr["paye"];
                if (!(dr["Solde_Anterieur"] == System.DBNull.Value))
                    PMFrais.Solde_Anterieur = (decimal)dr["Solde_Anterieur"];
                if (dr.IsNull("PRELEVEMENT") == false) PMFrais.PrelevementAuto = (int)dr["PRELEVEMENT"] == 1;
                int individudivision;
                int individuregime;
                int idgroupefrais = 0;
                // A null division or regime is passed to MTFRAISINDIV as 0.
                if (dr.IsNull("division") == false)
                    individudivision = (int)dr["division"];
                else
                    individudivision = 0;
                if (dr.IsNull("regime") == false)
                    individuregime = (int)dr["regime"];
                else
                    individuregime = 0;
                string sql = @"select MT from MTFRAISINDIV(" + this.FIndividu + "," + individuregime.ToString()
                    + "," + individudivision.ToString() + ")";
                PMFrais.montant = this.getDataConnection().SelectDecimal(sql);
            }
        }

        /// <summary>
        /// Result holder for CalculAidesTotal; each field starts at 0 and is rounded before the
        /// holder is returned.
        /// </summary>
        public class AidesTotal
        {
            public decimal TotalAidesDirect = 0;
            public decimal TotalAidesPourcent = 0;
            public decimal TotalAidesTicketRepas = 0;
        }
    }

    /// <summary>
    /// Values of the Photocopie PORTE_MONNAIE row of one individual for the current year.
    /// </summary>
    public class PorteMonnaiePhotocopie
    {
        public Int64 Id;
        public bool prepaiement = false;
        public bool respectRegime = false;
        public float solde = 0;
        public Int64 photocopieurIndivID;

        /// <summary>
        /// Reads the row for vIndividu, or inserts a new one with only ID, INDIVIDU and SERVICE
        /// when none matches, in which case the flags and solde keep their defaults.
        /// </summary>
        public void loadFromBase(int vIndividu, DataConnectionOCS dataConnection)
        {
            string serviceID = ((int)TypeService.Photocopie).ToString();

            DataTable DT = dataConnection.Select(@" select ID,PREPAIEMENT,RESPECT_REGIME,SOLDECLOTURER
 from PORTE_MONNAIE
 where  annee=(select ANNEECOURANTE from PARAMETRES_GENERAUX)
 and individu=" + vIndividu.ToString() + " and service=" + serviceID);
            if (DT.Rows.Count == 0)
            {
                // The new id is taken from getID before the insert, so Id is set whether or not an
                // existing row was found.
                Id = dataConnection.getID("PORTE_MONNAIE");
                string sql = "insert into PORTE_MONNAIE (ID,INDIVIDU,SERVICE)  values (" + Id.ToString() + "," + vIndividu.ToString() + "," + serviceID + ")";
                dataConnection.Exec(sql);
            }
            else
            {
                if (!(DT.Rows[0]["PREPAIEMENT"] == System.DBNull.Value))
                    this.prepaiement = (int)DT.Rows[0]["PREPAIEMENT"] == 1;
                if (!(DT.Rows[0]["RESPECT_REGIME"] == System.DBNull.Value))
                    this.respectRegime = (int)DT.Rows[0]["RESPECT_REGIME"] == 1;
                // ID is read as int and widened to Int64.
                this.Id = (int)DT.Rows[0]["ID"];
                if (!(DT.Rows[0]["SOLDECLOTURER"] == System.DBNull.Value))
                {
                    // SOLDECLOTURER is read as float, matching the float type of solde.
                    solde = (float)DT.Rows[0]["SOLDECLOTURER"];
                }
            }
        }
    }

    /// <summary>
    /// Flags from the first PARAM_BOURSES row, shared through the static paramBourses; CalculSolde
    /// creates it when null, and CalculAidesTotal can turn USE_AIDES_POURCENT off at run time.
    /// </summary>
    public class ParamBourses
    {
        public static ParamBourses paramBourses;
        public bool FRAISPAYE;
        public bool REMISEPRINCIPEPAYE;
        public bool USE_QUOTIENT_BOURSE;
        public bool USE_AIDES_POURCENT;
        public bool QUOTIENT_BEFORE_VENTIL;
        public bool USE_REDUCTION;
        public bool USE_AIDE_TICKET_REPAS;

        public void LoadFromBase(DataConnectionOCS dataConnection)
        {
            // Rows[0] throws if PARAM_BOURSES is empty; a null column leaves its flag false.
            DataTable DT = dataConnection.Select("select * from PARAM_BOURSES");
            DataRow dr = DT.Rows[0];
            if (!(dr["FRAISPAYE"] == System.DBNull.Value))
                this.FRAISPAYE = (int)(dr["FRAISPAYE"]) == 1;
            if (!(dr["REMISEPRINCIPEPAYE"] == System.DBNull.Value))
                this.REMISEPRINCIPEPAYE = (int)(dr["REMISEPRINCIPEPAYE"]) == 1;
            if (!(dr["USE_QUOTIENT_BOURSE"] == System.DBNull.Value))
                this.USE_QUOTIENT_BOURSE = (int)(dr["USE_QUOTIENT_BOURSE"]) == 1;
            if (!(dr["QUOTIENT_BEFORE_VENTIL"] == System.DBNull.Value))
                this.QUOTIENT_BEFORE_VENTIL = (int)(dr["QUOTIENT_BEFORE_VENTIL"]) == 1;
            if (!(dr["USE_AIDES_POURCENT"] == System.DBNull.Value))
                this.USE_AIDES_POURCENT = (int)(dr["USE_AIDES_POURCENT"]) == 1;
            if (!(dr["USE_REDUCTION"] == System.DBNull.Value))
                this.USE_REDUCTION = (int)(dr["USE_REDUCTION"]) == 1;
            // The try covers a table without the USE_AIDE_TICKET_REPAS column, where the lookup
            // throws and the flag stays false.
            try
            {
                if (!(dr["USE_AIDE_TICKET_REPAS"] == System.DBNull.Value))
                    this.USE_AIDE_TICKET_REPAS = (int)(dr["USE_AIDE_TICKET_REPAS"]) == 1;
            }
            catch { }
        }
        /// <summary>
        /// With DoLoadFrombase false every flag stays false until LoadFromBase is called.
        /// </summary>
        public ParamBourses(DataConnectionOCS dataConnection, bool DoLoadFrombase)
        {
            if (DoLoadFrombase)
                this.LoadFromBase(dataConnection);
        }
    }
}
