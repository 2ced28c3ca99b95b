/*
 * Decides whether a badge, an individual or a reservation may pass a reader, and records the
 * outcome as a PASSAGE row. The entry points CheckBadge, CheckIndiv, checkResa and forcerRefus
 * load the reader and resolve the badge or individual, then pick the prestation for the reference
 * time, day and reader. They then run the suspension, calendar, access-rule, pass-count,
 * reservation and finance checks. Each check refuses by throwing AccesException, and the entry
 * point turns that into codeRetour and ErrorMsg. The results stay in instance fields (individu,
 * prestation, tarif, PM, _resaDone, the amounts), so a check must run on the same instance before
 * CreatePassage reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QUAMERA;

namespace MIVENIX {
    /// <summary>
    /// Holds the state of one access check at a time. Fields are overwritten by each entry point,
    /// so one instance must not serve two checks at once.
    /// </summary>
    public class CheckAcces : DataConnectedOCSAndPhoto {
        /// <summary>
        /// Reads the shared static CheckAccesGeneralParams instance on every access, so a reload of
        /// the general parameters is seen at once.
        /// </summary>
        private CheckAccesGeneralParams _generalParams {
            get { return CheckAccesGeneralParams.generalParams; }
        }

        /// <summary>
        /// When true, CheckFinance skips the prepayment debtor checks for forfait and ticket, and
        /// CheckFinancePhotocopie skips the remaining-count check.
        /// </summary>
        private bool _NotCheckDroit;
        /// <summary>
        /// When true, CheckIndividu skips the suspension, calendar and access-rule checks and only
        /// resolves a prestation. CheckNPassage also returns early for ticket tariffs.
        /// </summary>
        private bool _NotCheckAcces;
        /// <summary>
        /// When true, CheckReservationDone does not raise RESA_OBLIGATOIRE even if the tariff makes
        /// reservation blocking for the day.
        /// </summary>
        private bool _NotCheckResaObligatoire;
        /// <summary>
        /// Written as 0 or 1 into the TYPE_PASSAGE column by CreatePassage.
        /// </summary>
        private bool _isManualPassage;
        /// <summary>
        /// When true, the suspension, access-rule and tariff queries drop their time-of-day
        /// conditions and only the day counts. checkResa and loadJourReserverAndPrestation set it.
        /// </summary>
        private bool _checkOnlyDay;
        /// <summary>
        /// Meal ID, taken from SetRepas by the hour, from setRepasOfPrestation, or from the
        /// reservation data. It is stored in IDREPAS, and for the restaurant service it limits the
        /// daily pass count to that meal.
        /// </summary>
        private int FRepas;
        /// <summary>
        /// Reference date and time for every check. It starts at construction time, not at call
        /// time, and can be changed by SetJourHeure, checkResa and loadJourReserverAndPrestation.
        /// </summary>
        private DateTime _jourHeure = DateTime.Now;
        private Service _service = Service.RESTAURATION;
        /// <summary>
        /// 0 when no reader is loaded. A 0 value turns off the reader filters in GetPrestation,
        /// GetPrestations, CheckDroitAcces and getAccesTarifOfRegime.
        /// </summary>
        private int lecteurID { get { if (_reader != null) return _reader.Id; else return 0; } }
        /// <summary>
        /// Quantity for photocopy passages. It feeds PhotocopiePassage.NombreConso and the NOMBRE
        /// column, and decides in doSavePassage whether a photocopy passage is worth saving.
        /// </summary>
        public int nombre;
        /// <summary>
        /// Wallets loaded by CheckFinance. It stays null until CheckFinance runs, and CreatePassage
        /// only reads the family-quotient data when it is set.
        /// </summary>
        private PorteMonnaiesIndiv PM = null;
        private Prestation prestation;
        private Tarif tarif;
        public ResaInfos resaInfos;
        public IndivInfo individu = null;
        public Badge badge = null;
        private ReaderBase _reader = null;
        public ReaderBase reader { get { return _reader; } }
        /// <summary>
        /// Unconsumed reservation passage found by CheckReservationDone. IDpassage 0 means none
        /// found. A non-zero montant makes repasAlreadyPayed true.
        /// </summary>
        private ReservationDone _resaDone;
        private PhotocopiePassage _photocopiePassage;
        /// <summary>
        /// Candidate prestations for the current check, filled by GetPrestations or by the
        /// reservation lookups. CheckDroitAccesOfPrestationsList narrows them down to one.
        /// </summary>
        private List<Prestation> prestations = new List<Prestation>();
        private ReservationControl _reservationControl;
        /// <summary>
        /// Set only by CheckBadgeForcerRefus. It makes CreatePassage charge the meal and mark the
        /// row FORCED even when codeRetour is a refusal, and it makes checkCalendrier return early.
        /// </summary>
        private bool forcer = false;
        /// <summary>
        /// Look-back window, in seconds before _jourHeure, inside which a refused passage can still
        /// be forced.
        /// </summary>
        private int WaitSecondesBadgeForceRefus = 15;
        /// <summary>
        /// ID of the refused passage being forced. CreatePassage writes it into the new row's
        /// PASSAGE column and then points the refused row at the new passage.
        /// </summary>
        private int PassageForceRefus = 0;
        private bool ForcePassageAllowed = false;
        /// <summary>
        /// Outcome of the last check: DEBUT while running, PAS_D_ERREUR on success, or the code of
        /// the AccesException that stopped it.
        /// </summary>
        public codeAcces codeRetour;
        public string ErrorMsg = "";
        /// <summary>
        /// ID of the row inserted by the last successful CreatePassage. insertNewPassageBadgeOubli
        /// and createPassagePhotocopie use it.
        /// </summary>
        public long IdPassage;
        /// <summary>
        /// Balance shown to the user. CheckFinance sets it, and for tickets it is recomputed after
        /// the meal is consumed.
        /// </summary>
        public decimal SoldeService = 0;
        public bool displaySolde = false;
        private long _PorteMonnaieID = 0;
        public bool Prepaiement = false;
        public DateTime FinDroits;
        /// <summary>
        /// Remaining meal credit. -1 means no credit to show, either because the balance is not
        /// positive or because the account is not prepaid.
        /// </summary>
        public int CreditRepas = -1;
        public bool alarmCreditRepas = false;
        /// <summary>
        /// Set true whenever an individual or a forcing control badge is processed. doSavePassage
        /// reads it for refused photocopy passages.
        /// </summary>
        public bool forceAccessAllowed = false;
        private decimal _montantRepas;
        public decimal montantPassage;
        /// <summary>
        /// Time of the last forcing start. It is compared with _lastCheck to refuse a new forcing
        /// for an individual while the previous one is newer than the latest check.
        /// </summary>
        private DateTime _lastForcerRefus;
        private DateTime _lastCheck;

        //******************************************************
        //  TAGS:   quotientFamilial     qf
        //******************************************************	

        public CheckAcces (DataConnectionOCS v_dataConnection)
            : base(v_dataConnection) {
                // Same setup for both constructor overloads: general parameters, the reservation
                // controller and the forgotten-badge controller.
                init();
        }

        public CheckAcces (DataConnectionOCSAndPhoto v_dataConnection)
            : base(v_dataConnection) {
                init();
        }


        /// <summary>
        /// Reloads the general parameters when they are missing or the term or day has changed. Any
        /// exception from creating the forgotten-badge control is swallowed, so construction still
        /// succeeds.
        /// </summary>
        private void init() {
            GeneralParams.loadGeneralParams_null_orTrimestreChange_orDayChange(getDataConnection());
            _reservationControl = new ReservationControl(getDataConnection());
            try {
                BadgeOubliControl.createBadgeOubliControl(getDataConnection());
            }
            catch { }
            
        }

        #region checking

        /// <summary>
        /// Write-only switches read by the next check. They are never reset by the checks
        /// themselves, so a value set once stays in force for later calls on the same instance.
        /// </summary>
        public bool NotCheckDroit { set { _NotCheckDroit = value; } }
        public bool NotCheckAcces { set { _NotCheckAcces = value; } }
        public bool NotCheckResaObligatoire {
            set { _NotCheckResaObligatoire = value; }
        }
        public bool isManualPassage { set { _isManualPassage = value; } }
        public bool checkOnlyDay { set { _checkOnlyDay = value; } }
        /// <summary>
        /// Overrides the reference time for later checks. CheckBadge and CheckIndiv do not reset
        /// it, so it keeps the construction time unless set.
        /// </summary>
        public void SetJourHeure (DateTime vjourHeure) {
            _jourHeure = vjourHeure;
        }
        public int individuID { get {
                if (individu != null) return individu.ID;
                else return 0;
            } }

        public Prestation getPrestation () {
            return prestation;
        }
        /// <summary>
        /// Loads the prestation by ID and derives FRepas from its access hours. A prestation set
        /// this way stops CheckIndividu from looking up the candidate list.
        /// </summary>
        public void setPrestation (int id) {
            prestation = new Prestation();
            prestation.id = id;
            prestation.loadFromBase(getDataConnection());
            setRepasOfPrestation();
        }
        
        public Tarif getTarif () {
            return tarif;
        }
        public Service service { get { return _service; } }
        /// <summary>
        /// False when no tariff has been loaded yet.
        /// </summary>
        public bool IsForfait () {
            return (tarif != null && tarif.Forfait == true);
        }

        public decimal montantRepas { get { return _montantRepas; } }

        /// <summary>
        /// Full check for a presented identifier. It loads the reader, takes its service, resolves
        /// the badge, and dispatches on the badge type to the individual, control or
        /// disposable-badge checks, all inside one transaction.
        /// </summary>
        public void CheckBadge (string ident, int vLecteurID, bool IsBadge) {
			try {
                // Start stamp of this check. CheckBadgeForcerRefus compares it with
                // _lastForcerRefus.
                _lastCheck = DateTime.Now;
				getDataConnection().StartTransaction();
                // If a non-access exception escapes, codeRetour is left at DEBUT, because the
                // exception is rethrown before the success code is set.
                codeRetour = codeAcces.DEBUT;
                ErrorMsg = "";
                _reader = new ReaderBase(vLecteurID);
                DataOCSLoader.LoadReader(getDataConnection(), _reader);
                _service = _reader.service;
                // Only the restaurant service derives the meal from the hour. Other services keep
                // whatever FRepas held before.
                if (_service == Service.RESTAURATION) SetRepas();
                // Clears the badge of any earlier call so the lookups below start fresh.
                badge = null;

                //BADGE OUBLI TICKET
                if (IsBadge && badge == null && BadgeOubliControl.singleton.active && BadgeOubliControl.singleton.useBadgeOubliTicket) {
                    QUAMERAConsole.WriteLine("useBadgeOubliTicket badgelu : " + ident, QUAMERAConsole.LogLevel.INFO3);
                    int ind = BadgeOubliControl.singleton.BadgeOubli_getIndividu(ident);
                    if (ind != 0) {
                        badge = Badge.newBadgeOubliTicket(ident);
                        CheckIndividu(ind.ToString(), false);
                        BadgeOubliControl.singleton.BadgeOubli_SetPassage(getDataConnection(), ident);
                    }
                }
                // Resolves the identifier to a badge through BadgeControl when no forgotten-badge
                // ticket matched.
                if (badge == null) badge = BadgeControl.getBadge(ident, IsBadge, getDataConnection());
                // From here the identifier is the badge number, whatever form was presented.
                ident = badge.num.ToString();

                // An individual badge linked to an individual ID in the badge table is checked by
                // that ID. Otherwise the individual is looked up by badge number.
                if (badge.Type == BadgeType.Individu) {
                    if (badge.individuTableBadge > 0) CheckIndividu(badge.individuTableBadge.ToString(), false);
                    else CheckIndividu(ident, true);
                }
                else if (badge.Type == BadgeType.Control) {
                    // Control badges: ForcerRefus only resolves the current prestation,
                    // ReloadTable starts the forcing of the latest refused passage, and the
                    // remaining functions are refused.
                    switch (badge.Fonction) {
                        case BadgeFonction.ForcerRefus: 
                            GetPrestation();
                            forceAccessAllowed = true;
                            break;
                        case BadgeFonction.ReloadTable: 
                            forceAccessAllowed = true;
                            CheckBadgeForcerRefus();
                            break;
                        case BadgeFonction.Montrer:
                        case BadgeFonction.Cloturer:
                        case BadgeFonction.Ouvrir:
                            throw new AccesException(codeAcces.NOT_USED_OCS);
                        case BadgeFonction.Inconnue:
                            throw new AccesException(codeAcces.BAD_BADGE_OCS);
                        default: throw new AccesException(codeAcces.BAD_BADGE_OCS);
                    }
                }
                else if (badge.Type == BadgeType.Jetable) {
                    GetPrestation();
                    CheckBadgeJetable();
                }
                else if (badge.Type != BadgeType.OubliTicket) throw new AccesException(codeAcces.BADGE_UNKNOWN);
                codeRetour = codeAcces.PAS_D_ERREUR;
            }
            catch (AccesException exa) {
                codeRetour = exa.Code;
                if (exa.info != "") ErrorMsg = exa.info;
            }
            catch (Exception) {
                // Any other error rolls back and propagates, skipping the commit.
                getDataConnection().Rollback_NoException();
                throw;
            }

			getDataConnection().Commit_NoException();
        }

        /// <summary>
        /// Same flow as CheckBadge for an already known individual ID, with no badge involved.
        /// </summary>
        public void CheckIndiv (int indivID, int vLecteurID) {
            try {
                _lastCheck = DateTime.Now;
				getDataConnection().StartTransaction();
                codeRetour = codeAcces.DEBUT;
                ErrorMsg = "";
                _reader = new ReaderBase(vLecteurID);
                DataOCSLoader.LoadReader(getDataConnection(), _reader);
                // With reader ID 0, _service keeps its previous value (RESTAURATION at
                // construction).
                if (vLecteurID != 0) _service = _reader.service;
                if (_service == Service.RESTAURATION) SetRepas();
                CheckIndividu(indivID.ToString(), false);
                codeRetour = codeAcces.PAS_D_ERREUR;
            }
            catch (AccesException ex) {
                codeRetour = ex.Code;
                if (ex.info != "") ErrorMsg = ex.info;
            }
            catch (Exception) {
                getDataConnection().Rollback_NoException();
                throw;
            }

			getDataConnection().Commit_NoException();
        }

        /// <summary>
        /// Checks a reservation request without opening a transaction. The service is forced to
        /// reservation, only the day counts, and the reference date becomes the reservation date.
        /// Its outcome is also copied into v_resa.codeRetour.
        /// </summary>
        public void checkResa (ResaInfos v_resa) {
            try {
                resaInfos = v_resa;
                _lastCheck = DateTime.Now;
                codeRetour = codeAcces.DEBUT;
                ErrorMsg = "";
                _service = Service.RESTAURATION_RESA;
                _checkOnlyDay = true;
                _jourHeure = resaInfos.jourOfResa;
                if (resaInfos.prestation != 0) {
                    prestation = new Prestation();
                    prestation.id = resaInfos.prestation;
                    prestation.loadFromBase(getDataConnection());
                    // When the request names no meal, the meal is derived from the prestation's
                    // access hours and written back into the request.
                    if (resaInfos.repas == 0) {
                        setRepasOfPrestation();
                        resaInfos.repas = FRepas;
                    }
                }
                if (resaInfos.lecteur != 0) {
                    _reader = new ReaderBase(resaInfos.lecteur);
                    DataOCSLoader.LoadReader(getDataConnection(), _reader);
                }
                // A fresh ReservationControl is used here, and the closing time for reservations
                // is checked before the reservation itself. CheckIndividu later also checks
                // through the instance's own controller.
                ReservationControl resaControl = new ReservationControl(getDataConnection());
                resaControl.checkFinResaAtteind(resaInfos);
                resaControl.checkReservation(resaInfos);
                CheckIndividu(resaInfos.individu.ToString(), false);
                codeRetour = codeAcces.PAS_D_ERREUR;
            }
            catch (AccesException ex) {
                codeRetour = ex.Code;
                if (ex.info != "") ErrorMsg = ex.info;
            }
            catch (Exception ex) {
                codeRetour = codeAcces.ARGH_CONNEXION;
                ErrorMsg = ex.Message;
            }
            resaInfos.codeRetour = codeRetour;
        }

        /// <summary>
        /// True when at least one INDIVIDU row carries this badge number.
        /// </summary>
        public bool badgeClientExists(int badgeNum) {
           return (getDataConnection().SelectInt("select count(*) as N from INDIVIDU where BADGE=" + badgeNum.ToString()) > 0);            
        }

        /// <summary>
        /// Forces the latest refused passage of the given individual on this reader. It uses the
        /// same transaction handling as CheckBadge and records nothing by itself; CreatePassage
        /// must follow.
        /// </summary>
        public void forcerRefus(int individuID, int vLecteurID) {
            try {
                getDataConnection().StartTransaction();
                codeRetour = codeAcces.DEBUT;
                ErrorMsg = "";
                _reader = new ReaderBase(vLecteurID);
                DataOCSLoader.LoadReader(getDataConnection(), _reader);
                _service = _reader.service;
                GetPrestation();
                forceAccessAllowed = true;
                CheckBadgeForcerRefus(individuID);
                codeRetour = codeAcces.PAS_D_ERREUR;
            }
            catch (AccesException ex) {
                codeRetour = ex.Code;
                if (ex.info != "") ErrorMsg = ex.info;
            }
            catch (Exception) {
                getDataConnection().Rollback_NoException();
                throw;
            }

            getDataConnection().Commit_NoException();
        }


        /// <summary>
        /// Set by setBoissonAdd. It adds the boissonAdd column with value 1 to the inserted
        /// passage.
        /// </summary>
        internal bool boissonAdd = false;

        /// <summary>
        /// Writes the PASSAGE row for the last check and returns whether a row was inserted. Early
        /// exits and ReturnException give false without a row. Other failures roll back and surface
        /// as AccesException ENREG_PASSAGE.
        /// </summary>
        public bool CreatePassage () {
            try {
                int Num = 0; int Lbadge = 0; int Lfonction = 0; int IndivID = 0;
                long PMID = 0; decimal Montant = Decimal.Zero;
                decimal aide = Decimal.Zero;
                long Reservation = 0;
                // Refusals where no individual or badge could be identified, or where the database
                // failed, are not recorded at all.
                if (codeRetour == codeAcces.INDIVIDU_INCONNU
                 || codeRetour == codeAcces.DROIT_EXPIRE_OCS
                 || codeRetour == codeAcces.ARGH_CONNEXION
                 || codeRetour == codeAcces.BADGE_UNKNOWN
                 || codeRetour == codeAcces.BADGE_NOT_FOUND)
                    return false;
                // Readers flagged noRecordPassage never store passages.
                if (_reader != null && reader.noRecordPassage) return false;
                int prest = 0; bool RemisePossible = false;
                if (prestation != null) {
                    // For the access service, a prestation must ask for archiving before its
                    // passages are stored.
                    if (_service == Service.ACCES_SERVICES && !prestation.archiverPassage) return false;
                    prest = prestation.id;
                    RemisePossible = prestation.RemisePossible;
                }
                // The early returns above happen before this transaction starts, so they need no
                // commit or rollback.
                getDataConnection().StartTransaction();
                
                // Disposable badges are only recorded on success, which also marks them used.
                // Control badges are recorded only for a successful ForcerRefus. Individual badges
                // need a loaded individual.
                if (badge != null) {
                    Lbadge = (int)badge.Type;
                    Lfonction = (int)badge.Fonction;
                    Num = badge.num;
                    switch (badge.Type) {
                        case BadgeType.Jetable:
                            if (codeRetour == codeAcces.PAS_D_ERREUR) UpdateTableBadgeJetableGestion();
                            else throw new ReturnException();
                            break;
                        case BadgeType.Control:
                            if (badge.Fonction != BadgeFonction.ForcerRefus) throw new ReturnException();
                            if (codeRetour != codeAcces.PAS_D_ERREUR) throw new ReturnException();
                            break;
                        case BadgeType.Individu:
                            if (individu == null) throw new ReturnException();
                            break;
                    }
                }
                if (individu == null) IndivID = 0;
                else IndivID = individu.ID;
                // The individual's own badge number replaces the presented one. A non-numeric
                // value makes int.Parse throw, which ends as ENREG_PASSAGE.
                if (individu != null && individu.Badge != null && individu.Badge != "") 
                    Num = int.Parse(individu.Badge);
                // Without a badge number or an individual there is nothing to record, unless the
                // badge function value is 2.
                if (Num == 0 & IndivID == 0 & !(Lfonction == 2))
                    throw new ReturnException();

                PMID = _PorteMonnaieID;
                // The amount is zero for an unforced refusal or when the reservation already
                // carried the payment. A photocopy uses its consumption amount, and anything else
                // uses the meal price set by CheckFinance or CheckBadgeJetable.
                if ((codeRetour != codeAcces.PAS_D_ERREUR & forcer == false)
                  || repasAlreadyPayed())
                    Montant = 0;
                else if (service == Service.PHOTOCOPIE) {
                    Montant = new decimal(_photocopiePassage.getMontantConso());
                }
                else 
                    Montant = _montantRepas;
                
                // Example: a forced photocopy passage with nombre 3 gives "Nombre = 3 - Passage
                // forcé". A plain refusal gives the name of its code.
                String messages = "";
                if (service == Service.PHOTOCOPIE && codeRetour == codeAcces.PAS_D_ERREUR) {
                    messages = "Nombre = " + nombre.ToString();
                    if (forcer) messages += " - Passage forcé";
                }
                else if (forcer) messages += "Passage forcé";
                else if (codeRetour != codeAcces.PAS_D_ERREUR) messages = codeRetour.ToString();
                // A message longer than 30 characters is cut to its first 29. A message of exactly
                // 30 characters is kept.
                if (messages.Length > 30) messages = messages.Substring(0, 29);
                
                // Links the passage to the reservation it consumes, and takes the reservation's
                // wallet when none was found by CheckFinance.
                if (_resaDone.IDpassage != 0 && (codeRetour == codeAcces.PAS_D_ERREUR || forcer)) {
                    Reservation = _resaDone.IDpassage;
                    if (_resaDone.porteMonnaie != 0 && PMID == 0) PMID = _resaDone.porteMonnaie;
                }

                DateTime jourPassage = _jourHeure;
                DateTime dateResa = QUAMERADateTime.dateZero();
                // For reservations with the new calculation, the row's day is the reserved day and
                // the booking time is jourOfResa, or now when that is zero. Otherwise the day is
                // jourOfResa and dateResa stays zero, which drops the date_de_reservation column.
                if (_service == Service.RESTAURATION_RESA) {
                    if (QuotientFamilial.newCalculResa) {
                        dateResa = DateTime.Now;
                        if (resaInfos != null) {
                            if (!QUAMERADateTime.isZero(resaInfos.jourReserved)) jourPassage = resaInfos.jourReserved;
                            if (!QUAMERADateTime.isZero(resaInfos.jourOfResa)) dateResa = resaInfos.jourOfResa;
                        }
                    } else if (resaInfos != null) jourPassage = resaInfos.jourOfResa;
                }

                int QF = 0;
                // The quotient is only stored when the OGIL aid option is on and the individual
                // has a positive quotient. A ticket tariff uses the ticket quotient, a forfait or
                // missing tariff uses the base one, and a tariff that disables the quotient stores
                // 0.
                if (QuotientFamilial.useQuotientFamilialAideOGIL && PM != null && PM.quotientFamilial.QFIndiv > 0) {
                    if (tarif != null && tarif.Forfait == false)
                        QF = PM.quotientFamilial.QFIndivTicket;
                    else
                        QF = PM.quotientFamilial.QFIndiv;
                    //QUOTIENT_FAMILIAL

                    if (tarif != null && tarif.useQuotientfamilial == false) QF = 0; //QUOTIENT_FAMILIAL
                    // New-calculation reservations on a ticket tariff carry the ticket aid.
                    if (QuotientFamilial.newCalculResa && _service == Service.RESTAURATION_RESA) {
                        if (tarif != null && tarif.Forfait == false)
                            aide = PM.quotientFamilial.getAideTicket();
                    }

                    // When a paid reservation is consumed with the aid active, the passage takes
                    // over the reservation's amount plus aid, and the reservation row is zeroed so
                    // the sum is not counted twice. Example: a reservation of 3.20 with aid 1.00
                    // gives a passage of 4.20 with aid 1.00, and the reservation row becomes 0 and
                    // 0.
                    if (_resaDone.IDpassage > 0 && _resaDone.montant > 0 && QuotientFamilial.aideOnPassageActive() && repasAlreadyPayed()) {
                        Montant = _resaDone.montant + _resaDone.aide;
                        aide = _resaDone.aide;
                        getDataConnection().Exec("update passage set montant = 0 , aide = 0 where id = " + _resaDone.IDpassage.ToString());
                    }
                    else if (QuotientFamilial.aideOnPassageActive() && Montant > 0 && PM.quotientFamilial != null)
                        aide = PM.quotientFamilial.getAideTicket();
                    
                } //QUOTIENT_FAMILIAL

                int regimeID = 0;
                if (individu != null) regimeID = individu.regime;

                // The ID is drawn from the PASSAGE generator before the insert so that it can be
                // returned and linked afterwards.
                IdPassage = getDataConnection().getID("PASSAGE");
                // The optional columns must appear in the same order and under the same conditions
                // as the values appended below. QUOTIENT_FAMILIAL sits before PASSAGE and
                // RESERVATION, and the last five are matched by the appends after the main values
                // string.
                String sql = "insert into PASSAGE (ID, INDIVIDU, PORTE_MONNAIE, JOUR,HEURE, BADGE, REGIME, SERVICE, PRESTATION, "
                           + " REMISE_POSSIBLE, IDREPAS,MONTANT, "
                           + " NOMBRE,REFUS, FORCED, LECTEUR, TYPEBADGE, FCT_BADGE, TYPE_PASSAGE, MESSAGES "
                           + QUAMERAFunctions.IfThen(QF > 0, ", QUOTIENT_FAMILIAL ", "") //QUOTIENT_FAMILIAL
                           + ",PASSAGE, RESERVATION "
                           + QUAMERAFunctions.IfThen(_service == Service.RESTAURATION_RESA, ",DATE_REPAS_RESA ", "")
                           + QUAMERAFunctions.IfThen(resaInfos != null && resaInfos.id_web != 0, ",ID_WEB_RESA ", "")
                           + QUAMERAFunctions.IfThen(aide > Decimal.Zero, ",AIDE ", "")
                           + QUAMERAFunctions.IfThen(boissonAdd, ",boissonAdd ", "")
                           + QUAMERAFunctions.IfThen(!QUAMERADateTime.isZero(dateResa), ",date_de_reservation ", "")
                           + " ) "
                           + " values ( " + IdPassage.ToString() + ","
                           + QUAMERAFirebird.NullIfZero(IndivID) + ","
                           + QUAMERAFirebird.NullIfZero(PMID) + ","
                           + QUAMERAFirebird.ToSQLJour(jourPassage) + ","
                           + QUAMERAFirebird.ToSQLHeure(jourPassage) + ","
                           + QUAMERAFirebird.NullIfZero(Num) + ","
                           + QUAMERAFirebird.NullIfZero(regimeID) + ","
                           + ((int)_service).ToString() + ","
                           + QUAMERAFirebird.NullIfZero(prest) + ","
                           + QUAMERAConvert.boolToInt(RemisePossible).ToString() + ","
                           + QUAMERAFirebird.NullIfZero(FRepas)   + ","
                           + QUAMERAFirebird.ToSqlDecimal(Montant)   + ","
                           + QUAMERAFirebird.NullIfZero(nombre) + ","
                           + ((int)codeRetour).ToString() + ","
                           + QUAMERAConvert.boolToInt(forcer).ToString() + ","
                           + QUAMERAFirebird.NullIfZero(lecteurID) + "," 
                           + Lbadge.ToString() + ","
                           + QUAMERAFirebird.NullIfZero(Lfonction) + ","
                           + QUAMERAConvert.boolToInt(_isManualPassage) + ","
                           + QUAMERAFirebird.ToSQLString(messages) + ","
                           + QUAMERAFunctions.IfThen(QF > 0, QF.ToString() + ",", "") //QUOTIENT_FAMILIAL
                           + QUAMERAFirebird.NullIfZero(PassageForceRefus) + ","
                           + QUAMERAFirebird.NullIfZero(Reservation);


                montantPassage = Montant;
                // Values for DATE_REPAS_RESA and, when present, ID_WEB_RESA, matching the columns
                // added under the same conditions above. Without reservation data the date is
                // null.
                if (_service == Service.RESTAURATION_RESA) {
                    if (resaInfos != null) {
                        resaInfos.montant = Montant;
                        sql += "," + QUAMERAFirebird.ToSQLJour(resaInfos.jourReserved);
                        if (resaInfos.id_web != 0) sql += "," + resaInfos.id_web.ToString();
                    } else sql += ",null";
                }
                if (aide > Decimal.Zero) sql += "," + QUAMERAFirebird.ToSqlDecimal(aide);
                if (boissonAdd) sql += ", 1";
                if (!QUAMERADateTime.isZero(dateResa)) sql += "," + QUAMERAFirebird.ToSQLJourHeure(dateResa); 
                sql += ")";

                getDataConnection().Exec(sql);
                if (resaInfos != null) resaInfos.id_ocs = IdPassage;
                // The refused row gets a link back to the new passage. That link also removes it
                // from the rows CheckBadgeForcerRefus may force, which require PASSAGE to be null.
                // A failure here is ignored.
                if (PassageForceRefus != 0) {
                    try {
                        getDataConnection().Exec("Update PASSAGE set passage = " + IdPassage.ToString()
                            + " where ID = " + PassageForceRefus.ToString());
                    }
                    catch { }
                }
                // Writes the photocopy detail row inside the same transaction.
                if (service == Service.PHOTOCOPIE) createPassagePhotocopie(IdPassage);
                getDataConnection().Commit_NoException();
            }
            catch (ReturnException) {
                getDataConnection().Commit_NoException();
                return false;
            }
            catch (Exception ex) {
                getDataConnection().Rollback_NoException();
                throw new AccesException(codeAcces.ENREG_PASSAGE,ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Logs a web reservation result in RESA_WEB. It needs resaInfos, and it must run after
        /// CreatePassage so that id_ocs holds the new passage ID.
        /// </summary>
        public void createPassageResaWeb () {
            resaInfos.enregistrer = (codeRetour == codeAcces.PAS_D_ERREUR || forcer);
            String sql = "insert into RESA_WEB (ID, ID_OCS , INDIVIDU, ENREGISTRER, codeAccesOCS, jourReserver, jourHeureOfResa, jourHeureEnregistrer) " +
                         " values (" + resaInfos.id_web.ToString() + "," +
                                     QUAMERAFirebird.NullIfZero(resaInfos.id_ocs) + "," +
                                     QUAMERAFirebird.NullIfZero(resaInfos.individu) + "," +
                                     QUAMERAFunctions.IfThen(resaInfos.enregistrer, "1", "0") + "," +
                                     ((int)codeRetour).ToString() + "," +
                                     QUAMERAFirebird.ToSQLJour(resaInfos.jourReserved) + "," +
                                     QUAMERAFirebird.ToSQLJourHeure(resaInfos.jourOfResa) + "," +
                                     QUAMERAFirebird.ToSQLJourHeure(_jourHeure) +
                                     ")";
            getDataConnection().Exec(sql);
        }


        /// <summary>
        /// Decides whether a passage should be saved. A photocopy passage with no quantity is saved
        /// only when refused and a force is allowed. A consultation reader never saves.
        /// </summary>
        public bool doSavePassage () {
            bool ret = true;
            if (service == Service.PHOTOCOPIE && !(nombre > 0)) {
                if (codeRetour == codeAcces.PAS_D_ERREUR) {
                    ret = false;
                }
                else if (forceAccessAllowed == false) ret = false;
            }
            if (reader != null && reader.consultation) ret = false;
            return ret;
        }

        /// <summary>
        /// Writes the free and paid counts and the amount of a successful photocopy passage. It
        /// needs a loaded individual, a prestation and the consumption computed by
        /// CheckFinancePhotocopie.
        /// </summary>
        public void createPassagePhotocopie (long IdPassage) {
            if (_photocopiePassage != null && individu != null) {
                if (codeRetour == codeAcces.PAS_D_ERREUR
                  && individu.ID != 0
                  && prestation != null
                  && prestation.id != 0) {
                    long ID = getDataConnection().getID("PASSAGE_PHOTOCOPIE");
                    String sql = "insert into PASSAGE_PHOTOCOPIE values (" + ID.ToString() + "," 
                                 + IdPassage.ToString() + "," 
                                 + _photocopiePassage.photocopieurIndivID.ToString() + ","
                                 + _photocopiePassage.GetGratuitConso().ToString() + ","
                                 + _photocopiePassage.GetPayantConso().ToString() + ","
                                 + QUAMERAFirebird.ToSqlFloat(_photocopiePassage.getMontantConso()) + ")";
                    QUAMERAConsole.WriteLine(" sql createPassagePhotocopie =" + sql, QUAMERAConsole.LogLevel.INFO3);
                    getDataConnection().Exec(sql);
                }
            }
        }

        /// <summary>
        /// Balance lookup by individual ID, with no badge resolution.
        /// </summary>
        public IndivInfoSolde getSoldesIndividuID (string userID, int readerID) {
            return getSoldesIndividu(userID, false, false, readerID);
        }
        /// <summary>
        /// Balance lookup by badge. isFullBadgeNum is passed to BadgeControl.getBadge as its
        /// badge-format flag.
        /// </summary>
        public IndivInfoSolde getSoldesIndividuBadge(string badge, bool isFullBadgeNum, int readerID) {
            return getSoldesIndividu(badge, true, isFullBadgeNum, readerID);
        }
        /// <summary>
        /// Loads an individual and returns their ticket and forfait balances without recording a
        /// passage. It overwrites the badge, individu and PM fields of this instance, and reports
        /// errors through the returned codeRetour.
        /// </summary>
        public IndivInfoSolde getSoldesIndividu (string ident, bool isBadge, bool isFullBadgeNum, int readerID) {
			IndivInfoSolde ret = new IndivInfoSolde();
			// Stays BAD_SERVICE_OCS unless the whole lookup succeeds.
			ret.codeRetour = codeAcces.BAD_SERVICE_OCS;
			try {
                ReaderBase readerSoldes = new ReaderBase(readerID);
				DataOCSLoader.LoadReader(getDataConnection(), readerSoldes);
				badge = null;
				if (isBadge) {
					badge = BadgeControl.getBadge(ident, isFullBadgeNum, getDataConnection());
					if (badge != null) {
						// Only individual badges can query balances.
						if (badge.Type != BadgeType.Individu) throw new AccesException(codeAcces.BADGE_UNKNOWN);

						ident = badge.num.ToString();
						// A badge linked to an individual ID switches the lookup to that ID.
						if (badge.individuTableBadge > 0) {
							ident = badge.individuTableBadge.ToString();
							isBadge = false;
						}
					}
				}
				individu = new IndivInfo();
				individu.LoadIndivInfos(getDataConnection(), ident, isBadge);
                if (getDataConnectionPhoto() != null && readerSoldes.display_photo) individu.photoDate = DataOCSLoader.havePhoto(getDataConnectionPhoto(), individu.ID);
                ret.clone(individu);
				// Runs CheckFinance in consultation mode. That fills PM without adding the ticket
				// meal to consumption and without the ticket debtor refusal.
				getSoldeRestoInfos();
				// The individual counts as forfait when isTicket finds no ticket tariff row for
				// their regime.
				individu.isForfait = !isTicket(individu.ID);
				ret.isForfait = individu.isForfait;
				// Entry 0 holds the ticket wallet (sous_service 2) with its meal credit, and entry
				// 1 holds the forfait wallet (sous_service 1).
				ret.soldeServices = new SoldeService[2];
				SoldeService ss = new SoldeService();
				ss.solde = PM.PMTicket.getSolde();
				ss.sous_service = 2;
                ss.service = Service.RESTAURATION;
				ss.creditPassage = PM.PMTicket.GetCreditRepas();
				ss.prepaiement = PM.PMTicket.Prepaiement;
				ret.soldeServices[0] = ss;
				SoldeService sf = new SoldeService();
				sf.solde = PM.PMForfait.getSolde();
				sf.sous_service = 1;
                sf.service = Service.RESTAURATION;
				sf.prepaiement = PM.PMForfait.Prepaiement;
				ret.soldeServices[1] = sf;
				ret.codeRetour = codeAcces.PAS_D_ERREUR;
			}
			catch (AccesException ex) {
				ret.codeRetour = ex.Code;
				if (ex.info != "") ErrorMsg = ex.info;
			}
			catch (Exception ex) {
				ret.codeRetour = codeAcces.ARGH_CONNEXION;
				ErrorMsg = ex.Message;
			}
			return ret;
		}

		/// <summary>
		/// Counts TARIF rows for the individual's regime whose prestation has service 1 and whose
		/// FORFAIT_TICKET is 2. Any row means true.
		/// </summary>
		private bool isTicket(int individuID) {
			string sql = "SELECT count(*) from TARIF t " +
					" join INDIVIDU i on t.regime = i.regime " +
					" join PRESTATION p on t.prestation = p.id " +
					" where i.id=" + individuID.ToString() + " and p.service=1 and t.FORFAIT_TICKET=2";
			return (getDataConnection().SelectInt(sql) > 0);
		}

		/// <summary>
		/// Runs a reservation through a throwaway instance on the given connection.
		/// </summary>
		public static bool saveReservation (ResaInfos resaInfos, DataConnectionOCS connection) {
            CheckAcces ca = new CheckAcces(connection);
			return ca.saveReservation(resaInfos);
		}

		/// <summary>
		/// Resolves the prestation of a reservation when none is given, runs checkResa, then
		/// records the passage. The return value is CreatePassage's result, also stored in
		/// enregistrer.
		/// </summary>
		public bool saveReservation (ResaInfos resaInfos) {
			if (resaInfos.prestation == 0) {
				// With neither meal nor prestation given, the meal configured on the reservation's
				// reader is used.
				if (resaInfos.repas == 0 && resaInfos.lecteur != 0)
                    resaInfos.repas = getDataConnection().SelectInt("select repas from lecteur where id=" + resaInfos.lecteur.ToString());

                // Candidates are the prestations of that meal on the reserved day for which the
                // individual has a tariff.
                prestations = Prestation.getPrestationListOfRepas_WithTarifIndividu(getDataConnection(), resaInfos.jourReserved, resaInfos.repas, resaInfos.individu);
				if (prestations.Count == 0) resaInfos.codeRetour = codeAcces.PAS_DE_PRESTATION;
				else if (prestations.Count == 1) {
					resaInfos.prestation = prestations[0].id;
					checkResa(resaInfos);
				}
				else {
					// Every candidate is tried. Successes are kept, and the last failure code is
					// remembered, except that DEBITEUR_OCS sticks once seen. Example: failures
					// BAD_HEURE_OCS, DEBITEUR_OCS, PAS_DE_TARIF give DEBITEUR_OCS.
					List<Prestation> plsucces = new List<Prestation>();
					codeAcces lastError = codeAcces.PAS_D_ERREUR;
					foreach (Prestation presta in prestations) {
						try {
							resaInfos.prestation = presta.id;
							checkResa(resaInfos);
							if (resaInfos.codeRetour == codeAcces.PAS_D_ERREUR)
								plsucces.Add(presta);
							else if (lastError != codeAcces.DEBITEUR_OCS) 
								lastError = resaInfos.codeRetour;
						}
						catch {
							if (lastError != codeAcces.DEBITEUR_OCS)
								lastError = resaInfos.codeRetour;
						}
					}
					resaInfos.codeRetour = lastError;
					// Several valid candidates are reported as ambiguous. A single one is checked
					// again so the instance state matches it before recording.
					if (plsucces.Count > 1) resaInfos.codeRetour = codeAcces.MULTI_PRESTATIONS_POSSIBLES;
					else if (plsucces.Count == 1) {
						resaInfos.prestation = plsucces[0].id;
						checkResa(resaInfos);
					}
					else if (plsucces.Count == 0) resaInfos.codeRetour = lastError;
				}
			}
			else 
				checkResa(resaInfos);

            // CreatePassage runs in every branch, so refusals are recorded too unless their code
            // is one that CreatePassage skips.
            resaInfos.enregistrer = CreatePassage();
            return resaInfos.enregistrer;
        }

        //******************************************************
        //  TAGS:   BadgeOubli    
        //******************************************************	
        public static void checkBadgeOubli(string badge, string pass, int userID) {
            // Hands the forgotten-badge request to the shared BadgeOubliControl.
            BadgeOubliControl.singleton.checkBadgeOubli(badge, pass, userID);
        }
        /// <summary>
        /// Links the last passage to the forgotten-badge record. Call it after CreatePassage, since
        /// it uses IdPassage, and only successful or forced passages of a known individual are
        /// linked.
        /// </summary>
        public void insertNewPassageBadgeOubli() {
            if (individu == null || individu.ID == 0) return;
            if (codeRetour != codeAcces.PAS_D_ERREUR && forcer == false)
            return;
            BadgeOubliControl.singleton.insertNewPassageBadgeOubli(individu.ID, IdPassage);
        }


        #endregion

        #region Sql methodes

        /// <summary>
        /// Picks the single prestation of the current service whose access hours contain the
        /// reference time. It refuses with BAD_HEURE_OCS, then BAD_JOUR_OCS, then LECTEUR_INTERDIT,
        /// in that order.
        /// </summary>
        private void GetPrestation () {

            string sql = " select p.id, p.REMISE_PRINCIPE, pl.lecteur as lecteur, a.*, p.designation as prestationDes, p.NB_PLACE" +
                         " from acces a " + 
                         " left join heure_acces h on h.acces=a.id " +
                         " join prestation p on a.prestation=p.id " +
                         " left join PRESTATION_LECTEUR pl on pl.prestation = p.id " +
                         " where a.regroupement = 1 " +
                         " and ((cast(heure_debut as time) <= " + QUAMERAFirebird.ToSQLHeureShort(_jourHeure) + ") or (heure_debut is null) ) " +
                         " AND ((cast(heure_fin as time) >= " + QUAMERAFirebird.ToSQLHeureShort(_jourHeure) + ") or (heure_fin is null))" +
                         " and p.service=" + ((int)_service).ToString();
            
            DataTable dt = getDataConnection().Select(sql);
            if (dt.Rows.Count == 0) throw new AccesException(codeAcces.BAD_HEURE_OCS);

            // The ACCES day columns have French names (LUNDI..DIMANCHE), set to 1 on open days.
            DataRow[] rows = dt.Select(QUAMERADateTime.DayOfWeekToFrenchString(_jourHeure) + "= 1 ");
            if (rows.Length == 0) throw new AccesException(codeAcces.BAD_JOUR_OCS);


            if (lecteurID != 0) {
                // Rows of the right day, with no reader or with this reader.
                rows = dt.Select(QUAMERADateTime.DayOfWeekToFrenchString(_jourHeure) + "= 1  and (lecteur is null or lecteur = " + lecteurID.ToString() + ")");
                if (rows.Length == 0) throw new AccesException(codeAcces.LECTEUR_INTERDIT);
            }
            // The choice starts from the first row of the hour-matching result, and is replaced by
            // the first row bound to this reader when there are several rows.
            prestation = new Prestation();

            DataRow r = dt.Rows[0];
            if (dt.Rows.Count > 1 & lecteurID != 0) {
                DataRow[] acc = dt.Select(" LECTEUR = " + lecteurID.ToString());
                if (acc.Length != 0)
                    r = acc[0];
            }
            // Columns 0 and 1 are p.id and REMISE_PRINCIPE, in the order of the select list above.
            prestation.id = (int)r[0];
            if (r[1] != DBNull.Value) prestation.RemisePossible = ((int)r[1] == 1);
            prestation.designation = QUAMERADataRow.getString(r, "prestationDes");
            prestation.service = _service;
            prestation.nPassageMaxJour = QUAMERADataRow.getInt(r, "NB_PLACE");
        }


        /// <summary>
        /// Builds the prestation query for the current service. withHours false gives a count with
        /// no hour filter, which GetPrestations uses to tell a bad hour from a forbidden reader.
        /// </summary>
        private String GetPrestations_sql(bool withHours) {
            String sql = " select " 
                        + QUAMERAFunctions.IfThen(!withHours, " count(*) " ," p.id as id, p.REMISE_PRINCIPE, pl.lecteur as lecteur, a.*, p.designation as prestationDes, p.ARCHIVAGE_PASSAGE, p.NB_PLACE ")
                         + " from acces a  left join heure_acces h on h.acces=a.id " +
                         " join prestation p on a.prestation=p.id " +
                         " left join PRESTATION_LECTEUR pl on pl.prestation = p.id " +
                         " where a.regroupement = 1 " +
                         " and p.service=" + ((int)_service).ToString();
            // With this general parameter on, prestations flagged NO_CONTROL are left out.
            if (CheckAccesGeneralParams.generalParams.usePrestationNoControl) sql += " and (p.NO_CONTROL = 0 or p.NO_CONTROL is null)  ";
            if (withHours) sql += " and ((cast(heure_debut as time) <= " +
                                QUAMERAFirebird.ToSQLHeureShort(_jourHeure) +
                                ") or (heure_debut is null) ) " +
                                " and ((cast(heure_fin as time) >= " +
                                QUAMERAFirebird.ToSQLHeureShort(_jourHeure) +
                                ") or (heure_fin is null)) ";
            return sql;
        }
        /// <summary>
        /// get les prestation, met à jour prestation 
        /// si plusieurs prestations compatible, prend la première ou celle du lecteur
        /// </summary>
        private void GetPrestations () {
            
            List<int> ipresta = new List<int>();
            // The list is rebuilt on every call.
            prestations.Clear();

            DataTable dt = getDataConnection().Select(GetPrestations_sql(true));
            String condJour = QUAMERADateTime.DayOfWeekToFrenchString(_jourHeure) + "= 1 ";
            if (dt.Rows.Count == 0) throw new AccesException(codeAcces.BAD_HEURE_OCS);
            DataRow[] rows = dt.Select(condJour);
            if (rows.Length == 0) throw new AccesException(codeAcces.BAD_JOUR_OCS);
            // Rows without a reader apply to every reader.
            String condLecteur = " (lecteur is null or lecteur = " + lecteurID.ToString() + ") ";
            if (lecteurID != 0) {
                rows = dt.Select(condJour + " and " + condLecteur);
                if (rows.Length == 0) {
                    // When nothing fits day and reader, any row of this service without the hour
                    // filter makes the refusal BAD_HEURE_OCS. Otherwise it is LECTEUR_INTERDIT.
                    if (getDataConnection().SelectInt(GetPrestations_sql(false)) > 0) throw new AccesException(codeAcces.BAD_HEURE_OCS);
                    throw new AccesException(codeAcces.LECTEUR_INTERDIT);
                }
            }
            // A reader-specific row, when one exists, narrows the list to that reader.
            if (rows.Length > 1 & lecteurID != 0) {
                DataRow[] rowsLecteur = dt.Select(condJour + " and LECTEUR = " + lecteurID.ToString());
                if (rowsLecteur.Length > 0) rows = rowsLecteur;
            }
            // The left joins can return one prestation several times, once per hour or reader row,
            // so duplicates are skipped by ID.
            foreach (DataRow r in rows) {
                bool BontrouveeSiReste = false;
                foreach (Prestation prest in prestations)
                    if (prest.id == (int)r[0]) BontrouveeSiReste = true;
                if (!BontrouveeSiReste) {
                    Prestation prestation = new Prestation();
                    prestation.id = QUAMERADataRow.getInt(r, "ID");
                    prestation.RemisePossible = (QUAMERADataRow.getInt(r, "REMISE_PRINCIPE") == 1);
                    prestation.designation = QUAMERADataRow.getString(r, "prestationDes");
                    prestation.SetArchiverPassage(QUAMERADataRow.getInt(r, "ARCHIVAGE_PASSAGE") == 1);
                    prestation.nPassageMaxJour = QUAMERADataRow.getInt(r, "NB_PLACE");
                    prestation.service = _service;
                    prestations.Add(prestation);
                }
            }
        }


        /// <summary>
        /// Finds the meal whose hour range contains the reference time. Example: at 12:15, a meal
        /// from 11:30 to 14:00 matches. A failed query leaves 0.
        /// </summary>
        private void SetRepas() {
            try {
                FRepas = getDataConnection().SelectInt(" Select ID from repas"
                    + " where  cast(HEURE_DEBUT as time) <="
                    + QUAMERAFirebird.ToSQLHeureShort(_jourHeure)
                    + " and cast(HEURE_FIN as time) >="
                    + QUAMERAFirebird.ToSQLHeureShort(_jourHeure));
            }
            catch {
                FRepas = 0;
            }
        }

        /// <summary>
        /// Finds the meal whose hours overlap an access hour range of the prestation: the access
        /// starts inside the meal, or starts before it and ends after its start. It does nothing
        /// without a prestation ID.
        /// </summary>
        private void setRepasOfPrestation() {
            if (prestation != null && prestation.id > 0)
                FRepas = getDataConnection().SelectInt(
                        " select r.ID as repas " +
                        " from REPAS r, HEURE_ACCES h, PRESTATION p " +
                        " left join ACCES a on a.valeur = p.id " + 
                        " where a.regroupement = 1 " +
                        " and h.acces = a.id " +
                        " and (((h.heure_debut >= r.heure_debut) and (h.heure_debut < r.heure_fin))" +
                        "     or ((h.heure_debut <= r.heure_debut) and (h.heure_fin > r.heure_debut)))" +
                        " and p.ID = " + prestation.id.ToString() +
                        " and service = 1");
        }
        
        /// <summary>
        /// Loads the individual and prepares the prestation, then runs the full access checks. For
        /// reservations, a missing reservation switches to the reader's fallback service, unless
        /// that fallback is MESSAGE_OCS.
        /// </summary>
        public void CheckIndividu (string ident, bool isbadge) {
            individu = new IndivInfo();
            individu.LoadIndivInfos(getDataConnection(), ident, isbadge);
            if (getDataConnectionPhoto() != null && _reader != null && _reader.display_photo) individu.photoDate = DataOCSLoader.havePhoto(getDataConnectionPhoto(), individu.ID);

            if (_service == Service.RESTAURATION_RESA) {
                try {
                    loadJourReserverAndPrestation();
                }
                catch (AccesException ex) {
                    if (ex.Code == codeAcces.AUCUN_RESA && reader.service_hors_resa != Service.MESSAGE_OCS)
                        _service = reader.service_hors_resa;
                    else
                        throw;
                }
            }
            // The candidate list is only looked up when no prestation is set. Reservations got
            // theirs from loadJourReserverAndPrestation.
            if ((prestation == null || prestation.id == 0) && (service != Service.RESTAURATION_RESA)) 
                GetPrestations();
                
            forceAccessAllowed = true;
            CheckIndividu ();
        }

        /// <summary>
        /// Runs the checks in a fixed order: access rules or prestation choice, max passes per day,
        /// tariff, pass counts or reservation rules, reservation lookup, finance, drink ticket.
        /// GetTarif needs the chosen prestation, and CheckFinance needs the tariff.
        /// </summary>
        private void CheckIndividu () {
            
            
			// Normal path: suspension, then calendar, then access rules. The access rules also
			// choose one prestation among the candidates.
			if (!_NotCheckAcces) {
                CheckSuspension();
                checkCalendrier();
                CheckDroitAccesOfPrestationsList();
			}
			else {
                // With access checks off, a prestation is still needed. A single candidate is
                // taken, otherwise the one candidate that passes the access rules.
                if (prestation == null || prestation.id == 0) {
                    if (prestations.Count == 0)
                    GetPrestations();
                    if (prestations.Count > 0)
                        getPrestationAllowedForIndividu_InMultiPrestations();
                }
			}
            
			// The daily place limit of the prestation applies to both restaurant services when the
			// general parameter asks for it.
			if ((_service == Service.RESTAURATION || _service == Service.RESTAURATION_RESA) && CheckAccesGeneralParams.generalParams.restoUseMaxPass && prestation != null)
				prestation.checkNPassageMaxJour(getDataConnection(), _service, _jourHeure);
			GetTarif();
            // Reservations are counted by the reservation controller, with the weekly limit from
            // the tariff. Other services use CheckNPassage.
            if (_service == Service.RESTAURATION_RESA) {
                if (resaInfos.individu == 0 && individu != null) resaInfos.individu = individu.ID;
                _reservationControl.checkReservation(resaInfos);
                if (tarif != null) _reservationControl.checkNRepasSemaine(tarif.NJoursSemaine);
            }
            else
                CheckNPassage();
            // For the restaurant, fills _resaDone from any open reservation before finance, since
            // repasAlreadyPayed depends on it.
            if (_service == Service.RESTAURATION && ReservationControl.isActive()) CheckReservationDone();
            // A meal already paid by reservation only reads balances. A reservation checks finance
            // when its tariff debits reservations or the general parameter asks for it. The access
            // service has no finance check.
            if (repasAlreadyPayed())
				getSoldeRestoInfos();
            else if (_service == Service.RESTAURATION_RESA) {
                if (tarif != null && (tarif.debitResa || CheckAccesGeneralParams.generalParams.resaCheckFinance)) CheckFinance();
                else {
                    getSoldeRestoInfos();
                }
            }
            else if (_service != Service.ACCES_SERVICES) CheckFinance();
            setBoissonAdd();

        }

        /// <summary>
        /// Sets the drink flag only when the general option, the restaurant service, the tariff and
        /// the reader all allow it. It only ever sets it to true.
        /// </summary>
        private void setBoissonAdd() {
            if (CheckAccesGeneralParams.generalParams.boissonAdd) {
                if (service == Service.RESTAURATION
                    && tarif != null && tarif.boissonAdd
                    && _reader != null && _reader.boissonAdd) {
                    QUAMERAConsole.WriteLine("Imprimer un ticket boisson", QUAMERAConsole.LogLevel.INFO3);
                    boissonAdd = true;
                }
            }
        }
        /// <summary>
        /// Refuses with PAS_DE_PRESTATION and the message "Jour de congé" when the day falls inside
        /// a CONGE period. A failed query counts as no holiday.
        /// </summary>
        private void checkConges (DateTime jour) {
            string  sql = "select count(*) as N from conge where " + QUAMERAFirebird.ToSQLJour(jour) + " between debut and fin";
            bool testconge = false;
            try {
                testconge = getDataConnection().SelectInt(sql) > 0;
            }
            catch { }
            if  (testconge) throw new AccesException(codeAcces.PAS_DE_PRESTATION, "Jour de congé");            
        }

        /// <summary>
        /// Completes the reservation data from the current context: the booking time, the reader,
        /// the prestation, the reserved day (moved past holidays), and the meal (the reader's, or 2
        /// when the reader has none). It then switches the checks to the reserved day with day-only
        /// rules.
        /// </summary>
        private void loadJourReserverAndPrestation () {
            int prestId = 0;
            if (resaInfos == null) resaInfos = new ResaInfos();
            if (QUAMERADateTime.isZero(resaInfos.jourOfResa)) resaInfos.jourOfResa = _jourHeure;
            if (resaInfos.lecteur == 0) resaInfos.lecteur = lecteurID;
            if (prestation != null) resaInfos.prestation = prestation.id;
            if (QUAMERADateTime.isZero(resaInfos.jourReserved)) {
                _reservationControl.loadJourReserver_fromTableResaJours(resaInfos);
                resaInfos.jourReserved = _reservationControl.getNextJourNotCongeIfConge(resaInfos.jourReserved);
            }
            if (resaInfos.prestation != 0) prestId = resaInfos.prestation;
            // Without a prestation in the request, the reader's reservation prestation is used.
            if (prestId == 0 && _reader != null && reader.prestationResa > 0) prestId = reader.prestationResa;
            if (FRepas == 0) {
                if (resaInfos.repas == 0) {
                    if (_reader != null && reader.repasResa != 0) resaInfos.repas = reader.repasResa; else resaInfos.repas = 2; //midi
                }
                FRepas = resaInfos.repas;
            }
            // With no prestation at all, the candidates are those of the meal for which the
            // individual has a tariff, and an empty list is refused.
            if (prestId == 0) {
                prestations = Prestation.getPrestationListOfRepas_WithTarifIndividu(getDataConnection(), resaInfos.jourReserved, FRepas, individuID);
                if (prestations.Count == 0) throw new AccesException(codeAcces.PAS_DE_PRESTATION);
            }
            else {
                // The prestation is reloaded only when it differs from the one already held.
                if (prestation == null || !(prestation.id == prestId)) {
                    prestation = new Prestation();
                    prestation.id = prestId;
                    prestation.loadFromBase(getDataConnection());
                }
            }
            checkOnlyDay = true;
            _jourHeure = resaInfos.jourReserved;
        }

        /// <summary>
        /// Refuses with SUSPENDU_OCS when a suspension matches the individual's division, regime or
        /// ID for this service or service 6 and covers the reference day. Unless only the day
        /// counts, it must also cover the time, and an end time earlier than the start passes the
        /// end test. Suspensions made inactive for this individual are ignored.
        /// </summary>
        private void CheckSuspension() {
            Service ssservice;
            // Reservations are matched against restaurant suspensions.
            if (_service == Service.RESTAURATION_RESA) ssservice = Service.RESTAURATION;
            else ssservice = _service;

            string sql = "select count(ID) from SUSPENSION " +
                        " where (  "+
                        "  (regroupement= 2"+
                        " and valeur=" + individu.division.ToString() + " ) " +
                        " or(regroupement= 3 " +
                        " and valeur=" + individu.regime.ToString() + " ) " +
                        " or(regroupement= 5 " +
                        " and valeur=" + individu.ID.ToString() + " ) " +
                        " ) " +
                        " and service in (" + ((int)ssservice).ToString() + ",6)" +
                        " and (cast(debut as date) <= " + QUAMERAFirebird.ToSQLJour(_jourHeure) + " or debut is null) " +
                        " and (cast(fin as date)  >= " + QUAMERAFirebird.ToSQLJour(_jourHeure) + " or fin is null ) " +
                        QUAMERAFunctions.IfThen(!_checkOnlyDay,
                        " and (cast(heure_debut as time) <= " + QUAMERAFirebird.ToSQLHeureSeule(_jourHeure) + " or heure_debut is null) " +
                        " and (cast(heure_fin as time) >= " + QUAMERAFirebird.ToSQLHeureSeule(_jourHeure) + " or heure_fin is null or heure_fin < heure_debut) "
                        , "") +
                         " and SUSPENSION.ID not in (select suspension from SUSPENSION_INACTIF where individu =" + individu.ID.ToString() + ")";

            if ( Convert.ToInt32(getDataConnection().SelectValue(sql)) > 0) throw new AccesException(codeAcces.SUSPENDU_OCS);
        }

        /// <summary>
        ///contrôle O.K. si seconde prestation OU du lecteur exactement
        /// </summary>
        private void CheckDroitAccesOfPrestationsList () {
            // A prestation already chosen is checked alone.
            if (prestation != null && prestation.id != 0) {
                CheckDroitAcces();
                return;
            }

            // Each candidate is tried in turn by setting the prestation field. Passing ones are
            // kept and failures are collected for reporting.
            List<Prestation> prestationsOK = new List<Prestation>();
            List<AccesException> exceptions = new List<AccesException>(); 
            foreach (Prestation p in prestations) {
                prestation = p;
                try {
                    CheckDroitAcces();
                    prestationsOK.Add(p);
                }
                catch (AccesException ex) {
                    exceptions.Add(ex);
                }
            }
            // on a plusieurs prestations, dont une ou plus ok
            if (prestationsOK.Count > 1) {

                // With reservations active at the restaurant, a passing prestation that has an
                // open reservation wins.
                if (ReservationControl.isActive() && service == Service.RESTAURATION) {
                    foreach (Prestation p in prestationsOK) {
                        if (CheckReservationDoneForPrestation(p.id)) {
                            prestation = p;
                            return;
                        }
                    }
                }
                // Candidates whose tariff fails to load are dropped. tarifF and tarifR keep the
                // last forfait and ticket tariffs seen.
                Tarif tarifR = null, tarifF = null;
                List<Prestation> prestationsOK2 = new List<Prestation>();
                foreach (Prestation p in prestationsOK) {
                    try {
                        Tarif t = new Tarif();
                        t.LoadFromBase_individu(getDataConnection(), TrimestreInfo.trimestreInfo.trimestre, individu.ID, p.id);
                        if (p.service == Service.RESTAURATION_RESA || p.service == Service.RESTAURATION) {
                            if (t.Forfait) tarifF = t; else tarifR = t;
                        }
                        prestationsOK2.Add(p);
                    }
                    catch { }

                }
                prestationsOK.Clear();
                foreach (Prestation p2 in prestationsOK2) prestationsOK.Add(p2);

                if (prestationsOK.Count == 0) throw new AccesException(codeAcces.PAS_DE_TARIF);
                
                if (prestationsOK.Count == 1) {
                    prestation = prestationsOK[0];
                }
                //un fortait et un reste et ... 
                else if (_service == Service.RESTAURATION_RESA || _service == Service.RESTAURATION) {
                    if (tarifF == null || tarifR == null) throw new AccesException(codeAcces.MULTI_PRESTATIONS_POSSIBLES);
                    int prestaId = 0;
                    if (tarifF != null && NPassageJoursOfPrestationResto(tarifF.Prestation) == 0
                        && NPassagesSemaineOfPrestationResto(tarifF.Prestation) < tarifF.NJoursSemaine)
                        prestaId = tarifF.Prestation;
                    else if (tarifR != null) prestaId = tarifR.Prestation;
                    foreach (Prestation p2 in prestationsOK) if (p2.id == prestaId) {
                        prestation = p2;
                        return;
                    }
                    throw new AccesException(codeAcces.MULTI_PRESTATIONS_POSSIBLES);
                }
                else throw new AccesException(codeAcces.MULTI_PRESTATIONS_POSSIBLES);

            }
            // When nothing passed, the first collected refusal is reported, or PAS_D_ACCES_OCS if
            // there was no candidate.
            if (prestationsOK.Count == 0) {
                if (exceptions.Count > 0) throw exceptions[0];                 
                throw new AccesException(codeAcces.PAS_D_ACCES_OCS);

            }
            prestation = prestationsOK[0];
            return;


        }

        /// <summary>
        /// Used when access checks are off. Exactly one candidate must pass CheckDroitAcces; zero
        /// or several give MULTI_PRESTATIONS_POSSIBLES.
        /// </summary>
        private void getPrestationAllowedForIndividu_InMultiPrestations (){
            if (prestations.Count == 1) {
                prestation = prestations[0];
                return;
            }
            List<Prestation> prestationsOK = new List<Prestation>();
            List<AccesException> exceptions = new List<AccesException>();
            foreach (Prestation p in prestations) {
                prestation = p;
                try {
                    CheckDroitAcces();
                    prestationsOK.Add(p);
                }
                catch (AccesException ex) {
                    exceptions.Add(ex);
                }

            }
            if (prestationsOK.Count != 1) throw new AccesException(codeAcces.MULTI_PRESTATIONS_POSSIBLES);
            prestation = prestationsOK[0];
            return;


        }

        /// <summary>
        /// Controle Autorisations OK SQL 
        /// </summary>

        private void CheckDroitAcces () {
            codeAcces ERR = codeAcces.BAD_SERVICE_OCS;
            string filtreRegime = "";
            
            // Columns for the time and reader filters. sqlCommon restricts to the prestation,
            // sqlCommon2 adds the weekday column, and sql2 adds the time window.
            String sql = "select a.id, al.lecteur, cast(debut as time) as debut, cast(fin as time) as fin ";
            String sqlCommon = " from acces a " +
                        " left join acces_lecteurs al on al.acces=a.id " +
                        " where " +
                        " a.prestation=" + prestation.id.ToString();
            String sqlCommon2 = sqlCommon +
                        " and " + QUAMERADateTime.DayOfWeekToFrenchString(_jourHeure) + "=1 ";
            
            String sql2 = sqlCommon2;
            // In the time window, a bound that is null or equal to '12-30-1899 00:00' counts as no
            // bound.
            if (!_checkOnlyDay) 
                sql2 += " and ((debut  <= " +
                        QUAMERAFirebird.ToSQLHeure(_jourHeure) + ") or (debut is null) or (debut = '12-30-1899 00:00')) " +
                        " and ((fin  >= " +
                        QUAMERAFirebird.ToSQLHeure(_jourHeure) + ") or (fin is null) or (fin = '12-30-1899 00:00')) ";
                                   
            try {

                bool AccesExclusif_WithHerited = false;
                // A missing or unreadable parameter counts as false.
                try { AccesExclusif_WithHerited = getDataConnection().SelectInt("select AccesExclusif_WithHerited from PARAMETRES_GENERAUX") == 1; } catch { }
                
                //individu exclusion division exclusion regime exclusion
                DataTable dt;

                //inclusion individu
                dt = getDataConnection().Select(sql + sqlCommon2
                        + " and type_acces=2 "
                        + " and (regroupement=5 and valeur=" + individu.ID.ToString() + ")");
                if (dt.Rows.Count > 0) {
                    // In day-only mode only the reader is filtered. Otherwise the time window and
                    // the reader are filtered in memory.
                    if (_checkOnlyDay) ERR = filtrer_Lecteur(dt.Rows, lecteurID);
                    else ERR = filtrerHeures_Lecteur(dt, _jourHeure, lecteurID);
                    if (ERR == codeAcces.PAS_D_ERREUR) return;
                }

                //exclusion individu
                if (getDataConnection().SelectInt("select count(*) " + sqlCommon
                            + " and type_acces=3 "
                            + " and (regroupement=5 and valeur=" + individu.ID.ToString() + ")") > 0) {
                    dt = getDataConnection().Select(sql + sqlCommon2
                       + " and type_acces=3 "
                       + " and (regroupement=5 and valeur=" + individu.ID.ToString() + ")");
                    if (dt.Rows.Count > 0) {
                        if (_checkOnlyDay) ERR = filtrer_Lecteur(dt.Rows, lecteurID);
                        else ERR = filtrerHeures_Lecteur(dt, _jourHeure, lecteurID);
                        if (ERR == codeAcces.PAS_D_ERREUR) return;
                        if (!AccesExclusif_WithHerited) throw new AccesException(ERR);
                    }
                    else if (!AccesExclusif_WithHerited) {
                        throw new AccesException(codeAcces.BAD_JOUR_OCS);
                    }
                }

                //inclusion regime
                filtreRegime = " and (regroupement=3 and valeur=" + individu.regime.ToString() + ")" ;
                // A regime rule open at this day and time is required, and its reader must fit.
                // Without one, the refusal says why: no rule at all (PAS_DE_PRESTATION), none on
                // this day (BAD_JOUR_OCS), or none at this hour (BAD_HEURE_OCS).
                dt = getDataConnection().Select(sql + sql2 + filtreRegime);
                if (dt.Rows.Count > 0) {
                    if (!filtreLecteurOK(dt))
                        throw new AccesException(codeAcces.LECTEUR_INTERDIT);
                }
                else {
                    if (getDataConnection().SelectInt("select count(*) " + sqlCommon2 + filtreRegime) == 0) {
                        if (getDataConnection().SelectInt("select count(*) " + sqlCommon  + filtreRegime) == 0) {
                            throw new AccesException(codeAcces.PAS_DE_PRESTATION);
                        }
                        throw new AccesException(codeAcces.BAD_JOUR_OCS);
                    }
                    throw new AccesException(codeAcces.BAD_HEURE_OCS);
                }

                //inclusion division
                if (getDataConnection().SelectInt("select count(*) " + sqlCommon + " and (regroupement=2 and valeur=" + individu.division.ToString() + ")") > 0) {
                    filtreRegime = " and (regroupement=2 and valeur=" + individu.division.ToString() + ")";
                    dt = getDataConnection().Select(sql + sql2 + filtreRegime);
                    if (dt.Rows.Count == 0) {

                        if (getDataConnection().SelectInt("select count(*) " + sqlCommon2 + filtreRegime) == 0) {
                            throw new AccesException(codeAcces.BAD_JOUR_OCS);
                        }
                        throw new AccesException(codeAcces.BAD_HEURE_OCS);
                    }
                    if (!filtreLecteurOK(dt))
                        throw new AccesException(codeAcces.LECTEUR_INTERDIT);

                }
            }

            catch (Exception) {
                // Once an individual filter has set ERR, any later exception, including regime and
                // division refusals, is reported with ERR's code instead.
                if (ERR != codeAcces.BAD_SERVICE_OCS)
                    throw new AccesException(ERR);
                else throw;
            }
        }

        /// <summary>
        /// True when a row applies to every reader (null or 0) or to this one. Reservations always
        /// pass.
        /// </summary>
        private bool filtreLecteurOK (DataTable dt) {
            if (service == Service.RESTAURATION_RESA) return true; // on teste pas sur les resa. les lecteurs sont pris en compte selon l'heure de resa qui peut etre ulterieure à l'horaire du lecteur, et on ne met pas les lecteur dans Acces_Lecteur 
            DataRow[] r = dt.Select(" (lecteur is null or lecteur=0 or lecteur=" + lecteurID.ToString() + ")");
            if (r.Length == 0)
                return false;
            return true;
        }

        /// <summary>
        /// True when the filter selects at least one row.
        /// </summary>
        private bool filtrer(DataTable dt, string filtre) {

            DataRow[] rows= dt.Select(filtre);
            if (rows.Length == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Keeps rows whose time window contains the given time, where a null bound is open, then
        /// rows whose reader is null or matches. Example: a window of 11:30 to 13:30 at 13:45
        /// leaves no row, giving BAD_HEURE_OCS. Reader 0 skips the reader step.
        /// </summary>
        private codeAcces filtrerHeures_Lecteur(DataTable dt, DateTime heure, int lecteur) {
            List<DataRow> rows= new List<DataRow>();
            foreach (DataRow r in dt.Rows ) {
                if (!(r["debut"] == DBNull.Value))
                    if (heure.TimeOfDay < ((DateTime)r["debut"]).TimeOfDay) continue;
                if (!(r["fin"] == DBNull.Value))
                    if (heure.TimeOfDay > ((DateTime)r["fin"]).TimeOfDay) continue;
               rows.Add(r);
            }
            if (rows.Count == 0)
                return codeAcces.BAD_HEURE_OCS;
            if (lecteur != 0) {
                List<DataRow> rows2 = new List<DataRow>();
                foreach (DataRow r in rows) {
                    if (!(r["lecteur"] == DBNull.Value))
                        if (!((int)r["lecteur"] == lecteur)) continue;
                    rows2.Add(r);
                }
                if (rows2.Count == 0)
                    return codeAcces.LECTEUR_INTERDIT;
            }
            return codeAcces.PAS_D_ERREUR;
        }

        /// <summary>
        /// Reader-only version of the filter above, used in day-only mode.
        /// </summary>
        private codeAcces filtrer_Lecteur(DataRowCollection rows, int lecteur) {
            if (lecteur != 0) {
                List<DataRow> rows2 = new List<DataRow>();
                foreach (DataRow r in rows) {
                    if (!(r["lecteur"] == DBNull.Value))
                        if (!((int)r["lecteur"] == lecteur)) continue;
                    rows2.Add(r);
                }
                if (rows2.Count == 0)
                    return codeAcces.LECTEUR_INTERDIT;
            }
            return codeAcces.PAS_D_ERREUR;
        }


        /// <summary>
        /// Refuses restaurant passages of unforced individuals who have a no-access calendar entry
        /// for today. It compares with the database's current_date, not _jourHeure.
        /// </summary>
        private void checkCalendrier() {
            if (!_generalParams.calendrierIsActif()) return;

            if (service != Service.RESTAURATION && service != Service.RESTAURATION_RESA) return;
            if (individu == null) return; 
            if (forcer) return;
           
            if (getDataConnection().SelectInt("select count(*) as N " +
                  " from CALENDRIER_ACCES " +
                  " where " +
                  " individu=" + individu.ID.ToString() +
                  " and jour=current_date " +
                  " and noacces=1") > 0) throw new AccesException(codeAcces.INTERDIT_CALENDRIER);
        }

        /// <summary>
        /// retourne le tarif de l'individu sur la prestation du moment
        /// </summary>
        private void GetTarif() {
            tarif = new Tarif();
            int idT = getAccesTarifOfRegime();
            if (idT != 0) tarif.loadFromBase(getDataConnection(), idT, TrimestreInfo.trimestreInfo.trimestre);
            else 
                tarif.LoadFromBase(getDataConnection(),TrimestreInfo.trimestreInfo.trimestre, individu.regime, prestation.id);
        }

        /// <summary>
        /// choisi un tarif ( cas forfait exception si ACCES TARIF)
        /// </summary>
        private int getAccesTarifOfRegime() {
            string Sql = "select distinct(a.tarif) from ACCES a " +
                  " left join ACCES_LECTEURS al on al.acces=a.id " +
                  " where prestation=" + prestation.id.ToString() +
                  " and regroupement=3 " +
                  " and valeur=" + individu.regime.ToString() +
                  " and " + QUAMERADateTime.DayOfWeekToFrenchString(_jourHeure) + "=1 " +
                  " and a.tarif is not null ";
            if (!_checkOnlyDay) Sql += " and " + QUAMERAFirebird.ToSQLHeure(_jourHeure) + " between debut and fin ";
            if (lecteurID != 0) Sql += " and (lecteur is null or lecteur=" + lecteurID.ToString() + ")";
            return getDataConnection().SelectInt(Sql);
        }        

        /// <summary>
        /// controle du nombre de passage par jour
        /// </summary>
        private void CheckNPassage () {
            int passagesRestant = 0;
            int nPass = 1;
            String condService = "";
            // With access checks off, ticket passages are not counted.
            if (!tarif.Forfait && _NotCheckAcces) return;
            switch (_service) {
                case Service.RESTAURATION: condService = "NPassageResto"; break;
                case Service.RESTAURATION_RESA:
                    // Reservations never reach here; CheckIndividu sends them to the reservation
                    // controller.
                    throw new Exception("CheckNPassage traité par _reservationControl ");
                case Service.CAFETERIA:
                case Service.CAFETERIA_2: condService = "NPASSAGESCAFETERIA"; break;
                case Service.PHOTOCOPIE: condService = "NPASSAGESPHOTOCOPIE"; break;
                case Service.ACCES_SERVICES: condService = "NPASSAGESACCES"; break;
                default: return;
            }

            //Controle du nombre passage
            if (tarif.Forfait) nPass = 1;
            else nPass = getDataConnection().SelectInt("select " + condService + " from REGIME where ID = " + individu.regime.ToString());
            if (nPass != 0 && nPass < 99) {
                string sql = "Select jour, heure "+
                                             " from PASSAGE" +
                                             " where INDIVIDU = " + individu.ID.ToString() +
                                             " and JOUR =" + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                                             " and service=" + ((int)_service).ToString() +
                                             " and (REFUS = 0 or FORCED = 1)";
                if (_service == Service.RESTAURATION)
                    sql += " and idrepas =" + FRepas.ToString();
                DataTable dt = getDataConnection().Select(sql);
                // Counts today's accepted or forced passages. Example: with a limit of 2 and two
                // rows, the passage is refused. With exactly one earlier passage, its time is
                // added as "HH:mm".
                passagesRestant = dt.Rows.Count;
                if (!(passagesRestant < nPass)) {
                    string lastP = "";
                    
                    if (passagesRestant == 1) {
                        try {
                            lastP = ((DateTime)dt.Rows[0][1]).ToString("HH:mm");
                        }
                        catch { }
                        throw new AccesException(codeAcces.N_PASSAGE_ATTEINT, lastP);
                    }
                    throw new AccesException(codeAcces.N_PASSAGE_ATTEINT);
                }
            }

            //controle nb passage semaine
            if (CheckAccesGeneralParams.generalParams.compteurForMidiSoir) checkNPassagesSemaine_compteurMidiSoir();
            else checkNPassagesSemaine();

            if (_service == Service.ACCES_SERVICES
				&& reader !=null && reader.AntiPassBack_sec > 0)
				checkAntiPassTime();
        }

        /// <summary>
        /// Refuses a repeat passage through readers with the same entry value and service within
        /// the reader's anti-passback delay, for regimes with ANTI_PASS_BACK set. The time
        /// difference is in seconds. The check is skipped when the entry value is -1, and any
        /// non-access error lets the passage through.
        /// </summary>
        private void checkAntiPassTime() {
			try {
				if (((int)reader.entree) == -1 ||
					!(_reader.AntiPassBack_sec > 0)
					) return;
				string sql = "Select count(p.id) " +
                                            " from PASSAGE p" +
											" join lecteur l on p.lecteur = l.id " +
											" join INDIVIDU i on p.individu = i.id " +
											" join REGIME r on r.id = i.regime and r.ANTI_PASS_BACK = 1 " +
											" where p.INDIVIDU = " + individu.ID.ToString() +
											" and p.JOUR =" + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                                            " and (" + QUAMERAFirebird.ToSQLHeureCast(_jourHeure) + " - cast(p.heure as time)) between 0 and " + _reader.AntiPassBack_sec.ToString()+
											" and (p.REFUS = 0 or p.FORCED = 1)" +
											" and l.ANTI_PASS_BACK_SEC > 0 " +
											" and l.ENTREE = " + ((int)reader.entree).ToString() +
											" and l.SERVICE = " + ((int)reader.service).ToString();
				if (getDataConnection().SelectInt(sql) > 0) throw new AccesException(codeAcces.N_PASSAGE_ATTEINT);
			}
			catch (AccesException) { throw; }
			catch { }
		}

        /// <summary>
        /// controle du nombre de passage semaine
        /// </summary>
        protected void checkNPassagesSemaine() {

            if (tarif != null && tarif.NJoursSemaine != 7 && tarif.NJoursSemaine > 0) {
                // The window runs from JW-1 days before the reference day to 7-JW days after it.
                // For JW 3 that is two days back and four ahead, seven days in all.
                int JW = QUAMERADateTime.DayOfWeekToInt(_jourHeure);
                DateTime lundi = _jourHeure.Date.AddDays(-(JW-1));
                DateTime dimanche = _jourHeure.Date.AddDays(7-JW);
                int nPassagesRestant = getDataConnection().SelectInt(
                    "select count(distinct jour) from PASSAGE " +
                    " where (INDIVIDU = " + individu.ID.ToString() + ") " +
                    " and (REFUS = 0 or FORCED = 1) " +
                    " and (jour >= " + QUAMERAFirebird.ToSQLJour(lundi) + 
                             " AND jour <= " + QUAMERAFirebird.ToSQLJour(dimanche) + ")" +
                    " and service=" + ((int)_service).ToString() +
                    " and prestation=" + prestation.id.ToString());
                if (nPassagesRestant >= tarif.NJoursSemaine) throw new AccesException(codeAcces.N_PASSAGE_SEMAINE_ATTEINT);
            }
        }


        /// <summary>
        /// Distinct days this week with an accepted or forced service 1 passage on the given
        /// prestation. It feeds the forfait-or-ticket choice.
        /// </summary>
        protected int NPassagesSemaineOfPrestationResto(int pID) {
            int JW = QUAMERADateTime.DayOfWeekToInt(_jourHeure);
            DateTime lundi = _jourHeure.Date.AddDays(-(JW - 1));
            DateTime dimanche = _jourHeure.Date.AddDays(7 - JW);
            return getDataConnection().SelectInt("select count(distinct jour) from PASSAGE " +
                        " where (INDIVIDU = " + individu.ID.ToString() + ") " +
                        " and (REFUS = 0 or FORCED = 1) " +
                        " and (jour >= " + QUAMERAFirebird.ToSQLJour(lundi) + " AND jour <= " + QUAMERAFirebird.ToSQLJour(dimanche) + ")" +
                        " and service=1 " +
                        " and prestation=" + pID.ToString());
        }
        /// <summary>
        /// Same count restricted to the reference day, which gives 0 or 1.
        /// </summary>
        protected int NPassageJoursOfPrestationResto(int pID) {
            return getDataConnection().SelectInt("select count(distinct jour) from PASSAGE " +
                        " where INDIVIDU = " + individu.ID.ToString() +
                        " and (REFUS = 0 or FORCED = 1) " +
                        " and jour = " + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                        " and service=1 " +
                        " and prestation=" + pID.ToString());
	}

        /// <summary>
        /// controle du nombre de passage semaine  COMPTEUR MIDI=2 & SOIR=4 INDEPENDANT
        /// </summary>
        protected void checkNPassagesSemaine_compteurMidiSoir() {

            if (individu != null) {
                int Nconfig = getDataConnection().SelectInt("select N_PASSAGES_SEMAINE_MIDI_SOIR from REGIME where  id=" + individu.regime.ToString());
                if (Nconfig == 0) checkNPassagesSemaine();
                else {
                    if (Nconfig == 14) return;
                    int JW = QUAMERADateTime.DayOfWeekToInt(_jourHeure);
                    DateTime lundi = _jourHeure.Date.AddDays(-(JW - 1));
                    DateTime dimanche = _jourHeure.Date.AddDays(7 - JW);
                    int nPassagesRestant = getDataConnection().SelectInt(
                        "select count(*) from PASSAGE " +
                        " where (INDIVIDU = " + individu.ID.ToString() + ") " +
                        " and (REFUS = 0 or FORCED = 1) " +
                        " and (jour >= " + QUAMERAFirebird.ToSQLJour(lundi) +
                                 " AND jour <= " + QUAMERAFirebird.ToSQLJour(dimanche) + ")" +
                        " and service=" + ((int)_service).ToString() +
                        " and IDRepas in (2,4)");
                    if (nPassagesRestant >= Nconfig) throw new AccesException(codeAcces.N_PASSAGE_SEMAINE_ATTEINT);
                }
            }
        }
        
        /// <summary>
        /// Needs prestation and resaInfos.jourReserved to be set.
        /// </summary>
        protected void checkNResaMaxForPrestation () {
            int maxResa = SelectInt("select NB_RESERVATION from PRESTATION where id = " + prestation.id.ToString());
            // Counts booked, or forced, reservations for that day, and refuses once the count
            // reaches NB_RESERVATION. 0 means no limit.
            if (maxResa > 0)
                if (SelectInt(" select count(*) from PASSAGE where " +
                          "  DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(resaInfos.jourReserved) +
                          " and service = 4 and (refus = 0 or forced = 1) "+
                          " and prestation = " + prestation.id.ToString()) >= maxResa)
                    throw new AccesException(codeAcces.LIMITE_RESAS_PRESTATION);
        }

        /// <summary>
        /// Looks up the individual's reservation for this prestation and day that no later passage
        /// has consumed, and stores its ID, amount, wallet and aid. Without one, a tariff that
        /// makes reservation blocking for the day refuses, unless forced or the flag is set.
        /// </summary>
        private void CheckReservationDone() {
			if (!ReservationControl.isActive()) return;

			// Cleared first so a previous check's reservation cannot leak into this one.
			_resaDone.IDpassage = 0;
			_resaDone.porteMonnaie = 0;
            _resaDone.montant = Decimal.Zero;
            _resaDone.aide = Decimal.Zero;
            string sql = " select p.ID, p.MONTANT, " + 
                        QUAMERAFunctions.IfThen(QuotientFamilial.aideOnPassageActive(), "p.AIDE,", "") +
                        " p.PORTE_MONNAIE from PASSAGE p " + 
                         " left join passage p2 on p2.reservation = p.id " +
                         " where p.prestation = " + prestation.id.ToString() +
                         " and p.DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                         " and p.individu = " + individu.ID.ToString() +
                         " and (p.refus = 0 or (p.refus > 0 and p.forced = 1)) " +
                         " and p2.reservation is null";

            DataTable dt = getDataConnection().Select(sql);
			if (dt.Rows.Count == 0) {
                if (!forcer && tarif != null && tarif.resaBloquant(_jourHeure) && _NotCheckResaObligatoire == false) 
                    throw new AccesException(codeAcces.RESA_OBLIGATOIRE);
			}
            else {
                _resaDone.IDpassage = (int)dt.Rows[0]["id"];
                _resaDone.montant = QUAMERADataRow.getDecimal(dt.Rows[0], "montant");
                _resaDone.porteMonnaie = QUAMERADataRow.getInt(dt.Rows[0], "PORTE_MONNAIE");
                if (QuotientFamilial.aideOnPassageActive()) _resaDone.aide = QUAMERADataRow.getDecimal(dt.Rows[0], "aide");
			}
        
        }

        /// <summary>
        /// Same lookup as CheckReservationDone, returning only whether an open reservation exists.
        /// </summary>
        private bool CheckReservationDoneForPrestation(int prestationID) {
            if (!ReservationControl.isActive()) return false;

            return (getDataConnection().SelectInt(" select count(*) from PASSAGE p" +
                         " left join passage p2 on p2.reservation = p.id " +
                         " where p.prestation = " + prestationID.ToString() +
                         " and p.DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                         " and p.individu = " + individu.ID.ToString() +
                         " and (p.refus = 0 or (p.refus > 0 and p.forced = 1)) " +
                         " and p2.reservation is null") > 0);
        }


        /// <summary>
        /// Loads the wallets and sets the balance, the wallet ID and the amount. A prepaid debtor
        /// is refused with DEBITEUR_OCS unless pre-encashment allows it. Photocopy uses its own
        /// counter check.
        /// </summary>
        private void CheckFinance() {
            if (service == Service.PHOTOCOPIE) CheckFinancePhotocopie();
            else {
                PM = new PorteMonnaiesIndiv(getDataConnection());
                PM.CalculSolde(individu.ID, tarif, ReaderBase.displaySoldePostpaiement(_reader));

                if (tarif.Forfait) {
                    SoldeService = PM.PMForfait.getSolde();
                    _PorteMonnaieID = PM.PMForfait.IDPorteMonnaie;
                    Prepaiement = PM.PMForfait.IsPrepaiement(tarif.paiementType);
                    displaySolde = checkDisplaySolde();

                    // Prepaid forfait: refused when debtors are blocked and the balance is below
                    // -0.005, or when the rights ended before the reference day and pre-encashment
                    // does not authorise the passage.
                    if (PM.PMForfait.IsPrepaiement(tarif.paiementType) && !_NotCheckDroit) {
                        if (_generalParams.bloquer_debiteur_forfait  && (float)SoldeService < -0.005)
                            throw new AccesException(codeAcces.DEBITEUR_OCS);
                        FinDroits = PM.PMForfait.GetFinDroits(TrimestreInfo.trimestreInfo);
                        if (FinDroits < _jourHeure.Date)
                            if (noPreEncaissement(QUAMERABool.FALSE, true))
                                throw new AccesException(codeAcces.DEBITEUR_OCS);
                    }

                }
                 
                else {
                    _montantRepas = tarif.Montant; //sert aussi pour les message d'erreur

                    PM.PMTicket.montantUnitaire = tarif.Montant;

                    _PorteMonnaieID = PM.PMTicket.IDPorteMonnaie;
                    SoldeService = PM.PMTicket.getSolde();
                    Prepaiement = PM.PMTicket.IsPrepaiement(tarif.paiementType);
                    displaySolde = checkDisplaySolde();

                    decimal montantPassageORqf = _montantRepas;
                    //QUOTIENT_FAMILIAL
                    if (QuotientFamilial.useQuotientFamilialAide && PM.quotientFamilial.QFIndiv != 0
                       && PM.PMTicket.quotientFamilialMontant != decimal.Zero && tarif.useQuotientfamilial) {
                        montantPassageORqf = PM.PMTicket.quotientFamilialMontant;
                        PM.PMTicket.montantUnitaire = montantPassageORqf;
                        if (QuotientFamilial.newCalculResa && _service == Service.RESTAURATION_RESA)
                            _montantRepas = PM.quotientFamilial.montantRepasTicket;
                        else
                            _montantRepas = PM.quotientFamilial.montantBaseTicket;
                    }

                    //restat resa
                    if (_service == Service.RESTAURATION_RESA && !tarif.debitResa) {
                        _montantRepas = Decimal.Zero;
                        if (!CheckAccesGeneralParams.generalParams.resaCheckFinance) montantPassageORqf = Decimal.Zero;
                    }

                    // Prepaid ticket: refused when balance plus payable grant surplus plus allowed
                    // overdraft minus the price is below -0.005. Example: 2.00 + 0 + 1.00 - 3.50 =
                    // -0.50, so DEBITEUR_OCS unless pre-encashment allows it or this is a
                    // consultation.
                    if (PM.PMTicket.IsPrepaiement(tarif.paiementType) && !_NotCheckDroit
                            && montantPassageORqf > decimal.Zero)
                        if ((float)(SoldeService  + PM.ExcedentBoursePayable + PM.PMTicket.DecouvertAutorise  - montantPassageORqf) < -0.005)
                            if (noPreEncaissement(QUAMERABool.TRUE, true) && !isConsultation)
                                throw new AccesException(codeAcces.DEBITEUR_OCS);


                    //QUOTIENT_FAMILIAL
                    if (!isConsultation) PM.PMTicket.consomme += montantPassageORqf;
                    // The balance and credit are read again after the consumption so that the
                    // display shows the state after this meal.
                    SoldeService = PM.PMTicket.getSolde();
                    CreditRepas = PM.PMTicket.GetCreditRepas(PM.ExcedentBoursePayable);

                    // A negative balance covered by the grant surplus is shown as 0. Example:
                    // -1.00 with a surplus of 2.00 shows 0.
                    if (SoldeService < Decimal.Zero && PM.ExcedentBoursePayable > -SoldeService) SoldeService = 0;

                    if (PM.nocheckFinanceDoneSuitePostpaiement) {
                        if (!displaySolde) SoldeService = 0;
                    }
                    if (SoldeService <= decimal.Zero) CreditRepas = -1;
				
					checkAlarmCreditRepas();
                }
            }
        }

        /// <summary>
        /// Raises the alarm for prepaid accounts when the remaining credit is at or below the
        /// regime's ALARM_CREDITREPAS threshold. Example: a threshold of 3 with 2 meals left raises
        /// it. A failed read clears it.
        /// </summary>
        private void checkAlarmCreditRepas() {
            alarmCreditRepas = false;
            if (Prepaiement && CreditRepas >= 0 && _generalParams.alarmCreditRepasExists && individu != null) {
                try {
                    int nalarm = getDataConnection().SelectInt("select ALARM_CREDITREPAS from regime where id=" + individu.regime);
                    alarmCreditRepas = (nalarm > 0 && CreditRepas <= nalarm);
                }
                catch {
                    alarmCreditRepas = false;
                }
            }
        }

        /// <summary>
        /// Loads the photocopy counters for the requested quantity. A prepaid, unforced request is
        /// refused when nothing remains or less than the quantity remains.
        /// </summary>
        private void CheckFinancePhotocopie () {
            _photocopiePassage = new PhotocopiePassage();
            _photocopiePassage.NombreConso = nombre;
            _photocopiePassage.loadFrombase(individu.ID, prestation.id, getDataConnection());
            _PorteMonnaieID = _photocopiePassage.PM.Id;
            if (!_NotCheckDroit)
                if (!forcer && (_photocopiePassage.getNombreRestant(false) == 0 ||
                    _photocopiePassage.getNombreRestant(false) < _photocopiePassage.NombreConso) && _photocopiePassage.Prepaiement)
                    throw new AccesException(codeAcces.DEBITEUR_OCS);

            if (_photocopiePassage.Prepaiement) CreditRepas = _photocopiePassage.getNombreRestant(true);
            else CreditRepas = -1;
        }

        /// <summary>
        /// True after getSoldeRestoInfos. It suppresses the ticket consumption and the ticket
        /// debtor refusal in CheckFinance.
        /// </summary>
        private bool isConsultation {
            get { return _isConsultation; }
        }
        /// <summary>
        /// True means the passage is not authorised by pre-encashment. Any error is logged and also
        /// returns true.
        /// </summary>
        private bool noPreEncaissement(QUAMERABool isTicket, bool addPassage) {
            try {
                return !PreEncaissementCheck.PassageAuthorised(getDataConnection(), individu.ID, isTicket, true, service);
            }
            catch (Exception ex) {
                QUAMERAConsole.WriteLine("Erreur noPreEncaissement : "+ex.Message, QUAMERAConsole.LogLevel.INFO2);
                return true;
            }
        }
        private bool _isConsultation = false;


        /// <summary>
        /// Reads balances without charging: it sets the consultation flag, falls back to the midday
        /// tariff when none is loaded, then runs CheckFinance.
        /// </summary>
        private void getSoldeRestoInfos() {
            _isConsultation = true;
            if (tarif == null) getTarifRestoDejeuner();
            CheckFinance();
        }

        /// <summary>
        /// Uses the individual's tariff for the midday prestation, and keeps it only when the load
        /// found one.
        /// </summary>
        private void getTarifRestoDejeuner() {

            int prestationMidi = Prestation.getPrestationOfRepasMidi(getDataConnection(), false);
            if (prestationMidi > 0) {
                Tarif t = new Tarif();
                t.LoadFromBase(getDataConnection(), TrimestreInfo.trimestreInfo.trimestre, individu.regime, prestationMidi);
                if (t.id != 0)
                    tarif = t;
            }
        }


        /// <summary>
        /// A disposable badge must have a management row, be active, and be unused. Its price comes
        /// from the BADGE_JETABLE range that contains the badge number, and a failed lookup gives
        /// 0.
        /// </summary>
        private void CheckBadgeJetable() {

            DataTable dt = getDataConnection().Select("Select actif,DATE_UTILISATION "+
                       " from BADGE_JETABLE_GESTION where BADGE=" + badge.num.ToString());
            if (dt.Rows.Count == 0) throw new AccesException(codeAcces.BADGE_NOT_FOUND);
            if (dt.Rows[0]["actif"] == DBNull.Value || (int)dt.Rows[0]["actif"] == 0) throw new AccesException(codeAcces.BADGE_VIRTUEL_DESACTIVE);
            if (dt.Rows[0]["DATE_UTILISATION"] != DBNull.Value) throw new AccesException(codeAcces.BADGE_DEJA_UTILISE);
            try {
                _montantRepas = (decimal)getDataConnection().SelectValue("Select montant from BADGE_JETABLE " +
                            " where DEBUT <=" + badge.num.ToString() +
                            " and FIN >= " + badge.num.ToString());
            }
            catch { _montantRepas = decimal.Zero; }
        }

        /// <summary>
        /// Control-badge forcing: any individual's refused passage on this reader.
        /// </summary>
        private void CheckBadgeForcerRefus() {
            CheckBadgeForcerRefus(0);
        }
        /// <summary>
        /// Finds the latest forcible refusal and checks it again with access checks, rights checks
        /// and the reservation requirement turned off. On success forcer stays set for
        /// CreatePassage; otherwise DERNIER_FORCE_NON is thrown with the inner code. The bypass
        /// flags stay set on the instance afterwards.
        /// </summary>
        private void CheckBadgeForcerRefus(int individuID) {
            if (individuID != 0 && _lastForcerRefus.CompareTo(_lastCheck) > 0) //sinon bouclage à 1'forceRefus' --> 'switchEvent'
                throw new AccesException(codeAcces.AUCUN_DERNIER_FORCABLE);
            _lastForcerRefus = DateTime.Now;            
            // Eligible rows are refused, unforced, individual-badge passages on this reader (any
            // reader when 0), today, later than WaitSecondesBadgeForceRefus seconds before
            // _jourHeure, and not yet linked. Example: at 12:00:20 with 15 seconds, only passages
            // after 12:00:05 qualify.
            DataTable dt = getDataConnection().Select(
                                    " select ID,individu,badge from PASSAGE where " +
                                    QUAMERAFunctions.IfThen(lecteurID > 0, " lecteur = " + lecteurID.ToString() + " and ", "" ) +
                                    " (REFUS > 0 and forced <> 1) and TYPEBADGE = " + ((int)BadgeType.Individu).ToString() +
                                    " and  jour = " + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                                    " and HEURE > " + QUAMERAFirebird.ToSQLHeure(_jourHeure.AddSeconds(-WaitSecondesBadgeForceRefus)) +
                                    " and PASSAGE is null " + QUAMERAFunctions.IfThen(individuID != 0, " and individu=" + individuID.ToString(), "") +
                                    " order by HEURE desc ");
            if (dt.Rows.Count == 0) throw new AccesException(codeAcces.AUCUN_DERNIER_FORCABLE);

            PassageForceRefus = (int)dt.Rows[0][0];  

            _NotCheckAcces = true;
            _NotCheckDroit = true;
            _NotCheckResaObligatoire = true;
            forcer = true;
            // The nested CheckBadge runs the full check on the refused badge number and overwrites
            // codeRetour, individu and prestation.
            CheckBadge(dt.Rows[0]["badge"].ToString(), lecteurID, false);

            if (codeRetour == codeAcces.PAS_D_ERREUR)
                forcer = true;
            else {
                if (badge != null) badge.Type = BadgeType.Control; // pour savoir de quel badge il s'agit
                throw new AccesException(codeAcces.DERNIER_FORCE_NON, codeRetour.ToString());
            }
        }

        /// <summary>
        /// Marks the disposable badge used, with the time, service and meal. Its next presentation
        /// then fails with BADGE_DEJA_UTILISE.
        /// </summary>
        private void UpdateTableBadgeJetableGestion() {
            getDataConnection().Exec("UPDATE BADGE_JETABLE_GESTION "+ 
                " SET  DATE_UTILISATION =" + QUAMERAFirebird.ToSQLJourHeure(_jourHeure) 
                + " ,SERVICES=" + ((int)_service).ToString()
                + " ,REPAS = " + QUAMERAFirebird.NullIfZero(FRepas)
                + " WHERE BADGE = " + badge.num.ToString());
        }

        /// <summary>
        /// A reservation that stored a non-zero amount means the meal is already paid.
        /// </summary>
        private bool repasAlreadyPayed() {
            return _resaDone.montant != Decimal.Zero;
        }
        #endregion


        /// <summary>
        /// Shows the balance for prepaid accounts, and for postpaid ones only when the reader
        /// allows postpaid display. The reader can hide balances entirely or for students. When the
        /// finance check was skipped for postpayment, the reader's postpaid setting decides first.
        /// </summary>
        private bool checkDisplaySolde() {
            if (PM != null && PM.nocheckFinanceDoneSuitePostpaiement && !ReaderBase.displaySoldePostpaiement(_reader)) return false;
            bool ret = Prepaiement;
            if (!ReaderBase.displaySolde(_reader)) ret = false;
            else {
                if (!Prepaiement) ret = ReaderBase.displaySoldePostpaiement(_reader);
                if (individu != null && individu.IsEleve
                  && !ReaderBase.displaySoldeStudent(_reader))
                    ret = false;
            }
            return ret;
        }


    }
}
