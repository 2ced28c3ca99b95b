/*
 * Integration tests of CheckAccesModule against one "acces" database that AccesBase builds once
 * and xUnit hands to every test of AccesTests through IClassFixture. Passes by badge go through
 * passer, and outcomes are checked on the returned CheckAccesInfos and by counting PASSAGE rows
 * with passages. The rows are shared and test order is not fixed, so most tests work on their own
 * individual and reader. Counts that other tests can move are compared with an earlier reading.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using MIVENIX;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Base "acces" : un régime tarifé (3,50 en prépaiement), un repas toute la journée, des lecteurs de self 1 à 4,
    /// des individus (un par test) avec chacun un porte-monnaie de 20,00.
    /// </summary>
    public class AccesBase
    {
        /// <summary>
        /// Connection kept for the fixture's lifetime and read by every test instance; tests add
        /// rows to it and never reset it.
        /// </summary>
        public readonly DataConnectionOCS c;

        /// <summary>
        /// The badge argument is pasted in as SQL text, so passing "null" inserts an individual
        /// without a badge, as for id 13.
        /// </summary>
        static string individu(int id, string nom, string badge, int statut, int regime, int division)
        {
            return "INSERT INTO INDIVIDU (ID, NOM, PRENOM, BADGE, STATUT, REGIME, DIVISION) VALUES (" + id + ", '" + nom + "', 'A', "
                + badge + ", " + statut + ", " + regime + ", " + division + ")";
        }
        /// <summary>
        /// The purse id is 100 plus the individual id, e.g. 110 for individual 10, so each funded
        /// individual gets a distinct purse: service 1, sub-service 2, prepayment, 20.00 paid.
        /// </summary>
        static string porteMonnaie(int individu)
        {
            return "INSERT INTO PORTE_MONNAIE (ID, INDIVIDU, SERVICE, SOUS_SERVICE, TRIMESTRE, ANNEE, PREPAIEMENT, PAYE) VALUES ("
                + (100 + individu) + ", " + individu + ", 1, 2, 1, 2026, 1, 20.00)";
        }

        public AccesBase()
        {
            // Regime 2 gets no TARIF row, which is what refuses badge 22222 in the first test;
            // status 2 for id 12 and division 'TEMPO 1' for id 14 feed the list filtering checked
            // in the last test. Meal, access and hour rows span the whole day on all seven
            // weekdays, so results do not depend on when the tests run.
            List<string> sql = new List<string> {
                "INSERT INTO REGIME (ID, NPASSAGERESTO) VALUES (1, 1)",
                "INSERT INTO REGIME (ID, NPASSAGERESTO) VALUES (2, 1)",
                "INSERT INTO DIVISION (ID, DESIGNATION) VALUES (1, '6A')",
                "INSERT INTO DIVISION (ID, DESIGNATION) VALUES (2, 'TEMPO 1')",
                individu(10, "MARTIN", "12345", 1, 1, 1),
                individu(11, "SANSTARIF", "22222", 1, 2, 1),
                individu(12, "COMMENSAL", "33333", 2, 1, 1),
                individu(13, "SANSBADGE", "null", 1, 1, 1),
                individu(14, "TEMPO", "44444", 1, 1, 2),
                individu(15, "DUPONT", "55555", 1, 1, 1),
                individu(16, "LEROY", "66666", 1, 1, 1),
                individu(17, "PETIT", "77777", 1, 1, 1),
                "INSERT INTO REPAS (ID, DESIGNATION, HEURE_DEBUT, HEURE_FIN) VALUES (2, 'Midi', '1899-12-30 00:00:00', '1899-12-30 23:59:59')",
                "INSERT INTO PRESTATION (ID, DESIGNATION, SERVICE, REMISE_PRINCIPE, ARCHIVAGE_PASSAGE) VALUES (1, 'Repas midi', 1, 0, 1)",
                "INSERT INTO ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, TYPE_ACCES, LUNDI, MARDI, MERCREDI, JEUDI, VENDREDI, SAMEDI, DIMANCHE) VALUES (1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1)",
                "INSERT INTO HEURE_ACCES (ACCES, HEURE_DEBUT, HEURE_FIN) VALUES (1, '1899-12-30 00:00:00', '1899-12-30 23:59:59')",
                "INSERT INTO ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, TYPE_ACCES, LUNDI, MARDI, MERCREDI, JEUDI, VENDREDI, SAMEDI, DIMANCHE) VALUES (2, 1, 3, 1, 2, 1, 1, 1, 1, 1, 1, 1)",
                "INSERT INTO PHOTO (INDIVIDU, DATE_PHOTO, PHOTO) VALUES (10, '2026-09-01', x'FFD8FF')",
                "INSERT INTO TARIF (ID, REGIME, PRESTATION, ANNEE, TARIF1, TARIF2, TARIF3, FORFAIT_TICKET, PREPAIEMENT) VALUES (1, 1, 1, 2026, 3.50, 3.50, 3.50, 2, 1)",
            };
            // photocopieur (lecteur 5, service 7) : 0,10 la copie en postpaiement, 5 copies gratuites dans l'année
            sql.AddRange(new[] {
                "INSERT INTO PRESTATION (ID, DESIGNATION, SERVICE) VALUES (2, 'Copies', 7)",
                "INSERT INTO ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, TYPE_ACCES, LUNDI, MARDI, MERCREDI, JEUDI, VENDREDI, SAMEDI, DIMANCHE) VALUES (3, 2, 1, 2, 2, 1, 1, 1, 1, 1, 1, 1)",
                "INSERT INTO HEURE_ACCES (ACCES, HEURE_DEBUT, HEURE_FIN) VALUES (3, '1899-12-30 00:00:00', '1899-12-30 23:59:59')",
                "INSERT INTO ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, TYPE_ACCES, LUNDI, MARDI, MERCREDI, JEUDI, VENDREDI, SAMEDI, DIMANCHE) VALUES (4, 2, 3, 1, 2, 1, 1, 1, 1, 1, 1, 1)",
                "INSERT INTO TARIF (ID, REGIME, PRESTATION, ANNEE, TARIF1, TARIF2, TARIF3, FORFAIT_TICKET, PREPAIEMENT, NB_GRATUIT) VALUES (2, 1, 2, 2026, 0.10, 0.10, 0.10, 2, 0, 5)",
                "INSERT INTO LECTEUR (ID, DESIGNATION, SERVICE) VALUES (5, 'Copieur', 7)",
                "INSERT INTO LECTEUR (ID, DESIGNATION, SERVICE, REPAS, CONSULTATION) VALUES (6, 'Borne', 1, 2, 1)" });
            // Readers 1 to 4 are self readers of service 1 serving meal 2, inserted without the
            // CONSULTATION value that reader 6 carries.
            for (int l = 1; l <= 4; l++) sql.Add("INSERT INTO LECTEUR (ID, DESIGNATION, SERVICE, REPAS) VALUES (" + l + ", 'Self " + l + "', 1, 2)");
            foreach (int i in new[] { 10, 11, 15, 16, 17 }) sql.Add(porteMonnaie(i));
            c = TestDatabase.Create("acces", sql.ToArray());
        }
    }

    public class AccesTests : IClassFixture<AccesBase>
    {
        readonly DataConnectionOCS c;
        readonly CheckAccesModule module;

        public AccesTests(AccesBase b)
        {
            c = b.c;
            module = new CheckAccesModule(c);
        }

        /// <summary>
        /// Only readerId and badge are set, so the individual is found from the badge, and an
        /// unknown badge gives Badge_Inconnu.
        /// </summary>
        CheckAccesInfos passer(string badge, int lecteur)
        {
            SendCheckAccesInfo s = new SendCheckAccesInfo();
            s.readerId = lecteur;
            s.badge = badge;
            return module.checkAcces(s);
        }

        /// <summary>
        /// The where text is spliced into the query unchanged, so callers write plain SQL
        /// conditions.
        /// </summary>
        int passages(string where)
        {
            return c.SelectInt("select count(*) from PASSAGE where " + where);
        }

        [Fact]
        public void CheckAcces_accepte_debite_puis_refuse_avec_son_code()
        {
            // Individual 10 pays tariff 1's 3.50 from the 20.00 purse, so the returned balance is
            // 20.00 - 3.50 = 16.50.
            CheckAccesInfos r = passer("12345", 1);
            Assert.Equal(codeAcces.Passage_Autorise, r.codeRetour);
            Assert.Equal("MARTIN A", r.individu.NomPrenom);
            Assert.Equal(3.50m, r.montantPassage);
            Assert.Equal(16.50m, r.soldeService);
            Assert.Equal(1, passages("INDIVIDU = 10 and REFUS = 0 and MONTANT = 3.50 and LECTEUR = 1 and PRESTATION = 1 and BADGE = 12345"));
            // relu en base ensuite (PORTE_MONNAIE.CONSOMME) : 20,00 - 3,50
            Assert.Equal(16.50m, module.getIndivInfoSolde(new SendCheckAccesInfo { userId = 10 }).soldeService(Service.RESTAURATION, 2).solde);

            // Refus : déjà passé (enregistré, sans débit), badge inconnu, régime sans tarif, lecteur inconnu.
            Assert.Equal(codeAcces.Deja_Passe, passer("12345", 1).codeRetour);
            // The second try is stored as a row whose REFUS holds the numeric refusal code and
            // whose MONTANT is 0, leaving the balance at 16.50.
            Assert.Equal(1, passages("INDIVIDU = 10 and REFUS = " + (int)codeAcces.Deja_Passe + " and MONTANT = 0"));
            Assert.Equal(codeAcces.Badge_Inconnu, passer("99999", 1).codeRetour);
            Assert.Equal(codeAcces.individuSansRegime, passer("22222", 1).codeRetour);
            Assert.Equal(codeAcces.Lecteur_inconnu, passer("12345", 9).codeRetour);
            // Badge inconnu et lecteur inconnu ne laissent pas de passage ; les autres refus sont enregistrés.
            Assert.Equal(0, passages("BADGE = 99999 or LECTEUR = 9"));
            // The refusal for the tariff-less regime keeps the badge but leaves INDIVIDU null.
            Assert.Equal(1, passages("BADGE = 22222 and INDIVIDU is null and REFUS = " + (int)codeAcces.individuSansRegime));
        }

        [Fact]
        public void Badge_de_controle_refuse_sans_laisser_de_transaction_ouverte()
        {
            // badge technique de compteur (type 2, fonction 7) : refusé au lecteur, rien n'est enregistré
            c.Exec("INSERT INTO BADGE (BADGE_NUM, TYPE_BADGE, FONCTION_BADGES_TECH) VALUES ('88888', 2, 7)");
            Assert.NotEqual(codeAcces.Passage_Autorise, passer("88888", 1).codeRetour);
            // _transaction is private, hence the reflection; a transaction left open by the
            // refusal path would stay on the connection that every other test uses.
            Assert.Null(typeof(DataConnectionOCS).GetField("_transaction", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c));
        }

        [Fact]
        public void SavePassageDone_enregistre_le_passage_fait_sans_controle()
        {
            PassageInfos p = new PassageInfos();
            p.userID = 15;
            p.readerID = 2;
            p.count = 1;
            CheckAccesInfos r = module.savePassageDone(p);
            Assert.Equal(codeAcces.Passage_Autorise, r.codeRetour);
            // Un passage fait est enregistré même au-delà du nombre de passages permis.
            Assert.Equal(codeAcces.Passage_Autorise, module.savePassageDone(p, true));
            // Both recordings are charged the 3.50 meal tariff and neither is a refusal, giving
            // exactly two rows.
            Assert.Equal(2, passages("INDIVIDU = 15 and LECTEUR = 2 and REFUS = 0 and MONTANT = 3.50"));
        }

        [Fact]
        public void Lecteur_en_consultation_n_enregistre_rien()
        {
            // Reader 6 is flagged CONSULTATION: the answer is Passage_Autorise, but no PASSAGE row
            // is written for it.
            CheckAccesInfos r = passer("55555", 6);
            Assert.Equal(codeAcces.Passage_Autorise, r.codeRetour);
            Assert.Equal(0, passages("LECTEUR = 6"));
        }

        [Fact]
        public void Photocopies_gratuites_puis_payantes()
        {
            PassageInfos p = new PassageInfos { userID = 10, readerID = 5, count = 8 };
            Assert.Equal(codeAcces.Passage_Autorise, module.savePassageDone(p).codeRetour);
            // count is the number of copies in one recording; the same object is reused with a new
            // count to make a second, separate row.
            p.count = 4;
            Assert.Equal(codeAcces.Passage_Autorise, module.savePassageDone(p).codeRetour);
            // 8 copies dont 5 gratuites : 0,30 ; puis plus de gratuites : 0,40
            Assert.Equal(1, passages("INDIVIDU = 10 and SERVICE = 7 and MONTANT = 0.30"));
            Assert.Equal(1, passages("INDIVIDU = 10 and SERVICE = 7 and MONTANT = 0.40"));
        }

        [Fact]
        public void ForcerRefus_force_le_dernier_refus_de_l_individu_sur_le_lecteur()
        {
            // Individual 16 has no refusal yet on reader 3, so there is nothing to force.
            Assert.Equal(codeAcces.Pas_De_Passage, module.forcerRefus(16, 3).codeRetour);
            // The first pass is accepted and the second is refused as Deja_Passe; that refusal is
            // the row whose id is kept in refus.
            passer("66666", 3);
            Assert.Equal(codeAcces.Deja_Passe, passer("66666", 3).codeRetour);
            long refus = c.SelectInt64("select ID from PASSAGE where INDIVIDU = 16 and REFUS > 0");
            // Un refus plus récent d'un autre individu sur ce lecteur : c'est celui de l'individu donné qui est forcé.
            passer("44444", 3);
            // Whatever its code, this second try by id 14 must not be accepted, so a refusal newer
            // than the one of id 16 now exists on reader 3.
            Assert.NotEqual(codeAcces.Passage_Autorise, passer("44444", 3).codeRetour);

            CheckAccesInfos r = module.forcerRefus(16, 3);
            Assert.True(r.codeRetour == codeAcces.Passage_Autorise, r.message);
            // Forcing adds a new row with FORCED = 1, REFUS = 0 and the 3.50 charge, whose PASSAGE
            // column holds the id of the refusal it answers.
            long force = c.SelectInt64("select ID from PASSAGE where INDIVIDU = 16 and FORCED = 1 and REFUS = 0 and MONTANT = 3.50 and PASSAGE = " + refus);
            Assert.NotEqual(0, force);
            // The refusal row's own PASSAGE column now points at the forced row, so each of the
            // two rows refers to the other.
            Assert.Equal(force, c.SelectInt64("select PASSAGE from PASSAGE where ID = " + refus));
            // Le refus forcé n'est plus forçable.
            Assert.Equal(codeAcces.Pas_De_Passage, module.forcerRefus(16, 3).codeRetour);
        }

        [Fact]
        public void Comptages_du_lecteur_et_compteurs_avec_OnCountChange()
        {
            CountPassage avant = module.getCountPassage(4);
            Assert.Equal(0, avant.countPassageOnReader);
            Assert.Equal("Midi", avant.repasDes);
            CheckAccesInfos r = passer("77777", 4);
            Assert.Equal(1, r.countPassageOnReader);
            passer("77777", 4); // refusé : non compté
            CountPassage apres = module.getCountPassage(4);
            Assert.Equal(1, apres.countPassageOnReader);
            // The service count is compared with the earlier reading, since passages made by other
            // tests on service 1 readers also enter it.
            Assert.Equal(avant.countPassageOnService + 1, apres.countPassageOnService);

            // Counter 1 gets its reader through setLecteurs; counter 2 sets lecteurs directly and
            // adds prestation 2, which never passes on reader 4.
            CompteurConfig lecteur4 = new CompteurConfig { id = 1, designation = "Self 4", service = 1, virtuel = true };
            lecteur4.setLecteurs("4");
            CompteurConfig autrePrestation = new CompteurConfig { id = 2, designation = "Autre", service = 1, virtuel = true, lecteurs = "4", prestation = 2 };
            CompteurManager m = new CompteurManager(c, new List<CompteurQUAMERA> { new CompteurQUAMERA(lecteur4), new CompteurQUAMERA(autrePrestation) });
            Dictionary<int, int> vus = new Dictionary<int, int>();
            ManualResetEvent recu = new ManualResetEvent(false);
            // The handler may run on another thread, so vus is locked, and recu is set only once
            // both counter ids have reported.
            m.OnCountChange += (s, e) => { lock (vus) { vus[e.compteurId] = e.count; if (vus.Count == 2) recu.Set(); } };
            m.start();
            try
            {
                // Waits up to 5 seconds for the first report of both counters; stop sits in
                // finally so a timeout does not leave the manager running.
                Assert.True(recu.WaitOne(5000));
            }
            finally { m.stop(); }
            // Counter 1 sees the single accepted pass of badge 77777; counter 2 sees 0 because its
            // prestation filter excludes that pass.
            Assert.Equal(1, vus[1]);
            Assert.Equal(0, vus[2]);
            Assert.Equal(1, m.compteurList[0].currentCount);

            vus.Clear();
            // Counts are asserted right after the call, so checkCountForce must raise
            // OnCountChange for both counters before returning, with the manager stopped and
            // nothing changed.
            m.checkCountForce();
            Assert.Equal(2, vus.Count);
        }

        [Fact]
        public void Comptage_des_reservations_d_un_jour_sur_le_lecteur()
        {
            // Réservations du lecteur 3 faites aujourd'hui : le repas de demain et celui d'aujourd'hui.
            c.Exec("INSERT INTO PASSAGE (ID, JOUR, SERVICE, LECTEUR, IDREPAS, REFUS, FORCED, DATE_REPAS_RESA) VALUES (9001, current_date, 4, 3, 2, 0, 0, dateadd(1 day to current_date))");
            c.Exec("INSERT INTO PASSAGE (ID, JOUR, SERVICE, LECTEUR, IDREPAS, REFUS, FORCED, DATE_REPAS_RESA) VALUES (9002, current_date, 4, 3, 2, 0, 0, current_date)");
            // Asking for tomorrow must count only row 9001, selected by DATE_REPAS_RESA, both on
            // the reader and on the whole service.
            CountPassage demain = module.getCountPassage(Service.RESERVATION, 3, DateTime.Now.AddDays(1));
            Assert.Equal(1, demain.countPassageOnReader);
            Assert.Equal(1, demain.countPassageOnService);
        }

        [Fact]
        public void Photo_et_liste_des_individus_pour_les_lecteurs()
        {
            CheckAccesModule avecPhotos = new CheckAccesModule(new DataConnectionOCSAndPhoto(c));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, avecPhotos.getPhoto(10));
            // Individual 15 has no PHOTO row, so getPhoto returns null rather than an empty array.
            Assert.Null(avecPhotos.getPhoto(15));

            ListIndividuInfo l = module.getListIndividus(false, null);
            List<int> ids = l.individus.ConvertAll(i => i.ID);
            // Sans TOUCHPANEL_PARAMS : ni commensaux, ni individus sans badge, ni divisions TEMPO.
            Assert.Equal(new List<int> { 15, 16, 10, 17, 11 }, ids);
            // LoadListIndiv applies no filter: all 8 individuals of the fixture, ids 10 to 17, are
            // returned.
            Assert.Equal(8, IndivInfo.LoadListIndiv(c).Length);
        }
    }
}
