using System;
using System.Globalization;

namespace QUAMERA
{
    /// <summary>Fonctions de dates ; les jours de la semaine sont numérotés lundi = 1 ... dimanche = 7.</summary>
    public static class QUAMERADateTime
    {
        private static readonly string[] joursFrancais = { "DIMANCHE", "LUNDI", "MARDI", "MERCREDI", "JEUDI", "VENDREDI", "SAMEDI" };

        /// <summary>Lundi = 1 ... dimanche = 7</summary>
        public static int DayOfWeekToInt(DateTime d)
        {
            return DayOfWeek_Lundi1(d);
        }

        /// <summary>Lundi = 1 ... dimanche = 7</summary>
        public static int DayOfWeek_Lundi1(DateTime d)
        {
            int j = (int)d.DayOfWeek;
            return j == 0 ? 7 : j;
        }

        /// <summary>Nom français du jour en majuscules (LUNDI ... DIMANCHE), nom des colonnes de la table ACCES.</summary>
        public static string DayOfWeekToFrenchString(DateTime d)
        {
            return joursFrancais[(int)d.DayOfWeek];
        }

        /// <summary>Compare les jours seuls : -1, 0 ou 1.</summary>
        public static int compareDate(DateTime d1, DateTime d2)
        {
            return d1.Date.CompareTo(d2.Date);
        }

        public static DateTime dateZero()
        {
            return DateTime.MinValue;
        }

        /// <summary>Vrai pour une date non renseignée (DateTime.MinValue ou la date zéro Firebird/Delphi).</summary>
        public static bool isZero(DateTime d)
        {
            return d == DateTime.MinValue || d == QUAMERAFirebird.dateO;
        }

        public static bool isNull(DateTime d)
        {
            return d == DateTime.MinValue;
        }

        /// <summary>Le lundi (à 0h) de la semaine du jour.</summary>
        public static DateTime lundiOfWeek(DateTime d)
        {
            return d.Date.AddDays(1 - DayOfWeek_Lundi1(d));
        }

        public static DateTime lastDayOfMonth(DateTime d)
        {
            return new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month));
        }

        /// <summary>ex : "lun. 12 janv."</summary>
        public static string getFrenchJourMonthShort(DateTime d)
        {
            return d.ToString("ddd dd MMM", new CultureInfo("fr-FR"));
        }
    }
}
