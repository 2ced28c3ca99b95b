/*
 * Keeps an establishment's local data in step with a remote web server over HTTP. The constructor
 * loads the establishment, checks its web ID with the server or obtains a new one, and can then
 * read the server's settings and post the local parameters. Most requests carry that ID and the
 * PASS value, either in a GET query built by buildCommandGetURI or in a POST form built by
 * getPOST. Pull methods (getEncaissements, getReservations, newLogins) download JSON or comma
 * lists, write records locally through dataLoader, and collect the IDs of the individuals they
 * touched, so GetDatas can push those individuals back in batches. For periodic runs, a one-shot
 * Timer calls doTask_asynch, which starts a BackgroundWorker that dispatches on taskOptions; when
 * the work completes, the timer is armed again unless the manager is stopped or manual.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using QUAMERA;
using MIVENIX;
using System.Web.Script.Serialization;


namespace OCSSynchro
{
    /// <summary>
    /// Holds one web session context: the data loader, the pending task options, the worker and the
    /// timer. The establishment it works on is the static SynchroDataLoader.etablissement, so every
    /// instance shares the same establishment and its web ID.
    /// </summary>
    class SynchroManager
    {
        /// <summary>
        /// Created in the main constructor and used for every local read and write. sendEleves
        /// fills its eleves list through loadEleves and then reads it, so the two calls must stay
        /// in that order.
        /// </summary>
        protected SynchroDataLoader dataLoader;

        /// <summary>
        /// Sent as the "pass" value in every GET built from a commandget and in every POST built by
        /// getPOST. The maintenance, error, upload and download requests do not include it.
        /// </summary>
        private const string PASS = "PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Read from the configuration on each access, so a changed URL applies to the next
        /// request. uploadFile and the download methods build other addresses from it by replacing
        /// "synchro.php".
        /// </summary>
        private string baseURI { get { return ConfigSynchro.config.urlWEBOCS; } }

        /// <summary>
        /// Read again on every access from the shared establishment, so after setNewEtabID the next
        /// URI or POST form already carries the new ID.
        /// </summary>
        private int etabID { get { return SynchroDataLoader.etablissement.getIdWEB(); } }
        /// <summary>
        /// When true and the establishment already has a web ID, the constructor pulls the server
        /// settings and then posts the local parameters.
        /// </summary>
        protected bool _getEtabInfos = false;


        // ProcessControleur uniquement
        public bool launchOnStart = false;

        #region classes ensembles pour différents types de requètes
        /// <summary>
        /// Each member's ToString text becomes the "get" query value in buildCommandGetURI, so
        /// renaming a member changes the request the server receives.
        /// </summary>
        public enum commandget
        {
            getNewEtabID,
            getEncaissements,
            getReservations,
            etabIDExists,
            newLogin,
            sendEleve,
            etabInfos,
            debug,
            debug_cancel,
            test,
            oublipass
        }

        /// <summary>
        /// Each member's ToString text becomes the "send" form field in getPOST, so the names must
        /// match what the server expects.
        /// </summary>
        public enum commandsend
        {
            eleves,
            porteMonnaies,
            etab,
            conges,
            resasjours,
            encaissementWEBEtat,
            PelmenoParams
        }
        #endregion


        /// <summary>
        /// Manual manager that skips the settings exchange; this is the form the static error
        /// reporter uses.
        /// </summary>
        public SynchroManager(bool v_ismanual)
            : this(v_ismanual, false)
        {

        }

        /// <summary>
        /// Stores the period after the chained constructor has finished its network calls. A
        /// non-zero period is what lets start and the error path arm the timer.
        /// </summary>
        public SynchroManager(int periodMs, bool v_ismanual, bool v_getEtabInfos)
            : this(v_ismanual, v_getEtabInfos)
        {
            _periodMs = periodMs;
        }

        /// <summary>
        /// True means the worker completion logs at normal level and never arms the timer again.
        /// </summary>
        protected bool _isManual = true;
        /// <summary>
        /// Order matters: the establishment has to be loaded before getIdWEB is read, and the ID
        /// has to be valid before getEtabInfos and sendPelmenoParams build their requests. Each
        /// step can make a network call, so building a manager can block.
        /// </summary>
        public SynchroManager(bool v_ismanual, bool v_getEtabInfos)
        {

            _isManual = v_ismanual;
            _getEtabInfos = v_getEtabInfos;

            // The loader fills the static establishment, which etabID and the log file names read
            // later.
            dataLoader = new SynchroDataLoader(new DataConnectionOCS());
            dataLoader.loadEtablissement();
            // etabIDExists rethrows network and parse errors. The empty catch then keeps the
            // current ID, so an unreachable server does not lead to a new ID being requested.
            try
            {
                // A local ID that the server does not recognise is reset to 0, so that a new ID is
                // requested just below.
                if (SynchroDataLoader.etablissement.getIdWEB() > 0 && !etabIDExists())
                {
                    QUAMERAConsole.WriteLine("l'ID WEB de l'établissement (" + SynchroDataLoader.etablissement.idWEB + ") n'existe pas dans la base WEB. Il va être renouvellé", QUAMERAConsole.LogLevel.log_normal);
                    SynchroDataLoader.etablissement.setIdWeb(0);
                }
            }
            catch
            { }
            // getNewEtabID returns 0 on any failure, and that 0 is still passed to setNewEtabID
            // and logged.
            if (SynchroDataLoader.etablissement.getIdWEB() == 0)
            {
                int newEtabID = getNewEtabID();
                dataLoader.setNewEtabID(newEtabID);
                QUAMERAConsole.WriteLine("Nouveau ID WEB renseigné pour l'établissement : " + SynchroDataLoader.etablissement.idWEB, QUAMERAConsole.LogLevel.log_normal);
            }
            else
            {
                // Only runs for an establishment that already had an ID. A newly assigned ID skips
                // the settings exchange in this constructor.
                if (_getEtabInfos)
                {
                    // The server's settings are read before the local parameters are sent, and
                    // sendPelmenoParams is called with false so it does not read them a second
                    // time.
                    getEtabInfos();
                    sendPelmenoParams(false);
                }
            }
        }

        /// <summary>
        /// Same as the two-argument form plus a timer period; the settings exchange is skipped.
        /// </summary>
        public SynchroManager(int periodMs, bool v_ismanual)
            : this(v_ismanual)
        {
            _periodMs = periodMs;
        }

        /// <summary>
        /// Reads the shared establishment directly, so it gives the same value as the private
        /// etabID property.
        /// </summary>
        public int getIDEtab()
        {
            return SynchroDataLoader.etablissement.getIdWEB();
        }


        /// <summary>
        /// Forces web ID 1 through the loader and logs it. Later requests from any manager then use
        /// that ID.
        /// </summary>
        public void setEtabIDTo1()
        {
            dataLoader.setNewEtabID(1);
            QUAMERAConsole.WriteLine("ETAB ID est mis à 1 (pour test !!)");
        }

        /// <summary>
        /// Example: get = etabInfos and web ID 42 give baseURI + "?pass=" + PASS +
        /// "&amp;get=etabInfos&amp;etabID=42", with "&amp;debug" appended when activer_debug is 1.
        /// The values are concatenated without URL encoding.
        /// </summary>
        private string buildCommandGetURI( commandget cde)
        {
            string uri;
            uri = baseURI + "?pass=" + PASS + "&get=" + cde.ToString() + "&etabID=" + etabID.ToString();
            if (ConfigSynchro.config.activer_debug == 1)
            {
                uri += "&debug";
            }
            // The full URI, pass value included, goes to the debug log level only.
            QUAMERAConsole.WriteLine(uri,  QUAMERAConsole.LogLevel.log_debug);
            return uri;
        }


        /// <summary>
        /// Raw query form with no pass, command or establishment ID added; maintenanceMode is the
        /// only caller shown.
        /// </summary>
        private string buildCommandGetURI(string getparams)
        {
            string uri;
            uri = baseURI + "?" + getparams;
            QUAMERAConsole.WriteLine(uri, QUAMERAConsole.LogLevel.log_debug);
            return uri;
        }

        /// <summary>
        /// The server reads the command from "send" and the payload from "json"; the optional flags
        /// below are added only when the configuration enables them.
        /// </summary>
        NameValueCollection getPOST(commandsend cde, string jsonToSend)
        {
            // Construct an HTTP POST that contains parameter name and the serialized object            

            NameValueCollection outgoingQueryString = new NameValueCollection();
            outgoingQueryString.Add("pass", PASS);  // pour sécuriser l'accès au code distant
            outgoingQueryString.Add("etabID", etabID.ToString());
            outgoingQueryString.Add("send", cde.ToString());
            outgoingQueryString.Add("json", jsonToSend);


            if (ConfigSynchro.config.activer_debug == 1)
            {
                outgoingQueryString.Add("debug", "1");
            }

            if (ConfigSynchro.config.activer_maintenance == 1)
            {
                outgoingQueryString.Add("maintenance", "1");
            }

            // XDebug starts once, on the next pupil send only. The flag is cleared before the
            // field is added, so later batches of the same send do not start it again.
            if (ConfigSynchro.config.startXDebug && (cde == commandsend.eleves))
            {
                ConfigSynchro.config.startXDebug = false; // debug une seule fois !
                outgoingQueryString.Add("XDEBUG_SESSION_START", "netbeans-xdebug");
            }



            return outgoingQueryString;

        }

       

        /// <summary>
        /// Every error path in this class ends here, so all of them log at QUAMERAConsole's default
        /// level.
        /// </summary>
        private void logError(string msg)
        {
            QUAMERAConsole.WriteLine(msg);
        }

        /// <summary>
        /// A substring test: any reply that contains "OK" anywhere counts as success.
        /// sendEnregistrementEncaissement compares for an exact "OK" instead.
        /// </summary>
        private bool reponseServeurOK(string reponse)
        {
            return reponse.Contains("OK");
        }

        /// <summary>
        /// Builds send options from the establishment's settings; callers then overwrite
        /// whereClause and the flags they need.
        /// </summary>
        public SendParams getSendParamsFromEtablissementInfos( )
        {
            return SynchroDataLoader.getSendParamsFromEtablissementInfos();
        }

        /// <summary>
        /// The server replies with the new ID as plain text. A network error or a non-numeric reply
        /// is logged and 0 is returned, which the constructor then stores.
        /// </summary>
        public int getNewEtabID()
        {
            int etabID = 0;

            {
                try
                {
                    WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                    string reponse = webclient.DownloadString(buildCommandGetURI(commandget.getNewEtabID));
                    etabID = int.Parse(reponse);
                }
                catch (WebException web)
                {
                    logWebException(web);
                }
                catch (Exception ex)
                {
                    logError(ex.Message);
                }
            }
            return etabID;
        }

        /// <summary>
        /// Unlike the other requests here, errors are logged and rethrown so that the constructor
        /// can keep the current ID. Only a reply parsed as exactly 1 counts as existing; 0 or any
        /// other number gives false.
        /// </summary>
        public bool etabIDExists()
        {
            int res = 0;

            {
                try
                {
                    WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                    string reponse = webclient.DownloadString(buildCommandGetURI(commandget.etabIDExists));
                    res = int.Parse(reponse);
                    
                }
                catch (WebException web)
                {
                    logWebException(web);
                    throw;
                }

                catch (Exception ex)
                {
                    logError(ex.Message);
                    throw;
                }
            }

            return res == 1;
        }

        /// <summary>
        /// Downloads a JSON array of reservations. State "1" is saved locally, states "4" and "5"
        /// delete the local reservation whose id is in id_ocs, and other states change nothing
        /// locally. The pupil ID of every record, whatever its state, is added once to individusID
        /// for a later batched send.
        /// </summary>
        internal void getReservations(bool sendEleve, List<int> individusID)
        {
            QUAMERAConsole.WriteLine("Récupération des réservations",QUAMERAConsole.LogLevel.log_debug);
            
            try
            {

                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                string reponse = webclient.DownloadString(buildCommandGetURI(commandget.getReservations));

                List<ReservationSynchro> loadedReservationsWEB = null;
                var serializer = new JavaScriptSerializer();
                // A deserialization failure logs the raw reply and leaves the list null, so no
                // record is handled and individusID stays unchanged.
                try
                {
                    loadedReservationsWEB = serializer.Deserialize<List<ReservationSynchro>>(reponse);
                }
                catch (Exception ex)
                {
                    logError("C# Erreur JSON : " + ex.Message);
                    logError("C# Reponse Json : " + reponse);
                }

                if (loadedReservationsWEB != null)
                {
                    foreach (ReservationSynchro resaWEB in loadedReservationsWEB)
                    {
                        // The try covers each record on its own, so one failed save or delete is
                        // logged and the loop moves on to the next record.
                        try
                        {
                            if (resaWEB.etat == "1")
                            {
                                dataLoader.saveReservationWEB(resaWEB);
                            }
                            else if (resaWEB.etat == "4" || resaWEB.etat =="5")
                            {
                                dataLoader.deleteReservation(long.Parse( resaWEB.id_ocs)); // demande d'annulation depuis le serveur web
                            }
                            // Called inside the try, after the save or delete, so it is skipped
                            // for a record whose save or delete throws.
                            ProcessReponseSynchro.signalReponseOKIfNecessary();


                        }
                        catch (Exception exi)
                        {
                            logError(exi.Message);
                        }
                        // With sendEleve true, the pupil is pushed once per record, so two
                        // reservations for the same pupil send that pupil twice.
                        if (sendEleve)
                        {
                            sendEleve_byID(int.Parse(resaWEB.eleve_id));
                        }
                        // When the caller passes null, a new list is created here; the IDs go into
                        // that local list and the caller does not see them.
                        if (individusID == null)
                        {
                            individusID = new List<int>();
                        }
                        if (!individusID.Contains(int.Parse(resaWEB.eleve_id)))
                            individusID.Add(int.Parse(resaWEB.eleve_id));
                    }
                }
            }
            catch (Exception ex)
            {
                logError(ex.Message);
            }
 
        }

        /// <summary>
        /// Same flow as getReservations for payments. Each record is saved, its state is set to
        /// recorded or to error, and that state is always posted back to the server. The pupil ID
        /// is collected once in individusID.
        /// </summary>
        internal void getEncaissements(bool sendSolde, List<int> individusID)
        {
            QUAMERAConsole.WriteLine("Récupération des encaissements", QUAMERAConsole.LogLevel.log_debug);
			
			try
		    {
				WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
				string reponse = webclient.DownloadString(buildCommandGetURI(commandget.getEncaissements));

				List<EncaissementSynchro> loadedEncaissementWEB = null;
				var serializer = new JavaScriptSerializer();
					try
					{
						 loadedEncaissementWEB = serializer.Deserialize<List<EncaissementSynchro>>(reponse);
					}
					catch (Exception ex)
					{
						logError("C# Erreur JSON : " + ex.Message);
                        logError("C# Reponse Json : " + reponse);
                    
					}

                if (loadedEncaissementWEB != null)
                {
                    foreach (EncaissementSynchro encaissementWEB in loadedEncaissementWEB)
                    {
                        try
                        {
                            // The state is set to recorded only after saveEncaissement returns, so
                            // a throwing save always leads to the error state instead.
                            dataLoader.saveEncaissement(encaissementWEB);
                            encaissementWEB.setEtat(Encaissement.Etat.enregistrer_ocs);
                            
                        }
                        catch (Exception ex)
                        {
                            encaissementWEB.setEtat(Encaissement.Etat.erreur_ocs);
                            
                            // sendErrorToHttpServeur swallows its own exceptions, so reporting the
                            // failure cannot stop the loop.
                            sendErrorToHttpServeur(ex.Message); // le serveur http va prévenir le support technique
                        }
                        // Runs for both outcomes, so the server learns either enregistrer_ocs or
                        // erreur_ocs for every record it sent.
                        sendEnregistrementEncaissement(encaissementWEB);

                        if (sendSolde)
                        {
                            sendEleve_byID(int.Parse(encaissementWEB.eleve_id));
                        }
                        if (individusID == null)
                        {
                            individusID = new List<int>();
                        }
                        if (!individusID.Contains(int.Parse(encaissementWEB.eleve_id)))
                            individusID.Add(int.Parse(encaissementWEB.eleve_id));

                    }
                }
 
			}
			catch (Exception ex)
		    {
			    logError(ex.Message);
		    }

	      }

        /// <summary>
        /// Posts one payment, with the state just set, under the encaissementWEBEtat command. Any
        /// reply other than exactly "OK" is logged at normal level; failures are logged and not
        /// rethrown.
        /// </summary>
        private void sendEnregistrementEncaissement(EncaissementSynchro eWEB)
        {
            // envoie au serveur WEB le retour informant que l'encaissement a bien été enregistré 

            string reponse = "";
            try
            {
                QUAMERAConsole.WriteLine("Envoi encaissement enregistred", QUAMERAConsole.LogLevel.log_detail);
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();

                
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string json = serializer.Serialize(eWEB);

                NameValueCollection outgoingQueryString = getPOST(commandsend.encaissementWEBEtat, json);


                byte[] responsebytes = webclient.UploadValues(baseURI, "POST", outgoingQueryString);
                reponse = Encoding.ASCII.GetString(responsebytes);


                if (reponse != "OK")
                {
                    QUAMERAConsole.WriteLine("Reponse serveur : " + reponse);
                }
                else
                {
                    QUAMERAConsole.WriteLine("Reponse serveur : " + reponse, QUAMERAConsole.LogLevel.log_debug);
                }

            }
            catch (Exception ex)
            {
                logError("sendEnregistrementEncaissement : " + ex.Message);
            }


        }

        /// <summary>
        /// Pulls the establishment settings as one JSON object and copies ten display and feature
        /// flags onto the shared establishment, then saves them locally. Returns true only when the
        /// reply deserialized to a non-null object; network and JSON errors return false. Virtual,
        /// so a derived manager can change how the settings are pulled.
        /// </summary>
        public virtual bool getEtabInfos()
        {
            bool retour = false;
            
            QUAMERAConsole.WriteLine("Récupération des infos établissements", QUAMERAConsole.LogLevel.log_detail);

            {
                try
                {
                    WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                    string reponse = webclient.DownloadString(buildCommandGetURI(commandget.etabInfos));

                    EtablissementSynchro loadedEtablissementWeb = null;
                    var serializer = new JavaScriptSerializer();

                    try
                    {
                        loadedEtablissementWeb = serializer.Deserialize<EtablissementSynchro>(reponse);
                        
                        if (loadedEtablissementWeb == null)
                        {
                            logError("Paramètres de l''établissement non récupérés");
                        }
                        else
                        {
                            // Set before the fields are copied; a later exception in this block
                            // still leaves the flag true.
                            SynchroDataLoader.etablissement.loadedFromWEB = true;
                            
                            SynchroDataLoader.etablissement.display_absence = loadedEtablissementWeb.display_absence;
                            SynchroDataLoader.etablissement.display_reservation = loadedEtablissementWeb.display_reservation;
                            SynchroDataLoader.etablissement.display_bourse = loadedEtablissementWeb.display_bourse;
                            SynchroDataLoader.etablissement.display_encaissement = loadedEtablissementWeb.display_encaissement;
                            SynchroDataLoader.etablissement.produit_actif = loadedEtablissementWeb.produit_actif;
                            SynchroDataLoader.etablissement.display_passage = loadedEtablissementWeb.display_passage;
                            SynchroDataLoader.etablissement.contact_mail = loadedEtablissementWeb.contact_mail;
                            SynchroDataLoader.etablissement.resaForNextRepas = loadedEtablissementWeb.resaForNextRepas;
                            SynchroDataLoader.etablissement.cafeteria_actif = loadedEtablissementWeb.cafeteria_actif;
                            SynchroDataLoader.etablissement.ventil_resto_active = loadedEtablissementWeb.ventil_resto_active;

                            QUAMERAConsole.WriteLine("Paramètres établissement : " + SynchroDataLoader.etablissement.ToString());
                            retour = true;
                            // Runs after retour is set, so an exception while saving is logged as
                            // a JSON error but the method still returns true.
                            dataLoader.saveEtablissementInfos();

                        }
                    }
                    catch (Exception ex)
                    {
                        logError("C# Erreur JSON : " + ex.Message);
                        logError("C# Reponse Json : " + reponse);
                    }

                }
                catch (Exception ex)
                {
                    logError(ex.Message);
                }
            }
            return retour;
        }

        /// <summary>
        /// Posts all local holidays as one JSON array. An empty or null list returns true without a
        /// request, so sendGeneralparams_Ifchange handles it as sent. Any exception returns false.
        /// </summary>
        public bool sendConges()
        {
            string reponse = "";
            try
            {
                QUAMERAConsole.WriteLine("Envoi des congés au serveur WEB");

                
                List<CongeSynchro> conges = dataLoader.loadConges();
                if ( conges == null || conges.Count == 0)
                {
                    return true; // rien à envoyer ...
                }
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                var serializer = new JavaScriptSerializer();
                string json = serializer.Serialize(conges);

                NameValueCollection outgoingQueryString = getPOST(commandsend.conges, json);


                byte[] responsebytes = webclient.UploadValues(baseURI, "POST", outgoingQueryString);
                reponse = Encoding.ASCII.GetString(responsebytes);


                // The reply is tested twice with the same substring check: once to pick the log
                // level and once for the return value.
                if (!reponseServeurOK(reponse))
                {
                    QUAMERAConsole.WriteLine("Reponse serveur : " + reponse);
                }
                else
                {
                    QUAMERAConsole.WriteLine("Reponse serveur : " + reponse, QUAMERAConsole.LogLevel.log_debug);
                }
                return reponseServeurOK(reponse);

            }
            catch (Exception ex)
            {
                logError("C# Erreur JSON : " + ex.Message);
                logError("C# Reponse Json : " + reponse);
                return false;
            }
        }

        /// <summary>
        /// Loads the local parameters into the shared PelmenoParams instance, posts them, and may
        /// then read back the settings the server derived from them.
        /// </summary>
        public bool sendPelmenoParams(bool v_getEtabInfos)
        {
            // The reply text stays empty when the failure happens before the POST, so the catch
            // logs an empty reply.
            string reponse = "";
            try
            {
                QUAMERAConsole.WriteLine("Envoi des PelmenoParams au serveur WEB", QUAMERAConsole.LogLevel.log_info);
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();


                var serializer = new JavaScriptSerializer();
                // The shared PelmenoParams instance is filled before it is wrapped, so other code
                // reading PelmenoParams.instance sees the values that were sent.
                dataLoader.loadPelmenoParams(PelmenoParams.instance);
                PelmenoParamsSynchro param = new PelmenoParamsSynchro( PelmenoParams.instance);

                string json = serializer.Serialize(param);

                NameValueCollection outgoingQueryString = getPOST(commandsend.PelmenoParams, json);


                byte[] responsebytes = webclient.UploadValues(baseURI, "POST", outgoingQueryString);
                reponse = Encoding.ASCII.GetString(responsebytes);


                if (!reponseServeurOK(reponse))
                {
                    QUAMERAConsole.WriteLine("Reponse serveur : " + reponse);
                }
                else
                {
                    QUAMERAConsole.WriteLine("Reponse serveur : " + reponse, QUAMERAConsole.LogLevel.log_debug);
                }
                // The settings are read back even when the reply was not OK; the return value
                // reflects only the POST reply.
                if (v_getEtabInfos)
                    getEtabInfos(); // le serveur distant aura peut être initialisé les paramètres de reservation, d'affichage

                return reponseServeurOK(reponse);

            }
            catch (Exception ex)
            {
                logError("C# Erreur JSON : " + ex.Message);
                logError("C# Reponse Json : " + reponse);
                return false;
            }
        }
        
       // copie le fichier journal original dans synchro.log
       private string copyProcessControleurLog()
       {
           // Returns the path of the copy, or an empty string when the source log does not exist
           // or the copy fails; the caller tests for the empty string. The copy goes in the
           // application folder under a per-establishment name such as ProcessControleur.42.log
           // and overwrites an older copy.
           string res = string.Empty;
           string file2Copy = QUAMERAFileNameFunctions.AddToApplicationPath("ProcessControleur.log");
           if (File.Exists(file2Copy))
           {
               res = QUAMERAFileNameFunctions.AddToApplicationPath(getFileNameLogToSend(true));
               try
               {
                   File.Copy(file2Copy, res, true);
               }
               catch
               {
                   res = string.Empty;
               }
           }
           return res;
       }


        /// <summary>
        /// Uploads the per-establishment copy of the controller log. The copy stays on disk
        /// afterwards and is overwritten on the next call.
        /// </summary>
        public void sendProcessControleurLogFileSynch()
        {
 
            try
            {
                string fileSource = this.copyProcessControleurLog();
                if (fileSource != "")
                {
                    this.uploadFile(fileSource);
                    QUAMERAConsole.WriteLine("Fichier ProcessControlleur.log", QUAMERAConsole.LogLevel.log_info);
                }
             }
             catch (Exception exc)
             {
                 QUAMERAConsole.WriteLine(exc.Message);
             }
       }

        /// <summary>
        /// Takes a copy of the current log, renames it to the per-establishment name in the same
        /// folder, uploads it and deletes it. The destination is deleted first because File.Move
        /// throws when the target exists. uploadFile catches its own errors, so the final delete
        /// still runs after a failed upload.
        /// </summary>
        protected void sendLogFileSynch()
        {
            try
            {
              
                string fileSource = QUAMERAConsole.copyOfFileLog();
                if (fileSource != "")
                {
                    string destFN = QUAMERAFileNameFunctions.Concat(QUAMERAFileNameFunctions.GetDirectory(fileSource), getFileNameLogToSend(false));
                    File.Delete(destFN);
                    File.Move(fileSource, destFN);
                    this.uploadFile(destFN);
                    File.Delete(destFN);
                   
                   
                   QUAMERAConsole.WriteLine("Fichier log envoyé", QUAMERAConsole.LogLevel.log_info);
                }
            }
            catch (Exception exc)
            {
                QUAMERAConsole.WriteLine(exc.Message);
            }
        }

        // il faut attribuer un fichier log par établissement
        // sinon plusieurs utilisateurs écrirait dans le même fichier en même temps
        // problématique pour l'envoi des fichiers log au serveur ....
        public string getFileNameLogToSend(bool processControleurLog)
        {
            string fname = "synchro.";
            if (processControleurLog)
                fname = "ProcessControleur.";

            fname += SynchroDataLoader.etablissement.idWEB.ToString();
            if (ConfigSynchro.config.urlWEBOCS.Contains("infomaniak"))
                fname += ".infomaniak.log";
            else if (ConfigSynchro.config.urlWEBOCS.Contains("127.0.0.1"))
                fname += ".local.log";
            else
                fname += ".log";
            return fname;
        }

        /// <summary>
        /// Posts the reservation days as one JSON array, logging the JSON at debug level. An empty
        /// or null list returns true without a request; the reply is logged at detail level
        /// whatever it says.
        /// </summary>
        public bool sendResasJours()
        {
            string reponse = "";
            try
            {
                QUAMERAConsole.WriteLine("Envoi des jours de réservations au serveur WEB");



                List<ResaJoursSynchro> resas = dataLoader.loadResasJours();
                if (resas == null || (resas.Count == 0) )
                {
                    return true; // rien à envoyer
                }
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();

                var serializer = new JavaScriptSerializer();
                string json = serializer.Serialize(resas);
                QUAMERAConsole.WriteLine(json, QUAMERAConsole.LogLevel.log_debug);

                NameValueCollection outgoingQueryString = getPOST(commandsend.resasjours, json);


                byte[] responsebytes = webclient.UploadValues(baseURI, "POST", outgoingQueryString);
                reponse = Encoding.ASCII.GetString(responsebytes);

                QUAMERAConsole.WriteLine("Reponse serveur : " + reponse, QUAMERAConsole.LogLevel.log_detail);
                return reponseServeurOK(reponse);

            }
            catch (Exception ex)
            {
                logError("C# Erreur JSON : " + ex.Message);
                logError("C# Reponse Json : " + reponse);
                return false;
            }
        }


       
        /// <summary>
        /// Sends the test command as a GET and logs the reply. Errors are logged together with
        /// whatever reply text had been read.
        /// </summary>
        public void sendTest_GET()
        {
            // Make the request
            string reponse = "";
            try
            {
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                reponse = webclient.DownloadString(buildCommandGetURI(commandget.test));
                QUAMERAConsole.WriteLine("Reponse serveur : " + reponse);
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                logError("Réponse " + reponse);
            }
        }

        /// <summary>
        /// Turns the server-side debug mode on or off with the debug or debug_cancel GET command
        /// and logs the reply.
        /// </summary>
        internal void setDebugModeForWebSession(bool debug)
        {
            QUAMERAConsole.WriteLine("Manager en mode debug " + debug, QUAMERAConsole.LogLevel.log_detail);
            // Make the request
            string reponse = "";
            try
            {
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                if (debug)
                {
                    reponse = webclient.DownloadString(buildCommandGetURI(commandget.debug));
                }
                else
                {
                    reponse = webclient.DownloadString(buildCommandGetURI(commandget.debug_cancel));
                }
                QUAMERAConsole.WriteLine("Mode debug : " + reponse);
            }
            catch (Exception ex)
            {
                logError(ex.Message);
            }
        }


        /// <summary>
        /// Pushes only what the loader reports as changed. congesChange and resa_joursChange are
        /// called again with true only after their send returns true. The parameters send has no
        /// such follow-up call here, and its result is not checked.
        /// </summary>
        public void sendGeneralparams_Ifchange()
        {
            try
            {
                if (dataLoader.congesChange(false))
                {
                    if (sendConges())
                        dataLoader.congesChange(true);
                }
                if (dataLoader.resa_joursChange(false))
                {
                    if (sendResasJours())
                        dataLoader.resa_joursChange(true);
                }
                if (dataLoader.pelmenoParamsChange())
                {
                    sendPelmenoParams(false);
                }
            }
            catch(Exception e)
            {
                this.logError("Exception sendGeneralparams_Ifchange : " + e.Message);
            }

        }


        /// <summary>
        /// Sends with no extra filter; sendEleves(SendParams) treats the empty whereClause as a
        /// full send and logs at normal level.
        /// </summary>
        public void sendEleves(bool alreadyConnectedOnly)
        {
            this.sendEleves(string.Empty, alreadyConnectedOnly);
        }


        /// <summary>
        /// Starts from the establishment's send options and sets the filter and the connected-only
        /// flag on them; exceptions are logged, not thrown.
        /// </summary>
        public void sendEleves(string whereClause, bool alreadyConnectedOnly)
        {
            try
            {
                SendParams params1 = this.getSendParamsFromEtablissementInfos();
                params1.alreadyConnectedOnly = alreadyConnectedOnly;
                params1.whereClause = whereClause;
                this.sendEleves(params1);
            }
            catch (Exception e)
            {
                this.logError("Exception sendEleves : " + e.Message);
            }
        }

        // alreadyConnectedOnly = false => prend tous les eleves ayant un login.
        public void sendEleves(SendParams sendparams)
        {
            
            // Loads the selected pupils and posts them in chunks of at most nbIndivBySent, one
            // POST per chunk with a short pause between POSTs. A WebException in any chunk ends
            // the remaining chunks through the outer catch.
            try
            {
                // An empty whereClause marks a full send; filtered sends, such as a single pupil,
                // keep the start message out of the log.
                if (sendparams.whereClause == "")
                    QUAMERAConsole.WriteLine("Début envoi élève " + (sendparams.alreadyConnectedOnly ? "(déjà connecté) " : "(tous les élèves qui ont un login) "), QUAMERAConsole.LogLevel.log_normal);

                dataLoader.loadEleves(sendparams);

                   
                // With no pupil loaded, the method returns before any request or end message.
                if (dataLoader.eleves.Count == 0)
                    return; // rien à envoyer

                if (sendparams.whereClause == "")
                    QUAMERAConsole.WriteLine("Envoi de " + dataLoader.eleves.Count + " élèves en cours ...", QUAMERAConsole.LogLevel.log_normal);
                else
                    QUAMERAConsole.WriteLine("Envoi de " + dataLoader.eleves.Count + " élèves en cours ...", QUAMERAConsole.LogLevel.log_detail);

                // Both branches use 100; the edit-time branch only adds a log line.
                int nbIndivBySent = 100;
                if (QUAMERADebug.executionFromEDI)
                {
                    nbIndivBySent = 100;
                    QUAMERAConsole.WriteLine("N individus par envoi = " + nbIndivBySent);
                }


                


                int indexEleve = 0;

                int nbtotalEleves = dataLoader.eleves.Count;

                // Example: 250 pupils give chunks of indexes 0-99, 100-199 and 200-249, so three
                // POSTs. The inner bound i < nbtotalEleves keeps the last chunk short.
                while (indexEleve < nbtotalEleves)
                {
                    List<EleveSynchro> el = new List<EleveSynchro>();
                    for (int i = indexEleve; i < indexEleve + nbIndivBySent && i < nbtotalEleves; i++)
                    {
                        el.Add(dataLoader.eleves[i]);
                    }


                    // Advances by the full chunk size even for a short last chunk; the while test
                    // then ends the loop.
                    indexEleve += nbIndivBySent;

                    var serializer = new JavaScriptSerializer();
               
                    string json = serializer.Serialize(el);

                    string reponse = "";

                    // A new client is built for every chunk.
                    WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();

                        // copie des données envoyées : seulement en debug depuis l'éditeur, dans le dossier du programme
                        if (QUAMERADebug.executionFromEDI)
                        {
                            try
                            {
                                // The JSON of each chunk overwrites the same file, so after the
                                // loop only the last chunk remains in it.
                                System.IO.File.WriteAllText(QUAMERAFileNameFunctions.AddToApplicationPath("OcsSynchElevejson.txt"), json);
                            }
                            catch (Exception ex)
                            {
                                QUAMERAConsole.WriteLine("Erreur écriture OcsSynchElevejson.txt : " + ex.Message);
                            }
                        }

                        NameValueCollection outgoingQueryString = getPOST(commandsend.eleves, json);
                        byte[] responsebytes = webclient.UploadValues(baseURI, "POST", outgoingQueryString);
                        reponse = Encoding.ASCII.GetString(responsebytes);


                        // A non-OK reply is only logged; the loop goes on with the next chunk.
                        if (!reponse.Contains("OK"))
                        {
                            QUAMERAConsole.WriteLine("Reponse serveur : " + reponse, QUAMERAConsole.LogLevel.log_normal);
                        }
                        else
                        {
                            QUAMERAConsole.WriteLine("Reponse serveur : " + reponse, QUAMERAConsole.LogLevel.log_detail);
                        }

                    // Waits 100 ms between chunks, so 250 pupils add about 300 ms of waiting.
                    Thread.Sleep(100);
                }

                if (sendparams.whereClause == "")
                    QUAMERAConsole.WriteLine("Fin Envoi élèves", QUAMERAConsole.LogLevel.log_normal);
                else
                    QUAMERAConsole.WriteLine("Fin Envoi élèves", QUAMERAConsole.LogLevel.log_normal);
            }
            catch (WebException web)
            {
                logWebException(web);
            }
            catch (Exception ex)
            {
                logError("Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Posts to the separate error address in the configuration with program name,
        /// establishment ID, message and machine name, without the pass value. Every exception is
        /// swallowed, so callers such as getEncaissements can report from inside their own error
        /// handling.
        /// </summary>
        public void sendErrorToHttpServeur(string erreur)
        {
            try
            {
                QUAMERAConsole.WriteLine("Envoi erreur au serveur Http : " + erreur, QUAMERAConsole.LogLevel.log_normal);
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();



                NameValueCollection outgoingQueryString = new NameValueCollection();
                outgoingQueryString.Add("programme", "OCSSynchro");
                outgoingQueryString.Add("etab", etabID.ToString());
                outgoingQueryString.Add("msg", erreur);
                outgoingQueryString.Add("computer", Environment.MachineName);


                byte[] responsebytes = webclient.UploadValues(ConfigSynchro.config.urlErreur, "POST", outgoingQueryString);
                string reponse = Encoding.ASCII.GetString(responsebytes);


                if (!reponse.Contains("OK"))
                {
                    QUAMERAConsole.WriteLine("Reponse serveur : " + reponse, QUAMERAConsole.LogLevel.log_normal);
                }
                else
                {
                    QUAMERAConsole.WriteLine("Reponse serveur : " + reponse, QUAMERAConsole.LogLevel.log_normal);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a new manager first. Its constructor loads the establishment and checks or
        /// requests the web ID over the network before the error is posted.
        /// </summary>
        public static void sendErrorToHttpServeur_static(string erreur)
        {
            SynchroManager manager = new SynchroManager(true);
            manager.sendErrorToHttpServeur(erreur);
        }

        /// <summary>
        /// Always logs the message and status. Only at debug level, and only for a ProtocolError
        /// that carries an HTTP response, is the response body read and logged as well.
        /// </summary>
        private void logWebException(WebException we)
        {
            logError("WebException : " + we.Message  + "\n"+ we.Status.ToString());    
            if (QUAMERAConsole.logLevel == QUAMERAConsole.LogLevel.log_debug && we.Status == WebExceptionStatus.ProtocolError)
            {
                StreamReader oStreamReader;
                try
                {
                    oStreamReader = new StreamReader(we.Response.GetResponseStream());

                    string tt = oStreamReader.ReadToEnd();
                    logError(tt);
                    oStreamReader.Close();
                    oStreamReader.Dispose();
                }
                catch (Exception exception)
                {
                    logError("Exception dans traitement WebException : " + exception.Message);
                }
            }
        }
 

        /// <summary>
        /// Example: ID 17 gives the filter " individu.id = 17" with alreadyConnectedOnly false.
        /// </summary>
        public void sendEleve_byID(int eleveid)
        {
            sendEleves(" individu.id = " + eleveid, false);
        }

        /// <summary>
        /// Example: IDs [5, 8, 9] with a maximum of 2 send " individu.id in  (0,5,8)" and then "
        /// individu.id in  (0,9)". The leading 0 keeps the list valid and lets every ID be added
        /// with a comma in front. A null or empty list sends nothing.
        /// </summary>
        public void sendEleves_ByID(List<int> individusID, int maxElevesBySent = 10)
        {
            if (individusID == null || individusID.Count == 0)
                return;

            SendParams sendparams = this.getSendParamsFromEtablissementInfos();
            sendparams.alreadyConnectedOnly = false;
            // Fewer than 20 IDs turns the flag on for every chunk; 20 or more turns it off.
            sendparams.allDataOfCategoriesDepuis3mois = individusID.Count < 20;
            string e = "0";
            int cpt = 0;
            foreach (int i in individusID)
            {
                e += "," + i;
                cpt++;
                if (cpt >= maxElevesBySent)
                {
                    // The same options object is reused for each chunk, with only the filter
                    // replaced.
                    sendparams.whereClause = " individu.id in  (" + e + ")";
                    sendEleves(sendparams);
                    e = "0";
                    cpt = 0;
                    ProcessReponseSynchro.signalReponseOKIfNecessary();
                }
            }
            // Sends the remainder left after the last full chunk; a count that divides exactly
            // leaves cpt at 0 and skips it.
            if (cpt > 0)
            {
                sendparams.whereClause = " individu.id in  (" + e + ")";
                sendEleves(sendparams);
                e = "0";
                cpt = 0;
                ProcessReponseSynchro.signalReponseOKIfNecessary();
            }

        }


        /// <summary>
        /// Sends the pupil with this badge number, with the flag set, whatever the pupil's
        /// connection state.
        /// </summary>
        public void sendEleve_byBadge(int badge)
        {
            SendParams params1 = this.getSendParamsFromEtablissementInfos();
            params1.alreadyConnectedOnly = false;
            params1.whereClause = " individu.badge = " + badge;
            params1.allDataOfCategoriesDepuis3mois = true;
            sendEleves(params1);
        }
        /// <summary>
        /// Goes through the string overload with alreadyConnectedOnly true, so the pupil is sent
        /// only if already connected.
        /// </summary>
        public void sendEleve_byBadge_get(int badge)
        {
            sendEleves(" individu.badge = " + badge, true);
        }

        /// <summary>
        /// Selects individuals listed in OCSWEB_LOAD_INDIVIDU that were never sent or changed after
        /// their last send, and that have a non-empty session. Any exception is logged.
        /// </summary>
        public void sendEleves_AskLoad()
        {
            try
            {
                SendParams params1 = this.getSendParamsFromEtablissementInfos();
                params1.alreadyConnectedOnly = false;
                params1.whereClause = " i.id in (select individu from OCSWEB_LOAD_INDIVIDU where date_send  is null or date_change > date_send) and individu.session is not null and individu.session <> '' ";
                params1.allDataOfCategoriesDepuis3mois = true;

                sendEleves(params1);
            }
            catch (Exception e)
            {
                this.logError("Exception sendEleves_AskLoad : " + e.Message);
            }
        }




        /// <summary>
        /// A depuisNMinutes of 0 adds no time filter to the request.
        /// </summary>
        public List<int> newLogins(bool sendEleveInfo)
        {
            return newLogins(sendEleveInfo, 0);
        }
        /// <summary>
        /// The server replies "0" when there are no new logins, or otherwise a comma list such as
        /// "12,15", which gives [12, 15]. For each ID the name is logged, the local last-connection
        /// is recorded, and the pupil can be pushed at once. Any exception ends the loop and
        /// returns the IDs added so far.
        /// </summary>
        public List<int> newLogins(bool sendEleveInfo , int depuisNMinutes)
        {
            List<int> individusID = new List<int>();
            
            string res = "";
            try
            {
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                string uri = this.buildCommandGetURI(commandget.newLogin);
                if (depuisNMinutes != 0)
                {
                    // Appended after buildCommandGetURI, so it comes after the debug flag when
                    // that is present.
                    uri += "&depuis_minutes=" + depuisNMinutes;
                }

                res = webclient.DownloadString(uri);

                if (res != "0")
                {
                    string[] ids = res.Split(new char[] { ',' });
                    
                    foreach (string id in ids)
                    {
                        int eleveid = int.Parse(id);
                        individusID.Add(eleveid);
                        try
                        {
                            // A failed name lookup only skips the log line; the connection is
                            // still recorded below.
                            string nomprenom = dataLoader.SelectString("select (coalesce(i.prenom,' ')||' '|| coalesce(i.nom,' ')) as nomprenom from individu i where id=" + eleveid );
                            QUAMERAConsole.WriteLine("Nouvel individu connecté : " + nomprenom);
                        }
                        catch
                        {
                        }
                        dataLoader.setlastIndivConnection(eleveid);

                        if (sendEleveInfo)
                        {
                            sendEleve_byID(eleveid);
                        }
                            
                    }
                }
            }
            catch (Exception ex)
            {
                this.logError("newLogins Erreur : " + ex.Message);
                QUAMERAConsole.WriteLine(res, QUAMERAConsole.LogLevel.log_detail); 
            }

            return individusID;


        }

        /// <summary>
        /// The server replies "0" when there is nothing to do, or otherwise a comma list of
        /// individual IDs. Each ID goes to sendmailPassOubli; a failure on one ID, including a
        /// non-numeric one, is logged and the loop continues.
        /// </summary>
        public List<int> getoublipass()
        {
            List<int> individusID = new List<int>();
            string res = "";
            try
            {
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                string uri = buildCommandGetURI(commandget.oublipass);

                res = webclient.DownloadString(uri);


                if (res != "0")
                {
                    string[] ids = res.Split(new char[] { ',' });

                    foreach (string id in ids)
                    {
                        try
                        {
                                dataLoader.sendmailPassOubli(int.Parse(id));

                        }
                        catch (Exception ex)
                        {
                            QUAMERAConsole.WriteLine("Erreur envoi mail pass oublié (" + ex.Message + ")");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.logError("newLogins Erreur : " + ex.Message);
                QUAMERAConsole.WriteLine(res, QUAMERAConsole.LogLevel.log_detail);
            }
            return individusID;
        }

        /// <summary>
        /// Same per-ID loop as getoublipass, for a list that has already been split: each failure
        /// is logged and the rest continue.
        /// </summary>
        private void sendMailPassOubli(string[] ids)
        {
                foreach (string id in ids)
                {
                    try
                    {
                        dataLoader.sendmailPassOubli(int.Parse(id));

                    }
                    catch (Exception ex)
                    {
                        QUAMERAConsole.WriteLine("Erreur envoi mail pass oublié (" + ex.Message + ")");
                    }
                }
        }
        /// <summary>
        /// Uses a plain WebClient, not WEBClientOCSSynchro. The target is baseURI with
        /// "synchro.php" replaced by "recevoir_files.php"; if the base has no "synchro.php", the
        /// file is posted to the base address itself. The reply is logged and errors are logged,
        /// not thrown.
        /// </summary>
        public void uploadFile(string filename)
        {
            string reponse = "";
            try
            {
                WebClient Client = new WebClient();
                Client.Headers.Add("Content-Type", "binary/octet-stream");
                Client.Headers.Add("User-Agent: Other");
                string x = baseURI.Replace("synchro.php", "recevoir_files.php");

                byte[] byRemoteInfo = Client.UploadFile(x, filename);

                
                reponse = Encoding.UTF8.GetString(byRemoteInfo, 0, byRemoteInfo.Length);
                QUAMERAConsole.WriteLine(reponse);
                Client.Dispose();
            }
            catch (Exception ex)
            {
                QUAMERAConsole.WriteLine("Erreur envoi fichier '" + filename +"' (" + ex.Message + ")");

            }

        }

        /// <summary>
        /// Creates the local folder if needed and downloads synchronously from baseURI with
        /// "synchro.php" replaced by the given relative path. Errors are logged and rethrown to the
        /// caller.
        /// </summary>
        public void downloadFile(string urlfromRacineSite, string localfilename)
        {
            try
            {
                string directoryName = Path.GetDirectoryName(localfilename);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                WebClient webClient = new WebClient();
                string x = baseURI.Replace("synchro.php", urlfromRacineSite);

                webClient.DownloadFile(x, localfilename);

                webClient.Dispose();
            }
            catch (Exception ex)
            {
                QUAMERAConsole.WriteLine("Erreur reception fichier '" + urlfromRacineSite + "' (" + ex.Message + ")");
                throw;
            }
        }

        /// <summary>
        /// Attaches the caller's progress and completion handlers and then starts the download in
        /// the background. Errors while preparing are logged and rethrown; the outcome of the
        /// download itself is reported through doOnCompleted.
        /// </summary>
        public void downloadFileAsynch(string urlfromRacineSite, string localfilename , AsyncCompletedEventHandler doOnCompleted , DownloadProgressChangedEventHandler doOnProgress)
        {
            try
            {
                string directoryName = Path.GetDirectoryName(localfilename);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                WebClient webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(doOnCompleted);
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(doOnProgress);

               
                string x = baseURI.Replace("synchro.php", urlfromRacineSite);

                webClient.DownloadFileAsync(new Uri(x), localfilename);

                webClient.Dispose();
            }
            catch (Exception ex)
            {
                QUAMERAConsole.WriteLine("Erreur reception fichier '" + urlfromRacineSite + "' (" + ex.Message + ")");
                throw;
            }

        }

     

        /// <summary>
        /// Posts the single field test=1 to the synchronization address.
        /// </summary>
        public void sendPost_test1()
        {
            sendPost("test", "1");
        }


        /// <summary>
        /// Example: activate true sends baseURI + "?maintenance=1" through the raw overload, so no
        /// pass or establishment ID goes with it.
        /// </summary>
        public void maintenanceMode ( bool activate )
        {
            string reponse = "";
            try
            {
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                reponse = webclient.DownloadString(buildCommandGetURI("maintenance=" + QUAMERAConvert.boolToInt(activate)));
                QUAMERAConsole.WriteLine("Reponse serveur : " + reponse);
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                logError("Réponse " + reponse);
            }
        }
        /// <summary>
        /// Posts one form field with no pass or ID. The Expect100Continue setting goes through
        /// ServicePointManager, so it also applies to every later request from this process.
        /// </summary>
        public void sendPost(string toSendName, string toSendValue)
        {
            QUAMERAConsole.WriteLine("Début sendPost_Test Expect100Continue " + toSendName + "=" + toSendValue);
            try
            {
                System.Net.ServicePointManager.Expect100Continue = false;

                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();



                NameValueCollection outgoingQueryString = new NameValueCollection();
                outgoingQueryString.Add(toSendName, toSendValue);
                byte[] responsebytes = webclient.UploadValues(baseURI, "POST", outgoingQueryString);
                string x = Encoding.ASCII.GetString(responsebytes);
                QUAMERAConsole.WriteLine("Reponse serveur : " + x);
                Thread.Sleep(20);
            }
            catch (WebException web)
            {
                logWebException(web);
            }
            catch (Exception ex)
            {
                logError("Exception : " + ex.Message);
            }
        }
        /// <summary>
        /// Sends name=value as a raw body, without form encoding, unlike sendPost, which uses
        /// UploadValues.
        /// </summary>
        public void sendPost_2(string toSendName, string toSendValue)
        {
            QUAMERAConsole.WriteLine("Début sendPost_Test Expect100Continue " + toSendName + "=" + toSendValue);
            try
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                byte[] responsebytes = webclient.UploadData(baseURI, "POST", Encoding.ASCII.GetBytes(toSendName + "=" + toSendValue));
                string x = Encoding.ASCII.GetString(responsebytes);
                QUAMERAConsole.WriteLine("Reponse serveur : " + x);
                Thread.Sleep(20);
            }
            catch (WebException web)
            {
                logWebException(web);
            }
            catch (Exception ex)
            {
                logError("Exception : " + ex.Message);
            }
        }
        /// <summary>
        /// Same request as sendTest_GET: the test command as a GET, with the reply logged.
        /// </summary>
        public void send_GET()
        {
            string reponse = "";
            try
            {
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();
                reponse = webclient.DownloadString(buildCommandGetURI(commandget.test));
                QUAMERAConsole.WriteLine("Reponse serveur : " + reponse);
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                logError("Réponse " + reponse);
            }
        }
        /// <summary>
        /// Sends the sendEleve command with sample values plus 99 extra name/value pairs, which
        /// makes a long query string.
        /// </summary>
        public void test_sendGet()
        {
            QUAMERAConsole.WriteLine("Début test_sendGet");
            try
            {
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();

                string uri = buildCommandGetURI(commandget.sendEleve);
                uri += "&id=1&nomprenom=1&solde=10.20";

                for (int i = 1; i < 100; i++)
                {
                    uri += "&nom" + i + "=val" + i;
                }

                string x = webclient.DownloadString(uri);
                QUAMERAConsole.WriteLine("Reponse serveur : " + x);
                Thread.Sleep(20);
            }
            catch (WebException web)
            {
                logWebException(web);
            }
            catch (Exception ex)
            {
                logError("Exception : " + ex.Message);
            }
        }
        /// <summary>
        /// Asks the base address for "?test_header" with no pass or ID and logs the reply.
        /// </summary>
        public void test_sendHeader()
        {
            QUAMERAConsole.WriteLine("test sendheader");
            try
            {
                WEBClientOCSSynchro webclient = WEBClientOCSSynchro.init();


                string uri = baseURI + "?test_header";

                string x = webclient.DownloadString(uri);
                QUAMERAConsole.WriteLine("Reponse serveur : " + x);
                Thread.Sleep(20);
            }
            catch (WebException web )
            {
                logWebException(web);
            }
            catch (Exception ex)
            {
                logError("Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Saves one reservation through the loader and logs it; errors are logged.
        /// </summary>
        public void saveResaTest(ResaInfos resaInfos)
        {
            try
            {
                dataLoader.saveReservation(resaInfos);
                QUAMERAConsole.WriteLine("resa enregistré : " + resaInfos.ToString());
            }
            catch (Exception ex)
            {
                logError("Exception : " + ex.Message);
            }
        }
        #region methodes pour timer / worker manager
       

        #region class taskOptions
        /// <summary>
        /// Tells worker_DoWork what to run. taskType picks the branch; the three booleans are read
        /// only by the getDatas type, and sendParams only by sendeleves.
        /// </summary>
        internal class TaskOptions
        {
            public enum TaskType
            {
                undefined,
                sendeleves,
                getEncaissements,
                getResa,
                getEncaisse_newLogin,
                getEncaisse_resa_newLogin,
                getDatas,
                newLogins,
                sendLogFile,
                checkGeneralParams
            }

            public SendParams sendParams;
            public TaskType taskType;
            public bool getEncaisse;
            public bool getNewLogins;
            public bool getResa;
            /// <summary>
            /// Ready-made options for a full pupil send using the all-logins and wallet send
            /// options.
            /// </summary>
            public static TaskOptions sendElevesAllLogins()
            {
                return new TaskOptions() { taskType = TaskType.sendeleves, sendParams = SendParams.elevesLoginsAndPorteMonnaies() };
                
            }
            /// <summary>
            /// sendParams starts non-null, so worker_DoWork falls back to the establishment's
            /// options only when a caller has set it to null.
            /// </summary>
            public TaskOptions()
            {
                this.sendParams = new SendParams();
            }
        }

         #endregion

        /// <summary>
        /// Runs payments, then reservations, then new logins; each step has its own try, so one
        /// failure does not stop the next. The first two add their pupil IDs to one shared list.
        /// When sendIndividuOnConnect is on, new-login IDs are merged in and everyone is pushed in
        /// chunks of 10; when it is off, the gathered IDs are not sent.
        /// </summary>
        protected void GetDatas(bool encaisse, bool resa, bool newLogin)
        {
            if (ConfigSynchro.config.UseProcessControleur)
            {
                // Signals once at the start, before any data is fetched, whenever the process
                // controller is in use.
                ProcessReponseSynchro.signalReponseOK(); // indique qu'il y a eu une récup de data de faite
                QUAMERAConsole.WriteLine("signalReponseOK from getDatas : ", QUAMERAConsole.LogLevel.log_debug);
            }

            List<int> individusID = new List<int>();
            List<int> idsnewLogins = null;
            if (encaisse)
            {
                try
                {
                    this.getEncaissements(false , individusID ); // on envoi pas le solde des élèves juste après
                    ProcessReponseSynchro.signalReponseOKIfNecessary();
                }
                catch (Exception e)
                {
                    QUAMERAConsole.WriteLine("Erreur getEncaissements : " + e.Message);
                }
            }

            if (resa)
            {
                try
                {
                    this.getReservations(false , individusID); // on envoi pas le solde des élèves juste après
                    ProcessReponseSynchro.signalReponseOKIfNecessary();
                }
                catch (Exception e)
                {
                    QUAMERAConsole.WriteLine("Erreur getReservations : " + e.Message);
                }
            }



            if (newLogin)
            {
                try
                {
                    // Called with false, so pupils are not pushed one by one here; they are pushed
                    // together at the end.
                    idsnewLogins = this.newLogins(false);
                }
                catch (Exception e)
                {
                    QUAMERAConsole.WriteLine("Erreur newLogins : " + e.Message);
                }
            }

            if (ConfigSynchro.config.sendIndividuOnConnect)
            {
                if (idsnewLogins != null)
                {
                    foreach (int id in idsnewLogins)
                    {
                        if (!individusID.Contains(id))
                            individusID.Add(id);
                    }
                }
                sendEleves_ByID(individusID, 10);
            }
        }

        /// <summary>
        /// The options are read when the next worker run starts, not when this is called.
        /// </summary>
        public void setTaskOptions(TaskOptions v_taskOptions)
        {
            taskOptions = v_taskOptions;
        }
        /// <summary>
        /// False before the first run, because the worker is created lazily.
        /// </summary>
        internal bool isBusy()
        {
            return (worker != null && worker.IsBusy);
        }

       /// <summary>
       /// Created once in doTask_asynch and reused for every run; the error path resets it to null
       /// so the next call creates a new one.
       /// </summary>
       private BackgroundWorker worker;
       protected TaskOptions taskOptions;
        /// <summary>
        /// Called directly or by the timer with a null state, which keeps the current taskOptions.
        /// If the worker is still busy, this call starts nothing. If setup throws, the worker is
        /// dropped and, for a periodic manager, the timer is armed again so the cycle goes on.
        /// </summary>
        internal void doTask_asynch(object state)
        {
            try
            {
                if (state != null)
                {
                    taskOptions = state as TaskOptions;
                }

                if (worker == null)
                {
                    worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                    worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
                }
                if (!worker.IsBusy)
                    worker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                this.worker = null;
                QUAMERAConsole.WriteLine("Erreur dans doTask_asynch: " + e.Message);
                if (_periodMs != 0)
                {
                    launchTimer();
                }
            }
        }

        /// <summary>
        /// Runs on the worker's thread. Every exception is caught here, so RunWorkerCompleted still
        /// fires and can arm the timer. Null options make the run a no-op; undefined and unknown
        /// types fall through the switch.
        /// </summary>
        protected virtual void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (taskOptions == null)
                {
                    return;
                }

                switch (taskOptions.taskType)
                {
                    case TaskOptions.TaskType.sendeleves:
                        // The fallback is only reached when sendParams has been set to null,
                        // because the constructor of TaskOptions always fills it.
                        SendParams sendparams = null;
                        if (this.taskOptions != null && this.taskOptions.sendParams != null)
                            sendparams = taskOptions.sendParams;
                        else
                            sendparams = this.getSendParamsFromEtablissementInfos();

                        this.sendEleves(sendparams);

                        break;

                    case TaskOptions.TaskType.getDatas:
                        this.GetDatas(taskOptions.getEncaisse, taskOptions.getResa, taskOptions.getNewLogins);
                        break;
                    case TaskOptions.TaskType.getEncaissements:
                        // Null is passed for the ID list, so the collected IDs are dropped; pupils
                        // are pushed one by one when sendIndividuOnConnect is on.
                        this.getEncaissements(ConfigSynchro.config.sendIndividuOnConnect, null);
                        break;
                    case TaskOptions.TaskType.getEncaisse_newLogin:
                        this.GetDatas(true, false, true);
                        break;
                    case TaskOptions.TaskType.getResa:
                        this.GetDatas(false, true, false);
                        break;
                    case TaskOptions.TaskType.getEncaisse_resa_newLogin:
                        this.GetDatas(true, true, true);
                        break;
                    case TaskOptions.TaskType.newLogins:
                        this.newLogins(ConfigSynchro.config.sendIndividuOnConnect);
                        break;
                    case TaskOptions.TaskType.sendLogFile:
                        // The synchro log is sent before the controller log; each method catches
                        // its own errors, so the second always runs.
                        this.sendLogFileSynch();
                        this.sendProcessControleurLogFileSynch();
                        break;
                   
                    case TaskOptions.TaskType.checkGeneralParams:
                        sendGeneralparams_Ifchange();
                        break;
                }
            }
            catch(Exception ex)
            {
                QUAMERAConsole.WriteLine("Erreur worker_DoWork : " + ex.Message);
            }
        }


        /// <summary>
        /// Only logs, at debug level.
        /// </summary>
        protected virtual void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            QUAMERAConsole.WriteLine("worker_ProgressChanged " + e.ProgressPercentage + " %", QUAMERAConsole.LogLevel.log_debug);
        }

        /// <summary>
        /// Arms the next timer run after each completed run, unless stop was called or the manager
        /// is manual. A cancelled or failed run is handled like a normal one.
        /// </summary>
        protected virtual void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_isManual)
                QUAMERAConsole.WriteLine("Traitement terminé");
            else
                QUAMERAConsole.WriteLine("Traitement terminé", QUAMERAConsole.LogLevel.log_debug);
            if (!_doStop && !_isManual)
                launchTimer();
        }
        #region class Task et timer

        /// <summary>
        /// The timer delay in milliseconds; 0 means start never arms the timer.
        /// </summary>
        private int _periodMs;
        public bool isManual
        {
            get { return _isManual; }
        }

        /// <summary>
        /// Sets _doStop before disabling the timer. Change(-1, -1) stops further ticks, and the
        /// flag stops a run already in progress from arming the timer again when it completes.
        /// </summary>
        internal virtual void stop()
        {
            _doStop = true;
            if (timerExec != null)
            {
                timerExec.Change(-1, -1);
            }
        }

        /// <summary>
        /// Clears the stop flag and, for a periodic manager, either runs at once (launchOnStart) or
        /// waits one period.
        /// </summary>
        internal virtual void start()
        {
            _doStop = false;
            
            if (_periodMs != 0)
               launchTimer();
        }

        /// <summary>
        /// Read by worker_RunWorkerCompleted to decide whether to arm the timer again.
        /// </summary>
        bool _doStop = false;

        /// <summary>
        /// Created once; later calls re-arm the same timer.
        /// </summary>
        Timer timerExec = null;
        private bool launchedOnStart = false;

        /// <summary>
        /// The timer fires once after _periodMs (period Infinite) and is armed again only when a
        /// run completes, so runs started by the timer never overlap. Example: a period of 60000
        /// means one minute of waiting after each finished run, not a fixed rhythm.
        /// </summary>
        private void launchTimer()
        {
            if (this.launchOnStart && !launchedOnStart)
            {
                launchedOnStart = true;
                doTask_asynch(null);
            }
            else
            {
                if (timerExec == null)
                {
                    timerExec = new Timer(new TimerCallback(doTask_asynch), null,
                           _periodMs, Timeout.Infinite);
                    
                }
                else
                {
                    timerExec.Change(_periodMs, Timeout.Infinite);
                }
            }
        }
        #endregion

        #endregion
    }
}
