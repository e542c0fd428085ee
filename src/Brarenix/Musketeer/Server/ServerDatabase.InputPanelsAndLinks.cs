/*
 * Forwards input-panel, interlink, link-alarm-PC and links-panel requests to the matching
 * ACDAL.BaseDB<T>.Instance singleton, one DAL call per method. Most methods first call
 * EnsureReadyAndTrack with their own name, then make that call inside a try block. On an exception
 * the error is logged through RILCommonDebug.ErrorLog, and what follows depends on the kind of
 * method. Reads return null or call themselves again, void writes swallow the error, the two
 * inserts return 0 and the two IsAlarm checks return false. No state is kept here beyond what the
 * DAL singletons hold.
 */
using System;
using System.Security.Cryptography;
using System.Data.SqlClient;



using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.RILShared;
using System.Management;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Reflection.Emit;
using System.Security.Principal;

namespace Brarenix.Musketeer.Server
{
    #region Public

    public sealed partial class ServerDatabase
    {
        #region Input Panel

        /// <summary>
        /// Get Input Panel
        /// </summary>
        #region InputPanel
        public InOutPanelInfo[] GetInputPanel()
        {
            // Runs before the try block, so anything it throws reaches the caller directly instead
            // of being logged and retried below.
            EnsureReadyAndTrack("GetInputPanel");
            try {
                return ACDAL.BaseDB<InputPanelDB>.Instance.GetInputPanels();
            } catch (Exception ex) {
                // The method name passed here is the only thing that tells log entries from the
                // sibling methods apart, because they all pass the same second string.
                RILCommonDebug.ErrorLog(ex, true, "GetInputPanel", "GetInputPanel", 7238);

                // If the two reported caller frames are equal the method gives up and returns
                // null. Otherwise it calls itself again with the same arguments. A failed read can
                // therefore be re-attempted once before null comes back, and callers must handle a
                // null array as well as an empty one.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetInputPanel();
            }
        }

        public InOutPanelInfo[] GetInputPanelByGroup(Int32 grp)
        {
            EnsureReadyAndTrack("GetInputPanelByGroup");
            try {
                // The group id goes through unchanged; what counts as a match, and what an unknown
                // group returns, is decided in InputPanelDB.
                return ACDAL.BaseDB<InputPanelDB>.Instance.GetInputPanelByGroup(grp);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "GetInputPanelByGroup", "GetInputPanel", 7252);

                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetInputPanelByGroup(grp);
            }
        }

