/*
 * Finds the id of the COMPTE account for a person and a service. All accounts that have a service
 * are loaded once and filtered in memory with DataTable.Select, starting with the most specific
 * criteria and relaxing them step by step. Criteria are sub-service, the person's status, the
 * quarter position and, for service 2, the fee. A first pass scopes the search by the person's
 * establishment and a second pass drops it; the first matching filter wins, and 0 means no account
 * or an error.
 */
namespace MIVENIX
{
  using QUAMERA;
  using System;
  using System.Data;

  public class EncaissementModule : DataConnectedOCS
  {
    public EncaissementModule(DataConnectionOCS v_dataConnection)
      : base(v_dataConnection)
    {
    }

    /// <summary>
    /// Signatures of the closures used inside getCompte to build the filter string they share.
    /// </summary>
    private delegate void Delegate_ReturnVoidFromString(string nom);
    private delegate void Delegate_returnVoidInputBool(bool value);
    /// <summary>
    /// Position of a requested quarter relative to the current one in parametres_generaux. Its
    /// integer value is matched against the trimestre_compte column (0 to 4).
    /// </summary>
    public enum TrimestrePos
    {
      Trimestre_courant = 0,
      Trimestre_precedent,
      Trimestre_suivant,
      Annee_civile_anterieur,
      Trimestre_nondefini
    }


