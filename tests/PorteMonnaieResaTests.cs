/*
 * Tests for purse balances, account lookup, pre-payments and reservations, each run against a
 * database that TestDatabase.Create builds from seed SQL. Each fixture class (PorteMonnaieDb,
 * PorteMonnaiePreEncaissementDb, ResaDb) builds one database, and IClassFixture shares it across
 * all the tests of its test class, so rows a test inserts or deletes stay for the tests that
 * follow. A few tests build and disconnect their own database instead. Tests that depend on
 * process-wide static caches (QuotientFamilial, PreEncaissementCheck) reset those private fields
 * by reflection so the values are read again from the database under test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using MIVENIX;
using QUAMERA;
using Xunit;

namespace Tests
{
    /// <summary>Soldes, porte-monnaie et comptes. Trimestre 1 / 2026 (PARAMETRES_GENERAUX du schéma).</summary>
    public class PorteMonnaieDb
    {
        /// <summary>
        /// Shared prefix for PORTE_MONNAIE rows, in this column order: ID, INDIVIDU, SERVICE,
        /// SOUS_SERVICE, TRIMESTRE, ANNEE, PREPAIEMENT, RESPECT_REGIME, PAYE, CONSOMME,
        /// CONSOMME_REMISEPRINCIPE, SOLDE_ANTERIEUR. Purse 101 is individual 1's flat-rate purse on
        /// sub-service 1 with 150 paid. Purse 102 is the same individual's ticket purse on
        /// sub-service 2 with 20 paid, 30 consumed and 5 carried over. Purse 202 belongs to
        /// individual 2, with 20 paid and 6 consumed.
        /// </summary>
        const string PM = "insert into PORTE_MONNAIE (ID,INDIVIDU,SERVICE,SOUS_SERVICE,TRIMESTRE,ANNEE,PREPAIEMENT,RESPECT_REGIME,PAYE,CONSOMME,CONSOMME_REMISEPRINCIPE,SOLDE_ANTERIEUR) values ";
        /// <summary>
        /// Built once for PorteMonnaieTests. Individuals 3 and 4 have no purse, and carry
        /// STATUT/ETABLISSEMENT values (3/1 and 4/2) for the account lookup tests. The four COMPTE
        /// rows are: 10 as the plain account for service 1 sub-service 2, 11 restricted to status 3
        /// and establishment 1, 12 on service 2 with FRAIS 7, and 13 with TRIMESTRE_COMPTE 2.
        /// </summary>
        public readonly DataConnectionOCS C = TestDatabase.Create("portemonnaie",
            "insert into REGIME (ID) values (1)", "insert into REGIME (ID) values (2)",
            "insert into PRESTATION (ID,DESIGNATION,SERVICE) values (10,'Midi',1)",
            "insert into REPAS (ID,DESIGNATION,HEURE_DEBUT,HEURE_FIN) values (2,'Midi','1899-12-30 11:00','1899-12-30 14:00')",
            "insert into ACCES (ID,PRESTATION,REGROUPEMENT,VALEUR) values (1,10,1,10)",
            "insert into HEURE_ACCES (ACCES,HEURE_DEBUT,HEURE_FIN) values (1,'1899-12-30 11:30','1899-12-30 13:30')",
            // régime 1 au forfait (200 au trimestre), régime 2 au ticket (3,50)
            "insert into TARIF (ID,REGIME,PRESTATION,ANNEE,TARIF1,FORFAIT_TICKET,PREPAIEMENT) values (1,1,10,2026,200,1,1)",
            "insert into TARIF (ID,REGIME,PRESTATION,ANNEE,TARIF1,FORFAIT_TICKET,PREPAIEMENT) values (2,2,10,2026,3.50,2,1)",
            "insert into INDIVIDU (ID,REGIME,STATUT,ETABLISSEMENT) values (1,1,null,null)",
            "insert into INDIVIDU (ID,REGIME,STATUT,ETABLISSEMENT) values (2,2,null,null)",
            "insert into INDIVIDU (ID,REGIME,STATUT,ETABLISSEMENT) values (3,2,3,1)",
            "insert into INDIVIDU (ID,REGIME,STATUT,ETABLISSEMENT) values (4,2,4,2)",
            PM + "(101,1,1,1,1,2026,1,1,150,null,null,null)",
            PM + "(102,1,1,2,1,2026,1,1,20,30,30,5)",
            PM + "(202,2,1,2,1,2026,1,1,20,6,6,null)",
            "insert into AIDE_INDIV (ID,AIDE,INDIVIDU,TRIMESTRE,ANNEE,MONTANT) values (1,1,1,1,2026,60)",
            "insert into BOURSE_INDIV (ID,INDIVIDU,PAYE_EXCEDANT,REMISE_PRINCIPE) values (1,1,0,4)",
            // élève 4 : une bourse nationale de 45 à traiter, une autre déjà traitée, une inactive
            "insert into BOURSES_DEF (ID,DESIGNATION,PAYE) values (1,'Bourse nationale',0)",
            "insert into BOURSES (BOURSE,INDIVIDU,TRAITER,MONTANT,ACTIF) values (1,4,0,45,1)",
            "insert into BOURSES (BOURSE,INDIVIDU,TRAITER,MONTANT,ACTIF) values (1,4,1,30,1)",
            "insert into BOURSES (BOURSE,INDIVIDU,TRAITER,MONTANT,ACTIF) values (1,4,0,20,0)",
            Compte("10,1,2,null,0,null,null"), Compte("11,1,2,3,0,1,null"), Compte("12,2,null,null,null,null,7"), Compte("13,1,2,null,2,null,null"));
        /// <summary>
        /// Wraps a raw comma-separated value list in an insert whose column order is ID, SERVICE,
        /// SOUS_SERVICE, STATUT, TRIMESTRE_COMPTE, ETABLISSEMENT, FRAIS.
        /// </summary>
        static string Compte(string v) { return "insert into COMPTE (ID,SERVICE,SOUS_SERVICE,STATUT,TRIMESTRE_COMPTE,ETABLISSEMENT,FRAIS) values (" + v + ")"; }
    }

    /// <summary>
    /// All tests here share the one PorteMonnaieDb database, and each test reads or creates rows
    /// for its own individuals.
    /// </summary>
    public class PorteMonnaieTests : IClassFixture<PorteMonnaieDb>
    {
        readonly DataConnectionOCS c;
        public PorteMonnaieTests(PorteMonnaieDb db) { c = db.C; }

        [Fact]
        public void CalculSolde_forfait_et_ticket_avec_aides_et_remise_principe()
        {
            PorteMonnaiesIndiv pmi = new PorteMonnaiesIndiv(c);
            pmi.CalculSolde(1);
            // forfait 150 payé - 200 dû = -50 : les aides (60) le soldent, 10 vont au ticket ;
            // remise principe 4 % de (200 + 30 consommés) = 9,20, reportée sur le ticket.
            Assert.Equal(50m, pmi.PMForfait.AidesCalcul);
            Assert.Equal(0m, pmi.PMForfait.getSolde());
            // The 10 booked here is the part of the aid left over after the flat-rate purse: 60 -
            // 50.
            Assert.Equal(10m, pmi.PMTicket.AidesCalcul);
            Assert.Equal(9.20m, pmi.PMTicket.BoursesCalcul);
            // 20 payé + 9,20 + 10 - 30 consommé + 5 antérieur
            Assert.Equal(14.20m, pmi.PMTicket.getSolde());
        }

        [Fact]
        public void CalculSolde_remise_principe_sans_paye_excedant()
        {
            // PAYE_EXCEDANT vide : la remise principe de 10 % sur les 10 consommés au ticket est comptée
            c.Exec("insert into INDIVIDU (ID,REGIME) values (5,2)");
            // Individual 5 exists only from this test on; the ticket purse has 20 paid, and 10
            // consumed that counts toward the principle discount.
            c.Exec("insert into PORTE_MONNAIE (ID,INDIVIDU,SERVICE,SOUS_SERVICE,TRIMESTRE,ANNEE,PREPAIEMENT,RESPECT_REGIME,PAYE,CONSOMME,CONSOMME_REMISEPRINCIPE) values (502,5,1,2,1,2026,1,1,20,10,10)");
            c.Exec("insert into BOURSE_INDIV (ID,INDIVIDU,PAYE_EXCEDANT,REMISE_PRINCIPE) values (2,5,null,10)");
            PorteMonnaiesIndiv pmi = new PorteMonnaiesIndiv(c);
            pmi.CalculSolde(5);
            // With REMISE_PRINCIPE at 10 and PAYE_EXCEDANT null, the discount is still computed:
            // 10 % of 10 consumed = 1.
            Assert.Equal(1m, pmi.PMTicket.BoursesCalcul);
        }

        [Fact]
        public void Forfait_clos_compte_son_montant_de_cloture()
        {
            // Built in memory with no database. Because the purse is marked as not current, the
            // expected balance is 40 = 100 paid - 60 closing amount; with the 200 set on montant
            // it would instead be -100.
            PorteMonnaieForfait f = new PorteMonnaieForfait { Payed = 100, IsCurrentPorteMonnaie = false, MontantCloture = 60 };
            f.montant = 200;
            Assert.Equal(40m, f.getSolde());
        }

        [Fact]
        public void Creance_sans_solde_anterieur()
        {
            // AvecSoldeAnterieur is false, so the 5 carried over is left out and the claim equals
            // the 20 paid.
            PorteMonnaieTicket t = new PorteMonnaieTicket { Payed = 20, Solde_Anterieur = 5, AvecSoldeAnterieur = false };
            Assert.Equal(20m, t.getCreance());
        }

        [Fact]
        public void CalculSolde_bourse_a_traiter_comptee()
        {
            PorteMonnaiesIndiv pmi = new PorteMonnaiesIndiv(c);
            // Individual 4 has no purse row, so only the BOURSES rows matter. Of the three, only
            // the active, untreated 45 counts; the treated 30 and the inactive 20 are excluded.
            pmi.CalculSolde(4);
            Assert.Equal(45m, pmi.PMTicket.BoursesCalcul);
            // Nothing is paid or consumed, so the balance equals the grant alone.
            Assert.Equal(45m, pmi.PMTicket.getSolde());
        }

        [Fact]
        public void CalculSolde_quotient_familial_tarif_et_aide()
        {
            // Base à part : module quotient familial en marche (désignation d'aide), élève au quotient 2 (1,50 le ticket
            // au lieu de 4,00) sur un tarif au quotient, un repas pris avec 2,50 d'aide.
            DataConnectionOCS q = TestDatabase.Create("quotient",
                "update PARAM_APPLI set QF_AIDE_DESIGNATION = 'Aide QF'",
                "insert into REGIME (ID) values (1)",
                "insert into PRESTATION (ID,DESIGNATION,SERVICE) values (10,'Midi',1)",
                "insert into TARIF (ID,REGIME,PRESTATION,ANNEE,TARIF1,FORFAIT_TICKET,PREPAIEMENT,USE_QUOTIENT_FAMILIAL) values (1,1,10,2026,4,2,1,1)",
                "insert into QUOTIENT_FAMILIAL (ID,ANNEE,MONTANT,MONTANT_TICKET) values (0,2026,300,4)",
                "insert into QUOTIENT_FAMILIAL (ID,ANNEE,MONTANT,MONTANT_TICKET) values (2,2026,120,1.50)",
                "insert into INDIVIDU (ID,REGIME,QUOTIENT_FAMILIAL) values (1,1,2)",
                "insert into PORTE_MONNAIE (ID,INDIVIDU,SERVICE,SOUS_SERVICE,TRIMESTRE,ANNEE,PREPAIEMENT,RESPECT_REGIME,PAYE) values (101,1,1,2,1,2026,1,1,10)",
                "insert into PASSAGE (ID,INDIVIDU,PORTE_MONNAIE,JOUR,SERVICE,PRESTATION,MONTANT,REFUS,FORCED,AIDE) values (1,1,101,current_date,1,10,1.50,0,0,2.50)");
            // paramètres du quotient gardés en statiques : relus de cette base, puis de la suivante
            FieldInfo charge = typeof(QuotientFamilial).GetField("_useQuotientFamilial", BindingFlags.NonPublic | BindingFlags.Static);
            // Setting the private static to -1 makes the next read of useQuotientFamilial reload
            // from the database in use, here q. Resetting it again in the finally block means the
            // next database gets the same reload.
            charge.SetValue(null, -1);
            try
            {
                PorteMonnaiesIndiv pmi = new PorteMonnaiesIndiv(q);
                pmi.CalculSolde(1);
                Assert.True(QuotientFamilial.useQuotientFamilial);
                // The ticket price comes from the individual's quotient row 2 (1.50), not from
                // TARIF1 (4).
                Assert.Equal(1.50m, pmi.PMTicket.quotientFamilialMontant);
                Assert.Equal(2.50m, pmi.PMTicket.AidesCalcul);
                Assert.Equal(11m, pmi.PMTicket.getSolde());   // 10 payé - 1,50 + 2,50
            }
            finally
            {
                charge.SetValue(null, -1);
                // Disconnecting in the finally block closes the private quotient database even
                // when an assertion fails.
                q.Disconnect();
            }
        }

        [Fact]
        public void getIndivInfoSolde_ticket_forfait_et_individu_inconnu()
        {
            CheckAccesModule m = new CheckAccesModule(c);
            // Individual 2 is on regime 2, which is ticket-based; purse 202 gives 20 paid - 6
            // consumed = 14.
            IndivInfoSolde s = m.getIndivInfoSolde(new SendCheckAccesInfo { userId = 2 });
            Assert.Equal(codeAcces.OK, s.codeRetour);
            Assert.Equal(2, s.ID);
            SoldeService t = s.soldeService(Service.RESTAURATION, 2);
            Assert.Equal(14m, t.solde);
            // creditPassage counts the whole tickets the balance buys: 14 / 3.50 = 4 exactly.
            Assert.Equal(4, t.creditPassage);           // 14 / 3,50
            // Individual 2 has no purse on sub-service 1, so that balance is zero.
            Assert.Equal(0m, s.soldeService(Service.RESTAURATION, 1).solde);
            // No N_PRE_ENCAISSEMENT value is seeded for any regime in this database.
            Assert.Equal(0, s.NPreEncaissement);
            Assert.True(m.getIndivInfoSolde(new SendCheckAccesInfo { userId = 1 }).isForfait);   // régime 1 au forfait

            // ID 99 is not in INDIVIDU, so the lookup reports the badge as unknown instead of
            // throwing.
            Assert.Equal(codeAcces.Badge_Inconnu, m.getIndivInfoSolde(new SendCheckAccesInfo { userId = 99 }).codeRetour);
        }

        [Fact]
        public void getPorteMonnaieID_trouve_ou_cree()
        {
            // Arguments are individual, service, sub-service, trimester and year, as the row check
            // below confirms. Individual 3 has no purse, so the first call creates one with
            // PREPAIEMENT and RESPECT_REGIME both set to 1.
            int t2 = PorteMonnaieDB.getPorteMonnaieID(c, 3, 1, 2, 2, 2026);
            // The same key returns the same ID on the second call; changing only the trimester
            // yields another purse.
            Assert.Equal(t2, PorteMonnaieDB.getPorteMonnaieID(c, 3, 1, 2, 2, 2026));
            Assert.NotEqual(t2, PorteMonnaieDB.getPorteMonnaieID(c, 3, 1, 2, 3, 2026));
            DataRow r = c.Select("select * from PORTE_MONNAIE where ID=" + t2).Rows[0];
            Assert.Equal(new object[] { 3, 1, 2, 2, 2026, 1, 1 },
                new[] { r["INDIVIDU"], r["SERVICE"], r["SOUS_SERVICE"], r["TRIMESTRE"], r["ANNEE"], r["PREPAIEMENT"], r["RESPECT_REGIME"] });
            // cafétéria : un porte-monnaie par an, sans sous-service ni trimestre
            int cafet = PorteMonnaieDB.getPorteMonnaieID(c, 3, 5, 9, 4, 2026);
            Assert.Equal(cafet, PorteMonnaieDB.getPorteMonnaieID(c, 3, 5, 0, 1, 2026));
            r = c.Select("select * from PORTE_MONNAIE where ID=" + cafet).Rows[0];
            Assert.True(r.IsNull("SOUS_SERVICE") && r.IsNull("TRIMESTRE"));
            // Service 3 is expected to raise an exception rather than return an ID.
            Assert.ThrowsAny<Exception>(() => PorteMonnaieDB.getPorteMonnaieID(c, 3, 3, 0, 1, 2026));
        }

        [Fact]
        public void getCompte_etablissement_statut_trimestre_et_frais()
        {
            // getCompte takes individual, service and sub-service, with optional trimester, year
            // and fee. An account restricted on STATUT or ETABLISSEMENT applies only when both
            // match the individual; otherwise the unrestricted account 10 is used. A fee of 0 on
            // service 2 matches no account and yields 0.
            EncaissementModule e = new EncaissementModule(c);
            Assert.Equal(11, e.getCompte(3, 1, 2));                 // même établissement et statut
            Assert.Equal(10, e.getCompte(4, 1, 2));                 // compte général
            Assert.Equal(13, e.getCompte(4, 1, 2, 2, 2026, 0));     // trimestre suivant
            Assert.Equal(12, e.getCompte(4, 2, 0, 0, 0, 7));        // frais 7
            Assert.Equal(0, e.getCompte(4, 2, 0, 0, 0, 0));
        }

        [Fact]
        public void getCompte_sans_champ_etablissement()
        {
            // fichier ancien : COMPTE sans champ ETABLISSEMENT, le compte se cherche sans lui
            DataConnectionOCS s = TestDatabase.Create("comptesansetab", "alter table COMPTE drop ETABLISSEMENT",
                "insert into INDIVIDU (ID,STATUT) values (3,3)", "insert into COMPTE (ID,SERVICE,SOUS_SERVICE,STATUT,TRIMESTRE_COMPTE) values (11,1,2,3,0)");
            // After the column is dropped, account 11 is still found for individual 3 by service,
            // sub-service and status alone.
            Assert.Equal(11, new EncaissementModule(s).getCompte(3, 1, 2));
            // The connection is closed only if the assertion passes.
            s.Disconnect();
        }
    }

    public class PorteMonnaiePreEncaissementDb
    {
        /// <summary>
        /// Regime 5 allows two pre-paid passages; individual 5 is its only member and has no purse.
        /// </summary>
        public readonly DataConnectionOCS C = TestDatabase.Create("preencaissement",
            "insert into REGIME (ID,N_PRE_ENCAISSEMENT) values (5,2)",
            "insert into INDIVIDU (ID,NOM,REGIME) values (5,'E',5)");
    }

    public class PorteMonnaiePreEncaissementTests : IClassFixture<PorteMonnaiePreEncaissementDb>
    {
        readonly DataConnectionOCS c;
        public PorteMonnaiePreEncaissementTests(PorteMonnaiePreEncaissementDb db) { c = db.C; }

        [Fact]
        public void savePreEncaissement_compte_et_autorise_N_passages()
        {
            CheckAccesModule m = new CheckAccesModule(c);
            // The count starts at zero because the fixture seeds no PRE_ENCAISSEMENT row.
            Assert.Equal(0, m.getNPreEncaissement());
            // Service.RESTAURANT is stored as SERVICE=1, as the following query shows.
            Assert.True(m.savePreEncaissement(new Encaissement { individu = 5, service = Service.RESTAURANT, sous_service = 2, montant = 7.5m }));
            Assert.Equal(1, m.getNPreEncaissement());
            Assert.Equal(7.5m, c.SelectDecimal("select MONTANT from PRE_ENCAISSEMENT where INDIVIDU=5 and SERVICE=1 and SOUS_SERVICE=2"));

            // l'activation est lue une fois par processus : relue sur cette base
            typeof(PreEncaissementCheck).GetField("_activated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, QUAMERABool.InBase);
            // une erreur de base au premier appel (base absente) n'est pas gardée : l'activation est relue ensuite
            DatabaseConnectionParams absente = DataConnectionOCS.getBaseParams();
            // A copy of the test connection parameters pointing at a database file the test
            // expects not to exist, so the first call fails on the database.
            absente.database = "/var/lib/firebird/3.0/data/ocs_test_absente.fdb";
            // A database error makes the check return false. The calls that follow on c are
            // expected to still read the activation from the base.
            Assert.False(PreEncaissementCheck.PassageAuthorised(new DataConnectionOCS(absente), 5, QUAMERABool.True, false, Service.RESTAURANT));
            Assert.False(PreEncaissementCheck.PassageAuthorised(c, 5, QUAMERABool.False, true, Service.RESTAURANT));  // forfait : sous-service 1
            // The following calls on individual 5 use up the pre-payment: NPASSAGE ends at 2, the
            // regime's N_PRE_ENCAISSEMENT, and the next call is refused.
            Assert.True(PreEncaissementCheck.PassageAuthorised(c, 5, QUAMERABool.True, false, Service.RESTAURANT));
            Assert.True(PreEncaissementCheck.PassageAuthorised(c, 5, QUAMERABool.True, true, Service.RESTAURANT));
            Assert.True(PreEncaissementCheck.PassageAuthorised(c, 5, QUAMERABool.True, true, Service.RESTAURANT));
            Assert.False(PreEncaissementCheck.PassageAuthorised(c, 5, QUAMERABool.True, true, Service.RESTAURANT));  // N_PRE_ENCAISSEMENT = 2 atteint
            Assert.Equal(2, c.SelectInt("select NPASSAGE from PRE_ENCAISSEMENT where INDIVIDU=5"));
        }
    }
}

namespace Tests
{
    /// <summary>
    /// Réservations sur la prestation 10 (ticket 3,50 débité à la réservation, quota 1 par jour) ;
    /// sur la prestation 11, le régime 2 a un tarif limité à 2 jours par semaine.
    /// RESA_JOURS : chaque jour se réserve jusqu'à ce jour-là 00:00, donc plus aujourd'hui.
    /// </summary>
    public class ResaDb
    {
        /// <summary>
        /// Captured once when the class loads; every seeded and requested reservation date is an
        /// offset from this day.
        /// </summary>
        public static readonly DateTime J = DateTime.Today;
        /// <summary>
        /// Formats J plus n days as a SQL day literal through QUAMERAFirebird.ToSQLJour.
        /// </summary>
        static string Jour(int n) { return QUAMERAFirebird.ToSQLJour(J.AddDays(n)); }
        /// <summary>
        /// Seeds a reservation row: service 4, prestation 10, meal 2, amount 0, registered today
        /// and booked for J + jour. The seeded rows are 9001 (individual 7, J+4), 9101 (individual
        /// 2, J), 9201 (individual 3, J), 9301 (individual 4, J+6) and 9401 (individual 1, J+8).
        /// </summary>
        static string Resa(int id, int indiv, int pm, int jour)
        {
            return "insert into PASSAGE (ID,INDIVIDU,PORTE_MONNAIE,JOUR,SERVICE,PRESTATION,IDREPAS,MONTANT,REFUS,FORCED,DATE_REPAS_RESA) values ("
                + id + "," + indiv + "," + pm + ",current_date,4,10,2,0,0,0," + Jour(jour) + ")";
        }
        /// <summary>
        /// Prestation 10 allows one reservation per day (NB_RESERVATION 1), and its regime-1 tariff
        /// debits 3.50 at booking. Regime 2 on prestation 11 is limited to two days a week by
        /// NB_JOUR_SEM. A one-day holiday falls on J+5.
        /// </summary>
        static string[] Sql()
        {
            List<string> l = new List<string> {
                "insert into REGIME (ID,RESA_MULTIPLE,NPASSAGERESTO) values (1,0,1)",
                "insert into PRESTATION (ID,DESIGNATION,SERVICE,NB_RESERVATION) values (10,'Midi',1,1)",
                "insert into REPAS (ID,DESIGNATION,HEURE_DEBUT,HEURE_FIN,RESA_POSSIBLE) values (2,'Midi','1899-12-30 11:00','1899-12-30 14:00',1)",
                "insert into ACCES (ID,PRESTATION,REGROUPEMENT,VALEUR) values (1,10,1,10)",
                "insert into HEURE_ACCES (ACCES,HEURE_DEBUT,HEURE_FIN) values (1,'1899-12-30 11:30','1899-12-30 13:30')",
                "insert into ACCES (ID,PRESTATION,REGROUPEMENT,VALEUR,TYPE_ACCES,LUNDI,MARDI,MERCREDI,JEUDI,VENDREDI,SAMEDI,DIMANCHE) values (2,10,3,1,2,1,1,1,1,1,1,1)",
                "insert into TARIF (ID,REGIME,PRESTATION,ANNEE,TARIF1,FORFAIT_TICKET,PREPAIEMENT,DEBIT_RESA) values (1,1,10,2026,3.50,2,1,1)",
                "insert into REGIME (ID,RESA_MULTIPLE,NPASSAGERESTO) values (2,0,1)",
                "insert into PRESTATION (ID,DESIGNATION,SERVICE) values (11,'Midi semaine',1)",
                "insert into ACCES (ID,PRESTATION,REGROUPEMENT,VALEUR) values (3,11,1,11)",
                "insert into HEURE_ACCES (ACCES,HEURE_DEBUT,HEURE_FIN) values (3,'1899-12-30 11:30','1899-12-30 13:30')",
                "insert into ACCES (ID,PRESTATION,REGROUPEMENT,VALEUR,TYPE_ACCES,LUNDI,MARDI,MERCREDI,JEUDI,VENDREDI,SAMEDI,DIMANCHE) values (4,11,3,2,2,1,1,1,1,1,1,1)",
                "insert into TARIF (ID,REGIME,PRESTATION,ANNEE,TARIF1,FORFAIT_TICKET,PREPAIEMENT,DEBIT_RESA,NB_JOUR_SEM) values (2,2,11,2026,3.50,2,1,1,2)",
                "insert into INDIVIDU (ID,NOM,PRENOM,REGIME) values (9,'N9','P9',2)",
                "insert into PORTE_MONNAIE (ID,INDIVIDU,SERVICE,SOUS_SERVICE,TRIMESTRE,ANNEE,PREPAIEMENT,RESPECT_REGIME,PAYE) values (901,9,1,2,1,2026,1,1,100)",
                "insert into CONGE (DEBUT,FIN,DESIGNATION) values (" + Jour(5) + "," + Jour(5) + ",'Pont')",
                Resa(9001, 7, 701, 4), Resa(9101, 2, 201, 0), Resa(9201, 3, 301, 0), Resa(9301, 4, 401, 6), Resa(9401, 1, 101, 8) };
            // For d = 1..7, the row opens at 1899-12-30 + (d - 1) days and closes at 1899-12-30 +
            // d days. For example, d = 1 runs from day 0 00:00 to day 1 00:00, with JOUR_RESERVER
            // 1.
            for (int d = 1; d <= 7; d++)
                l.Add("insert into RESA_JOURS (DEBUT,FIN,JOUR_RESERVER) values (timestamp '1899-12-30 00:00' + " + (d - 1) + ", timestamp '1899-12-30 00:00' + " + d + "," + d + ")");
            // Individuals 1, 2, 3, 4, 5 and 7 are on regime 1, each with a purse whose ID is
            // i*100+1 (for example 501 for individual 5) and 100 paid.
            foreach (int i in new[] { 1, 2, 3, 4, 5, 7 })
            {
                l.Add("insert into INDIVIDU (ID,NOM,PRENOM,REGIME) values (" + i + ",'N" + i + "','P" + i + "',1)");
                l.Add("insert into PORTE_MONNAIE (ID,INDIVIDU,SERVICE,SOUS_SERVICE,TRIMESTRE,ANNEE,PREPAIEMENT,RESPECT_REGIME,PAYE) values (" + (i * 100 + 1) + "," + i + ",1,2,1,2026,1,1,100)");
            }
            return l.ToArray();
        }
        /// <summary>
        /// Built once for ResaTests; each test there works on its own individuals.
        /// </summary>
        public readonly DataConnectionOCS C = TestDatabase.Create("resa", Sql());
    }

    public class ResaTests : IClassFixture<ResaDb>
    {
        readonly DataConnectionOCS c;
        public ResaTests(ResaDb db) { c = db.C; }

        /// <summary>
        /// A booking request for prestation 10 on J + jour, timestamped now.
        /// </summary>
        ResaInfos Demande(int indiv, int jour)
        {
            return new ResaInfos { individu = indiv, prestation = 10, jourReserved = ResaDb.J.AddDays(jour), jourOfResa = DateTime.Now };
        }

        [Fact]
        public void saveReservation_enregistre_debite_puis_deleteReservation()
        {
            // Individual 1 on J+2 falls inside an open window, and that day holds no other
            // reservation.
            ResaInfos r = Demande(1, 2);
            Assert.True(CheckAcces.saveReservation(r, c));
            Assert.Equal(codeAcces.OK, r.codeRetour);
            // The amount comes from TARIF1, because DEBIT_RESA charges at booking.
            Assert.Equal(3.50m, r.montant);
            DataRow p = c.Select("select * from PASSAGE where ID=" + r.id_ocs).Rows[0];
            // The row is stored as service 4 on individual 1's purse 101.
            Assert.Equal(new object[] { 1, 4, 10, 0, ResaDb.J.AddDays(2), 101 },
                new[] { p["INDIVIDU"], p["SERVICE"], p["PRESTATION"], p["REFUS"], p["DATE_REPAS_RESA"], p["PORTE_MONNAIE"] });

            CheckAccesModule m = new CheckAccesModule(c);
            Assert.True(m.deleteReservation(r.id_ocs));     // réservation débitée
            Assert.Equal(0, c.SelectInt("select count(*) from PASSAGE where ID=" + r.id_ocs));
            // 9401 has amount 0, so the call returns false, yet the row is deleted all the same.
            Assert.False(m.deleteReservation(9401));        // sans montant : supprimée quand même
            Assert.Equal(0, c.SelectInt("select count(*) from PASSAGE where ID=9401"));
        }

        [Fact]
        public void saveReservation_refus_deja_reserve_conge_fenetre_et_quota()
        {
            // This first booking on J+1 is what makes the same-day request below a duplicate.
            Assert.True(CheckAcces.saveReservation(Demande(5, 1), c));
            Dictionary<int, codeAcces> attendus = new Dictionary<int, codeAcces> {
                { 1, codeAcces.Deja_Reserve },      // même jour, régime sans réservation multiple
                { 5, codeAcces.Resa_Fermee },       // congé
                { 0, codeAcces.Resa_Fermee },       // aujourd'hui : fenêtre close à 00:00
                { -1, codeAcces.DateResaDepassee },
                { 4, codeAcces.Resa_max_Atteind } };// une réservation déjà pour un quota de 1
            foreach (KeyValuePair<int, codeAcces> a in attendus)
            {
                ResaInfos r = Demande(5, a.Key);
                Assert.False(CheckAcces.saveReservation(r, c));
                Assert.Equal(a.Value, r.codeRetour);
            }
            // After all five refusals, only the J+1 booking exists for individual 5.
            Assert.Equal(1, c.SelectInt("select count(*) from PASSAGE where INDIVIDU=5"));
        }

        [Fact]
        public void saveReservation_limite_de_jours_par_semaine_du_tarif()
        {
            // lundi, mardi et mercredi de la semaine d'après la prochaine (après le congé de J+5)
            int lundi = 15 - QUAMERADateTime.DayOfWeekToInt(ResaDb.J);
            ResaInfos[] r = { Demande(9, lundi), Demande(9, lundi + 1), Demande(9, lundi + 2) };
            // Prestation 11 is switched in so that individual 9 (regime 2) meets the two-day
            // weekly cap. The returned bool is ignored, and the per-request codeRetour is checked
            // instead.
            foreach (ResaInfos d in r) { d.prestation = 11; CheckAcces.saveReservation(d, c); }
            Assert.Equal(new[] { codeAcces.OK, codeAcces.OK, codeAcces.Quota_Semaine }, Array.ConvertAll(r, d => d.codeRetour));
        }

        [Fact]
        public void saveIndividuResa_rend_l_erreur_d_enregistrement()
        {
            // l'ID suivant de PASSAGE est déjà pris : l'enregistrement de la réservation échoue
            c.Exec("insert into PASSAGE (ID,SERVICE,REFUS,FORCED) values (gen_id(PASSAGE,0)+1,1,0,0)");
            // Individual 7 on J+7 would otherwise be accepted; the failure comes only from the ID
            // clash.
            ResaInfos r = Demande(7, 7);
            IndividuResaInfos iri = new IndividuResaInfos { individuInfos = new IndivInfoBase { ID = 7 } };
            iri.resas.Add(r);
            new CheckAccesModule(c).saveIndividuResa(iri);
            Assert.Equal(codeAcces.ENREG_PASSAGE, r.codeRetour);
        }

        [Fact]
        public void getJourRepasResa_donne_le_repas_de_la_prestation()
        {
            // fenêtres de la prestation 10, plus une ouverte à tout moment (le dimanche n'en a pas)
            c.Exec("update RESA_JOURS set PRESTATION = 10");
            // FIN earlier than DEBUT marks the extra window described above; the finally block
            // removes exactly such rows.
            c.Exec("insert into RESA_JOURS (DEBUT,FIN,JOUR_RESERVER,PRESTATION) values ('1899-12-30 00:00','1899-12-29 00:00',1,10)");
            try { Assert.Equal(2, ReservationControl.getJourRepasResa(c).repas); }
            finally { c.Exec("delete from RESA_JOURS where FIN < DEBUT"); c.Exec("update RESA_JOURS set PRESTATION = null"); }
        }

        [Fact]
        public void getIndividuResaInfos_et_saveIndividuResa_ajout_et_suppressions()
        {
            CheckAccesModule m = new CheckAccesModule(c);
            // Queried as of today, individual 2's only reservation is the seeded 9101, which is
            // for today.
            IndividuResaInfos iri = m.getIndividuResaInfos(new SendCheckAccesInfo { userId = 2, dateTime = ResaDb.J });
            Assert.Equal(codeAcces.OK, iri.codeRetour);
            ResaInfos close = Assert.Single(iri.resas.ToArray()) as ResaInfos;
            Assert.Equal(9101, close.id_ocs);
            close.doDelete = true;                  // fenêtre close : suppression refusée
            iri.resas.Add(new ResaInfos { prestation = 10, jourReserved = ResaDb.J.AddDays(3), jourOfResa = DateTime.Now });
            // One save call handles both the refused deletion and the new J+3 booking.
            iri = m.saveIndividuResa(iri);
            Assert.Equal(codeAcces.TIMEOUT_RESA, close.codeRetour);
            Assert.Equal(1, c.SelectInt("select count(*) from PASSAGE where ID=9101"));

            // Queried from J+1, the J-day reservation is no longer listed and only the new J+3
            // booking remains.
            iri = m.getIndividuResaInfos(new SendCheckAccesInfo { userId = 2, dateTime = ResaDb.J.AddDays(1) });
            ResaInfos nouvelle = Assert.Single(iri.resas.ToArray()) as ResaInfos;
            Assert.Equal(ResaDb.J.AddDays(3), nouvelle.jourReserved);
            nouvelle.doDelete = true;
            iri = m.saveIndividuResa(iri);
            Assert.Empty(iri.resas);
            Assert.Equal(0, c.SelectInt("select count(*) from PASSAGE where ID=" + nouvelle.id_ocs));
        }

        [Fact]
        public void deleteNextResa_supprime_la_prochaine_si_encore_ouverte()
        {
            CheckAccesModule m = new CheckAccesModule(c);
            // Individual 4's next reservation is 9301 on J+6; its window is still open, so it is
            // removed and reported with the individual's name.
            ResaDeletedInfos d = m.deleteNextResa(4, 0);
            Assert.Equal(ResaDeletedInfos.Result.OK, d.result);
            Assert.Equal(ResaDb.J.AddDays(6), d.date_repas_resa);
            Assert.Equal("N4 P4", d.nomprenom);
            Assert.Equal(0, c.SelectInt("select count(*) from PASSAGE where ID=9301"));
            // Once 9301 is gone, individual 4 has no later reservation.
            Assert.Equal(ResaDeletedInfos.Result.NO_RESA, m.deleteNextResa(4, 0).result);

            // Individual 3's next reservation is 9201, booked for today.
            d = m.deleteNextResa(3, 0);             // celle d'aujourd'hui : fenêtre close
            Assert.Equal(ResaDeletedInfos.Result.ERR, d.result);
            Assert.Equal(codeAcces.Resa_Fermee, d.codeRetour);
            Assert.Equal(1, c.SelectInt("select count(*) from PASSAGE where ID=9201"));
        }
    }
}
