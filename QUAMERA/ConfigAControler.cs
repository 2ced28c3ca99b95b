namespace QUAMERA
{
    /// <summary>Arguments donnés au contrôleur ProcessControleur pour surveiller un programme.</summary>
    public static class ConfigAControler
    {
        /// <summary>
        /// "process=NOM timeout_sec=N" : le contrôleur relance NOM.exe (du même dossier) quand aucun signal OK
        /// (voir ProcessReponse) n'est venu pendant N secondes.
        /// </summary>
        public static string toArgs(string appNameNoExt, int timeoutSec)
        {
            return "process=" + appNameNoExt + " timeout_sec=" + timeoutSec;
        }
    }
}
