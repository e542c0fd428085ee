/*
 * Exposes the server's output-related database operations as thin wrappers over data-access
 * singletons for operators, output groups, LPR outputs, output panels and outputs. Each method
 * first calls EnsureReadyAndTrack with an operation label from CryptoHelper.LookupString, then
 * forwards its arguments unchanged to the matching BaseDB<T>.Instance object, which does all the
 * storage work. No state is held here. Exceptions never leave these methods: each one is logged
 * through RILCommonDebug.ErrorLog. After logging, query methods either retry through a
 * caller-frame check or return null, the group insert returns 0, and void methods return as if
 * they had succeeded.
 */
using System;
using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        /// <summary>
        /// Forwards the operator record and the pass flag unchanged to OperatorsDB, which decides
        /// what pass changes. A failure is logged and swallowed, so the caller cannot tell a failed
        /// update from a successful one.
        /// </summary>
        public void UpdateOperator(OperatorInfo info, bool pass)
        {
            // The same looked-up label is used again in the catch block, so the readiness call and
            // any error log entry name the same operation.
            EnsureReadyAndTrack(CryptoHelper.LookupString(40630));
            try
            {
                BaseDB<OperatorsDB>.Instance.UpdateOperator(info, pass);
            }
            catch (Exception ex)
            {
                // The arguments are the exception, a true flag, this method's label, a second
                // string shared by every method here, and an integer that differs per method, so
                // each log entry can be traced to one wrapper.
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40630), CryptoHelper.LookupString(16914), 8873);
            }
        }

        /// <summary>
        /// Returns every output group known to OutputGroupDB, or, after a failure, the result of
        /// the retry below.
        /// </summary>
        public GroupInfo[] GetOutputGroup()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(40662));
            try
            {
                return BaseDB<OutputGroupDB>.Instance.GetOutputGroups();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40662), CryptoHelper.LookupString(16914), 8888);
                // On failure, the method calls itself again when the caller frames reported at
                // depths 1 and 2 differ, and otherwise returns null. How many attempts happen
                // therefore depends on what GetCallerFunction reports inside the recursive call.
                // For example, if GetOutputGroup throws, the client gets the value of a second
                // GetOutputGroup call. If that call also throws, its own check chooses between
                // another attempt and null.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputGroup() : null;
            }
        }

        /// <summary>
        /// Looks up a single output group by id. A null result can come from the DB layer itself or
        /// from the failure path, and the caller cannot tell which.
        /// </summary>
        public GroupInfo GetOutputGroupsByID(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(40694));
            try
            {
                return BaseDB<OutputGroupDB>.Instance.GetOutputGroupsByID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40694), CryptoHelper.LookupString(16914), 8902);
                // Uses the same bounded self-retry as the other queries, with id passed through
                // unchanged on the second attempt.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputGroupsByID(id) : null;
            }
        }

        /// <summary>
        /// Returns the output groups that OutputGroupDB associates with panel pnl.
        /// </summary>
        public GroupInfo[] GetOutputGroupsByPanel(int pnl)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(40736));
            try
            {
                return BaseDB<OutputGroupDB>.Instance.GetOutputGroupsByPanel(pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40736), CryptoHelper.LookupString(16914), 8916);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputGroupsByPanel(pnl) : null;
            }
        }

        /// <summary>
        /// Deletes the given group through OutputGroupDB. The DB layer decides which fields of info
        /// identify the row.
        /// </summary>
        public void DeleteOutputGroup(GroupInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(40784));
            try
            {
                BaseDB<OutputGroupDB>.Instance.DeleteOutputGroup(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40784), CryptoHelper.LookupString(16914), 8933);
            }
        }

        /// <summary>
        /// Returns whatever integer OutputGroupDB.InsertOutputGroup produces for the new group.
        /// </summary>
        public int InsertOutputGroup(GroupInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(40822));
            try
            {
                return BaseDB<OutputGroupDB>.Instance.InsertOutputGroup(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40822), CryptoHelper.LookupString(16914), 8949);
                // A failed insert yields 0 instead of an exception. This value is the only failure
                // signal a caller receives here.
                return 0;
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, as in the other void wrappers, so an update that did
        /// not happen returns normally.
        /// </summary>
        public void UpdateOutputGroup(GroupInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(40860));
            try
            {
                BaseDB<OutputGroupDB>.Instance.UpdateOutputGroup(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40860), CryptoHelper.LookupString(16914), 8966);
            }
        }

        /// <summary>
        /// Returns the LPR output rows for one camera id.
        /// </summary>
        public LPROutputInfo[] GetLPROutputByLPRCameraId(int LPRCameraId)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(40898));
            try
            {
                return BaseDB<LPROutputDB>.Instance.GetLPROutputByLPRCameraId(LPRCameraId);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40898), CryptoHelper.LookupString(16914), 8981);
                // On the retry path, LPRCameraId is forwarded again unchanged.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetLPROutputByLPRCameraId(LPRCameraId) : null;
            }
        }

        /// <summary>
        /// Passes the whole array to LPROutputDB in a single call. Any per-element handling, and
        /// what happens on an empty or null array, is decided there.
        /// </summary>
        public void InsertLPROutput(LPROutputInfo[] LPROutput)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(40952));
            try
            {
                BaseDB<LPROutputDB>.Instance.InsertLPROutput(LPROutput);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40952), CryptoHelper.LookupString(16914), 8998);
            }
        }

        /// <summary>
        /// outnum is forwarded unchanged as the only argument to DeleteLPROutputByPanelId.
        /// </summary>
        public void DeleteLPROutputByPanelId(int outnum)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(40986));
            try
            {
                BaseDB<LPROutputDB>.Instance.DeleteLPROutputByPanelId(outnum);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(40986), CryptoHelper.LookupString(16914), 9014);
            }
        }

        /// <summary>
        /// outnum is forwarded unchanged as the only argument to DeleteLPROutputbyCameraId. The
        /// method differs from the previous one only in which DB method it calls.
        /// </summary>
        public void DeleteLPROutputbyCameraId(int outnum)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41038));
            try
            {
                BaseDB<LPROutputDB>.Instance.DeleteLPROutputbyCameraId(outnum);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41038), CryptoHelper.LookupString(16914), 9030);
            }
        }

        /// <summary>
        /// All three integers, tmp, pnl and record, go through to OutputPanelDB.GetOutputForCommand
        /// unchanged. Their meaning is defined by that method.
        /// </summary>
        public InOutPanelInfo[] GetOutputForCommand(int tmp, int pnl, int record)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41092));
            try
            {
                return BaseDB<OutputPanelDB>.Instance.GetOutputForCommand(tmp, pnl, record);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41092), CryptoHelper.LookupString(16914), 9045);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputForCommand(tmp, pnl, record) : null;
            }
        }

        /// <summary>
        /// Forwards to OutputPanelDB.GetOutputPanels, the plural form, and returns every output
        /// panel row.
        /// </summary>
        public InOutPanelInfo[] GetOutputPanel()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41134));
            try
            {
                return BaseDB<OutputPanelDB>.Instance.GetOutputPanels();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41134), CryptoHelper.LookupString(16914), 9059);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputPanel() : null;
            }
        }

        /// <summary>
        /// Filters output panel rows by group grp in the DB layer.
        /// </summary>
        public InOutPanelInfo[] GetOutputPanelByGroup(int grp)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41166));
            try
            {
                return BaseDB<OutputPanelDB>.Instance.GetOutputPanelByGroup(grp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41166), CryptoHelper.LookupString(16914), 9073);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputPanelByGroup(grp) : null;
            }
        }

        /// <summary>
        /// The parameter order is pnl then grp, and it is kept the same in the forwarded call.
        /// </summary>
        public InOutPanelInfo[] GetOutputPanelByGroupPanel(int pnl, int grp)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41212));
            try
            {
                return BaseDB<OutputPanelDB>.Instance.GetOutputPanelByGroupPanel(pnl, grp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41212), CryptoHelper.LookupString(16914), 9087);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputPanelByGroupPanel(pnl, grp) : null;
            }
        }

        /// <summary>
        /// Forwards to GetOutputPanelsByPanel, the plural form, for rows of panel pnl.
        /// </summary>
        public InOutPanelInfo[] GetOutputPanelByPanel(int pnl)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41268));
            try
            {
                return BaseDB<OutputPanelDB>.Instance.GetOutputPanelsByPanel(pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41268), CryptoHelper.LookupString(16914), 9101);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputPanelByPanel(pnl) : null;
            }
        }

        /// <summary>
        /// Deletes by outnum through OutputPanelDB. Failures are logged only.
        /// </summary>
        public void DeleteOutputPanel(int outnum)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41314));
            try
            {
                BaseDB<OutputPanelDB>.Instance.DeleteOutputPanel(outnum);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41314), CryptoHelper.LookupString(16914), 9118);
            }
        }

        /// <summary>
        /// Removes the output panel rows for panel pnl through
        /// OutputPanelDB.DeleteOutputPanelByPanel.
        /// </summary>
        public void DeleteOutputPanelByPanel(int pnl)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41352));
            try
            {
                BaseDB<OutputPanelDB>.Instance.DeleteOutputPanelByPanel(pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41352), CryptoHelper.LookupString(16914), 9135);
            }
        }

        /// <summary>
        /// Nothing is returned here, so a caller does not learn any key the DB layer assigns.
        /// </summary>
        public void InsertOutputPanel(InOutPanelInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41404));
            try
            {
                BaseDB<OutputPanelDB>.Instance.InsertOutputPanel(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41404), CryptoHelper.LookupString(16914), 9151);
            }
        }

        /// <summary>
        /// Sends both the insert and delete arrays in one call. Whether they are applied together
        /// or in which order is decided by OutputPanelDB.ChangeOutputPanels.
        /// </summary>
        public void ChangeOutputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41442));
            try
            {
                BaseDB<OutputPanelDB>.Instance.ChangeOutputPanels(insert, delete);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41442), CryptoHelper.LookupString(16914), 9167);
            }
        }

        /// <summary>
        /// Takes a long id, unlike the int keys used elsewhere in this file, and passes it through
        /// as is.
        /// </summary>
        public InOutInfo GetOutputById(long id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41482));
            try
            {
                return BaseDB<OutputDB>.Instance.GetOutputById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41482), CryptoHelper.LookupString(16914), 9182);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputById(id) : null;
            }
        }

        /// <summary>
        /// Returns the description for output number outputnum on panel pnlid. A null may mean that
        /// the lookup failed.
        /// </summary>
        public string GetOutputDescById(int outputnum, int pnlid)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41512));
            try
            {
                return BaseDB<OutputDB>.Instance.GetOutputDescById(outputnum, pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41512), CryptoHelper.LookupString(16914), 9196);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputDescById(outputnum, pnlid) : null;
            }
        }

        /// <summary>
        /// Returns every output known to OutputDB. The method ends with the same
        /// log-then-retry-or-null path as the other queries.
        /// </summary>
        public InOutInfo[] GetOutputs()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41550));
            try
            {
                return BaseDB<OutputDB>.Instance.GetOutputs();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41550), CryptoHelper.LookupString(16914), 9210);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputs() : null;
            }
        }
    }
}
