/*
 * Moves school-catering data between a Firebird database and the synchronisation objects sent to
 * and received from the web site. The constructor resolves the meal prestation, the web payment
 * mode and the FINANCES.REF_WEB column. loadEtablissement fills a static establishment that every
 * instance shares. The loaders and flags that follow read that establishment, so it must be loaded
 * before loadEleves runs. loadEleves walks the selected pupils and calls one loader per data
 * category enabled in SendParams, adding each finished EleveSynchro to the public eleves list. In
 * the other direction, saveReservationWEB, saveEncaissement and deleteReservation write web data
 * back: payments as FINANCES plus VENTILATION rows in one transaction, reservations through
 * MIVENIX.CheckAcces. Several ids and year values are looked up lazily, cached in fields and
 * created in the database when missing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QUAMERA;
using MIVENIX;
using System.Data;

namespace OCSSynchro
{
    /// <summary>
    /// All SQL here goes through the Select, SelectInt, Exec and _dataConnection members inherited
    /// from DataConnectedOCS. Queries are built by string concatenation with the helper formatters
    /// from QUAMERAFirebird and DMISQLFormat.
    /// </summary>
    class SynchroDataLoader : DataConnectedOCS
    {
        /// <summary>
        /// Static, so every SynchroDataLoader sees the same establishment. It stays null until
        /// loadEtablissement runs. After that it is never reset here, so later loadEtablissement
        /// calls return at once and keep the first values.
        /// </summary>
        protected static EtablissementSynchro _etablissement = null;
        static public EtablissementSynchro etablissement { get { return _etablissement; } }

        /// <summary>
        /// Replaced by a new list on every loadEleves call. It holds only the pupils whose loading
        /// did not throw.
        /// </summary>
        public List<EleveSynchro> eleves = null;
        /// <summary>
        /// A value of 0 means no meal prestation was found at construction. loadPorteMonnaiesEleve
        /// then picks one per pupil from the pupil's ticket tariffs.
        /// </summary>
        private int prestationForRepas = 0;
        private MIVENIX.EncaissementModule encaissementModule;
        /// <summary>
        /// Cache for the lecteurResaWEB property. A value of 0 means the reader has not been looked
        /// up yet.
        /// </summary>
        private int _lecteurResaWEB = 0;
        /// <summary>
        /// Written into FINANCES.TYPE_ENREG for payments saved from the web. VENTIL_ON_PAYED is
        /// written into VENTILATION.VENTIL_ON for each ventilation row.
        /// </summary>
        const int ENCAISSEMENT_TYPE_ENCAISSEMENT = 1;
        const int VENTIL_ON_PAYED = 0;
        /// <summary>
        /// Cache for getModeCBWEB. A value of 0 means the payment mode has not been resolved yet.
        /// </summary>
        int modeCBWEB = 0;

        /// <summary>
        /// Starts true and is set to false after the first failed call to the
        /// OGIl_MONTANT_NET_PASSAGE procedure. Every later getMontantPassageOGIL call on this
        /// instance then skips the procedure and uses the inline query.
        /// </summary>
        private bool procedure_OGIl_MONTANT_NET_PASSAGE_Exists = true;
        /// <summary>
        /// False until loadEtablissement has filled the static establishment, and false for any
        /// flag value other than exactly "1". It selects the split ticket/forfait wallet layout and
        /// widens the payment filter.
        /// </summary>
        private bool ventil_resto_active
        {
            get
            {
                return (_etablissement != null && _etablissement.ventil_resto_active == "1");
            }
        }

        public SynchroDataLoader(DataConnectionOCS v_connection) : base(v_connection)
        {
            // Resolving the payment mode first may insert a MODE_REGLEMENT row.
            // TrimestreInfo.trimestreInfo is a static that loadPorteMonnaiesEleve reads later, so
            // it must be set before any pupil is loaded.
            getModeCBWEB();
            TrimestreInfo.trimestreInfo = new MIVENIX.TrimestreInfo(base.getDataConnection(), true);
            encaissementModule = new MIVENIX.EncaissementModule(base.getDataConnection());
            try
            {
                // The inner catch swallows a failed read of OCSWEB.prestationForRepas, leaving 0
                // so the midi prestation lookup runs. Only an exception from that lookup reaches
                // the outer catch, which uses the RESA_JOURS-based variant instead.
                try
                {
                    prestationForRepas = (int)v_connection.SelectInt("select prestationForRepas from OCSWEB");
                }
                catch { }
                if (prestationForRepas == 0)
                {
                    prestationForRepas = MIVENIX.Prestation.getPrestationOfRepasMidi(this.getDataConnection(), true);
                }
            }
            catch
            {
                prestationForRepas = MIVENIX.Prestation.getPrestationOfRepasMidi_IfExistsIn_ResaJours(this.getDataConnection(), 0, false);
            }
            // Runs last in the constructor. The REF_WEB column must exist before saveEncaissement
            // inserts into it and before checkEncaissementAlreadyExists filters on it.
            checkEncaissementRefFieldExists();
        }

        private void checkEncaissementRefFieldExists()
        {
            try
            {
                // The condition 0=1 returns no rows but still returns the full column set. So
                // IndexOf only checks whether the REF_WEB column is present, without reading any
                // data.
                if (Select("select * from finances where 0=1").Columns.IndexOf("REF_WEB") < 0)
                {
                    this.Exec("alter table FINANCES add REF_WEB integer");
                    QUAMERAConsole.Write("La colonne FINANCES.REF_WEB a été créée");
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged. The constructor goes on, and later inserts into
                // FINANCES.REF_WEB fail if the column is really missing.
                QUAMERAConsole.Write("Impossible de  créer la colonne FINANCES.REF_WEB : " + ex.Message);
            }
        }

        /// <summary>
        /// Opens a fresh DataConnectionOCS, independent of any loader instance. It returns true
        /// only when Connect and then Disconnect both succeed. Any exception from either call
        /// yields false.
        /// </summary>
        public static bool checkConnection()
        {
            bool ret = false;
            DataConnectionOCS con = new DataConnectionOCS();
            try
            {
                con.Connect();
                ret = true;
                con.Disconnect();
            }
            catch { ret = false; }
            return ret;
        }

        /// <summary>
        /// Needs loadEtablissement to have run first, because lock on a null reference throws
        /// ArgumentNullException. An exception from setIdWeb is swallowed, and the OCSWEB row is
        /// then written with whatever idWEB the establishment holds.
        /// </summary>
        public void setNewEtabID(int id)
        {
            lock (_etablissement)
            {
                try
                {
                    _etablissement.setIdWeb((int) id);
                }
                catch { }
            }
            // The count decides between insert and update, keeping one OCSWEB row per idOCS. For
            // example, a first call for establishment 12 inserts (12, idWEB), and a second call
            // updates that row.
            if (this.SelectInt("select count(*)  from OCSWEB where idOCS=" + _etablissement.idocs) == 0)
            {
                this.Exec("insert into OCSWEB (idOCS,idWEB) values (" + _etablissement.idocs + "," + _etablissement.idWEB.ToString() + ")");
            }
            else
            {
                this.Exec("update OCSWEB set idWEB=" + _etablissement.idWEB.ToString() + " where idOCS=" + _etablissement.idocs);
            }
        }

        /// <summary>
        /// Turns null or empty flags into the literal 0 so the concatenated update stays valid SQL.
        /// For example, a null display_bourse produces bourses=0.
        /// </summary>
        string zeroIfNull(string val)
        {
            if (val == null || val == string.Empty) val = "0";
            return val;
        }

        public void saveEtablissementInfos()
        {
            try
            {
                // The update has no where clause, so the flags are written to every OCSWEB row.
                // The cafeteria_actif value goes to the cafet column.
                this.Exec("update OCSWEB set resa=" + zeroIfNull(_etablissement.display_reservation)
                    + ",bourses=" + zeroIfNull(_etablissement.display_bourse)
                    + ",absence=" + zeroIfNull(_etablissement.display_absence)
                    + ",produit=" + zeroIfNull(_etablissement.produit_actif)
                    + ",passage=" + zeroIfNull(_etablissement.display_passage)
                    + ",resaNextRepas=" + zeroIfNull(_etablissement.resaForNextRepas)
                    + ",cafet=" + zeroIfNull(_etablissement.cafeteria_actif)
                    + ",encaissement=" + zeroIfNull(_etablissement.display_encaissement));
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown, so a caller cannot tell whether the flags were
                // saved.
                QUAMERAConsole.WriteLine("Erreur saveEtablissementInfos : " + e.Message + Environment.NewLine
                    + "Vérifier que le champ OCSWEB.resa existe. Sinon executer le script OCSWEB.2.sql");
            }
        }

        public void loadEtablissement()
        {
            // Loads only once per process because the field is static. Even an establishment left
            // empty by the early return below counts as loaded.
            if (_etablissement != null) return;
            _etablissement = new EtablissementSynchro();
            // The id comes from OCSWEB first. When that gives 0,
            // PARAMETRES_GENERAUX.MAIN_ETABLISSEMENT is used instead.
            int eId = this.SelectInt("select idOCS from OCSWEB");
            if (eId == 0)
            {
                eId = this.SelectInt("select MAIN_ETABLISSEMENT from PARAMETRES_GENERAUX");
            }
            // With no id from either source, the method returns before reading the general
            // parameters. It leaves a non-null but empty establishment whose resaCheckFinance is
            // never set.
            if (eId == 0) return;
            // The query starts from ETABLISSEMENT with a left join to OCSWEB, so the row exists
            // even before any OCSWEB row does; the OCSWEB columns are then null. The address joins
            // the four parts with single spaces, and coalesce turns missing parts into empty
            // strings.
            DataTable dt = Select("select OCSWEB.*  "
                        + " ,e.designation, e.id as id,  "
                       + " (  coalesce(e.adresse1,'')||' ' || coalesce(e.adresse2,'')||' '"
                            + " || coalesce(e.code_postal,'')||' ' || coalesce(e.ville,'')) as adresse "
                        + " from ETABLISSEMENT e "
                        + " left join OCSWEB on OCSWEB.idOCS = e.id "
                        + " where e.id=" + eId);
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                _etablissement.idocs = dr["id"].ToString();
                if (dr["designation"] != DBNull.Value) _etablissement.nom = dr["designation"].ToString();
                if (dr["adresse"] != DBNull.Value) _etablissement.adresse = dr["adresse"].ToString();
                if (dr["MAIL_CONTACT"] != DBNull.Value) _etablissement.contact_mail = dr["MAIL_CONTACT"].ToString();
                // The cast needs IDWEB to come back as a 32-bit integer. Any other column type
                // throws InvalidCastException, which is not caught here.
                if (dr["IDWEB"] != DBNull.Value) _etablissement.setIdWeb((int)dr["IDWEB"]);
                // These reads share one try, so the first failing column stops the rest. For
                // example, if the resa column is missing, display_reservation and every flag after
                // it keep their previous values.
                try
                {
                    _etablissement.produit_actif = QUAMERADataRow.getInt(dr, "produit").ToString();
                    _etablissement.resaForNextRepas = QUAMERADataRow.getInt(dr, "resaNextRepas").ToString();
                    _etablissement.display_reservation = QUAMERADataRow.getInt(dr, "resa").ToString();
                    _etablissement.display_passage = QUAMERADataRow.getInt(dr, "passage").ToString();
                    _etablissement.display_encaissement = QUAMERADataRow.getInt(dr, "encaissement").ToString();
                    _etablissement.display_absence = QUAMERADataRow.getInt(dr, "absence").ToString();
                    _etablissement.display_bourse = QUAMERADataRow.getInt(dr, "bourses").ToString();
                    _etablissement.ventil_resto_active = QUAMERADataRow.getInt(dr, "ventil_resto_active").ToString();
                }
                catch (Exception e)
                {
                    QUAMERAConsole.WriteLine("loadEtablissement : " + e.Message);
                }
            }
            // The general parameters are created if needed and always reloaded from the database.
            // resaCheckFinance stores the text of boolToInt's result for the flag.
            if (CheckAccesGeneralParams.generalParams == null) CheckAccesGeneralParams.generalParams = new CheckAccesGeneralParams();
            CheckAccesGeneralParams.generalParams.loadFrombase(base.getDataConnection());
            _etablissement.resaCheckFinance = QUAMERAConvert.boolToInt(CheckAccesGeneralParams.generalParams.resaCheckFinance).ToString();
        }

        /// <summary>
        /// Returns null when no establishment is loaded. portemonnaies is always requested. Every
        /// other category is on only when its flag equals "1". Both presences and absences follow
        /// display_absence.
        /// </summary>
        public static SendParams getSendParamsFromEtablissementInfos()
        {
            if (etablissement == null) return null;
            SendParams ret = new SendParams();
            ret.portemonnaies = true;
            if (etablissement != null)
            {
                ret.absences = etablissement.display_absence == "1";
                ret.bourses = etablissement.display_bourse == "1";
                ret.passages = etablissement.display_passage == "1";
                ret.presences = etablissement.display_absence == "1";
                ret.produits = etablissement.produit_actif == "1";
                ret.encaissements = etablissement.display_encaissement == "1";
                ret.reservations = etablissement.display_reservation == "1";
                ret.cafeteria_actif = etablissement.cafeteria_actif == "1";
            }
            return ret;
        }

        /// <summary>
        /// Counts whether ETABLISSEMENT has a payboxEtab column, using the SQL generated by
        /// QUAMERAFirebird.fieldExistsInTable_sql. loadEleves uses the answer to decide whether to
        /// select and read that column.
        /// </summary>
        private bool checkpayboxEtabExists()
        {
            return base.getDataConnection().SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("etablissement", "payboxEtab")) > 0;
        }

        public void loadEleves(SendParams sendparams)
        {
            //-------------Eleves------------------
            bool checkpayboxEtab = checkpayboxEtabExists();
            eleves = new List<EleveSynchro>();
            // A pupil is sent only if it is not flagged OCSWEB_INACTIF, has a non-empty SESSION
            // and has a non-null MOT_PASSE. Every branch below appends this condition.
            string condActif = " (OCSWEB_INACTIF = 0 or OCSWEB_INACTIF is null) and SESSION is not null and session <>'' and mot_passe is not null ";
            string sql = "select i.nom, i.prenom, i.id as id, i.SESSION, i.MOT_PASSE, r.resa_multiple "
                + QUAMERAFunctions.IfThen(checkpayboxEtab, ",e.payboxEtab", "");//Pour le WEB
            string sqlfrom = " from INDIVIDU i " +
                  "  left join division d on i.division = d.id " +
                  "  left join etablissement e on e.id = i.etablissement " +
                  "  left join regime r on r.id = i.regime " +
                  " where 1 = 1 ";
            // A caller-supplied whereClause is appended verbatim. In that case only the activity
            // condition is added, and alreadyConnectedOnly and noSendTempoAndSansRegime are
            // ignored.
            if ((sendparams.whereClause != null) && (sendparams.whereClause != string.Empty))
            {
                sqlfrom += " and " + sendparams.whereClause;
                sqlfrom += " and " + condActif;
            }
            else
            {
                sqlfrom += " and " + condActif;
                if (sendparams.alreadyConnectedOnly == true) sqlfrom += " and last_OCSWEB_connect is not null ";
                if (sendparams.noSendTempoAndSansRegime == true)
                {
                    // Drops pupils without a regime and pupils whose division name starts with
                    // TEMPO in any letter case. Pupils with no division at all are kept.
                    sqlfrom += " and i.regime is not null "//sans regime ou TEMPO
                        + " and ( i.division is null or upper(d.designation) not like " + DMISQLFormat.toSQL("TEMPO%") + ")";
                    QUAMERAConsole.WriteLine("SANS : Eleves TEMPO et sans régime", QUAMERAConsole.LogLevel.Log_Info);
                }
                else
                {
                    QUAMERAConsole.WriteLine("AVEC : Eleves TEMPO et sans régime", QUAMERAConsole.LogLevel.Log_Info);
                }
            }

            // Rows are ordered by name then first name, so eleves and the log follow that order.
            DataTable dtIndividu = this.Select(sql + sqlfrom + " order by i.nom, i.prenom");
            if (dtIndividu.Rows.Count > 0)
            {
                QUAMERAConsole.WriteLine("Chargement des " + dtIndividu.Rows.Count.ToString() + " individus depuis la base de données en cours ...", QUAMERAConsole.LogLevel.Log_Normal);
            }
            int nIndiv = 0;
            // Each pupil is loaded inside its own try. A failure anywhere in its loaders logs the
            // ID, drops that pupil from eleves and skips OCSWEB_LOAD_IND_DATE_SEND for it. Loading
            // then goes on with the next row.
            foreach (DataRow dr in dtIndividu.Rows)
            {
                try
                {
                    nIndiv++;
                    // Logs progress every 200 pupils. For example, 450 rows give messages at 200
                    // and 400.
                    if (nIndiv % 200 == 0)
                    {
                        QUAMERAConsole.WriteLine(nIndiv.ToString() + " individus chargé () sur " + dtIndividu.Rows.Count.ToString() + " ...", QUAMERAConsole.LogLevel.Log_Info);
                    }
                    EleveSynchro eleve = new EleveSynchro();
                    eleve.id = QUAMERADataRow.getInt(dr, "ID");
                    eleve.login_init = QUAMERADataRow.getString(dr, "SESSION");
                    eleve.password_init = QUAMERADataRow.getString(dr, "MOT_PASSE");
                    eleve.nom = QUAMERADataRow.getString(dr, "nom");
                    eleve.prenom = QUAMERADataRow.getString(dr, "prenom");
                    // Read only when payboxEtabExists found the column, because the select list
                    // includes e.payboxEtab only in that case.
                    if (checkpayboxEtab) eleve.payboxEtab = QUAMERADataRow.getInt(dr, "payboxEtab").ToString();//Pour le WEB
                    eleve.resamultiple = QUAMERADataRow.getInt(dr, "resa_multiple").ToString();
                    // The wallets must be loaded before the solde display below, which looks for
                    // the active restaurant wallet in eleve.portemonnaies.
                    if (sendparams.portemonnaies) loadPorteMonnaiesEleve(eleve);
                    if (ConfigSynchro.config.displaySolde && eleve.portemonnaies.Count > 0)
                    {
                        PorteMonnaieSynchro pm = eleve.getPMRestoActif();
                        if (pm != null) QUAMERAConsole.WriteLine(";" + eleve.ToString() + "; solde : " + pm.solde.ToString());
                    }
                    if (sendparams.encaissements) loadEncaissementsEleve(eleve);
                    if (sendparams.passages)
                    {
                        // With allDataOfCategoriesDepuis3mois the window is 90 days. Otherwise
                        // SendParams.NJoursForThisMonthOrSevenDays sets it.
                        if (sendparams.allDataOfCategoriesDepuis3mois) loadPassagesEleve(eleve, 90);
                        else loadPassagesEleve(eleve, sendparams.NJoursForThisMonthOrSevenDays());
                    }
                    // onlyAbsence is the inverse of presences. If only absences are requested,
                    // only prestations without a passage are kept. If presences are requested,
                    // every expected prestation is sent with its status.
                    if ((sendparams.presences) || (sendparams.absences))
                    {
                        if (sendparams.allDataOfCategoriesDepuis3mois)
                        {
                            loadPresenceElevesDepuis(eleve, !sendparams.presences, 90);
                        }
                        else
                        {
                            loadPresencesElevesSemaineCurrent(eleve, !sendparams.presences);
                        }
                    }
                    if (sendparams.reservations) loadReservationsEleve(eleve);
                    if (sendparams.produits)
                    {
                        // Product errors are caught here rather than by the pupil-level catch, so
                        // a pupil whose products fail to load is still added and sent.
                        try
                        {
                            loadProduitsIndividu(eleve);
                        }
                        catch (Exception e)
                        {
                            QUAMERAConsole.WriteLine("Erreur au chargement des produits de l'individu " + e.Message, QUAMERAConsole.LogLevel.Log_Info);
                        }
                    }
                    eleves.Add(eleve);
                    // Runs only after the pupil has been added. A pupil that failed earlier in the
                    // loop is not recorded by the procedure.
                    update_OCSWEB_LOAD_INDIVIDU(eleve.id);
                }
                catch (Exception ex)
                {
                    QUAMERAConsole.WriteLine("Erreur chargement élève : " + dr["ID"].ToString() + " (" + ex.Message + ")");
                }
            }
            // The per-pupil list is logged only for ten pupils or fewer, which keeps large sends
            // from flooding the console.
            if (eleves.Count > 10)
            {
                QUAMERAConsole.WriteLine("Envoi de plus de 10 individus (" + eleves.Count.ToString() + ") -> Liste des individus non affichée", QUAMERAConsole.LogLevel.Log_Normal);
            }
            else
            {
                foreach (EleveSynchro eleve in eleves)
                {
                    QUAMERAConsole.WriteLine("Envoi individu " + eleve.ToString(), QUAMERAConsole.LogLevel.Log_Normal);
                }
            }
        }

        /// <summary>
        /// Calls OCSWEB_LOAD_IND_DATE_SEND for the pupil. Errors are logged and not rethrown, so
        /// loadEleves keeps going.
        /// </summary>
        private void update_OCSWEB_LOAD_INDIVIDU(int individu)
        {
            try
            {
                Exec("Execute procedure OCSWEB_LOAD_IND_DATE_SEND(" + individu + ")");
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur de suppression des enregistrements de la table OCSWEB_LOGIN_CHANGE : " + e.Message);
            }
        }

        /// <summary>
        /// The range runs from nJoursbefore days ago through today, both ends included. For
        /// example, 90 gives 91 days, each checked separately by loadPresenceJour.
        /// </summary>
        private void loadPresenceElevesDepuis(EleveSynchro eleve, bool onlyAbsence, int nJoursbefore)
        {
            DateTime dateFrom = DateTime.Today.AddDays(-1 * nJoursbefore);
            DateTime dateTo = DateTime.Today;
            loadPresenceElevesEntre(eleve, onlyAbsence, dateFrom, dateTo);
        }
        /// <summary>
        /// The range runs from Monday of the current week to the following Sunday. Days after today
        /// have no passage yet, so they come out as not present.
        /// </summary>
        private void loadPresencesElevesSemaineCurrent(EleveSynchro eleve, bool onlyAbsence)
        {
            DateTime startOfWeek = QUAMERADateTime.lundiOfWeek(DateTime.Now);
            DateTime endOfWeek = startOfWeek.AddDays(6);
            loadPresenceElevesEntre(eleve, onlyAbsence, startOfWeek, endOfWeek);

        }

        /// <summary>
        /// Covers the whole current calendar month through loadPresencesElevesOfMois.
        /// </summary>
        private void loadPresencesElevesMoisCurrent(EleveSynchro eleve, bool onlyAbsence)
        {
            loadPresencesElevesOfMois(eleve, onlyAbsence, DateTime.Today.Month, DateTime.Today.Year);
        }

        private void loadPresencesElevesOfMois(EleveSynchro eleve, bool onlyAbsence, int mois, int annee)
        {
            // The range runs from the 1st of the given month to its last day, as given by
            // QUAMERADateTime.lastDayOfMonth. For example, February 2024 runs from the 1st to the
            // 29th.
            DateTime firstday = new DateTime(annee, mois, 1);
            DateTime lastDayInMonth = QUAMERADateTime.lastDayOfMonth(firstday);
            loadPresenceElevesEntre(eleve, onlyAbsence, firstday, lastDayInMonth);
        }

        /// <summary>
        /// withPresences is set even when nothing is found. eleve.presences is assigned only when
        /// at least one entry exists, so an empty result leaves it untouched.
        /// </summary>
        private void loadPresenceElevesEntre(EleveSynchro eleve, bool onlyAbsence, DateTime firstDay, DateTime lastDay)
        {
            eleve.withPresences = "1";
            List<Presence> lp = new List<Presence>();
            // Looping while day is before lastDay plus one day includes lastDay itself. Each
            // iteration runs one prestation query plus one passage query per prestation.
            for (DateTime day = firstDay; day < lastDay.AddDays(1); day = day.AddDays(1))
            {
                loadPresenceJour(eleve.id, day, ref lp, onlyAbsence);
            }
            if (lp.Count > 0)
            {
                eleve.presences = new List<PresenceSynchro>();
                foreach (Presence p in lp)
                {
                    eleve.presences.Add(new PresenceSynchro(p));
                }
            }
        }

        /// <summary>
        /// The service is fixed at 1. The stored procedure r_acces_tableau_indiv returns the
        /// prestations expected for this pupil on that weekday, using the number from
        /// DayOfWeek_Lundi1. Each prestation is then checked for a passage that day.
        /// </summary>
        private void loadPresenceJour(int eleveID, DateTime jour, ref List<Presence> list, bool onlyAbsence)
        {
            int service = 1;
            int dow1 = QUAMERADateTime.DayOfWeek_Lundi1(jour);
            string sql = "select p.id, p.designation "
                + "from r_acces_tableau_indiv(" + service + "," + dow1 + "," + eleveID + ") "
                + " join prestation p on r_acces_tableau_indiv.prestation = p.id ";

            foreach (DataRow dr in _dataConnection.Select(sql).Rows)
            {
                // Takes the earliest accepted passage, meaning either not refused or forced, for
                // this prestation, calendar day and pupil. The code treats a null result as no
                // passage.
                object heurepassage = _dataConnection.SelectValue("select min(heure) from passage p " +
                    " where prestation=" + dr["id"].ToString() + " "
                    + " and cast(jour as date) = " + QUAMERAFirebird.ToSQLJour(jour) + " "
                    + " and individu = " + eleveID + " "
                    + " and (refus=0 or forced=1)");
                // A prestation without a passage is always kept. A prestation with a passage is
                // kept only when full presences are wanted.
                if ((heurepassage == null) || !onlyAbsence)
                {
                    Presence p = new Presence();
                    p.ispresent = heurepassage != null;
                    // The earliest hour is stored only for present entries. Absent entries keep
                    // the default heure_passage.
                    if (heurepassage != null) p.heure_passage = (DateTime)heurepassage;
                    p.jour = jour;
                    p.prestation = dr["designation"].ToString();
                    p.service = service;
                    if (list == null) list = new List<Presence>();
                    list.Add(p);
                }
            }
        }

        /// <summary>
        /// First asks the OGIl_MONTANT_NET_PASSAGE procedure for the passage's net amount. Any
        /// exception, not only a missing procedure, logs once, clears the flag and falls through to
        /// the inline query. The inline query is then used for every later call on this instance.
        /// </summary>
        private decimal getMontantPassageOGIL(int passageID)
        {
            if (procedure_OGIl_MONTANT_NET_PASSAGE_Exists)
            {
                try
                {
                    return _dataConnection.SelectDecimal("select MT from OGIl_MONTANT_NET_PASSAGE(" + passageID + ")");
                }
                catch
                {
                    QUAMERAConsole.WriteLine("La procedure 'OGIl_MONTANT_NET_PASSAGE' n'existe pas. Le calcul sera fait dans le code");
                    procedure_OGIl_MONTANT_NET_PASSAGE_Exists = false;
                }
            }
            if (!procedure_OGIl_MONTANT_NET_PASSAGE_Exists)
            {
                // The union's first branch gives the family-quotient ticket price when the
                // passage's quotient belongs to the current year. The second branch gives the
                // passage's own amount when it has no quotient (null or 0). A passage whose
                // quotient is from another year matches neither branch.
                string _sql = " select cast(qf.montant_ticket as numeric(10,2)) as mt, qf.id "
                + " from passage p  "
                + "  join quotient_familial qf on p.QUOTIENT_FAMILIAL = qf.id"
                + "    and qf.annee = (select anneecourante from parametres_generaux) "
                + " where p.id = " + passageID
                + " UNION "

                + " select p.montant as mt, cast(null as integer) "
                + " from passage p "
                + " where p.id = " + passageID + " and ((p.QUOTIENT_FAMILIAL is null) or (p.QUOTIENT_FAMILIAL = 0))";

                return _dataConnection.SelectDecimal(_sql);
            }
            return 0;
        }

        /// <summary>
        /// Sends accepted passages, meaning not refused or forced, for the last nJoursbefore days.
        /// It reads etablissement.cafeteria_actif, so the establishment must be loaded.
        /// </summary>
        private void loadPassagesEleve(EleveSynchro eleve, int nJoursbefore)
        {
            eleve.withPassages = "1";
            // The amount adds the passage's own amount to the amount of the reservation passage it
            // consumed, with missing values counted as 0. For example, a 0.00 passage that used a
            // 3.50 reservation is sent as 3.50.
            string sql = "select p.id as pid, (cast(p.jour as date) + cast(p.heure as time)) as dateheure, "
                + "  pr.designation prestation, "
                + "  pr.service, "
                + "  COALESCE(p.montant,0) + COALESCE(presa.montant,0) as montant, "
                + "  p.refus, "
                + "  p.forced "
                + " from PASSAGE p "
                + "  join PRESTATION pr on p.prestation = pr.id "
                + "  left join passage presa on p.reservation = presa.id "
                + " where p.individu = " + eleve.id
                + " and p.jour > current_date - " + nJoursbefore 
                + " and (p.refus=0 or p.forced=1) "
                + QUAMERAFunctions.IfThen(etablissement.cafeteria_actif == "1", " and p.service in (1,5) ", " and p.service = 1 ")
                + " order by p.jour, p.heure ";
            DataTable dtp = _dataConnection.Select(sql);
            List<Passage> passages = new List<Passage>();

            foreach (DataRow dr in dtp.Rows)
            {
                Passage passage = new Passage();
                passage.id_ocs = (int)dr["pid"];
                if (!dr.IsNull("dateheure")) passage.dateheure = (DateTime)dr["dateheure"];
                if (!dr.IsNull("prestation")) passage.prestation = dr["prestation"].ToString();
                if (!dr.IsNull("service")) passage.service = (int)dr["service"];
                if (!dr.IsNull("montant")) passage.montant = (decimal)dr["montant"];
                // When QuotientFamilial.useQuotientFamilialAideOGIL is on, the joined amount is
                // replaced by getMontantPassageOGIL. That costs one extra query per passage.
                if (QuotientFamilial.useQuotientFamilialAideOGIL)
                {
                    passage.montant = getMontantPassageOGIL(passage.id_ocs);
                }
                if (!dr.IsNull("refus")) passage.codeAcces = (int)dr["refus"];
                if (!dr.IsNull("forced")) passage.forced = (int)dr["forced"] == 1;
                passages.Add(passage);
            }
            if (passages.Count > 0)
            {
                eleve.passagesSynchro = new List<PassagesSynchro>();
                // All passages go into one PassagesSynchro covering now minus nJoursbefore to now,
                // created with the array {1}. It is added only when at least one passage was
                // found.
                PassagesSynchro p = new PassagesSynchro(DateTime.Now.AddDays(-1 * nJoursbefore), DateTime.Now, new int[1]{1});
                foreach (Passage passage in passages)
                {
                    p.add(passage);
                }

                eleve.passagesSynchro.Add(p);
            }
        }

        /// <summary>
        /// The query returns one row per ventilation, carrying its payment's header columns. The
        /// loop below folds the rows back into payments with their ventilation lists.
        /// </summary>
        private void loadEncaissementsEleve(EleveSynchro eleve)
        {
            eleve.withEncaissements = "1";
            string sql = "select f.id as fid_ocs, f.montant as fmt, f.reference, f.ref_web,  f.DATE_ENCAISSEMENT, f.mode"
                +", f.TYPE_ENREG"//type encaissement ou ventilation
                + ", v.montant as vmt, v.id as vid_ocs"
                + ", pm.service, pm.sous_service, pm.annee, pm.trimestre "
                + " from finances f "
                + " join ventilation v on v.encaissement = f.id "
                + " join porte_monnaie pm on v.porte_monnaie = pm.id "
                + " where "
                + " pm.individu = " + eleve.id;
            // Builds the list of extra wallet services. Products add 2 and the cafeteria adds 5,
            // so with both enabled the list is "2,5", and with neither it is empty.
            string servicesClause = string.Empty;
            if (etablissement.produit_actif == "1") servicesClause += "2";
            if (etablissement.cafeteria_actif == "1") servicesClause += ((servicesClause != string.Empty) ? ",5" : "5");
            string condListe = "";
            // With no extra services, only wallets of the current year and current trimester
            // qualify. Otherwise the current year is required, and within it either a service 1
            // wallet of any trimester or a wallet of a listed service.
            if (servicesClause == string.Empty)
            {
                condListe += " pm.annee = (select pg.ANNEECOURANTE from PARAMETRES_GENERAUX pg) "//Qu'on résto ou pas, on rentre l'annee courante
                    + " and pm.trimestre = (select pg.TRIMESTRECOURANT from PARAMETRES_GENERAUX pg) ";
            }
            else
            {
                condListe += " pm.annee = (select pg.ANNEECOURANTE from PARAMETRES_GENERAUX pg) "//Qu'on résto ou pas, on rentre l'annee courante
                    + "   and (" 
                    + "    (pm.service=1 and pm.annee = (select pg.anneecourante from PARAMETRES_GENERAUX pg))"
                    + "        or (pm.service in (" + servicesClause + "))"
                    + ")";
            }
            // With ventil_resto_active, any payment dated within the last 14 days is also
            // included, whatever its wallet's year or trimester. Its other ventilations then come
            // along in the same result.
            if (ventil_resto_active)
            {
                condListe = "((" + condListe + ") or (f.DATE_ENCAISSEMENT >= " + QUAMERAFirebird.ToSQLJour(DateTime.Now.AddDays(-14)) + "))";
            }
            // Ordering by f.id is required by the grouping below, which starts a new payment only
            // when the id changes between consecutive rows.
            sql += " and " + condListe + " order by f.id";

            DataTable dt = _dataConnection.Select(sql);
            int idOcs = 0;
            Encaissement e = null;
            List<Encaissement> encaissements = new List<Encaissement>();
            foreach (DataRow dr in dt.Rows)
            {
                // Starts a new Encaissement whenever fid_ocs differs from the previous row. For
                // example, rows with fid 7, 7, 9 give two payments, the first holding two
                // ventilations. Starting idOcs at 0 relies on FINANCES ids never being 0.
                if (idOcs != (int)dr["fid_ocs"])
                {
                    idOcs = (int)dr["fid_ocs"];
                    e = new Encaissement();
                    encaissements.Add(e);
                    e.id_ocs = (int)dr["fid_ocs"];
                    e.montant = (decimal)dr["fmt"];
                    e.date_heure = (DateTime)dr["DATE_ENCAISSEMENT"];
                    if (dr["reference"] != DBNull.Value) e.reference_CMD = dr["reference"].ToString();
                    // When ref_web is present it overrides reference, so web payments send back
                    // the web reference.
                    if (dr["ref_web"] != DBNull.Value) e.reference_CMD = dr["ref_web"].ToString();
                    // A payment is flagged as made on the web when its mode equals the id resolved
                    // by getModeCBWEB.
                    e.encaissementWEB = (dr["mode"] != DBNull.Value && (int)dr["mode"] == getModeCBWEB());
                    if (dr["TYPE_ENREG"] != DBNull.Value) e.type_finance = (int)dr["TYPE_ENREG"];
                }
                Encaissement.Ventilation v = new Encaissement.Ventilation();
                v.id_ocs = (int)dr["vid_ocs"];
                v.montant = (decimal)dr["vmt"];
                v.service = QUAMERADataRow.getInt(dr, "service");
                v.sous_service = QUAMERADataRow.getInt(dr, "SOUS_SERVICE");
                v.annee = QUAMERADataRow.getInt(dr, "annee");
                v.trimestre = QUAMERADataRow.getInt(dr, "trimestre");
                v.eleve_id = eleve.id;
                e.ventilations.Add(v);
            }
            if (encaissements.Count > 0)
            {
                eleve.encaissements = new List<EncaissementSynchro>();
                foreach (Encaissement enc in encaissements)
                {
                    eleve.encaissements.Add(new EncaissementSynchro(enc));
                }
            }
        }

        /// <summary>
        /// CalculSolde computes the pupil's balances first, and every wallet built below reads them
        /// from pmIndiv. Restaurant wallets are added first, then the cafeteria and product wallets
        /// when enabled.
        /// </summary>
        private void loadPorteMonnaiesEleve(EleveSynchro eleve)
        {
            MIVENIX.PorteMonnaiesIndiv pmIndiv = new MIVENIX.PorteMonnaiesIndiv(this.getDataConnection());
            pmIndiv.CalculSolde(eleve.id);
            MIVENIX.Tarif t = new MIVENIX.Tarif();
            int prestationID = prestationForRepas;
            // With no configured meal prestation, the pupil's ticket tariff prestations (2) are
            // listed. A single one is used as is. With several, the last one named dejeuner or
            // midi in lowercase wins, and with none of those the id stays 0.
            if (prestationID == 0)
            {
                List<MIVENIX.Prestation> pl = MIVENIX.Prestation.getPrestationListOfRepas_WithTarifIndividuSemaine(this.getDataConnection(), 2/*ticket*/, eleve.id);
                if (pl.Count == 1)
                {
                    prestationID = pl[0].id;
                }
                else if (pl.Count > 1)
                {//on cherche celui de midi si il existe
                    foreach (MIVENIX.Prestation p in pl)
                    {
                        if (p.designation.ToLower() == "dejeuner" || p.designation.ToLower() == "midi")
                        {
                            prestationID = p.id;
                        }
                    }
                }
            }
            // The value is 1 when the pupil's tariff is a forfait and 2 otherwise. It stays 0 when
            // no prestation was found or the tariff failed to load.
            int sous_service_actif = 0;//0 si le resto est désactivé
            if (prestationID != 0)
            {
                try
                {
                    t.LoadFromBase_individu(this.getDataConnection(), TrimestreInfo.trimestreInfo.trimestre, eleve.id, prestationID);
                    if (t.Forfait) sous_service_actif = 1;
                    else sous_service_actif = 2;
                }
                catch
                { }
            }
            PorteMonnaieSynchro pmforfaitOuTicketActif = null;
            //On rempli le résto
            if (ventil_resto_active)
            {
                loadPMCreancesTPrecedents(eleve, sous_service_actif, pmIndiv);
                if (sous_service_actif == 2
                    || ((MIVENIX.PorteMonnaieResto)pmIndiv.PMTicket).getCreance() < 0
                    || ((MIVENIX.PorteMonnaieResto)pmIndiv.PMTicket).getSolde() != 0)
                {//Ticket ou créances
                    PorteMonnaieSynchro pm = new PorteMonnaieSynchro();
                    pm.id = pmIndiv.PMTicket.IDPorteMonnaie;
                    pm.service = 1;
                    pm.sous_service = 2;
                    if (sous_service_actif == 2)
                    {
                        pm.sous_service_actif = 2;
                        pm.boursesResteDeductibles = pmIndiv.ExcedentBoursePayable;
                        pmforfaitOuTicketActif = pm;
                    }
                    pm.solde = ((MIVENIX.PorteMonnaieResto)pmIndiv.PMTicket).getSolde();
                    pm.solde_anterieur = pmIndiv.PMTicket.Solde_Anterieur;
                    pm.trimestre = ((MIVENIX.PorteMonnaieResto)pmIndiv.PMTicket).trimestre;
                    pm.annee = pmIndiv.PMTicket.Annee;
                    eleve.portemonnaies.Add(pm);
                }
                if (sous_service_actif == 1
                    || ((MIVENIX.PorteMonnaieResto)pmIndiv.PMForfait).getCreance() < 0
                    || ((MIVENIX.PorteMonnaieResto)pmIndiv.PMForfait).getSolde() != 0)
                {//Forfait ou créances
                    PorteMonnaieSynchro pm = new PorteMonnaieSynchro();
                    pm.id = pmIndiv.PMForfait.IDPorteMonnaie;
                    pm.service = 1;
                    pm.sous_service = 1;
                    if (sous_service_actif == 1)
                    {
                        pm.sous_service_actif = 1;
                        pm.boursesResteDeductibles = pmIndiv.ExcedentBoursePayable;
                        pmforfaitOuTicketActif = pm;
                    }
                    pm.solde = ((MIVENIX.PorteMonnaieResto)pmIndiv.PMForfait).getSolde();
                    pm.solde_anterieur = pmIndiv.PMForfait.Solde_Anterieur;
                    pm.montantBrut = pmIndiv.PMForfait.montant;
                    // The net amount subtracts the order discount from the forfait amount. With
                    // the family quotient in use and a positive QFIndiv, aids are subtracted too,
                    // for example 120 - 10 - 30 = 80. For the active forfait, the complement below
                    // later overwrites montant with the gross PMForfait.montant.
                    pm.montant = pmIndiv.PMForfait.montant - pmIndiv.PMForfait.RemiseOrdre;
                    if (MIVENIX.QuotientFamilial.useQuotientFamilial
                        && pmIndiv.quotientFamilial != null
                        && pmIndiv.quotientFamilial.QFIndiv > 0)
                    {
                        pm.montant = pmIndiv.PMForfait.montant
                      - pmIndiv.PMForfait.RemiseOrdre
                      - ((MIVENIX.PorteMonnaieResto)pmIndiv.PMForfait).AidesCalcul;
                    }
                    pm.annee = pmIndiv.PMForfait.Annee;
                    eleve.portemonnaies.Add(pm);
                }
            }//Fin résto
            else//Sinon : le portemonnaie actif :
            {
                // Without the split layout, one combined restaurant wallet with sous_service 0 is
                // always sent and always treated as active. When no tariff was loaded, t keeps its
                // defaults, which decide sous_service_actif.
                PorteMonnaieSynchro p = new PorteMonnaieSynchro();
                pmforfaitOuTicketActif = p;
                p.service = 1;
                p.sous_service = 0;
                if (t.Forfait) p.sous_service_actif = 1;
                else p.sous_service_actif = 2;
                p.solde = pmIndiv.getSoldeResto();
                p.solde_anterieur = pmIndiv.getSoldeAnterieurResto();
                p.boursesResteDeductibles = pmIndiv.ExcedentBoursePayable;
                eleve.portemonnaies.Add(p);
            }

            //---------Complement du PM Resto Actif
            if (pmforfaitOuTicketActif != null)
            {
                // Fills in the amount and prepayment data for the active wallet. PrepaiementRegime
                // is set from the tariff before IsPrepaiement is called. Any exception here is
                // swallowed, so the wallet may be sent with part of these fields filled.
                try
                {
                    if (pmforfaitOuTicketActif.sous_service_actif == 1)
                    {
                        pmforfaitOuTicketActif.montant = pmIndiv.PMForfait.montant;
                        pmIndiv.PMForfait.PrepaiementRegime = t.Prepaiement;
                        pmforfaitOuTicketActif.prepaiement = QUAMERAConvert.boolToInt(pmIndiv.PMForfait.IsPrepaiement());
                        // The end-of-rights date is formatted as yyyy-MM-dd, for example
                        // 2024-03-31.
                        pmforfaitOuTicketActif.findroits = pmIndiv.PMForfait.GetFinDroits(MIVENIX.TrimestreInfo.trimestreInfo).ToString("yyyy-MM-dd");
                    }
                    else if (pmforfaitOuTicketActif.sous_service_actif == 2)
                    {
                        // Ticket price: the family-quotient meal price when quotients are in use
                        // and the pupil has a positive QFIndiv, otherwise the tariff amount.
                        if (MIVENIX.QuotientFamilial.useQuotientFamilial
                            && pmIndiv.quotientFamilial != null
                            && pmIndiv.quotientFamilial.QFIndiv > 0)
                        {
                            pmforfaitOuTicketActif.montant = pmIndiv.quotientFamilial.montantRepasTicket;
                        }
                        else
                        {
                            pmforfaitOuTicketActif.montant = t.Montant;
                        }
                        pmIndiv.PMTicket.PrepaiementRegime = t.Prepaiement;
                        pmforfaitOuTicketActif.prepaiement = QUAMERAConvert.boolToInt(pmIndiv.PMTicket.IsPrepaiement());
                    }
                    if (t != null) pmforfaitOuTicketActif.debitResa = QUAMERAConvert.boolToInt(t.debitResa);
                }
                catch
                { }
            }


            //------Impression du porte monnaie CAFET
            if (etablissement.cafeteria_actif == "1" && MIVENIX.Tarif.hasTarifCafet(getDataConnection(), eleve.id))
            {
                pmIndiv.loadPorteMonnaieCafet();
                PorteMonnaieSynchro p = new PorteMonnaieSynchro();
                p.service = pmIndiv.PMCafet.Service;
                p.solde = pmIndiv.PMCafet.getSolde();
                p.prepaiement = QUAMERAConvert.boolToInt(pmIndiv.PMCafet.IsPrepaiement());
                eleve.portemonnaies.Add(p);
            }
            //------Impression du porte monnaie PRODUIT
            if (etablissement.produit_actif == "1")
            {
                pmIndiv.loadPorteMonnaieFrais();
                PorteMonnaieSynchro p = new PorteMonnaieSynchro();
                p.service = pmIndiv.PMFrais.Service;
                p.solde = pmIndiv.PMFrais.getSolde();
                eleve.portemonnaies.Add(p);
            }
        }

        private void loadTarifsRestoEleve(EleveSynchro eleve)
        {
            MIVENIX.Tarif.getTarifsRestoIndividu(getDataConnection(), eleve.id, TrimestreInfo.trimestreInfo.trimestre);
        }

        /// <summary>
        /// Sends products from GET_FRAIS_INDIV dated after PARAMETRES_GENERAUX.debutt1, plus older
        /// ones still carrying a non-zero solde, oldest first. eleve.produits is created only when
        /// at least one row exists.
        /// </summary>
        private void loadProduitsIndividu(EleveSynchro eleve)
        {
            string sql = "select * from GET_FRAIS_INDIV(" + eleve.id + ") "
                + "where (datefrais > (select debutt1 from PARAMETRES_GENERAUX)"
                + " or (solde <> 0)) "
                + " order by dateFrais ";
            DataTable dtp = _dataConnection.Select(sql);
            if (dtp.Rows.Count > 0)
            {
                eleve.produits = new List<ProduitsIndividuSynchro>();
                foreach (DataRow dr in dtp.Rows)
                {
                    ProduitsIndividu p = new ProduitsIndividu();
                    p.designation = QUAMERADataRow.getString(dr, "fraisdes");
                    p.dateCreate = QUAMERADataRow.getDateTime(dr, "dateFrais");
                    p.montant = QUAMERADataRow.getDecimal(dr, "montant");
                    p.paye = QUAMERADataRow.getDecimal(dr, "paye");
                    p.pmfid = QUAMERADataRow.getInt(dr, "pmfid");
                    p.flid = QUAMERADataRow.getInt(dr, "flid");
                    eleve.produits.Add(new ProduitsIndividuSynchro(p));
                }
            }
        }

        /// <summary>
        /// Adds closed restaurant wallets from earlier trimesters whose closing balance is a debt.
        /// Sub-service 10 is always searched. 2 and 1 are added when the current ticket or forfait
        /// balance is negative; for example, ticket -5 and forfait 0 give "10,2".
        /// </summary>
        private void loadPMCreancesTPrecedents(EleveSynchro eleve, int sous_service_actif, MIVENIX.PorteMonnaiesIndiv pmIndiv)
        {
            string ss_service = "10";//Les COMM1 et  COMM2 aussi si leur solde est négatif
            if (((MIVENIX.PorteMonnaieResto)pmIndiv.PMTicket).getSolde() < 0) ss_service += ",2";
            if (((MIVENIX.PorteMonnaieResto)pmIndiv.PMForfait).getSolde() < 0) ss_service += ",1";
            ss_service = " and pm.sous_service in (" + ss_service + ") ";
            // The self-join keeps an old wallet only when the pupil's current-trimester wallet of
            // the same service and sub-service has a negative SOLDE_ANTERIEUR, meaning a debt was
            // carried forward. The current trimester itself is excluded.
            string sql = " select pm.id, pm.trimestre, pm.annee, pm.SOLDE_ANTERIEUR, pm.SOLDECLOTURER, pm.SOUS_SERVICE "
                + "from PORTE_MONNAIE pm "
                + " join PORTE_MONNAIE pmcourant on pm.INDIVIDU = pmcourant.individu "
                + " and pmcourant.ANNEE = (select anneecourante from PARAMETRES_GENERAUX) "
                + " and pmcourant.TRIMESTRE = (select trimestrecourant from PARAMETRES_GENERAUX) "
                + " and pmcourant.SERVICE = pm.SERVICE "
                + " and pmcourant.SOUS_SERVICE = pm.SOUS_SERVICE "
                + " and pmcourant.SOLDE_ANTERIEUR < 0 "
                + " where " + " pm.SERVICE = 1 " + ss_service + " and pm.individu = " + eleve.id
                + " and not (pm.ANNEE = (select anneecourante from PARAMETRES_GENERAUX) "
                + " and pm.TRIMESTRE = (select trimestrecourant from PARAMETRES_GENERAUX)) "
                + " order by pm.sous_service, pm.annee desc, pm.trimestre desc ";

            DataTable dt = _dataConnection.Select(sql);
            int lastservice = 0;
            bool dejaCreance = false;
            // Rows arrive grouped by sub-service, newest first. Within each group, wallets with a
            // negative closing balance are added until the first non-negative one. After that,
            // dejaCreance skips all older wallets of that group. For example, T3 -4, T2 0, T1 -6
            // adds only T3.
            foreach (DataRow dr in dt.Rows)
            {
                if (lastservice == 0 || lastservice != QUAMERADataRow.getInt(dr,"sous_service"))
                {
                    dejaCreance = false;
                    if (QUAMERADataRow.getDecimal(dr,"SOLDECLOTURER") < 0)
                    {
                        PorteMonnaieSynchro pm = new PorteMonnaieSynchro();
                        pm.service = 1;
                        pm.id = QUAMERADataRow.getInt(dr,"id");
                        pm.sous_service = QUAMERADataRow.getInt(dr,"sous_service");
                        pm.solde = QUAMERADataRow.getDecimal(dr,"SOLDECLOTURER");
                        pm.solde_anterieur = QUAMERADataRow.getDecimal(dr,"SOLDE_ANTERIEUR");
                        pm.trimestre = QUAMERADataRow.getInt(dr,"trimestre");
                        pm.annee = QUAMERADataRow.getInt(dr,"annee");
                        // Even with a negative closing balance, the wallet is added only when its
                        // own getCreance result is negative.
                        if (pm.getCreance() < 0)
                            eleve.portemonnaies.Add(pm);
                    }
                    else
                    {
                        dejaCreance = true;
                    }
                }
                else
                {
                    if ((!dejaCreance) && QUAMERADataRow.getDecimal(dr,"SOLDECLOTURER") < 0)
                    {
                        PorteMonnaieSynchro pm = new PorteMonnaieSynchro();
                        pm.service = 1;
                        pm.id = QUAMERADataRow.getInt(dr,"id");
                        pm.sous_service = QUAMERADataRow.getInt(dr,"sous_service");
                        pm.solde = QUAMERADataRow.getDecimal(dr,"SOLDECLOTURER");
                        pm.solde_anterieur = QUAMERADataRow.getDecimal(dr,"SOLDE_ANTERIEUR");
                        pm.trimestre = QUAMERADataRow.getInt(dr,"trimestre");
                        pm.annee = QUAMERADataRow.getInt(dr,"annee");
                        if (pm.getCreance() < 0)
                            eleve.portemonnaies.Add(pm);
                    }
                    else
                    {
                        dejaCreance = true;
                    }
                }
                lastservice = QUAMERADataRow.getInt(dr,"sous_service");
            }
        }

        /// <summary>
        /// Unlike the other loaders, this one always assigns a new list, so pupils with no pending
        /// reservation send an empty one. Only service 4 passages with a meal date today or later
        /// are selected.
        /// </summary>
        private void loadReservationsEleve(EleveSynchro eleve)
        {
            eleve.withResa = "1";
            string sql = "select p.id as pid, " 
                + " rweb.jourHeureOfResa, "
                + " rweb.id as idweb, "
                + " (cast(p.jour as date) + cast(p.heure as time)) as dateheure, "
                + " p.DATE_REPAS_RESA, "
                + " pr.designation prestation, "
                + " p.montant, "
                + " p.individu, "
                + " p.forced "
                + ", p.REFUS "
                + " from PASSAGE p "
                + "  join PRESTATION pr on p.prestation = pr.id "
                + "	left join RESA_WEB rweb on rweb.id_ocs = p.id "
                + " where p.individu = " + eleve.id + " "
                + " and DATE_REPAS_RESA is not null "
                + " and DATE_REPAS_RESA >= current_date " //Inutile de renvoyer les réservations qui ont expirées
                + " and (refus=0 or forced=1 or rweb.id is not null) " //On envoi pas les resas refusées sauf celles de la table resa_web
                + " and p.service = 4 "
                + " and p.id not in (select reservation from PASSAGE where reservation is not null)" //Reservation validée
                + " order by DATE_REPAS_RESA ";
            DataTable dtp = _dataConnection.Select(sql);

            eleve.reservations = new List<ReservationSynchro>();
            foreach (DataRow dr in dtp.Rows)
            {
                ReservationWEB r = new ReservationWEB();
                r.idPassage = (int)dr["pid"];
                if (dr["idweb"] != DBNull.Value)//Si c'est une réservation WEB
                {
                    r.id = (int)dr["idweb"];
                    r.isResaWEB = true;
                }
                else
                {
                    r.isResaWEB = false;
                }
                // Web reservations use the RESA_WEB booking time. Other reservations use the
                // passage date plus time.
                if (dr["jourHeureOfResa"] != DBNull.Value) r.date_heure = (DateTime)dr["jourHeureOfResa"];
                else r.date_heure = (DateTime)dr["dateheure"];
                r.eleve_id = (int)dr["individu"];
                r.dateHeure_repasResa = (DateTime)dr["DATE_REPAS_RESA"];
                r.prestation = dr["prestation"].ToString();
                r.montant = (decimal)dr["montant"];
                // The OGIL recalculation is skipped for zero amounts, so free reservations stay at
                // 0 without an extra query.
                if (r.montant != 0
                    && QuotientFamilial.useQuotientFamilialAideOGIL)
                {
                    r.montant = getMontantPassageOGIL((int)r.idPassage);
                }
                r.codeAcces = (int)dr["refus"];
                // The reservation is marked as recorded when it was accepted (code 0) or forced.
                r.enregisterOCS = r.codeAcces == 0 || (int)dr["forced"] == 1;
                eleve.reservations.Add(new ReservationSynchro(r));
            }
        }

        /// <summary>
        /// Converts the web reservation into MIVENIX.ResaInfos and resolves the prestation name to
        /// an id, ignoring case. If that lookup gives 0, saveReservation falls back to the midi
        /// prestation.
        /// </summary>
        internal void saveReservationWEB(ReservationSynchro r)
        {
            ReservationWEB rw = new ReservationWEB(r);
            MIVENIX.ResaInfos resa = rw.toResaInfos();
            if (rw.prestation != "")
            {
                resa.prestation = this.SelectInt("select id from PRESTATION where upper(designation) = upper(" + DMISQLFormat.toSQL(rw.prestation) + ")");
            }
            // A true result means a passage was created, and resa.enregistrer then tells which
            // message to log. A false result logs the full ResaInfos detail.
            if (saveReservation(resa))
            {
                string info = " Individu_id : " + resa.individu.ToString() + " - Jour réservé " + resa.jourReserved.ToString("dddd dd MMMM") + " - PrestaID : " + resa.prestation.ToString();
                if (resa.enregistrer)
                {
                    QUAMERAConsole.WriteLine("Réservation sauvegardée : " + info);
                }
                else
                {
                    QUAMERAConsole.WriteLine("Réservation non sauvegardée, Cause : " + resa.codeRetour.ToString() + " : " + info);
                }
            }
            else
            {
                QUAMERAConsole.WriteLine(resa.ToStringDetail());
            }
        }

        /// <summary>
        /// Resolves the reader named &lt;RESA_WEB&gt; once per instance and creates it with service
        /// 4 when it is missing. Reservations saved without a reader are attached to it.
        /// </summary>
        private int lecteurResaWEB
        {
            get
            {
                if (_lecteurResaWEB == 0)
                {
                    //On recheche le lecteur service 4
                    _lecteurResaWEB = this.SelectInt("select id from LECTEUR where designation = '<RESA_WEB>' ");
                }
                if (_lecteurResaWEB == 0)
                {
                    //inexistant, on le crée
                    try
                    {
                        // If the LECTEUR generator insert fails, the id becomes max(id) + 1. The
                        // generator is then moved to that id so the next gen_id(lecteur,1) returns
                        // newid + 1 instead of colliding; a failure there is ignored.
                        this.Exec("insert into LECTEUR (id,designation,service,repas) values (gen_id(lecteur,1),'<RESA_WEB>',4,2)");
                    }
                    catch
                    {
                        int newid = this.SelectInt("select max(id) from lecteur") + 1;
                        this.Exec("insert into LECTEUR (id,designation,service,repas) values (" + newid.ToString() + ",'<RESA_WEB>',4,2)");
                        try
                        {
                            this.Exec("SET GENERATOR LECTEUR TO " + newid.ToString());
                        }
                        catch { }
                    }
                    // The id is read back by designation, because neither insert path returns it.
                    _lecteurResaWEB = this.SelectInt("select id from LECTEUR where designation = '<RESA_WEB>' ");
                }
                return _lecteurResaWEB;
            }
        }

        /// <summary>
        /// Fills the default reader and prestation, then proceeds only for codeRetour enregistrer
        /// or forcer; any other code returns false with no write. CheckAcces.checkResa runs before
        /// CreatePassage. A failure on the RESA_WEB row is only logged, so the result stays true.
        /// </summary>
        public bool saveReservation(MIVENIX.ResaInfos resaInfos)
        {
            if (resaInfos.lecteur == 0) resaInfos.lecteur = this.lecteurResaWEB;
            bool ret = false;
            if (resaInfos.prestation == 0) resaInfos.prestation = MIVENIX.Prestation.getPrestationOfRepasMidi(getDataConnection(), false);
            if (resaInfos.codeRetour == MIVENIX.codeAcces.enregistrer || resaInfos.codeRetour == MIVENIX.codeAcces.forcer)
            {
                MIVENIX.CheckAcces ca = new MIVENIX.CheckAcces(getDataConnection());
                ca.checkResa(resaInfos);
                ret = ca.CreatePassage();
                if (ret)
                {
                    try
                    {
                        ca.createPassageResaWeb();
                    }
                    catch (Exception e)
                    {
                        QUAMERAConsole.WriteLine("Erreur createPassageResaWeb (Table RESA_WEB) " + e.Message);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes the reservation passage only when its passage column is null. The log line is
        /// written even when no row matched.
        /// </summary>
        internal void deleteReservation(long idpassage)
        {
            if (idpassage > 0)
            {
                this.Exec("delete from passage where id= " + idpassage.ToString() + " and passage is null");
                QUAMERAConsole.WriteLine("Réservation supprimée ID passage = " + idpassage.ToString());
            }
        }

        /// <summary>
        /// Saves one web payment. Conversion errors are logged and the method returns. A payment
        /// whose web id is already present in FINANCES.REF_WEB is skipped before any transaction
        /// starts. The FINANCES row and all its ventilations are written in one transaction that is
        /// committed at the end or rolled back on error.
        /// </summary>
        internal void saveEncaissement(EncaissementSynchro eWEB)
        {
            Encaissement e = null;
            long finances_id = 0;
            int eleveID = 0;
            string eleve_nom_prenom = "";
            int eleve_badge = 0;
            int compensation = 0;
            int organisme = 0;
            string payeur = "";
            try
            {
                e = new Encaissement(eWEB);
            }
            catch (Exception exc)
            {
                QUAMERAConsole.WriteLine("Format encaissement incorrect. id = " + eWEB.id.ToString() + " (" + exc.Message + ")");
            }
            if (e == null) return;
            try
            {
                if (checkEncaissementAlreadyExists(e.id)) return;
                this._dataConnection.StartTransaction();
                // The FINANCES id is taken from the generator up front, so each ventilation row
                // can reference it.
                finances_id = this.SelectInt64("select gen_id(FINANCES,1) as id from rdb$database");
                string sqlEleve = "select i.id as ideleve, (i.nom||' '|| coalesce(i.prenom,' ')) as nom_prenom, "
                + " i.badge, "
                + " r.TIRE_BENEFICIAIRE, "
                + " r.ORGANISME, "
                + " r.COMPENSATION "
                + " from INDIVIDU i "
                + " left join RESPONSABLE r on r.id = i.responsable "
                + " where i.id = " + DMISQLFormat.toSQL(e.eleve_id);
                DataTable dt = this.Select(sqlEleve);
                // The payer name is cut to 30 characters. When it is empty, the responsible
                // person's TIRE_BENEFICIAIRE is used instead, also cut to 30.
                if (e.payeur_name != null) payeur = QUAMERAString.SubString(e.payeur_name, 0, 30);
                if (dt.Rows.Count > 0)
                {
                    eleveID = (int)dt.Rows[0]["ideleve"];
                    eleve_nom_prenom = dt.Rows[0]["nom_prenom"].ToString();
                    if (dt.Rows[0]["badge"] != DBNull.Value) eleve_badge = (int)dt.Rows[0]["badge"];
                    if (dt.Rows[0]["ORGANISME"] != DBNull.Value) organisme = (int)dt.Rows[0]["ORGANISME"];
                    if (dt.Rows[0]["COMPENSATION"] != DBNull.Value) compensation = (int)dt.Rows[0]["COMPENSATION"];
                    if (payeur == null || payeur == string.Empty)
                    {
                        if (!dt.Rows[0].IsNull("TIRE_BENEFICIAIRE"))
                            payeur = QUAMERAString.SubString(dt.Rows[0]["TIRE_BENEFICIAIRE"].ToString(), 0, 30);
                    }
                }
                string ref_web_s = QUAMERAString.SubString(e.reference_CMD, 0, 30);
                int ref_web_i = 0;
                // A numeric reference also goes into the integer REF_WEB column, and a non-numeric
                // one leaves 0, which NullIfZero writes as NULL. For example, "12345" is stored as
                // 12345, while "CMD-1" is kept only in the text reference.
                if (e.reference_CMD != "")
                {
                    try
                    {
                        ref_web_i = int.Parse(e.reference_CMD);
                    }
                    catch { }
                }
                sqlEleve = "insert into FINANCES (id, individu, nom_prenom, badge, montant, reference, REF_WEB,"
                    + " DATE_ENCAISSEMENT, TYPE_ENREG, MODE"
                    + ", ORGANISME, COMPENSATION"
                    + ", TIRE)"
                    + " values (" + finances_id + ","
                    + QUAMERAFirebird.NullIfZero(eleveID) + ","
                    + QUAMERAFirebird.ToSQLString(eleve_nom_prenom) + ","
                    + QUAMERAFirebird.NullIfZero(eleve_badge) + ","
                    + QUAMERAFirebird.ToSqlDecimal(e.montant) + ","
                    + QUAMERAFirebird.ToSQLString(ref_web_s) + ","
                    + QUAMERAFirebird.NullIfZero(ref_web_i) + ","
                    + QUAMERAFirebird.ToSQLJourHeure(e.date_heure) + ","
                    + ENCAISSEMENT_TYPE_ENCAISSEMENT + ","
                    + QUAMERAFirebird.NullIfZero(getModeCBWEB()) + ","
                     + QUAMERAFirebird.NullIfZero(organisme) + ","
                    + QUAMERAFirebird.NullIfZero(compensation) + ","
                    + QUAMERAFirebird.ToSQLString(payeur) + ")";
                this.Exec(sqlEleve);
                // Called inside the transaction, and called again after it. Errors inside
                // setlastIndivConnection are logged, not thrown, so it does not trigger the
                // rollback.
                setlastIndivConnection(eleveID);
                foreach (Encaissement.Ventilation v in e.ventilations)
                {
                    int porte_monnaie = 0;
                    // Ventilations default to the cached current year and trimester. A positive
                    // year or trimester on the ventilation overrides them.
                    int trimestreV = trimestre;
                    int anneeV = annee;
                    if (v.annee > 0) anneeV = v.annee;
                    if (v.trimestre > 0) trimestreV = v.trimestre;
                    // Non-restaurant services use the year wallet with sub-service 0 and trimester
                    // 0. A restaurant ventilation with a sub-service uses that wallet. Without a
                    // sub-service, the code chooses ticket or forfait from the pupil's tariffs.
                    if (v.service != 1)
                    {
                        porte_monnaie = MIVENIX.PorteMonnaieDB.getPorteMonnaieID(_dataConnection, v.eleve_id, v.service, 0, 0, anneeV);
                    }
                    else if (v.sous_service != 0)
                    {
                        porte_monnaie = MIVENIX.PorteMonnaieDB.getPorteMonnaieID(_dataConnection, v.eleve_id, v.service, v.sous_service, trimestreV, anneeV);
                    }
                    else
                    {
                        bool hasTarifTicket = MIVENIX.Tarif.hasTarifTicket(_dataConnection, v.eleve_id);
                        // With both tariffs, the ticket wallet is paid when its closing balance is
                        // non-zero, otherwise the forfait wallet. v.sous_service is updated so the
                        // accounting account below matches the chosen wallet.
                        if (MIVENIX.Tarif.hasTarifForfait(_dataConnection, v.eleve_id) && hasTarifTicket)
                        {
                            int pmTicketID = MIVENIX.PorteMonnaieDB.getPorteMonnaieID(_dataConnection, v.eleve_id, v.service, 2, trimestreV, anneeV);
                            if (getDataConnection().SelectFloat("select SOLDECLOTURER from PORTE_MONNAIE where id=" + pmTicketID) != 0)
                            {
                                //le solde est différent de 0, on paye le ticket
                                porte_monnaie = pmTicketID;
                                v.sous_service = 2;
                            }
                            else
                            {
                                porte_monnaie = MIVENIX.PorteMonnaieDB.getPorteMonnaieID(_dataConnection, v.eleve_id, v.service, 1, trimestreV, anneeV);
                                v.sous_service = 1;
                            }
                        }
                        else if (hasTarifTicket)
                        {
                            porte_monnaie = MIVENIX.PorteMonnaieDB.getPorteMonnaieID(_dataConnection, v.eleve_id, v.service, 2, trimestreV, anneeV);
                            v.sous_service = 2;
                        }
                        else
                        {
                            porte_monnaie = MIVENIX.PorteMonnaieDB.getPorteMonnaieID(_dataConnection, v.eleve_id, v.service, 1, trimestreV, anneeV);
                            v.sous_service = 1;
                        }
                    }
                    // Product payments (service 2) are spread over unpaid products by
                    // saveEncaissementOnFrais. Every other service gets a single VENTILATION row
                    // on the chosen wallet.
                    if (v.service == 2)//Produit
                    {
                        saveEncaissementOnFrais(v.eleve_id, porte_monnaie, v.montant, finances_id);
                    }
                    else
                    {
                        int compte = encaissementModule.getCompte(v.eleve_id, v.service, v.sous_service);
                        sqlEleve = "insert into VENTILATION (id,ENCAISSEMENT,PORTE_MONNAIE,MONTANT,VENTIL_ON,compte) "
                          + " values (gen_id(VENTILATION,1) "
                          + "," + finances_id //Encaissement
                          + "," + porte_monnaie
                          + "," + QUAMERAFirebird.ToSqlDecimal(v.montant)
                          + "," + VENTIL_ON_PAYED
                          + "," + QUAMERAFirebird.NullIfZero(compte) + ")";
                        this.Exec(sqlEleve);
                    }
                    QUAMERAConsole.WriteLine(QUAMERAFunctions.IfThen(e.ventilations.Count == 1, "Encaissement sauvegardé, Ref. web : ", "Ventilation sauvegardée , Ref. encaissement web : ")
                        + ref_web_s + " - id piece : " + finances_id.ToString() + " - Eleve : " + eleve_nom_prenom
                        + " - " + v.ToStringDisplay(), QUAMERAConsole.LogLevel.Log_Important);
                }
                this._dataConnection.Commit();
            }
            catch (Exception e2)
            {
                // After the rollback, the error is logged with the payment as JSON and rethrown as
                // a new Exception. The caller therefore sees the failure, and the final
                // setlastIndivConnection does not run.
                this._dataConnection.Rollback();
                QUAMERAConsole.WriteLine("- Erreur de sauvegarde encaissement pour : " + eleve_nom_prenom + " : " + DMIJSon.toJSon(e));
                QUAMERAConsole.WriteLine("    Cause : " + e2.Message);
                throw new Exception("Erreur de sauvegarde de l'encaissement pour : " + eleve_nom_prenom + " : " + DMIJSon.toJSon(e) + " - " + e2.Message);
            }
            setlastIndivConnection(e.eleve_id);
        }

        /// <summary>
        /// Spreads a product payment over the pupil's unpaid products, oldest first, writing one
        /// VENTILATION row per product reached. Any remainder goes to a PM_FRAIS_DETAIL row with no
        /// product link. For example, 80 against dues of 30 and 40 gives 30, 40 and 10 unassigned.
        /// </summary>
        private void saveEncaissementOnFrais(int individu, int pmID, decimal montant, long encid)
        {
            DataTable dt = Select("SELECT * from GET_FRAIS_INDIV(" + individu + ") "
                        + "where (montant - paye) > 0 or paye is null "
                        + "order by datefrais");
            decimal total_fr_ = montant;
            decimal f_montant = 0;
            foreach (DataRow dr in dt.Rows)
            {
                if (total_fr_ <= 0) break;
                f_montant = 0;
                // The amount due is montant minus paye, with a null paye counted as 0. The query
                // keeps rows whose due is positive or whose paye is null.
                if (!dr.IsNull("montant"))
                    f_montant = (decimal)dr["montant"];
                if (!dr.IsNull("paye"))
                    f_montant -= (decimal)dr["paye"];
                // The allocation is capped at what remains of the payment. For example, 50 against
                // dues of 30 and 40 gives 30 then 20, and the loop stops at the next row.
                if (total_fr_ < f_montant) f_montant = total_fr_;
                total_fr_ -= f_montant;
                long pm_fraisLien_ID = 0;
                // A product with no wallet detail link gets a new PM_FRAIS_DETAIL row first, so
                // the ventilation can reference it.
                if (dr.IsNull("pmfid"))
                {
                    pm_fraisLien_ID = this.getID("PM_FRAIS_DETAIL");
                    this.Exec("insert into PM_FRAIS_DETAIL(id,porte_monnaie,frais_lien,paye,actif,aides) values "
                        + "(" + pm_fraisLien_ID + "," + pmID + "," + dr["flid"].ToString() + ",0,1,0)");
                }
                else pm_fraisLien_ID = Convert.ToInt64((int)dr["pmfid"]);
                // The accounting account is chosen per product through its fraisid. The leftover
                // below uses fraisid 0.
                int compte = encaissementModule.getCompte(individu, 2, 0, 0, 0, (int)dr["fraisid"]);
                string cmd = "insert into VENTILATION (id,ENCAISSEMENT,PORTE_MONNAIE,MONTANT,VENTIL_ON,compte,PM_FRAIS_DETAIL ) "
                    + "values (gen_id(VENTILATION,1) "
                    + "," + encid
                    + "," + pmID
                    + "," + QUAMERAFirebird.ToSqlDecimal(f_montant)
                    + "," + VENTIL_ON_PAYED
                    + "," + QUAMERAFirebird.NullIfZero(compte)
                    + "," + pm_fraisLien_ID + ")";
                this.Exec(cmd);
                QUAMERAConsole.WriteLine("Ventilation produit : " + dr["fraisdes"].ToString() + " : "
                    + QUAMERAFirebird.ToSqlDecimal(f_montant) + " €", QUAMERAConsole.LogLevel.Log_Important);
            }
            if (total_fr_ > 0)
            {
                f_montant = total_fr_;
                total_fr_ -= f_montant;
                // An existing unassigned detail row for this wallet is reused, and a new one is
                // created only when none exists.
                long pmFraisDetailID = this.SelectInt64("select id from PM_FRAIS_DETAIL where FRAIS_LIEN is null"
                    + " and PORTE_MONNAIE = " + pmID);
                if (pmFraisDetailID == 0)
                {
                    pmFraisDetailID = this.getID("PM_FRAIS_DETAIL");
                    this.Exec("insert into PM_FRAIS_DETAIL (id,porte_monnaie,frais_lien,paye,actif,aides) values "
                        + "(" + pmFraisDetailID + "," + pmID + ",NULL,0,1,0)");
                }
                int compte = encaissementModule.getCompte(individu, 2, 0, 0, 0, 0);
                string cmd = "insert into VENTILATION (id,ENCAISSEMENT,PORTE_MONNAIE,MONTANT,VENTIL_ON,compte,PM_FRAIS_DETAIL ) "
                    + "values (gen_id(VENTILATION,1) "
                    + "," + encid
                    + "," + pmID
                    + "," + QUAMERAFirebird.ToSqlDecimal(f_montant)
                    + "," + VENTIL_ON_PAYED
                    + "," + QUAMERAFirebird.NullIfZero(compte)
                    + "," + pmFraisDetailID + ")";
                this.Exec(cmd);
                QUAMERAConsole.WriteLine("Ventilation produit non affecté : " + QUAMERAFirebird.ToSqlDecimal(f_montant) + " €",
                    QUAMERAConsole.LogLevel.Log_Important);
            }

        }

        /// <summary>
        /// Web id 0 is never treated as a duplicate and no query runs. Otherwise any FINANCES row
        /// with that ref_web counts. Query errors are logged and rethrown into saveEncaissement's
        /// catch block.
        /// </summary>
        private bool checkEncaissementAlreadyExists(int id_web)
        {
            try
            {
                int i = 0;
                if (id_web != 0)
                {
                    i = this.SelectInt("select id from FINANCES where ref_web = " + id_web.ToString());
                }
                if (i > 0)
                {
                    QUAMERAConsole.WriteLine("- Un encaissement (num : " + i.ToString() + ") ayant cette référence (" + id_web.ToString() + ") existe déjà");
                }
                return i > 0;
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur checkEncaissementAlreadyExists " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Resolves, once per instance, the first payment mode whose designation contains INTERNET
        /// in uppercase. When none exists, it inserts &lt;CB_Internet&gt;, which matches the same
        /// filter, and reads the id back.
        /// </summary>
        private int getModeCBWEB()
        {
            if (modeCBWEB == 0)
            {
                modeCBWEB = this.SelectInt("select id from MODE_REGLEMENT where upper(designation) like '%INTERNET%'");
                if (modeCBWEB == 0)
                {
                    this.Exec("insert into MODE_REGLEMENT (id,designation,recu,recu_badge,type_regt)  values "
                        + " (gen_id(MODE_REGLEMENT,1),"+DMISQLFormat.toSQL("<CB_Internet>")+",0,0,3)");
                    modeCBWEB = this.SelectInt("select id from MODE_REGLEMENT where upper(designation) like '%INTERNET%'");
                }
            }
            return modeCBWEB;
        }

        /// <summary>
        /// Static cache shared by all instances. It is read from PARAMETRES_GENERAUX on first use
        /// and refreshed only by loadPelmenoParams. The trimestre cache below works the same way.
        /// </summary>
        private static int _annee = 0;
        public int annee
        {
            get
            {
                if (_annee == 0)
                    _annee = this.SelectInt("select ANNEECOURANTE from PARAMETRES_GENERAUX");
                return _annee;
            }
        }
        private static int _trimestre = 0;
        public int trimestre
        {
            get
            {
                if (_trimestre == 0)
                    _trimestre = this.SelectInt("select TRIMESTRECOURANT from PARAMETRES_GENERAUX");
                return _trimestre;
            }
        }

        /// <summary>
        /// Renseigne la date de dernière connexion de l'individu au site WEB (lors de l'envoi d'un encaissement)
        /// </summary>
        /// <param name="individu"></param>
        public void setlastIndivConnection(int individu)
        {
            try
            {
                this.Exec("update individu set last_OCSWEB_connect=current_timestamp where id=" + individu.ToString());
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur 'setlastIndivConnection', cause : " + e.Message);
            }
        }

        /// <summary>
        /// Returns all CONGE rows ordered by start date. A null debut makes the cast throw, and the
        /// catch then returns the holidays read so far.
        /// </summary>
        public List<CongeSynchro> loadConges()
        {
            List<CongeSynchro> ret = new List<CongeSynchro>();
            try
            {
                DataTable dt = Select("select * from conge order by debut");

                foreach (DataRow dr in dt.Rows)
                {
                    Conge c = new Conge();
                    c.debut = (DateTime)dr["debut"];
                    if (!dr.IsNull("fin")) c.fin = (DateTime)dr["fin"];
                    if (!dr.IsNull("designation")) c.designation = dr["designation"].ToString();
                    ret.Add(new CongeSynchro(c));
                }
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur 'loadConges', cause : " + e.Message);
            }
            return ret;
        }


        /// <summary>
        /// appelle la procedure OCSWEB_CHANGE_CHECKCONGE qui permet de savoir si les congés ont changés depuis
        /// le dernier lancement
        /// Compare les infos en base avec une sauvegarde faite lors du dernier test ou envoi a WEB
        /// La sauvegarde des infos est dans la table OCSWEB
        /// </summary>
        /// <returns>true si les congés ont changés</returns>
        internal bool congesChange(bool update)
        {
            try
            {
                int intupd = QUAMERAConvert.boolToInt(update);
                return this.SelectInt("select HASCHANGE from OCSWEB_CHANGE_CHECKCONGE("+intupd.ToString()+")") == 1;
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur congesChange : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Periods without a prestation are sent with the midi prestation's designation. Any
        /// failure, such as jour_reserver not fitting in a byte, is caught and returns the entries
        /// read so far.
        /// </summary>
        internal List<ResaJoursSynchro> loadResasJours()
        {
            List<ResaJoursSynchro> ret = new List<ResaJoursSynchro>();
            try
            {
               int prestaMidi = MIVENIX.Prestation.getPrestationOfRepasMidi(getDataConnection(), false);
               string prestaMidiDes = this.SelectString("select designation from PRESTATION where id = "+prestaMidi);
                DataTable dt = Select("select r.* , p.designation as prestation_des from resa_jours r"
                                    +" left join prestation p on p.id = r.prestation "
                                    +" order by debut");

                foreach (DataRow dr in dt.Rows)
                {
                    MIVENIX.Resa_jours_list.Item rj = new MIVENIX.Resa_jours_list.Item();
                    if (!dr.IsNull("debut")) rj.debut = (DateTime)dr["debut"];
                    if (!dr.IsNull("fin")) rj.fin = (DateTime)dr["fin"];
                    if (!dr.IsNull("jour_reserver")) rj.jour_reserver = System.Convert.ToByte((int)dr["jour_reserver"]);
                    if (!dr.IsNull("prestation")) rj.prestation = (int)dr["prestation"];
                    ResaJoursSynchro rjs = new ResaJoursSynchro(rj);
                    if (!dr.IsNull("prestation_des")) rjs.prestation_designation = dr["prestation_des"].ToString(); else rjs.prestation_designation = prestaMidiDes;
                    ret.Add(rjs);
                }
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur 'loadResasJours', cause : " + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Same contract as congesChange, using the OCSWEB_CHANGE_RESA_JOURS procedure.
        /// </summary>
        internal bool resa_joursChange(bool update)
        {
            try
            {
                int intupd = QUAMERAConvert.boolToInt(update);
                return this.SelectInt("select HASCHANGE from OCSWEB_CHANGE_RESA_JOURS(" + intupd.ToString() + ")") == 1;
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur resa_joursChange : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Fills the object passed in and returns that same object. It also overwrites the static
        /// year and trimester caches, so later ventilations use the values just read.
        /// </summary>
        internal PelmenoParams loadPelmenoParams(PelmenoParams p)
        {
            if (CheckAccesGeneralParams.generalParams == null) CheckAccesGeneralParams.generalParams = new CheckAccesGeneralParams();
            CheckAccesGeneralParams.generalParams.loadFrombase(base.getDataConnection());
            p.NJourResa = CheckAccesGeneralParams.generalParams.resaNJoursApres;
            p.NJourResaAvant = CheckAccesGeneralParams.generalParams.resaNJoursAvant;
            p.anneecourante = this.getDataConnection().SelectInt("select anneecourante from parametres_generaux");
            p.trimestrecourant = this.getDataConnection().SelectInt("select trimestrecourant from parametres_generaux");
            // année et trimestre gardés pour les ventilations : relus avec les paramètres généraux
            _annee = p.anneecourante;
            _trimestre = p.trimestrecourant;
            return p;
        }

        /// <summary>
        /// Clones the current parameters before reloading them, then compares the two.
        /// PelmenoParams.instance is always updated in place, even when the result is false.
        /// </summary>
        internal bool pelmenoParamsChange()
        {
            try
            {
                PelmenoParams old = (PelmenoParams)PelmenoParams.instance.Clone();
                loadPelmenoParams(PelmenoParams.instance);
                return ! PelmenoParams.instance.isSame(old);
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur pelmenoParamsChange : " + e.Message);
                return false;
            }
        }

        MIVENIX.SendMailOCS sendmail = null;
        /// <summary>
        /// Mails the pupil's login and password to mail1 and mail2. r2 is an inner join, so a pupil
        /// without a RESPONSABLE gives no row and no mail. The mail sender is created and
        /// configured only on first use.
        /// </summary>
        public void sendmailPassOubli(int individu)
        {
            DataTable dt = this.Select("select (coalesce(i.prenom,' ')||' '|| coalesce(i.nom,' ')) as nomprenom "
                +" , r1.mail as mail1, r2.mail as mail2, i.session, i.mot_passe from individu i "
                +" left join RESPONSABLE r1 on r1.id = i.RESPONSABLE "
                +" join RESPONSABLE r2 on r2.id = i.RESPONSABLE "
                +" where i.id =  "+individu);
            if (dt.Rows.Count > 0)
            {
                if (sendmail == null)
                {
                    sendmail = new MIVENIX.SendMailOCS();
                    sendmail.LoadConfig(_dataConnection);
                }
                DataRow dr = dt.Rows[0];
                string adresse = QUAMERADataRow.getString(dr, "mail1");
                string sujet = "Votre login pour la connexion au site WEB de restauration scolaire";
                string corpstexte = "Login / pass : " + QUAMERADataRow.getString(dr,"session") + " / "
                        + QUAMERADataRow.getString(dr, "mot_passe");
                // Addresses of five characters or fewer are skipped, which covers empty values.
                // Each remaining address gets its own send.
                if(adresse.Length > 5) { sendmail.send(adresse, sujet, corpstexte, true); }
                adresse = QUAMERADataRow.getString(dr, "mail2") ;
                if (adresse.Length > 5) { sendmail.send(adresse, sujet, corpstexte, true); }
                QUAMERAConsole.WriteLine("Envoi d'un mail mot de passe oublié pour : "+QUAMERADataRow.getString(dr,"nomprenom"));
            }
        }
    }
}
