using System;
using System.Diagnostics;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using MIVENIX;
using Xunit;

// La bibliothèque garde des paramètres en statiques (paramètres généraux, trimestre, pré-encaissements) :
// les classes de test, chacune sur sa base, tournent l'une après l'autre.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Base neuve par classe de test (les classes tournent en parallèle) : database/create_db.sh, puis connexion ouverte.</summary>
    public static class TestDatabase
    {
        public static string Root { get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(TestDatabase).Assembly.Location), "..")); } }

        /// <summary>Recrée la base du chemin donné (par défaut celle de out/PelmenoCSv2.ini) par database/create_db.sh.</summary>
        public static void Recreate(string path = "")
        {
            FbConnection.ClearAllPools();
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(Root, "database", "create_db.sh") + "\" " + path);
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("create_db.sh : " + err);
            }
        }

        /// <summary>Crée /var/lib/firebird/3.0/data/ocs_test_NOM.fdb depuis schema.sql, exécute le SQL donné, et rend une connexion ouverte.</summary>
        public static DataConnectionOCS Create(string name, params string[] sql)
        {
            string path = "/var/lib/firebird/3.0/data/ocs_test_" + name + ".fdb";
            Recreate(path);
            DatabaseConnectionParams prm = DataConnectionOCS.getBaseParams();
            prm.database = path;
            DataConnectionOCS c = new DataConnectionOCS(prm);
            c.Connect();
            foreach (string s in sql) c.Exec(s);
            return c;
        }
    }
}
