/*
 * Defines the records exchanged during synchronisation. Typed classes (DateTime, decimal, int,
 * bool) are paired with *Synchro classes that hold mostly string fields. The *Synchro constructors
 * format dates with the SynchroClass patterns, amounts with QUAMERAConvert.currencyToString and
 * booleans through boolToInt. Encaissement and ReservationWEB also convert back from their string
 * forms, so the writer and the reader of each pair must keep the same formats. EleveSynchro groups
 * a pupil's purses and activity lists and picks which restaurant purse applies. SendParams holds
 * the switches that say which categories a send includes.
 */
using System;
using System.Collections.Generic;
using QUAMERA;

namespace OCSSynchro
{
    /// <summary>
    /// Establishment settings in string form. Each display_*, *_actif and similar flag counts as on
    /// only when it is exactly "1", as ToString shows, and each defaults to "0".
    /// </summary>
    class EtablissementSynchro:SynchroClass
    {
        public string nom;
        public string adresse;
        public string contact_mail;
        /// <summary>
        /// Defaults to "0", so getIdWEB returns 0 until another value is assigned.
        /// </summary>
        public string idWEB="0";
        public string idocs="0";
        public string display_encaissement="0";
        public string display_bourse="0";
        public string display_reservation="0";
        public string display_absence="0";
        public string produit_actif="0";
        public string display_passage="0";
        public string resaForNextRepas = "0";
        public string cafeteria_actif = "0";
        public string ventil_resto_active = "0";
        public string resaCheckFinance = "0";
        public bool loadedFromWEB;
        /// <summary>
        /// An empty idWEB gives 0. Any other text must parse as an integer or int.Parse throws; for
        /// example "42" gives 42.
        /// </summary>
        public int getIdWEB()
        {
            if (idWEB != "")
            {
                return int.Parse(idWEB);
            }
            else
            {
                return 0;
            }
        }
        public void setIdWeb(int value)
        {
            idWEB = value.ToString();
        }
        /// <summary>
        /// Builds a one-line summary. Encaissements, passages, absences and réservations always
        /// appear with OUI or NON, while cafétéria, produit and ventilation appear only when on.
        /// With all defaults the result is " - Encaissements : NON  - Passages : NON  - Absences :
        /// NON  - Réservations : NON ". display_bourse and resaCheckFinance never appear.
        /// </summary>
        public override string ToString()
        {
            String Result = "";

            if (display_encaissement == "1")
            {
                Result = Result + " - Encaissements : OUI ";
            }
            else
            {
                Result = Result + " - Encaissements : NON ";
            }

            if (display_passage == "1")
            {
                Result = Result + " - Passages : OUI ";
            }
            else
            {
                Result = Result + " - Passages : NON ";
            }

            if (display_absence == "1")
            {
                Result = Result + " - Absences : OUI ";
            }
            else
            {
                Result = Result + " - Absences : NON ";
            }

            if (cafeteria_actif=="1")
            {
                Result = Result + " - Cafétéria actif ";
            }

            if (produit_actif=="1")
            {
                Result = Result + " - Produit actif ";
            }

            if (display_reservation == "1")
            {
                Result = Result + " - Réservations : OUI ";
                // The booking mode is described only when bookings are on.
                if (resaForNextRepas == "1")
                {
                    Result = Result + "(Resa pour le prochain repas)";
                }
                else
                {
                    Result = Result + "(Résa pour un jour choisi)";
                }
            }
            else
            {
                Result = Result + " - Réservations : NON ";
            }

            if (ventil_resto_active == "1")
            {
                Result = Result + " - Ventilation paiement activé";
            }

            return Result;
        }


    }

    /// <summary>
    /// Holiday period with real dates; CongeSynchro turns it into date-only strings.
    /// </summary>
    class Conge
    {
        public DateTime debut;
        public DateTime fin;
        public String designation = "";

    }

    class CongeSynchro:SynchroClass
    {
        public String debut;
        public String fin;
        public String designation;

