using System;

namespace OCSCommon
{
    public class OCS_Common
    {
        /// <summary>Arrondi d'un montant au centime.</summary>
        public static decimal RoundCurrency(decimal montant)
        {
            return QUAMERA.QUAMERACurrency.RoundCentime(montant);
        }
    }

    /// <summary>Services des porte-monnaie (colonne SERVICE, même numérotation que MIVENIX.Service).</summary>
    public enum TypeService
    {
        Restaurant = 1,
        Frais = 2,
        Cafet = 5,
        Photocopie = 7
    }

    /// <summary>Sous-services du restaurant (colonne SOUS_SERVICE : 1 forfait, 2 ticket).</summary>
    public enum TypeSousService
    {
        Ticket = 2
    }
}

namespace MIVENIXCommon
{
    /// <summary>Même classe que OCS_Common sous le nom MIVENIX.</summary>
    public class MIVENIX_Common : OCSCommon.OCS_Common
    {
    }
}
