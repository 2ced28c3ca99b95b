using QUAMERA;
using System.Data;
namespace MIVENIX
{
    /// <summary>
    /// Anti-passback settings of the zone that a reader belongs to.
    /// </summary>
    public class Zone
    {
        /// <summary>
        /// créer un objet zone en fonction du numéro du lecteur donné en paramètre
        /// </summary>
        /// <param name="idLecteur">identifiant du lecteur</param>
        /// <returns></returns>
        public static Zone createFromlecteur(int idLecteur,DMISQLInterface data)
        {
            // Returns null when the reader is unknown or has no zone.
            DataTable dt = data.Select("select z.id as zoneID, z.ATB_DELAY_SEC , z.ATB_NPASSAGESMAX, l.ENTREE from LECTEUR l join ZONE z on l.zone = z.id " +
                " where l.id=" + idLecteur.ToString());
            if (dt.Rows.Count > 0)
            {
                Zone zo = new Zone();
                DataRow row = dt.Rows[0];
                zo.zoneID = QUAMERADataRow.getInt(row, "zoneID");
                zo.ATBdelaySec = QUAMERADataRow.getInt(row, "ATB_DELAY_SEC");
                zo.ATBNpassagesMax = QUAMERADataRow.getInt(row, "ATB_NPASSAGESMAX");
                zo.entree = QUAMERADataRow.getInt(row, "entree") == 1;


                return zo;
            }
            else
                return null;

        }


        /// <summary>
        /// Check l'anti pass back. Renvoi true si on a le droit de passer. 
        /// Le check ne prend en compte que les passage au regime concerné par
        /// l'anti pass back, avec les lecteur d'entréé pour l'entrée, 
        /// sortie pour la sortie.
        /// </summary>
        /// <param name="individu"></param>
        /// <param name="prestation"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool checkATB(int individu, int prestation,DMISQLInterface data)
        {
            // A zero in either setting turns anti-passback off for the zone.
            if ((ATBNpassagesMax == 0)|| (ATBdelaySec == 0))
                return true;
            // Counts today's accepted passages for this prestation through readers of the same
            // direction in this zone. Only regimes with ANTI_PASS_BACK are counted, so others
            // always pass. The Firebird TIME difference is in seconds. With a delay of 60 and a
            // max of 1, a second entry within 60 seconds is refused.
            int NAtb = data.SelectInt("select count(*) from passage p " +
            " join lecteur l on l.id = p.LECTEUR and l.ENTREE = " + QUAMERAConvert.boolToInt(entree).ToString() +
            " join INDIVIDU i on p.individu = i.id  " +
            " join REGIME r on r.id = i.regime and r.ANTI_PASS_BACK = 1 " +
            " join zone z on z.id = l.zone and z.id = " + zoneID.ToString() +
            " where  p.individu = " + individu.ToString() +
            " and p.prestation = " + prestation .ToString()+
            " and (p.refus=0 or p.forced=1) " +
            " and p.JOUR = CURRENT_DATE" +
            " and(CURRENT_TIME - cast(p.HEURE as time)) < "+ATBdelaySec.ToString());


          return  NAtb < ATBNpassagesMax; 
        }

        /// <summary>
        /// l'identifiant de la zone
        /// </summary>
        public int zoneID;

        /// <summary>
        /// la durée en nbre de secondes de temps de surveillance de l'ATB
        /// </summary>
        public int ATBdelaySec;

        /// <summary>
        /// le nombre maximum de passage possible dans la périod d'annexe de l'ATB
        /// </summary>
        public int ATBNpassagesMax;

        /// <summary>
        /// vrai si le lecteur concerné est un lecteur d'entrée
        /// </summary>
        public bool entree;


    }
}
