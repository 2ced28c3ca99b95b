using System;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// The comments give the current value and the older numbering; stored values must be mapped
    /// when they cross between the two.
    /// </summary>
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
        c_serviceEnd                // =11  //              = 8 
    }

    public interface DataConnectedOCSInterface
    {
        DataConnectionOCS getDataConnection();
    }

    public delegate void CountChangeEventDelegate(Object sender, CountChangeEventArgs e);

    public delegate void EventBool(bool val);

    public delegate void EventMessage(string val);

}
