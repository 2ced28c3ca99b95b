/*
 * Holds one PRESTATION row and offers static lookups linking prestations to repas. The link runs
 * through ACCES rows with regroupement 1 and valeur equal to the prestation id, whose HEURE_ACCES
 * time slots overlap a REPAS time range. Instance methods load a row by id and enforce a per-day
 * passage quota. Static methods return one prestation id for a repas, the repas of a prestation,
 * or lists built by prestationFromRow. Those lists can be restricted to the weekday and to tarifs
 * matching an individual's regime.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using MIVENIX;
using QUAMERA;

namespace MIVENIX
{
    public class Prestation
    {

        public int id;
        public string designation;
        public Service service;
        public bool RemisePossible;
        /// <summary>
        /// Stored archiving flag; archiverPassage consults it only for Service.Didac.
        /// </summary>
        bool _archiverPassage;
        /// <summary>
        /// Per-day passage quota from NB_PLACE; 0 disables the check in checkNPassageMaxJour.
        /// </summary>
        public int nPassageMaxJour;

        public void SetArchiverPassage(bool value)
        {
            this._archiverPassage = value;
        }
        public bool archiverPassage
        {
            get
            {
                // Any service other than Didac always archives, whatever _archiverPassage holds.
                if (this.service != Service.Didac)
                    return true;
                else
                    return _archiverPassage;
            }
        }
        /// <summary>
        /// Counts the day's PASSAGE rows for the given service and this prestation, counting
        /// accepted passages and refused ones marked forced. With a quota of 2 and two such rows,
        /// the count reaches the quota and the call throws nbrMaxDejaPris. The service parameter,
        /// not the field, filters the count.
        /// </summary>
        public void checkNPassageMaxJour(DataConnectionOCS dataConnection, Service service, DateTime jour)
        {
            if (CheckAccesGeneralParams.generalParams.restoUseMaxPass &&  nPassageMaxJour > 0)
            {
                if (dataConnection.SelectInt("select count(*) from PASSAGE p where " + QUAMERAFirebird.ToSQLJourCastEgal("p.jour", jour)  +  " and service = " + ((int)service).ToString() + " and p.prestation = " + this.id + " and (p.refus = 0 or p.forced = 1) ") >= nPassageMaxJour)
                    throw new AccesException(codeAcces.nbrMaxDejaPris, "Quota prestation/jour atteint");
            }
        }
        /// <summary>
        /// Uses the id set beforehand and reads columns by position in select order. A null column
        /// leaves its field as it was, and a missing row leaves the object unchanged.
        /// </summary>
        public void loadFromBase(DataConnectionOCS dataConnection)
        {
           DataTable t;
            t = dataConnection.Select("select REMISE_PRINCIPE, designation, service, ARCHIVAGE_PASSAGE, NB_PLACE  from " +
                                        "PRESTATION where id=" + id);
            if (t.Rows.Count > 0)
            {
                if (t.Rows[0][0] != System.DBNull.Value)
                    RemisePossible = (int)t.Rows[0][0] == 1;
                if (t.Rows[0][1] != System.DBNull.Value)
                    designation = t.Rows[0][1].ToString();
                if (t.Rows[0][2] != System.DBNull.Value)
                    service = (Service)(int)t.Rows[0][2];

                if (t.Rows[0][3] != System.DBNull.Value)
                    _archiverPassage = (int)t.Rows[0][3] == 1;

                this.nPassageMaxJour = QUAMERADataRow.getInt(t.Rows[0], "NB_PLACE");
            }
        }
        
        /// <summary>
        /// Matches repas id 2 and service 1 only, ordering by id so that several matches return the
        /// smallest id unless ExceptionIfMany is set; no match returns 0.
        /// </summary>
        public static int getPrestationOfRepasMidi(DataConnectionOCS dataConnection, bool ExceptionIfMany)
        {
            // A slot matches when it starts inside the repas range, or starts at or before the
            // repas start and ends after it. With a repas from 11:30 to 13:30, slots from 12:00
            // and from 11:00 to 12:00 match, but a slot from 10:00 to 11:30 does not. The where
            // filter on a makes the left join act as an inner join.
            DataTable t = dataConnection.Select("select p.ID as prestation  from REPAS r, HEURE_ACCES h, PRESTATION p " +
                                                    "left join ACCES a on a.valeur = p.id  where a.regroupement = 1 " +
                                                    " and h.acces = a.id  and (((h.heure_debut >= r.heure_debut) and (h.heure_debut < r.heure_fin)) " +
                                                    "           or ((h.heure_debut <= r.heure_debut) and (h.heure_fin > r.heure_debut)))" +
                                                    " and r.ID = 2  and service = 1 order by p.id ");

            if (t.Rows.Count > 1)
            {
                if (ExceptionIfMany)
                    throw new Exception("Plusieurs prestation correspondent au repas de midi");
                return (int)t.Rows[0][0];
            }
            else if (t.Rows.Count == 1)
                return (int)t.Rows[0][0];
            else
                return 0;
        }
        
        /// <summary>
        /// Same lookup for any repas id; several matches raise AccesException repasNonDetermine
        /// when ExceptionIfMany is set, and otherwise give the smallest id.
        /// </summary>
        public static int getPrestationOfRepas(DataConnectionOCS dataConnection, int repas,  bool ExceptionIfMany)
        {
            DataTable t =
                dataConnection.Select("select p.ID as prestation  from REPAS r, HEURE_ACCES h, PRESTATION p " +
                                                        "left join ACCES a on a.valeur = p.id  where a.regroupement = 1 " +
                                                        " and h.acces = a.id  and (((h.heure_debut >= r.heure_debut) and (h.heure_debut < r.heure_fin)) " +
                                                        "           or ((h.heure_debut <= r.heure_debut) and (h.heure_fin > r.heure_debut)))" +
                                                        " and r.ID = " + repas.ToString() + " and service = 1 order by p.id ");

            if (t.Rows.Count > 1)
            {
                 if (ExceptionIfMany)
                    throw new AccesException(codeAcces.repasNonDetermine, "Plusieurs prestation correspondent au repas de midi");
                return (int)t.Rows[0][0];
            }
            else if (t.Rows.Count == 1)
                return (int)t.Rows[0][0];
            else
                return 0;
        }
        /// <summary>
        /// Limited to services that have RESA_JOURS rows. When several match, rows for this reader
        /// are preferred; otherwise all rows are used, one per prestation.
        /// </summary>
        public static int getPrestationOfRepasMidi_IfExistsIn_ResaJours(DataConnectionOCS dataConnection,int lecteur,  bool ExceptionIfMany)
        {
            // Rows are distinct pairs of prestation and reader, so one prestation appears once per
            // reader in RESA_JOURS; the query has no ordering.
            DataTable t =
                dataConnection.Select(" select distinct  p.ID , rj.lecteur as lecteur from " +
                                                            " prestation p " +
                                                            " join RESA_JOURS rj on rj.prestation = p.id " + 
                                                            " join acces a on a.regroupement = 1 "+
                                                            " and  a.valeur = p.id " +
                                                            " join HEURE_ACCES h on h.acces = a.id  " +
                                                            " join repas r  on (((h.heure_debut >= r.heure_debut) and (h.heure_debut < r.heure_fin)) "+
                                                            "  or ((h.heure_debut <= r.heure_debut) and (h.heure_fin > r.heure_debut))) "+
                                                            " where r.id = 2 and p.service = 1");

            if (t.Rows.Count > 1)
            {
                // Example: rows (5,1), (5,2) and (7,2). Reader 1 filters to prestation 5. Reader 3
                // finds nothing, falls back to the distinct ids 5 and 7, and takes the first or
                // throws.
                DataRow[] f = t.Select(" lecteur = " + lecteur.ToString());
                if (f.Length == 0)
                    f = t.DefaultView.ToTable(true, "ID").Select(" 1 = 1 ");

                    if (f.Length == 0)
                        return 0;
                    else if (f.Length == 1)
                        return (int)f[0][0];
                    else if (f.Length > 1)
                    {
                        if (ExceptionIfMany)
                            throw new AccesException(codeAcces.repasNonDetermine, "Plusieurs prestation correspondent au repas de midi avec réservation");
                        return (int)f[0][0];
                    }
                    else
                        return 0;


             }
            else if (t.Rows.Count == 1)
                return (int)t.Rows[0][0];
            else
                return 0;
        }

        /// <summary>
        /// Reverse lookup with the same time-overlap rule; any prestation id of 0 or less gives 0
        /// without a query.
        /// </summary>
        public static int getRepasOfPrestation(DataConnectionOCS dataConnection, int prestation)
        {
            if (prestation > 0)
                return dataConnection.SelectInt(" select r.ID as repas " +
                                                                                    " from REPAS r, HEURE_ACCES h, PRESTATION p "+
                                                                                    " left join ACCES a on a.valeur = p.id "+
                                                                                    " where a.regroupement = 1 " +
                                                                                    " and h.acces = a.id  "+
                                                                                    " and (((h.heure_debut >= r.heure_debut) and (h.heure_debut < r.heure_fin)) "+
                                                                                    "           or ((h.heure_debut <= r.heure_debut) and (h.heure_fin > r.heure_debut)))" +
                                                                                    " and p.ID = " + prestation.ToString() + " and service = 1") ;
            else
                return 0;
        }
        
        /// <summary>
        /// Builds a list entry. _archiverPassage is not read here and stays false, so a Didac entry
        /// reports archiverPassage false. id stays 0 when the column is null.
        /// </summary>
        static private Prestation prestationFromRow(DataRow row)
        {
            Prestation r = new Prestation();
            if (row["id"] != System.DBNull.Value)
                r.id = (int)row["id"];
            r.RemisePossible = QUAMERADataRow.getInt(row,  "REMISE_PRINCIPE")==1;
            r.designation = QUAMERADataRow.getString(row,  "designation");
            r.service = (Service)QUAMERADataRow.getInt(row,  "Service");
            r.nPassageMaxJour = QUAMERADataRow.getInt(row, "NB_PLACE");
            return r;
        }


        public static  List<Prestation>  getPrestationListOfRepas(DataConnectionOCS dataConnection, DateTime jour, int repas)
        {
            // The Monday-first weekday number is turned into its enum name, upper-cased and used
            // as an ACCES column, which must equal 1 for that day's access.
            int d = QUAMERADateTime.DayOfWeek_Lundi1(jour);
            string  jourSemaine = ((JourSemaine_DDD_fr_Lundi1)d).ToString().ToUpper();

            List<Prestation> result = new List<Prestation>();
            DataTable t =
                dataConnection.Select(" select distinct  p.ID , p.designation,  p.REMISE_PRINCIPE, p.service, p.NB_PLACE  from 	" +
                                                    " PRESTATION p " +
                                                    " join acces a on a.regroupement = 1 " +
                                                    " and  a.valeur = p.id " +
                                                    " and a." + jourSemaine + " = 1 " +
                                                    " join HEURE_ACCES h on h.acces = a.id  " +
                                                    " join repas r  on (((h.heure_debut >= r.heure_debut) and (h.heure_debut < r.heure_fin)) " +
                                                    "  or ((h.heure_debut <= r.heure_debut) and (h.heure_fin > r.heure_debut))) " +
                                                    " where r.id = " + repas.ToString() + " and p.service = 1");
            foreach (DataRow r in t.Rows)
                result.Add(prestationFromRow(r));
            
            
            return result;
        }



        /// <summary>
        /// repas 0 means Repas.DINER. The tarif join on the individual's regime keeps only
        /// prestations that have a tarif for that regime, and distinct yields one entry per
        /// prestation.
        /// </summary>
        public static  List<Prestation>  getPrestationListOfRepas_WithTarifIndividu(DataConnectionOCS dataConnection, DateTime jour, int repas, int individu)
        {
            int d = QUAMERADateTime.DayOfWeek_Lundi1(jour);
            string jourSemaine = ((JourSemaine_DDD_fr_Lundi1)d).ToString().ToUpper();

            if (repas == 0)
                repas = (int)Repas.DINER;

            System.Collections.Generic.List<Prestation> result = new System.Collections.Generic.List<Prestation>(); ;


            DataTable t = dataConnection.Select(@" select distinct  p.ID  , p.designation,  p.REMISE_PRINCIPE , p.service, p.NB_PLACE  from 	PRESTATION p 
join tarif t on t.PRESTATION = p.id 
join individu i on t.REGIME = i.REGIME and i.id =" + individu.ToString() + @" 
join acces a on a.regroupement = 1 
   and  a.valeur = p.id 
   and a." + jourSemaine + @" = 1 
join HEURE_ACCES h on h.acces = a.id  
join repas r  
  on (((h.heure_debut >= r.heure_debut) and (h.heure_debut < r.heure_fin)) 
   or ((h.heure_debut <= r.heure_debut) and (h.heure_fin > r.heure_debut))) 
where r.id = " + repas.ToString() + " and p.service = 1");
            foreach (DataRow r in t.Rows)
                result.Add(prestationFromRow(r));

            return result;
        }

        /// <summary>
        /// Same as the weekday version but without a weekday column test, so prestations open on
        /// any day are returned.
        /// </summary>
        public static List<Prestation> getPrestationListOfRepas_WithTarifIndividuSemaine(DataConnectionOCS dataConnection,  int repas, int individu)
        {
            if (repas == 0)
                repas = (int)Repas.DINER;

            System.Collections.Generic.List<Prestation> result = new System.Collections.Generic.List<Prestation>(); ;


            DataTable t = dataConnection.Select(" select distinct  p.ID  , p.designation,  p.REMISE_PRINCIPE , p.service, p.NB_PLACE  from 	" +
                                                    " PRESTATION p " +
                                                    " join tarif t on t.PRESTATION = p.id " +
                                                    " join individu i on t.REGIME = i.REGIME and i.id =" + individu.ToString() +
                                                    " join acces a on a.regroupement = 1 " +
                                                    " and  a.valeur = p.id " +
                                                    " join HEURE_ACCES h on h.acces = a.id  " +
                                                    " join repas r  " +
                                                    " on (((h.heure_debut >= r.heure_debut) and (h.heure_debut < r.heure_fin)) " +
                                                    " or ((h.heure_debut <= r.heure_debut) and (h.heure_fin > r.heure_debut))) " +
                                                    " where r.id = " + repas.ToString() + " and p.service = 1");
            foreach (DataRow r in t.Rows)
                result.Add(prestationFromRow(r));

            return result;
        }
    }
}
