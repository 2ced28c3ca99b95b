/* ============================================================================
   Schema Firebird 3 de la base OCS, tel que l'utilise le code C#
   (001_MIVENIX, 002_MIVENIX, 003_OCSSynchro). Joue par database/create_db.sh
   dans une base creee avec DEFAULT CHARACTER SET UTF8.

   Conventions
   - Entiers et drapeaux : INTEGER, jamais SMALLINT (le code fait (int)dr["..."]).
   - Montants lus en (decimal) : NUMERIC(15,2).
   - FLOAT (simple precision) la ou le code fait (float) : PORTE_MONNAIE.SOLDECLOTURER
     et les deux sorties de GETMONTANTFORFAIT / GET_MT_FORFAIT_QT.
   - Colonnes "heure" : TIMESTAMP facon Delphi (1899-12-30 + heure) ; le code compare
     ACCES.DEBUT a '12-30-1899 00:00', applique cast(x as time) et lit min(PASSAGE.HEURE)
     en (DateTime).
   - Cles primaires seulement : ni autre contrainte, ni index, ni trigger.
   - Identifiants non quotes (majuscules), sauf PARAM_MAIL."FROM"/"USER" (mots reserves).

   Le serveur doit avoir RelaxedAliasChecking = 1 (database/setup_firebird.sh) :
   plusieurs requetes qualifient par le nom de table apres un alias
   ("from INDIVIDU i ... where individu.id = 5", "select tarif.id from TARIF t", ...).
   QuotientFamilial.loadIndividu ("from GET_TRANCHE_OGILINDIVIDU(..) p, INDIVIDU i join ...
   on qft.id = p.QFID_TICKET") est refusee par Firebird 3 quel que soit le reglage :
   le module quotient familial reste donc inactif (ligne PARAM_APPLI ci-dessous).
   ============================================================================ */

/* ---------------------------------------------------------------------------
   1. GENERATORS
   Explicit gen_id(...) calls: LECTEUR, FINANCES, VENTILATION, MODE_REGLEMENT,
   BADGE_OUBLI_PASSAGE, PRE_ENCAISSEMENT.
   The names below are taken via DataConnection.getID("<name>") (missing code,
   assumed to run "select gen_id(<name>,1) from rdb$database"): PASSAGE,
   PASSAGE_PHOTOCOPIE, PORTE_MONNAIE, PM_FRAIS_DETAIL, PHOTOCOPIEUR_INDIV.
   --------------------------------------------------------------------------- */
CREATE GENERATOR LECTEUR;
CREATE GENERATOR FINANCES;
CREATE GENERATOR VENTILATION;
CREATE GENERATOR MODE_REGLEMENT;
CREATE GENERATOR BADGE_OUBLI_PASSAGE;
CREATE GENERATOR PRE_ENCAISSEMENT;
CREATE GENERATOR PASSAGE;
CREATE GENERATOR PASSAGE_PHOTOCOPIE;
CREATE GENERATOR PORTE_MONNAIE;
CREATE GENERATOR PM_FRAIS_DETAIL;
CREATE GENERATOR PHOTOCOPIEUR_INDIV;

/* ---------------------------------------------------------------------------
   2. TABLES
   Legend: SDL=SynchroDataLoader SM=SynchroManager CA=CheckAcces CAM=CheckAccesModule CAGP=CheckAccesGeneralParams
           PMI=PorteMonnaiesIndiv RC=ReservationControl QF=QuotientFamilial BOC=BadgeOubliControl II=IndivInfo
   --------------------------------------------------------------------------- */

-- SDL.loadEtablissement/loadEleves/checkpayboxEtabExists (PAYBOXETAB is optional, detected via rdb$relation_fields); QF.loadIndividu (OGIL_LYCEE0_COLLEGE1)
CREATE TABLE ETABLISSEMENT (
  ID INTEGER NOT NULL PRIMARY KEY, DESIGNATION VARCHAR(100), ADRESSE1 VARCHAR(100), ADRESSE2 VARCHAR(100),
  CODE_POSTAL VARCHAR(10), VILLE VARCHAR(60), PAYBOXETAB INTEGER, OGIL_LYCEE0_COLLEGE1 INTEGER);

-- SDL.loadEleves (upper(d.designation) not like 'TEMPO%'); II.getSQLClause/LoadListIndiv
CREATE TABLE DIVISION (
  ID INTEGER NOT NULL PRIMARY KEY, DESIGNATION VARCHAR(60));

-- SDL.loadEleves/sendmailPassOubli/saveEncaissement/setlastIndivConnection; SM.newLogins + where-clauses (individu.id / individu.badge / individu.session); II.*; CA.badgeClientExists/isTicket/checkAntiPassTime; BOC.*; EncaissementModule.getCompte; RC.checkRepasAlreadyReserved; Tarif.*; QF.*; PMI.loadPorteMonnaieFrais; PreEncaissementCheck; Zone.checkATB; OCSSynchroForm (count by badge)
CREATE TABLE INDIVIDU (
  ID INTEGER NOT NULL PRIMARY KEY, NOM VARCHAR(60), PRENOM VARCHAR(60), BADGE INTEGER, STATUT INTEGER,
  REGIME INTEGER, DIVISION INTEGER, ETABLISSEMENT INTEGER, RESPONSABLE INTEGER, SESSION VARCHAR(50),
  MOT_PASSE VARCHAR(50), OCSWEB_INACTIF INTEGER, LAST_OCSWEB_CONNECT TIMESTAMP, MESSAGES VARCHAR(255),
  MESSAGE VARCHAR(255), BADGE_TEMPO INTEGER, BADGE_TEMPO_ACTIF INTEGER, BADGE_OUBLI_PASS VARCHAR(50),
  BADGE_OUBLI_N_MAX INTEGER, QUOTIENT_FAMILIAL INTEGER);

-- SDL.saveEncaissement (TIRE_BENEFICIAIRE, ORGANISME, COMPENSATION), sendmailPassOubli (MAIL)
CREATE TABLE RESPONSABLE (
  ID INTEGER NOT NULL PRIMARY KEY, MAIL VARCHAR(100), TIRE_BENEFICIAIRE VARCHAR(60), ORGANISME INTEGER,
  COMPENSATION INTEGER);

