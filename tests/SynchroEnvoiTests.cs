/*
 * Tests what SynchroManager and its subclasses send to the portal held by a Portal object, on a
 * Firebird database that SynchroEnvoiDb rebuilds once for the class. Each test points
 * ConfigSynchro at the portal URL and builds managers through New, which clears the cached static
 * establishment so every manager reads it from the database. It triggers a send directly, or as a
 * background task awaited by Tache, then reads back what the portal stored through Part and
 * Portal.Json and compares the fields. Managers are collected so Dispose can close their
 * connections through reflection. Tests that change fixture tables clear or restore them
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using MIVENIX;
using OCSSynchro;
using QUAMERA;
using Xunit;

namespace Tests
{
    /// <summary>
    /// La base par défaut recréée pour la classe : établissement 1 (ID WEB 1, réservations, passages, absences et
    /// encaissements affichés), régime 1 au ticket (3,50), élèves 1 à 6 (voir Selection_des_eleves_envoyes).
    /// </summary>
    public class SynchroEnvoiDb : IDisposable
    {
        /// <summary>
        /// The fixture's one connection, handed to the test class through its constructor and used
        /// for direct SQL checks.
        /// </summary>
        public readonly DataConnectionOCS C;

        public SynchroEnvoiDb()
        {
            // The database is recreated first; the statements below then run one by one, in array
            // order.
            TestDatabase.Recreate();
            C = new DataConnectionOCS();
            // The ind and pas prefixes are completed by value tuples below, so the column order of
            // each prefix must match its tuples.
            string ind = "insert into INDIVIDU (ID,NOM,PRENOM,REGIME,DIVISION,BADGE,SESSION,MOT_PASSE,OCSWEB_INACTIF,LAST_OCSWEB_CONNECT) values ";
            string pas = "insert into PASSAGE (ID,INDIVIDU,PORTE_MONNAIE,JOUR,HEURE,SERVICE,PRESTATION,MONTANT,REFUS,FORCED,RESERVATION,DATE_REPAS_RESA) values ";
            // Pupil 1 has a login but never connected. Pupil 2 connected and has purse 201, an
            // encaissement and passages. Pupil 3 has badge 77 and no regime, pupil 4 is in
            // division 1 'Tempo 1', pupil 5 has no login and pupil 6 is inactive on the web.
            // Passage 9003 carries 9102 in its RESERVATION column.
            foreach (string s in new[] {
                "insert into OCSWEB (IDOCS,IDWEB,RESA,PASSAGE,ABSENCE,ENCAISSEMENT) values (1,1,1,1,1,1)",
                "insert into REGIME (ID,RESA_MULTIPLE) values (1,0)",
                "insert into DIVISION (ID,DESIGNATION) values (1,'Tempo 1')", "insert into DIVISION (ID,DESIGNATION) values (2,'3A')",
                "insert into PRESTATION (ID,DESIGNATION,SERVICE) values (10,'MIDI',1)",
                "insert into REPAS (ID,DESIGNATION,HEURE_DEBUT,HEURE_FIN,RESA_POSSIBLE) values (2,'Midi','1899-12-30 11:00','1899-12-30 14:00',1)",
                "insert into ACCES (ID,PRESTATION,REGROUPEMENT,VALEUR) values (1,10,1,10)",
                "insert into HEURE_ACCES (ACCES,HEURE_DEBUT,HEURE_FIN) values (1,'1899-12-30 11:30','1899-12-30 13:30')",
                "insert into ACCES (ID,PRESTATION,REGROUPEMENT,VALEUR,TYPE_ACCES,LUNDI,MARDI,MERCREDI,JEUDI,VENDREDI,SAMEDI,DIMANCHE) values (2,10,3,1,2,1,1,1,1,1,1,1)",
                "insert into TARIF (ID,REGIME,PRESTATION,ANNEE,TARIF1,FORFAIT_TICKET,PREPAIEMENT) values (1,1,10,2026,3.50,2,1)",
                ind + "(1,'N1','P1',1,2,null,'l1','p1',0,null)",
                ind + "(2,'N2','P2',1,2,null,'l2','p2',null,current_timestamp)",
                ind + "(3,'N3','P3',null,null,77,'l3','p3',0,null)",          // sans régime
                ind + "(4,'N4','P4',1,1,null,'l4','p4',0,current_timestamp)", // TEMPO
                ind + "(5,'N5','P5',1,2,null,null,null,0,current_timestamp)", // sans login
                ind + "(6,'N6','P6',1,2,null,'l6','p6',1,current_timestamp)", // inactif sur le WEB
                "insert into PORTE_MONNAIE (ID,INDIVIDU,SERVICE,SOUS_SERVICE,TRIMESTRE,ANNEE,PREPAIEMENT,RESPECT_REGIME,PAYE,CONSOMME) values (201,2,1,2,1,2026,1,1,30,null)",   // CONSOMME : les passages 9101 et 9102
                "insert into FINANCES (ID,INDIVIDU,MONTANT,REFERENCE,DATE_ENCAISSEMENT,TYPE_ENREG) values (1,2,30,'CHQ12',current_timestamp,1)",
                "insert into VENTILATION (ID,ENCAISSEMENT,PORTE_MONNAIE,MONTANT) values (1,1,201,30)",
                pas + "(9101,2,201,current_date - 1,null,4,10,3.50,0,0,null,current_date + 2)", // réservation WEB à venir
                pas + "(9102,2,201,current_date - 1,null,4,10,3.50,0,0,null,current_date)",     // validée par 9003
                pas + "(9103,2,201,current_date - 1,null,4,10,3.50,5,0,null,current_date + 3)", // refusée
                pas + "(9003,2,201,current_date,'1899-12-30 12:00',1,10,0,0,0,9102,null)",
                "insert into RESA_WEB (ID,ID_OCS,INDIVIDU,ENREGISTRER,JOURHEUREOFRESA) values (55,9101,2,1,current_timestamp)" })
                C.Exec(s);
        }

        public void Dispose()
        {
            // Closes the fixture connection, then clears the Firebird pools so no pooled
            // connection stays open on the database after the class.
            C.Disconnect();
            FbConnection.ClearAllPools();
        }
    }

    /// <summary>Les envois d'OCSSynchro au portail (élèves, paramètres généraux, journal, outils de test), par SynchroManager.</summary>
    [Collection("OCSSynchro")]
    public class SynchroEnvoiTests : IClassFixture<SynchroEnvoiDb>, IDisposable
    {
        readonly DataConnectionOCS c;
        readonly Portal portal = new Portal();
        readonly List<SynchroManager> managers = new List<SynchroManager>();

        public SynchroEnvoiTests(SynchroEnvoiDb db)
        {
            c = db.C;
            // createSingleton followed by the URL assignment sends every call of this test to the
            // test's own portal.
            ConfigSynchro.createSingleton(false);
            ConfigSynchro.config.urlWEBOCS = portal.Url;
            // Gives establishment 1 empty infos on the portal before any manager reads them.
            portal.Admin("/_set/etabInfos?etabID=1", "{}");
        }

        public void Dispose()
        {
            // dataLoader is a private field of SynchroManager, so reflection is used to reach each
            // manager's own connection and close it.
            foreach (SynchroManager m in managers)
                ((SynchroDataLoader)typeof(SynchroManager).GetField("dataLoader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m)).getDataConnection().Disconnect();
            portal.Dispose();
        }

        /// <summary>Manager construit comme OCSSynchro le fait, l'établissement relu en base (statique dans le programme).</summary>
        T New<T>(Func<T> f) where T : SynchroManager
        {
            // _etablissement is a private static cache in SynchroDataLoader. Clearing it before
            // the constructor runs makes the new manager load the establishment from the current
            // database instead of reusing one from an earlier test.
            typeof(SynchroDataLoader).GetField("_etablissement", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            T m = f();
            managers.Add(m);
            return m;
        }

        /// <summary>Tâche de fond (doTask_asynch) attendue jusqu'à sa fin.</summary>
        static void Tache(SynchroManager m, SynchroManager.TaskOptions o)
        {
            // Polls isBusy every 50 ms, up to 600 times (about 30 s); the assertion fails the test
            // if the task is still running after that.
            m.doTask_asynch(o);
            for (int i = 0; i < 600 && m.isBusy(); i++) Thread.Sleep(50);
            Assert.False(m.isBusy());
        }


        /// <summary>
        /// Returns the values of the named child elements in the given order; a missing child
        /// throws instead of failing with a message.
        /// </summary>
        static string[] V(XElement e, params string[] cles) { return cles.Select(k => e.Element(k).Value).ToArray(); }

        /// <summary>
        /// Part returns what the portal stored for a part name, and Efface deletes that part's json
        /// file so the next read only sees new data.
        /// </summary>
        string Part(string part) { return portal.Store(part); }
        void Efface(string part) { File.Delete(Path.Combine(portal.DataDir, part + ".json")); }

        /// <summary>Ids des élèves reçus par le portail pendant l'envoi.</summary>
        int[] Envoyes(Action envoi)
        {
            Efface("eleves");
            envoi();
            XElement e = Portal.Json(Part("eleves"), "1");
            // When nothing was stored for establishment "1", e is null and the result is empty.
            // Otherwise the ids are sorted, so the assertions do not depend on send order.
            return e == null ? new int[0] : e.Elements().Select(x => int.Parse(x.Element("id").Value)).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void Selection_des_eleves_envoyes()
        {
            // A plain SynchroManager makes the direct sends, and a SynchroManagerSendEleves runs
            // the background task with options.
            SynchroManager m = New(() => new SynchroManager(true));
            SynchroManagerSendEleves w = New(() => new SynchroManagerSendEleves(0, true, false));
            // comme OCSSynchroForm.sendElevesAsynch, menu « avec TEMPO et sans régime » coché
            Func<bool, SynchroManager.TaskOptions> avecTempo = deja => {
                // Starts from the parameters derived from the establishment infos. deja then sets
                // alreadyConnectedOnly, and noSendTempoAndSansRegime is set to false so TEMPO and
                // no-regime pupils are included.
                SynchroManager.TaskOptions o = new SynchroManager.TaskOptions { sendParams = SynchroDataLoader.getSendParamsFromEtablissementInfos() };
                o.sendParams.alreadyConnectedOnly = deja; o.sendParams.noSendTempoAndSansRegime = false; return o; };
            // 5 (sans login) et 6 (inactif) jamais ; 3 (sans régime) et 4 (TEMPO) seulement sur demande
            Assert.Equal(new[] { 1, 2 }, Envoyes(() => m.sendEleves(false)));
            Assert.Equal(new[] { 2 }, Envoyes(() => m.sendEleves(true)));
            Assert.Equal(new[] { 1, 2, 3, 4 }, Envoyes(() => Tache(w, avecTempo(false))));
            Assert.Equal(new[] { 2, 4 }, Envoyes(() => Tache(w, avecTempo(true))));
            // un badge ou une clause where : l'élève visé seulement, connecté ou non
            Assert.Equal(new[] { 3 }, Envoyes(() => m.sendEleve_byBadge(77)));
            Assert.Equal(new[] { 1 }, Envoyes(() => m.sendEleves(" individu.id = 1", true)));

            // OCSWEB_LOAD_INDIVIDU : jamais envoyé ou changé depuis l'envoi, avec un login ; DATE_SEND renseignée ensuite
            foreach (string v in new[] { "1,null,null", "2,'2020-01-02','2020-01-01'", "3,'2020-01-01','2020-01-02'", "5,null,null" })
                c.Exec("insert into OCSWEB_LOAD_INDIVIDU (INDIVIDU,DATE_SEND,DATE_CHANGE) values (" + v + ")");
            // Trace of the rows: 1 was never sent, 2 was sent after its change, 3 changed after it
            // was sent and 5 has no login. That gives {1, 3}.
            SynchroManagerSendElevesAskLoad a = New(() => new SynchroManagerSendElevesAskLoad(0));
            a.stop(); // manager périodique : pas de relance après chaque tâche
            Assert.Equal(new[] { 1, 3 }, Envoyes(() => Tache(a, null)));
            // Both sent rows now carry today's DATE_SEND.
            Assert.Equal(2, c.SelectInt("select count(*) from OCSWEB_LOAD_INDIVIDU where INDIVIDU in (1,3) and DATE_SEND >= current_date"));
            // A second run finds no row to send, so the portal receives no eleves part.
            Assert.Empty(Envoyes(() => Tache(a, null)));
        }

        [Fact]
        public void Envoi_des_eleves_sans_copie_des_donnees_hors_du_programme()
        {
            // A fresh temporary directory becomes the working directory during the send, and the
            // original directory is remembered so it can be restored.
            string dir = Path.Combine(Path.GetTempPath(), "ocs_envoi_" + Guid.NewGuid().ToString("N")), courant = Directory.GetCurrentDirectory();
            Directory.CreateDirectory(Path.Combine(dir, "d:"));   // le lecteur D: de Windows, vu de Mono (MONO_IOMAP)
            Directory.SetCurrentDirectory(dir);
            try
            {
                Assert.Equal(new[] { 1, 2 }, Envoyes(() => New(() => new SynchroManager(true)).sendEleves(false)));
                // No file at all under dir, including under "d:", shows the send wrote nothing
                // relative to the working directory.
                Assert.Empty(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            }
            finally
            {
                // The working directory is restored before the delete, so later tests run in the
                // original directory.
                Directory.SetCurrentDirectory(courant);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Contenu_d_un_eleve_envoye()
        {
            SynchroManager m = New(() => new SynchroManager(true));
            m.sendEleve_byID(2);
            // The path "1", "2" selects establishment 1, pupil 2 in the stored eleves part.
            XElement e = Portal.Json(Part("eleves"), "1", "2");
            // Every with* flag is 1 because the OCSWEB row has RESA, PASSAGE, ABSENCE and
            // ENCAISSEMENT at 1.
            Assert.Equal(new[] { "N2", "l2", "p2", "1", "1", "1", "1" }, V(e, "nom", "login_init", "password_init", "withEncaissements", "withPassages", "withResa", "withPresences"));

            XElement pm = Portal.Json(Part("eleves"), "1", "2", "portemonnaies", 0);
            // Solde 23 is PAYE 30 minus the two 3.50 passages 9101 and 9102 counted in CONSOMME:
            // 30 − 7 = 23.
            Assert.Equal(new[] { "1", "0", "2", "23", "3.5" }, V(pm, "service", "sous_service", "sous_service_actif", "solde", "montant"));

            XElement enc = e.Element("encaissements").Elements().Single();
            Assert.Equal(new[] { "1", "CHQ12", "30.00" }, V(enc, "id_ocs", "reference_CMD", "montant"));
            Assert.Equal("30.00", enc.Element("ventilations").Elements().Single().Element("montant").Value);

            // le passage du jour compte la réservation qu'il valide
            XElement p = e.Element("passagesSynchro").Elements().Single().Element("passages").Elements().Single();
            // 9003 is stored with MONTANT 0 and RESERVATION 9102; the amount sent, 3.50, is that
            // of 9102.
            Assert.Equal(new[] { "9003", "3.50", DateTime.Today.ToString("yyyy-MM-dd") + " 12:00:00" }, V(p, "id_ocs", "montant", "dateheure"));

            // semaine courante, du lundi au dimanche : présent aujourd'hui seulement
            List<XElement> pr = e.Element("presences").Elements().ToList();
            // Seven days are sent; the only present one is today at 12:00, from passage 9003.
            Assert.Equal(7, pr.Count);
            Assert.Equal(new[] { DateTime.Today.ToString("yyyy-MM-dd") + " 12:00:00" },
                pr.Where(x => x.Element("ispresent").Value == "1").Select(x => x.Element("jour").Value + " " + x.Element("heure_passage").Value));

            // ni la réservation validée, ni la refusée
            XElement r = e.Element("reservations").Elements().Single();
            // Only 9101 remains, since 9102 is validated by 9003 and 9103 has REFUS 5. Its id 55
            // comes from the RESA_WEB row whose ID_OCS is 9101, and its meal date is today + 2.
            Assert.Equal(new[] { "9101", "55", "1", "3.50", DateTime.Today.AddDays(2).ToString("yyyy-MM-dd") + " 00:00:00" },
                V(r, "id_ocs", "id", "isResaWEB", "montant", "dateHeure_repasResa"));

            // « logins et soldes » : les porte-monnaie seulement, quel que soit l'affichage de l'établissement
            SynchroManager.TaskOptions o = SynchroManager.TaskOptions.sendElevesAllLogins();
            o.sendParams.noSendTempoAndSansRegime = false;
            Tache(New(() => new SynchroManagerSendEleves(0, true, false)), o);
            e = Portal.Json(Part("eleves"), "1", "2");
            // The solde is still 23, but every with* flag is 0 and reservations is read back with
            // type "null", that is, a JSON null.
            Assert.Equal("23", e.Element("portemonnaies").Elements().Single().Element("solde").Value);
            Assert.Equal(new[] { "0", "0", "0", "0" }, V(e, "withEncaissements", "withPassages", "withResa", "withPresences"));
            Assert.Equal("null", (string)e.Element("reservations").Attribute("type"));
        }

        [Fact]
        public void Parametres_generaux_envoyes_sur_demande()
        {
            // Both tables are emptied first, so only the rows inserted here are sent.
            c.Exec("delete from CONGE");
            c.Exec("delete from RESA_JOURS");
            c.Exec("insert into CONGE (DEBUT,FIN,DESIGNATION) values ('2026-10-17','2026-11-02','Toussaint')");
            // lundi 8 h → vendredi 10 h, pour réserver le lundi
            c.Exec("insert into RESA_JOURS (DEBUT,FIN,JOUR_RESERVER,PRESTATION) values ('1899-12-31 08:00','1900-01-04 10:00',1,10)");
            SynchroManager m = New(() => new SynchroManager(true));
            // Each send returns true when the portal accepted it.
            Assert.True(m.sendConges());
            Assert.True(m.sendResasJours());
            Assert.True(m.sendPelmenoParams(false));

            XElement cg = Portal.Json(Part("conges"), "1", 0);
            Assert.Equal(new[] { "2026-10-17", "2026-11-02", "Toussaint" }, V(cg, "debut", "fin", "designation"));
            XElement rj = Portal.Json(Part("resasjours"), "1", 0);
            Assert.Equal(new[] { "1", "1", "5", "08:00:00", "10:00:00", "MIDI" },
                V(rj, "jour_reserver", "jour_debut", "jour_fin", "heure_debut", "heure_fin", "prestation_designation"));
            XElement pp = Portal.Json(Part("PelmenoParams"), "1");
            // 21 is the N_JOURS_APRES value that the other general-parameters test puts back at
            // its end.
            Assert.Equal(new[] { "21", "0", "2026", "1" }, V(pp, "NJourResa", "NJourResaAvant", "anneecourante", "trimestrecourant"));
        }

        [Fact]
        public void Parametres_generaux_envoyes_par_la_verification_seulement_s_ils_changent()
        {
            c.Exec("delete from CONGE");
            c.Exec("delete from RESA_JOURS");
            // Clearing the signatures makes the first successful check see congés and reservation
            // days as changed.
            c.Exec("update OCSWEB set CONGE_SIGN = null, RESA_JOURS_SIGN = null");
            c.Exec("insert into CONGE (DEBUT,FIN,DESIGNATION) values ('2026-12-19','2027-01-03','Noel')");
            c.Exec("insert into RESA_JOURS (DEBUT,FIN,JOUR_RESERVER,PRESTATION) values ('1899-12-31 08:00','1900-01-04 10:00',1,10)");
            SynchroManagerCheckGeneralParams m = New(() => new SynchroManagerCheckGeneralParams(0, true));

            // portail injoignable : rien n'est marqué envoyé, la vérification suivante réessaie
            ConfigSynchro.config.urlWEBOCS = "http://127.0.0.1:1/OCS/synchro.php";
            Tache(m, null);
            // CONGE_SIGN is still null after the failed send, and the URL is then restored so the
            // next Tache reaches the portal.
            Assert.True(c.Select("select CONGE_SIGN from OCSWEB").Rows[0].IsNull(0));
            ConfigSynchro.config.urlWEBOCS = portal.Url;
            Tache(m, null);
            Assert.Equal("Noel", Portal.Json(Part("conges"), "1", 0, "designation").Value);
            Assert.Equal("1", Portal.Json(Part("resasjours"), "1", 0, "jour_reserver").Value);
            // After this check congés and reservation days are on the portal, while PelmenoParams
            // is absent.
            Assert.Null(Portal.Json(Part("PelmenoParams"), "1"));

            // sans changement rien ne part ; un changement n'envoie que sa partie
            Efface("conges"); Efface("resasjours");
            // Only N_JOURS_APRES changes here, so only PelmenoParams is sent, with 30.
            c.Exec("update PARAM_RESA set N_JOURS_APRES = 30");
            Tache(m, null);
            Assert.Equal("30", Portal.Json(Part("PelmenoParams"), "1", "NJourResa").Value);
            Assert.Null(Portal.Json(Part("conges"), "1"));
            Efface("PelmenoParams");
            c.Exec("insert into CONGE (DEBUT,FIN,DESIGNATION) values ('2027-02-13','2027-03-01','Hiver')");
            Tache(m, null);
            // Two entries, Noel and Hiver: the whole list of congés is sent again, not only the
            // new row.
            Assert.Equal(2, Portal.Json(Part("conges"), "1").Elements().Count());
            Assert.Null(Portal.Json(Part("resasjours"), "1"));
            Assert.Null(Portal.Json(Part("PelmenoParams"), "1"));
            // Restores 21, which Parametres_generaux_envoyes_sur_demande expects for NJourResa.
            c.Exec("update PARAM_RESA set N_JOURS_APRES = 21");
        }

        [Fact]
        public void Fichier_log_envoye_a_recevoir_files()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ocs_log_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Routes the console log to OCSSynchro.log in dir, so the log send has a file to
                // read.
                QUAMERAConsole.Create(Path.Combine(dir, "OCSSynchro.log"), false, true, QUAMERAConsole.LogLevel.Info, 300, false);
                QUAMERAConsole.WriteLine("ligne du journal à envoyer");
                Tache(New(() => new SynchroManagerSendLogFile(0, true)), null);
            }
            finally { QUAMERAConsole.Create(null, true, false, QUAMERAConsole.LogLevel.Info, 300, true); }

            // The portal keeps the file under synchro.1.local.log. The check on dir below shows
            // the copy made for the send has been removed.
            XElement f = Portal.Json(Part("files"), 0);
            Assert.Equal("synchro.1.local.log", f.Element("name").Value);
            Assert.Contains("ligne du journal à envoyer", File.ReadAllText(Path.Combine(portal.DataDir, "files", "synchro.1.local.log")));
            // la copie envoyée est effacée, le journal reste
            Assert.Equal(new[] { "OCSSynchro.log" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Erreur_http_envoyee_a_erreur_php()
        {
            // The portal's erreurs part receives the program, the establishment, the message and
            // the machine name.
            New(() => new SynchroManager(true)).sendErrorToHttpServeur("message d'erreur de test");
            XElement e = Portal.Json(Part("erreurs"), 0);
            Assert.Equal(new[] { "OCSSynchro", "1", "message d'erreur de test", Environment.MachineName },
                V(e, "programme", "etab", "msg", "computer"));
        }

        [Fact]
        public void Session_debug_et_maintenance_basculees_sur_le_portail()
        {
            SynchroManager m = New(() => new SynchroManager(true));
            // Each toggle is checked right after it is made: debug is stored per establishment as
            // "true"/"false", and maintenance once for the portal as "1"/"0".
            m.setDebugModeForWebSession(true);
            Assert.Equal("true", Portal.Json(Part("etabs"), "1", "debug").Value);
            m.maintenanceMode(true);
            Assert.Equal("1", Portal.Json(Part("portail"), "maintenance").Value);
            m.setDebugModeForWebSession(false);
            Assert.Equal("false", Portal.Json(Part("etabs"), "1", "debug").Value);
            m.maintenanceMode(false);
            Assert.Equal("0", Portal.Json(Part("portail"), "maintenance").Value);
        }

        [Fact]
        public void Tests_POST_et_GET_reponses_du_portail_au_journal()
        {
            SynchroManager m = New(() => new SynchroManager(true));
            List<string> log = new List<string>();
            // Adding under a lock keeps the list consistent if OnText is raised from more than one
            // thread.
            MsgEventHandler h = (s, e) => { lock (log) log.Add(e.msg); };
            // The handler is removed in finally, so later tests do not append to this list.
            QUAMERAConsole.OnText += h;
            try
            {
                // Four calls here must produce four "Reponse serveur : " lines in the log.
                m.sendPost_test1();
                m.sendPost_2("test", "valeur");
                m.sendTest_GET();
                m.test_sendGet();
            }
            finally { QUAMERAConsole.OnText -= h; }
            // chaque envoi écrit la réponse du portail au journal
            Assert.Equal(4, log.Count(l => l.Contains("Reponse serveur : ")));
        }
    }
}
