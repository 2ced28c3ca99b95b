namespace MIVENIX
{
    /// <summary>Paramètres de connexion à la base Firebird (lus dans PelmenoCSv2.ini).</summary>
    public class DatabaseConnectionParams
    {
        public string host = "localhost";
        public string database = "";
        public int portNumber = 3050;
        public string user = "";
        public string password = "";

        /// <summary>Base sous la forme serveur:chemin</summary>
        public string dbConnect
        {
            get { return host + ":" + database; }
        }
    }
}
