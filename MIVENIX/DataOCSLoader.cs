using System;
using System.Collections.Generic;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Lectures de la base pour les lecteurs et les compteurs : réglages d'un lecteur, photos,
    /// nombres de passages du repas en cours.
    /// </summary>
    public static class DataOCSLoader
    {
        /// <summary>
        /// Remplit le lecteur avec sa ligne de LECTEUR. Le lecteur 0 (aucun) garde ses valeurs par
        /// défaut ; un lecteur absent de la table est refusé (Lecteur_inconnu). Les colonnes
        /// facultatives absentes de la table donnent la valeur par défaut.
        /// </summary>
        public static void LoadReader(DataConnectionOCS dataConnection, ReaderBase reader)
        {
            if (reader.Id == 0) return;
            DataTable dt = dataConnection.Select("select * from LECTEUR where ID = @id", new FbParameter("@id", reader.Id));
            if (dt.Rows.Count == 0) throw new AccesException(codeAcces.Lecteur_inconnu);
            DataRow r = dt.Rows[0];

            reader.name = QUAMERADataRow.getString(r, "DESIGNATION");
            reader.service = (Service)QUAMERADataRow.getInt(r, "SERVICE");
            reader.repasResa = QUAMERADataRow.getInt(r, "REPAS");
            reader.entree = r.IsNull("ENTREE") ? -1 : QUAMERADataRow.getInt(r, "ENTREE");
            reader.AntiPassBack_sec = QUAMERADataRow.getInt(r, "ANTI_PASS_BACK_SEC");

            reader.service_hors_resa = (Service)QUAMERADataRow.getInt_CheckExists(r, "SERVICE_HORS_RESA");
            reader.prestationResa = QUAMERADataRow.getInt_CheckExists(r, "PRESTATION_RESA");
            reader.consultation = QUAMERADataRow.getbool_ifNotNullAndExists(r, "CONSULTATION", false);
            reader.noRecordPassage = QUAMERADataRow.getbool_ifNotNullAndExists(r, "NO_RECORD_PASSAGE", false);
            reader.display_photo = QUAMERADataRow.getbool_ifNotNullAndExists(r, "DISPLAY_PHOTO", false);
            reader.boissonAdd = QUAMERADataRow.getbool_ifNotNullAndExists(r, "BOISSONADD", false);
            reader._displaySolde = QUAMERADataRow.getbool_ifNotNullAndExists(r, "DISPLAY_SOLDE", ReaderBase.displaySoldeGeneral);
            reader._displaySoldePostpaiement = QUAMERADataRow.getbool_ifNotNullAndExists(r, "DISPLAY_SOLDE_POSTPAIEMENT", ReaderBase.displaySoldePostpaiementGeneral);
            reader._displaySoldeStudent = QUAMERADataRow.getbool_ifNotNullAndExists(r, "DISPLAY_SOLDE_ELEVE", true);
            string connexionInfo = QUAMERADataRow.getString_CheckExists(r, "CONNEXION_INFO");
            if (connexionInfo != "") reader.loadConnexionInfo(connexionInfo);
        }

        #region Photos (base des photos, table PHOTO)
        /// <summary>
        /// Date de la photo de l'individu ; dateZero() s'il n'en a pas.
        /// </summary>
        public static DateTime havePhoto(DataConnectionOCS dataConnectionPhoto, int individuID)
        {
            DataTable dt = dataConnectionPhoto.Select("select DATE_PHOTO from PHOTO where INDIVIDU = @individu and PHOTO is not null", new FbParameter("@individu", individuID));
            if (dt.Rows.Count == 0) return QUAMERADateTime.dateZero();
            return QUAMERADataRow.getDateTime(dt.Rows[0], "DATE_PHOTO");
        }

        /// <summary>
        /// L'image de l'individu, null s'il n'en a pas ou sans base de photos.
        /// </summary>
        public static byte[] GetPhoto(DataConnectionOCS dataConnectionPhoto, int individuID)
        {
            if (dataConnectionPhoto == null) return null;
            return dataConnectionPhoto.SelectValue("select PHOTO from PHOTO where INDIVIDU = @individu", new FbParameter("@individu", individuID)) as byte[];
        }
        #endregion

        #region Comptage des passages
        /// <summary>
        /// Repas dont l'horaire contient l'heure courante, 0 en dehors de tout repas.
        /// </summary>
        internal static int getCurrentRepas(DataConnectionOCS dataConnection)
        {
            DateTime now = DateTime.Now;
            TimeSpan heure = new TimeSpan(now.Hour, now.Minute, 0);   // hh:mm
            try
            {
                return dataConnection.SelectInt(" Select ID from repas"
                    + " where  cast(HEURE_DEBUT as time) <= @heure"
                    + " and cast(HEURE_FIN as time) >= @heure", new FbParameter("@heure", heure));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Passages acceptés (ou forcés) du jour donné sur le service (réservations : celles du repas
        /// de ce jour, DATE_REPAS_RESA), du repas donné (0 : toute la journée), des lecteurs donnés
        /// (aucun : tous). Sans regul, les passages manuels (TYPE_PASSAGE = 1) ne comptent pas.
        /// Les valeurs vont dans parametres.
        /// </summary>
        internal static string wherePassages(Service service, DateTime jour, bool regul, int[] readers, int repas, List<FbParameter> parametres)
        {
            string where = (service == Service.C_Reservation ? " where DATE_REPAS_RESA = @jour" : " where JOUR = @jour")
                         + " and SERVICE = @service"
                         + " and (REFUS = 0 or FORCED = 1)";
            parametres.Add(new FbParameter("@jour", jour.Date));
            parametres.Add(new FbParameter("@service", (int)service));
            if (repas != 0)
            {
                where += " and IDREPAS = @repas";
                parametres.Add(new FbParameter("@repas", repas));
            }
            if (!regul) where += " and (TYPE_PASSAGE = 0 or TYPE_PASSAGE is null)";
            if (readers != null && readers.Length > 0)
            {
                List<string> ids = new List<string>();
                foreach (int id in readers)
                {
                    ids.Add("@lecteur" + ids.Count);
                    parametres.Add(new FbParameter(ids[ids.Count - 1], id));
                }
                where += " and LECTEUR in (" + string.Join(",", ids) + ")";
            }
            return where;
        }

        /// <summary>
        /// Nombre de passages du repas en cours sur le service et les lecteurs donnés.
        /// </summary>
        public static int getCountPassage(DataConnectionOCS dataConnection, Service service, bool regul, int[] readers)
        {
            List<FbParameter> parametres = new List<FbParameter>();
            return dataConnection.SelectInt("select count(*) from PASSAGE"
                + wherePassages(service, DateTime.Now, regul, readers, getCurrentRepas(dataConnection), parametres), parametres.ToArray());
        }

        /// <summary>
        /// Comme getCountPassage, pour une seule prestation.
        /// </summary>
        public static int getCountPassageOfPrestation(DataConnectionOCS dataConnection, Service service, bool regul, int[] readers, int prestation)
        {
            List<FbParameter> parametres = new List<FbParameter>();
            string where = wherePassages(service, DateTime.Now, regul, readers, getCurrentRepas(dataConnection), parametres);
            parametres.Add(new FbParameter("@prestation", prestation));
            return dataConnection.SelectInt("select count(*) from PASSAGE" + where + " and PRESTATION = @prestation", parametres.ToArray());
        }

        /// <summary>
        /// Plus grand ID de PASSAGE : il change dès qu'un passage est ajouté.
        /// </summary>
        public static long lastPassageAdded(DataConnectionOCS dataConnection)
        {
            return dataConnection.SelectInt64("select max(ID) from PASSAGE");
        }
        #endregion
    }

    /// <summary>
    /// Comptage des réservations du jour de repas en cours de réservation.
    /// </summary>
    public static class CompteurResaDejeuner
    {
        /// <summary>
        /// Réservations (service réservation, acceptées ou forcées) du jour de repas en cours ;
        /// en décompte, seulement celles qui n'ont pas encore donné lieu à un passage.
        /// prestation 0 : toutes les prestations.
        /// </summary>
        public static int getCountResasOfDejeuner(DataConnectionOCS dataConnection, bool decompte, int prestation)
        {
            List<FbParameter> parametres = new List<FbParameter>();
            string sql = "select count(*) from PASSAGE p"
                + " where p.SERVICE = @service"
                + " and p.DATE_REPAS_RESA = @jour"
                + " and (p.REFUS = 0 or p.FORCED = 1)";
            parametres.Add(new FbParameter("@service", (int)Service.C_Reservation));
            parametres.Add(new FbParameter("@jour", getCurrentDateRepasResa(dataConnection).Date));
            if (prestation != 0)
            {
                sql += " and p.PRESTATION = @prestation";
                parametres.Add(new FbParameter("@prestation", prestation));
            }
            if (decompte) sql += " and not exists (select p2.ID from PASSAGE p2 where p2.RESERVATION = p.ID)";
            return dataConnection.SelectInt(sql, parametres.ToArray());
        }

        /// <summary>
        /// Jour du repas que l'on réserve en ce moment (table RESA_JOURS) ; aujourd'hui si
        /// aucune réservation n'est ouverte.
        /// </summary>
        public static DateTime getCurrentDateRepasResa(DataConnectionOCS dataConnection)
        {
            try
            {
                return ReservationControl.getJourRepasResa(dataConnection).jour;
            }
            catch
            {
                return DateTime.Now.Date;
            }
        }
    }

    /// <summary>
    /// Compte les passages du repas en cours d'un service, lecteur par lecteur.
    /// </summary>
    public class PassageCompteur
    {
        DataConnectionOCS _dataConnection;
        List<int> _lecteurs;
        int _currentRepas;

        /// <param name="service">non retenu : chaque comptage donne son service (getCountPassage)</param>
        /// <param name="lecteurs">lecteurs comptés ; null : tous</param>
        public PassageCompteur(DataConnectionOCS dataConnection, Service service, List<int> lecteurs)
        {
            _dataConnection = dataConnection;
            _lecteurs = lecteurs;
        }

        /// <summary>
        /// Repas du dernier comptage (0 : hors repas, toute la journée comptée).
        /// </summary>
        public int currentRepas { get { return _currentRepas; } }

        /// <summary>
        /// Passages du service et du jour donnés (réservations : repas réservés pour ce jour).
        /// </summary>
        public PassageCompteurOnreaderList getCountPassage(Service service, DateTime jour)
        {
            _currentRepas = DataOCSLoader.getCurrentRepas(_dataConnection);
            List<FbParameter> parametres = new List<FbParameter>();
            DataTable dt = _dataConnection.Select("select LECTEUR, count(*) as N from PASSAGE"
                + DataOCSLoader.wherePassages(service, jour, true, _lecteurs == null ? null : _lecteurs.ToArray(), _currentRepas, parametres)
                + " group by LECTEUR", parametres.ToArray());
            PassageCompteurOnreaderList list = new PassageCompteurOnreaderList();
            foreach (DataRow r in dt.Rows)
                list.add(QUAMERADataRow.getInt(r, "LECTEUR"), QUAMERADataRow.getInt(r, "N"));
            return list;
        }
    }

    /// <summary>
    /// Nombres de passages par lecteur (lecteur 0 : passages sans lecteur).
    /// </summary>
    public class PassageCompteurOnreaderList
    {
        Dictionary<int, int> _counts = new Dictionary<int, int>();

        internal void add(int readerId, int count)
        {
            _counts[readerId] = count;
        }

        public int getCount(int readerId)
        {
            int n;
            return _counts.TryGetValue(readerId, out n) ? n : 0;
        }

        /// <summary>
        /// Total de tous les lecteurs.
        /// </summary>
        public int getCount()
        {
            int total = 0;
            foreach (int n in _counts.Values) total += n;
            return total;
        }
    }
}
