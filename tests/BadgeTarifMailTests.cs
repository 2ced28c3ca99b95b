/*
 * Tests of forgotten-badge tickets, tariffs and prestations, general parameters, the BADGE table
 * and zone anti-passback, mail sending and binary serialization. Each class uses its own small
 * database from TestDatabase.Create. Where several facts of a class need the same rows, a Lazy
 * builds the database once on first use. The mail tests run a local one-connection SMTP listener
 * on a free loopback port and assert on the raw dialogue it recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MIVENIX;
using Xunit;

namespace Tests
{
    public class BadgeOubliTests
    {
        // Instance propre à cette base : le singleton est partagé par les autres classes de test.
        class BadgeOubliBase : BadgeOubliControl { public BadgeOubliBase(DataConnectionOCS c) : base(c) { } }

        [Fact]
        public void Ticket_puis_controle_du_mot_de_passe_et_du_quota()
        {
            // Regime 1 allows two tickets and individual 11 has no regime. The BADGE_OUBLI_PARAMS
            // row holds a second password, accepted below with no badge when an individual id is
            // given.
            DataConnectionOCS c = TestDatabase.Create("badgeoubli",
                "insert into REGIME (ID, BADGE_OUBLI_N_MAX) values (1, 2)",
                "insert into INDIVIDU (ID, BADGE, REGIME, BADGE_OUBLI_PASS) values (10, 12345, 1, 'secret')",
                "insert into INDIVIDU (ID, BADGE, REGIME, BADGE_OUBLI_PASS) values (11, 23456, null, 'secret')",
                "insert into BADGE_OUBLI_PARAMS values ('adm')");
            BadgeOubliControl b = new BadgeOubliBase(c);
            Assert.True(b.active);

            string ticket = b.createBadgeOubliTicket(10);
            // The ticket text is compared exactly and maps back to individual 10; a ticket absent
            // from the base maps to 0 instead of throwing.
            Assert.Equal("993000000145", ticket);
            Assert.Equal(10, b.BadgeOubli_getIndividu(ticket));
            Assert.Equal(0, b.BadgeOubli_getIndividu("993000009945"));

            // Neither call throws: first badge 12345 with its own password, then no badge with the
            // other password and id 10.
            b.checkBadgeOubli("12345", "secret", 0);
            b.checkBadgeOubli(null, "adm", 10);
            Assert.Equal(codeAcces.BADGEOUBLI_BADPASS, Assert.Throws<AccesException>(() => b.checkBadgeOubli("12345", "faux", 0)).Code);
            // sans régime : refus contrôlé
            Assert.Equal(codeAcces.BADGEOUBLI_QUOTA_ATTEINT, Assert.Throws<AccesException>(() => b.checkBadgeOubli(null, "secret", 11)).Code);

            // Deuxième ticket : le quota de 2 du régime est atteint.
            b.createBadgeOubliTicket(10);
            // Two tickets now exist for individual 10 against a maximum of 2, so both a check and
            // a third ticket are refused.
            Assert.Equal(codeAcces.BADGEOUBLI_QUOTA_ATTEINT, Assert.Throws<AccesException>(() => b.checkBadgeOubli("12345", "secret", 0)).Code);
            Assert.Equal(codeAcces.BADGEOUBLI_QUOTA_ATTEINT, Assert.Throws<AccesException>(() => b.createBadgeOubliTicket(10)).Code);

            // Once the first ticket is marked as passed, looking it up throws instead of returning
            // its individual.
            b.BadgeOubli_SetPassage(c, ticket);
            Assert.Equal(codeAcces.BADGEOUBLI_BADGE_DEJA_UTILISE, Assert.Throws<AccesException>(() => b.BadgeOubli_getIndividu(ticket)).Code);
        }
    }

    public class TarifPrestationTests
    {
        /// <summary>
        /// Built on first use and kept for both facts of the class; tariff 100 gives TARIF1 and
        /// TARIF2 different values so the amount chosen can be told apart.
        /// </summary>
        static readonly Lazy<DataConnectionOCS> Db = new Lazy<DataConnectionOCS>(() => TestDatabase.Create("tarif",
            "insert into REGIME (ID) values (1)",
            "insert into INDIVIDU (ID, BADGE, REGIME) values (10, 12345, 1)",
            "insert into PRESTATION (ID, SERVICE) values (1, 1)", "insert into PRESTATION (ID, SERVICE) values (3, 1)",
            "insert into PRESTATION (ID, SERVICE) values (4, 1)", "insert into PRESTATION (ID, SERVICE) values (5, 5)",
            "insert into TARIF (ID, REGIME, PRESTATION, ANNEE, TARIF1, TARIF2, FORFAIT_TICKET, PREPAIEMENT, DEBIT_RESA, NB_JOUR_SEM, DAYS_RESA_BLOQUANT) values (100, 1, 1, 2026, 3.50, 4.00, 2, 1, 1, 4, '1100000')",
            "insert into TARIF (ID, REGIME, PRESTATION, ANNEE, TARIF1, FORFAIT_TICKET) values (101, 1, 5, 2026, 1.00, 2)",
            "insert into TARIF (ID, REGIME, PRESTATION, ANNEE, TARIF1, FORFAIT_TICKET) values (102, 1, 3, 2025, 300, 1)", // autre année
            "insert into REPAS (ID, HEURE_DEBUT, HEURE_FIN) values (2, '1899-12-30 11:00', '1899-12-30 14:00')",
            "insert into REPAS (ID, HEURE_DEBUT, HEURE_FIN) values (4, '1899-12-30 18:00', '1899-12-30 21:00')",
            "insert into ACCES (ID, REGROUPEMENT, VALEUR) values (1, 1, 1)", "insert into ACCES (ID, REGROUPEMENT, VALEUR) values (2, 1, 3)",
            "insert into ACCES (ID, REGROUPEMENT, VALEUR) values (3, 1, 4)",
            "insert into HEURE_ACCES values (1, '1899-12-30 11:30', '1899-12-30 13:30')",
            "insert into HEURE_ACCES values (2, '1899-12-30 18:30', '1899-12-30 20:00')",
            "insert into HEURE_ACCES values (3, '1899-12-30 12:00', '1899-12-30 13:00')"));

        [Fact]
        public void Tarifs_du_regime_et_de_l_individu()
        {
            DataConnectionOCS c = Db.Value;
            if (CheckAccesGeneralParams.generalParams == null) CheckAccesGeneralParams.generalParams = new CheckAccesGeneralParams();

            Tarif t = new Tarif();
            // With these arguments the expected amount is 4.00, which is TARIF2 of tariff 100, and
            // FORFAIT_TICKET 2 gives Forfait false.
            t.LoadFromBase(c, 2, 1, 1);
            Assert.Equal(new object[] { 100, 4.00m, false, true, true, 4, Tarif.PaiementType.prepaiement },
                new object[] { t.id, t.Montant, t.Forfait, t.Prepaiement, t.debitResa, t.NJoursSemaine, t.paiementType });
            Assert.True(t.resaBloquant(new DateTime(2026, 10, 6)));   // mardi
            Assert.False(t.resaBloquant(new DateTime(2026, 10, 7)));  // mercredi

            Tarif ti = new Tarif();
            // Looked up by individual 10 and prestation 5, it reaches tariff 101 of regime 1 at
            // 1.00.
            ti.LoadFromBase_individu(c, 1, 10, 5);
            Assert.True(ti.id == 101 && ti.Montant == 1.00m);
            // Loading by id also finds tariff 102 of the other year; its FORFAIT_TICKET 1 gives
            // Forfait true, with the 300 amount.
            ti.loadFromBase(c, 102, 1);
            Assert.True(ti.Forfait && ti.Montant == 300m);
            // Arguments that match no TARIF row throw tarifNotFound rather than leave an empty
            // tariff.
            Assert.Equal(codeAcces.tarifNotFound, Assert.Throws<AccesException>(() => new Tarif().LoadFromBase(c, 1, 9, 1)).Code);

            // All three tariffs of regime 1 are returned, including 102 of the other year; ids are
            // sorted for a stable comparison.
            Assert.Equal(new[] { 100, 101, 102 }, Tarif.getTarifsRestoIndividu(c, 10, 1).Select(x => x.id).OrderBy(x => x));
            Assert.True(Tarif.hasTarifTicket(c, 10));
            Assert.False(Tarif.hasTarifForfait(c, 10));
            Assert.True(Tarif.hasTarifCafet(c, 10));
            Assert.Equal(2, Tarif.getTarifTicketForfaitOfPrestation(c, 10, 1));
        }

        [Fact]
        public void Prestations_et_repas_par_les_heures_d_acces()
        {
            DataConnectionOCS c = Db.Value;
            // Access 2, with VALEUR 3, has hours 18:30-20:00 inside meal 4's 18:00-21:00, which is
            // the pairing both lookups expect.
            Assert.Equal(3, Prestation.getPrestationOfRepas(c, 4, true));
            Assert.Equal(4, Prestation.getRepasOfPrestation(c, 3));
            // Midi : prestations 1 et 4 se chevauchent avec le repas 2.
            Assert.Equal(1, Prestation.getPrestationOfRepasMidi(c, false));
            // With true, the ambiguity raises a plain Exception, while getPrestationOfRepas on
            // meal 2 reports it as an AccesException with repasNonDetermine.
            Assert.Throws<Exception>(() => Prestation.getPrestationOfRepasMidi(c, true));
            Assert.Equal(codeAcces.repasNonDetermine, Assert.Throws<AccesException>(() => Prestation.getPrestationOfRepas(c, 2, true)).Code);
            // Réservations de la prestation 1 sur les lecteurs 1 et 2 : une seule prestation, vue du lecteur 3.
            c.Exec("insert into RESA_JOURS (PRESTATION, LECTEUR) values (1, 1)");
            // These rows go into the shared lazy database, so they remain for the other fact of
            // the class.
            c.Exec("insert into RESA_JOURS (PRESTATION, LECTEUR) values (1, 2)");
            Assert.Equal(1, Prestation.getPrestationOfRepasMidi_IfExistsIn_ResaJours(c, 3, true));
        }

        // Dans un AppDomain à part : les réglages sont statiques, et les autres classes tournent en même temps.
        public class ChargementParams : MarshalByRefObject
        {
            /// <summary>
            /// Runs in the other domain: MarshalByRefObject lets the call cross over, and only the
            /// object array of plain values comes back.
            /// </summary>
            public object[] Charger()
            {
                DataConnectionOCS c = TestDatabase.Create("params",
                    "update PARAM_APPLI set BOISSONADD = 1, RESTO_USE_MAX_PASS = 1",
                    "update PARAMETRES_GENERAUX set TRIMESTRECOURANT = 2, BLOQUER_DEBITEUR_FORFAIT = 1",
                    "insert into CALENDRIER_ACCES values (10, DATE '2026-10-01', 1)",
                    "insert into PARAM_CHECKACCES values (0, 1, 0, '2026-01-05 10:00')");
                GeneralParams.loadGeneralParams(c);
                CheckAccesGeneralParams g = CheckAccesGeneralParams.generalParams;
                // Slot 9 is expected to be false, because no change is reported right after
                // loading; slot 10 starts false and is set below.
                object[] r = { TrimestreInfo.trimestreInfo.trimestre, g.calendrierIsActif(), g.boissonAdd, g.restoUseMaxPass, g.bloquer_debiteur_forfait,
                    g.ATBActif, g.resaNJoursApres, g.NotCheckDroit, g.NotCheckAcces, g.loadNotCheckFromBaseIfChange(c), false };
                // NOTCHECKACCES is set and LASTCHANGE is moved a day later, so the next call must
                // report a reload and bring the new flag.
                c.Exec("update PARAM_CHECKACCES set NOTCHECKACCES = 1, LASTCHANGE = '2026-01-06 10:00'");
                r[10] = g.loadNotCheckFromBaseIfChange(c) && g.NotCheckAcces;
                return r;
            }
        }

        [Fact]
        public void Chargement_des_parametres_generaux()
        {
            AppDomain d = AppDomain.CreateDomain("params", null, AppDomain.CurrentDomain.SetupInformation);
            ChargementParams ch = (ChargementParams)d.CreateInstanceAndUnwrap(typeof(ChargementParams).Assembly.FullName, typeof(ChargementParams).FullName);
            // 2 is the current trimester; 21 for resaNJoursApres is not set by the SQL here.
            Assert.Equal(new object[] { 2, true, true, true, true, false, 21, true, false, false, true }, ch.Charger());
        }
    }

    public class BadgeTableZoneTests
    {
        /// <summary>
        /// Badge 12345 is stored under code '776426785' for individual 10, and the technical badge
        /// has type 2, function 4 and no individual. Zone 1 carries 60 and 1, read back as
        /// ATBdelaySec and ATBNpassagesMax, and reader 1 is an entry reader of zone 1.
        /// </summary>
        static readonly Lazy<DataConnectionOCS> Db = new Lazy<DataConnectionOCS>(() => TestDatabase.Create("badgetable",
            "insert into REGIME (ID, ANTI_PASS_BACK) values (1, 1)",
            "insert into INDIVIDU (ID, BADGE, REGIME) values (10, 12345, 1)",
            "insert into BADGE (BADGE, BADGE_NUM, TYPE_BADGE, INDIVIDU) values (12345, '776426785', 0, 10)",
            "insert into BADGE (BADGE, BADGE_NUM, FONCTION_BADGES_TECH, TYPE_BADGE) values (0, '99887766', 4, 2)",
            "insert into ZONE values (1, 60, 1)",
            "insert into LECTEUR (ID, ENTREE, ZONE) values (1, 1, 1)"));

        [Fact]
        public void Table_BADGE_code_lu_et_numero()
        {
            DataConnectionOCS c = Db.Value;
            if (Badge.badgeParams == null) Badge.badgeParams = new BadgeParams();
            // Code lu avec des zéros de tête : retrouvé sans eux.
            Badge b = BadgeTable.getBadgeNumFromTableBADGE(c, "0000776426785");
            // badgeLu keeps the code exactly as read, while num and individuTableBadge come from
            // the BADGE and INDIVIDU columns of the matched row.
            Assert.Equal(new object[] { "0000776426785", 12345, 10, BadgeType.BadgeClient },
                new object[] { b.badgeLu, b.num, b.individuTableBadge, b.Type });
            Badge tech = BadgeTable.getBadgeNumFromTableBADGE(c, "99887766");
            Assert.True(tech.Fonction == BadgeFonction.FB_CleControleAcces && tech.Type == BadgeType.BadgeTechnique);
            Assert.Null(BadgeTable.getBadgeNumFromTableBADGE(c, "55555555"));
            // Code d'un seul caractère, sans contrôle du modulo : aucun badge n'y répond.
            Assert.Null(BadgeTable.getBadgeNumFromTableBADGE(c, "5"));
            // The reverse lookup from badge 12345 gives the stored code, without the leading zeros
            // used above.
            Assert.Equal("776426785", BadgeTable.getBadgeLuFromBadgeIndiv(c, 12345));
        }

        [Fact]
        public void Decrypte_les_deux_entrelacements()
        {
            // Dernier chiffre 0..4 puis 5..9 : les deux entrelacements.
            Assert.Equal("264501", Cryptage.Decrypte("008063"));
            Assert.Equal("472085", Cryptage.Decrypte("835337"));
        }

        [Fact]
        public void Anti_passback_de_la_zone_du_lecteur()
        {
            DataConnectionOCS c = Db.Value;
            // The zone is found through reader 1's ZONE column, and its ENTREE value of 1 gives
            // entree true; an unknown reader gives null.
            Zone z = Zone.createFromlecteur(1, c);
            Assert.Equal(new object[] { 1, 60, 1, true }, new object[] { z.zoneID, z.ATBdelaySec, z.ATBNpassagesMax, z.entree });
            Assert.Null(Zone.createFromlecteur(99, c));

            Assert.True(z.checkATB(10, 1, c));
            // One unrefused passage now in the zone reaches its maximum of 1 within the 60-second
            // delay, so the next entry is refused.
            c.Exec("insert into PASSAGE (ID, INDIVIDU, JOUR, HEURE, LECTEUR, PRESTATION, REFUS, FORCED) values (1, 10, CURRENT_DATE, CURRENT_TIMESTAMP, 1, 1, 0, 0)");
            Assert.False(z.checkATB(10, 1, c));
        }
    }

    public class MailTests
    {
        // Serveur SMTP minimal : une connexion, tout ce qui est reçu est gardé ; STARTTLS est refusé.
        static Task ServeurSmtp(TcpListener ecoute, StringBuilder recu)
        {
            // The listener is started before returning so the caller can read the bound port and
            // connect at once.
            ecoute.Start();
            return Task.Run(() =>
            {
                // Only one client is accepted; the task ends when it quits, disconnects or asks
                // for STARTTLS.
                using (TcpClient client = ecoute.AcceptTcpClient())
                {
                    NetworkStream ns = client.GetStream();
                    StreamReader r = new StreamReader(ns);
                    // SMTP lines end in CRLF and each reply has to reach the client at once, hence
                    // NewLine and AutoFlush.
                    StreamWriter w = new StreamWriter(ns) { AutoFlush = true, NewLine = "\r\n" };
                    w.WriteLine("220 test");
                    // data is true between DATA and the lone dot line; the lines in between are
                    // recorded but not answered.
                    bool data = false;
                    string ligne;
                    while ((ligne = r.ReadLine()) != null)
                    {
                        recu.AppendLine(ligne);
                        if (data) { if (ligne == ".") { data = false; w.WriteLine("250 OK"); } }
                        else if (ligne.StartsWith("DATA", StringComparison.OrdinalIgnoreCase)) { data = true; w.WriteLine("354 go"); }
                        else if (ligne.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase)) { w.WriteLine("221 bye"); break; }
                        else if (ligne.StartsWith("STARTTLS", StringComparison.OrdinalIgnoreCase)) { w.WriteLine("454 TLS indisponible"); break; }
                        else w.WriteLine("250 OK");
                    }
                }
            });
        }

        [Fact]
        public void Envoi_par_le_serveur_de_PARAM_MAIL()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint once
            // Start has run.
            TcpListener ecoute = new TcpListener(IPAddress.Loopback, 0);
            StringBuilder recu = new StringBuilder();
            Task serveur = ServeurSmtp(ecoute, recu);
            int port = ((IPEndPoint)ecoute.LocalEndpoint).Port;
            // Only the host and port are set; the sender checked below comes from the PARAM_MAIL
            // row the database starts with.
            DataConnectionOCS c = TestDatabase.Create("mail", "update PARAM_MAIL set HOST = '127.0.0.1', PORT = " + port);

            SendMailOCS m = new SendMailOCS();
            m.LoadConfig(c);
            m.send("parent@ecole.test", "Mot de passe OCS", "Votre mot de passe : abc123", false);
            // Wait gives false after 5 seconds if the dialogue never ended; Stop runs before the
            // asserts, so the port is freed even when they fail.
            bool fini = serveur.Wait(5000);
            ecoute.Stop();
            Assert.True(fini);
            string s = recu.ToString();
            Assert.Contains("MAIL FROM:<ocs@localhost>", s);
            Assert.Contains("RCPT TO:<parent@ecole.test>", s);
            Assert.Contains("Subject: Mot de passe OCS", s);
            Assert.Contains("Votre mot de passe : abc123", s);
        }

        [Fact]
        public void TLS_demande_STARTTLS_avant_le_message()
        {
            TcpListener ecoute = new TcpListener(IPAddress.Loopback, 0);
            StringBuilder recu = new StringBuilder();
            Task serveur = ServeurSmtp(ecoute, recu);
            // The static Send is called directly with TLS, without a database.
            SendMailOCS.Send(new Mail { host = "127.0.0.1", port = ((IPEndPoint)ecoute.LocalEndpoint).Port, from = "ocs@localhost",
                to = "parent@ecole.test", subject = "Mot de passe OCS", body = "Votre mot de passe : abc123", ssl = Mail.SSlType.TLS });
            bool fini = serveur.Wait(5000);
            ecoute.Stop();
            Assert.True(fini);
            Assert.Contains("STARTTLS", recu.ToString());
            // The server answers STARTTLS with 454 and hangs up, so the body must never have been
            // sent in clear.
            Assert.DoesNotContain("abc123", recu.ToString());
        }
    }

    public class SerialisationTests
    {
        [Fact]
        public void IndividuResaInfos_et_ResaInfos_aller_retour_binaire()
        {
            // 1L << 40 is beyond int range, so the round trip shows that id_ocs travels as a
            // 64-bit value.
            ResaInfos r = new ResaInfos { id_web = 7, id_ocs = 1L << 40, prestation = 3, repas = 2, lecteur = 5, enregistrer = true, doDelete = true,
                codeRetour = codeAcces.repasNonDetermine, jourReserved = new DateTime(2026, 10, 6), jourOfResa = new DateTime(2026, 10, 1, 8, 30, 0) };
            IndividuResaInfos a = new IndividuResaInfos { codeRetour = codeAcces.BADGEOUBLI_BADPASS, dateheureServeur = new DateTime(2026, 10, 5, 11, 45, 0),
                individuInfos = new IndivInfoBase { ID = 10, Badge = "12345", NomPrenom = "DUPONT Jean", regime = 1, isForfait = true } };
            a.resas.Add(r);
            MemoryStream ms = new MemoryStream();
            a.Serialize(ms);
            ms.Position = 0;
            IndividuResaInfos b = new IndividuResaInfos();
            b.Deserialize(ms);

            // Ending at Length means Deserialize consumed exactly the bytes that Serialize wrote.
            Assert.Equal(ms.Length, ms.Position);
            IndivInfoBase i = b.individuInfos;
            ResaInfos q = (ResaInfos)b.resas[0];
            Assert.Equal(new object[] { a.codeRetour, a.dateheureServeur, 1, 10, "12345", "DUPONT Jean", 1, true,
                    7, 1L << 40, 3, 2, 5, true, true, r.codeRetour, r.jourReserved, r.jourOfResa },
                new object[] { b.codeRetour, b.dateheureServeur, b.resas.Count, i.ID, i.Badge, i.NomPrenom, i.regime, i.isForfait,
                    q.id_web, q.id_ocs, q.prestation, q.repas, q.lecteur, q.enregistrer, q.doDelete, q.codeRetour, q.jourReserved, q.jourOfResa });
        }
    }
}
