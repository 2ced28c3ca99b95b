/*
 * Tests the exchanges between SynchroManager and the portal in both directions. These cover
 * getting and checking the establishment's web ID, storing establishment infos, taking queued
 * encaissements and reservations into the Firebird database and acknowledging them, and handling
 * new logins. SynchroWebDb rebuilds the database once per class. Tests queue JSON on the portal
 * with portal.Admin, run a freshly built WebManager, then check both the database rows and what
 * the portal stored. Encaissement and Reservation build those JSON bodies in the date formats
 * SynchroClass defines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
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
    /// La base par défaut (out/PelmenoCSv2.ini) recréée une fois pour la classe : établissement 1 (ID WEB 1),
    /// prestation MIDI réservable (ticket 3,50 débité à la réservation), élèves 1 à 3 (3 a un login).
    /// </summary>
    public class SynchroWebDb : IDisposable
    {
        /// <summary>
        /// J is set once when the class loads, so every day offset in the fixture and in the tests
        /// refers to the same day.
        /// </summary>
        public static readonly DateTime J = DateTime.Today;
        /// <summary>
        /// Gives J + n days as an SQL literal; for example Jour(3) is the meal date of reservation
        /// 9001, three days ahead.
        /// </summary>
        public static string Jour(int n) { return QUAMERAFirebird.ToSQLJour(J.AddDays(n)); }
        public readonly DataConnectionOCS C;

        public SynchroWebDb()
        {
            TestDatabase.Recreate();
            C = new DataConnectionOCS();
            List<string> sql = new List<string> {
                "update PARAM_RESA set N_JOURS_APRES = 14",
                "insert into REGIME (ID,RESA_MULTIPLE,NPASSAGERESTO) values (1,0,1)",
                "insert into PRESTATION (ID,DESIGNATION,SERVICE,NB_RESERVATION) values (10,'MIDI',1,1)",
                "insert into REPAS (ID,DESIGNATION,HEURE_DEBUT,HEURE_FIN,RESA_POSSIBLE) values (2,'Midi','1899-12-30 11:00','1899-12-30 14:00',1)",
                "insert into ACCES (ID,PRESTATION,REGROUPEMENT,VALEUR) values (1,10,1,10)",
                "insert into HEURE_ACCES (ACCES,HEURE_DEBUT,HEURE_FIN) values (1,'1899-12-30 11:30','1899-12-30 13:30')",
                "insert into ACCES (ID,PRESTATION,REGROUPEMENT,VALEUR,TYPE_ACCES,LUNDI,MARDI,MERCREDI,JEUDI,VENDREDI,SAMEDI,DIMANCHE) values (2,10,3,1,2,1,1,1,1,1,1,1)",
                "insert into TARIF (ID,REGIME,PRESTATION,ANNEE,TARIF1,FORFAIT_TICKET,PREPAIEMENT,DEBIT_RESA) values (1,1,10,2026,3.50,2,1,1)",
                "insert into INDIVIDU (ID,NOM,PRENOM,REGIME) values (1,'N1','P1',1)",
                "insert into INDIVIDU (ID,NOM,PRENOM,REGIME) values (2,'N2','P2',1)",
                "insert into INDIVIDU (ID,NOM,PRENOM,REGIME,SESSION,MOT_PASSE) values (3,'N3','P3',1,'login3','pass3')",
                "insert into PORTE_MONNAIE (ID,INDIVIDU,SERVICE,SOUS_SERVICE,TRIMESTRE,ANNEE,PREPAIEMENT,RESPECT_REGIME,PAYE) values (201,2,1,2,1,2026,1,1,100)",
                // un frais de 12,00 dû par l'élève 1
                "insert into FRAIS (ID,DESIGNATION,MONTANT,DATE_FRAIS) values (7,'Sortie',12,DATE '2026-10-01')",
                "insert into FRAIS_LIEN (ID,FRAIS,REGROUPEMENT,VALEUR) values (1,7,5,1)",
                // réservation existante de l'élève 2, que le portail annulera
                "insert into PASSAGE (ID,INDIVIDU,PORTE_MONNAIE,JOUR,SERVICE,PRESTATION,IDREPAS,MONTANT,REFUS,FORCED,DATE_REPAS_RESA) values (9001,2,201,current_date,4,10,2,0,0,0," + Jour(3) + ")" };
            // One RESA_JOURS row per weekday d from 1 to 7, running from base + (d − 1) days to
            // base + d days. For example, d = 1 gives 1899-12-30 to 1899-12-31 with JOUR_RESERVER
            // 1.
            for (int d = 1; d <= 7; d++)
                sql.Add("insert into RESA_JOURS (DEBUT,FIN,JOUR_RESERVER) values (timestamp '1899-12-30 00:00' + " + (d - 1) + ", timestamp '1899-12-30 00:00' + " + d + "," + d + ")");
            foreach (string s in sql) C.Exec(s);
        }

        public void Dispose()
        {
            C.Disconnect();
            FbConnection.ClearAllPools();
        }
    }

    /// <summary>Les échanges de SynchroManager avec le stand-in du portail, sur la base par défaut.</summary>
    [Collection("OCSSynchro")]
    public class SynchroWebTests : IClassFixture<SynchroWebDb>, IDisposable
    {
        /// <summary>Le manager tel qu'OCSSynchro le construit, avec sa connexion pour la fermer ensuite.</summary>
        class WebManager : SynchroManager
        {
            public WebManager(bool etabInfos) : base(true, etabInfos) { }
            /// <summary>
            /// dataLoader is reachable from a subclass, so the connection is read directly here
            /// rather than through reflection.
            /// </summary>
            public DataConnectionOCS Connexion { get { return dataLoader.getDataConnection(); } }
        }

        readonly DataConnectionOCS c;
        readonly Portal portal = new Portal();
        readonly List<WebManager> managers = new List<WebManager>();

        public SynchroWebTests(SynchroWebDb db)
        {
            c = db.C;
            // Resets OCSWEB to IDOCS 1 → IDWEB 1 before each test, updating the row or creating
            // it, whatever an earlier test left.
            c.Exec("update or insert into OCSWEB (IDOCS,IDWEB) values (1,1) matching (IDOCS)");
            ConfigSynchro.createSingleton(false);
            ConfigSynchro.config.urlWEBOCS = portal.Url;
        }

        public void Dispose()
        {
            foreach (WebManager m in managers) m.Connexion.Disconnect();
            portal.Dispose();
        }

        /// <summary>Nouveau manager, l'établissement relu en base (il est gardé en statique par le programme).</summary>
        WebManager New(bool etabInfos = false)
        {
            // Clearing the private static _etablissement makes the new manager read the
            // establishment from the database again.
            typeof(SynchroDataLoader).GetField("_etablissement", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            WebManager m = new WebManager(etabInfos);
            managers.Add(m);
            return m;
        }

        [Fact]
        public void EtabID_nouveau_demande_au_portail_puis_ID_connu_verifie()
        {
            // With OCSWEB empty, getIDEtab asks the portal for an ID; the portal hands out 1 and
            // it is written to OCSWEB.
            c.Exec("delete from OCSWEB");
            Assert.Equal(1, New().getIDEtab());
            Assert.Equal(1, c.SelectInt("select IDWEB from OCSWEB where IDOCS=1"));
            Assert.Single(Portal.Json(portal.Store("etabs")).Elements());

            Assert.True(New().etabIDExists());
            // ID inconnu du portail : renouvelé, un nouvel ID est demandé au portail
            c.Exec("update OCSWEB set IDWEB=7");
            // IDWEB 7 is unknown to the portal, so a new ID is requested and stored, and the
            // portal then holds two establishments.
            int nouveau = New().getIDEtab();
            Assert.True(nouveau > 0 && nouveau != 7, nouveau.ToString());
            Assert.Equal(nouveau, c.SelectInt("select IDWEB from OCSWEB where IDOCS=1"));
            Assert.Equal(2, Portal.Json(portal.Store("etabs")).Elements().Count());
        }

        [Fact]
        public void EtabInfos_enregistrees_dans_OCSWEB_et_PelmenoParams_envoyes()
        {
            portal.Admin("/_set/etabInfos?etabID=1", "{\"display_reservation\":1,\"produit_actif\":1,\"cafeteria_actif\":1,\"display_absence\":0}");
            // Passing true makes the manager fetch the infos, which are then found in OCSWEB:
            // RESA, PRODUIT and CAFET are 1, while ABSENCE is 0 like display_absence and
            // ENCAISSEMENT is 0.
            New(true);
            DataRow r = c.Select("select * from OCSWEB where IDOCS=1").Rows[0];
            Assert.Equal(new object[] { 1, 1, 1, 0, 0 }, new[] { r["RESA"], r["PRODUIT"], r["CAFET"], r["ABSENCE"], r["ENCAISSEMENT"] });
            Assert.Equal("1", SynchroDataLoader.etablissement.display_reservation);

            XElement p = Portal.Json(portal.Store("PelmenoParams"), "1");
            // 14 is the N_JOURS_APRES value set by the fixture.
            Assert.Equal("14", p.Element("NJourResa").Value);
            Assert.Equal("2026", p.Element("anneecourante").Value);
            Assert.Equal("1", p.Element("trimestrecourant").Value);
        }

        static string Encaissement(int id, int eleve, string ventilations)
        {
            // The id is also used as the reference, the amount is fixed at 25.00 and ventilations
            // is inserted as raw JSON text.
            return "{\"id\":" + id + ",\"reference_CMD\":\"" + id + "\",\"date_heure\":\"" + DateTime.Now.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT, CultureInfo.InvariantCulture)
                + "\",\"etat_encaissement_id\":2,\"eleve_etablissement_id\":1,\"eleve_id\":" + eleve + ",\"montant\":\"25.00\",\"payeur_name\":\"Payeur\""
                + ",\"type_finance\":1,\"isweb\":1,\"ventilations\":[" + ventilations + "]}";
        }

        [Fact]
        public void Encaissements_WEB_enregistres_acquittes_sans_doublon()
        {
            // The two ventilations add up to the 25.00 of the encaissement: 20.00 + 5.00.
            string bon = Encaissement(501, 1, "{\"eleve_id\":1,\"service\":1,\"sous_service\":2,\"montant\":\"20.00\"},{\"eleve_id\":1,\"service\":2,\"montant\":\"5.00\"}");
            // service 3 : pas de porte-monnaie possible, la sauvegarde échoue
            string mauvais = Encaissement(502, 1, "{\"eleve_id\":1,\"service\":3,\"montant\":\"25.00\"}");
            // The queue holds the good encaissement, the failing one, then the good one again, so
            // a repeated id must not produce a second FINANCES row.
            portal.Admin("/_queue/encaissements?etabID=1", "[" + bon + "," + mauvais + "," + bon + "]");
            List<int> ids = new List<int>();
            New().getEncaissements(false, ids);

            // ids receives pupil 1 only once, although two of the queued items are saved entries
            // for it.
            Assert.Equal(new[] { 1 }, ids);
            DataRow f = Assert.Single(c.Select("select * from FINANCES").Rows.Cast<DataRow>());
            // REF_WEB and REFERENCE both come from id 501, and TIRE comes from payeur_name.
            Assert.Equal(new object[] { 1, 25m, 501, "501", 1, "Payeur" }, new[] { f["INDIVIDU"], f["MONTANT"], f["REF_WEB"], f["REFERENCE"], f["TYPE_ENREG"], f["TIRE"] });
            Assert.Equal("<CB_Internet>", c.SelectString("select DESIGNATION from MODE_REGLEMENT where ID=" + f["MODE"]));
            DataTable v = c.Select("select v.MONTANT, v.PM_FRAIS_DETAIL, pm.SERVICE, pm.SOUS_SERVICE, pm.TRIMESTRE, pm.ANNEE, d.FRAIS_LIEN, d.PORTE_MONNAIE as PMF"
                + " from VENTILATION v join PORTE_MONNAIE pm on pm.ID = v.PORTE_MONNAIE left join PM_FRAIS_DETAIL d on d.ID = v.PM_FRAIS_DETAIL"
                + " where v.ENCAISSEMENT = " + f["ID"] + " order by pm.SERVICE");
            Assert.Equal(2, v.Rows.Count);
            // The 20.00 goes to the ticket purse (service 1, sub-service 2, term 1, 2026) with no
            // fee detail.
            Assert.Equal(new object[] { 20m, DBNull.Value, 1, 2, 1, 2026 }, v.Rows[0].ItemArray.Take(6).ToArray());
            // The 5.00 for service 2 is tied to FRAIS_LIEN 1, the link of fee 7 to pupil 1.
            Assert.Equal(new object[] { 5m, 2, 2026, 1 }, new[] { v.Rows[1]["MONTANT"], v.Rows[1]["SERVICE"], v.Rows[1]["ANNEE"], v.Rows[1]["FRAIS_LIEN"] });
            Assert.False(c.Select("select LAST_OCSWEB_CONNECT from INDIVIDU where ID=1").Rows[0].IsNull(0));

            XElement encs = Portal.Json(portal.Store("encaissements"), "1");
            // The portal then holds etat_encaissement_id 7 for the first queued item and 8 for the
            // second, failing one.
            Assert.Equal("7", encs.Elements().ElementAt(0).Element("encaissement").Element("etat_encaissement_id").Value);
            Assert.Equal("8", encs.Elements().ElementAt(1).Element("encaissement").Element("etat_encaissement_id").Value);
            XElement erreur = Portal.Json(portal.Store("erreurs"), 0);
            Assert.Equal("1", erreur.Element("etab").Value);
            Assert.Contains("Service non trait", erreur.Element("msg").Value);

            // l'élève envoyé ensuite : ticket payé 20,00 ; frais 12,00 payé 5,00 (porte-monnaie produit à -7,00)
            c.Exec("update OCSWEB set PRODUIT=1 where IDOCS=1");
            c.Exec("update INDIVIDU set SESSION='login1', MOT_PASSE='pass1' where ID=1");
            New().sendEleve_byID(1);
            XElement e = Portal.Json(portal.Store("eleves"), "1", "1");
            // Service 1 shows the 20 paid. Service 2 shows 5 paid minus the 12 fee: 5 − 12 = −7.
            Assert.Equal(new[] { "1|20", "2|-7" }, e.Element("portemonnaies").Elements().Select(x => x.Element("service").Value + "|" + x.Element("solde").Value));
            XElement fr = e.Element("produits").Elements().Single();
            Assert.Equal(new[] { "1", "Sortie", "12.00", "5.00" }, new[] { "flid", "designation", "montant", "paye" }.Select(k => fr.Element(k).Value));
        }

        static string Reservation(string etat, int eleve, int jour, string id_ocs, string prestation = "MIDI", string format = SynchroClass.SYNCHRO_DATE_FORMAT)
        {
            // Pupil 2 gets id "7" + etat and the others jour + etat, so Reservation("1", 2, 2, "")
            // has id "71", which the test reads back from RESA_WEB.
            return "{\"id\":\"" + (eleve == 2 ? 7 : jour) + etat + "\",\"etat\":\"" + etat + "\",\"eleve_id\":\"" + eleve + "\",\"prestation\":\"" + prestation + "\",\"id_ocs\":\"" + id_ocs
                + "\",\"date_heure\":\"" + DateTime.Now.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT, CultureInfo.InvariantCulture) + "\",\"dateHeure_repasResa\":\"" + SynchroWebDb.J.AddDays(jour).ToString(format, CultureInfo.InvariantCulture) + "\"}";
        }

        [Fact]
        public void Reservations_WEB_enregistree_par_CheckAcces_et_annulee()
        {
            // Etat "1" creates a reservation at J + 2. Etat "4" with id_ocs 9001 removes the
            // existing passage 9001.
            portal.Admin("/_queue/reservations?etabID=1", "[" + Reservation("1", 2, 2, "") + "," + Reservation("4", 2, 3, "9001") + "]");
            List<int> ids = new List<int>();
            New().getReservations(false, ids);

            Assert.Equal(new[] { 2 }, ids);
            Assert.Equal(0, c.SelectInt("select count(*) from PASSAGE where ID=9001"));
            DataRow p = Assert.Single(c.Select("select * from PASSAGE where INDIVIDU=2").Rows.Cast<DataRow>());
            // Passage at J + 2 on purse 201 for 3.50, which is the tariff debited at reservation
            // (DEBIT_RESA 1).
            Assert.Equal(new object[] { 4, 10, 0, SynchroWebDb.J.AddDays(2), 201, 3.50m },
                new[] { p["SERVICE"], p["PRESTATION"], p["REFUS"], p["DATE_REPAS_RESA"], p["PORTE_MONNAIE"], p["MONTANT"] });
            Assert.Equal("<RESA_WEB>", c.SelectString("select DESIGNATION from LECTEUR where ID=" + p["LECTEUR"]));
            DataRow w = c.Select("select * from RESA_WEB where ID=71").Rows[0];
            Assert.Equal(new object[] { p["ID"], 2, 1 }, new[] { w["ID_OCS"], w["INDIVIDU"], w["ENREGISTRER"] });
        }

        [Fact]
        public void Reservations_WEB_jour_au_format_date_heure_et_prestation_en_minuscules()
        {
            // update or insert keeps a single row 11 'Soir' however many times the test runs.
            c.Exec("update or insert into PRESTATION (ID,DESIGNATION,SERVICE,NB_RESERVATION) values (11,'Soir',1,1) matching (ID)");
            // jour du repas écrit comme ReservationSynchro l'écrit (date et heure) ; prestation nommée comme sa désignation en base
            portal.Admin("/_queue/reservations?etabID=1", "[" + Reservation("1", 3, 4, "", "MIDI", SynchroClass.SYNCHRO_DATE_HEURE_FORMAT) + "," + Reservation("1", 3, 5, "", "Soir") + "]");
            New().getReservations(false, null);
            // Ordered by date: J + 4 with prestation 10, whose date arrived with a time, then J +
            // 5 with prestation 11, matched from "Soir".
            Assert.Equal(new object[] { SynchroWebDb.J.AddDays(4), 10, SynchroWebDb.J.AddDays(5), 11 },
                c.Select("select DATE_REPAS_RESA, PRESTATION from PASSAGE where INDIVIDU=3 order by DATE_REPAS_RESA").Rows.Cast<DataRow>().SelectMany(r => r.ItemArray).ToArray());
        }

        [Fact]
        public void Encaissement_WEB_sans_ventilation_enregistre()
        {
            // With an empty ventilations string the body contains ,"ventilations":[], which
            // Replace removes so the key is absent altogether.
            portal.Admin("/_queue/encaissements?etabID=1", "[" + Encaissement(503, 2, "").Replace(",\"ventilations\":[]", "") + "]");
            New().getEncaissements(false, null);
            Assert.Equal(25m, c.SelectDecimal("select MONTANT from FINANCES where REF_WEB = 503"));
            // Removed so that a later Assert.Single over FINANCES does not see this row.
            c.Exec("delete from FINANCES where REF_WEB = 503");
        }

        [Fact]
        public void NewLogin_date_de_connexion_et_eleve_envoye()
        {
            portal.Admin("/_queue/logins?etabID=1", "[3]");
            // The queued login for pupil 3 comes back in the returned list.
            Assert.Equal(new[] { 3 }, New().newLogins(true));

            // The new login sets LAST_OCSWEB_CONNECT and sends pupil 3 with its login to the
            // portal.
            Assert.False(c.Select("select LAST_OCSWEB_CONNECT from INDIVIDU where ID=3").Rows[0].IsNull(0));
            XElement e = Portal.Json(portal.Store("eleves"), "1", "3");
            Assert.Equal("login3", e.Element("login_init").Value);
            Assert.Equal("N3", e.Element("nom").Value);
        }
    }
}
