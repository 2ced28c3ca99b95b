/*
 * Answers access, balance, reservation and passage-recording requests for a reader client by
 * working straight on the database connection. Each check or recording builds a fresh CheckAcces,
 * copies the check flags into it, sets the instant, runs CheckIndiv or CheckBadge, may call
 * CreatePassage, and then copies the outcome into a CheckAccesInfos through SetResultFromAccesObj.
 * The three check flags live in the shared CheckAccesGeneralParams.generalParams, and installation
 * badges toggle them there, so a toggle applies to later checks. A passage counter and the meal
 * list are kept on the instance and are created lazily by getCountPassage. Errors are turned into
 * return codes rather than thrown.
 */
namespace MIVENIX
{
  using System;
  using System.Data;
  using QUAMERA;

  public class CheckAccesModule : DataConnectedOCSAndPhoto, ClientAccesInterface
  {
    /// <summary>
    /// Passage counter. getCountPassage creates it with a null reader list when none exists yet,
    /// and initPassageCompteur replaces it with a new one.
    /// </summary>
    PassageCompteur _passageCompteur;

    /// <summary>
    /// These three flags read and write the shared generalParams object rather than instance state,
    /// so an installation badge that toggles one through SetResultFromAccesObj changes it for every
    /// later check that reads generalParams.
    /// </summary>
    private bool NotCheckDroit
    {
      get { return CheckAccesGeneralParams.generalParams.NotCheckDroit ; }
      set { CheckAccesGeneralParams.generalParams.NotCheckDroit = value; }
    }
    private bool NotCheckAcces
    {
      get { return CheckAccesGeneralParams.generalParams.NotCheckAcces ; }
      set { CheckAccesGeneralParams.generalParams.NotCheckAcces = value; }
    }
    private bool NotCheckResaObligatoire
    {
      get { return CheckAccesGeneralParams.generalParams.NotCheckResaObligatoire ; }
      set { CheckAccesGeneralParams.generalParams.NotCheckResaObligatoire = value; }
    }

