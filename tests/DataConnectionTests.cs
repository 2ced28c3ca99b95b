/*
 * Exercises DataConnectionOCS against a Firebird test database: connecting, selects with and
 * without rows, null scalar results, schema lookups, committed versus rolled-back transactions,
 * and generator IDs. xUnit builds DataConnectionBase once for DataConnectionTests through
 * IClassFixture, so TestDatabase.Recreate runs on DbPath before any test of the class. Each test
 * then opens its own connection through the static Open helper.
 */
using System;
using System.Diagnostics;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using MIVENIX;
using QUAMERA;
using Xunit;

namespace Tests
{
    /// <summary>Base de test neuve, créée une fois pour la classe par database/create_db.sh.</summary>
    public class DataConnectionBase
    {
        /// <summary>
        /// Server-side path that Params and Open substitute for the database named in the shipped
        /// settings, so every connection of this class targets it.
        /// </summary>
        public const string DbPath = "/var/lib/firebird/3.0/data/ocs_test_dc.fdb";

        public DataConnectionBase()
        {
            // Runs only once per test class because xUnit shares one fixture instance, so rows
            // committed by one test stay visible to later tests in the class.
            TestDatabase.Recreate(DbPath);
        }

        /// <summary>Paramètres du fichier ini livré (out/PelmenoCSv2.ini), base remplacée.</summary>
        public static DatabaseConnectionParams Params(string database)
        {
            DatabaseConnectionParams p = DataConnectionOCS.getBaseParams();
            // Only the database field is overwritten; every other field keeps what getBaseParams
            // returned.
            p.database = database;
            return p;
        }

        public static DataConnectionOCS Open()
        {
            return new DataConnectionOCS(Params(DbPath));
        }
    }

    public class DataConnectionTests : IClassFixture<DataConnectionBase>
    {
        [Fact]
        public void Connect_et_connexion_refusee_sur_une_base_absente()
        {
            DataConnectionOCS c = DataConnectionBase.Open();
            c.Connect();
            Assert.True(c.isConnectionOK());
            c.Disconnect();

            // Targets a file expected not to exist, so Connect must throw FbException and leave
            // isConnectionOK false.
            DataConnectionOCS mauvaise = new DataConnectionOCS(DataConnectionBase.Params("/var/lib/firebird/3.0/data/absente_xyz.fdb"));
            Assert.Throws<FbException>(() => mauvaise.Connect());
            Assert.False(mauvaise.isConnectionOK());
        }

        [Fact]
        public void Select_avec_et_sans_lignes_valeur_null_et_count()
        {
            DataConnectionOCS c = DataConnectionBase.Open();
            // The fresh database is expected to hold exactly one PARAMETRES_GENERAUX row; the
            // where 0=1 variant checks that an empty result still gives a table with zero rows.
            Assert.Equal(1, c.Select("select * from PARAMETRES_GENERAUX").Rows.Count);
            Assert.Equal(0, c.Select("select * from PARAMETRES_GENERAUX where 0=1").Rows.Count);
            // SelectValue must return null both for a SQL NULL value and for a query that returns
            // no row at all.
            Assert.Null(c.SelectValue("select cast(null as integer) from rdb$database"));
            Assert.Null(c.SelectValue("select ANNEECOURANTE from PARAMETRES_GENERAUX where 0=1"));
            // COUNT est un BIGINT sous Firebird 3
            Assert.Equal(1, c.SelectInt("select count(*) from PARAMETRES_GENERAUX"));
            Assert.True(c.tableExists("conge"));
            Assert.False(c.tableExists("conge_xyz"));
            Assert.True(c.fieldExistsInTable("conge", "designation"));
            // fieldExistsInTable_sql yields a count query: a positive count means the column
            // exists, zero means it doesn't.
            Assert.True(c.SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("conge", "designation")) > 0);
            Assert.Equal(0, c.SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("conge", "designation_xyz")));
            c.Disconnect();
        }

        [Fact]
        public void Transaction_validee_puis_annulee_et_generateur()
        {
            // The second connection sees only committed data, which is how the test shows the
            // rollback discarded its insert.
            DataConnectionOCS c = DataConnectionBase.Open(), autre = DataConnectionBase.Open();
            c.StartTransaction();
            c.Exec("insert into CONGE (DEBUT, FIN, DESIGNATION) values ('2024-01-01', '2024-01-02', 'valide')");
            c.Commit();
            c.StartTransaction();
            c.Exec("insert into CONGE (DEBUT, FIN, DESIGNATION) values ('2024-01-01', '2024-01-02', 'annule')");
            // Before the rollback, the uncommitted row is visible to the connection that inserted
            // it.
            Assert.Equal(1, c.SelectInt("select count(*) from CONGE where DESIGNATION = 'annule'"));
            c.Rollback();
            Assert.Equal(1, autre.SelectInt("select count(*) from CONGE where DESIGNATION = 'valide'"));
            Assert.Equal(0, autre.SelectInt("select count(*) from CONGE where DESIGNATION = 'annule'"));

            long id = c.getID("FINANCES");
            // Two successive calls on the FINANCES generator must differ by exactly one, e.g. 41
            // then 42.
            Assert.Equal(id + 1, c.getID("FINANCES"));
            c.Disconnect();
            autre.Disconnect();
        }
    }
}
