/*
 * Holds two day-of-week numberings: Sunday 0 to Saturday 6, in the same order as .NET DayOfWeek,
 * and Monday 1 to Sunday 7.
 */
namespace MIVENIX
{
    public enum JourSemaine_DDD_fr_dimanche0
    {
        dimanche = 0,
        lundi = 1,
        mardi = 2,
        mercredi = 3,
        jeudi = 4,
        vendredi = 5,
        samedi = 6
    }
    public enum JourSemaine_DDD_fr_Lundi1
    {
        lundi = 1,
        mardi = 2,
        mercredi = 3,
        jeudi = 4,
        vendredi = 5,
        samedi = 6,
        dimanche = 7
    }
}
