/*
 * Finds the PORTE_MONNAIE row for a person, service and period, creates it when none exists, and
 * returns its id.
 */
using System;
using MIVENIX;
using QUAMERA;

namespace MIVENIX
{
    public class PorteMonnaieDB
    {
        public static int getPorteMonnaieID(DataConnectionMIVENIX dataConnection,
                int IndividuId, int ServiceId, int SousServiceId, int Trimestre, int Annee)
        {
            string sql_select;
            string sql_insert;
            object getID;

            // Service 1 is kept per sub-service, trimester and year. Services 2 and 5 are kept per
            // year only, with sub-service and trimester zeroed before the insert. Any other
            // service throws.
            switch (ServiceId)
            {
                case 1:
                    sql_select = " Individu = " + IndividuId.ToString() + " and Service = " + ServiceId.ToString() + " and Sous_Service = " + SousServiceId.ToString() + " and trimestre="+Trimestre.ToString()+" and Annee="+Annee.ToString();
                    break;
                case 5:     //Global
                    sql_select = " Individu = " + IndividuId.ToString() + " and Service = " + ServiceId.ToString() + " and Annee="+Annee.ToString();
                    SousServiceId = 0;
                    Trimestre = 0;
                    break;
                case 2:     //Décompte
                    sql_select = " Individu = " + IndividuId.ToString() + " and Service = " + ServiceId.ToString() + " and Annee="+Annee.ToString();
                    SousServiceId = 0;
                    Trimestre = 0;
                    break;
                default:
                    throw new Exception("Service non traité");
            }

            getID = dataConnection.SelectValue("select id from PORTE_MONNAIE where " + sql_select);
            long id;
            // An existing row is returned as it is; none of its columns are updated.
            if (getID != null)
                return (int)getID;
            else
            {
                // A new row takes its id from dataConnection.getID and is stored with PREPAIEMENT
                // and RESPECT_REGIME set to 1.
                id = dataConnection.getID("porte_monnaie");
                sql_insert = "insert into PORTE_MONNAIE (id,individu,service,sous_service,trimestre,annee,PREPAIEMENT,RESPECT_REGIME) " +
                " values (" + id + "," + IndividuId.ToString() + "," + ServiceId.ToString() + "," + QUAMERAFirebird.NullIfZero(SousServiceId) + "," + QUAMERAFirebird.NullIfZero(Trimestre) + "," + QUAMERAFirebird.NullIfZero(Annee) + ",1,1)";
                dataConnection.Exec(sql_insert);
                return (int)id;
            }
        }
    }
}