-- SDL.loadEleves (RESA_MULTIPLE); RC.checkRepasAlreadyReserved; CA.CheckNPassage/checkNPassagesSemaine_compteurMidiSoir/checkAntiPassTime/checkAlarmCreditRepas; CAGP (ALARM_CREDITREPAS); BOC (BADGE_OUBLI_N_MAX); QF.loadIndividu (REGIME_OGIL); PreEncaissementCheck (N_PRE_ENCAISSEMENT); Zone.checkATB
CREATE TABLE REGIME (
  ID INTEGER NOT NULL PRIMARY KEY, RESA_MULTIPLE INTEGER, NPASSAGERESTO INTEGER, NPASSAGESCAFETERIA INTEGER,
  NPASSAGESPHOTOCOPIE INTEGER, NPASSAGESACCES INTEGER, N_PASSAGES_SEMAINE_MIDI_SOIR INTEGER,
  ALARM_CREDITREPAS INTEGER, ANTI_PASS_BACK INTEGER, BADGE_OUBLI_N_MAX INTEGER, N_PRE_ENCAISSEMENT INTEGER,
  REGIME_OGIL VARCHAR(20));

-- TrimestreInfo.LoadFromBase (ANNEECOURANTE, TRIMESTRECOURANT via (int)SelectValue => INTEGER NOT NULL; DEBUTTn/FINTn via (DateTime)SelectValue); SDL (MAIN_ETABLISSEMENT, annee/trimestre, DEBUTT1); QF.loadQuotientFamilialParams (select *); CAGP; CA.CheckDroitAcces; BOC; GeneralParams; EncaissementModule; Tarif; PorteMonnaies. Exactly one row is expected.
CREATE TABLE PARAMETRES_GENERAUX (
  MAIN_ETABLISSEMENT INTEGER, ANNEECOURANTE INTEGER, TRIMESTRECOURANT INTEGER, DEBUTT1 DATE, FINT1 DATE,
  DEBUTT2 DATE, FINT2 DATE, DEBUTT3 DATE, FINT3 DATE, ACCESEXCLUSIF_WITHHERITED INTEGER, BADGE_OUBLI_MOIS INTEGER,
  BADGE_OUBLI_NOLIMIT_TICKET INTEGER, BLOQUER_DEBITEUR_FORFAIT INTEGER, COMPTEUR_MIDI_SOIR INTEGER,
  USE_QUOTIENT_FAMILIAL INTEGER, USE_QUOTIENT_FAMILIAL_OGIL INTEGER, OGIL_USE_COLLEGE INTEGER,
  QUOTIENT_FAMILIAL_DATE INTEGER, OGIL_INTERNELIMITED INTEGER, OGIL_NEWCALCULRESA INTEGER);

-- QF.loadQuotientFamilialParams (count of rows with QF_AIDE_DESIGNATION null/'' ; 0 => QF module ON, even for an empty table!); CAGP.loadFrombase (RESA_CHECK_FINANCE, BADGE_TEMPO_ACTIF, RESTO_USE_MAX_PASS, BOISSONADD)
CREATE TABLE PARAM_APPLI (
  QF_AIDE_DESIGNATION VARCHAR(60), RESA_CHECK_FINANCE INTEGER, BADGE_TEMPO_ACTIF INTEGER, RESTO_USE_MAX_PASS INTEGER,
  BOISSONADD INTEGER);

-- ParamBourses.LoadFromBase (PorteMonnaies.cs) via PMI.CalculSolde; Rows[0] => exactly one row required
CREATE TABLE PARAM_BOURSES (
  FRAISPAYE INTEGER, REMISEPRINCIPEPAYE INTEGER, USE_QUOTIENT_BOURSE INTEGER, QUOTIENT_BEFORE_VENTIL INTEGER,
  USE_AIDES_POURCENT INTEGER, USE_REDUCTION INTEGER, USE_AIDE_TICKET_REPAS INTEGER);

-- CAGP.loadFrombase -> SDL.loadPelmenoParams (NJourResa / NJourResaAvant)
CREATE TABLE PARAM_RESA (
  N_JOURS_AVANT INTEGER, N_JOURS_APRES INTEGER);

-- CAGP.loadNotCheckFromBase / loadNotCheckFromBaseIfChange (optional table, checked with tableExists)
CREATE TABLE PARAM_CHECKACCES (
  NOTCHECKACCES INTEGER, NOTCHECKDROIT INTEGER, NOTCHECKRESAOBLIGATOIRE INTEGER, LASTCHANGE TIMESTAMP);

-- Mail.cs SendMailOCS.LoadConfig (first row; throws if empty) <- SDL.sendmailPassOubli (forgotten web password)
CREATE TABLE PARAM_MAIL (
  "FROM" VARCHAR(100), HOST VARCHAR(100), PORT INTEGER, "USER" VARCHAR(100), PASS VARCHAR(100), SSLTYPE INTEGER,
  AUTHENTICATIONTYPE INTEGER);

-- II.loadStaticInfos (DISPLAY_MESSAGES); CAM.getListIndividus
CREATE TABLE TOUCHPANEL_PARAMS (
  DISPLAY_MESSAGES INTEGER, LIST_INDIVIDU_ADD_COMMENSAUX INTEGER, LIST_INDIVIDU_ADD_NO_BADGE INTEGER,
  LIST_INDIVIDU_ADD_TEMPO INTEGER, LIST_INDIVIDU_WHERE VARCHAR(1000));

-- RC.loadgeneralParamsFrombase ("select actif from SERVICE where id=4")
CREATE TABLE SERVICE (
  ID INTEGER NOT NULL PRIMARY KEY, ACTIF INTEGER);

-- SDL ctor/setNewEtabID/saveEtablissementInfos/loadEtablissement (select OCSWEB.* ... left join OCSWEB on OCSWEB.idOCS = e.id); OCSWEB_CHANGE_CHECKCONGE / OCSWEB_CHANGE_RESA_JOURS (see below). One row per establishment; created by the code.
CREATE TABLE OCSWEB (
  IDOCS INTEGER NOT NULL PRIMARY KEY, IDWEB INTEGER, PRESTATIONFORREPAS INTEGER, MAIL_CONTACT VARCHAR(100),
  RESA INTEGER, BOURSES INTEGER, ABSENCE INTEGER, PRODUIT INTEGER, PASSAGE INTEGER, RESANEXTREPAS INTEGER,
  CAFET INTEGER, ENCAISSEMENT INTEGER, VENTIL_RESTO_ACTIVE INTEGER, CONGE_SIGN VARCHAR(200),
  RESA_JOURS_SIGN VARCHAR(200));