    /// <summary>
    /// Meal id/designation list, loaded on the first count request. It stays null if loading fails,
    /// and the load is tried again on the next count.
    /// </summary>
    OCSDataObjectList _repas = null;
    public CheckAccesModule(DataConnectionOCSAndPhoto v_dataConnection)
      : base(v_dataConnection)
    {
      initGeneralParams();
    }
    public CheckAccesModule(DataConnectionOCS v_dataConnection)
      : base(v_dataConnection)
    {
      initGeneralParams();
    }
    /// <summary>
    /// A failure to load the general parameters is only logged, so the constructor still completes
    /// with whatever parameters are already in place.
    /// </summary>
    private void initGeneralParams()
    {
      try
      {
        GeneralParams.loadGeneralParams(getDataConnection());
      }
      catch (Exception errParam)
      {
        QUAMERAConsole.WriteLine("Erreur au chargement de 'GeneralsParams' : " + errParam.Message);
      }
    }
    /// <summary> 
    /// Contrôle d'accès d'un individu ou d'un badge
    /// </summary>
    /// <returns> Get back a AccesInfos </returns>
    public CheckAccesInfos checkAcces(SendCheckAccesInfo input)
    {
      return this.checkAcces(input, DateTime.Now);
    }
    /// <summary>
    /// Never throws: an AccesException gives its code, and its info as the message when that info
    /// is not empty; any other exception gives ERR_INCONNUE with the exception text.
    /// </summary>
    public CheckAccesInfos checkAcces(SendCheckAccesInfo input, DateTime dateTime)
    {
      CheckAccesInfos accesInfos = new CheckAccesInfos(input);
      try
      {
        CheckAcces accesObj = new CheckAcces(getDataConnection());

        // The flags are copied when the call starts, so an installation badge read during this
        // check toggles them only for the following checks.
        accesObj.NotCheckAcces = CheckAccesGeneralParams.generalParams.NotCheckAcces;
        accesObj.NotCheckDroit = CheckAccesGeneralParams.generalParams.NotCheckDroit;
        accesObj.NotCheckResaObligatoire = CheckAccesGeneralParams.generalParams.NotCheckResaObligatoire;

        accesObj.isManualPassage = input.isManuel;

        // The supplied instant is used rather than the clock; the one-argument overload passes
        // DateTime.Now.
        accesObj.SetJourHeure(dateTime);

        // A prestation of 0 means none was chosen, so CheckAcces keeps its own default.
        if (input.prestation != 0)
          accesObj.setPrestation(input.prestation);

        // When a forgotten-badge password is given, it is checked first, and the badge number is
        // then looked up as a partial number (isFullBadgeNum false) in the steps below.
        if (input.badgeOubliPass != "")
        {
          CheckAcces.checkBadgeOubli(input.badge, input.badgeOubliPass, input.userId);
          input.isFullBadgeNum = false;
        }
        // A ticket request only prints a forgotten-badge barcode: no check is run, no passage is
        // saved and no counts are computed.
        if (input.ticketBadge)
        {
          accesInfos = printTicketCodeBarre(accesObj, input);
        }
        else
        {
          // A positive userId takes precedence over the badge number.
          if (input.userId > 0)
            accesObj.CheckIndiv(input.userId, input.readerId);
          else
            accesObj.CheckBadge(input.badge, input.readerId, input.isFullBadgeNum);

          // The passage row is written only when doSavePassage allows it, but the forgotten-badge
          // passage entry below is inserted whenever a password was supplied.
          if (accesObj.doSavePassage())
            accesObj.CreatePassage();

          if (input.badgeOubliPass != "")
            accesObj.insertNewPassageBadgeOubli();

          SetResultFromAccesObj(accesObj, accesInfos);

          // Counts are filled in only for the two meal-passage services; for other services both
          // counts keep their defaults.
          if (accesObj.service == Service.PASSAGE || accesObj.service == Service.PASSAGE_CG)
          {
            CountPassage countPassage;
            if (accesObj.service == Service.PASSAGE)
              countPassage = this.getCountPassage(input.readerId);
            else
            {
              // For PASSAGE_CG the count is taken for the meal day: the reserved day when access
              // is OK, otherwise the day given by ReservationControl, falling back to now if that
              // lookup fails.
              DateTime jour = DateTime.Now;
              if (accesObj.codeRetour == codeAcces.OK)
                jour = accesObj.resaInfos.jourReserved;
              else
              {
                try
                {
                  jour = ReservationControl.getJourRepasResa(this.getDataConnection()).jour;
                }
                catch
                {
                  jour = DateTime.Now;
                }
              }
              countPassage = this.getCountPassage(accesObj.service, input.readerId, jour);
            }
            accesInfos.countPassageOnReader = countPassage.countPassageOnReader;
            accesInfos.countPassageOnService = countPassage.countPassageOnService;
          }
        }
      }
      catch (AccesException e)
      {
        accesInfos.codeRetour = e.Code;
        if (e.info != "")
          accesInfos.message = e.info;
      }
      catch (Exception e)
      {
        accesInfos.message = e.Message;
        accesInfos.codeRetour = codeAcces.ERR_INCONNUE;
      }

      return accesInfos;
    }

    /// <summary>
    /// Identifies the person from userId, or from a badge that must be of type PERSONNEL. A badge
    /// linked to an individual-table id (individuTableBadge &gt; 0) loads by that id with false as
    /// the third argument; other badges load by their own number with true. If the badge is not
    /// found, the ticket is made with the ID of an empty IndivInfo.
    /// </summary>
    public CheckAccesInfos printTicketCodeBarre(CheckAcces accesObj, SendCheckAccesInfo input)
    {
      CheckAccesInfos cai = new CheckAccesInfos(input);
      string individuTableID = "";
      accesObj.individu = new IndivInfo();

      if (input.userId == 0)
      {
        Badge badge = BadgeControl.getBadge(input.badge, input.isFullBadgeNum, this.getDataConnection());
        if (badge != null)
        {
          if (badge.Type != BadgeType.PERSONNEL)
            throw new AccesException(codeAcces.MAUVAIS_BADGE);

          individuTableID = badge.num.ToString();
          if (badge.individuTableBadge > 0)
          {
            individuTableID = badge.individuTableBadge.ToString();
            accesObj.individu.LoadIndivInfos(this.getDataConnection(), individuTableID, false);
          }
          else
            accesObj.individu.LoadIndivInfos(this.getDataConnection(), individuTableID , true);
        }
      }
      else
      {
        accesObj.individu.LoadIndivInfos(this.getDataConnection(), input.userId.ToString(), false);
      }
      cai.codeBarre = BadgeOubliControl.singleton.createBadgeOubliTicket(accesObj.individu.ID);
      SetResultFromAccesObj(accesObj, cai);
      // A successful result is turned into TICKET_BADGEOUBLI, so the caller can tell a printed
      // ticket apart from a plain access.
      if (accesObj.codeRetour == codeAcces.OK)
        cai.codeRetour = codeAcces.TICKET_BADGEOUBLI;
      return cai;
    }

