using System;
using System.Collections.Generic;
using System.IO;

namespace MIVENIX
{
    /// <summary>
    /// Ce qu'un lecteur sait d'un individu ; Serialize/Deserialize donnent sa forme binaire
    /// (dans IndividuResaInfos).
    /// </summary>
    public class IndivInfoBase
    {
        protected int _ID;
        protected byte[] _photo;
        List<string> _badgesLu = new List<string>();

        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public string Badge = "";
        public bool IsEleve;
        public int regime;
        public int division;
        public string NomPrenom = "";
        public string divisionDes = "";
        public string message = "";
        /// <summary>
        /// Date de la photo dans la base des photos ; dateZero() : pas de photo.
        /// </summary>
        public DateTime photoDate;
        public bool isForfait;

        /// <summary>
        /// Ajoute un code lu (table BADGE) qui désigne aussi cet individu.
        /// </summary>
        public void addBadgeLu(string badgeLu)
        {
            if (!_badgesLu.Contains(badgeLu))
                _badgesLu.Add(badgeLu);
        }

        /// <summary>
        /// Copie les valeurs de l'individu donné (la photo reste celle de cet objet).
        /// </summary>
        public void clone(IndivInfoBase source)
        {
            _ID = source._ID;
            Badge = source.Badge;
            IsEleve = source.IsEleve;
            regime = source.regime;
            division = source.division;
            NomPrenom = source.NomPrenom;
            divisionDes = source.divisionDes;
            message = source.message;
            photoDate = source.photoDate;
            isForfait = source.isForfait;
            _badgesLu = new List<string>(source._badgesLu);
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(_ID);
            writer.Write(Badge ?? "");
            writer.Write(IsEleve);
            writer.Write(regime);
            writer.Write(division);
            writer.Write(NomPrenom ?? "");
            writer.Write(divisionDes ?? "");
            writer.Write(message ?? "");
            writer.Write(isForfait);
            writer.Write(photoDate.Ticks);
            writer.Write(_badgesLu.Count);
            foreach (string b in _badgesLu)
                writer.Write(b ?? "");
        }

        public void Deserialize(BinaryReader reader)
        {
            _ID = reader.ReadInt32();
            Badge = reader.ReadString();
            IsEleve = reader.ReadBoolean();
            regime = reader.ReadInt32();
            division = reader.ReadInt32();
            NomPrenom = reader.ReadString();
            divisionDes = reader.ReadString();
            message = reader.ReadString();
            isForfait = reader.ReadBoolean();
            photoDate = new DateTime(reader.ReadInt64());
            int n = reader.ReadInt32();
            _badgesLu = new List<string>();
            for (int i = 0; i < n; i++)
                _badgesLu.Add(reader.ReadString());
        }
    }

    /// <summary>
    /// Un individu avec ses soldes (ticket et forfait de la restauration).
    /// </summary>
    public class IndivInfoSolde : IndivInfoBase
    {
        public codeAcces codeRetour = codeAcces.Non_traiter;
        public SoldeService[] soldeServices;
        /// <summary>
        /// Nombre de pré-encaissements pas encore traités (-1 : inconnu).
        /// </summary>
        public int NPreEncaissement;

        /// <summary>
        /// Le solde du service et du sous-service donnés, null s'il n'y en a pas.
        /// </summary>
        public SoldeService soldeService(Service service, int sous_service)
        {
            if (soldeServices == null) return null;
            foreach (SoldeService s in soldeServices)
                if (s != null && s.service == service && s.sous_service == sous_service)
                    return s;
            return null;
        }
    }

    /// <summary>
    /// Solde d'un porte-monnaie (sous_service 1 forfait, 2 ticket).
    /// </summary>
    public class SoldeService
    {
        public decimal solde;
        public int sous_service;
        public Service service;
        /// <summary>
        /// Nombre de repas que le solde permet encore (-1 : non affiché).
        /// </summary>
        public int creditPassage;
        public bool prepaiement;
    }

    /// <summary>
    /// Liste des individus envoyée aux lecteurs.
    /// </summary>
    public class ListIndividuInfo
    {
        List<IndivInfo> _individus = new List<IndivInfo>();

        public List<IndivInfo> individus { get { return _individus; } }

        public void add(IndivInfo individu)
        {
            _individus.Add(individu);
        }
    }
}
