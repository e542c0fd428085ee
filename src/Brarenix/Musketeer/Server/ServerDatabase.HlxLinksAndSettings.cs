/*
 * Exposes the server database's operations for panel links, their video popup entries, and each
 * panel's arming, automation, central station and communication settings, by forwarding every call
 * to the singleton instance of a matching DB class. Each method first calls
 * EnsureReadyAndTrack(TAG_INTERF), then delegates inside a try block. Reads that fail are logged
 * and then either return null or repeat the same call, depending on a caller-name comparison.
 * Inserts and updates that return a value give null on failure, void writes only log, and no write
 * is retried. This part of the class keeps no state of its own.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	public sealed partial class ServerDatabase
	{
        /// <summary>
        /// Queries links through the DB layer's HlxPanel lookup, while GetHLXACLinkInfoByPanel
        /// takes the same kind of int but uses a different lookup, so the two are not
        /// interchangeable.
        /// </summary>
        public HLXACLinkInfo[] GetHLXACLinkInfoByHlxPanel(int panelid)
        {
            // This call sits outside the try, so anything it throws is neither logged nor turned
            // into null here and reaches the caller unchanged.
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HLXACLinkDB.Instance.GetHLXACLinkInfoByHlxPanel(panelid);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                // After logging, GetCallerFunction(1) and GetCallerFunction(2) are compared: if
                // they return the same value the method gives up with null, otherwise it calls
                // itself again with the same panelid and that call's result is returned. Callers
                // must therefore handle a null array.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHLXACLinkInfoByHlxPanel(panelid);
            }
        }

        public HLXACLinkInfo[] GetHLXACLinkInfoByPanel(int panelid)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HLXACLinkDB.Instance.GetHLXACLinkInfoByPanel(panelid);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                // Same log-then-null-or-retry rule as the HlxPanel lookup, applied to this lookup
                // with the same panelid.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHLXACLinkInfoByPanel(panelid);
            }
        }

        /// <summary>
        /// Returns every link row the DB layer holds, with no filter; a failure follows the same
        /// null-or-retry rule.
        /// </summary>
        public HLXACLinkInfo[] GetHLXACLinkInfos()
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HLXACLinkDB.Instance.GetHLXACLinkInfos();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHLXACLinkInfos();
            }
        }

        /// <summary>
        /// Returns a single link or null, and null can mean either that the DB layer found nothing
        /// or that the lookup failed and was not retried.
        /// </summary>
        public HLXACLinkInfo GetHLXACLinkInfoByID(int id)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HLXACLinkDB.Instance.GetHLXACLinkInfoByID(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHLXACLinkInfoByID(id);
            }
        }

        public HLXACLinkInfo InsertHLXACLinkInfo(HLXACLinkInfo info)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                // The parameter is replaced by whatever the DB layer returns, so callers should
                // use the returned object, not the one they passed in.
                info = HLXACLinkDB.Instance.InsertHLXACLinkInfo(info);

                return info;
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                // Inserts are never retried: a failure is logged and reported only as a null
                // result.
                return null;
            }
        }

        /// <summary>
        /// Like the insert, this returns the DB layer's object on success and null after a logged
        /// failure.
        /// </summary>
        public HLXACLinkInfo UpdateHLXACLinkInfo(HLXACLinkInfo info)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                info = HLXACLinkDB.Instance.UpdateHLXACLinkInfo(info);

                return info;
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return null;
            }
        }

        public void DeleteHLXACLinkInfo(int id)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                HLXACLinkDB.Instance.DeleteHLXACLinkInfo(id);
            }
            catch (Exception e)
            {
                // A failed delete is swallowed after logging, so the caller cannot tell whether
                // the row was removed.
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
            }
        }

        /// <summary>
        /// Lists the video popup entries belonging to one link id; errors use the null-or-retry
        /// rule.
        /// </summary>
        public HLXACLinkVideoPopupInfo[] GetHLXACLinkVideoPopupInfoLinkId(int linkid)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HLXACLinkVideoPopupDB.Instance.GetHLXACLinkVideoPopupInfoLinkId(linkid);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHLXACLinkVideoPopupInfoLinkId(linkid);
            }
        }

        /// <summary>
        /// Narrows the popup lookup to one link id and one pc string, returning a single entry
        /// rather than an array.
        /// </summary>
        public HLXACLinkVideoPopupInfo GetHLXACLinkVideoPopupInfoLinkIdPC(int linkid, string pc)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HLXACLinkVideoPopupDB.Instance.GetHLXACLinkVideoPopupInfoLinkIdPC(linkid, pc);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHLXACLinkVideoPopupInfoLinkIdPC(linkid, pc);
            }
        }

        public HLXACLinkVideoPopupInfo InsertHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                // As with link inserts, the returned object replaces the argument and null signals
                // a logged failure.
                info = HLXACLinkVideoPopupDB.Instance.InsertHLXACLinkVideoPopupInfo(info);

                return info;
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return null;
            }
        }

        /// <summary>
        /// Returns nothing, so a failed update is visible only in the error log.
        /// </summary>
        public void UpdateHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                HLXACLinkVideoPopupDB.Instance.UpdateHLXACLinkVideoPopupInfo(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
            }
        }

        /// <summary>
        /// Removes the popup entries for a link id, while the PC variant below removes only those
        /// matching the pc string as well.
        /// </summary>
        public void DeleteHLXACLinkVideoPopupInfoLinkId(int id)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                HLXACLinkVideoPopupDB.Instance.DeleteHLXACLinkVideoPopupInfoLinkId(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
            }
        }

        public void DeleteHLXACLinkVideoPopupInfoLinkIdPC(int id, string pc)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                HLXACLinkVideoPopupDB.Instance.DeleteHLXACLinkVideoPopupInfoLinkIdPC(id, pc);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
            }
        }

        /// <summary>
        /// Reads the arming entries for the panel id pnlid as an array.
        /// </summary>
        public HlxAutoArmingInfo[] GetHlxAutoArmingInfos(int pnlid)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HlxAutoArmingDB.Instance.GetHlxAutoArmingInfos(pnlid);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxAutoArmingInfos(pnlid);
            }
        }

        /// <summary>
        /// Internal overload that passes noevent through to HlxAutoArmingDB, letting code inside
        /// the assembly choose how that layer handles events; failures are logged and swallowed.
        /// </summary>
        internal void UpdateHlxAutoArmingInfos(HlxAutoArmingInfo[] info, bool noevent)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                HlxAutoArmingDB.Instance.UpdateHlxAutoArmingInfos(info, noevent);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
            }
        }

        /// <summary>
        /// Public entry point that always passes false for noevent, so outside callers cannot set
        /// that flag.
        /// </summary>
        public void UpdateHlxAutoArmingInfos(HlxAutoArmingInfo[] infos)
        {
            UpdateHlxAutoArmingInfos(infos, false);
        }

        /// <summary>
        /// Fetches one automation settings record by id; null may mean none found or a failed read
        /// that was not retried.
        /// </summary>
        public HlxAutomationSettingsInfo GetHlxAutomationSettingsInfo(int id)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HlxAutomationSettingsDB.Instance.GetHlxAutomationSettingsInfo(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxAutomationSettingsInfo(id);
            }
        }

        /// <summary>
        /// Internal overload carrying the noevents flag through to HlxAutomationSettingsDB
        /// unchanged.
        /// </summary>
        internal void UpdateHlxAutomationSettingsInfo(HlxAutomationSettingsInfo info, bool noevents)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                HlxAutomationSettingsDB.Instance.UpdateHlxAutomationSettingsInfo(info, noevents);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
            }
        }

        /// <summary>
        /// Public overload that fixes noevents at false.
        /// </summary>
        public void UpdateHlxAutomationSettingsInfo(HlxAutomationSettingsInfo info)
        {
            UpdateHlxAutomationSettingsInfo(info, false);
        }

        /// <summary>
        /// Fetches one central station record by id, with the same null-or-retry rule as the other
        /// reads.
        /// </summary>
        public HlxCentralStationInfo GetHlxCentralStationInfo(int id)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HlxCentralStationDB.Instance.GetHlxCentralStationInfo(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxCentralStationInfo(id);
            }
        }

        /// <summary>
        /// Unlike the arming, automation and communication variants, this overload with the
        /// noevents flag is public, so any caller can set it.
        /// </summary>
        public void UpdateHlxCentralStationInfo(HlxCentralStationInfo info, bool noevents)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                HlxCentralStationDB.Instance.UpdateHlxCentralStationInfo(info, noevents);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
            }
        }

        /// <summary>
        /// Convenience overload that forwards with noevents set to false.
        /// </summary>
        public void UpdateHlxCentralStationInfo(HlxCentralStationInfo info)
        {
            UpdateHlxCentralStationInfo(info, false);
        }

        /// <summary>
        /// The return type is abstract, so the concrete communication type comes from
        /// HlxCommunicationDB; callers get only the base type.
        /// </summary>
        public AbstractHlxCommunicationInfo GetHlxCommunicationInfo(int id)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                return HlxCommunicationDB.Instance.GetHlxCommunicationInfo(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxCommunicationInfo(id);
            }
        }

        /// <summary>
        /// Internal overload passing the abstract info and the noevents flag to HlxCommunicationDB;
        /// failures are logged and not rethrown.
        /// </summary>
        internal void UpdateHlxCommunicationInfo(AbstractHlxCommunicationInfo info, bool noevents)
        {
            EnsureReadyAndTrack(TAG_INTERF);
            try
            {
                HlxCommunicationDB.Instance.UpdateHlxCommunicationInfo(info, noevents);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, TAG_INTERF, TAG_EXCEPTION);
            }
        }

        /// <summary>
        /// Public overload that always sends noevents as false.
        /// </summary>
        public void UpdateHlxCommunicationInfo(AbstractHlxCommunicationInfo info)
        {
            UpdateHlxCommunicationInfo(info, false);
        }
	}
}
