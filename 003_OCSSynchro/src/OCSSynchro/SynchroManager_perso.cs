/*
 * Defines SynchroManager subclasses, most overriding the background worker_DoWork handler to run
 * one synchronization job: sending students, fetching encaissements, reservations and new logins,
 * sending log files, or checking general parameters. Each handler catches exceptions and writes
 * them to QUAMERAConsole instead of letting them leave the worker. SynchroManagerSendEleves stores
 * the time of its last full send in the per-user registry and uses it to do one full send per day,
 * with incremental sends otherwise. The combined _old managers put ids from several fetches into
 * one list, add new-login ids without duplicates, then resend each id when sendIndividuOnConnect
 * is set.
 */
using OCSCommon;
using OCSCommon.XML_Synchro;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using QUAMERA;

namespace OCSSynchro
{
    // la classe qui va envoyer les eleves
    class SynchroManagerSendEleves : SynchroManager
    {
        /// <summary>
        /// The default is two days back, so if the registry value cannot be parsed the first run
        /// takes the full-send branch.
        /// </summary>
        private DateTime lastSendAllElevesWithLogin = DateTime.Now.AddDays(-2);
        public SynchroManagerSendEleves(int periodMs, bool v_ismanual, bool v_displayEtabInfos)
            : base(periodMs, v_ismanual, v_displayEtabInfos)
        {
            try
            {
                // The value is stored as DateTime ticks in text form. A missing key yields "0",
                // giving DateTime(0) in year 1, which also forces a full send. A parse failure
                // leaves the field default in place because the catch is empty.
                long val = long.Parse(QUAMERARegistryFunctions.loadValueFromHKCUApplication("lastSendAllElevesWithLogin", "0"));
                lastSendAllElevesWithLogin = new DateTime(val);
            }
            catch { }

        }


