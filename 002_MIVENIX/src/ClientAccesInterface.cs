/*
 * Sets the calls a client makes to the access side: check a badge or force a refusal, fetch
 * photos, individual lists, configuration, counts and balances, read, save or delete reservations,
 * and save pre-payments. It also covers transferring files and messages and testing, closing or
 * dropping the link. Only signatures are fixed here; what each call does depends on the
 * implementing class.
 */
using System;
using QUAMERA;

namespace MIVENIX
{
    public delegate void CheckAccesResultEventHandler(Object sender, CheckAccesInfosEventArgs e);
    public interface ClientAccesInterface
    {
        CheckAccesInfos checkAcces(SendCheckAccesInfo infos);
        byte[] getPhoto(int individuID);
        ListIndividuInfo getListIndividus(bool withHavePhotoInfo, ProgressDelegate progress);
        CheckAccesInfos forcerRefus(int indivID, int vLecteurID);
        object getConfig(object v_current_config);
        CountPassage getCountPassage(int v_readerID);
        /// <summary>
        /// Returns only a codeAcces, not a full CheckAccesInfos, so the caller gets just the result
        /// code of the save.
        /// </summary>
        codeAcces savePassageDone(PassageInfos v_passageInfos, bool waitReponse);
        IndivInfoSolde getIndivInfoSolde(SendCheckAccesInfo infos);
        IndividuResaInfos getIndividuResaInfos(SendCheckAccesInfo infos);
        IndividuResaInfos saveIndividuResa(IndividuResaInfos resaInfos);
        ResaDeletedInfos deleteNextResa(int userID, int readerID);
        bool savePreEncaissement(Encaissement _encaissement);
        void loadFichiersBadgesFromServeur();
        string loadFichierIndividuFromServeur();
        bool loadMAJ();
        bool loadFiles();

        void sendFileToServeur(string path); //--> logger

        void sendMessageToServeur(string msg);

        bool testConnexion();
        void quit();
        void disconnect();
    }
}