    /// <summary>
    /// Looks the person up by userId when it is non-zero, otherwise by badge, then adds the count
    /// of unprocessed pre-encashments (-1 if that count fails).
    /// </summary>
    public IndivInfoSolde getIndivInfoSolde(SendCheckAccesInfo infos)
    {
      IndivInfoSolde iinfosA;
      CheckAcces accesObj = new CheckAcces(this.getDataConnection());

      if (infos.userId != 0)
        iinfosA = accesObj.getSoldesIndividuID(infos.userId.ToString(), infos.readerId);
      else
        iinfosA = accesObj.getSoldesIndividuBadge(infos.badge, infos.isFullBadgeNum, infos.readerId);

      iinfosA.NPreEncaissement = getNPreEncaissement();

      return iinfosA;
    }

    /// <summary>
    /// Returns the person's identity and, when the person is valid, every reservation from
    /// input.dateTime's day onward. Errors only set codeRetour.
    /// </summary>
    public IndividuResaInfos getIndividuResaInfos(SendCheckAccesInfo input)
    {
      IndividuResaInfos iri = new IndividuResaInfos();
      iri.individuInfos = new IndivInfoBase();
      try
      {
        if (input.badgeOubliPass != "")
        {
          CheckAcces.checkBadgeOubli(input.badge, input.badgeOubliPass, input.userId);
          input.isFullBadgeNum = false;
        }
        IndivInfoSolde iinfosA = getIndivInfoSolde(input);
        iri.individuInfos.clone(iinfosA);
        iri.codeRetour = iinfosA.codeRetour;
        // The general balance is shown only for a found person (ID not 0) without a forfait, and
        // only when the PASSAGE balance for sub-service 2 exists and is prepaid.
        if (ReaderBase.displaySoldeGeneral && iinfosA.ID != 0 && !iinfosA.isForfait)
        {
          SoldeService s = iinfosA.soldeService(Service.PASSAGE, 2);
          if (s != null && s.prepaiement)
            iri.individuInfos.message = "Solde : " + QUAMERAConvert.currencyToString(s.solde) + " €";
        }
        if (iri.codeRetour == codeAcces.OK)
        {
          // Rows that were not refused, or were refused but forced, count as active reservations.
          DataTable resas = this.Select("select * from passage p where p.DATE_REPAS_RESA >= " + QUAMERAFirebird.ToSQLJour(input.dateTime) + " and p.individu=" + iinfosA.ID.ToString() + " and (refus=0 or forced=1)");
          foreach (DataRow resa in resas.Rows)
          {
            ResaInfos resaInfos = new ResaInfos();
            resaInfos.codeRetour = codeAcces.OK;
            // Marked as already saved (enregistrer true), so these rows are not saved again when
            // the list comes back through saveIndividuResa.
            resaInfos.enregistrer = true;
            resaInfos.id_ocs = (int)resa["id"];
            resaInfos.jourOfResa = (DateTime)resa["jour"];
            resaInfos.jourReserved = (DateTime)resa["DATE_REPAS_RESA"];
            resaInfos.individu = iinfosA.ID;
            iri.resas.Add(resaInfos);
          }
        }
      }
      catch (AccesException e)
      {
        iri.codeRetour = e.Code;
      }
      catch (Exception)
      {
        iri.codeRetour = codeAcces.ERR_INCONNUE;
      }
      return iri;
    }


