/*
 * Decides whether an individual may pass for a service on a pre-payment allowance, and can record
 * that passage. PassageAuthorised first asks activated, which reads whether any regime has a
 * positive N_PRE_ENCAISSEMENT and keeps the answer in a static field. It then looks for the
 * lowest-id PRE_ENCAISSEMENT row of the individual that is still under its regime's limit. When
 * the caller asks, addPassage adds one to that row's NPASSAGE.
 */
using QUAMERA;
using QUAMERA.DMID;

namespace MIVENIX
{
    public class PreEncaissementCheck
    {
        /// <summary>
        /// InBase means not read yet. After the first successful read the result is kept for the
        /// life of the process.
        /// </summary>
        private static QUAMERABool _activated = QUAMERABool.InBase;

        /// <summary>
        /// Returns true only when a qualifying row exists. Example: with a regime limit of 3 and
        /// NPASSAGE 2 the row passes, since 2 &lt; 3; after the increment NPASSAGE is 3 and the
        /// next call finds no row.
        /// </summary>
        public static bool PassageAuthorised(DataConnectionMIVENIX v_dataConnection, int individu, QUAMERABool isTicket,
            bool v_addPassage,
            Service service)
        {
            if (!activated(v_dataConnection))
                return false;
            string sqlTicket = "";
            if (service == Service.RESTAURANT)
            {
                // Only the restaurant service is narrowed by sub-service. An isTicket of InBase
                // adds no filter, and rows with a null sous_service match in every case.
                if (isTicket == QUAMERABool.True)
                    sqlTicket = " and (pr.sous_service = 2  or pr.sous_service is null) ";
                else if (isTicket == QUAMERABool.False)
                    sqlTicket = " and (pr.sous_service = 1  or pr.sous_service is null) ";
            }
            // COALESCE counts a null NPASSAGE as 0, so a fresh row is usable. Any idPreEnc above 0
            // is taken as a match.
            int idPreEnc = v_dataConnection.SelectInt("select min(pr.id) as N from PRE_ENCAISSEMENT pr "
                + " join INDIVIDU i on i.id=pr.individu "
                + " join regime r on i.regime=r.id "
                + " where "
                + " i.id = " + individu.ToString()
                + " and pr.service=" + ((int)service).ToString()
                + sqlTicket
                + " and r.N_PRE_ENCAISSEMENT is not null "
                + " and pr.FINANCES is null "
                + " and (COALESCE(pr.NPASSAGE,0) < r.N_PRE_ENCAISSEMENT) ");
            // With v_addPassage false the call is a pure check and writes nothing.
            if (idPreEnc > 0 && v_addPassage)
                addPassage(v_dataConnection, idPreEnc);
            return idPreEnc > 0;
        }

        private static bool activated(DataConnectionMIVENIX v_dataConnection)
        {
            if (_activated == QUAMERABool.InBase)
            {
                try
                {
                    // If the query throws, the feature is treated as off for this call only, and read
                    // again on the next one.
                    if (v_dataConnection.SelectInt("select count(*) as N from REGIME where N_PRE_ENCAISSEMENT > 0") > 0)
                        _activated = QUAMERABool.True;
                    else
                        _activated = QUAMERABool.False;
                }
                catch { _activated = QUAMERABool.InBase; }
            }
            return _activated == QUAMERABool.True;
        }

        private static void addPassage(DataConnectionMIVENIX v_dataConnection, int preEncID)
        {
            if (!activated(v_dataConnection)) return;
            v_dataConnection.Exec("update PRE_ENCAISSEMENT set NPASSAGE= COALESCE(NPASSAGE,0)+1 where id=" + preEncID.ToString());
        }
    }
}
