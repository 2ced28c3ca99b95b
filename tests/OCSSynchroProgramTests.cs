/*
 * Runs the built OCSSynchro program as separate mono processes, drives its window on a private
 * Xvfb display with xdotool, and checks the effects through its log, config.xml, the Mono registry
 * files, the portal store and /proc. OCSSynchroProgramBase is the class fixture: it starts Xvfb on
 * a free display, calls TestDatabase.Create("gui"), saves the two registry files for Dispose to
 * restore, and provides WaitFor and CopierOut, which OCSSynchroMenusTests also imports. Each
 * OCSSynchroProgramTests instance makes its own copy of out/ with a rewritten ini, the test portal
 * URL and a test xdg-open script. Its Dispose kills every process whose environment carries that
 * copy's TMPDIR.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using OCSSynchro;
using QUAMERA;
using Xunit;
using static Tests.OCSSynchroProgramBase;

namespace Tests
{
    /// <summary>Base ocs_test_gui.fdb pour les copies du programme, et valeurs du registre (HKCU\Software\OCSSynchro, clé Run) remises en fin de classe.</summary>
    public class OCSSynchroProgramBase : IDisposable
    {
        /// <summary>
        /// Mono stores HKCU keys as values.xml files under this folder; FichierRun is the startup
        /// Run key and FichierAppli the program's own key.
        /// </summary>
        public static readonly string Registre = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry", "CurrentUser", "software");
        public static readonly string FichierRun = Path.Combine(Registre, "microsoft", "windows", "currentversion", "run", "values.xml");
        public static readonly string FichierAppli = Path.Combine(Registre, "ocssynchro", "values.xml");
        /// <summary>
        /// Original text of each registry file, or null when it didn't exist so Dispose deletes a
        /// file the tests created.
        /// </summary>
        readonly Dictionary<string, string> sauvegarde = new Dictionary<string, string>();
        /// <summary>Écran Xvfb propre à ces tests : les fenêtres des autres tests (formulaires dans le processus de test) n'y sont pas.</summary>
        public static string Display;
        readonly Process xvfb;

        public OCSSynchroProgramBase()
        {
            // Starting at 91, skips every display number whose X socket or lock file exists; if
            // :91 and :92 are taken, Display becomes :93.
            int n = 91;
            while (File.Exists("/tmp/.X11-unix/X" + n) || File.Exists("/tmp/.X" + n + "-lock")) n++;
            Display = ":" + n;
            xvfb = Process.Start(new ProcessStartInfo("Xvfb", Display + " -screen 0 1280x1024x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true });
            // Waits up to 100 × 100 ms = 10 s for the socket and carries on even if it never
            // appears.
            for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + n); i++) Thread.Sleep(100);
            // The returned connection is closed at once and pools cleared so the test process
            // keeps no attachment open while the program copies use the database.
            TestDatabase.Create("gui").Disconnect();
            FbConnection.ClearAllPools();
            foreach (string f in new[] { FichierRun, FichierAppli }) sauvegarde[f] = File.Exists(f) ? File.ReadAllText(f) : null;
        }

        public void Dispose()
        {
            try { xvfb.Kill(); } catch { }
            foreach (var kv in sauvegarde)
                if (kv.Value == null) File.Delete(kv.Key); else File.WriteAllText(kv.Key, kv.Value);
        }

        /// <summary>
        /// Polls every 200 ms until cond holds or ms elapse (20 s by default), then evaluates cond
        /// once more so a condition that turned true during the last sleep isn't missed.
        /// </summary>
        public static bool WaitFor(Func<bool> cond, int ms = 20000)
        {
            for (Stopwatch w = Stopwatch.StartNew(); w.ElapsedMilliseconds < ms; Thread.Sleep(200)) if (cond()) return true;
            return cond();
        }

        /// <summary>Copie les programmes de out/ dans dir (sans les tests, les logs ni les signaux OK).</summary>
        public static void CopierOut(string dir)
        {
            foreach (string f in Directory.GetFiles(Path.Combine(TestDatabase.Root, "out")))
            {
                string n = Path.GetFileName(f);
                // File.Copy doesn't overwrite, so dir must not already contain these files.
                if (!n.StartsWith("Tests.") && !n.StartsWith("xunit") && !n.EndsWith(".log") && !n.EndsWith(".reponseOK")) File.Copy(f, Path.Combine(dir, n));
            }
        }
    }

    /// <summary>
    /// Le programme OCSSynchro lancé par mono depuis une copie de out/ (base ocs_test_gui.fdb, portail de test,
    /// dossier temporaire propre), piloté sous Xvfb par xdotool : Mono donne à chaque contrôle une fenêtre X nommée par son texte.
    /// </summary>
    [Collection("OCSSynchro")]
    public class OCSSynchroProgramTests : IClassFixture<OCSSynchroProgramBase>, IDisposable
    {
        /// <summary>
        /// Admin and Arret are typed into the admin and stop password prompts; Fenetre is an
        /// anchored title regex for xdotool search --name.
        /// </summary>
        const string Admin = "<ADMIN_PASSWORD>", Arret = "<STOP_PASSWORD>", Fenetre = "^OCS WEB Synchro$";
        /// <summary>
        /// Pixel positions of the General and ? menu titles on the menu bar, passed to Menu as x.
        /// </summary>
        const int General = 45, Aide = 175;
        readonly Portal portal = new Portal();
        /// <summary>
        /// Per-test folder; its tmp path is the TMPDIR value Pids uses to recognise processes
        /// launched from this copy.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ocs_gui_" + Guid.NewGuid().ToString("N"));

        public OCSSynchroProgramTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "tmp"));
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            CopierOut(dir);
            // Points the copied ini at ocs_test_gui.fdb by replacing the file name in its database
            // path.
            File.WriteAllText(Path.Combine(dir, "PelmenoCSv2.ini"), File.ReadAllText(Path.Combine(dir, "PelmenoCSv2.ini")).Replace("/ocs.fdb", "/ocs_test_gui.fdb"));
            // Replaces the default local synchro URL in config.xml with this test's portal.
            Config("http://127.0.0.1:8089/synchro.php", portal.Url);
            // xdg-open de test : note le fichier à ouvrir
            File.WriteAllText(Path.Combine(dir, "bin", "xdg-open"), "#!/bin/sh\necho \"$@\" >> \"" + Path.Combine(dir, "ouvert.txt") + "\"\n");
            // Run puts bin first on PATH, so the program finds this script instead of a system
            // xdg-open; chmod makes it executable.
            Exec("chmod", "+x " + Path.Combine(dir, "bin", "xdg-open"));
        }

        public void Dispose()
        {
            // ce que le test a lancé, par pid : le programme et ce qu'il a lancé (contrôleur, StartProcessNet, programme relancé)
            WaitFor(() =>
            {
                // Each pass rescans, so processes started by the ones just killed are caught on
                // the next pass, for up to 10 s.
                List<int> l = Pids("");
                foreach (int pid in l) try { Process.GetProcessById(pid).Kill(); } catch { }
                return l.Count == 0;
            }, 10000);
            portal.Dispose();
            try { Directory.Delete(dir, true); } catch { }
        }

        #region outils
        /// <summary>
        /// Plain text replacement in the copy's config.xml; does nothing if de isn't present.
        /// </summary>
        void Config(string de, string vers)
        {
            string f = Path.Combine(dir, "config.xml");
            File.WriteAllText(f, File.ReadAllText(f).Replace(de, vers));
        }

        Process Run(string args = "")
        {
            // exec makes mono replace the shell, so the returned Process is the program itself,
            // with both output streams appended to sortie.txt in the copy.
            ProcessStartInfo psi = new ProcessStartInfo("sh", "-c \"exec mono OCSSynchro.exe " + args + " >> sortie.txt 2>&1\"") { UseShellExecute = false, WorkingDirectory = dir };
            // bin first on PATH for the test xdg-open, TMPDIR marks every descendant for Pids,
            // DISPLAY targets the private Xvfb.
            psi.EnvironmentVariables["PATH"] = Path.Combine(dir, "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            psi.EnvironmentVariables["TMPDIR"] = Path.Combine(dir, "tmp");
            psi.EnvironmentVariables["DISPLAY"] = OCSSynchroProgramBase.Display;
            return Process.Start(psi);
        }

        static string Exec(string file, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["DISPLAY"] = OCSSynchroProgramBase.Display;
            using (Process p = Process.Start(psi))
            {
                string s = p.StandardOutput.ReadToEnd();
                // Standard error is read and discarded; only trimmed standard output is returned.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return s.Trim();
            }
        }

        string Log
        {
            get
            {
                // Empty until the program has created its log; shared read mode lets the running
                // program keep writing.
                string f = Path.Combine(dir, "OCSSynchro.log");
                if (!File.Exists(f)) return "";
                using (StreamReader r = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))) return r.ReadToEnd();
            }
        }

        /// <summary>Processus lancés depuis la copie (ils héritent de son TMPDIR) dont la ligne de commande contient quoi.</summary>
        List<int> Pids(string quoi)
        {
            List<int> l = new List<int>();
            foreach (string p in Directory.GetDirectories("/proc"))
            {
                try
                {
                    int pid;
                    // Non-numeric /proc entries such as self or sys are skipped.
                    if (!int.TryParse(Path.GetFileName(p), out pid)) continue;
                    // NUL separators become spaces so quoi can span several arguments, as in
                    // "StopProcessNet.exe OCSSynchro.exe delay_ms=1500".
                    string cmd = File.ReadAllText(p + "/cmdline").Replace('\0', ' ');
                    // The leading NUL and the trailing NUL match the TMPDIR entry whole, even when
                    // it comes first, so a copy whose tmp path only starts the same way doesn't
                    // match. Processes that vanish or deny access throw and are ignored by the
                    // catch.
                    if (("\0" + File.ReadAllText(p + "/environ")).Contains("\0TMPDIR=" + Path.Combine(dir, "tmp") + "\0") && cmd.Contains(quoi)) l.Add(pid);
                }
                catch { }
            }
            return l;
        }

        /// <summary>
        /// First window id xdotool prints for the title regex, or null when no window matches.
        /// </summary>
        static string Win(string nom) { return Exec("xdotool", "search --name \"" + nom + "\"").Split('\n').Select(s => s.Trim()).FirstOrDefault(s => s != ""); }
        /// <summary>Pixels non blancs de la fenêtre (texte affiché dans la zone du log).</summary>
        double Encre(string win)
        {
            // Leaves 500 ms for repainting before the capture.
            Thread.Sleep(500);
            string f = Path.Combine(dir, "capture.png");
            Exec("import", "-window " + win + " " + f);
            // Shaves a 4-pixel border, turns every non-white pixel black and prints (1 − mean) ×
            // width × height, the count of non-white pixels: a 100×50 capture with 250 of them has
            // mean 0.95, giving 0.05 × 5000 = 250.
            return double.Parse(Exec("convert", f + " -shave 4x4 -fill black +opaque white -format %[fx:(1-mean)*w*h] info:"), System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Clicks at (x, y) relative to the window, 10,10 by default, then pauses 300 ms.
        /// </summary>
        static void Click(string win, int x = 10, int y = 10) { Exec("xdotool", "mousemove --window " + win + " " + x + " " + y + " click 1"); Thread.Sleep(300); }

        static string Attendre(string nom)
        {
            string w = null;
            // Fails the test with the window name after WaitFor's 20 s default; w keeps the id
            // found by the last poll.
            Assert.True(WaitFor(() => (w = Win(nom)) != null), "fenêtre " + nom);
            return w;
        }

        /// <summary>Elément n (0..) du menu dont le titre est à l'abscisse x de la barre de menus ; refait si fait reste faux.</summary>
        static void Menu(int x, int n, Func<bool> fait)
        {
            string m = Attendre("^menuStrip1$");
            // Up to three tries; Escape closes the menu between tries, and after the third failure
            // the method returns without failing.
            for (int i = 0; i < 3; i++)
            {
                Click(m, x, 15);
                Thread.Sleep(800);
                // The title is clicked at y 15, then the item at x + 60 and y 39 + 22 n, so item 1
                // is at y 61 and item 4 at y 127.
                Click(m, x + 60, 39 + 22 * n);
                if (WaitFor(fait, 4000)) return;
                Exec("xdotool", "key Escape");
            }
        }
        static Func<bool> Ouverte(string nom) { return () => Win(nom) != null; }

        /// <summary>Saisie dans la fenêtre GetValueForm nommée titre, puis OK (Entrée).</summary>
        static void Saisie(string titre, string valeur)
        {
            // Clicks the input field, selects all so any existing text is replaced, types at 20 ms
            // per key and confirms with Return.
            Click(Attendre(titre), 100, 45);
            Exec("xdotool", "key ctrl+a");
            Exec("xdotool", "type --delay 20 \"" + valeur + "\"");
            Exec("xdotool", "key Return");
            Thread.Sleep(500);
        }

        /// <summary>
        /// True when the Run key file holds a value named OCSSynchro.
        /// </summary>
        static bool RunOCSSynchro { get { return File.Exists(OCSSynchroProgramBase.FichierRun) && File.ReadAllText(OCSSynchroProgramBase.FichierRun).Contains("name=\"OCSSynchro\""); } }
        #endregion

        [Fact]
        public void Demarrage_nostart_puis_seconde_copie_refusee_puis_synchronisation()
        {
            Process p = Run("nostart");
            Attendre(Fenetre);
            Assert.True(WaitFor(() => Log.Contains("Synchronisation arrêtée")));
            Assert.Contains("Démarrage du serveur", Log);
            Assert.Contains("Site WEB : " + portal.Url, Log);   // config.xml chargé
            // The window matched by "marrer$" must exist while synchronisation is stopped.
            Assert.NotNull(Win("marrer$"));
            Thread.Sleep(4000);
            // After 4 s the portal's PelmenoParams is still empty, so nothing was sent while
            // stopped.
            Assert.Equal("{}", portal.Store("PelmenoParams"));

            // A second copy must show an Erreur dialog and stay alive until OK is clicked, while
            // exactly one main window exists.
            Process p2 = Run();
            Attendre("^Erreur$");
            Assert.False(p2.WaitForExit(1000));
            Assert.Single(Exec("xdotool", "search --name \"" + Fenetre + "\"").Split('\n'));
            Click(Attendre("^OK$"));
            Assert.True(p2.WaitForExit(10000));

            // Every process of the copy, watchdog included, is killed before a normal start.
            foreach (int pid in Pids("")) try { Process.GetProcessById(pid).Kill(); } catch { }
            Assert.True(p.WaitForExit(10000));
            Run();
            // A normal start must send parameters containing OCSSynchroVersion and show the STOP
            // button.
            Assert.True(WaitFor(() => portal.Store("PelmenoParams").Contains("OCSSynchroVersion")));
            Assert.True(WaitFor(() => Log.Contains("Synchronisation démarrée")));   // base connectée
            Assert.NotNull(Win("^STOP$"));
        }

        [Fact]
        public void Bouton_Stop_demande_le_mot_de_passe_d_arret()
        {
            Run();
            string stop = Attendre("^STOP$");
            Click(stop);
            // A wrong password must leave the STOP button and no stop message; the correct one
            // stops synchronisation and removes the button.
            Saisie("^Mot de passe d'arr", "faux");
            Thread.Sleep(1000);
            Assert.NotNull(Win("^STOP$"));
            Assert.DoesNotContain("arrêtée par click", Log);
            Click(stop);
            Saisie("^Mot de passe d'arr", Arret);
            Assert.True(WaitFor(() => Log.Contains("Synchronisation arrêtée par click sur bouton Stop")));
            Assert.Null(Win("^STOP$"));
        }

        [Fact]
        public void Lancement_au_demarrage_de_Windows_par_argument_et_menu()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(OCSSynchroProgramBase.FichierRun));
            // The Run key file starts empty so RunOCSSynchro is false until the program writes its
            // entry.
            File.WriteAllText(OCSSynchroProgramBase.FichierRun, "<values>\n</values>");
            Process p = Run("start_with_windows");
            Assert.True(WaitFor(() => RunOCSSynchro));
            Assert.Contains(Path.Combine(dir, "OCSSynchro.exe"), File.ReadAllText(OCSSynchroProgramBase.FichierRun));
            // With start_with_windows the entry must name the copy's executable and no main window
            // may appear within 1.5 s.
            Thread.Sleep(1500);
            Assert.Null(Win(Fenetre));
            p.Kill();

            Run("nostart");
            Attendre(Fenetre);
            // Item 0 of General toggles the entry: the first admin password removes it, the second
            // adds it back.
            Menu(General, 0, Ouverte("^Mot de passe$"));
            Saisie("^Mot de passe$", Admin);
            Assert.True(WaitFor(() => !RunOCSSynchro));
            Menu(General, 0, Ouverte("^Mot de passe$"));
            Saisie("^Mot de passe$", Admin);
            Assert.True(WaitFor(() => RunOCSSynchro));
        }

        [Fact]
        public void Configurer_enregistre_config_xml_et_relance_les_managers()
        {
            using (Portal autre = new Portal())
            {
                Run();
                Attendre("^STOP$");
                // Item 1 asks for the admin password, then opens the configuration dialog.
                Menu(General, 1, Ouverte("^Mot de passe$"));
                Saisie("^Mot de passe$", Admin);
                string d = Attendre("^Configuration OCSSynchro$");
                Click(d, 374, 250);   // valeur de urlWEBOCS
                Click(d, 374, 250);
                Exec("xdotool", "key ctrl+a");
                Exec("xdotool", "type --delay 10 \"" + autre.Url + "\"");
                Exec("xdotool", "key Return");
                Click(Attendre("^Enregistrer$"));
                Click(Attendre("^OK$"));
                // arrêt, configuration relue (adresse du site), relance des managers
                Assert.True(WaitFor(() => Regex.IsMatch(Log, "Synchronisation démarrée[\\s\\S]*Synchronisation arrêtée\\s+\\S+ \\S+ OCSSynchro.ConfigSynchro\\s+\\S+ \\S+ Site WEB : " + Regex.Escape(autre.Url) + "\\s+\\S+ \\S+ Synchronisation démarrée")), Log);
                Assert.Contains("<urlWEBOCS>" + autre.Url + "</urlWEBOCS>", File.ReadAllText(Path.Combine(dir, "config.xml")));
            }
        }

        [Fact]
        public void Log_effacer_niveau_fichier_aide_et_case_ne_pas_afficher()
        {
            Run("nostart");
            Assert.True(WaitFor(() => Log.Contains("Synchronisation arrêtée")));
            string texte = Attendre("Site WEB");   // zone du log, nommée par son premier texte
            // Above 300 non-white pixels means log text is drawn; after Effacer it must fall below
            // 50.
            Assert.True(Encre(texte) > 300);
            Click(Attendre("^Effacer$"));
            Assert.True(Encre(texte) < 50);

            Menu(Aide, 1, Ouverte("^OCSSynchro$"));   // ? > Niveau de log
            // Typing 3 must log the DEBUG level, and the new message makes the log area show text
            // again.
            Saisie("^OCSSynchro$", "3");
            Assert.True(WaitFor(() => Log.Contains("Niveau de log : " + QUAMERAConsole.LogLevel.DEBUG)));
            Assert.True(Encre(texte) > 300);

            // With the box checked, the cleared area must stay nearly blank even after the Info
            // level message is written.
            Click(Attendre("^Ne pas afficher le log$"));
            Click(Attendre("^Effacer$"));
            Menu(Aide, 1, Ouverte("^OCSSynchro$"));
            Saisie("^OCSSynchro$", "1");
            Assert.True(WaitFor(() => Log.Contains("Niveau de log : " + QUAMERAConsole.LogLevel.Info)));
            Assert.True(Encre(texte) < 50);

            // Item 4 of General calls xdg-open; the test script writing ouvert.txt is also Menu's
            // retry condition.
            Menu(General, 4, () => File.Exists(Path.Combine(dir, "ouvert.txt")));   // Ouvrir le fichier log
            Assert.Contains(Path.Combine(dir, "OCSSynchro.log"), File.ReadAllText(Path.Combine(dir, "ouvert.txt")));

            Click(texte);
            // F1 with the focus in the log area must open the help window.
            Exec("xdotool", "key F1");
            Attendre("^Manuel d'aide$");
        }

        [Fact]
        public void F6_et_F9_avant_le_demarrage_de_la_synchronisation()
        {
            Process p = Run("nostart");
            Assert.True(WaitFor(() => Log.Contains("Synchronisation arrêtée")));
            Click(Attendre("^La synchronisation est arr"));
            foreach (string touche in new[] { "F6", "F9" })
            {
                Exec("xdotool", "key " + touche);
                // Each key gets 3 s during which the program must not exit.
                Assert.False(WaitFor(() => p.HasExited, 3000), touche);
            }
        }

        /// <summary>Configuration d'une autre classe que ConfigSynchro, enregistrée et relue par ConfigFileXML.</summary>
        public class ConfigEssai : ConfigFileXML { public string valeur = "défaut"; }

        [Fact]
        public void Configuration_enregistree_et_relue_dans_le_dossier_du_programme()
        {
            // f is config.xml as resolved by AddToApplicationPath; its bytes are saved and written
            // back in finally.
            string f = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml"), courant = Directory.GetCurrentDirectory();
            byte[] avant = File.ReadAllBytes(f);
            Directory.SetCurrentDirectory(dir);   // dossier courant autre que celui du programme
            try
            {
                ConfigSynchro.createSingleton(true);
                ConfigSynchro.config.urlWEBOCS = portal.Url;
                ConfigSynchro.config.saveToXMLFile();
                // Reloading after saving from another current directory must find the saved URL,
                // so the file is resolved against the program folder rather than the current one.
                ConfigSynchro.createSingleton(true);
                Assert.Equal(portal.Url, ConfigSynchro.config.urlWEBOCS);

                new ConfigEssai { valeur = "enregistrée" }.saveToXMLFile();
                // createFromXMLFile is non-public and static, so it is called by reflection with
                // the target type.
                object lu = typeof(ConfigFileXML).GetMethod("createFromXMLFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { typeof(ConfigEssai) });
                Assert.Equal("enregistrée", ((ConfigEssai)lu).valeur);
            }
            finally
            {
                Directory.SetCurrentDirectory(courant);
                File.WriteAllBytes(f, avant);
                // Removes any save.config folder beside config.xml, ignoring failures.
                try { Directory.Delete(Path.Combine(Path.GetDirectoryName(f), "save.config"), true); } catch { }
            }
        }

        [Fact]
        public void Fermer_et_redemarrer_avec_le_mot_de_passe_admin()
        {
            Process p = Run("nostart");
            Attendre(Fenetre);
            // The watchdog must be running exactly once before closing.
            Assert.True(WaitFor(() => Pids("ProcessControleur.exe").Count == 1));
            Click(Attendre("^Ne pas afficher le log$"));
            Click(Attendre("^Fermer$"));
            Saisie("code de fermeture", Admin);
            // The admin code on Fermer must launch StopProcessNet with a 1500 ms delay.
            Assert.True(WaitFor(() => Pids("StopProcessNet.exe OCSSynchro.exe delay_ms=1500").Count == 1, 5000));
            Assert.True(p.WaitForExit(10000));
            Thread.Sleep(2500);
            // After exit and 2.5 s more, no .exe process from the copy remains.
            Assert.Empty(Pids(".exe"));   // ni StartProcessNet, ni programme relancé, contrôleur arrêté
            // After closing, the program's registry file must hold displayLog as the string 1.
            Assert.Contains("<value name=\"displayLog\"\ntype=\"string\">1</value>", File.ReadAllText(OCSSynchroProgramBase.FichierAppli));

            p = Run("nostart");
            Attendre(Fenetre);
            // Item 3 (Redémarrer) must launch both StartProcessNet and StopProcessNet, then a new
            // OCSSynchro process with a window.
            Menu(General, 3, Ouverte("code de fermeture"));   // Redémarrer
            Saisie("code de fermeture", Admin);
            Assert.True(WaitFor(() => Pids("StartProcessNet.exe OCSSynchro.exe delay_ms=1500").Count == 1, 5000));
            Assert.True(Pids("StopProcessNet.exe OCSSynchro.exe delay_ms=1500").Count == 1);
            Assert.True(p.WaitForExit(10000));
            Assert.True(WaitFor(() => Pids("OCSSynchro.exe").Any(id => id != p.Id) && Win(Fenetre) != null));
            // Splitting on the startup message gives 4 pieces for 3 startups in the shared log:
            // the first run, the second run and the relaunch.
            Assert.Equal(4, Log.Split(new[] { "Démarrage du serveur" }, StringSplitOptions.None).Length);
        }

        [Fact]
        public void Chien_de_garde_lance_et_signaux_OK()
        {
            // signal OK toutes les 2 s, contrôleur à 5 périodes : 10 s
            Config("<periodeNewLoginSec>10</periodeNewLoginSec>", "<periodeNewLoginSec>2</periodeNewLoginSec>");
            // The signal file's content must change within 5 s, well inside one 2 s period plus
            // margin, and the watchdog must run with process=OCSSynchro and timeout_sec=10.
            Run("nostart");
            string signal = Path.Combine(dir, "OCSSynchro.reponseOK");
            Assert.True(WaitFor(() => File.Exists(signal)));
            string premier = File.ReadAllText(signal);
            Assert.True(WaitFor(() => File.ReadAllText(signal) != premier, 5000));
            Assert.True(WaitFor(() => Pids("ProcessControleur.exe process=OCSSynchro timeout_sec=10").Count == 1));
        }
    }
}