    /// <summary>
    /// Applies each reservation's requested action: rows flagged doDelete are deleted after a
    /// deadline check, and rows not yet saved are stored. Failures are recorded on that
    /// reservation's codeRetour while the loop goes on. Only an unexpected error marks the whole
    /// result ERR_INCONNUE.
    /// </summary>
    public IndividuResaInfos saveIndividuResa(IndividuResaInfos individuResas)
    {
      try
      {
        bool pasDeReservation = false;
        System.Collections.ArrayList askedDeletedResas = new System.Collections.ArrayList();
        foreach (ResaInfos r in individuResas.resas)
        {
          if (r.individu == 0)
            r.individu = individuResas.individuInfos.ID;

          if (r.doDelete)
          {
            ReservationControl rc = new ReservationControl(this.getDataConnection());
            try
            {
              // dateO stands for "no end date": if getFinResa fails, the value stays dateO and the
              // deadline check is skipped.
              DateTime n = QUAMERAFirebird.dateO;
              try
              {
                n = rc.getFinResa(r);
              }
              catch
              {
                // la date de fin n'est pas récupérée et restera égale à dateO
              }
              // Once the end time has passed, deletion is refused with TIMEOUT_RESA, and the
              // reservation stays in the list carrying that code.
              if (n != QUAMERAFirebird.dateO)
                if (n < DateTime.Now)
                  throw new AccesException(codeAcces.TIMEOUT_RESA);

              // The balance needs refreshing only if the deleted row had a non-zero amount; the
              // reservation leaves the list either way.
              if (deleteReservation(r.id_ocs))
                pasDeReservation = true;
              askedDeletedResas.Add(r);
              QUAMERAConsole.WriteLine("Réservation supprimée : " + r.jourReserved.ToString("dddd dd MMMM"), QUAMERAConsole.LogLevel.HIGH);
            }
            catch (AccesException errResa)
            {
              r.codeRetour = errResa.Code;
            }
          }
          else if (!r.enregistrer)
          {
            try
            {
              CheckAcces.saveReservation(r, this.getDataConnection());
              QUAMERAConsole.WriteLine(r.ToString(), QUAMERAConsole.LogLevel.HIGH);
              // A reservation saved with a positive amount changes the balance.
              if (r.montant > 0.0m)
                pasDeReservation = true;
            }
            catch (AccesException errResa)
            {
              r.codeRetour = errResa.Code;
            }
          }
        }
        // Deleted reservations are removed only after the first loop, so the list is not changed
        // while it is being enumerated.
        foreach (ResaInfos r in askedDeletedResas)
          individuResas.resas.Remove(r);

        try
        {
          // The balance message is recalculated only when an amount changed and a balance was
          // being shown (message not empty); any failure here leaves the old message.
          if (pasDeReservation && individuResas.individuInfos.message != string.Empty)
          {
            PorteMonnaiesIndiv pmi = new PorteMonnaiesIndiv(this.getDataConnection());
            pmi.CalculSolde(individuResas.individuInfos.ID);
            individuResas.individuInfos.message = "Solde : " + pmi.PMTicket.getSolde() + " €";
          }
        }
        catch { }
      }
      catch (Exception e)
      {
        QUAMERAConsole.WriteLine(e.Message);
        individuResas.codeRetour = codeAcces.ERR_INCONNUE;
      }
      return individuResas;
    }

    /// <summary>
    /// Deletes only a reservation that has not been consumed (passage is null). Before deleting, it
    /// reports whether that row had a non-null, non-zero amount. An id of 0 or less deletes nothing
    /// and returns false.
    /// </summary>
    public bool deleteReservation(long idpassage)
    {
      bool deletedResaMangerMoins = false;
      if (idpassage > 0)
      {
        deletedResaMangerMoins = this.SelectInt("select count(id) from PASSAGE where  id= " + idpassage.ToString() + " and passage is null  and montant is not null and montant <> 0 ") > 0;

        this.Exec("delete from passage where id= " + idpassage.ToString() + " and passage is null");
      }
      return deletedResaMangerMoins;
    }

