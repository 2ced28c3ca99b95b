using QUAMERA;
using MIVENIXCommon;
namespace MIVENIX
{
    /// <summary>
    /// Classe contenant des fonctions statics 
    /// </summary>
    public class QuotientFamilialFunctions
    {
        /// <summary>
        /// retourne Vrai si l'individu a un tarif avec cocher quotient
        /// </summary>
        /// <param name="individu">individu à tester</param> 
        /// <returns>l'individu   a un tarif avec utiliser le quotient </returns>
        public static bool individusHasTarifQuotient(int individu, DataConnectionMIVENIX v_dataConnection)
        {
            // True when the individual's regime has a tariff for ANNEECOURANTE with
            // USE_QUOTIENT_FAMILIAL = 1. Several matching tariffs still give true.
            return 0 < v_dataConnection.SelectInt("select count(*) from individu i " +
                " join TARIF t on t.regime = i.REGIME and t.ANNEE = (select ANNEECOURANTE from PARAMETRES_GENERAUX) " +
               " where t.USE_QUOTIENT_FAMILIAL = 1 and i.id = " + individu.ToString());

        }
    }
}