        /// <summary>
        /// SYNCHRO_DATE_FORMAT drops the time of day on debut and fin.
        /// </summary>
        public CongeSynchro(Conge c)
        {
            debut = c.debut.ToString(SynchroClass.SYNCHRO_DATE_FORMAT);
            fin = c.fin.ToString(SynchroClass.SYNCHRO_DATE_FORMAT);
            designation = c.designation;
        }
    }

    class PelmenoParamsSynchro: SynchroClass
    {
        public string OCSSynchroVersion = "0";
        public string NJourResa = "21";
        public string NJourResaAvant = "0";

        public String trimestrecourant = "0";
        public String anneecourante = "0";

        /// <summary>
        /// Keeps the field defaults, for example NJourResa "21".
        /// </summary>
        public PelmenoParamsSynchro()
        {
        }

        /// <summary>
        /// Copies the live PelmenoParams values as strings, replacing every default.
        /// </summary>
        public PelmenoParamsSynchro(PelmenoParams op)
        {
            NJourResa = op.NJourResa.ToString();
            NJourResaAvant = op.NJourResaAvant.ToString();
            OCSSynchroVersion = op.OCSSynchroVersion;
            trimestrecourant = op.trimestrecourant.ToString();
            anneecourante =op.anneecourante.ToString();
            
        }
    }

    class ResaJoursSynchro:SynchroClass //Réservations pour les élèves - semaines et vacances
    {
        
        public string jour_reserver;
        public string jour_debut;
        public string jour_fin;
        public string heure_debut;
        public string heure_fin;
        public string prestation_designation;
        /// <summary>
        /// The constructor does not set it, so it stays "1" unless assigned after construction.
        /// </summary>
        public string lundi_index = "1";

        public ResaJoursSynchro(MIVENIX.Resa_jours_list.Item r)
        {
            jour_reserver = r.jour_reserver.ToString();
            // Days are sent as a whole-day count since QUAMERAFirebird.dateO, not as dates; the hour
            // is sent separately just below.
            jour_debut = r.debut.Subtract(QUAMERAFirebird.dateO).Days.ToString();
            jour_fin = r.fin.Subtract(QUAMERAFirebird.dateO).Days.ToString();
            // For example, a start at 11:30 gives heure_debut "11:30:00", while the day goes out
            // as the day count above.
            heure_debut = r.debut.ToString(SYNCHRO_HEURE_FORMAT);
            heure_fin = r.fin.ToString(SYNCHRO_HEURE_FORMAT);


        }

    }

    /// <summary>
    /// A pupil in sync form: identity and logins plus optional lists. The activity lists stay null
    /// until assigned, while portemonnaies starts empty, so the purse lookups below never iterate a
    /// null list unless it is replaced.
    /// </summary>
    class EleveSynchro : SynchroClass
    {
        public int id;
        public string nom;
        public String prenom;
        public string login;
        public string login_init;
        public string password;
        public string password_init;
        public string payboxEtab = "1";
        
        public List<EncaissementSynchro> encaissements;
        public List<PassageSynchro> passages;
        public List<PassagesSynchro> passagesSynchro;
        public List<PresenceSynchro> presences;
        public List<ReservationSynchro> reservations;
        public List<ProduitsIndividuSynchro> produits;

        public String resamultiple="0";

