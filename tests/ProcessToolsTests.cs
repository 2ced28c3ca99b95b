/*
 * Runs the StartProcessNet and StopProcessNet executables under mono as child processes, then
 * checks what they print and what they do to other processes. Each test starts copies of
 * /bin/sleep under a unique name, so the tools can find them by name in the process list. It then
 * runs the tool through RunUntil, which retries up to three times, and asserts the printed
 * messages and that the sleepers ended. Checks on program start use a marker file in the temp
 * directory that /usr/bin/touch creates when the tool launches it; the tests poll for that file
 * and delete it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>Les tests qui parcourent la liste des processus ne tournent pas en même temps que les autres
    /// (un processus qui se termine pendant le parcours fait échouer la lecture de son nom).</summary>
    [CollectionDefinition("Processus", DisableParallelization = true)]
    public class ProcessusCollection { }

    /// <summary>StartProcessNet (004) et StopProcessNet (005), lancés sous mono comme OCSSynchro les lance.</summary>
    [Collection("Processus")]
    public class ProcessToolsTests
    {
        /// <summary>
        /// Resolves a file name against the directory of the test assembly, so the tool executables
        /// must sit next to it.
        /// </summary>
        public static string Out(string file) { return Path.Combine(Path.GetDirectoryName(typeof(ProcessToolsTests).Assembly.Location), file); }

        /// <summary>
        /// Runs the tool through mono with its quoted full path followed by args, and returns
        /// everything the tool wrote to standard output.
        /// </summary>
        public static string Run(string exe, string args, int timeoutMs = 20000)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Out(exe) + "\" " + args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // ReadToEnd runs before WaitForExit, which keeps a child that fills the redirected
                // pipe from blocking. This call only returns once the child closes its output, so
                // timeoutMs bounds just the wait that follows.
                string s = p.StandardOutput.ReadToEnd();
                // The result of WaitForExit is not checked, so the output is returned whether or
                // not the process exited within timeoutMs.
                p.WaitForExit(timeoutMs);
                return s;
            }
        }

        /// <summary>Comme l'opérateur, relance l'outil, trois fois au plus, tant que sa sortie n'a pas le texte attendu.</summary>
        static string RunUntil(string exe, string args, string attendu)
        {
            string s = "";
            // Starting from an empty string makes the first run always happen. If the first output
            // lacks the text and the second has it, exactly two runs happen and the second output
            // is returned. If all three miss, the last output is returned and the caller's
            // assertion fails on it.
            for (int i = 0; i < 3 && !s.Contains(attendu); i++) s = Run(exe, args);
            return s;
        }

        /// <summary>Un programme natif au nom unique (copie de sleep), visible sous ce nom dans la liste des processus.</summary>
        static Process StartSleeper(string name)
        {
            // An existing copy with the same name is reused as it is; only a missing one is copied
            // from /bin/sleep.
            string copy = Path.Combine(Path.GetTempPath(), name);
            if (!File.Exists(copy)) File.Copy("/bin/sleep", copy);
            // chmod +x is applied on every call, whether the copy was just made or already
            // existed.
            Process.Start("chmod", "+x " + copy).WaitForExit();
            // sleep 60 keeps the process alive long enough for the tool to find it; the caller
            // gets the Process back to check HasExited or WaitForExit.
            return Process.Start(copy, "60");
        }

        [Fact]
        public void StopProcessNet_attend_puis_arrete_les_processus_du_nom()
        {
            // Two processes with the same name check that every process matching the name is
            // stopped, not only the first one found.
            Process a = StartSleeper("ocsstopa"), b = StartSleeper("ocsstopa");
            // Lets both sleepers appear in the process list before the tool scans it.
            Thread.Sleep(300);
            Stopwatch sw = Stopwatch.StartNew();
            // Arguments are a name with no matching process, the sleepers' name and delay_ms=500.
            // The stopwatch check below requires at least those 500 ms to pass.
            string output = RunUntil("StopProcessNet.exe", "inconnu_xyz ocsstopa delay_ms=500", "Process arrêté ocsstopa");
            Assert.True(sw.ElapsedMilliseconds >= 500);
            Assert.Contains("Process arrêté ocsstopa", output);
            Assert.DoesNotContain("Process arrêté inconnu_xyz", output);
            // Gives the stopped processes time to be reaped before HasExited is read.
            Thread.Sleep(300);
            Assert.True(a.HasExited && b.HasExited, "les deux processus sont arrêtés");
            if (!a.HasExited) a.Kill(); if (!b.HasExited) b.Kill();
        }

        [Fact]
        public void StartProcessNet_arrete_le_nom_donne_puis_demarre_le_programme_avec_ses_arguments()
        {
            Process old = StartSleeper("ocsstartb");
            Thread.Sleep(300);
            // A GUID in the marker name keeps an older file from a previous run from satisfying
            // the check.
            string mark = Path.Combine(Path.GetTempPath(), "ocs_start_" + Guid.NewGuid().ToString("N"));
            // The program path and its argument come first, then the tool's own options. The test
            // checks that the named process is stopped and that touch receives the marker path.
            string output = RunUntil("StartProcessNet.exe", "/usr/bin/touch " + mark + " delay_ms=200 stop=ocsstartb", "Process arrêté ocsstartb");
            Assert.Contains("Démarrage de /usr/bin/touch dans 200 ms", output);
            Assert.Contains("Process arrêté ocsstartb", output);
            Assert.True(old.WaitForExit(2000));
            // Polls up to 50 times at 100 ms, about 5 s, since the program may still be starting
            // after the tool has returned.
            for (int i = 0; i < 50 && !File.Exists(mark); i++) Thread.Sleep(100);
            Assert.True(File.Exists(mark), "le programme est démarré avec l'argument transmis");
            File.Delete(mark);
        }

        [Fact]
        public void StartProcessNet_transmet_un_argument_qui_contient_les_lettres_stop()
        {
            // The marker name contains the letters stop inside "stops". The test passes only if
            // the tool hands this argument to touch rather than reading it as its stop option.
            string mark = Path.Combine(Path.GetTempPath(), "arrets_bus_stops_" + Guid.NewGuid().ToString("N"));
            Run("StartProcessNet.exe", "/usr/bin/touch " + mark);
            for (int i = 0; i < 50 && !File.Exists(mark); i++) Thread.Sleep(100);
            Assert.True(File.Exists(mark), "l'argument est transmis au programme");
            File.Delete(mark);
        }

        [Fact]
        public void StartProcessNet_stop_seul_arrete_le_nom_du_programme_et_signale_un_echec()
        {
            Process old = StartSleeper("ocsnoexist");
            Thread.Sleep(300);
            // A bare stop word follows a program path that does not exist. The expected output
            // shows the process named after the program's file name is stopped, and the start
            // failure is then reported.
            string output = RunUntil("StartProcessNet.exe", "/tmp/ocs_absent/ocsnoexist stop", "Process arrêté ocsnoexist");
            Assert.Contains("Process arrêté ocsnoexist", output);
            Assert.Contains("Echec du démarrage", output);
            // WaitForExit(2000) returns true only if the sleeper ended within two seconds.
            Assert.True(old.WaitForExit(2000));
        }
    }
}
