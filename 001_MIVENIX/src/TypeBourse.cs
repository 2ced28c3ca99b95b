using System;
namespace MIVENIX
{
    /// <summary>
    /// Type de bourse
    /// </summary>
    public enum TypeBourse
    {
        /// <summary>
        /// Autre bourse
        /// </summary>
        AutreBourse = 0,
        /// <summary>
        /// Bourse scolaire nationale
        /// </summary>
        BourseNationale = 1,
        /// <summary>
        /// Remise de principe
        /// </summary>
        RemisePrincipe = 2,
        /// <summary>
        /// Prime de qualification
        /// </summary>
        PrimeQualification  = 3,
        /// <summary>
        /// Prime d'equipement
        /// </summary>
        PrimeEquipement = 4,
        /// <summary>
        /// Prime d'entrée
        /// </summary>
        PrimeEntree = 5,
        /// <summary>
        /// De merite
        /// </summary>
        BourseMerite = 6,
        /// <summary>
        /// Prime d'internat
        /// </summary>
        PrimeInternat = 7,
        /// <summary>
        /// quotient familial boursier "B"
        /// </summary>
        Quotient_Bourses1 = 8,
        /// <summary>
        /// These are numbered enum values. Keep every existing number unchanged and add new types
        /// after 12, so that values already saved as integers keep their meaning.
        /// </summary>
        Quotient_Bourses2 = 9,
        Quotient_Bourses3 = 10,
        quotient_bourses4 = 11,
        Reduction_bourse = 12
    } ;
}
