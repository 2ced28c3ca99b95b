using System;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Decodes scrambled badge codes; only decoding is available.
    /// </summary>
    public class Cryptage
    {
        /// <summary>
        /// Digits are rebuilt from last to first. Each one is derived from the character code less
        /// 36, minus every key digit already found, brought back to 0..9, and then placed in front
        /// of the key. The "@" seed is then dropped.
        /// </summary>
        public static string Decrypte(string val)
        {
            string chaine;
            string message;
            string encrypted_chaine;
            string chainerender; //chaine décrypté
            int i;
            //--------------

            chaine = "@"; // Initialisation de la clé de décryptage 
            // l'arobase étant le caractère qui donne 10

            for (int X = val.Length - 1; X >= 0; X--) // Analyse le message de fin a debut
            {
                i = (int)val[X] - 10 - 26;

                for (int Y = chaine.Length - 1; Y >= 0; Y--) // Analyse la clé de fin a debut
                {

                    // Soustraire les caractère du message avec la clé (char ascii différence)
                    i = i - ((int)chaine[Y] - 10);
                    // S'assurer que le i>0 pour ne pas avoir de problème majeur
                    while (i < 0)
                        // Si >10 ajouter 10 pour revenir dans la plage 0 a 10 du tableau ascii
                        i = i + 10;
                }

                chaine = ((char)(i + 48)).ToString() + chaine; // Ajouter le chiffre à la clé
            }

            //---------

            message = "";

            //------ Supprimer le dernier caractère de la clé
            for (int n = 0; n < (chaine.Length - 1); n++)
                message = message + chaine[n].ToString();
            chaine = message;
            //---------

            //------ Conversion au centre

            encrypted_chaine = "";
            // The last digit selects one of two interleavings: 0..4 or 5..9.
            i = chaine[chaine.Length - 1] - 48;

            // Takeback le chiffre à la fin
            if (i >= 0 & i <= 4)
                for (int n = 1; n <= chaine.Length; n++) //mise en ordre changen
                {
                    if (n % 2 == 0) // inverse  
                        encrypted_chaine = encrypted_chaine + chaine[chaine.Length / 2 + n / 2 - 1];
                    else
                        encrypted_chaine = encrypted_chaine + chaine[n / 2];
                }
            else if (i >= 5 & i <= 9)
                for (int n = 1; n <= chaine.Length; n++) // mise en ordre changen
                    if (n % 2 == 1) // inverse 
                        encrypted_chaine = encrypted_chaine + (chaine[chaine.Length / 2 + n / 2 - 1]);
                    else
                        encrypted_chaine = encrypted_chaine + (chaine[n / 2 - 1]);

            // Spaces are removed and the selector digit is put back at the end. The loop stops one
            // short, so the last interleaved character is left out.
            chainerender = "";
            // Supprimer les espaces au milieu 
            for (int n = 0; n < encrypted_chaine.Length - 1; n++)
            {
                if (encrypted_chaine[n] != ' ')
                    chainerender = chainerender + encrypted_chaine[n];
            }
            // Remettre le chiffre a la fin
            chainerender = chainerender + ((char)(i + 48));

            return chainerender;
        }

        public static string Crypte(string val)
        {
            throw new Exception("Fonction Crypte non implémentée");
        }

    }
}
