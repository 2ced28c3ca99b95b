/*
 * Holds counter settings as plain public fields, with CompteurConfigList as a list holder for
 * them. The service is stored as a number and converted to and from a label. Readers are stored as
 * a comma-separated string; setLecteurs rewrites that string in normalized form by parsing it back
 * through getLecteurs.
 */
using System;
using System.Collections.Generic;

namespace MIVENIX
{
    public class CompteurConfigList
    {
        public List<CompteurConfig> compteurs;

        public CompteurConfigList()
        {
            compteurs = new List<CompteurConfig>();

        }

    }

    public class CompteurConfig
    {
        public int com=0;
        public int id=0;
        public string designation;
        public int service = 0;
        
        public void setService(string val)
        {
            // "Réservation" maps to 4, and any other text, including null, maps to 1.
            if (val == "Réservation") this.service = 4;
            else this.service = 1;
        }

        public string getServiceStr()
        {
            if (service == 4) return "Réservation";
            else return "Restauration" ;
        }

        /// <summary>
        /// Lecteurs possibles pour ce compteur, liste séparée par des virgules
        /// </summary>
        public string lecteurs = "";

        public int idTouchPanel = 0;

        public bool actif = true ;

        public bool decompte = false;

        public bool virtuel = false;
        
        public int prestation = 0;


        public void setLecteurs (string value)
        {
            // The raw value must be stored first, because getLecteurs parses the field and not the
            // argument. For example, "3,x,3,5" is rebuilt as "3,5".
            this.lecteurs = value;
            int[] lect = getLecteurs();
            lecteurs = "";
            for (int i = 0; i < lect.Length; i++)
            {
                if (i == 0) lecteurs += lect[i].ToString();
                else lecteurs = lecteurs + "," + lect[i].ToString();
            }

        }

        public int[] getLecteurs()
        {
            string[] list = this.lecteurs.Split(',');
            List<int> retour = new List<int>();
            foreach (string val in list)
            {
                // Entries that do not parse (empty, non-numeric or too large) are skipped by the
                // empty catch. Duplicates are kept once, in first-seen order, so an empty string
                // gives an empty array.
                try
                {
                    int readerID = int.Parse(val);
                    if (! retour.Contains(readerID) ) retour.Add(readerID);
                }
                catch
                {

                }


            }

            
            return retour.ToArray() ;


        }
    }
}
