using System.Reflection;

namespace QUAMERA
{
    /// <summary>Informations sur le programme en cours.</summary>
    public static class QUAMERASystemInfo
    {
        /// <summary>Version de l'assembly du programme (ex. 1.0.0.0).</summary>
        public static string getApplicationVersion()
        {
            Assembly a = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return a.GetName().Version.ToString();
        }
    }
}
