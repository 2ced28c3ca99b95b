/*
 * Holds one shared set of settings; Clone gives a shallow copy and isSame compares all five
 * fields.
 */
using System;

namespace QUAMERA
{
    /// <summary>Paramètres généraux de l'établissement envoyés au portail WEB (réservations, année et trimestre courants).</summary>
    public class PelmenoParams : ICloneable
    {
        public static PelmenoParams instance = new PelmenoParams();

        public int NJourResa;
        public int NJourResaAvant;
        public int anneecourante;
        public int trimestrecourant;
        public string OCSSynchroVersion = QUAMERASystemInfo.getApplicationVersion();

        public object Clone()
        {
            // The shallow copy is enough: every field is an int or an immutable string.
            return MemberwiseClone();
        }

        public bool isSame(PelmenoParams p)
        {
            // A null argument gives false, and the version strings are compared by value.
            return p != null && NJourResa == p.NJourResa && NJourResaAvant == p.NJourResaAvant
                && anneecourante == p.anneecourante && trimestrecourant == p.trimestrecourant
                && OCSSynchroVersion == p.OCSSynchroVersion;
        }
    }
}
