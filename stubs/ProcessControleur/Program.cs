// Stand-in du contrôleur ProcessControleur : le vrai ProcessControleur est un autre programme, absent des
// fichiers livrés. Celui-ci fait seulement ce qu'OCSSynchro attend de lui :
//   ProcessControleur.exe process=NOM timeout_sec=N   (arguments faits par QUAMERA.ConfigAControler.toArgs)
// Il surveille le fichier NOM.reponseOK du dossier du programme (écrit par QUAMERA.ProcessReponse à chaque
// signal OK) ; quand aucun signal n'est venu pendant N secondes, il arrête NOM et le relance par
// StartProcessNet.exe. Il écrit ce qu'il fait dans ProcessControleur.log (envoyé au portail par OCSSynchro).
using System;
using System.IO;
using System.Threading;
using QUAMERA;

namespace ProcessControleur
{
    class Program
    {
        static string _dir = AppDomain.CurrentDomain.BaseDirectory;

        static void log(string msg)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg;
            Console.WriteLine(line);
            try { File.AppendAllText(Path.Combine(_dir, "ProcessControleur.log"), line + Environment.NewLine); }
            catch { }
        }

        static int Main(string[] args)
        {
            string process = "";
            int timeoutSec = 100;
            foreach (string a in args)
            {
                string[] sp = a.Split('=');
                if (sp.Length < 2) continue;
                if (sp[0].ToLower() == "process") process = sp[1];
                if (sp[0].ToLower() == "timeout_sec") int.TryParse(sp[1], out timeoutSec);
            }
            if (process == "")
            {
                Console.WriteLine("Usage : ProcessControleur.exe process=NOM timeout_sec=N");
                return 1;
            }
            if (new InstanceUnique("ProcessControleur").IsRunning())
            {
                Console.WriteLine("ProcessControleur est déjà lancé");
                return 1;
            }
            string fileSignal = ProcessReponse.fileSignal(_dir, process);
            log("Contrôle de " + process + " : relance sans signal OK pendant " + timeoutSec + " s");
            DateTime depuis = DateTime.Now;
            while (true)
            {
                Thread.Sleep(1000);
                if (File.Exists(fileSignal) && File.GetLastWriteTime(fileSignal) > depuis) depuis = File.GetLastWriteTime(fileSignal);
                if ((DateTime.Now - depuis).TotalSeconds < timeoutSec) continue;
                log("Pas de signal OK de " + process + " depuis " + timeoutSec + " s : relance");
                ProcessTools.KillProcess(process);
                ProcessTools.CreateProcess(Path.Combine(_dir, "StartProcessNet.exe"), "\"" + Path.Combine(_dir, process + ".exe") + "\" delay_ms=1500");
                depuis = DateTime.Now;
            }
        }
    }
}