    /// <summary>
    /// Cancels the person's earliest reservation dated today or later that is active (not refused,
    /// or forced) and not yet consumed. The left join on p2.reservation is null leaves out
    /// reservations already used by a passage, and the inner join on porte_monnaie leaves out those
    /// without a purse.
    /// </summary>
    public ResaDeletedInfos deleteNextResa(int userID, int readerID)
    {
      ResaDeletedInfos resaDeletedInfos = new ResaDeletedInfos();
      try
      {
        DataTable lastResa = _dataConnection.Select(
          "select p.id, p.DATE_REPAS_RESA, pm.sous_service, i.nom, i.prenom" +
          " from passage p " +
          " join individu i on i.id = p.individu " + 
          " left join passage p2 on p2.reservation = p.id " +
          " join porte_monnaie pm on pm.id = p.porte_monnaie " +
          " where " +
          " p.DATE_REPAS_RESA >= CURRENT_DATE " +
          " and (p.refus = 0 or p.FORCED = 1)" + 
          " and p.INDIVIDU = " + userID.ToString() + 
          " and p2.RESERVATION is null " + 
          " order by p.DATE_REPAS_RESA ");
        if (lastResa.Rows.Count > 0)
        {
          ReservationControl rc = new ReservationControl(this.getDataConnection());
          ResaInfos ri = new ResaInfos();
          ri.individu = userID;
          ri.jourOfResa = DateTime.Now;
          ri.jourReserved = QUAMERADataRow.getDateTime(lastResa.Rows[0], "DATE_REPAS_RESA");
          ri.lecteur = readerID;

          try
          {
            // If the reservation's deadline has passed, nothing is deleted and the AccesException
            // code is returned with result ERR.
            rc.checkFinResaAtteind(ri);
          }
          catch (AccesException e)
          {
            resaDeletedInfos.result = ResaDeletedInfos.Result.ERR;
            resaDeletedInfos.codeRetour = e.Code;
            return resaDeletedInfos;
          }

          _dataConnection.Exec("delete from PASSAGE where id = " + lastResa.Rows[0]["id"].ToString());
          resaDeletedInfos.result = ResaDeletedInfos.Result.OK;
          resaDeletedInfos.date_repas_resa = ri.jourReserved;
          resaDeletedInfos.codeRetour = codeAcces.OK;
          resaDeletedInfos.nomprenom = QUAMERADataRow.getString(lastResa.Rows[0], "nom") + " " + QUAMERADataRow.getString(lastResa.Rows[0], "prenom");
          if (ReaderBase.displaySoldeGeneral)
          {
            try
            {
              CheckAcces accesObj = new CheckAcces(this.getDataConnection());
              IndivInfoSolde iis = accesObj.getSoldesIndividuID(userID.ToString(), readerID);
              int sous_service = 0;
              // The purse's sous_service text maps "2" to 2, "1" to 1 and anything else to 0,
              // which selects the balance line to report. A balance failure is ignored, and the
              // deletion still reports OK.
              if (lastResa.Rows[0]["sous_service"].ToString() == "2")
                sous_service = 2;
              else if (lastResa.Rows[0]["sous_service"].ToString() == "1")
                sous_service = 1;
              SoldeService ss = iis.soldeService(Service.PASSAGE, sous_service);
              if (ss != null)
              {
                resaDeletedInfos.soldeService = ss.solde;
                resaDeletedInfos.displaySolde = ss.prepaiement || ReaderBase.displaySoldePostpaiementGeneral;
              }
            }
            catch { }
          }
        }
        else
          resaDeletedInfos.result = ResaDeletedInfos.Result.NO_RESA;
      }
      catch
      {
        resaDeletedInfos.result = ResaDeletedInfos.Result.ERR;
        resaDeletedInfos.codeRetour = codeAcces.ERR_INCONNUE;
      }

      return resaDeletedInfos;
    }
    /// <summary>
    /// Marks the first reservation that is not being deleted as OK and every later one as
    /// ALREADY_PASSED, without touching the database.
    /// </summary>
    IndividuResaInfos saveIndividuResa_TEST(IndividuResaInfos input)
    {
      int i = 0;
      foreach (ResaInfos ri in input.resas)
      {
        if (ri.doDelete == false)
        {
          if (i == 0)
            ri.codeRetour = codeAcces.OK;
          else
            ri.codeRetour = codeAcces.ALREADY_PASSED;
          i++;
        }
      }
      return input;
    }

