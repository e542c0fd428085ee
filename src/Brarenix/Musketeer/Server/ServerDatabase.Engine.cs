using System;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The facade members the engine (MainEngine) subscribes to or calls that no other piece
	/// holds: the requests a client makes of the panels (user status, time, mass manual
	/// operation), the change events of alarms, antipassback, links, video and HLX, the HLX panel
	/// records, the extra actions, and the maintenance the engine timer runs.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		#region Requests to the panels

		private EventHandler<EntityEventArgs> requestUserStatusHandler;
		private EventHandler<EntityEventArgs> requestTimeDateHandler;
		private EventHandler<EntityEventArgs> massManualOperationHandler;

		/// <summary>
		/// The status of a user (its slot) is to be read from panels (entArr: the panels; id: the
		/// user).
		/// </summary>
		public event EventHandler<EntityEventArgs> RequestUserStatus
		{
			add { requestUserStatusHandler += value; }
			remove { requestUserStatusHandler -= value; }
		}

		/// <summary>
		/// The time of the panels of entArr is to be set (UpdateTimeDateEventArgs.DiffWithServer).
		/// </summary>
		public event EventHandler<UpdateTimeDateEventArgs> UpdateTimeDate
		{
			add { m_updateTimeDateEvent += value; }
			remove { m_updateTimeDateEvent -= value; }
		}

		/// <summary>
		/// The time of the panels of entArr is to be read.
		/// </summary>
		public event EventHandler<EntityEventArgs> RequestTimeDate
		{
			add { requestTimeDateHandler += value; }
			remove { requestTimeDateHandler -= value; }
		}

		/// <summary>
		/// The manual operations of entArr (ManualOperaionInfo, each naming its panel) are to be run.
		/// </summary>
		public event EventHandler<EntityEventArgs> MassManualOperation
		{
			add { massManualOperationHandler += value; }
			remove { massManualOperationHandler -= value; }
		}

		/// <summary>
		/// Asks the panels for the status of a user.
		/// </summary>
		public void RequestUsersStatus(BasePanelInfo[] panels, int userId)
		{
			Raise(requestUserStatusHandler, new EntityEventArgs(panels, userId));
		}

		/// <summary>
		/// Sets the time of the panels to the server's time plus diffWithServer (zero: the server's
		/// time); each panel keeps the difference.
		/// </summary>
		public void UpdatePanelsTimeDate(BasePanelInfo[] panels, TimeSpan diffWithServer)
		{
			Raise(m_updateTimeDateEvent, new UpdateTimeDateEventArgs(panels, diffWithServer));
		}

		/// <summary>
		/// Asks the panels for their time; the answers come back as panel clock updates.
		/// </summary>
		public void RequestPanelsTimeDate(BasePanelInfo[] panels)
		{
			Raise(requestTimeDateHandler, new EntityEventArgs(panels));
		}

		/// <summary>
		/// Runs manual operations on several panels at once (each operation names its panel by
		/// IdPanel).
		/// </summary>
		public void MassManualOperaionPanels(ManualOperaionInfo[] operations)
		{
			Raise(massManualOperationHandler, new EntityEventArgs(operations));
		}

		/// <summary>
		/// Raises an event of this region: a listener's error is logged, not passed on.
		/// </summary>
		private void Raise<TArgs>(EventHandler<TArgs> handler, TArgs args) where TArgs : EventArgs
		{
			try
			{
				handler?.Invoke(this, args);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true);
			}
		}

		#endregion

		#region Change events

		private EventHandler<EntityEventArgs> alarmUpdatedHandler;
		private EventHandler<EntityEventArgs> antipassUpdatedHandler;
		private EventHandler<EntityEventArgs> vitraxServerDeletedHandler;
		private EventHandler<EntityEventArgs> vitraxServerInsertedHandler;
		private EventHandler<EntityEventArgs> vitraxServerUpdatedHandler;
		private EventHandler<EntityEventArgs> hikVisionRecordingHandler;

		public event EventHandler<EntityEventArgs> AlarmUpdated
		{
			add { alarmUpdatedHandler += value; }
			remove { alarmUpdatedHandler -= value; }
		}

		public event EventHandler<EntityEventArgs> AntipassUpdated
		{
			add { antipassUpdatedHandler += value; }
			remove { antipassUpdatedHandler -= value; }
		}

		public event EventHandler<EntityEventArgs> VitraxServerDeleted
		{
			add { vitraxServerDeletedHandler += value; }
			remove { vitraxServerDeletedHandler -= value; }
		}

		public event EventHandler<EntityEventArgs> VitraxServerInserted
		{
			add { vitraxServerInsertedHandler += value; }
			remove { vitraxServerInsertedHandler -= value; }
		}

		public event EventHandler<EntityEventArgs> VitraxServerUpdated
		{
			add { vitraxServerUpdatedHandler += value; }
			remove { vitraxServerUpdatedHandler -= value; }
		}

		/// <summary>
		/// A ViTrax camera started or stopped recording, as a client set it.
		/// </summary>
		public event EventHandler<RecordStatusEventArgs> RecordStatus
		{
			add { m_RecordStatusChanged += value; }
			remove { m_RecordStatusChanged -= value; }
		}

		/// <summary>
		/// A link of a panel was added, changed or deleted (LinkChangedEventArgs.GetAction).
		/// </summary>
		public event EventHandler<LinkChangedEventArgs> LinkChanged
		{
			add { m_linkNeedsHandeling += value; }
			remove { m_linkNeedsHandeling -= value; }
		}

		/// <summary>
		/// The configuration of an HLX panel is to be read from it (SendRequest raises it).
		/// </summary>
		public event EventHandler<HlxRequestEventArgs> HlxRequest
		{
			add { hlxRequestHandler += value; }
			remove { hlxRequestHandler -= value; }
		}

		public event EventHandler<EntityEventArgs> HikVisionRecording
		{
			add { hikVisionRecordingHandler += value; }
			remove { hikVisionRecordingHandler -= value; }
		}

		/// <summary>
		/// A command for a HikVision camera (motion detection, recording).
		/// </summary>
		public event EventHandler<HikVisionCommandEventArgs> HikVisionCommand
		{
			add { m_hikVisionCommandPollerEvent += value; }
			remove { m_hikVisionCommandPollerEvent -= value; }
		}

		/// <summary>
		/// A biometric terminal sent the snapshot of an event. A delegate the terminal services
		/// invoke themselves (ServiceBase).
		/// </summary>
		public EventHandler<TerminalSnapshotEventArgs> TerminalSnapshot;

		#endregion

		#region HLX panels

		public AbstractHlxPanelInfo[] GetHlxPanelInfos()
		{
			try
			{
				return HlxPanelDB.Instance.GetHlxPanelInfos();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetHlxPanelInfos");
				return new AbstractHlxPanelInfo[0];
			}
		}

		/// <summary>
		/// Stores a new HLX panel; returns its id.
		/// </summary>
		public int InsertHlxPanelInfo(AbstractHlxPanelInfo info)
		{
			return HlxPanelDB.Instance.SaveHlxPanelInfo(info);
		}

		public void DeleteHlxPanelInfo(int id)
		{
			HlxPanelDB.Instance.DeleteHlxPanelInfo(id);
		}

		/// <summary>
		/// Stores the database and firmware versions the panel reported.
		/// </summary>
		public void UpdateHlxPanelInfoVersion(AbstractHlxPanelInfo info)
		{
			UpdateStoredHlxPanel(info.ID, stored =>
			{
				stored.fDBVersion = info.fDBVersion;
				stored.tFWVersion = info.tFWVersion;
			});
		}

		/// <summary>
		/// Stores the installer code the panel now has (after the panel acknowledged a new one).
		/// </summary>
		public void UpdateHlxPanelInfoInstallerCodeOld(AbstractHlxPanelInfo info)
		{
			UpdateStoredHlxPanel(info.ID, stored => stored.InstallerCode = (byte[])info.InstallerCode.Clone());
		}

		public void UpdateHlxPanelInfoStatus(AbstractHlxPanelInfo info)
		{
			UpdateStoredHlxPanel(info.ID, stored => stored.wStatus = info.wStatus);
		}

		/// <summary>
		/// Changes the stored record of a panel; a panel not stored is left alone.
		/// </summary>
		private void UpdateStoredHlxPanel(int id, Action<AbstractHlxPanelInfo> change)
		{
			try
			{
				AbstractHlxPanelInfo stored = HlxPanelDB.Instance.GetHlxPanelInfo(id);
				if (stored == null)
					return;
				change(stored);
				HlxPanelDB.Instance.SaveHlxPanelInfo(stored);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "UpdateStoredHlxPanel");
			}
		}

		#endregion

		#region Messages

		/// <summary>
		/// Writes a system message of the server about an entity, with one description for both
		/// languages and no panel.
		/// </summary>
		public void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc)
		{
			InsertMessageForm(action, actioneng, entitiy, entitiyeng, desc, desc, 0);
		}

		#endregion

		#region Cameras

		/// <summary>
		/// The camera of a type (ViTrax, HikVision or Dahua) by its id, or null.
		/// </summary>
		public BaseEntityInfo GetCameraByTypeAndID(eCameraType type, int id)
		{
			switch (type)
			{
				case eCameraType.Vitrax:
					return CameraViTraxDB.Instance.GetCameraViTraxById(id);
				case eCameraType.HikVision:
					return HikVisionCameraDB.Instance.GetHikVisionCameraById(id);
				case eCameraType.Dahua:
					return DaCameraDB.Instance.GetDahuaCameraById(id);
				default:
					return null;
			}
		}

		#endregion

		#region Maintenance

		/// <summary>
		/// The extra actions, each with DoAction set when it is due.
		/// </summary>
		public ExtraActionInfo[] GetExtraActions()
		{
			try
			{
				return ExtraActionDB.Instance.GetExtraActions();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetExtraActions");
				return new ExtraActionInfo[0];
			}
		}

		public void UpdateExtraAction(ExtraActionInfo info)
		{
			ExtraActionDB.Instance.UpdateExtraAction(info);
		}

		/// <summary>
		/// Deletes the events stored twice.
		/// </summary>
		public void ClearDuplicateEvents()
		{
			try
			{
				int deleted = EventDB.Instance.ClearDuplicateEvents();
				RILCommonDebug.DBG("ClearDuplicateEvents deleted " + deleted);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "ClearDuplicateEvents");
			}
		}

		/// <summary>
		/// The reports written on a schedule (the reporting library).
		/// </summary>
		public ReportingDAL.ScheduledReporting Reporting { get; } = new ReportingDAL.ScheduledReporting();

		#endregion
	}
}
