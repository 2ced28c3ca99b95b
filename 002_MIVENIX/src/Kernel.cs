/*
 * Declares the Service kinds, an interface for objects that expose a DataConnectionOCS, and three
 * event delegate types for count changes, booleans and messages.
 */
using System;
using QUAMERA;

namespace MIVENIX
{
    public enum Service
    {
        C_NoService,                // =0   // Anciennement = 0,
        C_Restauration,             // =1   //              = 1,
        C_Frais,                    // =2   //              = 2,
        C_Acces,                    // =3   //              = 3,
        C_Reservation,              // =4   //              = 7,
        C_Cafeteria,                // =5   //              = 4,
        C_TousServices,             // =6   //              = 5,        
        C_Photocopie,               // =7   //              = 6,    
        C_boisson,                  // =8   //              = 9,
        c_foyer,                    // =9   //              = 10,
        c_retard,                   // =10  //              = 11,
        c_serviceEnd,               // =11  //              = 8 
        /// <summary>
        /// CAFETERIA_2 takes 12 from its place after c_serviceEnd. The alias lines below add no new
        /// numbers, and a plain member placed after PHOTOCOPIE would take 7 + 1 = 8, the value of
        /// C_boisson.
        /// </summary>
        CAFETERIA_2,                // =12 : sans équivalent ci-dessus
        // Autres noms employés par 001_MIVENIX et 003_OCSSynchro : même valeur
        MESSAGE_OCS = C_NoService,  // pas de service de repli
        RESTAURATION = C_Restauration,
        RESTAURANT = C_Restauration,
        PASSAGE = C_Restauration,
        restauration = C_Restauration,
        resto = C_Restauration,
        RESTAURATION_RESA = C_Reservation,
        RESERVATION = C_Reservation,
        PASSAGE_CG = C_Reservation,
        ACCES_SERVICES = C_Acces,
        ACCES = C_Acces,
        Didac = C_Acces,            // seules ses prestations suivent ARCHIVAGE_PASSAGE
        CAFETERIA = C_Cafeteria,
        PHOTOCOPIE = C_Photocopie
    }

    public interface DataConnectedOCSInterface
    {
        DataConnectionOCS getDataConnection();
    }

    public delegate void CountChangeEventDelegate(Object sender, CountChangeEventArgs e);

    public delegate void EventBool(bool val);

    public delegate void EventMessage(string val);

}
