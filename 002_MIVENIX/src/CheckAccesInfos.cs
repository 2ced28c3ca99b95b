/*
 * Defines the shared vocabulary of the access check: a delegate type that turns a
 * SendCheckAccesInfo request into a CheckAccesInfos answer, the States of a peripheral link, the
 * codeAcces result codes, and the event delegates for check, individual, badge and balance
 * results. Apart from their aliases, the enums have no explicit values. Each plain member's number
 * is therefore its position, and that number is what travels as an int, for example in ResaInfos'
 * binary codeRetour.
 */
using System;
using QUAMERA;

namespace MIVENIX
{
    #region Delegates
    /// <summary>
    /// Any method that takes one SendCheckAccesInfo and returns a CheckAccesInfos fits this
    /// delegate, which is the same shape as checkAcces in ClientAccesInterface.
    /// </summary>
    public delegate CheckAccesInfos SendCheckAccesInfosDelegate(SendCheckAccesInfo _input);
    #endregion

    #region states
    /// <summary>
    /// Non_init is 0 and each following plain member adds one, so online equals 2 and offline
    /// equals 1. A plain member added after offline would take 1 + 1 = 2 and collide with
    /// Reponse_OK, so new states belong before the alias lines.
    /// </summary>
    public enum States
    {
        Non_init,       // = 0
        Non_Reponse,    // = 1
        Reponse_OK,     // = 2
        Non_actif,       //=3
        // Noms employés par Periph (CompteurQUAMERA)
        online = Reponse_OK,
        offline = Non_Reponse
    }
    #endregion

