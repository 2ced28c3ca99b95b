/*
 * Checks that OCSSynchro's managers move data to and from a local Portal test server, either in a
 * separate mono process running a copy of out/ with periods of 1, or in an OCSSynchroForm built
 * inside the test process and clicked through reflection. Both tests use the SynchroWebDb
 * connection and the OCSSynchro collection, so xUnit runs them serially with
 * OCSSynchroProgramTests. The constructor maps OCS id 1 to web id 1 and posts empty establishment
 * info before each test. Results are polled in the portal store with WaitFor, with the program's
 * log as the failure message, and registry files and attachments are restored or closed
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Win32;
using MIVENIX;
using OCSSynchro;
using QUAMERA;
using Xunit;
using static Tests.OCSSynchroProgramBase;

namespace Tests
{
    /// <summary>
    /// Les travaux de synchronisation du programme en marche vers le stand-in du portail : managers à période
    /// (programme lancé par mono depuis une copie de out/) et menu Actions (fenêtre créée ici, PerformClick).
    /// Base par défaut ocs.fdb (fixture SynchroWebDb : élève 3 avec login).
    /// </summary>
    [Collection("OCSSynchro")]
    public class OCSSynchroMenusTests : IClassFixture<SynchroWebDb>, IDisposable
    {
        /// <summary>
        /// Owned by the SynchroWebDb fixture, so this class never disconnects it.
        /// </summary>
        readonly DataConnectionOCS c;
        /// <summary>
        /// xUnit creates a new test instance per test, so each test gets its own portal, disposed
        /// in Dispose.
        /// </summary>
        readonly Portal portal = new Portal();

        public OCSSynchroMenusTests(SynchroWebDb db)
        {
            c = db.C;
            // matching (IDOCS) makes the mapping idempotent, so repeated runs don't add a second
            // row.
            c.Exec("update or insert into OCSWEB (IDOCS,IDWEB) values (1,1) matching (IDOCS)");
            portal.Admin("/_set/etabInfos?etabID=1", "{}");
        }

        public void Dispose()
        {
            // connexions restées ouvertes par ce processus (managers de la fenêtre, manager de sendErrorToHttpServeur_static)
            c.Exec("delete from MON$ATTACHMENTS where MON$REMOTE_PID = " + Process.GetCurrentProcess().Id + " and MON$ATTACHMENT_ID <> CURRENT_CONNECTION");
            // Pools are cleared after the server-side kill so pooled FbConnection objects bound to
            // dropped attachments aren't handed out again.
            FbConnection.ClearAllPools();
            portal.Dispose();
        }

        /// <summary>Partie du portail ; un chemin de clés ; null si absent.</summary>
        XElement Store(string part, params string[] path) { return Portal.Json(portal.Store(part), path); }

        /// <summary>
        /// Returns an empty string until the file exists; the shared read mode lets it read while
        /// another writer still holds the file open.
        /// </summary>
        static string Lire(string f)
        {
            if (!File.Exists(f)) return "";
            using (StreamReader r = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))) return r.ReadToEnd();
        }

        /// <summary>
        /// Queues one web payment for establishment 1 with the id used as both id and order
        /// reference, 5.00 split entirely onto service 2, and a timestamp formatted with the
        /// invariant culture so it doesn't depend on the machine's locale.
        /// </summary>
        void QueueEncaissement(int id)
        {
            portal.Admin("/_queue/encaissements?etabID=1", "{\"id\":" + id + ",\"reference_CMD\":\"" + id + "\",\"date_heure\":\"" + DateTime.Now.ToString(SynchroClass.SYNCHRO_DATE_HEURE_FORMAT, System.Globalization.CultureInfo.InvariantCulture)
                + "\",\"etat_encaissement_id\":2,\"eleve_etablissement_id\":1,\"eleve_id\":1,\"montant\":\"5.00\",\"payeur_name\":\"Payeur\",\"type_finance\":1,\"isweb\":1"
                + ",\"ventilations\":[{\"eleve_id\":1,\"service\":2,\"montant\":\"5.00\"}]}");
        }

        [Fact]
        public void Managers_a_periode_du_programme_vers_le_portail()
        {
            // Private copy of out/ per run; its tmp subfolder becomes the child's TMPDIR.
            string dir = Path.Combine(Path.GetTempPath(), "ocs_menus_" + Guid.NewGuid().ToString("N"));
            // Mono keeps the program's HKCU values in this XML file; its text is saved so the
            // finally block can restore it, or delete it if it didn't exist.
            string reg = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry", "CurrentUser", "software", "ocssynchro", "values.xml");
            string regAvant = File.Exists(reg) ? File.ReadAllText(reg) : null;
            Process p = null;
            try
            {
                Directory.CreateDirectory(Path.Combine(dir, "tmp"));
                CopierOut(dir);
                XDocument cfg = XDocument.Load(Path.Combine(dir, "config.xml"));
                // Every period drops to 1 so each manager fires quickly, and UseProcessControleur
                // false keeps the watchdog process from starting.
                foreach (var kv in new[] { Tuple.Create("urlWEBOCS", portal.Url), Tuple.Create("periodeNewLoginSec", "1"), Tuple.Create("periodeIndividusMin", "1"),
                    Tuple.Create("periodeSendLogFileMin", "1"), Tuple.Create("periodeCheckGeneralParamsChangeMin", "1"), Tuple.Create("UseProcessControleur", "false") })
                    cfg.Root.Element(kv.Item1).Value = kv.Item2;
                cfg.Save(Path.Combine(dir, "config.xml"));
                // sans date du dernier envoi complet, le premier envoi périodique des élèves les envoie tous
                if (regAvant != null) File.WriteAllText(reg, Regex.Replace(regAvant, "<value name=\"lastSendAllElevesWithLogin\"[^>]*>[^<]*</value>\\s*", ""));
                // élève 4 : login, n'est touché ni par un encaissement ni par une connexion
                c.Exec("update or insert into INDIVIDU (ID,NOM,PRENOM,REGIME,SESSION,MOT_PASSE) values (4,'N4','P4',1,'login4','pass4') matching (ID)");
                // Payment 601 and a login for student 3 are queued before launch so the first
                // GetDatas cycles find them.
                QueueEncaissement(601);
                portal.Admin("/_queue/logins?etabID=1", "[3]");

                ProcessStartInfo psi = new ProcessStartInfo("mono", "OCSSynchro.exe") { UseShellExecute = false, WorkingDirectory = dir, RedirectStandardOutput = true };
                psi.EnvironmentVariables["TMPDIR"] = Path.Combine(dir, "tmp");
                p = Process.Start(psi);
                // An empty handler drains redirected output so a full pipe can't stall the child.
                p.OutputDataReceived += (s, e) => { };
                p.BeginOutputReadLine();

                // GetDatas (toutes les secondes) : encaissement enregistré et acquitté, connexion lue, élève 3 envoyé
                Assert.True(WaitFor(() => (string)Store("encaissements", "1", "item", "encaissement", "etat_encaissement_id") == "7"), Lire(Path.Combine(dir, "OCSSynchro.log")));
                // Exactly one FINANCES row with REF_WEB 601 shows the payment was written once
                // even though GetDatas keeps polling.
                Assert.Equal(1, c.SelectInt("select count(*) from FINANCES where REF_WEB = 601"));
                // Waits until the queued login item has a non-empty delivered value and student 3
                // appears in the eleves store.
                Assert.True(WaitFor(() => Store("logins", "1", "item", "delivered").Value != "" && Store("eleves", "1", "3") != null));
                // SendLogFile et CheckGeneralParams (lancés au démarrage) : fichier log envoyé, jours de réservation envoyés
                Assert.True(WaitFor(() => Store("files").Elements().Any(f => (string)f.Element("name") == "synchro.1.local.log")));
                Assert.Equal(7, Store("resasjours", "1").Elements().Count());
                Assert.Contains("Démarrage du serveur", File.ReadAllText(Path.Combine(portal.DataDir, "files", "synchro.1.local.log")));
                // SendEleves (periodeIndividusMin = 1) : envoi de tous les élèves qui ont un login
                Assert.Null(Store("eleves", "1", "4"));
                // Student 4 is reached only through SendEleves; the 75 s limit leaves room for its
                // one-minute period plus startup.
                Assert.True(WaitFor(() => Store("eleves", "1", "4") != null, 75000));
                Assert.Equal("login4", Store("eleves", "1", "4", "login_init").Value);
            }
            finally
            {
                // Kill can throw if the process already exited; the 5 s wait lets it release its
                // files before the directory is deleted.
                if (p != null) { try { p.Kill(); } catch { } p.WaitForExit(5000); }
                if (regAvant == null) File.Delete(reg); else File.WriteAllText(reg, regAvant);
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        [Fact]
        public void Menu_Envoyer_les_individus_avec_login_atteint_le_portail()
        {
            // Unique log file for the in-process console, deleted in the finally block.
            string log = Path.Combine(Path.GetTempPath(), "ocs_menus_" + Guid.NewGuid().ToString("N") + ".log");
            // Registry key named after the entry assembly file, falling back to the QUAMERA
            // assembly; its existence and displayLog value are saved so the finally block can put
            // them back.
            string cle = @"Software\" + Path.GetFileNameWithoutExtension((Assembly.GetEntryAssembly() ?? typeof(QUAMERARegistryFunctions).Assembly).Location);
            object displayLog = QUAMERARegistryFunctions.loadValueFromHKCUApplication("displayLog");
            bool cleAvant = Registry.CurrentUser.OpenSubKey(cle) != null;
            QUAMERAConsole.Create(log, false, true, QUAMERAConsole.LogLevel.Info, 300, true);
            // Fields are changed in memory only and saveToXMLFile is never called, so no
            // config.xml is rewritten.
            ConfigSynchro.createSingleton(false);
            ConfigSynchro.config.urlWEBOCS = portal.Url;
            ConfigSynchro.config.UseProcessControleur = false;
            // longues périodes : hors SendLogFile et CheckGeneralParams lancés au démarrage, seuls les menus font travailler les managers
            ConfigSynchro.config.periodeNewLoginSec = ConfigSynchro.config.periodeIndividusMin = ConfigSynchro.config.periodeSendLogFileMin = ConfigSynchro.config.periodeCheckGeneralParamsChangeMin = 3600;
            // Resets the private static _etablissement of SynchroDataLoader so establishment data
            // isn't carried over from earlier tests in the same process.
            typeof(SynchroDataLoader).GetField("_etablissement", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            object form = null;
            Exception erreur = null;
            // Tests.csproj ne référence pas System.Windows.Forms : la fenêtre est pilotée par réflexion
            Type app = typeof(OCSSynchroForm).BaseType.Assembly.GetType("System.Windows.Forms.Application");
            // Application.Run blocks and pumps messages, so it gets its own STA thread; the form
            // is created on that thread so it owns its handle.
            Thread t = new Thread(() =>
            {
                try { form = Activator.CreateInstance(typeof(OCSSynchroForm)); app.GetMethod("Run", new[] { typeof(OCSSynchroForm).BaseType }).Invoke(null, new[] { form }); }
                catch (Exception e) { erreur = e; }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Reflection helpers: get reads a property, ui calls Invoke or BeginInvoke so work
            // runs on the form's thread, champ reads a private form field, clic builds a delegate
            // calling PerformClick on a named menu item.
            Func<object, string, object> get = (o, n) => o.GetType().GetProperty(n).GetValue(o);
            Func<object, string, Func<object>, object> ui = (o, m, f) => o.GetType().GetMethod(m, new[] { typeof(Delegate) }).Invoke(o, new object[] { f });
            Func<string, object> champ = n => typeof(OCSSynchroForm).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Func<string, Func<object>> clic = n => () => champ(n).GetType().GetMethod("PerformClick").Invoke(champ(n), null);
            // clic attendu sans fenêtre modale : borné, pour ne pas bloquer sur un MessageBox
            Action<string> clicSync = n =>
            {
                ManualResetEvent fait = new ManualResetEvent(false);
                // BeginInvoke returns at once and the event is set only after PerformClick
                // returns, so a modal dialog leaves it unset and the 30 s wait fails with the log.
                ui(form, "BeginInvoke", () => { clic(n)(); fait.Set(); return null; });
                Assert.True(fait.WaitOne(30000), n + " : " + Lire(log));
            };
            try
            {
                // Waits for either a startup exception or a created handle; the second clause then
                // fails with the exception text if one occurred.
                Assert.True(WaitFor(() => erreur != null || (form != null && (bool)get(form, "IsHandleCreated"))) && erreur == null, "" + erreur);
                // Enabled and _managerManuel are read through Invoke so the access happens on the
                // UI thread.
                Assert.True(WaitFor(() => (bool)ui(form, "Invoke", () => (bool)get(champ("ActionsMenuItem"), "Enabled") && champ("_managerManuel") != null)), Lire(log));
                // fin des envois du démarrage (infos de l'établissement lues)
                Assert.True(WaitFor(() => Store("files").Elements().Count() == 1 && !((SynchroManager)champ("_managerCheckGeneralParams")).isBusy()), Lire(log));
                // With every period at 3600, student 3 can only appear through the menu click
                // below.
                Assert.Null(Store("eleves", "1", "3"));

                clicSync("sendElevesLogin");         // Actions > Envoyer tous les individus qui ont un login
                Assert.True(WaitFor(() => Store("eleves", "1", "3") != null), Lire(log));
                Assert.Equal("login3", Store("eleves", "1", "3", "login_init").Value);
            }
            finally
            {
                if (form != null)
                {
                    // Periodic managers plus the manual one, nulls skipped.
                    Func<SynchroManager[]> managers = () => ((System.Collections.Generic.List<SynchroManager>)champ("_synchroManagers")).Concat(new[] { (SynchroManager)champ("_managerManuel") }).Where(m => m != null).ToArray();
                    // Waits for every manager to go idle before stopping so no send is
                    // interrupted.
                    WaitFor(() => !managers().Any(m => m.isBusy()));
                    ui(form, "Invoke", () =>
                    {
                        // Stopping, unsubscribing and closing happen in one Invoke on the UI
                        // thread, which ends Application.Run and lets the thread finish.
                        foreach (SynchroManager m in managers()) m.stop();
                        champ("checkBoxNoDisplayLog").GetType().GetProperty("Checked").SetValue(champ("checkBoxNoDisplayLog"), true);   // retire l'abonnement au log
                        typeof(OCSSynchroForm).GetField("closingProcess", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);   // fermeture sans StopProcessNet
                        form.GetType().GetMethod("Close", Type.EmptyTypes).Invoke(form, null);
                        return null;
                    });
                    // Join is bounded so a message loop that doesn't end can't block the suite.
                    t.Join(10000);
                }
                // Deletes the key if the test created it; otherwise puts displayLog back to its
                // saved value or removes it.
                if (!cleAvant) Registry.CurrentUser.DeleteSubKeyTree(cle, false);
                else using (RegistryKey k = Registry.CurrentUser.CreateSubKey(cle))
                    if (displayLog == null) k.DeleteValue("displayLog", false); else k.SetValue("displayLog", displayLog);
                // Console is re-created without the temporary file before that file is deleted.
                QUAMERAConsole.Create(null, true, false, QUAMERAConsole.LogLevel.Info, 300, true);
                File.Delete(log);
            }
        }
    }
}