    /// <summary>
    /// Returns fixed sample data (one person, two reservations three and four days apart from their
    /// booking day) without reading the database.
    /// </summary>
    public IndividuResaInfos getIndividuResaInfos_TEST(SendCheckAccesInfo input)
    {
      IndividuResaInfos ans = new IndividuResaInfos();
      ans.codeRetour = codeAcces.OK;
      ans.individuInfos = new IndivInfoBase();

      ans.individuInfos.NomPrenom = "Jean Martin";
      ans.individuInfos.ID = 10256;
      ans.individuInfos.IsEleve = true;


      ResaInfos ri = new ResaInfos();
      ri.codeRetour = codeAcces.OK;
      ri.id_ocs = 256;
      ri.jourOfResa = System.DateTime.Now.AddDays(1);
      ri.jourReserved = System.DateTime.Now.AddDays(4);
      ri.individu = 10256;
      ans.resas.Add(ri);


      ri = new ResaInfos();
      ri.codeRetour = codeAcces.OK;
      ri.id_ocs = 257;
      ri.jourOfResa = System.DateTime.Now.AddDays(1);
      ri.jourReserved = System.DateTime.Now.AddDays(5);
      ri.individu = 10256;
      ans.resas.Add(ri);

      return ans;
    }
    /// <summary>
    /// Counts pre-encashments not yet processed (DATE_TRAITEMENT null); -1 signals a query failure,
    /// which keeps it distinct from a real 0.
    /// </summary>
    public int getNPreEncaissement()
    {
      try
      {
        return getDataConnection().SelectInt("select count(*) from PRE_ENCAISSEMENT where DATE_TRAITEMENT is null");
      }
      catch
      {
        return -1;
      }
    }
    public bool savePreEncaissement(Encaissement enc)
    {
      try
      {
        // The id comes from the PRE_ENCAISSEMENT generator and the date from the server timestamp;
        // any failure returns false instead of throwing.
        getDataConnection().Exec("insert into PRE_ENCAISSEMENT (ID,INDIVIDU,DATE_PRE,MONTANT,SERVICE,SOUS_SERVICE) values (GEN_ID(PRE_ENCAISSEMENT,1)," + enc.individu.ToString() + ",current_timestamp," + QUAMERAFirebird.ToSqlDecimal(enc.montant) + "," + ((int)enc.service).ToString() + "," + enc.sous_service.ToString() + ")");
        return true;
      }
      catch
      {
        return false;
      }
    }
    /// <summary>
    /// Only the return code of the full overload is passed back.
    /// </summary>
    public codeAcces savePassageDone(PassageInfos infos, bool waitReponse)
    {
      CheckAccesInfos cai = savePassageDone(infos);
      return cai.codeRetour;
    }

    /// <summary>
    /// Records a passage decided elsewhere: every check is disabled and access is forced, so the
    /// passage is created whenever the person or badge can be resolved.
    /// </summary>
    public CheckAccesInfos savePassageDone(PassageInfos infos)
    {
      CheckAccesInfos accesInfos = new CheckAccesInfos(infos);
      try
      {

        CheckAcces accesObj = new CheckAcces(this.getDataConnection());

        accesObj.NotCheckAcces = true;
        accesObj.NotCheckDroit = true;
        accesObj.NotCheckResaObligatoire = true;
        accesObj.forceAccessAllowed = true;
        accesObj.isManualPassage = infos.isManuel;

        accesObj.SetJourHeure(infos.jourHeure);

        // nombre carries how many passages this record stands for.
        accesObj.nombre = infos.count;

        // Without a user id, a badge longer than 6 characters is looked up as a full number:
        // "1234567" is full, "123456" is partial.
        if (infos.userID > 0)
          accesObj.CheckIndiv(infos.userID, infos.readerID);
        else
          accesObj.CheckBadge(infos.badge, infos.readerID, infos.badge.Length > 6 ? true : false);

        accesObj.CreatePassage();

        SetResultFromAccesObj(accesObj, accesInfos);
        // Unlike checkAcces, only the PASSAGE service gets counts here, always for the current
        // day.
        if (accesObj.service == Service.PASSAGE)
        {
          CountPassage countPassage = this.getCountPassage(accesInfos.inputInfos.readerId);
          accesInfos.countPassageOnReader = countPassage.countPassageOnReader;
          accesInfos.countPassageOnService = countPassage.countPassageOnService;
        }
      }
      catch (AccesException e)
      {
        accesInfos.codeRetour = e.Code;
        if (e.info != "")
          accesInfos.message = e.info;
      }
      catch (Exception e)
      {
        accesInfos.message = e.Message;
        accesInfos.codeRetour = codeAcces.ERR_INCONNUE;
      }

      return accesInfos;
    }

    public byte[] getPhoto(int individuID)
    {
      // Photos come from the separate photo connection, not the main data connection.
      return DataOCSLoader.GetPhoto(getDataConnectionPhoto(), individuID);
    }

