using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace QUAMERA
{

    /// <summary>
    /// Classe mère pour construire des fichier de configuration sérialisés en XML.
    /// On peut définir un fichier de configuration qui a des sous classes ( xml avec nodes et nodes esclaves )
    /// 
    /// On doit définir les valeurs par défaut des attributs dans la sous classe
    /// myConfig.myAttr = valeurDefaut;
    /// 
    /// Puis on appelle createFromXMLFile(typeof(sous classe)) qui rend la configuration remplie avec le contenu du fichier XML
    /// (null si le fichier n'existe pas) ; elle est aussi gardée dans le champ static config
    /// </summary>
    public abstract class ConfigFileXML
    {

        private static ConfigFileXML config;

        /// <summary>
        /// Static, so one file name is shared by every configuration subclass.
        /// </summary>
        public static string XMLFileName
        {
            get { return ConfigFileXML._XMLFileName; }
            set { ConfigFileXML._XMLFileName = value; }
        }

        #region variables sauvegardées

        public QUAMERAConsole.LogLevel loglevel { get { return this._loglevel; } set { this._loglevel = value; } }

      
        protected bool _debugMode = false;
        

        public bool debugMode { get { return _debugMode; } set { this._debugMode = value; } }

        #endregion


        protected QUAMERAConsole.LogLevel _loglevel = QUAMERAConsole.LogLevel.LogNone;


        protected static string _XMLFileName = "";

        protected static ConfigFileXML createFromXMLFile(Type type)
        {
            // Always empty here, so the application-path default is always tried first.
            string pathDll = "";

            if ((pathDll == null)||((pathDll=="")))
                pathDll = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");

            // Falls back to a relative name, resolved against the current directory.
            if (!System.IO.File.Exists(pathDll))
                pathDll = "config.xml";

            _XMLFileName = pathDll;

            if (System.IO.File.Exists(pathDll))
            {
                // Built for the subclass given by the caller, whose name is the root element that
                // saveToXMLFile writes.
                System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(type);

                // on ouvre le fichier s'il existe déja 
                System.IO.FileStream fichier = new System.IO.FileStream(pathDll, System.IO.FileMode.Open);
                if (fichier != null)
                {
                    try
                    {
                        System.Xml.XmlTextReader lecteur = new System.Xml.XmlTextReader(fichier);
                        // A null resolver stops external resources referenced by the XML from
                        // being fetched.
                        lecteur.XmlResolver = null;
                        // The result goes into the static field and back to the caller; a root of
                        // another type makes Deserialize throw.
                        config = ser.Deserialize(lecteur) as ConfigFileXML;
                        QUAMERAConsole.WriteLine("Fichier de configuration chargé " + pathDll, QUAMERAConsole.LogLevel.LogFull);
                        return config;
                    }
                    finally
                    {
                        // Closing in finally releases the file even when deserializing throws.
                        fichier.Close();
                    }
                }
	        }
            else
            {
                // A missing file only logs; the defaults set by the subclass stay in use.
                QUAMERAConsole.WriteLine("Le fichier de configuration " + pathDll + " n'existe pas ");
            }
            return null;
        }

        public void saveToXMLFile()
        {

            // The copy is made before the file is overwritten, from the name the last load or save
            // recorded.
            save_a_copy_of_XMLFile();

            string pathDll = _XMLFileName;
            // on enregistre dans le fichier chargé, sinon dans le dossier courant
            if ((pathDll == null) || ((pathDll == "")))
                pathDll =System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "config.xml");

            _XMLFileName = pathDll;
            System.Xml.Serialization.XmlSerializer mySerializer =
                 new System.Xml.Serialization.XmlSerializer(this.GetType());

            System.IO.TextWriter Writer = new System.IO.StreamWriter(pathDll);
            try
            {
                mySerializer.Serialize(Writer, this);
            }
            finally
            {
                Writer.Close();
            }
        }


        protected bool save_a_copy_of_XMLFile()
        {
            //on sauvegarde le fichier dans un dossier save.config, le nom du fichier porte la date et l'heure

                try
                {
                    if (System.IO.File.Exists(ConfigFileXML.XMLFileName))
                    {
                        string destDir =System.IO.Path.Combine(System.IO.Path.GetDirectoryName( ConfigFileXML.XMLFileName), "save.config");
                        // on cree le dossier a save.config s'il n'existe pas
                        if (!System.IO.Directory.Exists(destDir))
                        {
                            System.IO.Directory.CreateDirectory(destDir);
                        }
                        System.IO.File.Copy(
                            ConfigFileXML.XMLFileName,
                            System.IO.Path.Combine(destDir, "config." +System.DateTime.Now.ToString("dd.MM.yy_HH.mm") +".xml"));

                    }
                    // Also true when there is no file to copy.
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
        }
    }
}
