/*
 * Serves the time-and-attendance part of the server's data interface: breaks, payments, report
 * previews, preview details and event computation. Every method first calls EnsureReadyAndTrack
 * with a string taken from CryptoHelper.LookupString. It then forwards its arguments unchanged to
 * the Instance of a data class (TABreakDB, TAPaymentDB, TAPreviewDB, TADetailDB or TAEventsDB) and
 * returns that result. Any exception is logged through RILCommonDebug.ErrorLog and not rethrown.
 * Read methods may then retry by calling themselves and return null when they stop retrying;
 * inserts fall back to 0, and void methods just return.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;


namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase: IServerDB, IAccessGrp, IGeneralCComm, IACComm,  ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, 
                                  IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, 
                                  IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, 
				                  ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList,
                                  ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning,
                                  INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, 
                                  IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, 
                                  IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking,
                                  IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData,
                                  IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera,
                                  IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup,
                                  IVehicleAccessGrpCameraTZ, ILPROutput
                                      
    {
        // Fetches one break by its id. If the data call throws, the retry path below may run the
        // same lookup again before null is returned.
        public TABreakInfo GetBreakById(int IdBreak)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48062));

            try
            {
                return TABreakDB.Instance.GetBreakById(IdBreak);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                // Retries by calling itself with the same id only when GetCallerFunction(1) and
                // GetCallerFunction(2) report different callers. The recursion ends either on a
                // successful read or once the two reported callers match, and each failed attempt
                // is logged first.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetBreakById(IdBreak);
                }

                // Reached when the read threw and no retry was taken, so callers must check for
                // null.
                return null;
            }
        }

        // eLevel arrives as a raw byte here, while the payment counterpart takes an eTAHourLevel.
        // It is passed to TABreakDB without any range check.
        public TABreakInfo GetBreakBySchedule(int IdSchedule, byte eLevel)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48090));

            try
            {
                return TABreakDB.Instance.GetBreakBySchedule(IdSchedule, eLevel);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                // Uses the same retry rule as GetBreakById, passing both arguments again
                // unchanged.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetBreakBySchedule(IdSchedule, eLevel);
                }

                return null;
            }
        }

        // Returns every break TABreakDB gives for the schedule as an array. Returns null after a
        // failed read that is not retried.
        public TABreakInfo[] GetBreaksBySchedule(int IdSchedule)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48130));

            try
            {
                return TABreakDB.Instance.GetBreaksBySchedule(IdSchedule);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetBreaksBySchedule(IdSchedule);
                }

                return null;
            }
        }

        // info is an int handed straight to the delete. A failure is only logged, so the caller
        // cannot tell whether the delete took effect.
        public void DeleteBreak(int info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48172));

            try
            {
                BaseDB<TABreakDB>.Instance.DeleteBreak(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }
        }

        // Write methods have no retry path. A thrown insert is logged, and 0 comes back instead of
        // TABreakDB's result.
        public int InsertBreak(TABreakInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48198));

            try
            {
                return TABreakDB.Instance.InsertBreak(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }

            // Runs only after an exception, because the try block returns on success.
            return 0;
        }

        // A failed update is logged and swallowed, and nothing is returned to signal it.
        public void UpdateBreak(TABreakInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48224));

            try
            {
                TABreakDB.Instance.UpdateBreak(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }
        }

        // IdPreview is a long, unlike the int ids elsewhere in this file, and goes to TADetailDB
        // unchanged.
        public TADetailsInfo[] GetDetailByPreview(long IdPreview)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48250));

            try
            {
                return TADetailDB.Instance.GetDetailByPreview(IdPreview);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    // The retry recursion follows the same caller-frame comparison as the break
                    // lookups.
                    return GetDetailByPreview(IdPreview);
                }

                return null;
            }
        }

        // Returns a DataSet for the report id rather than entity objects. Returns null after a
        // failed read that is not retried.
        public DataSet GetTAPreviewDS(int IdReport)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48290));

            try
            {
                return TAPreviewDB.Instance.GetTAPreviewDS(IdReport);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetTAPreviewDS(IdReport);
                }

                return null;
            }
        }

        // Has the same shape and retry rule as GetTAPreviewDS, but asks TAPreviewDB for the
        // absence data set.
        public DataSet GetTAPreviewAbsenceDS(int IdReport)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48322));

            try
            {
                return TAPreviewDB.Instance.GetTAPreviewAbsenceDS(IdReport);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetTAPreviewAbsenceDS(IdReport);
                }

                return null;
            }
        }

        // Writes one edited detail back through TADetailDB. Errors show up only in the log.
        public void UpdateDetailGrid(TADetailsInfo Detail)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48368));

            try
            {
                TADetailDB.Instance.UpdateDetailGrid(Detail);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }
        }

        // Hands the report settings and employee array to TAEventsDB. Because the method is void,
        // a failure during the computation is visible only in the error log.
        public void ComputeTAEvents(TAReportInfo _reportInfo, EmployeeInfo[] empInfos)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48404));

            try
            {
                TAEventsDB.Instance.ComputeTAEvents(_reportInfo, empInfos);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }
        }

        // Takes no filter and returns the array from TAPaymentDB.GetPayments. Returns null once a
        // failure is not retried.
        public TAPaymentInfo[] GetPayments()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48438));

            try
            {
                return TAPaymentDB.Instance.GetPayments();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    // Calls itself with no arguments, so a retry repeats exactly the same request.
                    return GetPayments();
                }

                return null;
            }
        }

        // Looks up one payment by id, with the same log-then-maybe-retry handling as the other
        // reads.
        public TAPaymentInfo GetPaymentById(int IdPayment)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48464));

            try
            {
                return TAPaymentDB.Instance.GetPaymentById(IdPayment);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetPaymentById(IdPayment);
                }

                return null;
            }
        }

        // The level is typed eTAHourLevel here, whereas GetBreakBySchedule takes the level as a
        // byte.
        public TAPaymentInfo GetPaymentBySchedule(int IdSchedule, eTAHourLevel eLevel)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48496));

            try
            {
                return TAPaymentDB.Instance.GetPaymentBySchedule(IdSchedule, eLevel);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    // The retry passes the schedule id and level again unchanged.
                    return GetPaymentBySchedule(IdSchedule, eLevel);
                }

                return null;
            }
        }

        // Returns the array of payments TAPaymentDB gives for the schedule, or null after a failed
        // read that is not retried.
        public TAPaymentInfo[] GetPaymentsBySchedule(int IdSchedule)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48540));

            try
            {
                return TAPaymentDB.Instance.GetPaymentsBySchedule(IdSchedule);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetPaymentsBySchedule(IdSchedule);
                }

                return null;
            }
        }

        // info is an int passed directly to TAPaymentDB.DeletePayment. A thrown delete is logged
        // only.
        public void DeletePayment(int info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48586));

            try
            {
                TAPaymentDB.Instance.DeletePayment(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }
        }

        // Returns TAPaymentDB's insert result, or 0 when the insert throws.
        public int InsertPayment(TAPaymentInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48616));

            try
            {
                return TAPaymentDB.Instance.InsertPayment(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }

            return 0;
        }

        // A failed payment update is logged and swallowed with no return value.
        public void UpdatePayment(TAPaymentInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48646));

            try
            {
                TAPaymentDB.Instance.UpdatePayment(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }
        }

        // Passes the report and employee array to TAPreviewDB.InsertPreview and returns its int
        // result. Returns 0 if that call throws, with no retry.
        public int InsertPreview(TAReportInfo reportInfo, EmployeeInfo[] empInfos)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48676));

            try
            {
                return TAPreviewDB.Instance.InsertPreview(reportInfo, empInfos);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }

            return 0;
        }

        // A failed preview update is logged only.
        public void UpdatePreview(TAPreviewInfo Preview)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48706));

            try
            {
                TAPreviewDB.Instance.UpdatePreview(Preview);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }
        }

        // Filters by both report and user. On failure the retry repeats both ids before null is
        // returned.
        public TAPreviewInfo[] GetPreviewByUser(int IdReport, int IdUser)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48736));

            try
            {
                return TAPreviewDB.Instance.GetPreviewByUser(IdReport, IdUser);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetPreviewByUser(IdReport, IdUser);
                }

                return null;
            }
        }

        // Removes by report id through TAPreviewDB. A failure is logged only, so the caller cannot
        // tell whether anything was deleted.
        public void DeletePreviewByReport(int IdReport)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(48772));

            try
            {
                TAPreviewDB.Instance.DeletePreviewByReport(IdReport);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp, true);
            }
        }
    }
}
