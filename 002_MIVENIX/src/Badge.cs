using System;
using QUAMERA;

namespace MIVENIX
{
    #region Badge
    /// <summary>
    /// Permet de définir le type du badge, eutilisé pour savoir si on est en génération de code barre depuis un numéro ID tech.
    /// </summary>
    public enum ModeleBadge
    {
        ModeleCodeBarreQUAMERA,// = 0
        ModeleCartePuce,   // = 1
        ModeleHandKey,      // = 2 lecteur infrarouge
        ModeleDCN,          // = 3 lecteur Gapect //or TouchClick
        ModeleProxQUAMERA,      // 4
        ModeleUnknown,      //5
        ModeleCRIC,       //6 lecteur badge infrarouge....
        ModeleProxLattes,  // 7
        ModeleCodeBarreQUAMERA10,    //8
        ModeleCodeBarreQUAMERA12,    //9
        ModeleARD,             // 10 Badge Leff/ARD
        ModeleSTID_LorraineMultipass,             // 11 Badge STID Lorraine MultiPass
        ModeleSTID_MyFare,                        // 12 Badge STID MyFare
        ModeleSTID_CarteJeuneMidiPyr,           // 13 Badge STID Carte Jeune MidiPyr
        ModeleSYTEL,                              // 14
        ModeleEnd
    }
    /// <summary>
    /// Type de fonctionement spécifique des Incota.
    /// </summary>
    public enum BadgeFonction
    {
        FB_Inconnue,        // =0
        FB_PassageClient,   // =1
        FB_LaisserPasser,   // =2
        FB_ForcerRefus,     // =3
        FB_CleControleAcces,  // =4
        FB_CleControleDebit,   // =5
        FB_CleControleReservation,    // =6
        FB_Compteur,    // =7
        FB_TicketPM,    // =8
        FB_EssaiOuverture,  // =9
        FB_AccesContinue,   // =10
        FB_Configuration,   // =11
        FB_Passagemanuel,   // =12
        FB_End,
        // Fonctions sans équivalent ci-dessus : valeurs nouvelles
        ReloadTable,
        Montrer,
        Cloturer,
        // Autres noms employés par 001_MIVENIX : même valeur
        Inconnue = FB_Inconnue,
        ForcerRefus = FB_ForcerRefus,
        CONTROLE_ACCES = FB_CleControleAcces,
        CONTROLE_DROIT = FB_CleControleDebit,
        CONTROLE_RESA_OBLI = FB_CleControleReservation,
        Ouvrir = FB_EssaiOuverture
    }

    /// <summary>
    /// Read from TYPE_BADGE as an int; 0 is a client badge, also the default when the column is
    /// null.
    /// </summary>
    public enum BadgeType
    {
        BadgeClient,        // = 0
        BadgeJetable,       // = 1
        BadgeTechnique,     // = 2
        BadgeOubli,         // = 3
        NoBadge,
        // Autres noms employés par 001_MIVENIX : même valeur
        Individu = BadgeClient,
        PERSONNEL = BadgeClient,
        Jetable = BadgeJetable,
        Control = BadgeTechnique,
        INSTALLATION = BadgeTechnique,
        OubliTicket = BadgeOubli
    }

    public struct BadgeNumSite
    {
        public int codesite;
        public int badgeNum;
    }

    public enum BadgeReaderType
    {
        unknown = 0,
        barcode = 1,
        prox = 2,
        proxMyFare = 3,
        prox_bi_techno = 4
    }


    #endregion

}
