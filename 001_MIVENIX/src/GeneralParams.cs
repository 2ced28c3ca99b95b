/*
 * Caches process-wide parameters as static fields on other classes and refreshes them from the
 * database on demand. The cached groups are reservation control, individual info, trimester info,
 * bourses, badge params, access-check params and quotient familial. loadGeneralParams forces a
 * full reload and records today's date and the loaded trimester. The _ifNull, _ifDayChange and
 * _ifTrimestreChange variants compare those recorded values with the clock or with
 * PARAMETRES_GENERAUX to decide whether to reload. The combined method tries the variants in that
 * order and stops at the first that reloads.
 */
using System;
using System.Windows.Forms;
using QUAMERA;
using MIVENIX;


namespace MIVENIX
{
    public class GeneralParams
    {

        private static object _lockcurrentDate = new object();
        private static DateTime currentDate = DateTime.Now.Date;

        private static int currentTrimestre;
        private static object _lockcurrentTrimestre = new object();

        /// <summary>
        /// Unconditional reload: the force variants reset their once-only guards, TrimestreInfo and
        /// ParamBourses are rebuilt, and existing badge and access-check objects are reused and
        /// reloaded in place.
        /// </summary>
        public static void loadGeneralParams(DataConnectionOCS dataConnection)
        {
            ReservationControl.forceloadgeneralParamsFrombase(dataConnection);
            IndivInfo.forceloadStaticInfos(dataConnection);

            TrimestreInfo.trimestreInfo = new TrimestreInfo(dataConnection, true);
            ParamBourses.paramBourses = new ParamBourses(dataConnection, true);

                if (Badge.badgeParams == null)
                    Badge.badgeParams = new BadgeParams();

                Badge.badgeParams.loadFromBase(dataConnection);

                if ( CheckAccesGeneralParams.generalParams== null)
                    CheckAccesGeneralParams.generalParams = new CheckAccesGeneralParams();

                CheckAccesGeneralParams.generalParams.loadFrombase(dataConnection);
            
            QuotientFamilial.loadQuotientFamilialParams(dataConnection);
            
            lock (_lockcurrentDate)
            {
                currentDate = DateTime.Now.Date;
            }
            // currentTrimestre is taken from the freshly built TrimestreInfo, so a later trimester
            // check compares against what was just loaded.
            lock (_lockcurrentTrimestre)
            {
                currentTrimestre = TrimestreInfo.trimestreInfo.trimestre;
            }
        }
        /// <summary>
        /// charge les paramsGeneraux si jamais ils ne sont pas charges
        /// </summary>
        /// <param name="dataConnection"></param>
        public static bool loadGeneralParams_ifNull(DataConnectionOCS dataConnection)
        {
            // These non-force loaders return at once when already initialized, so only the first
            // call reads the base.
            ReservationControl.loadgeneralParamsFrombase(dataConnection);
            IndivInfo.loadStaticInfos(dataConnection);

            QuotientFamilial.loadQuotientFamilialParams(dataConnection);

            if (TrimestreInfo.trimestreInfo == null)
                TrimestreInfo.trimestreInfo = new TrimestreInfo(dataConnection, true);

            if (ParamBourses.paramBourses == null)
                ParamBourses.paramBourses = new ParamBourses(dataConnection, true);

            if (Badge.badgeParams == null)
            {
                Badge.badgeParams = new BadgeParams();
                Badge.badgeParams.loadFromBase(dataConnection);
            }


            // The result reflects only whether CheckAccesGeneralParams was null; other parameters
            // created above still give false, so the combined method goes on to the day and
            // trimester checks.
            if (CheckAccesGeneralParams.generalParams == null)
            {
                CheckAccesGeneralParams.generalParams = new CheckAccesGeneralParams();
                CheckAccesGeneralParams.generalParams.loadFrombase(dataConnection);
 
                return true;
            }
            return false;
        }

        /// <summary>
        /// recharge les param generaux si ils ont ete charges  un autre jour
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <returns></returns>
        public static bool loadGeneralParams_ifDayChange(DataConnectionOCS dataConnection)
        {
            // currentDate starts as the day the class was first used; loaded on day N and called
            // on day N+1, this reloads once, then returns false for the rest of that day.
            if (DateTime.Now.Date != currentDate)
            {
                lock (_lockcurrentDate)
                {
                    currentDate = DateTime.Now.Date;
                }
                loadGeneralParams(dataConnection);
                return true;
            }
            return false;
        }
        public static bool loadGeneralParams_ifTrimestreChange(DataConnectionOCS dataConnection)
        {
            // currentTrimestre is 0 until a full load has run, so the first non-zero value read
            // here triggers a reload.
            int newTrimestre = dataConnection.SelectInt("select p.TRIMESTRECOURANT from PARAMETRES_GENERAUX p");
            if ( newTrimestre != currentTrimestre)
            {
                lock (_lockcurrentTrimestre)
                {
                    currentTrimestre = newTrimestre;
                }
                loadGeneralParams(dataConnection);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each check runs only when the previous one returned false, so at most one reload happens
        /// per call.
        /// </summary>
        public static void loadGeneralParams_null_orTrimestreChange_orDayChange(DataConnectionOCS dataConnection)
        {
            // chargement si null
            if (!loadGeneralParams_ifNull(dataConnection))
                // ou si le jour a change
                if (!loadGeneralParams_ifDayChange(dataConnection))
                    loadGeneralParams_ifTrimestreChange(dataConnection);
        }

        public static bool loadCheckAccesGeneralParams_ifChange(DataConnectionOCS dataConnection)
        { 
            // Same comparison and reload as loadGeneralParams_ifTrimestreChange, returning true
            // only when the trimester read differs.
            int newTrimestre = dataConnection.SelectInt("select p.TRIMESTRECOURANT from PARAMETRES_GENERAUX p");

                if (newTrimestre == currentTrimestre)
                {
                    return false;
                }
                lock (_lockcurrentTrimestre)
                    {
                currentTrimestre = newTrimestre;
                }
                loadGeneralParams(dataConnection);
            
            return true;
        }
        /// <summary>
        /// One line per disabled check; empty when the access params are not loaded or no check is
        /// disabled.
        /// </summary>
        public static string ToStringDisplay()
        {
            string  result  = "";

            if (CheckAccesGeneralParams.generalParams == null)
                return result;

            if ( CheckAccesGeneralParams.generalParams.NotCheckAcces)
                result += "Contrôle d'accès désactivé" + Environment.NewLine;

            if (CheckAccesGeneralParams.generalParams.NotCheckDroit)
                result += "Contrôle financier désactivé" + Environment.NewLine;

             if (CheckAccesGeneralParams.generalParams.NotCheckResaObligatoire)
                 result += "Contrôle résa obligatoire désactivé" + Environment.NewLine;

            return result;

        }
    }
}