        /// <summary>
        /// Looks for a restaurant purse in three passes, and the first hit wins. Pass one needs the
        /// same sous_service, annee and trimestre; pass two needs the same sous_service with annee
        /// and trimestre both 0; pass three takes the first restaurant purse of any kind. It
        /// returns null only when the pupil has no restaurant purse. For example, asking for
        /// sous_service 2 and trimestre 3 when only a purse (2, annee 0, trimestre 0) exists
        /// returns that purse.
        /// </summary>
        public PorteMonnaieSynchro getPMResto(int sous_service, int trimestre, int annee)
        {
            foreach (PorteMonnaieSynchro pm in portemonnaies)
            {
               
                if (pm.service == (int) MIVENIX.Service.resto && pm.sous_service == sous_service && pm.annee == annee   && pm.trimestre == trimestre)
                {
                    return pm;
                }
            }
            foreach (PorteMonnaieSynchro pm in portemonnaies)
            {
               
                if (pm.service == (int)MIVENIX.Service.resto && pm.sous_service == sous_service && pm.annee == 0  && pm.trimestre == 0)
                {
                    return pm;
                }
            }
            //on prend le forfait
            foreach (PorteMonnaieSynchro pm in portemonnaies)
            {
                if (pm.service == (int) MIVENIX.Service.resto)
                {
                    return pm;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the current year and quarter from PelmenoParams.instance. It first looks for a
        /// restaurant purse in that period whose own sous_service equals its sous_service_actif,
        /// then falls back to the first restaurant purse, then to null.
        /// </summary>
        public PorteMonnaieSynchro getPMRestoActif()
        {
            foreach (PorteMonnaieSynchro pm in portemonnaies)
            {

                if (pm.service == (int)MIVENIX.Service.resto  && pm.sous_service == pm.sous_service_actif && pm.annee == PelmenoParams.instance.anneecourante && pm.trimestre == PelmenoParams.instance.trimestrecourant)
                {
                    return pm;
                }
            }
            foreach (PorteMonnaieSynchro pm in portemonnaies)
            {
                if (pm.service == (int)MIVENIX.Service.resto)
                {
                    return pm;
                }
            }

            return null;
        }

        public List<PorteMonnaieSynchro> portemonnaies= new List<PorteMonnaieSynchro>();
        public override string ToString()
        {
            return nom + " " + prenom;
        }
        public String withEncaissements = "0";
        public String withPassages = "0";
        public String withResa = "0";
        public String withPresences = "0";
        
    }

    class PorteMonnaieSynchro:SynchroClass
    {
        public int id;
        public int service;
        public int trimestre;
        public int annee;
        public decimal solde;
        public decimal solde_anterieur;
        public decimal boursesResteDeductibles;
        public int sous_service;
        public int sous_service_actif;
        public decimal montant;
        public decimal montantBrut;
        public int prepaiement;
        public int debitResa;
        public string findroits;

        /// <summary>
        /// A negative previous balance is taken out of solde; for example, solde 10 and
        /// solde_anterieur -4 give 14. Otherwise solde is returned as is, including when
        /// solde_anterieur is 0.
        /// </summary>
        public decimal getCreance()
        {
            
            if (solde_anterieur < 0)
            {
                return (solde - solde_anterieur);
            }
            return solde;
        }
    }


    /// <summary>
    /// Payment in string form. It is built from an Encaissement here, and Encaissement rebuilds
    /// itself from it, so field formats on both sides must match.
    /// </summary>
    public class EncaissementSynchro : SynchroClass
    {
         
            public string id;
            public string reference_CMD;
            public string date_heure;
            public string etat_encaissement_id;
            public string eleve_etablissement_id;
            public string eleve_id;
            public string montant;
            public string id_ocs;
            public List<VentilationSynchro> ventilations;
            public string payeur_name = "";
            public string type_finance = "1";
            /// <summary>
            /// Read back as true only when it is exactly "1".
            /// </summary>
            public string isweb = "1";
            public class VentilationSynchro
            {
                public string eleve_id;
                public string service;
                public string sous_service;
                public string montant;
                public string id_ocs;
                public string annee;
                public string trimestre;
            }

            public EncaissementSynchro()
            {

            }

            /// <summary>
            /// Copies enc field by field into text; date_heure uses SYNCHRO_DATE_HEURE_FORMAT.
            /// </summary>
            public EncaissementSynchro(Encaissement enc)
            {
                id = enc.id.ToString();
                id_ocs = enc.id_ocs.ToString();
                // The reverse direction reads this with stringToDecimal, so the two conversions
                // must agree on the decimal text.
                montant = QUAMERAConvert.currencyToString(enc.montant);
                reference_CMD = enc.reference_CMD;
                etat_encaissement_id = ((int)enc.etat_encaissement_id).ToString();
                date_heure = enc.date_heure.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT);
                eleve_id = enc.eleve_id.ToString();
                eleve_etablissement_id = enc.eleve_etablissement_id.ToString();
                isweb = QUAMERAConvert.boolToInt(enc.encaissementWEB).ToString();
                type_finance = enc.type_finance.ToString();
                // A null payer name is sent as an empty string.
                payeur_name = enc.payeur_name ?? "";
                foreach (var v in enc.ventilations)
                {
                    var v2 = new VentilationSynchro();
                    v2.eleve_id = v.eleve_id.ToString();
                    v2.id_ocs = v.id_ocs.ToString();
                    v2.montant = QUAMERAConvert.currencyToString(v.montant);
                    v2.service = v.service.ToString();
                    v2.sous_service = v.sous_service.ToString();
                    v2.annee = v.annee.ToString();
                    v2.trimestre = v.trimestre.ToString();
                    // The list is created only on the first split line, so a payment without
                    // splits leaves ventilations null, which is the case the reverse constructor
                    // checks for.
                    if (ventilations == null) ventilations = new List<VentilationSynchro>();
                    ventilations.Add(v2);
                }

            }

            /// <summary>
            /// Stores the enum's number; for example, Etat.enregistrer_ocs becomes "7".
            /// </summary>
            public void setEtat(Encaissement.Etat etat)
            {
                etat_encaissement_id = ((int)etat).ToString();
            }

            public override string ToString()
            {
                return DMIJSon.toJSon(this);
            }

        }

    /// <summary>
    /// Payment with typed fields; etat_encaissement_id travels as the integer value of Etat.
    /// </summary>
    public class Encaissement
     {
        public enum Etat
        {
            validation_client = 1,
            enregistrer_paybox = 2,
            annuler_paybox = 3,
            refuser_paybox = 4,
            pris_encompte_ocs = 5,
            non_intenet = 6,
            enregistrer_ocs = 7,
            erreur_ocs = 8
        }

            public int id;
            public int id_ocs; 
            public string reference_CMD;
            public string payeur_name;
            public DateTime date_heure;
            public Etat etat_encaissement_id;
            public int eleve_etablissement_id;
            public int eleve_id;
            public decimal montant;
            public int type_finance = 1;
            public bool encaissementWEB = true;
            /// <summary>
            /// Starts empty, so the constructor from EncaissementSynchro can add to it directly.
            /// </summary>
            public List<Ventilation> ventilations = new List<Ventilation>();
            public class Ventilation
            {
                public int eleve_id;
                public int service;
                public int sous_service;
                public decimal montant;
                public int id_ocs;
                public int annee = 0;
                public int trimestre = 0;

                /// <summary>
                /// Builds a short label. The service appears only when it is not the restaurant.
                /// sous_service 0 adds nothing, 1 adds " -Forfait" and any other value adds "
                /// -Ticket". trimestre and annee appear only when non-zero. For example, a
                /// restaurant line with sous_service 2 and trimestre 3 reads "Montant :
                /// &lt;amount&gt; -Ticket - T3".
                /// </summary>
                public string ToStringDisplay()
                {
                    return "Montant : " + QUAMERAFirebird.ToSqlDecimal(montant) +
                    (service == (int)MIVENIX.Service.resto ? "" : " - Service = " + ((MIVENIX.Service)service)) +
                    (sous_service == 0 ? "" : (sous_service == 1 ? " -Forfait" : " -Ticket")) +
                    (trimestre==0 ? "" : " - T"+trimestre.ToString()) +
                    (annee==0 ? "" : " "+annee.ToString());
                }
                    
            }

            public Encaissement()
            {

            }

            public Encaissement(EncaissementSynchro eWEB)
            {
                // Throws on empty id, eleve_id, type_finance or a badly formatted date; only
                // id_ocs, the split lines and some split fields may be missing.
                id = int.Parse(eWEB.id);
                montant = QUAMERAConvert.stringToDecimal(eWEB.montant);
                reference_CMD = eWEB.reference_CMD;
                eleve_etablissement_id = int.Parse(eWEB.eleve_etablissement_id);
                eleve_id = int.Parse(eWEB.eleve_id);
                // Uses the same pattern as SynchroClass.SYNCHRO_DATE_HEURE_FORMAT, the format
                // EncaissementSynchro writes.
                date_heure = DateTime.ParseExact(eWEB.date_heure, "yyyy-MM-dd HH:mm:ss", null);
                etat_encaissement_id = (Etat)int.Parse(eWEB.etat_encaissement_id);
                if (eWEB.id_ocs != null)
                {
                    id_ocs = int.Parse(eWEB.id_ocs);
                }
                // Only "1" marks a web payment; anything else, null included, gives false and
                // replaces the true default.
                encaissementWEB = eWEB.isweb == "1";
                type_finance = int.Parse(eWEB.type_finance);
                payeur_name = eWEB.payeur_name;
                // eWEB.ventilations is null when the payment has no split lines: nothing to add then.
                if (eWEB.ventilations != null)
                foreach (var v in eWEB.ventilations)
                {
                    var v2 = new Ventilation();
                    v2.eleve_id = int.Parse(v.eleve_id);
                    v2.montant = QUAMERAConvert.stringToDecimal(v.montant);
                    v2.service = int.Parse(v.service);
                    // A null sous_service, id_ocs, annee or trimestre leaves that field at 0.
                    if (v.sous_service != null)
                    {
                        v2.sous_service = int.Parse(v.sous_service);
                    }
                    if (v.id_ocs != null)
                    {
                        v2.id_ocs = int.Parse(v.id_ocs);
                    }
                    if (v.annee != null) { v2.annee = int.Parse(v.annee); }
                    if (v.trimestre != null) { v2.trimestre = int.Parse(v.trimestre); }
                    ventilations.Add(v2);
                }

            }
    }

    public class ProduitsIndividu
    {
        public DateTime dateCreate;
        public decimal montant;
        public decimal paye;
        /// <summary>
        /// Computed on each read; for example, montant 30 and paye 12 give 18. It is not stored,
        /// and ProduitsIndividuSynchro does not send it.
        /// </summary>
        public decimal solde { get { return montant - paye; } }
        public int pmfid;
        public int flid;
        public String designation = "";

    }

    public class ProduitsIndividuSynchro : SynchroClass
    {
        public String flid;
        public String designation = "";
        public String dateCreate = "";
        public String montant = "0";
        public String paye = "0";

        /// <summary>
        /// Sends flid, the label, the creation date-time and the two amounts; pmfid and the
        /// computed solde are left out.
        /// </summary>
        public ProduitsIndividuSynchro(ProduitsIndividu p)
        {
            designation = p.designation;
            dateCreate = p.dateCreate.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT);
            paye = QUAMERAConvert.currencyToString(p.paye);
            montant = QUAMERAConvert.currencyToString(p.montant);
            flid = p.flid.ToString();
        }
    }