    /// <summary>
    /// Builds the person list from TOUCHPANEL_PARAMS options, where a stored 1 means enabled. If
    /// either of the first two reads fails, the remaining options keep their defaults. The tempo
    /// and extra where-clause reads are each optional on their own.
    /// </summary>
    public ListIndividuInfo getListIndividus(bool withHavePhotoInfo, ProgressDelegate progress)
    {
      IndivInfo.GetListIndivParams param = new MIVENIX.IndivInfo.GetListIndivParams();

      try
      {
        param.commensaux = (getDataConnection().SelectInt("select LIST_INDIVIDU_ADD_COMMENSAUX from TOUCHPANEL_PARAMS") == 1 ? true : false);
        param.individuWithoutBadge = (getDataConnection().SelectInt("select LIST_INDIVIDU_ADD_NO_BADGE from TOUCHPANEL_PARAMS") == 1 ? true : false);
        try
        {
          param.tempo = (getDataConnection().SelectInt("select LIST_INDIVIDU_ADD_TEMPO from TOUCHPANEL_PARAMS") == 1 ? true : false);
        }
        catch { }
        try
        {
          param.otherWhereClause = getDataConnection().SelectValue("select LIST_INDIVIDU_WHERE from TOUCHPANEL_PARAMS").ToString();
        }
        catch { }
      }
      catch { }

      IndivInfo[] indivInfos = IndivInfo.LoadListIndiv(getDataConnection(), param);

      ListIndividuInfo ledi = new ListIndividuInfo();
      foreach (IndivInfo indiv in indivInfos)
      {
        if (indiv.ID == 22726 || indiv.ID == 24932)
          System.Threading.Thread.Sleep(1);

        ledi.add(indiv);
        // The photo date is looked up per person only on request; a failed lookup leaves that
        // person without it.
        if (withHavePhotoInfo)
        {
          try
          {
            indiv.photoDate = DataOCSLoader.havePhoto(getDataConnectionPhoto(), indiv.ID);
          }
          catch { }
        }
      }
      return ledi;
    }

    /// <summary>
    /// Records a forced refusal for the person at the current instant and returns the same result
    /// shape as checkAcces.
    /// </summary>
    public CheckAccesInfos forcerRefus(int indivID, int v_readerID)
    {
      CheckAccesInfos accesInfos = new CheckAccesInfos();
      try
      {
        CheckAcces accesObj = new CheckAcces(this.getDataConnection());

        accesObj.SetJourHeure(DateTime.Now);

        accesObj.forcerRefus(indivID, v_readerID);
        accesObj.CreatePassage();

        SetResultFromAccesObj(accesObj, accesInfos);
      }
      catch (AccesException e)
      {
        accesInfos.codeRetour = e.Code;
        if (e.info != "")
          accesInfos.message = e.info;
      }
      catch (Exception e)
      {
        accesInfos.message = e.Message;
        accesInfos.codeRetour = codeAcces.ERR_INCONNUE;
      }

      return accesInfos;
    }
    /// <summary>
    /// Returns null here; subclasses may override it.
    /// </summary>
    public virtual object getConfig(object v_currentconfig)
    {
      return null;
    }
    /// <summary>
    /// Counts PASSAGE for the current day on the given reader.
    /// </summary>
    public CountPassage getCountPassage(int v_readerID)
    {
      return getCountPassage(Service.PASSAGE, v_readerID, DateTime.Now);
    }

    /// <summary>
    /// Each call replaces the current counter, so the reader list given here governs all counts
    /// that follow.
    /// </summary>
    public void initPassageCompteur(System.Collections.Generic.List<int> v_lecteursIDInCount)
    {
      _passageCompteur = new PassageCompteur(getDataConnection(), Service.PASSAGE, v_lecteursIDInCount);
    }
    public CountPassage getCountPassage(Service service, int v_readerID, DateTime jour)
    {
      CountPassage countPassage = new CountPassage();
      try
      {
        // Lazy set-up: with no counter yet, one is created with a null reader list.
        if (_passageCompteur == null)
          initPassageCompteur(null);
        if (_repas == null)
        {
          try
          {
            _repas = new OCSDataObjectList(_dataConnection.Select("select id, designation from repas"));
          }
          catch (Exception errrepas)
          {
            QUAMERAConsole.WriteLine("Erreur chargement liste repas " + errrepas.Message);
          }
        }
        PassageCompteurOnreaderList passageCompteurOnreaderList;
        // One counter query gives both the count for this reader and the count for the whole
        // service.
        passageCompteurOnreaderList = _passageCompteur.getCountPassage(service, jour);
        countPassage.countPassageOnReader = passageCompteurOnreaderList.getCount(v_readerID);
        countPassage.countPassageOnService = passageCompteurOnreaderList.getCount();
        if (_repas != null)
          countPassage.repasDes = _repas.getDesignation(this._passageCompteur.currentRepas);
      }
      catch (Exception e)
      {
        // -1 for both counts signals a failure, which keeps it distinct from a real zero.
        countPassage.countPassageOnReader = -1;
        countPassage.countPassageOnService = -1;
        QUAMERAConsole.WriteLine("Erreur sur le calcul du nombre de passage : " + e.Message);
      }
      return countPassage;
    }

