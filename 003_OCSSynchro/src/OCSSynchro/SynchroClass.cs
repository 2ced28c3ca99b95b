/*
 * Holds the date, date-time and time patterns that the synchro classes write and read.
 */
namespace OCSSynchro
{
    
    public class SynchroClass
    {
        public const string SYNCHRO_DATE_HEURE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        public const string SYNCHRO_DATE_FORMAT = "yyyy-MM-dd";
        public const string SYNCHRO_HEURE_FORMAT = "HH:mm:ss";
    }
}