        public InOutPanelInfo[] GetInputPanelByGroupPanel(Int32 pnl, Int32 grp)
        {
            EnsureReadyAndTrack("GetInputPanelByGroupPanel");
            try {
                // The parameter order here is panel then group, the reverse of the caller-facing
                // name GetInputPanelByGroupPanel. Keep the order when editing, because both
                // parameters are plain Int32 and a swap would still compile.
                return ACDAL.BaseDB<InputPanelDB>.Instance.GetInputPanelByGroupPanel(pnl, grp);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "GetInputPanelByGroupPanel", "GetInputPanel", 7266);

                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetInputPanelByGroupPanel(pnl, grp);
            }
        }

        public InOutPanelInfo[] GetInputPanelByPanel(Int32 pnl)
        {
            EnsureReadyAndTrack("GetInputPanelByPanel");
            try {
                return ACDAL.BaseDB<InputPanelDB>.Instance.GetInputPanelByPanel(pnl);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "GetInputPanelByPanel", "GetInputPanel", 7280);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetInputPanelByPanel(pnl);
            }
        }

        public void DeleteInputPanelByPanel(Int32 pnl)
        {
            // Write methods below follow the same shape without any retry: one attempt, and a
            // failure is only logged.
            EnsureReadyAndTrack("DeleteInputPanelByPanel");
            try {
                ACDAL.BaseDB<InputPanelDB>.Instance.DeleteInputPanelByPanel(pnl);
            } catch (Exception ex) {
                // The exception is swallowed, so the caller cannot tell a failed delete from a
                // successful one.
                RILCommonDebug.ErrorLog(ex, true, "DeleteInputPanelByPanel", "GetInputPanel", 7297);
            }
        }

        public void InsertInputPanel(InOutPanelInfo info)
        {
            EnsureReadyAndTrack("InsertInputPanel");
            try {
                ACDAL.BaseDB<InputPanelDB>.Instance.InsertInputPanel(info);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "InsertInputPanel", "GetInputPanel", 7313);
            }
        }

        public void ChangeInputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete)
        {
            EnsureReadyAndTrack("ChangeInputPanels");
            try {
                // Both arrays go to the DAL in a single call. How it orders the inserts and
                // deletes, and whether null arrays are accepted, is left to InputPanelDB.
                ACDAL.BaseDB<InputPanelDB>.Instance.ChangeInputPanels(insert, delete);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "ChangeInputPanels", "GetInputPanel", 7329);
            }
        }
        #endregion
        #endregion

        #region Interlink
        /// <summary>
        /// Get Interlink 
        /// </summary>
        #region Interlink
        public InterlinkInfo[] GetInterlinks()
        {
            EnsureReadyAndTrack("GetInterlinks");
            try {
                return ACDAL.BaseDB<InterlinkDB>.Instance.GetInterlinks();
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "GetInterlinks", "GetInputPanel", 7344);
                // Same retry-or-null rule as the input-panel reads, applied to the full interlink
                // list.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetInterlinks();
            }
        }

        public InterlinkInfo GetInterlinkById(int id)
        {
            EnsureReadyAndTrack("GetInterlinkById");
            try {
                return ACDAL.BaseDB<InterlinkDB>.Instance.GetInterlinkById(id);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "GetInterlinkById", "GetInputPanel", 7358);
                // A single InterlinkInfo is returned, so a missing id and a failed lookup can both
                // surface as null to the caller.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetInterlinkById(id);
            }
        }

        public void DeleteInterlink(Int32 camopid)
        {
            EnsureReadyAndTrack("DeleteInterlink");
            try {
                // Rows are removed by the camopid value passed in; nothing here checks that it
                // exists.
                ACDAL.BaseDB<InterlinkDB>.Instance.DeleteInterlink(camopid);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "DeleteInterlink", "GetInputPanel", 7375);
            }
        }

        public void UpdateInterlink(InterlinkInfo info)
        {
            EnsureReadyAndTrack("UpdateInterlink");
            try {
                ACDAL.BaseDB<InterlinkDB>.Instance.UpdateInterlink(info);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "UpdateInterlink", "GetInputPanel", 7391);
            }
        }

        public Int32 InsertInterlink(InterlinkInfo info)
        {
            EnsureReadyAndTrack("InsertInterlink");
            try {
                // On success this returns whatever id or count InterlinkDB.InsertInterlink
                // produces.
                return ACDAL.BaseDB<InterlinkDB>.Instance.InsertInterlink(info);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "InsertInterlink", "GetInputPanel", 7409);
            }

            // Reached only when the insert threw. Callers receive 0, so 0 must not be treated as a
            // valid inserted id.
            return 0;
        }
        #endregion
        #endregion

        #region Link Alarm PC 
        /// <summary>
        /// Get Link Alarm PC 
        /// </summary>

        #region Link Alarm PC 

        public LinkAlarmPCInfo[] GetLinkAlarmPCbyPC(string name)
        {
            EnsureReadyAndTrack("GetLinkAlarmPCbyPC");
            try {
                // The name string is passed as is; case handling and a null name are left to
                // LinkAlarmPCDB.
                return ACDAL.BaseDB<LinkAlarmPCDB>.Instance.GetLinkAlarmPCbyPC(name);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "GetLinkAlarmPCbyPC", "GetInputPanel", 7425);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetLinkAlarmPCbyPC(name);
            }
        }
        public LinkAlarmPCInfo[] GetLinksAlarmPCByLinkId(int id)
        {
            EnsureReadyAndTrack("GetLinksAlarmPCByLinkId");
            try {
                return ACDAL.BaseDB<LinkAlarmPCDB>.Instance.GetLinksAlarmPCByLinkId(id);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "GetLinksAlarmPCByLinkId", "GetInputPanel", 7439);

                // A failed lookup by link id follows the retry-or-null rule, so callers receive
                // either the DAL's array or null.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetLinksAlarmPCByLinkId(id);
            }
        }

        public LinkAlarmPCInfo GetLinksAlarmPCByLinkIdAndPC(int id, string name)
        {
            EnsureReadyAndTrack("GetLinksAlarmPCByLinkIdAndPC");
            try {
                // Looks up the single entry matching both the link id and the PC name; null may
                // mean no match or a failed lookup.
                return ACDAL.BaseDB<LinkAlarmPCDB>.Instance.GetLinksAlarmPCByLinkIdAndPC(id, name);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "GetLinksAlarmPCByLinkIdAndPC", "GetInputPanel", 7453);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetLinksAlarmPCByLinkIdAndPC(id, name);
            }
        }

        public void DeleteLinkAlarmPC(int alrm)
        {
            EnsureReadyAndTrack("DeleteLinkAlarmPC");
            try {
                // This deletes by the alrm value alone, whereas the next two deletes go by link id
                // and by panel.
                ACDAL.BaseDB<LinkAlarmPCDB>.Instance.DeleteLinkAlarmPC(alrm);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "DeleteLinkAlarmPC", "GetInputPanel", 7470);
            }
        }

        public void DeleteLinkAlarmPCByLinkId(int id)
        {
            EnsureReadyAndTrack("DeleteLinkAlarmPCByLinkId");
            try {
                // Removes the alarm-PC rows tied to one link id. Its failure is only logged, which
                // matters if it is paired with DeleteInterlink, because the link could go while
                // its alarm-PC rows stay.
                ACDAL.BaseDB<LinkAlarmPCDB>.Instance.DeleteLinkAlarmPCByLinkId(id);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "DeleteLinkAlarmPCByLinkId", "GetInputPanel", 7486);
            }
        }

        public void DeleteLinkAlarmPCByPanel(int pnl)
        {
            EnsureReadyAndTrack("DeleteLinkAlarmPCByPanel");
            try {
                ACDAL.BaseDB<LinkAlarmPCDB>.Instance.DeleteLinkAlarmPCByPanel(pnl);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "DeleteLinkAlarmPCByPanel", "GetInputPanel", 7502);
            }
        }

        public int InsertLinkAlarmPC(LinkAlarmPCInfo info)
        {
            EnsureReadyAndTrack("InsertLinkAlarmPC");
            try {
                // On success this returns the value produced by LinkAlarmPCDB.InsertLinkAlarmPC.
                return ACDAL.BaseDB<LinkAlarmPCDB>.Instance.InsertLinkAlarmPC(info);

            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "InsertLinkAlarmPC", "GetInputPanel", 7518);
            }

            // Failure sentinel, as in InsertInterlink: 0 means the insert threw and was logged.
            return 0;
        }

        public void UpdateLinkAlarmPC(LinkAlarmPCInfo info)
        {
            EnsureReadyAndTrack("UpdateLinkAlarmPC");
            try {
                // The whole info object is sent to the DAL, which decides which fields identify
                // the row.
                ACDAL.BaseDB<LinkAlarmPCDB>.Instance.UpdateLinkAlarmPC(info);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "UpdateLinkAlarmPC", "GetInputPanel", 7535);
            }
        }
        #endregion
        #endregion

        #region LinksPanel 
        /// <summary>
        /// Table LinkPanel
        /// </summary>

        #region LinkPanel
        public bool IsAlarmAlreadyDefine(Int32 iSource, Int32 iEvent, Int32 iPanel)
        {
            // Starts false, so any exception below makes the method report that the alarm is not
            // defined.
            var result = false;
            try {

                // Asks whether the source, event and panel combination already exists in the
                // links-panel table.
                result = ACDAL.BaseDB<LinksPanelDB>.Instance.IsAlarmAlreadyDefine(iSource, iEvent, iPanel);

            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "IsAlarmAlreadyDefine", "GetInputPanel", 7566);
            }
            // A true result is returned only when the DAL call completed and said so.
            return result;
        }

        public bool IsAlarmDefineInCurrentLink(Int32 iIdLink, Int32 iSource, Int32 iEvent, Int32 iPanel)
        {
            var result = false;
            try {

                // Same check as above but scoped to one link id, so the caller can tell a clash
                // with the link being edited from one with another link.
                result = ACDAL.BaseDB<LinksPanelDB>.Instance.IsAlarmDefineInCurrentLink(iIdLink, iSource, iEvent, iPanel);

            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "IsAlarmDefineInCurrentLink", "GetInputPanel", 7582);
            }
            return result;
        }

        public LinksPanelInfo GetLinkPanelByAlarmEvent(EventPanelInfo info)
        {
            EnsureReadyAndTrack("GetLinkPanelByAlarmEvent");
            try {
                // The event info object is passed whole to LinksPanelDB, which picks the fields to
                // match.
                return ACDAL.BaseDB<LinksPanelDB>.Instance.GetLinkPanelByAlarmEvent(info);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex, true, "GetLinkPanelByAlarmEvent", "GetInputPanel", 7597);
                // Retry-or-null rule again, so callers must handle null both for no matching link
                // and for a failed lookup.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetLinkPanelByAlarmEvent(info);
            }
        }
        #endregion
        #endregion
    }

    #endregion
}