        protected override void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                SendParams sendParams = null;
                // When taskOptions is set, its sendParams are used as they are, and the registry
                // timestamp is neither checked nor updated.
                if (taskOptions != null)
                {
                    // version amelioree de sendNouveauSeulement
                    sendParams = taskOptions.sendParams;
                }
                else
                {
                    // on doit envoyer tous les eleves avec login
                    // ou juste ceux modifies qu'on a gardé en mémoire
                    if ((lastSendAllElevesWithLogin.Date < DateTime.Now.Date) ||
                        (lastSendAllElevesWithLogin.Date > DateTime.Now.Date.AddDays(1)))
                    {

                        // This branch runs when the last full send is dated before today, or more
                        // than one day after today, so a stored future date cannot block full
                        // sends. Example: last full send yesterday at 23:00 and now 08:00 gives
                        // different dates, so a full send runs; later runs today take the
                        // incremental branch.
                        QUAMERAConsole.WriteLine("Envoi de tous les élèves qui ont un login (sauf TEMPO et sans régime)");
                        // idem resendEleves(true)
                        sendParams = SendParams.elevesLoginsAndPorteMonnaies();
                        sendParams.noSendTempoAndSansRegime = true;
                        // The field is set before the registry write, so if the save fails the
                        // rest of this process still treats today's full send as done.
                        lastSendAllElevesWithLogin = DateTime.Now;
                        try
                        {
                            // Saved as Ticks text, the format the constructor parses back.
                            QUAMERARegistryFunctions.saveValueToHKCUApplication("lastSendAllElevesWithLogin", lastSendAllElevesWithLogin.Ticks.ToString());
                        }
                        catch { }

                    }
                    else
                    {
                        /// tous les eleves modifier depuis l'import
                        /// on envoi les eleves différents

                        sendParams = getSendParamsFromEtablissementInfos();
                        // on renvoie seulement les élèves déjà connectés s'ils existent ( pour éviter des problèmes de notation dans le socle par exemple)
                        sendParams.alreadyConnectedOnly = ConfigSynchro.config.sendDejaConnectOnly;
                    }
                }
                // Errors from the send are only logged, and the full-send timestamp has already
                // been advanced by then.
                sendEleves(sendParams);
            }
            catch (Exception exc)
            {
                QUAMERAConsole.WriteLine("Erreur sendEleves : " + exc.Message);
            }

        }
    }

    // la classe qui va envoyer les eleves qui ont changés de login
    class SynchroManagerSendElevesAskLoad : SynchroManager
    {
        /// <summary>
        /// Any exception sets this flag. Later runs of this instance then return at once, and the
        /// shown code never clears it.
        /// </summary>
        private bool databaseError=false;

        public SynchroManagerSendElevesAskLoad(int period_ms)
            : base(period_ms, false)
        { 
        
        }


        protected override void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                if (databaseError)
                    return;
                // on doit envoyer seulement les eleves qui ont changés de login depuis le precedent envoi
                // ou les eleves connus du lanceur mais n'etant pas dans le fichier recu ( eleves encore connectés )
                sendEleves_AskLoad();
            }
            catch (Exception ex)
            {
                databaseError = true;
                QUAMERAConsole.WriteLine("Erreur sendEleves_loginChange : " + ex.Message);
            }
        }
    }

    class SynchroManagerGetDatas : SynchroManager
    {

        public SynchroManagerGetDatas(int periodMs, bool v_ismanual, bool encaisse, bool newlogin)
            : base(periodMs, v_ismanual, true)
        {
            taskOptions = new TaskOptions();
            taskOptions.taskType = TaskOptions.TaskType.getDatas;
            taskOptions.getEncaisse = encaisse;
            taskOptions.getNewLogins = newlogin;
            // SynchroDataLoader.etablissement must be non-null when this manager is built, or the
            // constructor throws.
            taskOptions.getResa = (SynchroDataLoader.etablissement.display_reservation == "1");
 
        }

        /// <summary>
        /// After the base reloads establishment infos, getResa is derived again so a changed
        /// reservation setting applies to the next task. The base result is returned unchanged.
        /// </summary>
        public override bool getEtabInfos()
        {
            bool infosOk = base.getEtabInfos();
            if (taskOptions != null)
            {
                taskOptions.getResa = (SynchroDataLoader.etablissement.display_reservation == "1");
                
            }
            return infosOk;
        }
    }


    class SynchroManagerNewLogin_old : SynchroManager
    {
        public SynchroManagerNewLogin_old(int periodMs, bool v_ismanual)
            : base(periodMs, v_ismanual)
        { }

        protected override void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                    newLogins(ConfigSynchro.config.sendIndividuOnConnect);
            }
            catch (Exception ex)
            {
                QUAMERAConsole.WriteLine("Erreur newLogins : " + ex.Message);
            }
        }
    }

    class SynchroManagerEncaissement_old : SynchroManager
    {
          public SynchroManagerEncaissement_old(int periodMs, bool v_ismanual)
            : base(periodMs, v_ismanual)
        {}

        protected override void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
                {
                    try
                    {
                        // Passes null where the combined managers pass a list that collects ids.
                        getEncaissements(ConfigSynchro.config.sendIndividuOnConnect, null);
                    }
                    catch (Exception ex)
                    {
                        QUAMERAConsole.WriteLine("Erreur getEncaissements : " + ex.Message);
                    }
                }
  }

    class SynchroManagerEncaisseNewLogin_old : SynchroManager
    {
        public SynchroManagerEncaisseNewLogin_old(int periodMs, bool v_ismanual)
            : base(periodMs, v_ismanual)
        { }

        protected override void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // tabId is filled by getEncaissements, and ids from newLogins are added to it later.
            // Students are then resent from this one list.
            List<int> tabId = new List<int>();
            List<int> newLogins_tab = null;

            try
            {
                // Passes false instead of the config flag, since the resend for all gathered ids
                // happens once at the end.
                getEncaissements(false, tabId);
            }
            catch (Exception ex1)
            {
                QUAMERAConsole.WriteLine("Erreur getEncaissements : " + ex1.Message);
            }

            // A separate try block means a failure in getEncaissements does not prevent newLogins
            // from running.
            try
            {
                newLogins_tab = newLogins(false);
            }
            catch (Exception ex2)
            {
                QUAMERAConsole.WriteLine("Erreur newLogins : " + ex2.Message);
            }



            // Merge example: tabId {3, 5} and newLogins_tab {5, 8} give {3, 5, 8}, so each student
            // is sent once. If newLogins failed, newLogins_tab stays null and only tabId is sent.
            if (ConfigSynchro.config.sendIndividuOnConnect)
            {
                if (newLogins_tab != null)
                {
                    foreach (int id in newLogins_tab)
                    {
                        if (!tabId.Contains(id))
                        {
                            // il faut resende ce compte eleve
                            tabId.Add(id);
                        }
                    }
                }
                foreach (int id in tabId)
                    sendEleve_byID(id);
            }

        }
    }

    class SynchroManagerEncaisseResaNewLogin_old : SynchroManager
    {

        public SynchroManagerEncaisseResaNewLogin_old(int periodMs, bool v_ismanual)
            : base(periodMs, v_ismanual)
        { }

        protected override void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Each of the three fetches has its own try block, so a failing one does not skip the
            // others, and the first two share this list.
            List<int> tabId = new List<int>();
            List<int> newLogins_tab = null;

            try
            {
                getEncaissements(false, tabId);
            }
            catch (Exception ex1)
            {
                QUAMERAConsole.WriteLine("Erreur getEncaissements : " + ex1.Message);
            }

            try
            {
                getReservations(false, tabId);
            }
            catch (Exception ex1)
            {
                QUAMERAConsole.WriteLine("Erreur getReservations : " + ex1.Message);
            }

            try
            {
                newLogins_tab = newLogins(false);
            }
            catch (Exception ex2)
            {
                QUAMERAConsole.WriteLine("Erreur newLogins : " + ex2.Message);
            }


            //réenvoi des eleves qui se sont connectés
            if (ConfigSynchro.config.sendIndividuOnConnect)
            {
                if (newLogins_tab != null)
                {
                    foreach (int id in newLogins_tab)
                    {
                        if (!tabId.Contains(id))
                        {
                            // il faut resende ce compte eleve
                            tabId.Add(id);
                        }
                    }
                }
                foreach (int id in tabId)
                    sendEleve_byID(id);
            }

        }
    }

    class SynchroManagerSendLogFile : SynchroManager
    {

        public SynchroManagerSendLogFile(int periodMs, bool v_ismanual)
                : base(periodMs, v_ismanual)
        {
        }

        protected override void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
                {
                    try
                    {
                        // An exception here also skips the process-controleur log, since both
                        // calls share one try block.
                        sendLogFileSynch();

                        if (ConfigSynchro.config.UseProcessControleur)
                            sendProcessControleurLogFileSynch();


                    }
                    catch (Exception ex)
                    {
                        QUAMERAConsole.WriteLine(ex.Message);
                    }
                }
     
    }

    class SynchroManagerCheckGeneralParams : SynchroManager
    {
        public SynchroManagerCheckGeneralParams(int periodMs, bool v_ismanual)
                : base(periodMs, v_ismanual)
        {
        }

        protected override void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Logged at LogToFile level, so this routine check writes to the log file on each
                // run.
                QUAMERAConsole.WriteLine("Vérification changement des paramètres généraux", QUAMERAConsole.LogLevel.LogToFile);
                sendGeneralparams_Ifchange();
            }
            catch (Exception ex)
            {
                QUAMERAConsole.WriteLine("SynchroManagerCheckGeneralParams.worker_DoWork : " + ex.Message);
            }

        }

    }


}
