using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Les tests d'OCSSynchro partagent la base par défaut (out/PelmenoCSv2.ini) et l'état statique du programme : ils tournent seuls, l'un après l'autre.</summary>
    [CollectionDefinition("OCSSynchro", DisableParallelization = true)]
    public class OCSSynchroCollection { }

    /// <summary>Le stand-in du portail (stubs/portal/portal.py) lancé sur un port libre de 127.0.0.1, avec un dossier de données neuf.</summary>
    public class Portal : IDisposable
    {
        public const string Pass = "PASSWORD_PLACEHOLDER";
        public readonly int Port;
        public readonly string DataDir;
        readonly Process process;

        public Portal()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start(); Port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            DataDir = Path.Combine(Path.GetTempPath(), "ocs_portal_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + Path.Combine(TestDatabase.Root, "stubs", "portal", "portal.py") + "\" --port " + Port + " --data " + DataDir + " --pass " + Pass);
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            process = Process.Start(psi);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try { using (TcpClient c = new TcpClient("127.0.0.1", Port)) return; } catch { Thread.Sleep(100); }
            }
            throw new Exception("le portail ne répond pas");
        }

        /// <summary>Adresse à mettre dans ConfigSynchro.config.urlWEBOCS.</summary>
        public string Url { get { return "http://127.0.0.1:" + Port + "/OCS/synchro.php"; } }

        /// <summary>Ce que le portail garde (GET /_store?part=NOM), en JSON.</summary>
        public string Store(string part)
        {
            using (WebClient w = new WebClient()) { w.Encoding = Encoding.UTF8; return w.DownloadString("http://127.0.0.1:" + Port + "/_store?part=" + part); }
        }

        /// <summary>Lit un JSON du portail ; un chemin de clés (ou d'index) ; null si absent.</summary>
        public static XElement Json(string json, params object[] path)
        {
            XElement e;
            using (XmlDictionaryReader r = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
                e = XElement.Load(r);
            foreach (object k in path)
            {
                if (e == null) return null;
                e = k is int ? e.Elements().ElementAtOrDefault((int)k)
                    : e.Elements().FirstOrDefault(x => x.Name.LocalName == (string)k || (string)x.Attribute("item") == (string)k);
            }
            return e;
        }

        /// <summary>POST d'administration (/_queue/..., /_set/...) avec un corps JSON.</summary>
        public string Admin(string path, string json)
        {
            using (WebClient w = new WebClient()) { w.Encoding = Encoding.UTF8; return w.UploadString("http://127.0.0.1:" + Port + path, json); }
        }

        public void Dispose()
        {
            try { if (!process.HasExited) process.Kill(); process.WaitForExit(2000); Directory.Delete(DataDir, true); } catch { }
        }
    }
}