    public class Passage
    {
        public Int32 id_ocs;
        public DateTime dateheure;
        public decimal montant;
        public String prestation;
        public Int32 service;
        public Int32 codeAcces;
        public Boolean forced;
    }

    public class PassageSynchro : SynchroClass
    {
        public String id_ocs;
        public String dateheure;
        public String montant;
        public String prestation;
        public String service;
        public String codeAcces;
        public String forced;

        /// <summary>
        /// The date and time go out in SYNCHRO_DATE_HEURE_FORMAT, the amount through
        /// currencyToString and forced through boolToInt.
        /// </summary>
        public PassageSynchro(Passage p)
        {
            id_ocs = p.id_ocs.ToString();
            dateheure = p.dateheure.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT);
            montant = QUAMERAConvert.currencyToString(p.montant);
            service = p.service.ToString();
            prestation = p.prestation;
            forced = QUAMERAConvert.boolToInt(p.forced).ToString();
            codeAcces = p.codeAcces.ToString();
        }
    }

    /// <summary>
    /// A batch of passages for one time window and one set of services; the services array is kept
    /// by reference, not copied.
    /// </summary>
    public class PassagesSynchro : SynchroClass
    {
        public Int32[] services;
        public String dateDebut;
        public String dateFin;
        public List<PassageSynchro> passages = new List<PassageSynchro>();

