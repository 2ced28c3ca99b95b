using System;

namespace MIVENIX
{
    /// <summary>
    /// Un périphérique (compteur, lecteur) : identifiant, nom, service et état de la liaison.
    /// </summary>
    public class Periph
    {
        public enum type
        {
            compteur,
            TouchPanel
        }

        protected int _id;
        protected string _name = "";
        protected Service _service = Service.C_NoService;

        public Periph(int id)
        {
            _id = id;
        }

        public int Id { get { return _id; } }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Service service
        {
            get { return _service; }
            set { _service = value; }
        }

        /// <summary>
        /// online / offline suivant le résultat du dernier envoi au périphérique.
        /// </summary>
        public States state = States.Non_init;

        public type typePeriph;

        /// <summary>
        /// Un périphérique sans liaison propre répond toujours.
        /// </summary>
        public virtual bool test()
        {
            return true;
        }
    }

    /// <summary>
    /// Un lecteur de la table LECTEUR, rempli par DataOCSLoader.LoadReader.
    /// </summary>
    public class ReaderBase : Periph
    {
        #region Réglages généraux de l'affichage des soldes
        /// <summary>
        /// Affichage des soldes sur les lecteurs (valeur des lecteurs sans réglage propre).
        /// </summary>
        public static bool displaySoldeGeneral = true;
        /// <summary>
        /// Affichage des soldes des comptes en postpaiement.
        /// </summary>
        public static bool displaySoldePostpaiementGeneral = false;

        public static bool displaySolde(ReaderBase reader)
        {
            if (reader == null) return displaySoldeGeneral;
            return reader._displaySolde;
        }
        public static bool displaySoldePostpaiement(ReaderBase reader)
        {
            if (reader == null) return displaySoldePostpaiementGeneral;
            return reader._displaySoldePostpaiement;
        }
        /// <summary>
        /// Faux quand le lecteur cache les soldes des élèves.
        /// </summary>
        public static bool displaySoldeStudent(ReaderBase reader)
        {
            if (reader == null) return true;
            return reader._displaySoldeStudent;
        }
        #endregion

        internal bool _displaySolde = displaySoldeGeneral;
        internal bool _displaySoldePostpaiement = displaySoldePostpaiementGeneral;
        internal bool _displaySoldeStudent = true;

        protected string _connexionInfo = "";

        /// <summary>
        /// Service pris quand aucune réservation n'est possible ; MESSAGE_OCS (0) : aucun.
        /// </summary>
        public Service service_hors_resa = Service.MESSAGE_OCS;
        /// <summary>
        /// 1 entrée, 0 sortie, -1 : pas d'anti-passback.
        /// </summary>
        public int entree = -1;
        /// <summary>
        /// Lecteur de consultation : les passages ne sont pas enregistrés.
        /// </summary>
        public bool consultation;
        public bool noRecordPassage;
        public bool display_photo;
        public bool boissonAdd;
        public int AntiPassBack_sec;
        /// <summary>
        /// Prestation et repas des réservations faites sur ce lecteur (0 : non fixés).
        /// </summary>
        public int prestationResa;
        public int repasResa;

        public ReaderBase(int id)
            : base(id)
        {
        }

        protected virtual void setconnexionInfo(string value)
        {
            _connexionInfo = value;
        }

        internal void loadConnexionInfo(string value)
        {
            setconnexionInfo(value);
        }

        public virtual string ToStringDetails()
        {
            return _id.ToString() + " - " + _name + " - " + OCSCommon.serviceToString(_service) + " - " + _connexionInfo;
        }
    }
}
