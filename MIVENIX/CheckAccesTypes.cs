using System;

namespace MIVENIX
{
    /// <summary>
    /// Refus d'un contrôle : le code renvoyé au lecteur et un texte facultatif.
    /// </summary>
    public class AccesException : Exception
    {
        codeAcces _code;
        public string info = "";

        public AccesException(codeAcces code)
            : base(code.ToString())
        {
            _code = code;
        }

        public AccesException(codeAcces code, string v_info)
            : base(code.ToString() + " " + v_info)
        {
            _code = code;
            info = v_info ?? "";
        }

        public codeAcces Code { get { return _code; } }
    }

    /// <summary>
    /// Sortie sans rien enregistrer (CheckAcces.CreatePassage).
    /// </summary>
    public class ReturnException : Exception
    {
        public ReturnException()
        {
        }
    }

    /// <summary>
    /// Demande d'un lecteur : individu (userId) ou badge lu, au lecteur readerId.
    /// </summary>
    public class SendCheckAccesInfo
    {
        public int userId;
        public int readerId;
        /// <summary>
        /// Prestation imposée, 0 : celle du moment.
        /// </summary>
        public int prestation;
        public string badge = "";
        /// <summary>
        /// Mot de passe du badge oublié, "" : pas de badge oublié.
        /// </summary>
        public string badgeOubliPass = "";
        /// <summary>
        /// badge est le code lu en entier (sinon le numéro du badge).
        /// </summary>
        public bool isFullBadgeNum = true;
        public bool isManuel;
        /// <summary>
        /// Demande d'impression d'un ticket de badge oublié.
        /// </summary>
        public bool ticketBadge;
        public DateTime dateTime = DateTime.Now;
    }

    /// <summary>
    /// Passage déjà fait sur un lecteur, à enregistrer sans contrôle.
    /// </summary>
    public class PassageInfos
    {
        public int userID;
        public int readerID;
        public int count;
        public string badge = "";
        public bool isManuel;
        public DateTime jourHeure = DateTime.Now;
    }

    /// <summary>
    /// Réponse d'un contrôle d'accès au lecteur.
    /// </summary>
    public class CheckAccesInfos
    {
        public SendCheckAccesInfo inputInfos;
        public codeAcces codeRetour = codeAcces.Non_traiter;
        public string message = "";
        public string messageLog = "";
        public string prestationDes = "";
        public string codeBarre = "";
        public Service service;
        public bool forceAccessAllowed;
        public bool displaySolde;
        public bool alarmCreditRepas;
        public bool boissonAdd;
        public IndivInfo individu;
        public Badge badge;
        public decimal soldeService;
        public decimal montantRepas;
        public decimal montantPassage;
        public int creditRepas = -1;
        public int countPassageOnReader;
        public int countPassageOnService;
        public DateTime finDroits;
        public DateTime dateRepasResa;
        public DateTime dateheureServeur;

        public CheckAccesInfos()
        {
            inputInfos = new SendCheckAccesInfo();
        }

        public CheckAccesInfos(SendCheckAccesInfo input)
        {
            inputInfos = input;
        }

        public CheckAccesInfos(PassageInfos passage)
        {
            inputInfos = new SendCheckAccesInfo();
            inputInfos.userId = passage.userID;
            inputInfos.readerId = passage.readerID;
            inputInfos.badge = passage.badge;
            inputInfos.isManuel = passage.isManuel;
            inputInfos.dateTime = passage.jourHeure;
        }
    }

    /// <summary>
    /// Passages du repas en cours sur un lecteur et sur tout le service.
    /// </summary>
    public class CountPassage
    {
        public int countPassageOnReader;
        public int countPassageOnService;
        public string repasDes = "";
    }

    /// <summary>
    /// Résultat de la suppression de la prochaine réservation d'un individu.
    /// </summary>
    public class ResaDeletedInfos
    {
        public enum Result { OK, ERR, NO_RESA }

        public Result result;
        public codeAcces codeRetour;
        public DateTime date_repas_resa;
        public string nomprenom = "";
        public decimal soldeService;
        public bool displaySolde;
    }

    /// <summary>
    /// Pré-encaissement demandé sur un lecteur (table PRE_ENCAISSEMENT).
    /// </summary>
    public class Encaissement
    {
        public int individu;
        public Service service;
        public int sous_service;
        public decimal montant;
    }

    /// <summary>
    /// Numéros de la table REPAS.
    /// </summary>
    public enum Repas
    {
        /// <summary>
        /// Le dîner au sens de repas de midi (REPAS.ID 2), repas des réservations par défaut.
        /// </summary>
        DINER = 2
    }

    public static class OCSCommon
    {
        public static string serviceToString(Service service)
        {
            switch (service)
            {
                case Service.C_NoService: return "Aucun";
                case Service.C_Restauration: return "Restauration";
                case Service.C_Frais: return "Frais";
                case Service.C_Acces: return "Accès";
                case Service.C_Reservation: return "Réservation";
                case Service.C_Cafeteria: return "Cafétéria";
                case Service.C_TousServices: return "Tous services";
                case Service.C_Photocopie: return "Photocopie";
                case Service.C_boisson: return "Boisson";
                case Service.c_foyer: return "Foyer";
                case Service.c_retard: return "Retard";
                default: return service.ToString();
            }
        }
    }

    #region Arguments des événements (délégués de 002_MIVENIX)
    public class CountChangeEventArgs : EventArgs
    {
        int _count;
        int _compteurId;

        public CountChangeEventArgs(int count, int compteurId)
        {
            _count = count;
            _compteurId = compteurId;
        }

        public int count { get { return _count; } }
        public int compteurId { get { return _compteurId; } }
    }

    public class CheckAccesEventArgs : EventArgs { }
    public class IndividuEventArgs : EventArgs { }
    public class BadgeEventArgs : EventArgs { }
    public class SoldesIndivInfosArgs : EventArgs { }
    public class CheckAccesInfosEventArgs : EventArgs { }
    #endregion
}