    /// <summary>
    /// Retourne le compte (caution) recherché
    /// </summary>
    public int getCompte(int individu, int service, int sous_service, int trimestre, int annee, int fraisID)
    {
      // Filters are built as DataTable.Select expressions in the shared variable filtre, and rows
      // holds the last selection. A FoundException thrown from the search delegate ends the
      // search, and the first row of that selection is returned.
      string filtre;
      string filtreService;
      string filtreEtab;
      string filtreSousService;
      string filtreStatut;
      string filtreTrimestre;
      bool withEtablissementFirstTime = false;
      DataRow[] rows = null;
      TrimestrePos trimestrePos = TrimestrePos.Trimestre_courant;
      int statut = 0;
      // With no account carrying a service there is nothing to match, so the result is 0.
      DataTable comptes = getDataConnection().Select("select * from COMPTE where service is not null ");
      if (comptes.Rows.Count == 0)
        return 0;

      // An unknown person gives 0; a null statut or etablissement is treated as 0.
      DataTable dt = getDataConnection().Select("select statut, etablissement from individu where id = " + individu.ToString());
      if (dt.Rows.Count == 0)
        return 0;

      if (dt.Rows[0][0] != System.DBNull.Value)
        statut = (int)dt.Rows[0][0];

      int etablissement = 0;
      if (dt.Rows[0][1] != System.DBNull.Value)
        etablissement = (int)dt.Rows[0][1];


      // on fait une reflexion sur 4 criteres : std as a default value
      filtre = "";
      filtreEtab = "";
      filtreService = " (service = " + service.ToString() + ") ";
      filtreStatut = " statut = " + statut.ToString();
      filtreSousService = " sous_service = " + sous_service.ToString();
      filtreTrimestre = "";

      // Both zero keeps Trimestre_courant. Example: with current quarter 3, trimestre 2 in the
      // current year gives Trimestre_precedent, so the filter becomes "trimestre_compte = 1". Any
      // year before the current one gives Annee_civile_anterieur.
      if (trimestre != 0 || annee != 0)
      {
        int trimestreCourant;
        int anneeCourante;

        trimestreCourant = getDataConnection().SelectInt("select trimestrecourant from parametres_generaux");
        anneeCourante = getDataConnection().SelectInt("select anneecourante from parametres_generaux");

        // determination de la position d'aprés
        if (annee < anneeCourante)
          trimestrePos = TrimestrePos.Annee_civile_anterieur;
        else if (annee > anneeCourante)
          trimestrePos = TrimestrePos.Trimestre_suivant;
        else if (trimestre == trimestreCourant && annee == anneeCourante)
          trimestrePos = TrimestrePos.Trimestre_courant;
        else if (annee < anneeCourante)
          trimestrePos = TrimestrePos.Annee_civile_anterieur;
        else if (annee == anneeCourante && trimestre < trimestreCourant)
          trimestrePos = TrimestrePos.Trimestre_precedent;
        else if (annee == anneeCourante && trimestre > trimestreCourant)
          trimestrePos = TrimestrePos.Trimestre_suivant;
      }

      filtreTrimestre = "trimestre_compte = " + ((int)trimestrePos).ToString();
      // Runs the search sequence for one pass; withEtab chooses whether the establishment
      // criterion is included.
      Delegate_returnVoidInputBool dF = delegate(bool withEtab)
        {
          Delegate_ReturnVoidFromString filterAdd = delegate(string nom)
        {
          // Appends a criterion with AND, or starts the filter if it is empty.
          if (filtre == "")
            filtre = nom;
          else
            filtre += " AND " + nom;
        };

          Delegate_ReturnVoidFromString filterReset = delegate (string nom)
        {
          // Restarts the filter from the service criterion, adds the establishment criterion in an
          // establishment pass, then adds the given criterion unless it is empty.
          filtre = filtreService;
          if (withEtab)
            filtre += " AND " + filtreEtab;
          if (nom != "")
            filtre += " AND " + nom;
        };

          // The first query uses the establishment alone. If accounts exist for it, the equality
          // stays in every filter below. If none exist, the filters switch to accounts of other
          // establishments or none. If the column is missing, the pass runs without an
          // establishment criterion.
          if (withEtab)
          {
            // uniquement si le champ etablissement existe 
            if (comptes.Columns.Contains("etablissement"))
            {
              filtreEtab = " etablissement = " + etablissement.ToString();
              filterAdd(filtreEtab);
              rows = comptes.Select(filtre);
            }
            // sans champ etablissement : recherche sans lui
            if (rows == null)
              withEtab = false;
            else if (rows.Length == 0)
              filtreEtab = " (etablissement <> " + etablissement.ToString() + " OR etablissement is null) ";
          }
          else
            filtreEtab = " (etablissement <> " + etablissement.ToString() + " OR etablissement is null) ";

          // Example for service 1: the search tries sub-service + status + quarter, then null
          // status, then null quarter, then both null, and finally null sub-service with both
          // null.
          if (service == 1)
          {
            if (trimestrePos != TrimestrePos.Trimestre_nondefini)
            {
              filterReset(filtreSousService);
              filterAdd(filtreStatut);
              filterAdd(filtreTrimestre);
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();

              filterReset(filtreSousService);
              filterAdd(" statut is null");
              filterAdd(filtreTrimestre);
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();

              filterReset(filtreSousService);
              filterAdd(filtreStatut);
              filterAdd(" trimestre_compte is null");
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();

              filterReset(filtreSousService);
              filterAdd(" statut is null");
              filterAdd(" trimestre_compte is null");
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();

              filterReset(" sous_service is null");
              filterAdd(" statut is null");
              filterAdd(" trimestre_compte is null");
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();
            }
            else
            {
              // With an undefined quarter position, the same relaxation runs without any quarter
              // criterion.
              filterReset(filtreSousService);
              filterAdd(filtreStatut);

              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();

              filterReset(filtreSousService);
              filterAdd(" statut is null");
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();

              filterReset(" sous_service is null");
              filterAdd(" statut is null");
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();
            }
          }
          else if (service == 2)
          {
            // A positive fraisID requires that exact fee, otherwise a null fee; each case tries
            // the person's status first, then a null status.
            if (fraisID > 0)
            {
              filterReset(filtreStatut);
              filterAdd(" frais = " + fraisID.ToString());
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();

              filterReset(" statut is null");
              filterAdd(" frais = " + fraisID.ToString());
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();
            }
            else
            {
              filterReset(filtreStatut);
              filterAdd(" frais is null");
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();

              filterReset(" statut is null");
              filterAdd(" frais is null");
              rows = comptes.Select(filtre);
              if (rows.Length != 0)
                throw new FoundException();
            }
          }
          else
          {
            // Other services match on status alone, with a null status as the fallback.
            filterReset(filtreStatut);
            rows = comptes.Select(filtre);
            if (rows.Length != 0)
              throw new FoundException();

            filterReset(" statut is null");
            rows = comptes.Select(filtre);
            if (rows.Length != 0)
              throw new FoundException();
          }
        };

      // recherche d'un compte qui correspond a la réflexion
      // mais en cherchant avec l'établissement en premier lieu
      // d'abord avec parceque c'est la norme sur la version Liberté
      // ensuite sans parceque on peut avoir des fichiers qui n'ont pas encore elôevé le champ etablissement
      // (pour les cle caution-cl-etablissement)
      // ou il a été normalisé à 0 (pour les caution-cl-etablissement-null )
      // la première trouvée est prise
      try
      {
        // The pass without the establishment runs only when the first pass finished without
        // throwing, that is when nothing was found.
        dF(true);
        if (!withEtablissementFirstTime)
          dF(false);
      }
      catch (FoundException)
      {
        withEtablissementFirstTime = true;
        // The account id comes from the first row of the filter that matched.
        return (int)rows[0]["id"];
      }
      catch (Exception)
      {
        // Any other error, such as a missing column in a filter, gives 0.
        return 0;
      }

      return 0;
    }
    /// <summary>
    /// Version simple avec seulement le service et sous_service
    /// </summary>
    public int getCompte(int individu, int service, int sous_service)
    {
      // Zero quarter, year and fee select the current quarter position and, for service 2,
      // accounts without a fee.
      return getCompte(individu, service, sous_service, 0, 0, 0);
    }

    #region FOUNDEXCEPTION
    /// <summary>
    /// Used only to jump out of the nested search delegate once a filter has matched.
    /// </summary>
    private class FoundException : Exception
    {
      public FoundException()
      {

      }
    }
    #endregion
  }
}
