/*
 * Plain struct carrying IDpassage, montant, aide and porteMonnaie values together.
 */
namespace MIVENIX
{
    public struct ReservationDone
    {
        public long IDpassage ;

        public decimal montant;

        public decimal aide;
        public long porteMonnaie;

    }
}