    #region codeAccess
    /// <summary>
    /// Code de reponse des incotas, correspond a l'indice de position dans le tableau des fonctions
    /// </summary>
    public enum codeAcces
    {
        /// <summary>
        /// Each value is its position: Passage_Autorise is 0, Non_traiter 52, Badge_technique 53,
        /// ServerNotConnected 54, NotDefined 67. Inserting or removing a member anywhere shifts
        /// every later code by one, which changes what stored ints and the position in the function
        /// table mean.
        /// </summary>
        Passage_Autorise, // = 0
        Droits_Epuises,   // = 1
        Service_Ferme,    // = 2
        Mauvais_Jour,     // = 3
        Mauvaise_Heure,   // = 4
        Badge_Inconnu,    // = 5
        Badge_Invalide,   // = 6
        Individu_Suspendu,// = 7
        PrestationInterdite,//=8
        Badge_Usage,      // = 9
        Deja_Passe,       // = 10
        Badge_Jet_Interdit,//=11
        Tarif_Indisponible, //=12
        Badge_Inapplicable, //=13
        Parking_Complet,  // = 14
        Resa_Fermee,
        Deja_Reserve,
        Resa_Obligatoire,
        Lecteur_Occupe,
        BadgeNonPasse,            // = 19
        Touche_Inconnue,          // = 20
        Touche_Interdite,         // = 21
        Aucun_Article,            // = 22
        Erreur_com,            // = 23
        Resa_max_Atteind,            // = 24
        DateResaDepassee,            // = 25
        Montant_Invalide,            // = 26
        Pas_acces,            // = 27
        Hors_Horaire,            // = 28
        Quota_Semaine,            // = 29
        Mauvais_Lecteur,            // = 30
        Pas_De_Passage,            // = 31
        Refus_Autorisation,            // = 32 Refus par la protection individus
        HorsHoraire_Prestation, //== 33
        Lecteur_inconnu, //==34
        No_lecteur_resa, //==35
        No_resa_repas, //==36
        Erreur_inconnue, // = 37
        Service_inconnu, // = 38
        Pas_de_Reponse, //--> PAS ac ? 39
        Badge_Inactif, // = 40
        Badge_NotInit,// 41 Ordonner les codes erreurs alphabetiquement!?
        Lecteur_Ferme, // 42
        Autre_Refus, // 43
        BJ_Inactif,//Badge Jetable interactif !!! 44 (pour l'instant pas de msg pour l'application charte)
        PresenceSaved, //=45
        NoAction, //=46
        DatabaseNonConnecte, //--> PAS AC
        DataBaseError, //--> PAS AC
        ErreurCreatePassage,
        session_inconnue, //--> PAS AC
        passe_inconnu, // reste "passe inconnu" en pas ac incota car valeur des messages inchangées
        Non_traiter,
        Badge_technique,
        //-----------------
        ServerNotConnected,//==54
        CalendrierNoAcces,//==55
        PasseNonValide, //--> PAS AC
        NBadgeOubli, // Badge d'oubli déjà utilisé aujourd'hui - exclure
        EmpreinteRefus,
        PeriphNotConnected, // => pb dans rechercher récupération passeinfo
        PreEncaisseInterdit,
        PrestationsMultiple,
        Conge,            // = 62
        Quota_Prestation_jour,// = 63
        Print_codeBarre,
        Consultation, 
        Annulation, 
        NotDefined,
        // Codes sans équivalent ci-dessus : valeurs nouvelles
        DERNIER_FORCE_NON,
        BADGEOUBLI_QUOTA_ATTEINT,
        DROIT_EXPIRE_OCS,
        individuSansRegime,
        forcer,
        // Autres noms employés par 001_MIVENIX et 003_OCSSynchro : même valeur que le code correspondant
        PAS_D_ERREUR = Passage_Autorise,
        OK = Passage_Autorise,
        DEBUT = Non_traiter,
        enregistrer = NotDefined, // demande de réservation pas encore traitée
        BAD_JOUR_OCS = Mauvais_Jour,
        BAD_HEURE_OCS = Mauvaise_Heure,
        SUSPENDU_OCS = Individu_Suspendu,
        LECTEUR_INTERDIT = Mauvais_Lecteur,
        RESA_OBLIGATOIRE = Resa_Obligatoire,
        MULTI_PRESTATIONS_POSSIBLES = PrestationsMultiple,
        repasNonDetermine = PrestationsMultiple,
        INTERDIT_CALENDRIER = CalendrierNoAcces,
        N_PASSAGE_SEMAINE_ATTEINT = Quota_Semaine,
        repasSemaine = Quota_Semaine,
        N_PASSAGE_ATTEINT = Deja_Passe,
        ALREADY_PASSED = Deja_Passe,
        PAS_DE_TARIF = Tarif_Indisponible,
        tarifNotFound = Tarif_Indisponible,
        ENREG_PASSAGE = ErreurCreatePassage,
        BAD_SERVICE_OCS = Service_inconnu,
        DEBITEUR_OCS = Droits_Epuises,
        AUCUN_RESA = Resa_Fermee, // hors période de réservation : le lecteur passe à service_hors_resa
        resaHorsPeriode = Resa_Fermee,
        resaPrest = DateResaDepassee,
        TIMEOUT_RESA = DateResaDepassee,
        resaAlready = Deja_Reserve,
        LIMITE_RESAS_PRESTATION = Resa_max_Atteind,
        resaAlreadyMultiple = Resa_max_Atteind,
        BADGE_VIRTUEL_DESACTIVE = BJ_Inactif,
        BADGE_UNKNOWN = Badge_Inconnu,
        BADGE_NOT_FOUND = Badge_Inconnu,
        BADGE_INCONUS = Badge_Inconnu,
        INDIVIDU_INCONNU = Badge_Inconnu,
        badgeInconnu = Badge_Inconnu,
        BAD_BADGE_OCS = Badge_Invalide,
        MAUVAIS_BADGE = Badge_Invalide,
        NOT_USED_OCS = Badge_Inapplicable,
        BADGE_DEJA_UTILISE = Badge_Usage,
        BADGEOUBLI_BADGE_DEJA_UTILISE = NBadgeOubli,
        BADGEOUBLI_BADPASS = PasseNonValide,
        PAS_D_ACCES_OCS = Pas_acces,
        rmPasDeDroitSurPhotocopie = Pas_acces,
        PAS_DE_PRESTATION = PrestationInterdite,
        AUCUN_DERNIER_FORCABLE = Pas_De_Passage,
        ARGH_CONNEXION = DataBaseError,
        ERR_INCONNUE = Erreur_inconnue,
        TICKET_BADGEOUBLI = Print_codeBarre,
        nbrMaxDejaPris = Quota_Prestation_jour
    }
    #endregion

    #region CheckAccesInfosCommon
    #region Events CheckAccesInfoGeneric
    /// <summary>
    /// Each handler type is bound to its own args class, so a handler for one kind of result cannot
    /// be attached to an event of another kind.
    /// </summary>
    public delegate void EventCodeAcces(object sender, CheckAccesEventArgs e);
    public delegate void EventIndividu(object sender, IndividuEventArgs e);
    public delegate void EventBadge(object sender, BadgeEventArgs e);
    public delegate void SoldesIndivInfosEventHandler(Object sender, SoldesIndivInfosArgs e);
    #endregion

    #endregion
}
