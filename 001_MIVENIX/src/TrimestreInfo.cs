/*
 * Reads the current year and quarter from PARAMETRES_GENERAUX, then that quarter's start and end
 * from columns named after the quarter number: quarter 2 reads DEBUTT2 and FINT2. The static
 * instance is what PorteMonnaieForfait reads for its dates.
 */
using System;
using System.Data.OleDb;

namespace MIVENIX
{
    public class TrimestreInfo
    {
        public static TrimestreInfo trimestreInfo;

        public int annee;
        public int trimestre;
        public int NJours;
        public DateTime Debut;
        public DateTime Fin;
        

        public void LoadFromBase(DataConnectionOCS dataConnection)
        {
            annee   = (int)dataConnection.SelectValue("select ANNEECOURANTE from PARAMETRES_GENERAUX");
            trimestre = (int)dataConnection.SelectValue("select TRIMESTRECOURANT from PARAMETRES_GENERAUX");
            this.Debut  = (DateTime)dataConnection.SelectValue("select DEBUTT"+trimestre.ToString()+" from PARAMETRES_GENERAUX");
            this.Fin  = (DateTime)dataConnection.SelectValue("select FINT"+trimestre.ToString()+" from PARAMETRES_GENERAUX");

        }

        public TrimestreInfo(DataConnectionOCS dataConnection, bool DoLoadfrombase)
        {
            // Passing false leaves every field at its default value.
            if (DoLoadfrombase) LoadFromBase(dataConnection);
        }
    }
}
