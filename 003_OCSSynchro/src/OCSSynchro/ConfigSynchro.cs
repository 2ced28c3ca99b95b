/*
 * Holds the synchronisation settings as one shared instance, which is either read from an XML file
 * by XmlSerializer or built from the field defaults. createSingleton must run before config is
 * read: it clears config, can deserialize the file, and falls back to a default instance when
 * nothing was loaded. The serializer fills the read-write properties and public fields, while the
 * read-only and derived properties keep their defaults or compute their values from other members.
 */
using System;
using QUAMERA;
using OCSCommon;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace OCSSynchro
{
    public class ConfigSynchro : QUAMERA.ConfigFileXML
    {
        /// <summary>
        /// The shared instance is replaced on each createSingleton call and is null until the first
        /// call.
        /// </summary>
        public static ConfigSynchro config;

        public const string URL_PROXIMA = "http://192.168.1.6/OCS/synchro.php";
        public const string URL_LOCAL = "http://127.0.0.1/OCS/synchro.php";
        public const string URL_PRODUCTION = "http://www.webservices.example/synchro.php";
        public const string URL_OVH = "http://cluster.hosting.example/synchro.php";
        public const string URL_INFOMANIAK = "http://preview.hosting-two.example/synchro.php";
        public const string URL_TEST = "http://test-server.example/synchro.php";
        /// <summary>
        /// These initializers act as defaults, because the serializer builds the object through the
        /// constructor and then overwrites only the members present in the XML.
        /// </summary>
        private string _urlWEBOCS = ConfigSynchro.URL_PRODUCTION;
        private int _periodeNewLoginSec = 10;
        private bool _sendIndividuOnConnect = true;
        private bool _UseProcessControleur = true;
        private bool _sendDejaConnectOnly = true;
        private string _proxyConnection = "";
        private bool _noStart;
        private int _periodeIndividusMin = 180;
        private int _periodeCheckAskIndividuChangeSec = 120;
        private int _periodeSendLogFileMin = 244;
        private int _periodeCheckGeneralParamsChangeMin = 64;
        private bool _sendEleveWithGETMethod;

        public int activer_debug = -1;
        public int activer_maintenance = -1;
        public bool displaySolde;
        public bool startXDebug;

        /// <summary>
        /// When loadFromFile is false or no file is found, config ends up as a fresh default
        /// instance; an exception from deserialization propagates and leaves config null.
        /// </summary>
        public static void createSingleton(bool loadFromFile)
        {
            config = null;
            if (loadFromFile)
            {
                createFromXMLFile();
            }

            if (config == null)
            {
                config = new ConfigSynchro();
            }
        }




        private ConfigSynchro()
        {

        }



        public string urlWEBOCS
        {
            get { 
                return _urlWEBOCS; }
            set { _urlWEBOCS = value; }
        }

        /// <summary>
        /// The value is derived from urlWEBOCS, so a base ending in /OCS/synchro.php yields
        /// /OCS/erreur.php. A URL without "synchro.php" comes back unchanged.
        /// </summary>
        public string urlErreur
        {
            get
            {
                return urlWEBOCS.Replace("synchro.php", "erreur.php");
            }
        }

        public int periodeNewLoginSec
        {
            get { return _periodeNewLoginSec; }
            set { _periodeNewLoginSec = value; }
        }

        /// <summary>
        /// Returns the same backing field as periodeNewLoginSec, so setting that property changes
        /// both; having no setter, it is not read from the XML.
        /// </summary>
        public int periodeGetDatasSec
        {
            get { return _periodeNewLoginSec; }
            
        }

        public bool sendIndividuOnConnect
        {
            get { return _sendIndividuOnConnect; }
            set { _sendIndividuOnConnect = value; }
        }

        public bool UseProcessControleur
        {
            get { return _UseProcessControleur; }
            set { _UseProcessControleur = value; }
        }

        public bool sendDejaConnectOnly
        {
            get
            {
                return _sendDejaConnectOnly;
            }
            set
            {
                _sendDejaConnectOnly = value;
            }
        }



        public bool noStart
        {
            get { return _noStart; }
            set { _noStart = value; }
        }


        public string proxyConnection
        {
            get { return _proxyConnection; }
            set { _proxyConnection = value; }
        }



        public int periodeIndividusMin
        {
            get { return _periodeIndividusMin; }
            set { _periodeIndividusMin = value; }
        }

        /// <summary>
        /// The property is get-only, so XmlSerializer skips it and it stays at 120 seconds.
        /// </summary>
        public int periodeCheckAskIndividuChangeSec  {get{ return _periodeCheckAskIndividuChangeSec;}}

        public int periodeSendLogFileMin
        {

            get { return _periodeSendLogFileMin; }
            set { _periodeSendLogFileMin = value; }
        }

        public int periodeCheckGeneralParamsChangeMin
        {

            get { return _periodeCheckGeneralParamsChangeMin; }
            set { _periodeCheckGeneralParamsChangeMin = value; }
        }


        public bool sendEleveWithGETMethod
        {
            get {return _sendEleveWithGETMethod;}
            set { _sendEleveWithGETMethod = value; }
        }



        /// <summary>
        /// The log name is resolved against the application path, like the first config.xml
        /// candidate.
        /// </summary>
        public static string getLogFileName()
        {
            return QUAMERAFileNameFunctions.AddToApplicationPath("OCSSynchro.log");
        }



        /// <summary>
        /// Looks for config.xml in the application path first, then as a relative name against the
        /// current directory; the chosen name is stored in ConfigFileXML._XMLFileName even when
        /// neither file exists.
        /// </summary>
        private static void createFromXMLFile()
        {

            string XMLFileName = "";
            if ((XMLFileName == null) || (XMLFileName == ""))
            {
                XMLFileName = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
            }
            //Sinon pas le bon répertoire courant
            if (!File.Exists(XMLFileName))
            {
                XMLFileName = "config.xml";
            }
            ConfigFileXML._XMLFileName = XMLFileName;
            if (File.Exists(XMLFileName))
            {
                XmlSerializer serial = new XmlSerializer(typeof(ConfigSynchro));
                FileStream fichier = new FileStream(XMLFileName, FileMode.Open);
                if (fichier != null)
                {
                    try
                    {
                        // A null XmlResolver stops the reader from fetching external resources
                        // that the document references.
                        XmlReader reader = new XmlTextReader(fichier) { XmlResolver = null };
                        // The as cast gives null if the result is not a ConfigSynchro, and
                        // createSingleton then replaces it with defaults.
                        config = serial.Deserialize(reader) as ConfigSynchro;
                        QUAMERAConsole.WriteLine("Fichier de configuration chargé " + XMLFileName, QUAMERAConsole.LogLevel.All);
                    }
                    finally
                    {
                        // Closes the stream even when Deserialize throws, so the file is not left
                        // open.
                        fichier.Close();
                    }
                }
            }
            else
            {
                QUAMERAConsole.WriteLine("Le fichier de configuration " + XMLFileName + " n'existe pas ");
            }
        }
    }
}
