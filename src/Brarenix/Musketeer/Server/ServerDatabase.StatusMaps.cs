/*
 * Exposes the status-map operations, plus one time-attendance break lookup, on the server database
 * class by passing each call to the shared StatusMapsDB or TABreakDB instance reached through
 * BaseDB. Every method first calls EnsureReadyAndTrack with a name built from the reflected type
 * and the method name, then makes exactly one data-layer call inside a try. Read methods that fail
 * log through RILCommonDebug.ErrorLog, then either call themselves again or return null, depending
 * on a comparison of two caller-function values. Inserts return 0 or null on failure, while
 * deletes and updates log the exception and swallow it. This part of the class declares no fields.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Reflection;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Server
{
		public sealed partial class ServerDatabase :
        global::Brarenix.Musketeer.Server.ACDAL.IServerDB,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IAccessGrp,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IGeneralCComm,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IACComm,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ICards,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IDepartment,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IDoors,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHasAlarm,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IEmployees,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IEvent,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHoliday,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IMessage,
		global::Brarenix.Musketeer.Shared.ACCSInterface.INetworks,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IPanels,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IReaders,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITimeZone,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IOperator,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IAccReaderTZ,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IProtocol,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IAreaReader,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IAccessArea,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IStatusMap,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ISiteCode,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IInput,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IOutput,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IInputGroup,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IOutputGroup,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IInputPanel,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IOutputPanel,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ILinksPanel,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ILinkAlarmPC,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IAntipReader,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IGlobalAp,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ISlot,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IDownload,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IEmployeeUserField,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IBackup,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IRun,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IColor,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IUserField,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IUserFieldList,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ICompanyDetails,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IPanelFilter,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IAlarm,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IViTraxServer,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ICameraViTrax,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ICameraOptions,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ICameraSnapshots,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IReaderAccess,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IDoorWarning,
		global::Brarenix.Musketeer.Shared.ACCSInterface.INetworksDaylight,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IEventFilter,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxPanel,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxAutomationSettings,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxMessage,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxZone,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxEnrollment,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxDelays,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxAutoArming,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxSirens,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxGeneralSecurity,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxExtendedOption,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxCommunication,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxGprs,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxPrivateReporting,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxCentralStation,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxMiscellaneous,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxProtocol,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxSecurity,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHlxEvent,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHLXACLink,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHLXACLinkVideoPopup,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHLXDoorRemoteActivation,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHLXReaderRemoteActivation,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IUserGroupCarParking,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IExtraAction,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITASchedule,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITAPayment,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITABreak,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITATimegroup,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITAReaders,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITAReport,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITAPreview,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITAEvents,
        global::Brarenix.Musketeer.Shared.ACCSInterface.ITADetails,
        global::Brarenix.Musketeer.Shared.ACCSInterface.IReaderRuleData,
        global::Brarenix.Musketeer.Shared.ACCSInterface.IReaderFormat,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IReaderFormatRules,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IUserCardAndCardGroup,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ICardAutomations,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ICardClubDesign,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IUserStatus,
		global::Brarenix.Musketeer.Shared.ACCSInterface.IHikVisionServer,
        global::Brarenix.Musketeer.Shared.ACCSInterface.IHikVisionCamera,
        global::Brarenix.Musketeer.Shared.ACCSInterface.IInterlink,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ICardDesignField,
		global::Brarenix.Musketeer.Shared.ACCSInterface.ITimeKeeper,
        global::Brarenix.Musketeer.Shared.ACCSInterface.ISite,
        global::Brarenix.Musketeer.Shared.ACCSInterface.ILprServer,
        global::Brarenix.Musketeer.Shared.ACCSInterface.IVehicle,
        global::Brarenix.Musketeer.Shared.ACCSInterface.IVehicleManufactor,
        global::Brarenix.Musketeer.Shared.ACCSInterface.IVehicleType,
        global::Brarenix.Musketeer.Shared.ACCSInterface.IVehicleAccessGroup,
        global::Brarenix.Musketeer.Shared.ACCSInterface.IVehicleAccessGrpCameraTZ,
        global::Brarenix.Musketeer.Shared.ACCSInterface.ILPROutput
		{
			#region IStatusMap Members

			/// <summary>
			/// Get all map Items by map ID
			/// </summary>
			public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo[] GetStatusMapItemByStatusMapID(int id)
			{
				// The tracking name comes from MethodBase.GetCurrentMethod, so it reads as the
				// reflected type's name, a dot and this method's name, and renaming the method
				// changes the string passed on. The call sits before the try, so anything
				// EnsureReadyAndTrack throws is not logged here and reaches the caller directly.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				// The try covers only the data-layer call, so the catch below handles data-layer
				// failures alone.
				try
				{
					// BaseDB<StatusMapsDB>.Instance is read on every call instead of being cached
					// here. The id passes through unchanged, and the item array comes back exactly
					// as the data layer built it.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapItemByStatusMapID(id);
				}
				catch (Exception exception)
				{
					// Each method in this file passes its own name, the label "Tables_DB" and a
					// different number to ErrorLog, so log entries from these wrappers can be told
					// apart.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11818);
					// If GetCallerFunction(1) and GetCallerFunction(2) differ, the method calls
					// itself with the same id. That repeats EnsureReadyAndTrack and, on another
					// failure, makes this same test inside the nested call. If they match, null is
					// returned, so callers must be ready for a null array rather than an
					// exception.
					return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapItemByStatusMapID(id) : null;
				}
			}

			/// <summary>
			/// Get all map Items by map ID and all ites parent
			/// </summary>
			public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo[] GetStatusMapItemRecursive(int id)
			{
				// Tracking comes before the try here too, so a failure in EnsureReadyAndTrack
				// bypasses this method's logging.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The id goes to the data layer's GetStatusMapItemRecursive, which builds the
					// whole result. This wrapper adds no walking of parents of its own.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapItemRecursive(id);
				}
				catch (Exception exception)
				{
                    // Logged under this method's own name and number, separate from the
                    // non-recursive item lookup above.
                    RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11832);
					// Same retry-or-null rule as the item lookup. A null here means the catch
					// ended without a result, not that the map has no items.
					return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapItemRecursive(id) : null;
				}
			}

			/// <summary>
			/// Get all status map with out background image (only href) this is status map for tree.
			/// </summary>
			public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMaps()
			{
				// Takes no argument, so the tracking name alone identifies the call in the trace.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// Returns the data layer's array of all status maps unchanged. No filtering or
					// sorting happens in this wrapper.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMaps();
				}
				catch (Exception exception)
				{
					// The exception is logged before any retry decision, so a call that is retried
					// leaves a log entry for the first failure.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11846);
					// The retry call passes no arguments. When the caller comparison matches, the
					// tree source gets null instead of an empty array.
					return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMaps() : null;
				}
			}

			/// <summary>
			/// Get a status map's background image by it's id.
			/// </summary>
			public byte[] GetStatusMapBackroundImage(int id)
			{
				// Tracked like the other readers. Image reads and map reads share the same entry
				// check.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The raw image bytes are returned as the data layer gives them, with no
					// copying or size check here.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapBackroundImage(id);
				}
				catch (Exception exception)
				{
					// Image-read failures are logged with their own number, apart from the
					// map-record readers.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11859);
					// On failure the result is either a repeated call with the same id or null. A
					// null from this catch looks the same as any null the data layer might return,
					// so callers should test for null before using the bytes.
					return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapBackroundImage(id) : null;
				}
			}

            /// <summary>
            /// Get a status map by it's id.
            /// </summary>
            public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo GetStatusMapsByID(int id)
            {
                // Same entry tracking as the array readers, for a single-record lookup.
                EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
                try
                {
                    // Returns a single StatusMapInfo for the id, as produced by the data layer.
                    return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapsByID(id);
                }
                catch (Exception exception)
                {
                    // Logged under GetStatusMapsByID with its own number.
                    RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11873);
                    // A single record falls back to null, not an empty object, when the caller
                    // comparison matches.
                    return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapsByID(id) : null;
                }
            }

            /// <summary>
            /// Get a status map by it's id and exapnd if opened or not
            /// </summary>
            public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo GetStatusMapByOperId(int id, int operid)
            {
                // Tracks the call before reading a map for a given operator.
                EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
                try
                {
                    // Both id and operid are forwarded in this order. The two are plain ints, so
                    // swapping them at a call site compiles and silently asks for the wrong map or
                    // operator.
                    return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapByOperId(id, operid);
                }
                catch (Exception exception)
                {
                    // The log entry carries the method name but not the id or operid, so only the
                    // exception says which request failed.
                    RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11887);
                    // The retry repeats the call with the same id and operid pair.
                    return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapByOperId(id, operid) : null;
                }
            }

            /// <summary>
            /// Get a status map by it's id. and expand it.
            /// </summary>
            public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo GetStatusMapRenewed(int id, int operid)
            {
                // Shares its signature with GetStatusMapByOperId but is tracked and logged under
                // its own name.
                EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
                try
                {
                    // Passes the same id and operid pair to a different data-layer method,
                    // GetStatusMapRenewed. What differs between the two results is decided there,
                    // not here.
                    return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapRenewed(id, operid);
                }
                catch (Exception exception)
                {
                    // Has its own log number, so failures here are not confused with
                    // GetStatusMapByOperId.
                    RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11901);
                    // Retries with the same pair, or returns null.
                    return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapRenewed(id, operid) : null;
                }
            }

			/// <summary>
			/// Get the status maps under a parent map.
			/// </summary>
			public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMapsByMapParentID(int id)
			{
				// Tracks the call before listing the children of a parent map.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The id is the parent map's id, and the array returned holds the maps under
					// it as the data layer selects them.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapsByMapParentID(id);
				}
				catch (Exception exception)
				{
					// Child-list failures are logged separately from single-map failures.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11915);
					// A null here comes from the catch, so callers should not read it as "this
					// parent has no children" without checking.
					return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapsByMapParentID(id) : null;
				}
			}

            // Combines the parent-id lookup with an operator id. Both ints are forwarded unchanged
            // to the data-layer method of the same name, with the same tracking, logging and retry
            // rules as the other readers.
            public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMapsByMapParentIDByOperId(int id, int operid)
            {
                EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
                try
                {
                    // The argument order is id then operid, matching GetStatusMapByOperId.
                    return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapsByMapParentIDByOperId(id, operid);
                }
                catch (Exception exception)
                {
                    RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11929);
                    // Retries with both arguments, or returns null.
                    return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapsByMapParentIDByOperId(id, operid) : null;
                }
            }

			// Like the parent-id lookup, but a getdetails flag is passed straight through to the
			// data layer. Any difference in the result for true or false is produced there.
			public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMapsAndDetailsByMapParentID(int id, bool getdetails)
			{
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The flag is forwarded as is, and the wrapper never inspects it.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapsAndDetailsByMapParentID(id, getdetails);
				}
				catch (Exception exception)
				{
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11943);
					// The retry keeps the same getdetails value, so a repeated call asks for the
					// same level of detail.
					return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapsAndDetailsByMapParentID(id, getdetails) : null;
				}
			}
			/// <summary>
			/// This is for reporting.
			/// Get a status map and map's childes reqursivly.
			/// </summary>
			public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMapsReqursiveByMapParentID(int id)
			{
				// Tracks the call before a recursive child walk done by the data layer.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// Depth and order of the returned maps come from
					// StatusMapsDB.GetStatusMapsReqursiveByMapParentID. This wrapper only passes
					// the id.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapsReqursiveByMapParentID(id);
				}
				catch (Exception exception)
				{
					// Logged with the misspelled method name exactly as declared, since the text
					// comes from reflection.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11957);
					// Same retry-or-null rule. A report built from this result needs to handle
					// null.
					return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapsReqursiveByMapParentID(id) : null;
				}
			}

			/// <summary>
			/// Get Statrus MapStatuses
			/// </summary>
			/// <param name="id">Status map id</param>
			public Dictionary<int, eInOutStatus> GetStatusMapStatuses(int id)
			{
				// Tracks the status read for one map.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// Returns the data layer's dictionary from int keys to eInOutStatus values
					// unchanged.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.GetStatusMapStatuses(id);
				}
				catch (Exception exception)
				{
					// Status-read failures get their own log number.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11971);
					// On failure the result is either a repeated call or null, never an empty
					// dictionary, so callers must test for null before enumerating.
					return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetStatusMapStatuses(id) : null;
				}
			}

			/// <summary>
			/// Delete status map
			/// </summary>
			public void DeleteStatusMap(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo info)
			{
				// Delete takes the whole StatusMapInfo instead of an id, and the data layer
				// decides which fields identify the row.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// No value comes back, so a successful delete and a logged failure look the
					// same to the caller.
					global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.DeleteStatusMap(info);
				}
				catch (Exception exception)
				{
					// The exception is logged and dropped, with no retry. Callers that need
					// confirmation have to read the map again afterwards.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 11988);
				}
			}

			/// <summary>
			/// Delete Map Item By ID
			/// </summary>
			public void DeleteStatusMapItem(int id)
			{
				// Tracks the removal of a single map item.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The id here is the item's own id, not the map's id.
					// DeleteStatusMapItemsByStatusMapID takes the map's id instead.
					global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.DeleteStatusMapItem(id);
				}
				catch (Exception exception)
				{
					// Logged and swallowed like the other writes, and not retried.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 12004);
				}
			}

			/// <summary>
			/// Delete Map Item by Status Map ID
			/// </summary>
			public void DeleteStatusMapItemsByStatusMapID(int id)
			{
				// Tracks the removal of all items under one map.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The id is the owning map's id, so every item the data layer links to that
					// map is targeted in one call.
					global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.DeleteStatusMapItemsByStatusMapID(id);
				}
				catch (Exception exception)
				{
					// A failure is logged and swallowed, so the caller cannot tell whether any
					// items were removed.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 12020);
				}
			}

			/// <summary>
			/// new Stratus Map
			/// </summary>
			public int InsertStatusMap(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo info)
			{
				// Tracks the creation of a map.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// Returns the int produced by the data layer's InsertStatusMap.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.InsertStatusMap(info);
				}
				catch (Exception exception)
				{
					// Insert failures are logged and not retried.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 12036);
					// After a failure the caller gets 0 and no exception, so 0 is the only failure
					// signal from this method.
					return 0;
				}
			}




			/// <summary>
			/// New status map item
			/// </summary>
			public int InsertStatusMapItem(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo info)
			{
				// Tracks the creation of a single map item.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The int result comes straight from the data layer's InsertStatusMapItem.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.InsertStatusMapItem(info);
				}
				catch (Exception exception)
				{
					// Logged under this method's own number, and not retried.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 12053);
					// As with InsertStatusMap, 0 is what a caller sees after a failure.
					return 0;
				}
			}



			// Inserts a batch of items for the map given by mapID and returns the array the data
			// layer hands back. Unlike the single inserts, failure is reported as null rather than
			// 0.
			public global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo[] InsertStatusMapItems(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo[] infos, int mapID)
			{
				// Tracks one call for the whole batch, not one per item.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// Both the infos array and mapID are forwarded unchanged. How each item is
					// tied to the map is decided in StatusMapsDB.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.InsertStatusMapItems(infos, mapID);
				}
				catch (Exception exception)
				{
					// The exception is logged once, and there is no retry for this write.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 12070);
					// Null is returned whether none or only some of the items were stored before
					// the failure. This wrapper cannot tell which.
					return null;
				}
			}

			/// <summary>
			/// Set Status Map Background Image
			/// </summary>
			public int SetImage(int id, byte[] buff)
			{
				// Tracks the image write before the try, like the other writes.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The id and the raw byte buffer go to the data layer's SetImage, and its int
					// result is returned unchanged.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.SetImage(id, buff);
				}
				catch (Exception exception)
				{
					// Image-write failures are logged under their own number.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 12087);
					// 0 signals a failure to the caller, with no exception and no retry.
					return 0;
				}
			}

			/// <summary>
			/// Update
			/// </summary>
			public void UpdateStatusMap(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo info)
			{
				// Tracks the map update.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The whole StatusMapInfo is passed, so which columns change is decided by
					// StatusMapsDB.UpdateStatusMap.
					global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.UpdateStatusMap(info);
				}
				catch (Exception exception)
				{
					// The failure is logged and swallowed, and the caller gets no sign that the
					// update did not happen.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 12104);
				}
			}

			/// <summary>
			/// Update
			/// </summary>
			public void UpdateStatusMapItem(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo info)
			{
				// Tracks the item update.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// The whole StatusMapItemInfo is forwarded to UpdateStatusMapItem.
					global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.StatusMapsDB>.Instance.UpdateStatusMapItem(info);
				}
				catch (Exception exception)
				{
					// Logged and swallowed like UpdateStatusMap, with no retry.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 12120);
				}
			}
		#endregion

		#region TABreak
			// Lists all time-attendance breaks through the TABreakDB instance, using the same
			// entry tracking as the status-map readers.
			public global::Brarenix.Musketeer.Shared.ACEntities.TABreakInfo[] GetBreaks()
			{
				// The tracking name is built from reflection here as well, so it names GetBreaks.
				EnsureReadyAndTrack(MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name);
				try
				{
					// BaseDB<TABreakDB>.Instance is a separate data-layer type from the
					// StatusMapsDB used above, reached in the same way.
					return global::Brarenix.Musketeer.Server.ACDAL.BaseDB<global::Brarenix.Musketeer.Server.ACDAL.TABreakDB>.Instance.GetBreaks();
				}
				catch (Exception exception)
				{
					// Logged with the same "Tables_DB" label as the status-map methods, with its
					// own number.
					RILCommonDebug.ErrorLog(exception, true, MethodBase.GetCurrentMethod().ReflectedType + "." + MethodBase.GetCurrentMethod().Name, "Tables_DB", 12135);
					// The same caller comparison chooses between calling GetBreaks again and
					// returning null, so callers must accept a null array.
					return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetBreaks() : null;
				}
			}
        #endregion
    }
}
