/*
 * Checks whether an entity has alarms by passing the request to the singleton data class that
 * matches the given interface kind. It also provides thread-safe add/remove for the
 * EntitiesChanged and DatabaseDisconnected events and a teardown that removes event handlers.
 * ObjectBuffer is a lock-guarded list that producers push into and consumers drain as a whole.
 * EventBuffer, a single static instance, extends it with a per-panel drain and a map from panel id
 * to its latest event number. The map is guarded by the same lock as the list.
 */
using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Brarenix.Musketeer.Server
{
	public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
	{
		#region IHasAlarms Members

		/// <summary>
		/// Any enum value without a case is logged and gives false, and so does any exception from
		/// the data classes, so a false result alone does not show whether the entity has no alarms
		/// or the lookup failed.
		/// </summary>
		public bool HasAlarms(long id, LastInterfaces lastInterfaceEnum)
		{
			// This call sits outside the try block, so an exception it throws reaches the caller
			// instead of being turned into false.
			EnsureReadyAndTrack(CryptoHelper.LookupString(54248));

			try
			{
				switch (lastInterfaceEnum)
				{
					case LastInterfaces.Input:
						return BaseDB<InputDB>.Instance.HasAlarms(id);
					case LastInterfaces.Output:
						return BaseDB<OutputDB>.Instance.HasAlarms(id);
					case LastInterfaces.Doors:
						return BaseDB<DoorsDB>.Instance.HasAlarms(id);
					case LastInterfaces.Reader:
						return BaseDB<ReaderDB>.Instance.HasAlarms(id);
					case LastInterfaces.Panels:
						return BaseDB<PanelsDB>.Instance.HasAlarms(id);
					default:
						RILCommonDebug.ErrorLog(new Exception($"HasAlarms not implemented to {lastInterfaceEnum.ToString()}"));
						break;
				}

				return false;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				return false;
			}
		}

		#endregion IHasAlarms Members
		#region Members

		#region IServerDB Members

		/// <summary>
		/// Both accessors update the delegate field without a lock. Each pass reads the field,
		/// builds a combined delegate and swaps it in only if the field still holds what was read.
		/// For example, if another thread adds a handler between the read and the swap,
		/// CompareExchange returns that newer delegate and the loop retries, so neither handler is
		/// lost.
		/// </summary>
		public event EventHandler<EntitiesChangedEventArgs> EntitiesChanged
		{
			add
			{
				EventHandler<EntitiesChangedEventArgs> entitiesChanged = m_entitiesChanged;
				EventHandler<EntitiesChangedEventArgs> comparand;
				do
				{
					comparand = entitiesChanged;
					// Delegate.Combine builds a new delegate and leaves comparand unchanged, so a
					// failed swap leaves nothing half-applied.
					EventHandler<EntitiesChangedEventArgs> value2 = (EventHandler<EntitiesChangedEventArgs>)Delegate.Combine(comparand, value);
					entitiesChanged = Interlocked.CompareExchange(ref m_entitiesChanged, value2, comparand);
				}
				while ((object)entitiesChanged != comparand);
			}
			remove
			{
				EventHandler<EntitiesChangedEventArgs> entitiesChanged = m_entitiesChanged;
				EventHandler<EntitiesChangedEventArgs> comparand;
				do
				{
					comparand = entitiesChanged;
					EventHandler<EntitiesChangedEventArgs> value2 = (EventHandler<EntitiesChangedEventArgs>)Delegate.Remove(comparand, value);
					entitiesChanged = Interlocked.CompareExchange(ref m_entitiesChanged, value2, comparand);
				}
				while ((object)entitiesChanged != comparand);
			}
		}

		/// <summary>
		/// Exceptions from subscribers are logged and swallowed here. Multicast invocation stops at
		/// the first handler that throws, so handlers later in the list are not called for that
		/// change.
		/// </summary>
		private void OnEntitiesChanged(object sender, EntitiesChangedEventArgs e)
		{
			try
			{
				// The null-conditional operator reads the field once, so a concurrent removal of
				// the last handler cannot cause a null reference between the check and the call.
				m_entitiesChanged?.Invoke(sender, e);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public event EventHandler<EventArgs> DatabaseDisconnected
		{
			add
			{
				EventHandler<EventArgs> databaseDisconnected = m_databaseDisconnected;
				EventHandler<EventArgs> comparand;
				do
				{
					comparand = databaseDisconnected;
					EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)Delegate.Combine(comparand, value);
					databaseDisconnected = Interlocked.CompareExchange(ref m_databaseDisconnected, value2, comparand);
				}
				while ((object)databaseDisconnected != comparand);
			}
			remove
			{
				EventHandler<EventArgs> databaseDisconnected = m_databaseDisconnected;
				EventHandler<EventArgs> comparand;
				do
				{
					comparand = databaseDisconnected;
					EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)Delegate.Remove(comparand, value);
					databaseDisconnected = Interlocked.CompareExchange(ref m_databaseDisconnected, value2, comparand);
				}
				while ((object)databaseDisconnected != comparand);
			}
		}

		/// <summary>
		/// Unlike OnEntitiesChanged, this call has no try/catch, so an exception from a subscriber
		/// reaches whoever raised the disconnect.
		/// </summary>
		private void OnDatabaseDisconnected(object sender, EventArgs e)
		{
			m_databaseDisconnected?.Invoke(sender, e);
		}

		private void ClearBaseDbEventHandlers()
		{
			foreach (BaseDB instance in BaseDB.Instances)
			{
				instance.ClearEventHandlers();
			}
		}

		/// <summary>
		/// Detaches this object's handlers from the singleton data classes. When the check below
		/// passes, the method returns before any handler is removed.
		/// </summary>
		private void UnsubscribeDbEvents()
		{
			if (CryptoHelper.IsEnabled(292))
			{
				return;
			}

			#region BackupDB

			BaseDB<BackupDB>.Instance.WatchdogMessage -= OnWatchdogMessage;
			#endregion
			#region Panel

			BaseDB<PanelsDB>.Instance.PanelManualOperate -= OnPanelManualOperate;
			BaseDB<PanelsDB>.Instance.PanelTested -= OnPanelTested;
			BaseDB<PanelsDB>.Instance._evManualExtensionSearch -= OnManualExtensionSearch;
			#endregion
			#region NetworksDB

			BaseDB<NetworksDB>.Instance.StartedFindPanel -= OnStartedFindPanel;
			BaseDB<NetworksDB>.Instance.StoppedFindPanel -= OnStoppedFindPanel;
			#endregion
			#region Download

			BaseDB<DownloadDB>.Instance.DownloadInserted -= OnDownloadInserted;
			#endregion
			#region Backup

			BaseDB<BackupDB>.Instance.BackupUpdated -= OnBackupUpdated;
			#endregion
			#region Run

			BaseDB<RunDB>.Instance.RunInfoChanged -= OnRunInfoChanged;
			#endregion
			#region Message

			BaseDB<MessagesDB>.Instance.MessageInserted -= OnMessageInserted;
			#endregion
		}

		/// <summary>
		/// When the check passes, this uses reflection to set to null each field of this type,
		/// public or not, static or instance, whose declared type is assignable to the non-generic
		/// EventHandler.
		/// </summary>
		private void ClearEventFields()
		{
			if (CryptoHelper.IsEnabled(296))
			{
				 var eventType = typeof(EventHandler);
				 var eventFields = GetType().GetFields(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(v => eventType.IsAssignableFrom(v.FieldType)).ToArray();

				RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(54392), eventFields.Length));

				 foreach (var eventField in eventFields)
				 {
					 // For a static field the instance argument is ignored, so passing this works
					 // for both kinds of field.
					 eventField.SetValue(this, null);
				 }
			}
		}

		/// <summary>
		/// This object's handlers come off the data-class events first, then each BaseDB instance
		/// clears its own handlers, and then this object's own fields are cleared.
		/// </summary>
		public void ClearAllEventHandlers()
		{
			UnsubscribeDbEvents();
			ClearBaseDbEventHandlers();
			ClearEventFields();
		}

		#endregion IServerDB Members

		private NetworkInfo GetCameraNetwork(CameraViTraxInfo cam) => GetNetworkByCamera(cam.ID);
		#endregion Members
	}

	/// <summary>
	/// Subclasses share lstObjects and objBufferLock. Any direct use of the list must hold that
	/// lock, as Push and Pop do.
	/// </summary>
	public abstract class ObjectBuffer<T>
	{
		protected readonly List<T> lstObjects;
		protected readonly object objBufferLock;
		protected ObjectBuffer()
		{
			this.objBufferLock = new object();
			this.lstObjects = new List<T>();
		}

		public void Push(T info)
		{
			lock (objBufferLock)
			{
				lstObjects.Add(info);
			}
		}

		/// <summary>
		/// The copy and the Clear happen under one lock, so an item pushed concurrently lands
		/// either in this snapshot or in the next one, never in neither. An empty buffer gives an
		/// empty array.
		/// </summary>
		public T[] Pop()
		{
			lock (objBufferLock)
			{
				T[] objects = lstObjects.ToArray();
				lstObjects.Clear();

				return objects;
			}
		}
	}

	public sealed class EventBuffer : ObjectBuffer<EventPanelInfo>
	{
		/// <summary>
		/// Holds the latest event number for each panel id. It is guarded by objBufferLock and is
		/// replaced, not cleared, in PopEventNums.
		/// </summary>
		private Dictionary<int, int> panelEventNumbers = new Dictionary<int, int>();

		#region Instance/Static Members

		private static EventBuffer _Instance;

		/// <summary>
		/// The static constructor creates the only instance, and the private constructor stops
		/// other code from creating more.
		/// </summary>
		static EventBuffer()
		{
			Instance = new EventBuffer();
		}

		private EventBuffer()
		{
		}

		public static EventBuffer Instance
		{
			get
			{
				return _Instance;
			}

			private set
			{
				_Instance = value;
			}
		}

		#endregion Instance/Static Members

		/// <summary>
		/// Removes only the events of one panel and leaves the rest in order. For example, with
		/// [A(panel 1), B(panel 2), C(panel 1)], Pop(1) returns [A, C] and leaves [B].
		/// </summary>
		public EventPanelInfo[] Pop(int pnlid)
		{
			lock (this.objBufferLock)
			{
				EventPanelInfo[] resultLst = this.lstObjects.Where(evt => evt.IdPanel == pnlid).ToArray();
				this.lstObjects.RemoveAll(evt => evt.IdPanel == pnlid);
				return resultLst;
			}
		}

		/// <summary>
		/// The last write wins. PushEventNum(5, 10) followed by PushEventNum(5, 12) leaves 5 mapped
		/// to 12.
		/// </summary>
		public void PushEventNum(int pnlid, int evntnum)
		{
			lock (this.objBufferLock)
			{
				if (!this.panelEventNumbers.ContainsKey(pnlid))
				{
					this.panelEventNumbers.Add(pnlid, evntnum);
				}
				else
				{
					panelEventNumbers[pnlid] = evntnum;
				}
			}
		}

		/// <summary>
		/// Clearing a panel id that has no entry does nothing.
		/// </summary>
		public void ClearEventNum(int pnlid)
		{
			lock (this.objBufferLock)
			{
				if (panelEventNumbers.ContainsKey(pnlid))
				{
					panelEventNumbers.Remove(pnlid);
				}
			}
		}

		/// <summary>
		/// The existing dictionary is handed to the caller and a fresh one takes its place. The
		/// caller then owns the returned map, and later pushes go only into the new one, without
		/// copying any entries.
		/// </summary>
		public Dictionary<int, int> PopEventNums()
		{
			lock (this.objBufferLock)
			{
				Dictionary<int, int> eventNums = this.panelEventNumbers;
				this.panelEventNumbers = new Dictionary<int, int>();

				return eventNums;
			}
		}
	}
}
