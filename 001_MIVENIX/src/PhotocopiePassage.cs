/*
 * Works out a photocopy passage for one person and prestation: how many copies are free, how many
 * are paid, and their cost. loadFrombase loads the photocopy purse and makes sure a
 * PHOTOCOPIEUR_INDIV row exists. It then finds the tariff for the person's regime and reads the
 * free copies left, the unit price and the prepayment flag. The getters split NombreConso, which
 * the caller sets, between free and paid copies.
 */
using System;
using System.Data.OleDb;
using System.Data;

using QUAMERA;

namespace MIVENIX
{
    public class PhotocopiePassage 
   {
      
        public int NombreConso;
        public int GratuitRestant;
        public double MontantUnitaire;
        public int PayantRestant;
        public bool Prepaiement;
        public long photocopieurIndivID;

        public PorteMonnaiePhotocopie PM;

        public double getMontantConso()
        {
            // For example, 3 free copies left, 5 taken and a price of 0.5 give 2 paid copies, so
            // 1.0.
            return GetPayantConso() * MontantUnitaire;
        }


        public int GetGratuitConso()
        {
            // Free copies cover the consumption up to the number left; zero or negative free
            // copies give none.
            if (GratuitRestant > 0)
            {
                if (GratuitRestant > NombreConso) return NombreConso;
                else return GratuitRestant;
            }
            else return 0;

        }
        public int GetPayantConso()
        {
            return NombreConso - GetGratuitConso();
        }

        public int getNombreRestant(bool withConso)
        {
            int g = 0;
            
            // Copies left are the free ones plus those the balance can pay for, less the current
            // consumption when withConso is true.
            g = GratuitRestant + PayantRestant;        
            if (withConso) g -= NombreConso;
            return g;
 
        }



        public void loadFrombase(int vIndividu, int vPrestation, DataConnectionOCS dataConnection)
        {
            PM = new PorteMonnaiePhotocopie();
            PM.loadFromBase(vIndividu, dataConnection);
            loadPhotocopieurIndivID(vIndividu, vPrestation, dataConnection);
            
            DataTable dtPhoto = dataConnection.Select(" SELECT  t.ID from TARIF t " +
                                                           " join INDIVIDU i on t.REGIME = i.REGIME " + 
                                                           " where i.id  = "+ vIndividu.ToString() + " and prestation =" + vPrestation.ToString());
            // No tariff for the person's regime and this prestation means no right to photocopies.
            if (dtPhoto.Rows.Count == 0) throw new AccesException(codeAcces.rmPasDeDroitSurPhotocopie);

            // Only the first matching tariff is used.
            int tarifID = (int)dtPhoto.Rows[0]["ID"];    

            dtPhoto = dataConnection.Select(" select GRATUITRESTANT, TARIFUNITAIRE, PREPAIEMENT from " +
                                                 " R_PHOTOCOPIEUR_INDIV(" + vIndividu.ToString() + "," + tarifID.ToString() + ")");

            if (dtPhoto.Rows.Count == 0) throw new AccesException(codeAcces.rmPasDeDroitSurPhotocopie);

          
            if(dtPhoto.Rows[0]["GRATUITRESTANT"] != System.DBNull.Value)  GratuitRestant = (int)dtPhoto.Rows[0]["GRATUITRESTANT"];
            if(dtPhoto.Rows[0]["TARIFUNITAIRE"] != System.DBNull.Value) MontantUnitaire = decimal.ToDouble((decimal)dtPhoto.Rows[0]["TARIFUNITAIRE"]);
            
            // Paid copies left are the whole number the balance covers: a balance of 3 at 0.5 each
            // gives 6. A zero price or a non-positive balance gives 0.
            if ((MontantUnitaire!=0) & (PM.solde > 0f)) PayantRestant = (int)System.Math.Floor(PM.solde / MontantUnitaire);
            else PayantRestant = 0;
            
            bool tmpPrepaiement = true;
            // A null PREPAIEMENT column counts as prepayment.
            if(dtPhoto.Rows[0]["PREPAIEMENT"] != System.DBNull.Value) tmpPrepaiement = (int)dtPhoto.Rows[0]["PREPAIEMENT"] == 1;

            // When the purse follows the regime, the tariff flag decides; otherwise the purse's
            // own prepaiement flag decides.
            Prepaiement = (PM.respectRegime & tmpPrepaiement) | (!PM.respectRegime & PM.prepaiement);

        }

        private void loadPhotocopieurIndivID(int vIndividu,int vPrestation,DataConnectionOCS dataConnection)
        {
            object photocopieurindiv = dataConnection.SelectValue("select id from PHOTOCOPIEUR_INDIV where INDIVIDU=" + vIndividu.ToString() + " and prestation=" + vPrestation.ToString());
            // Reuses the person's existing row id, otherwise allocates a new id and inserts the
            // row.
            if (photocopieurindiv != null) photocopieurIndivID = (int)photocopieurindiv;
            else
            {
                this.photocopieurIndivID = dataConnection.getID("PHOTOCOPIEUR_INDIV");
                string query = "insert into PHOTOCOPIEUR_INDIV (id,individu,prestation) values (" + photocopieurIndivID.ToString()
                            + "," + vIndividu.ToString() + "," + vPrestation.ToString() + ")";
                dataConnection.Exec(query);
            }
        }
    }
}
