/*
 * Serves lookups and edits of inputs, input groups and input-panel command rows by forwarding each
 * call to the InputDB, InputGroupDB or InputPanelDB singleton. Every method first calls
 * EnsureReadyAndTrack with a looked-up string. It then wraps the forwarded call in a catch that
 * passes the exception, the same string and a per-method number to RILCommonDebug.ErrorLog.
 * Value-returning lookups may call themselves again after a failure, then fall back to null or 0.
 * Inserting, updating or deleting an input raises InputsUpdated for the affected panel.
 */
using System;
using System.Data.SqlClient;

using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;



using System.Data.Odbc;
using System.Data.OleDb;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server;

using Metrics.ConstantVariables;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders,
        ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel,
        ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IEmployeeUserField, IDownload, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm,
        IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone,
        IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous,
        IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak,
        ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus,
        IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup,
        IVehicleAccessGrpCameraTZ, ILPROutput  
    {

        #region Inputs

        // Returns whatever InputDB gives for this id; the outcome on failure is set by the shared
        // catch pattern below.
        public InOutInfo GetInputById(long id)
        {
            // This comes before the try, so an exception thrown here is not logged or retried by
            // this method and goes to the caller.
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36130));
            try
            {
                return InputDB.Instance.GetInputById(id);
            }
            catch (Exception ex)
            {
                // The last argument (6920 here) is different in each method, so a log entry can be
                // matched to its call site even where two methods share a lookup string.
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36130), Resources.CryptoHelper.LookupString(16914), 6920);
                // A retry happens only when GetCallerFunction(1) and GetCallerFunction(2) return
                // different values. When they are equal, control falls through to the null return
                // instead of calling the method again. Every value-returning lookup in this file
                // uses the same check.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    // The retry runs the whole method again, including EnsureReadyAndTrack. If it
                    // throws again, its own catch logs it and makes the same caller comparison.
                    return GetInputById(id);
                }
            }
            // Reached only after a caught failure that was not retried, so callers must treat null
            // as "lookup failed" and not as "no such input".
            return null;
        }

        // Looks an input up by its number on a panel, not by its row id; null means the lookup
        // failed.
        public string GetInputDescById(int inputnum, int pnlid)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36158));
            try
            {
                return InputDB.Instance.GetInputDescById(inputnum, pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36158), Resources.CryptoHelper.LookupString(16914), 6934);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetInputDescById(inputnum, pnlid);
                }
            }
            return null;
        }

        public InOutInfo[] GetInputs()
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36194));
            try
            {
                return InputDB.Instance.GetInputs();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36194), Resources.CryptoHelper.LookupString(16914), 6948);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetInputs();
                }
            }
            return null;
        }

        // Takes a panel id and returns the int array from InputDB as is; null after a failure.
        public int[] GetInput425MonitorByPanel(int idPanel)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36216));
            try
            {
                return InputDB.Instance.GetInput425MonitorByPanel(idPanel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36216), Resources.CryptoHelper.LookupString(16914), 6962);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetInput425MonitorByPanel(idPanel);
                }
            }
            return null;
        }
        
        public InOutInfo[] GetInputsByGroup(int grp)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36270));
            try
            {
                return InputDB.Instance.GetInputsByGroup(grp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36270), Resources.CryptoHelper.LookupString(16914), 6976);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetInputsByGroup(grp);
                }
            }
            return null;
        }

        // The types array and panel id are passed through unchanged. Any filtering on an empty or
        // null array is left to InputDB.
        public InOutInfo[] GetInputsByType(eInOutType[] types, int pnl)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36306));
            try
            {
                return InputDB.Instance.GetInputsByType(types, pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36306), Resources.CryptoHelper.LookupString(16914), 6990);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetInputsByType(types, pnl);
                }
            }
            return null;
        }

        /// <summary>
        /// Get doorID for an input
        /// </summary>
        public int GetDoorID(int id)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36340));
            try
            {
                // A successful lookup returns InputDB's value directly.
                return InputDB.Instance.GetDoorID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36340), Resources.CryptoHelper.LookupString(16914), 7004);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetDoorID(id);
                }
            }
            // After a failure that is not retried this returns 0, so a caller cannot tell a
            // failure apart from a door id InputDB might itself return as 0.
            return 0;
        }

        // Looks up from door to input, the reverse of GetDoorID; null after a failure.
        public InOutInfo GetInputByDoorId(int doorid)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36362));
            try
            {
                return InputDB.Instance.GetInputByDoorId(doorid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36362), Resources.CryptoHelper.LookupString(16914), 7018);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetInputByDoorId(doorid);
                }
            }
            return null;
        }

        // Forwards the status change only. Unlike UpdateInput, it raises no InputsUpdated, so
        // subscribers are not told about status-only changes.
        public void UpdateInputStatus(InOutInfo inout)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36398));
            try
            {
                InputDB.Instance.UpdateInputStatus(inout);
            }
            catch (Exception ex)
            {
                // Void methods make no retry; the exception is logged and swallowed, so the caller
                // cannot see that the write failed.
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36398), Resources.CryptoHelper.LookupString(16914), 7035);
            }
        }

        // The input is named by its number and its panel, matching GetInputDescById.
        public void DeleteInput(int inp, int pnl)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36436));
            try
            {
                // The delete runs before the event. An exception raised while the panel is looked
                // up or the event is raised is caught below, but the delete has already happened.
                InputDB.Instance.DeleteInput(inp, pnl);
                // GetPanelsById is this class's own wrapper. Its result becomes the event entity,
                // and OnInputsUpdated reads its ID.
                this.OnInputsUpdated(this.GetPanelsById(pnl));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36436), Resources.CryptoHelper.LookupString(16914), 7052);
            }
        }

        // Removes every input of one panel through InputDB, then sends one InputsUpdated event for
        // that panel, not one per input.
        public void DeleteInputByPanel(int pnl)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36462));
            try
            {
                InputDB.Instance.DeleteInputByPanel(pnl);
                this.OnInputsUpdated(this.GetPanelsById(pnl));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36462), Resources.CryptoHelper.LookupString(16914), 7069);
            }
        }

        // The panel for the event comes from info.IdPanel, so that field must name the input's
        // panel when this is called.
        public void InsertInput(InOutInfo info)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36502));
            try
            {
                InputDB.Instance.InsertInput(info);
                // Subscribers hear about the change only after InputDB.InsertInput returns without
                // throwing.
                this.OnInputsUpdated(this.GetPanelsById(info.IdPanel));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36502), Resources.CryptoHelper.LookupString(16914), 7086);
            }
        }

        // Same order as InsertInput: write through InputDB first, then raise InputsUpdated for
        // info.IdPanel's panel. A failure in either step is logged and swallowed.
        public void UpdateInput(InOutInfo info)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36528));
            try
            {
                InputDB.Instance.UpdateInput(info);
                this.OnInputsUpdated(this.GetPanelsById(info.IdPanel));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36528), Resources.CryptoHelper.LookupString(16914), 7103);
            }
        }

        // Handlers are added to and removed from inputsUpdatedHandler, the delegate field that
        // OnInputsUpdated reads.
        public event EventHandler<EntityEventArgs> InputsUpdated
        {
            // Delegate += builds a new combined delegate and stores it back. These accessors take
            // no lock.
            add { inputsUpdatedHandler += value; }
            remove { inputsUpdatedHandler -= value; }
        }

        // Raised by InsertInput, UpdateInput, DeleteInput and DeleteInputByPanel. The event args
        // carry the panel entity and its ID.
        private void OnInputsUpdated(BaseEntityInfo entity)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            EventHandler<EntityEventArgs> handler = inputsUpdatedHandler;
            if (handler != null)
            {
                // entity.ID is read here. If the panel lookup gave null, this throws, and the
                // calling method's catch logs it.
                handler(this, new EntityEventArgs(entity, entity.ID));
            }
        }

        #endregion

        #region InputsGroups

        // Input-group reads use the same log-and-maybe-retry pattern as the input reads, but go to
        // InputGroupDB.
        public GroupInfo[] GetInputGroups()
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36554));
            try
            {

                return InputGroupDB.Instance.GetInputGroups();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36554), Resources.CryptoHelper.LookupString(16914), 7129);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetInputGroups();
                }
            }
            return null;
        }

        public GroupInfo GetInputGroupsByID(int id)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36586));
            try
            {
                return InputGroupDB.Instance.GetInputGroupsByID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36586), Resources.CryptoHelper.LookupString(16914), 7143);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetInputGroupsByID(id);
                }
            }
            return null;
        }

        public GroupInfo[] GetInputGroupsByPanel(int pnl)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36626));
            try
            {
                return InputGroupDB.Instance.GetInputGroupsByPanel(pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36626), Resources.CryptoHelper.LookupString(16914), 7157);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetInputGroupsByPanel(pnl);
                }
            }
            return null;
        }


        // Input-group changes raise no InputsUpdated event; only InputDB changes do.
        public void DeleteInputGroup(int id)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36672));
            try
            {
                InputGroupDB.Instance.DeleteInputGroup(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36672), Resources.CryptoHelper.LookupString(16914), 7174);
            }
        }

        // Returns the int from InputGroupDB.InsertInputGroup on success.
        public int InsertInputGroup(GroupInfo info)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36708));
            int num;
            try
            {
                num = InputGroupDB.Instance.InsertInputGroup(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36708), Resources.CryptoHelper.LookupString(16914), 7192);
                // A failed insert yields 0 instead of retrying or rethrowing, so 0 is the only
                // sign of failure the caller gets.
                num = 0;
            }
            return num;
        }

        public void UpdateInputGroup(GroupInfo info)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36744));
            try
            {
                InputGroupDB.Instance.UpdateInputGroup(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36744), Resources.CryptoHelper.LookupString(16914), 7209);
            }
        }

        #endregion

        #region IOPanel

        // The three ints are handed to InputPanelDB.GetInputForCommand unchanged; this layer gives
        // them no meaning or range checks.
        public InOutPanelInfo[] GetInputForCommand(int temp, int pnl, int record)
        {
            EnsureReadyAndTrack(Resources.CryptoHelper.LookupString(36780));
            try
            {
                return InputPanelDB.Instance.GetInputForCommand(temp, pnl, record);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(36780), Resources.CryptoHelper.LookupString(16914), 7224);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    // Uses the same caller comparison as the other lookups. When no retry is made,
                    // the method returns null.
                    return GetInputForCommand(temp, pnl, record);
                }
            }
            return null;
        }

        #endregion
    }
}