-- SM.sendEleves_AskLoad (where i.id in (select individu from OCSWEB_LOAD_INDIVIDU where date_send is null or date_change > date_send)); OCSWEB_LOAD_IND_DATE_SEND; (nothing in the C# fills DATE_CHANGE: originally probably triggers)
CREATE TABLE OCSWEB_LOAD_INDIVIDU (
  INDIVIDU INTEGER NOT NULL PRIMARY KEY, DATE_SEND TIMESTAMP, DATE_CHANGE TIMESTAMP);

-- SDL.lecteurResaWEB (row '<RESA_WEB>' service 4 repas 2, created by code); CA.saveReservation (REPAS)/checkAntiPassTime; CAGP (ATB_ACTIF); Zone.createFromlecteur/checkATB; (missing DataOCSLoader.LoadReader reads more LECTEUR columns - not visible); ReaderBase fields filled by that missing loader (column names unknown): service, noRecordPassage, consultation, display_photo, service_hors_resa, prestationResa, repasResa, AntiPassBack_sec, entree, boissonAdd, name (designation).
CREATE TABLE LECTEUR (
  ID INTEGER NOT NULL PRIMARY KEY, DESIGNATION VARCHAR(60), SERVICE INTEGER, REPAS INTEGER, ENTREE INTEGER,
  ANTI_PASS_BACK_SEC INTEGER, ATB_ACTIF INTEGER, ZONE INTEGER);

-- Zone.createFromlecteur/checkATB
CREATE TABLE ZONE (
  ID INTEGER NOT NULL PRIMARY KEY, ATB_DELAY_SEC INTEGER, ATB_NPASSAGESMAX INTEGER);

-- CA.SetRepas/setRepasOfPrestation; Prestation.getPrestationOfRepasMidi/getPrestationOfRepas/getRepasOfPrestation/getPrestationListOfRepas*; RC.loadgeneralParamsFrombase (RESA_POSSIBLE); CAM.getCountPassage (id, designation). ID 2 = midi, 4 = soir.
CREATE TABLE REPAS (
  ID INTEGER NOT NULL PRIMARY KEY, DESIGNATION VARCHAR(60), HEURE_DEBUT TIMESTAMP, HEURE_FIN TIMESTAMP,
  RESA_POSSIBLE INTEGER);

-- everywhere prestations are resolved: SDL.loadPresenceJour/loadPassagesEleve/loadReservationsEleve/saveReservationWEB/loadResasJours; Prestation.*; CA.GetPrestation/GetPrestations_sql/isTicket/checkNResaMaxForPrestation; RC.checkNResaMaxForPrestation; Tarif.*; CAGP (NO_CONTROL); Positional reads: (int) REMISE_PRINCIPE, SERVICE, ARCHIVAGE_PASSAGE => INTEGER.
CREATE TABLE PRESTATION (
  ID INTEGER NOT NULL PRIMARY KEY, DESIGNATION VARCHAR(60), SERVICE INTEGER, REMISE_PRINCIPE INTEGER,
  ARCHIVAGE_PASSAGE INTEGER, NB_PLACE INTEGER, NB_RESERVATION INTEGER, NO_CONTROL INTEGER);

-- CA.GetPrestation/GetPrestations_sql (left join, pl.lecteur as lecteur)
CREATE TABLE PRESTATION_LECTEUR (
  PRESTATION INTEGER, LECTEUR INTEGER);

-- CA.GetPrestation/GetPrestations_sql (a.* + DataTable.Select("Monday= 1")), setRepasOfPrestation, CheckDroitAcces (french day column "=1"), getAccesTarifOfRegime; Prestation.getPrestationOfRepas*/getRepasOfPrestation/getPrestationListOfRepas* (a.LUNDI..a.DIMANCHE); R_ACCES_TABLEAU_INDIV (below); REGROUPEMENT: 1 = prestation time slot (with HEURE_ACCES, VALEUR = PRESTATION), 2 = division, 3 = regime, 5 = individu. TYPE_ACCES: 2 inclusion, 3 exclusion.; Must NOT contain columns SERVICE, LECTEUR, HEURE_DEBUT, HEURE_FIN (unqualified names in joins would become ambiguous).
CREATE TABLE ACCES (
  ID INTEGER NOT NULL PRIMARY KEY, PRESTATION INTEGER, REGROUPEMENT INTEGER, VALEUR INTEGER, TYPE_ACCES INTEGER,
  TARIF INTEGER, DEBUT TIMESTAMP, FIN TIMESTAMP, LUNDI INTEGER, MARDI INTEGER, MERCREDI INTEGER, JEUDI INTEGER,
  VENDREDI INTEGER, SAMEDI INTEGER, DIMANCHE INTEGER, MONDAY INTEGER, TUESDAY INTEGER, WEDNESDAY INTEGER,
  THURSDAY INTEGER, FRIDAY INTEGER, SATURDAY INTEGER, SUNDAY INTEGER);

-- CA.GetPrestation/GetPrestations_sql/setRepasOfPrestation; Prestation.* (time slots of ACCES rows with REGROUPEMENT = 1)
CREATE TABLE HEURE_ACCES (
  ACCES INTEGER, HEURE_DEBUT TIMESTAMP, HEURE_FIN TIMESTAMP);

-- CA.CheckDroitAcces/getAccesTarifOfRegime (left join acces_lecteurs al on al.acces = a.id). Must NOT contain PRESTATION/DEBUT/FIN.
CREATE TABLE ACCES_LECTEURS (
  ACCES INTEGER, LECTEUR INTEGER);

-- Tarif.LoadFromBase*/loadFromBase/getTarifsRestoIndividu/hasTarifTicket/hasTarifForfait/getTarifTicketForfaitOfPrestation/hasTarifCafet ("Tarif"+trimestre column); CA.isTicket; II.getSQLClause (t.REGIME as REGIMET must be non-null); Prestation.getPrestationListOfRepas_WithTarifIndividu*; QuotientFamilial(+Functions); PhotocopiePassage.loadFrombase
CREATE TABLE TARIF (
  ID INTEGER NOT NULL PRIMARY KEY, REGIME INTEGER, PRESTATION INTEGER, ANNEE INTEGER, TARIF1 NUMERIC(15,2),
  TARIF2 NUMERIC(15,2), TARIF3 NUMERIC(15,2), FORFAIT_TICKET INTEGER, PREPAIEMENT INTEGER,
  POSTPAIEMENT_IF_PRELEV INTEGER, DEBIT_RESA INTEGER, NB_JOUR_SEM INTEGER, DAYS_RESA_BLOQUANT VARCHAR(7),
  USE_QUOTIENT_FAMILIAL INTEGER, BOISSONADD INTEGER);

-- PorteMonnaieDB.getPorteMonnaieID (creates rows); PMI.CalculSolde/CalculAidesTotal/loadPorteMonnaieCafet/loadPorteMonnaieFrais; PorteMonnaiePhotocopie.loadFromBase; SDL.loadEncaissementsEleve/loadPMCreancesTPrecedents/saveEncaissement (SelectFloat SOLDECLOTURER); CAM.deleteNextResa; SERVICE 1 (SOUS_SERVICE 1 forfait, 2 ticket, 10 creances) per term+year; SERVICE 2 (frais) and 5 (cafet) per year.
CREATE TABLE PORTE_MONNAIE (
  ID INTEGER NOT NULL PRIMARY KEY, INDIVIDU INTEGER, SERVICE INTEGER, SOUS_SERVICE INTEGER, TRIMESTRE INTEGER,
  ANNEE INTEGER, PREPAIEMENT INTEGER, RESPECT_REGIME INTEGER, PRELEVEMENT INTEGER, PAYE NUMERIC(15,2),
  REMISE_ORDRE NUMERIC(15,2), BOURSES NUMERIC(15,2), AIDES NUMERIC(15,2), SOLDE_ANTERIEUR NUMERIC(15,2),
  CONSOMME NUMERIC(15,2), CONSOMME_REMISEPRINCIPE NUMERIC(15,2), DECOUVERT NUMERIC(15,2), REPAS_CONSOMMES INTEGER,
  SOLDECLOTURER FLOAT);

-- SDL.saveEncaissementOnFrais (insert, select by PORTE_MONNAIE and FRAIS_LIEN is null); OCSSynchroForm.testMenu_Click_1
CREATE TABLE PM_FRAIS_DETAIL (
  ID INTEGER NOT NULL PRIMARY KEY, PORTE_MONNAIE INTEGER, FRAIS_LIEN INTEGER, PAYE NUMERIC(15,2), ACTIF INTEGER,
  AIDES NUMERIC(15,2));

-- SDL.getModeCBWEB (creates '<CB_Internet>' if no designation like '%INTERNET%')
CREATE TABLE MODE_REGLEMENT (
  ID INTEGER NOT NULL PRIMARY KEY, DESIGNATION VARCHAR(60), RECU INTEGER, RECU_BADGE INTEGER, TYPE_REGT INTEGER);

-- SDL.checkEncaissementRefFieldExists/saveEncaissement/checkEncaissementAlreadyExists/loadEncaissementsEleve; PMI.calculRO_FromNJoursEncaissements; REF_WEB is deliberately absent: the code adds it itself (section 4).
CREATE TABLE FINANCES (
  ID INTEGER NOT NULL PRIMARY KEY, INDIVIDU INTEGER, NOM_PRENOM VARCHAR(125), BADGE INTEGER, MONTANT NUMERIC(15,2),
  REFERENCE VARCHAR(30), DATE_ENCAISSEMENT TIMESTAMP, TYPE_ENREG INTEGER, MODE INTEGER, ORGANISME INTEGER,
  COMPENSATION INTEGER, TIRE VARCHAR(30), NB_JOURS INTEGER, JOURS_THEO INTEGER);

-- SDL.saveEncaissement/saveEncaissementOnFrais/loadEncaissementsEleve; PMI.calculRO_FromNJoursEncaissements
CREATE TABLE VENTILATION (
  ID INTEGER NOT NULL PRIMARY KEY, ENCAISSEMENT INTEGER, PORTE_MONNAIE INTEGER, MONTANT NUMERIC(15,2),
  VENTIL_ON INTEGER, COMPTE INTEGER, PM_FRAIS_DETAIL INTEGER);

-- EncaissementModule.getCompte (select * ... then DataTable.Select on SERVICE, SOUS_SERVICE, STATUT, TRIMESTRE_COMPTE, ETABLISSEMENT, FRAIS); empty table => compte NULL
CREATE TABLE COMPTE (
  ID INTEGER NOT NULL PRIMARY KEY, SERVICE INTEGER, SOUS_SERVICE INTEGER, STATUT INTEGER, TRIMESTRE_COMPTE INTEGER,
  ETABLISSEMENT INTEGER, FRAIS INTEGER);

-- CA.CreatePassage (insert)/CheckNPassage/checkNPassagesSemaine*/checkAntiPassTime/CheckReservationDone*/CheckBadgeForcerRefus/checkNResaMaxForPrestation; SDL.loadPresenceJour/loadPassagesEleve/loadReservationsEleve/getMontantPassageOGIL/deleteReservation; RC.checkRepasAlreadyReserved/checkNRepasSemaine/checkNResaMaxForPrestation; CAM.getIndividuResaInfos/deleteReservation/deleteNextResa; BOC.insertNewPassageBadgeOubli; Prestation.checkNPassageMaxJour; Zone.checkATB; QuotientFamilial (fieldExists PASSAGE.AIDE)
CREATE TABLE PASSAGE (
  ID INTEGER NOT NULL PRIMARY KEY, INDIVIDU INTEGER, PORTE_MONNAIE INTEGER, JOUR DATE, HEURE TIMESTAMP,
  BADGE INTEGER, REGIME INTEGER, SERVICE INTEGER, PRESTATION INTEGER, REMISE_POSSIBLE INTEGER, IDREPAS INTEGER,
  MONTANT NUMERIC(15,2), NOMBRE INTEGER, REFUS INTEGER, FORCED INTEGER, LECTEUR INTEGER, TYPEBADGE INTEGER,
  FCT_BADGE INTEGER, TYPE_PASSAGE INTEGER, MESSAGES VARCHAR(30), QUOTIENT_FAMILIAL INTEGER, PASSAGE INTEGER,
  RESERVATION INTEGER, DATE_REPAS_RESA DATE, ID_WEB_RESA INTEGER, AIDE NUMERIC(15,2), BOISSONADD INTEGER,
  DATE_DE_RESERVATION TIMESTAMP, BADGE_OUBLI INTEGER);

-- CA.createPassageResaWeb (insert); SDL.loadReservationsEleve (rweb.id, rweb.jourHeureOfResa, join on rweb.id_ocs = p.id)
CREATE TABLE RESA_WEB (
  ID INTEGER NOT NULL PRIMARY KEY, ID_OCS INTEGER, INDIVIDU INTEGER, ENREGISTRER INTEGER, CODEACCESOCS INTEGER,
  JOURRESERVER DATE, JOURHEUREOFRESA TIMESTAMP, JOURHEUREENREGISTRER TIMESTAMP);

-- SDL.loadResasJours (r.*); RC.loadJourReserver_fromTableResaJours/getFinResa/loadgeneralParamsFrombase; Prestation.getPrestationOfRepasMidi_IfExistsIn_ResaJours; OCSWEB_CHANGE_RESA_JOURS; DEBUT/FIN are points in a reference week: 1899-12-30 + weekday (Mon = 1) + time. No matching row => every reservation is refused (resaHorsPeriode).
CREATE TABLE RESA_JOURS (
  DEBUT TIMESTAMP, FIN TIMESTAMP, JOUR_RESERVER INTEGER, PRESTATION INTEGER, LECTEUR INTEGER);

-- SDL.loadConges (select * order by debut); CA.checkConges; RC.checkConges/getNextJourNotCongeIfConge; CAGP; OCSWEB_CHANGE_CHECKCONGE
CREATE TABLE CONGE (
  DEBUT DATE, FIN DATE, DESIGNATION VARCHAR(60));

-- CA.CheckSuspension. REGROUPEMENT 2 division / 3 regime / 5 individu; SERVICE = service or 6 (all)
CREATE TABLE SUSPENSION (
  ID INTEGER NOT NULL PRIMARY KEY, REGROUPEMENT INTEGER, VALEUR INTEGER, SERVICE INTEGER, DEBUT TIMESTAMP,
  FIN TIMESTAMP, HEURE_DEBUT TIMESTAMP, HEURE_FIN TIMESTAMP);

-- CA.CheckSuspension (subquery)
CREATE TABLE SUSPENSION_INACTIF (
  SUSPENSION INTEGER, INDIVIDU INTEGER);

-- CA.checkCalendrier; CAGP.loadFrombase (any row activates the calendar check)
CREATE TABLE CALENDRIER_ACCES (
  INDIVIDU INTEGER, JOUR DATE, NOACCES INTEGER);

-- BadgeTable.getBadgeNumFromTableBADGE/getBadgeLuFromBadgeIndiv/setTableIsCrypted (002_MIVENIX); II.loadBadgesLu; Adding a column NUM_CRP switches the code to "encrypted badge table" mode (NUM_CRP, LU_CRP): left out on purpose.
CREATE TABLE BADGE (
  BADGE INTEGER, BADGE_NUM VARCHAR(30), FONCTION_BADGES_TECH INTEGER, TYPE_BADGE INTEGER, INDIVIDU INTEGER);

-- CA.CheckBadgeJetable (price by badge-number range)
CREATE TABLE BADGE_JETABLE (
  DEBUT INTEGER, FIN INTEGER, MONTANT NUMERIC(15,2));

-- CA.CheckBadgeJetable/UpdateTableBadgeJetableGestion
CREATE TABLE BADGE_JETABLE_GESTION (
  BADGE INTEGER NOT NULL PRIMARY KEY, ACTIF INTEGER, DATE_UTILISATION TIMESTAMP, SERVICES INTEGER, REPAS INTEGER);

-- BOC (ctor: table with column INDIVIDU => feature active; any row => tickets in use; BadgeOubli_getIndividu/SetPassage/insertbadgeOubliPassage)
CREATE TABLE BADGE_OUBLI_PASSAGE (
  NUM INTEGER NOT NULL PRIMARY KEY, INDIVIDU INTEGER, BADGE VARCHAR(30), JOURHEURE_CREATE TIMESTAMP,
  JOURHEURE_PASSAGE TIMESTAMP, N_TICKET_PRINTED INTEGER);

-- BOC.checkBadgeOubli/insertNewPassageBadgeOubli/createBadgeOubliTicket/update_BADGE_OUBLI_INDIVIDU; Inserted WITHOUT a column list: column order (INDIVIDU, TRIMESTRE, ANNEE, NPASSAGE) and count (4) matter. TRIMESTRE holds the month when BADGE_OUBLI_MOIS = 1.
CREATE TABLE BADGE_OUBLI_INDIVIDU (
  INDIVIDU INTEGER NOT NULL, TRIMESTRE INTEGER NOT NULL, ANNEE INTEGER NOT NULL, NPASSAGE INTEGER,
  PRIMARY KEY (INDIVIDU, TRIMESTRE, ANNEE));

-- BOC ctor (PASS_ADMIN; default '<ADMIN_PASSWORD>' when unreadable)
CREATE TABLE BADGE_OUBLI_PARAMS (
  PASS_ADMIN VARCHAR(50));

-- PMI.CalculSolde (select * where individu; PAYE_EXCEDANT, REMISE_PRINCIPE, QUOTIENT1..4, REDUCTION_BOURSES_DEF, DEDUCTION_TYPE, DEDUCTION_MONTANT)
CREATE TABLE BOURSE_INDIV (
  ID INTEGER NOT NULL PRIMARY KEY, INDIVIDU INTEGER, PAYE_EXCEDANT INTEGER, REMISE_PRINCIPE INTEGER,
  QUOTIENT1 NUMERIC(15,2), QUOTIENT2 NUMERIC(15,2), QUOTIENT3 NUMERIC(15,2), QUOTIENT4 NUMERIC(15,2),
  REDUCTION_BOURSES_DEF INTEGER, DEDUCTION_TYPE INTEGER, DEDUCTION_MONTANT NUMERIC(15,2));

-- PMI.CalculSolde ("select BOURSE from BOURSES where TRAITER=1 and individu=...")
CREATE TABLE BOURSES (
  BOURSE INTEGER, INDIVIDU INTEGER, TRAITER INTEGER);

-- PMI.CalculSolde (reduction: REDUCTION, DESIGNATION, PAYE)
CREATE TABLE BOURSES_DEF (
  ID INTEGER NOT NULL PRIMARY KEY, DESIGNATION VARCHAR(60), REDUCTION NUMERIC(9,2), PAYE INTEGER);

-- PMI.CalculAidesTotal. Must NOT contain MONTANT/TRIMESTRE/ANNEE/INDIVIDU (unqualified in the join with AIDE_INDIV).
CREATE TABLE AIDES (
  ID INTEGER NOT NULL PRIMARY KEY, POURCENT NUMERIC(9,2), TICKET_REPAS INTEGER, MONTANT_TICKET_REPAS NUMERIC(15,2));

-- PMI.CalculAidesTotal
CREATE TABLE AIDE_INDIV (
  ID INTEGER NOT NULL PRIMARY KEY, AIDE INTEGER, INDIVIDU INTEGER, TRIMESTRE INTEGER, ANNEE INTEGER,
  MONTANT NUMERIC(15,2), DATE_ATTRIBUTION DATE, PRESTATION_QUOTIENT_F INTEGER);

-- QF.loadQuotientFamilialParams/loadIndividu; SDL.getMontantPassageOGIL. ID 0 = base tariff of the year.
CREATE TABLE QUOTIENT_FAMILIAL (
  ID INTEGER NOT NULL, ANNEE INTEGER NOT NULL, MONTANT NUMERIC(15,2), MONTANT_TICKET NUMERIC(15,2),
  PRIMARY KEY (ID, ANNEE));

-- QF.loadIndividu (when PARAMETRES_GENERAUX.QUOTIENT_FAMILIAL_DATE = 1)
CREATE TABLE QUOTIENT_FAMILIAL_INDIVIDU (
  INDIVIDU INTEGER, QUOTIENT INTEGER);

-- QF.checkQFIndividu (optional log table, detected via rdb$relation_fields)
CREATE TABLE OGIL_ERREUR_QF (
  INDIVIDU INTEGER, JOURHEURE TIMESTAMP, QFPASBON INTEGER, QFBON INTEGER, PROGRAM VARCHAR(100), MSG VARCHAR(255));

-- CAM.getNPreEncaissement/savePreEncaissement; PreEncaissementCheck.PassageAuthorised/addPassage
CREATE TABLE PRE_ENCAISSEMENT (
  ID INTEGER NOT NULL PRIMARY KEY, INDIVIDU INTEGER, DATE_PRE TIMESTAMP, MONTANT NUMERIC(15,2), SERVICE INTEGER,
  SOUS_SERVICE INTEGER, DATE_TRAITEMENT TIMESTAMP, FINANCES INTEGER, NPASSAGE INTEGER);

-- PhotocopiePassage.loadPhotocopieurIndivID (creates rows)
CREATE TABLE PHOTOCOPIEUR_INDIV (
  ID INTEGER NOT NULL PRIMARY KEY, INDIVIDU INTEGER, PRESTATION INTEGER);

-- CA.createPassagePhotocopie: "insert into PASSAGE_PHOTOCOPIE values (id, passage, photocopieurIndivID, gratuit, payant, montant)"; Inserted WITHOUT a column list: exactly these 6 columns in this order; the names are placeholders.
CREATE TABLE PASSAGE_PHOTOCOPIE (
  ID INTEGER NOT NULL PRIMARY KEY, PASSAGE INTEGER, PHOTOCOPIEUR_INDIV INTEGER, NB_GRATUIT INTEGER,
  NB_PAYANT INTEGER, MONTANT NUMERIC(15,2));

/* ---------------------------------------------------------------------------
   3. STORED PROCEDURES (no view is referenced anywhere in the code)
   Bodies are minimal placeholders unless stated; names, argument count and
   output columns are what the C# needs.
   --------------------------------------------------------------------------- */
SET TERM ^ ;

-- SynchroDataLoader.update_OCSWEB_LOAD_INDIVIDU: "Execute procedure OCSWEB_LOAD_IND_DATE_SEND(<individu>)" after each pupil is loaded; nothing read back.
CREATE PROCEDURE OCSWEB_LOAD_IND_DATE_SEND (INDIVIDU INTEGER)
AS
BEGIN
  UPDATE OCSWEB_LOAD_INDIVIDU SET DATE_SEND = CURRENT_TIMESTAMP WHERE INDIVIDU = :INDIVIDU;
END^

-- SynchroDataLoader.congesChange: "select HASCHANGE from OCSWEB_CHANGE_CHECKCONGE(<0|1>)" (SelectInt; 1 = changed). Arg 1 = remember the current state as sent.
CREATE PROCEDURE OCSWEB_CHANGE_CHECKCONGE (DO_UPDATE INTEGER)
RETURNS (HASCHANGE INTEGER)
AS
DECLARE VARIABLE SIGN_NOW VARCHAR(200);
DECLARE VARIABLE SIGN_OLD VARCHAR(200);
BEGIN
  SELECT COUNT(*) || '|' || COALESCE(SUM(DATEDIFF(DAY FROM DATE '2000-01-01' TO DEBUT)), 0)
                  || '|' || COALESCE(SUM(DATEDIFF(DAY FROM DATE '2000-01-01' TO FIN)), 0)
                  || '|' || COALESCE(SUM(CHAR_LENGTH(DESIGNATION)), 0)
    FROM CONGE INTO :SIGN_NOW;
  SELECT FIRST 1 CONGE_SIGN FROM OCSWEB INTO :SIGN_OLD;
  HASCHANGE = IIF(SIGN_OLD IS DISTINCT FROM SIGN_NOW, 1, 0);
  IF (DO_UPDATE = 1) THEN UPDATE OCSWEB SET CONGE_SIGN = :SIGN_NOW;
  SUSPEND;
END^

-- SynchroDataLoader.resa_joursChange: "select HASCHANGE from OCSWEB_CHANGE_RESA_JOURS(<0|1>)" (same contract as above, for RESA_JOURS).
CREATE PROCEDURE OCSWEB_CHANGE_RESA_JOURS (DO_UPDATE INTEGER)
RETURNS (HASCHANGE INTEGER)
AS
DECLARE VARIABLE SIGN_NOW VARCHAR(200);
DECLARE VARIABLE SIGN_OLD VARCHAR(200);
BEGIN
  SELECT COUNT(*) || '|' || COALESCE(SUM(DATEDIFF(SECOND FROM TIMESTAMP '1899-12-30 00:00:00' TO DEBUT)), 0)
                  || '|' || COALESCE(SUM(DATEDIFF(SECOND FROM TIMESTAMP '1899-12-30 00:00:00' TO FIN)), 0)
                  || '|' || COALESCE(SUM(JOUR_RESERVER), 0)
                  || '|' || COALESCE(SUM(PRESTATION), 0)
                  || '|' || COALESCE(SUM(LECTEUR), 0)
    FROM RESA_JOURS INTO :SIGN_NOW;
  SELECT FIRST 1 RESA_JOURS_SIGN FROM OCSWEB INTO :SIGN_OLD;
  HASCHANGE = IIF(SIGN_OLD IS DISTINCT FROM SIGN_NOW, 1, 0);
  IF (DO_UPDATE = 1) THEN UPDATE OCSWEB SET RESA_JOURS_SIGN = :SIGN_NOW;
  SUSPEND;
END^

-- SynchroDataLoader.loadPresenceJour: "select p.id, p.designation from r_acces_tableau_indiv(<service>,<weekday Mon=1>,<individu>) join prestation p on r_acces_tableau_indiv.prestation = p.id"
-- Body inferred from the callers (prestations of that service open that weekday to the pupil's regime).
CREATE PROCEDURE R_ACCES_TABLEAU_INDIV (SERVICE INTEGER, JOUR_SEMAINE INTEGER, INDIVIDU INTEGER)
RETURNS (PRESTATION INTEGER)
AS
BEGIN
  FOR SELECT DISTINCT A.PRESTATION
        FROM ACCES A
        JOIN INDIVIDU I ON I.ID = :INDIVIDU AND A.REGROUPEMENT = 3 AND A.VALEUR = I.REGIME
        JOIN PRESTATION P ON P.ID = A.PRESTATION AND P.SERVICE = :SERVICE
       WHERE 1 = CASE :JOUR_SEMAINE WHEN 1 THEN A.LUNDI WHEN 2 THEN A.MARDI WHEN 3 THEN A.MERCREDI
                   WHEN 4 THEN A.JEUDI WHEN 5 THEN A.VENDREDI WHEN 6 THEN A.SAMEDI ELSE A.DIMANCHE END
        INTO :PRESTATION
  DO SUSPEND;
END^

-- SynchroDataLoader.getMontantPassageOGIL: "select MT from OGIl_MONTANT_NET_PASSAGE(<passage id>)" (SelectDecimal; only when USE_QUOTIENT_FAMILIAL_OGIL). Optional: the code falls back to its own SQL if missing.
CREATE PROCEDURE OGIL_MONTANT_NET_PASSAGE (PASSAGE_ID INTEGER)
RETURNS (MT NUMERIC(15,2))
AS
BEGIN
  SELECT MONTANT FROM PASSAGE WHERE ID = :PASSAGE_ID INTO :MT;
  SUSPEND;
END^

-- SynchroDataLoader.loadProduitsIndividu / saveEncaissementOnFrais: "select * from GET_FRAIS_INDIV(<individu>) where ... order by datefrais"
-- reads FRAISDES, DATEFRAIS, MONTANT (decimal), PAYE (decimal), SOLDE, PMFID (int), FLID, FRAISID (int). Placeholder: no row (fee tables are not visible in the code).
CREATE PROCEDURE GET_FRAIS_INDIV (INDIVIDU INTEGER)
RETURNS (FRAISID INTEGER, FLID INTEGER, PMFID INTEGER, FRAISDES VARCHAR(100), DATEFRAIS TIMESTAMP,
         MONTANT NUMERIC(15,2), PAYE NUMERIC(15,2), SOLDE NUMERIC(15,2))
AS
BEGIN
  IF (1 = 0) THEN SUSPEND;   -- a selectable procedure must contain SUSPEND (FB3 checks it); returns no row
END^

-- PorteMonnaiesIndiv.CalculSolde: "select * from GETMONTANTFORFAIT(<individu>,<trimestre>,<annee>)"; columns read BY POSITION [0],[1] with (decimal)(float) => both FLOAT.
-- Body inferred from the callers (regime's flat-rate tariff for the term).
CREATE PROCEDURE GETMONTANTFORFAIT (INDIVIDU INTEGER, TRIMESTRE INTEGER, ANNEE INTEGER)
RETURNS (MONTANT FLOAT, MONTANT_REMISE_PRINCIPE FLOAT)
AS
BEGIN
  SELECT FIRST 1 CASE :TRIMESTRE WHEN 1 THEN T.TARIF1 WHEN 2 THEN T.TARIF2 ELSE T.TARIF3 END
    FROM TARIF T
    JOIN INDIVIDU I ON I.REGIME = T.REGIME
    JOIN PRESTATION P ON P.ID = T.PRESTATION
   WHERE I.ID = :INDIVIDU AND T.FORFAIT_TICKET = 1 AND P.SERVICE = 1
     AND (T.ANNEE = :ANNEE OR T.ANNEE IS NULL)
    INTO :MONTANT;
  MONTANT_REMISE_PRINCIPE = MONTANT;
  SUSPEND;
END^

-- PorteMonnaiesIndiv.CalculSolde when the family-quotient module is on: same contract as GETMONTANTFORFAIT.
CREATE PROCEDURE GET_MT_FORFAIT_QT (INDIVIDU INTEGER, TRIMESTRE INTEGER, ANNEE INTEGER)
RETURNS (MONTANT FLOAT, MONTANT_REMISE_PRINCIPE FLOAT)
AS
BEGIN
  SELECT MONTANT, MONTANT_REMISE_PRINCIPE FROM GETMONTANTFORFAIT(:INDIVIDU, :TRIMESTRE, :ANNEE)
    INTO :MONTANT, :MONTANT_REMISE_PRINCIPE;
  SUSPEND;
END^

-- PorteMonnaiesIndiv.CalculSolde: "select paye, montant, TYPE_BOURSE from MONTANT_BOURSES_ONE_INDIV(<individu>,0) where actif=1 and traiter=0"
-- (int)PAYE, (decimal)MONTANT, TYPE_BOURSE in (1,3,5,6,7). Meaning of the 2nd argument unknown. Placeholder: no grant.
CREATE PROCEDURE MONTANT_BOURSES_ONE_INDIV (INDIVIDU INTEGER, OPTION_0 INTEGER)
RETURNS (BOURSE INTEGER, TYPE_BOURSE INTEGER, PAYE INTEGER, MONTANT NUMERIC(15,2), ACTIF INTEGER, TRAITER INTEGER)
AS
BEGIN
  IF (1 = 0) THEN SUSPEND;   -- returns no row
END^

-- PorteMonnaiesIndiv.loadPorteMonnaieFrais: "select MT from MTFRAISINDIV(<individu>,<regime>,<division>)" (SelectDecimal). Placeholder 0.
CREATE PROCEDURE MTFRAISINDIV (INDIVIDU INTEGER, REGIME INTEGER, DIVISION INTEGER)
RETURNS (MT NUMERIC(15,2))
AS
BEGIN
  MT = 0;
  SUSPEND;
END^

-- QuotientFamilial.loadIndividu/checkQFIndividu: "... from GET_TRANCHE_OGILINDIVIDU(<individu>) p" reads QFID_TICKET, QFID_FORFAIT. Only with the QF/OGIL module on.
CREATE PROCEDURE GET_TRANCHE_OGILINDIVIDU (INDIVIDU INTEGER)
RETURNS (QFID_TICKET INTEGER, QFID_FORFAIT INTEGER)
AS
BEGIN
  SELECT QUOTIENT_FAMILIAL FROM INDIVIDU WHERE ID = :INDIVIDU INTO :QFID_FORFAIT;
  QFID_TICKET = QFID_FORFAIT;
  SUSPEND;
END^

-- QuotientFamilial.CalculAidesTicket: "select sum(aides) as aides from OGIL_CONSOMME_INDIVIDU(<individu>)" (SelectDecimal). Placeholder 0.
CREATE PROCEDURE OGIL_CONSOMME_INDIVIDU (INDIVIDU INTEGER)
RETURNS (AIDES NUMERIC(15,2))
AS
BEGIN
  AIDES = 0;
  SUSPEND;
END^

-- PhotocopiePassage.loadFrombase: "select GRATUITRESTANT, TARIFUNITAIRE, PREPAIEMENT from R_PHOTOCOPIEUR_INDIV(<individu>,<tarif id>)"; (int), (decimal), (int). Placeholder row.
CREATE PROCEDURE R_PHOTOCOPIEUR_INDIV (INDIVIDU INTEGER, TARIF INTEGER)
RETURNS (GRATUITRESTANT INTEGER, TARIFUNITAIRE NUMERIC(15,4), PREPAIEMENT INTEGER)
AS
BEGIN
  GRATUITRESTANT = 0;
  TARIFUNITAIRE = 0;
  PREPAIEMENT = 1;
  SUSPEND;
END^

SET TERM ; ^

/* ---------------------------------------------------------------------------
   4. COLUMNS THE CODE CREATES ITSELF
   SynchroDataLoader.checkEncaissementRefFieldExists (constructor of every
   SynchroManager): if "select * from finances where 0=1" has no REF_WEB column
   it runs exactly:
       alter table FINANCES add REF_WEB integer
   It may be pre-created instead (then the code skips it):
   --------------------------------------------------------------------------- */
-- ALTER TABLE FINANCES ADD REF_WEB INTEGER;

/* ---------------------------------------------------------------------------
   5. MINIMAL SINGLETON ROWS (placeholders: adjust). Without the
   PARAMETRES_GENERAUX row the SynchroDataLoader constructor throws
   (TrimestreInfo casts NULL). Without PARAM_BOURSES every pupil load fails.
   --------------------------------------------------------------------------- */
INSERT INTO ETABLISSEMENT (ID, DESIGNATION) VALUES (1, 'ETABLISSEMENT');
INSERT INTO PARAMETRES_GENERAUX (MAIN_ETABLISSEMENT, ANNEECOURANTE, TRIMESTRECOURANT,
  DEBUTT1, FINT1, DEBUTT2, FINT2, DEBUTT3, FINT3,
  ACCESEXCLUSIF_WITHHERITED, BADGE_OUBLI_MOIS, BADGE_OUBLI_NOLIMIT_TICKET, BLOQUER_DEBITEUR_FORFAIT,
  COMPTEUR_MIDI_SOIR, USE_QUOTIENT_FAMILIAL, USE_QUOTIENT_FAMILIAL_OGIL, OGIL_USE_COLLEGE,
  QUOTIENT_FAMILIAL_DATE, OGIL_INTERNELIMITED, OGIL_NEWCALCULRESA)
VALUES (1, 2026, 1,
  DATE '2026-09-01', DATE '2026-12-31', DATE '2027-01-01', DATE '2027-03-31', DATE '2027-04-01', DATE '2027-07-10',
  0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0);
INSERT INTO PARAM_BOURSES (FRAISPAYE, REMISEPRINCIPEPAYE, USE_QUOTIENT_BOURSE, QUOTIENT_BEFORE_VENTIL,
  USE_AIDES_POURCENT, USE_REDUCTION, USE_AIDE_TICKET_REPAS) VALUES (0, 0, 0, 0, 0, 0, 0);
-- QF_AIDE_DESIGNATION left NULL => family-quotient "aide" module stays OFF
INSERT INTO PARAM_APPLI (QF_AIDE_DESIGNATION, RESA_CHECK_FINANCE, BADGE_TEMPO_ACTIF, RESTO_USE_MAX_PASS, BOISSONADD)
  VALUES (NULL, 0, 0, 0, 0);
INSERT INTO PARAM_RESA (N_JOURS_AVANT, N_JOURS_APRES) VALUES (0, 21);
-- CheckAccesModule.getListIndividus / IndivInfo.loadStaticInfos: one settings row (all options off)
INSERT INTO TOUCHPANEL_PARAMS (DISPLAY_MESSAGES, LIST_INDIVIDU_ADD_COMMENSAUX, LIST_INDIVIDU_ADD_NO_BADGE,
  LIST_INDIVIDU_ADD_TEMPO, LIST_INDIVIDU_WHERE) VALUES (0, 0, 0, 0, NULL);
-- SendMailOCS.LoadConfig throws on an empty table (forgotten web password mail): placeholder server, adjust
INSERT INTO PARAM_MAIL ("FROM", HOST, PORT, "USER", PASS, SSLTYPE, AUTHENTICATIONTYPE)
  VALUES ('ocs@localhost', 'localhost', 25, NULL, NULL, 0, 0);
INSERT INTO SERVICE (ID, ACTIF) VALUES (1, 1);
INSERT INTO SERVICE (ID, ACTIF) VALUES (4, 1);   -- reservation module
COMMIT;

