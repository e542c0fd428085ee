/*
 * Part of the server database class. It covers two jobs: backup, import, restart, shrink and copy
 * notifications, and camera options and snapshots. The notifications are events whose handlers are
 * added and removed without locks, and private Raise methods fire them. The camera methods follow
 * one pattern: call EnsureReadyAndTrack with a looked-up string, pass the call to the
 * CameraOptionsDB or CameraSnapshotsDB singleton, and log any exception through
 * RILCommonDebug.ErrorLog. On failure, read methods may call themselves once more, depending on a
 * RILCommonDebug.GetCallerFunction comparison, and otherwise return null. Write methods swallow
 * the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Security;
using System.Security.AccessControl;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.ACDAL;
using System.Linq.Expressions;
using System.Data.SqlClient;
using Brarenix.Musketeer.Shared;
using System.Reflection.Emit;
using System.Threading;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using System.Security.Principal;
using Brarenix.Musketeer.Shared.ACEntities;
using Resources;
using ACCSInterface = Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : ACDAL.IServerDB, ACCSInterface.IAccessGrp, ACCSInterface.IGeneralCComm, ACCSInterface.IACComm,
        ACCSInterface.ICards, ACCSInterface.IDepartment, ACCSInterface.IDoors,
        ACCSInterface.IHasAlarm, ACCSInterface.IEmployees, ACCSInterface.IEvent, ACCSInterface.IHoliday,
        ACCSInterface.IMessage, ACCSInterface.INetworks, ACCSInterface.IPanels,
        ACCSInterface.IReaders, ACCSInterface.ITimeZone, ACCSInterface.IOperator,
        ACCSInterface.IAccReaderTZ, ACCSInterface.IProtocol, ACCSInterface.IAreaReader,
        ACCSInterface.IAccessArea, ACCSInterface.IStatusMap, ACCSInterface.ISiteCode,
        ACCSInterface.IInput, ACCSInterface.IOutput, ACCSInterface.IInputGroup,
        ACCSInterface.IOutputGroup, ACCSInterface.IInputPanel, ACCSInterface.IOutputPanel,
        ACCSInterface.ILinksPanel, ACCSInterface.ILinkAlarmPC, ACCSInterface.IAntipReader,
        ACCSInterface.IGlobalAp, ACCSInterface.ISlot, ACCSInterface.IDownload,
        ACCSInterface.IEmployeeUserField, ACCSInterface.IBackup, ACCSInterface.IRun,
        ACCSInterface.IColor, ACCSInterface.IUserField, ACCSInterface.IUserFieldList,
        ACCSInterface.ICompanyDetails, ACCSInterface.IPanelFilter, ACCSInterface.IAlarm,
        ACCSInterface.IViTraxServer, ACCSInterface.ICameraViTrax, ACCSInterface.ICameraOptions,
        ACCSInterface.ICameraSnapshots, ACCSInterface.IReaderAccess,
        ACCSInterface.IDoorWarning, ACCSInterface.INetworksDaylight, ACCSInterface.IEventFilter,
        //HLX
        ACCSInterface.IHlxPanel, ACCSInterface.IHlxAutomationSettings, ACCSInterface.IHlxMessage,
        ACCSInterface.IHlxZone, ACCSInterface.IHlxEnrollment, ACCSInterface.IHlxDelays,
        ACCSInterface.IHlxAutoArming, ACCSInterface.IHlxSirens, ACCSInterface.IHlxGeneralSecurity,
        ACCSInterface.IHlxExtendedOption, ACCSInterface.IHlxCommunication, ACCSInterface.IHlxGprs,
        ACCSInterface.IHlxPrivateReporting, ACCSInterface.IHlxCentralStation, ACCSInterface.IHlxMiscellaneous,
        ACCSInterface.IHlxProtocol, ACCSInterface.IHlxSecurity, ACCSInterface.IHlxEvent,
        ACCSInterface.IHLXACLink, ACCSInterface.IHLXACLinkVideoPopup, ACCSInterface.IHLXDoorRemoteActivation,
        ACCSInterface.IHLXReaderRemoteActivation, ACCSInterface.IUserGroupCarParking,
        //time keeper
        ACCSInterface.IExtraAction, ACCSInterface.ITASchedule, ACCSInterface.ITAPayment, ACCSInterface.ITABreak,
        ACCSInterface.ITATimegroup, ACCSInterface.ITAReaders, ACCSInterface.ITAReport, ACCSInterface.ITAPreview,
        ACCSInterface.ITAEvents, ACCSInterface.ITADetails, ACCSInterface.IReaderRuleData, ACCSInterface.IReaderFormat,
        ACCSInterface.IReaderFormatRules, ACCSInterface.IUserCardAndCardGroup, ACCSInterface.ICardAutomations,
        ACCSInterface.ICardClubDesign, ACCSInterface.IUserStatus, ACCSInterface.IHikVisionServer, ACCSInterface.IHikVisionCamera,
        ACCSInterface.IInterlink, ACCSInterface.ICardDesignField, ACCSInterface.ITimeKeeper, ACCSInterface.ISite,
        ACCSInterface.ILprServer, //lpr
        ACCSInterface.IVehicle, ACCSInterface.IVehicleManufactor, ACCSInterface.IVehicleType, ACCSInterface.IVehicleAccessGroup,
        ACCSInterface.IVehicleAccessGrpCameraTZ, ACCSInterface.ILPROutput
    {
        // The add and remove accessors update m_importEvent without a lock. Each one reads the
        // current delegate, builds a combined or reduced copy, and swaps it in with
        // Interlocked.CompareExchange only if the field still holds the value it read. If another
        // thread changed the field in between, CompareExchange returns that newer value and the
        // loop retries with it, so no concurrent subscription is lost. Delegates are immutable, so
        // a Raise method that has already copied the field keeps its old list.
        public event EventHandler<ImportEventArgs> Import { add { EventHandler<ImportEventArgs> current = this.m_importEvent; EventHandler<ImportEventArgs> original; do { original = current; EventHandler<ImportEventArgs> updated = (EventHandler<ImportEventArgs>)Delegate.Combine(original, value); current = Interlocked.CompareExchange<EventHandler<ImportEventArgs>>(ref this.m_importEvent, updated, original); } while (!ReferenceEquals(current, original)); } remove { EventHandler<ImportEventArgs> current = this.m_importEvent; EventHandler<ImportEventArgs> original; do { original = current; EventHandler<ImportEventArgs> updated = (EventHandler<ImportEventArgs>)Delegate.Remove(original, value); current = Interlocked.CompareExchange<EventHandler<ImportEventArgs>>(ref this.m_importEvent, updated, original); } while (!ReferenceEquals(current, original)); } }

        // Same compare-and-swap pattern, applied to m_clearEvent, which RaiseClear fires.
        public event EventHandler<EntityEventArgs> Clear { add { EventHandler<EntityEventArgs> current = this.m_clearEvent; EventHandler<EntityEventArgs> original; do { original = current; EventHandler<EntityEventArgs> updated = (EventHandler<EntityEventArgs>)Delegate.Combine(original, value); current = Interlocked.CompareExchange<EventHandler<EntityEventArgs>>(ref this.m_clearEvent, updated, original); } while (!ReferenceEquals(current, original)); } remove { EventHandler<EntityEventArgs> current = this.m_clearEvent; EventHandler<EntityEventArgs> original; do { original = current; EventHandler<EntityEventArgs> updated = (EventHandler<EntityEventArgs>)Delegate.Remove(original, value); current = Interlocked.CompareExchange<EventHandler<EntityEventArgs>>(ref this.m_clearEvent, updated, original); } while (!ReferenceEquals(current, original)); } }

        // Same compare-and-swap pattern over m_clearEventsEvent, which RaiseClearEvents fires with
        // a date and a message.
        public event EventHandler<ClearEventsEventArgs> ClearEvents { add { EventHandler<ClearEventsEventArgs> current = this.m_clearEventsEvent; EventHandler<ClearEventsEventArgs> original; do { original = current; EventHandler<ClearEventsEventArgs> updated = (EventHandler<ClearEventsEventArgs>)Delegate.Combine(original, value); current = Interlocked.CompareExchange<EventHandler<ClearEventsEventArgs>>(ref this.m_clearEventsEvent, updated, original); } while (!ReferenceEquals(current, original)); } remove { EventHandler<ClearEventsEventArgs> current = this.m_clearEventsEvent; EventHandler<ClearEventsEventArgs> original; do { original = current; EventHandler<ClearEventsEventArgs> updated = (EventHandler<ClearEventsEventArgs>)Delegate.Remove(original, value); current = Interlocked.CompareExchange<EventHandler<ClearEventsEventArgs>>(ref this.m_clearEventsEvent, updated, original); } while (!ReferenceEquals(current, original)); } }

		// Backed by m_importOldEvent and fired by RaiseImportOld. It shares the BackupEventArgs
		// type with ImportEarlier but keeps a separate handler list.
		public event EventHandler<BackupEventArgs> ImportOld { add { EventHandler<BackupEventArgs> current = this.m_importOldEvent; EventHandler<BackupEventArgs> original; do { original = current; EventHandler<BackupEventArgs> updated = (EventHandler<BackupEventArgs>)Delegate.Combine(original, value); current = Interlocked.CompareExchange<EventHandler<BackupEventArgs>>(ref this.m_importOldEvent, updated, original); } while (!ReferenceEquals(current, original)); } remove { EventHandler<BackupEventArgs> current = this.m_importOldEvent; EventHandler<BackupEventArgs> original; do { original = current; EventHandler<BackupEventArgs> updated = (EventHandler<BackupEventArgs>)Delegate.Remove(original, value); current = Interlocked.CompareExchange<EventHandler<BackupEventArgs>>(ref this.m_importOldEvent, updated, original); } while (!ReferenceEquals(current, original)); } }

		// Backed by m_importEarlierEvent and fired only by RaiseImportEarlier, with the same
		// argument shape as ImportOld.
		public event EventHandler<BackupEventArgs> ImportEarlier { add { EventHandler<BackupEventArgs> current = this.m_importEarlierEvent; EventHandler<BackupEventArgs> original; do { original = current; EventHandler<BackupEventArgs> updated = (EventHandler<BackupEventArgs>)Delegate.Combine(original, value); current = Interlocked.CompareExchange<EventHandler<BackupEventArgs>>(ref this.m_importEarlierEvent, updated, original); } while (!ReferenceEquals(current, original)); } remove { EventHandler<BackupEventArgs> current = this.m_importEarlierEvent; EventHandler<BackupEventArgs> original; do { original = current; EventHandler<BackupEventArgs> updated = (EventHandler<BackupEventArgs>)Delegate.Remove(original, value); current = Interlocked.CompareExchange<EventHandler<BackupEventArgs>>(ref this.m_importEarlierEvent, updated, original); } while (!ReferenceEquals(current, original)); } }

        // Uses the plain EventHandler signature with no payload and is stored in m_restartEvent.
        public event EventHandler Restart { add { EventHandler current = this.m_restartEvent; EventHandler original; do { original = current; EventHandler updated = (EventHandler)Delegate.Combine(original, value); current = Interlocked.CompareExchange<EventHandler>(ref this.m_restartEvent, updated, original); } while (!ReferenceEquals(current, original)); } remove { EventHandler current = this.m_restartEvent; EventHandler original; do { original = current; EventHandler updated = (EventHandler)Delegate.Remove(original, value); current = Interlocked.CompareExchange<EventHandler>(ref this.m_restartEvent, updated, original); } while (!ReferenceEquals(current, original)); } }

        // Handlers are stored in m_shrinkEvent and invoked with an empty EventArgs by RaiseShrink.
        public event EventHandler Shrink { add { EventHandler current = this.m_shrinkEvent; EventHandler original; do { original = current; EventHandler updated = (EventHandler)Delegate.Combine(original, value); current = Interlocked.CompareExchange<EventHandler>(ref this.m_shrinkEvent, updated, original); } while (!ReferenceEquals(current, original)); } remove { EventHandler current = this.m_shrinkEvent; EventHandler original; do { original = current; EventHandler updated = (EventHandler)Delegate.Remove(original, value); current = Interlocked.CompareExchange<EventHandler>(ref this.m_shrinkEvent, updated, original); } while (!ReferenceEquals(current, original)); } }

        // The public name is CopyDB, but the backing field is m_copyStatusEvent, and RaiseCopyDB
        // reads that same field.
        public event EventHandler<CopyDBEventArgs> CopyDB { add { EventHandler<CopyDBEventArgs> current = this.m_copyStatusEvent; EventHandler<CopyDBEventArgs> original; do { original = current; EventHandler<CopyDBEventArgs> updated = (EventHandler<CopyDBEventArgs>)Delegate.Combine(original, value); current = Interlocked.CompareExchange<EventHandler<CopyDBEventArgs>>(ref this.m_copyStatusEvent, updated, original); } while (!ReferenceEquals(current, original)); } remove { EventHandler<CopyDBEventArgs> current = this.m_copyStatusEvent; EventHandler<CopyDBEventArgs> original; do { original = current; EventHandler<CopyDBEventArgs> updated = (EventHandler<CopyDBEventArgs>)Delegate.Remove(original, value); current = Interlocked.CompareExchange<EventHandler<CopyDBEventArgs>>(ref this.m_copyStatusEvent, updated, original); } while (!ReferenceEquals(current, original)); } }

		// Notifies Restart subscribers. It does nothing when nobody has subscribed.
		private void RaiseRestart()
		{
			// The field is copied to a local before the null check, so a concurrent remove that
			// empties the list between the check and the call cannot turn the call into a null
			// invocation.
			EventHandler handler = m_restartEvent;
			if (handler != null)
			{
				handler(this, new EventArgs());
			}
		}

		// Passes the database name to CopyDB subscribers wrapped in a CopyDBEventArgs.
		private void RaiseCopyDB(string dbname)
		{
			EventHandler<CopyDBEventArgs> handler = m_copyStatusEvent;
			if (handler != null)
			{
				handler(this, new CopyDBEventArgs(dbname));
			}
		}

		// Fires ImportOld with the backup path and zip status. The middle constructor argument is
		// fixed at false for every call from here.
		private void RaiseImportOld(string backupfullname, string zip_status)
		{
			EventHandler<BackupEventArgs> handler = m_importOldEvent;
			if (handler != null)
			{
				handler(this, new BackupEventArgs(backupfullname, false, zip_status));
			}
		}

		// Builds the same arguments as RaiseImportOld, false included, but delivers them to
		// ImportEarlier subscribers instead.
		private void RaiseImportEarlier(string backupfullname, string zip_status)
		{
			EventHandler<BackupEventArgs> handler = m_importEarlierEvent;
			if (handler != null)
			{
				handler(this, new BackupEventArgs(backupfullname, false, zip_status));
			}
		}

		// Reads m_backupEvent and uses the BackupEventArgs overload that takes the zip status
		// second and the false flag last, which is the reverse of the two methods above.
		private void RaiseImportBackground(string backupfullname, string zip_status)
		{
			EventHandler<BackupEventArgs> handler = m_backupEvent;
			if (handler != null)
			{
				handler(this, new BackupEventArgs(backupfullname, zip_status, false));
			}
		}

		private void RaiseShrink()
		{
			EventHandler handler = m_shrinkEvent;
			if (handler != null)
			{
				handler(this, new EventArgs());
			}
		}

		// Hands the date and message to ClearEvents subscribers through one ClearEventsEventArgs
		// per call.
		private void RaiseClearEvents(DateTime date, string message)
		{
			EventHandler<ClearEventsEventArgs> handler = this.m_clearEventsEvent;
			if (handler != null)
			{
				handler(this, new ClearEventsEventArgs(date, message));
			}
		}

		// Forwards all three values unchanged to Import subscribers.
		private void RaiseImport(string backupfullname, bool importon, bool backupWithoutDate)
		{
			EventHandler<ImportEventArgs> handler = this.m_importEvent;
			if (handler != null)
			{
				handler(this, new ImportEventArgs(backupfullname, importon, backupWithoutDate));
			}
		}

		// Clear subscribers always receive eBackupType.All; this method cannot signal a narrower
		// clear.
		private void RaiseClear()
		{
			EventHandler<EntityEventArgs> handler = m_clearEvent;
			if (handler != null)
			{
				handler(this, new EntityEventArgs(eBackupType.All));
			}
		}

		// Returns every camera options row from CameraOptionsDB.
		public CameraOptionsInfo[] GetCameraOptions()
		{
			// Called before the try block, so an exception thrown here is neither logged nor
			// retried by this method.
			EnsureReadyAndTrack(CryptoHelper.LookupString(22090));
			try
			{
				return CameraOptionsDB.Instance.GetCameraOptions();
			}
			catch (Exception value)
			{
				// The failure is logged with lookup strings and a fixed number passed to ErrorLog,
				// so each method's log entries can be told apart.
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22090), CryptoHelper.LookupString(16914), 1830);
				// Retries by calling itself only when the two caller-function values differ. When
				// they are equal, execution falls through and the method returns null.
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetCameraOptions();
				}
			}
			// Reached only after an exception with no retry, so a null return means the read
			// failed, not that the table is empty.
			return null;
		}

		// Looks up one options row by id with the same log-and-maybe-retry handling. It returns
		// null when the lookup throws and no retry is made.
		public CameraOptionsInfo GetCameraOptionsById(int id)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(22126));
			try
			{
				return CameraOptionsDB.Instance.GetCameraOptionsById(id);
			}
			catch (Exception value)
			{
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22126), CryptoHelper.LookupString(16914), 1844);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetCameraOptionsById(id);
				}
			}
			return null;
		}

		// Returns the options rows for one camera, identified by both its id and its camera type,
		// so equal ids under different types are separate cameras.
		public CameraOptionsInfo[] GetCameraOptionsByCamera(int camid, eCameraType eCameraType)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(22170));
			try
			{
				return CameraOptionsDB.Instance.GetCameraOptionsByCamera(camid, eCameraType);
			}
			catch (Exception value)
			{
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22170), CryptoHelper.LookupString(16914), 1858);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					// The retry passes the original camid and camera type unchanged.
					return GetCameraOptionsByCamera(camid, eCameraType);
				}
			}
			return null;
		}

		// Narrows the lookup to one camera, camera type and PC name, and returns a single row
		// rather than an array.
		public CameraOptionsInfo GetCameraOptionsByCameraAndPC(int camid, string pcname, eCameraType eCameraType)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(22222));
			try
			{
				return CameraOptionsDB.Instance.GetCameraOptionsByCameraAndPC(camid, pcname, eCameraType);
			}
			catch (Exception value)
			{
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22222), CryptoHelper.LookupString(16914), 1872);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetCameraOptionsByCameraAndPC(camid, pcname, eCameraType);
				}
			}
			return null;
		}

		// Removes every options row for the given camera id and type. Exceptions are logged and
		// swallowed, so the caller cannot see whether the delete happened.
		public void DeleteCameraOptionsByCamera(int camid, eCameraType eCameraType)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(22284));
			try
			{
				CameraOptionsDB.Instance.DeleteCameraOptionsByCamera(camid, eCameraType);
			}
			catch (Exception value)
			{
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22284), CryptoHelper.LookupString(16914), 1889);
			}
		}

		// Deletes a single options row by its own id, not by camera.
		public void DeleteCameraOptions(int camopid)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(22342));
			try
			{
				CameraOptionsDB.Instance.DeleteCameraOptions(camopid);
			}
			catch (Exception value)
			{
				// No retry and no rethrow: after this log call the method returns normally.
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22342), CryptoHelper.LookupString(16914), 1905);
			}
		}

		// Writes the changed row through CameraOptionsDB. As with the deletes, a failure shows up
		// only in the error log.
		public void UpdateCameraOptions(CameraOptionsInfo info)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(22384));
			try
			{
				CameraOptionsDB.Instance.UpdateCameraOptions(info);
			}
			catch (Exception value)
			{
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22384), CryptoHelper.LookupString(16914), 1921);
			}
		}

		// Returns the value produced by CameraOptionsDB.InsertCameraOptions.
		public int InsertCameraOptions(CameraOptionsInfo info)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(22426));
			try
			{
				return CameraOptionsDB.Instance.InsertCameraOptions(info);
			}
			catch (Exception value)
			{
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22426), CryptoHelper.LookupString(16914), 1934);
				// A caller gets 0 whenever the insert throws, so 0 is the only failure signal this
				// method gives.
				return 0;
			}
		}

		// Reads all snapshot rows from CameraSnapshotsDB with the same retry rule as the options
		// reads, returning null if the read fails without a retry.
		public CameraSnapshotsInfo[] GetCameraSnapshots()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(22468));
			try
			{
				return CameraSnapshotsDB.Instance.GetCameraSnapshots();
			}
			catch (Exception value)
			{
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22468), CryptoHelper.LookupString(16914), 1950);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetCameraSnapshots();
				}
			}
			return null;
		}

		// Filters snapshots by camera id and camera type. It shares the error number passed as the
		// second lookup string with every other method here.
		public CameraSnapshotsInfo[] GetCameraSnapshotsByCamera(int camid, eCameraType eCameraType)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(22508));
			try
			{
				return CameraSnapshotsDB.Instance.GetCameraSnapshotsByCamera(camid, eCameraType);
			}
			catch (Exception value)
			{
				RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(22508), CryptoHelper.LookupString(16914), 1964);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetCameraSnapshotsByCamera(camid, eCameraType);
				}
			}
			return null;
		}
	}
}