    public bool loadMAJ()
    {
      throw new Exception("Nom imlémenté");
    }

    public void sendFileToServeur(string path)
    {
      throw new Exception("Nom imlémenté");
    }

    public void loadFichiersBadgesFromServeur()
    {
      throw new Exception("Nom imlémenté");
    }

    public string loadFichierIndividuFromServeur()
    {
      throw new Exception("Nom imlémenté");
    }

#region private functions

    /// <summary>
    /// Copies a finished CheckAcces into the reply. Person-related fields are copied only when an
    /// individual was resolved. The message is the error text when there is one, otherwise the
    /// reader name for a successful ACCES check.
    /// </summary>
    private void SetResultFromAccesObj(CheckAcces aa, CheckAccesInfos ra)
    {
      ra.dateheureServeur = DateTime.Now;
      ra.codeRetour = aa.codeRetour;
      ra.service = aa.service;
      ra.messageLog = aa.ErrorMsg;
      ra.forceAccessAllowed = aa.forceAccessAllowed;
      if (aa.individu != null)
      {
        if (aa.individu != null)
          ra.individu = aa.individu;


        ra.soldeService = aa.SoldeService;
        ra.displaySolde = aa.displaySolde;
        ra.creditRepas = aa.CreditRepas;
        ra.alarmCreditRepas = aa.alarmCreditRepas;
        ra.montantRepas = aa.montantRepas;
        ra.montantPassage = aa.montantPassage;
        ra.finDroits = aa.FinDroits;
        if (aa.ErrorMsg != "")
          ra.message = aa.ErrorMsg;
        else if (aa.service == Service.ACCES && aa.codeRetour == codeAcces.OK && aa.reader != null)
          ra.message = aa.reader.name;

        if (aa.service == Service.PASSAGE_CG && aa.resaInfos != null)
          ra.dateRepasResa = aa.resaInfos.jourReserved;
        ra.boissonAdd = aa.boissonAdd;
      }

      // The prestation designation is copied whenever a prestation is set, even when no person was
      // resolved.
      if (aa.getPrestation() != null)
        ra.prestationDes = aa.getPrestation().designation;

      if (aa.badge != null)
      {
        ra.badge = aa.badge;
        // An installation badge flips one of the shared check flags and reports the new state in
        // the message, overwriting any earlier message. Every caller of this method applies the
        // toggle, and it lasts for all later checks.
        if (aa.badge.Type == BadgeType.INSTALLATION)
        {
          switch (aa.badge.Fonction)
          {
            case BadgeFonction.CONTROLE_ACCES:
              NotCheckAcces = !NotCheckAcces;
              if (NotCheckAcces)
                ra.message = "Contrôle accès désactivé";
              else
                ra.message = "Contrôle accès activé";
              break;
            case BadgeFonction.CONTROLE_DROIT:
              NotCheckDroit = !NotCheckDroit;
              if (NotCheckDroit)
                ra.message = "Contrôle débit désactivé";
              else
                ra.message = "Contrôle débit activé";
              break;
            case BadgeFonction.CONTROLE_RESA_OBLI:
              NotCheckResaObligatoire = !NotCheckResaObligatoire;
              if (this.NotCheckResaObligatoire)
                ra.message = "Contrôle résa désactivé";
              else
                ra.message = "Contrôle résa activé";
              break;
            default:
              break;
          }
        }
      }
    }
#endregion

#region ClientAccesInterface Membres
    private void connect()
    {
    }

    public void disconnect()
    {
      //aucune action
    }

    public void quit()
    {
      //aucune action
    }

    public void sendMessageToServeur(string msg)
    {
    }

    /// <summary>
    /// The module works straight on the database, so it reports a connection without probing
    /// anything.
    /// </summary>
    public bool testConnexion()
    {
      return true;
    }

    public bool loadFiles()
    {
      throw new Exception("Nom imlémenté");
    }


    #endregion
  }
}