        public PassagesSynchro(DateTime debut, DateTime fin, Int32[] v_services)
        {
            services = v_services;
            dateDebut = debut.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT);
            dateFin = fin.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT);
        }
        /// <summary>
        /// Each added Passage is converted to text at once, so later changes to that Passage do not
        /// reach the batch.
        /// </summary>
        public void add(Passage p)
        {
            passages.Add(new PassageSynchro(p));
        }
    }

    public class Presence
    {
        public DateTime jour;
        public Boolean ispresent;
        public String prestation;
        public Int32 service;
        public DateTime heure_passage;
    }

    public class PresenceSynchro : SynchroClass
    {
        public String jour;
        public String ispresent;
        public String prestation;
        public String service;
        public String heure_passage;

        /// <summary>
        /// The day and the time go out separately: the day with SYNCHRO_DATE_FORMAT and
        /// heure_passage with SYNCHRO_HEURE_FORMAT.
        /// </summary>
        public PresenceSynchro(Presence p)
        {
            jour = p.jour.ToString(SynchroClass.SYNCHRO_DATE_FORMAT);
            heure_passage = p.heure_passage.ToString(SynchroClass.SYNCHRO_HEURE_FORMAT);
            prestation = p.prestation;
            service = p.service.ToString();
            ispresent = QUAMERAConvert.boolToInt(p.ispresent).ToString();
        }
    }


    /// <summary>
    /// Booking with typed fields. It is built from a ReservationSynchro, sent back as one, or
    /// turned into a MIVENIX.ResaInfos.
    /// </summary>
    public class ReservationWEB
    {
        public DateTime date_heure;
        public DateTime dateHeure_repasResa;
        public String prestation;
        public Int32 eleve_id;
        public Boolean enregisterOCS;
        public decimal montant;
        public Boolean forced;
        public Int32 codeAcces;
        public long idPassage;
        public Int32 id;
        public Boolean isResaWEB;
        public Int32 etat;

        public ReservationWEB()
        { 
        }
        public ReservationWEB(ReservationSynchro r)
        {
            // A missing date stays at DateTime.MinValue instead of throwing.
            if (r.date_heure != null)
            {
                date_heure = DateTime.ParseExact(r.date_heure, SynchroClass.SYNCHRO_DATE_HEURE_FORMAT, null);
            }
            if (r.dateHeure_repasResa != null)
            {
                // The meal day is read as a date only, or with the date-and-time format that
                // ReservationSynchro writes.
                dateHeure_repasResa = DateTime.ParseExact(r.dateHeure_repasResa, new[] { SynchroClass.SYNCHRO_DATE_FORMAT, SynchroClass.SYNCHRO_DATE_HEURE_FORMAT },
                    null, System.Globalization.DateTimeStyles.None);
            }
            // eleve_id is the one field read without a guard, so null or empty text makes
            // int.Parse throw.
            eleve_id = int.Parse(r.eleve_id);
            // A null or empty codeAcces, id, id_ocs or etat leaves the field at 0. The
            // non-short-circuit & evaluates both tests, which does not throw, because comparing
            // null with "" is allowed.
            if (r.codeAcces != null & r.codeAcces!="")
            {
                codeAcces = int.Parse(r.codeAcces);
            }
            if (r.id != null & r.id != "")
            {
                id = int.Parse(r.id);
            }
            if (r.id_ocs != null & r.id_ocs != "")
            {
                // id_ocs carries the passage id, the same mapping ReservationSynchro uses when
                // writing.
                idPassage = int.Parse(r.id_ocs);
            }
            if (r.prestation != null)
            {
                prestation = r.prestation;
            }
            if (r.montant != null)
            {
                montant = QUAMERAConvert.stringToDecimal(r.montant);
            }
            // Only exactly "1" counts as true; null or "0" gives false.
            forced = r.forced == "1";
            isResaWEB = r.isResaWEB == "1";
            if (r.etat != null & r.etat != "") etat = int.Parse(r.etat);
        }

        /// <summary>
        /// Carries only the web id, the pupil and the two dates; prestation, montant and etat are
        /// not copied.
        /// </summary>
        public MIVENIX.ResaInfos toResaInfos()
        {
            var r = new MIVENIX.ResaInfos();
            r.id_web = id;
            r.individu = eleve_id;
            r.jourOfResa = date_heure;
            r.jourReserved = dateHeure_repasResa;
            return r;
        }
            
    }

    public class ReservationSynchro : SynchroClass
    {
        public String date_heure;
        public String dateHeure_repasResa;
        public String prestation;
        public String eleve_id;
        public String forced;
        public String codeAcces;
        public String id_ocs;
        public String id;
        public String montant;
        public String isResaWEB;
        public String etat;
        public String enregisterOCS;

        public ReservationSynchro()
        {
        }

        /// <summary>
        /// Every field is written, defaults included; for example, an id or codeAcces of 0 goes out
        /// as "0" and is read back as 0.
        /// </summary>
        public ReservationSynchro(ReservationWEB r)
        {
            date_heure = r.date_heure.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT);
            // Written with the date-and-time format; ReservationWEB reads it back in either format.
            dateHeure_repasResa = r.dateHeure_repasResa.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT);
            eleve_id = r.eleve_id.ToString();
            codeAcces = r.codeAcces.ToString();
            id = r.id.ToString();
            id_ocs = r.idPassage.ToString();
            prestation = r.prestation;
            enregisterOCS = QUAMERAConvert.boolToInt(r.enregisterOCS).ToString();
            montant = QUAMERAConvert.currencyToString(r.montant);
            forced = QUAMERAConvert.boolToInt(r.forced).ToString();
            isResaWEB = QUAMERAConvert.boolToInt(r.isResaWEB).ToString();
            etat = r.etat.ToString();
        }
    }

    /// <summary>
    /// Options for one send. Every category flag starts off, except portemonnaies and
    /// noSendTempoAndSansRegime, which start on.
    /// </summary>
    public class SendParams
    {
        public Boolean alreadyConnectedOnly;
        public Boolean encaissements = false;
        public Boolean passages = false;
        public Boolean presences = false;
        public Boolean absences = false;
        public Boolean bourses = false;
        public Boolean produits = false;
        public Boolean reservations = false;
        public Boolean cafeteria_actif = false;
        public String whereClause = "";
        public Boolean allDataOfCategoriesDepuis3mois = false;
        public Boolean noSendTempoAndSansRegime = true;
        public Boolean portemonnaies = true;

        /// <summary>
        /// Default options with alreadyConnectedOnly false, so portemonnaies is the only data flag
        /// that is on.
        /// </summary>
        public static SendParams elevesLoginsAndPorteMonnaies()
        {
            var s = new SendParams();
            s.alreadyConnectedOnly = false;
            return s;
        }

 
        public int NJourPassageBeforeNow = 7;
        /// <summary>
        /// Returns the day of the month with a floor of 7: on the 3rd it returns 7, and on the 20th
        /// it returns 20.
        /// </summary>
        public int NJoursForThisMonthOrSevenDays()
        {
            var n = DateTime.Today.Day;
            if (n < 7)
            {
                return 7;
            }
            return n;
        }

    }

}
