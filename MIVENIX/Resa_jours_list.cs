using System;

namespace MIVENIX
{
    /// <summary>
    /// Lignes de la table RESA_JOURS.
    /// </summary>
    public class Resa_jours_list
    {
        /// <summary>
        /// Une fenêtre de réservation. debut et fin sont des moments d'une semaine de référence :
        /// dateO (30/12/1899) + numéro du jour (lundi = 1) + heure. jour_reserver est le jour réservé
        /// (lundi = 1).
        /// </summary>
        public class Item
        {
            public DateTime debut;
            public DateTime fin;
            public byte jour_reserver;
            public int lecteur;
            public int prestation;

            /// <summary>
            /// Date et heure de fin des réservations pour le jour réservé donné : le dernier jour de
            /// la semaine de fin au plus tard ce jour-là, à l'heure de fin. Ex. fin jeudi 18:00,
            /// jour réservé vendredi 12/06 : jeudi 11/06 18:00 ; fin vendredi 10:00 : vendredi 12/06 10:00.
            /// </summary>
            public DateTime getFinJourAReserver(DateTime jourReserved)
            {
                int jourFin = ((fin.Date - QUAMERA.QUAMERAFirebird.dateO).Days - 1) % 7;
                if (jourFin < 0) jourFin += 7;
                int jour = ((int)jourReserved.DayOfWeek + 6) % 7;
                int ecart = jour - jourFin;
                if (ecart < 0) ecart += 7;
                return jourReserved.Date.AddDays(-ecart).Add(fin.TimeOfDay);
            }
        }
    }
}
