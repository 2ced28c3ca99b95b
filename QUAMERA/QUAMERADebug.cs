using System;
using System.Diagnostics;

namespace QUAMERA
{
    /// <summary>Réglages de mise au point donnés par la ligne de commande.</summary>
    public static class QUAMERADebug
    {
        /// <summary>Programme lancé depuis l'éditeur (débogueur attaché, ou argument "edi").</summary>
        public static bool executionFromEDI = Debugger.IsAttached;

        public static void setValuesFromArgs(string[] args)
        {
            foreach (string a in args)
            {
                if (a.Trim().ToLower() == "edi") executionFromEDI = true;
            }
        }
    }
}
