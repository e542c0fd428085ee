using System;
using System.ComponentModel;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The members of the facade's life cycle that the other pieces and the engine call and no
	/// piece holds: the start-up settings and checks of InitDB, the events it forwards, and the
	/// data-access classes InitDBInterfaces creates.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		#region Start-up settings

		/// <summary>
		/// How many times InitDB asks whether the database server runs before it gives up.
		/// </summary>
		private const int ServerStartRetries = 3;

		/// <summary>
		/// The wait between two attempts of InitDB to reach the database server or the database.
		/// </summary>
		private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

		/// <summary>
		/// The interval after which a lost database connection is tried again; set by the static
		/// constructor.
		/// </summary>
		private static readonly TimeSpan ReconnectInterval;

		#endregion

		#region Start-up checks

		/// <summary>
		/// Checks, once the run info of the database is read, that the database may be served:
		/// the run info is there and the facade's own component licence (the provider named on the
		/// class) is valid in the current licence context. Otherwise the server is not started and
		/// the status says why.
		/// </summary>
		/// <param name="runInfo">The run info InitDB read</param>
		/// <returns>True when start-up may go on</returns>
		private bool CheckLicense(RunInfo runInfo)
		{
			if (runInfo != null && LicenseManager.IsValid(typeof(ServerDatabase)))
				return true;

			RILCommonDebug.DBG("The database is not licensed to be served, or it has no run info", false);
			Started = false;
			OnServerStatusChanged(eServerStatus.RunningErrors, eWathcdogMessageType.None);
			return false;
		}

		/// <summary>
		/// Applies the run info of the database to the server: its language and cultures. A
		/// culture this machine doesn't know is logged, and the server keeps its own.
		/// </summary>
		/// <param name="runInfo">The run info InitDB read</param>
		private void ApplyRunInfo(RunInfo runInfo)
		{
			try
			{
				ApplyLanguage(runInfo);
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e, true);
			}
		}

		#endregion

		#region Forwarded events

		/// <summary>
		/// Backing delegate of DatabaseDisconnected.
		/// </summary>
		private EventHandler<EventArgs> m_databaseDisconnected;

		private EventHandler<EntityEventArgs> backupUpdatedHandler;

		/// <summary>
		/// A scheduled database action (backup, clear, export) was written.
		/// </summary>
		public event EventHandler<EntityEventArgs> BackupUpdated
		{
			add { backupUpdatedHandler += value; }
			remove { backupUpdatedHandler -= value; }
		}

		/// <summary>
		/// Raises BackupUpdated with what BackupDB reported. A subscriber's exception is logged
		/// and doesn't reach BackupDB.
		/// </summary>
		private void OnBackupUpdated(object sender, EntityEventArgs e)
		{
			try
			{
				EventHandler<EntityEventArgs> handler = backupUpdatedHandler;
				if (handler != null)
					handler(sender, e);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true);
			}
		}

		#endregion

		#region Data-access classes

		public DaServerDB DahuaServer
		{
			get { return DaServerDB.Instance; }
		}

		public DaCameraDB DahuaCamera
		{
			get { return DaCameraDB.Instance; }
		}

		public CommonDB Common
		{
			get { return CommonDB.Instance; }
		}

		public InputLprDB InputLPR
		{
			get { return InputLprDB.Instance; }
		}

		public LprCameraDB LPRCamera
		{
			get { return LprCameraDB.Instance; }
		}

		public DTReaderDB DTReader
		{
			get { return DTReaderDB.Instance; }
		}

		public DTGlobalsDB IDTGlobals
		{
			get { return DTGlobalsDB.Instance; }
		}

		public DTHolidayDB DTHoliday
		{
			get { return DTHolidayDB.Instance; }
		}

		public DTOperatorDB DTOperator
		{
			get { return DTOperatorDB.Instance; }
		}

		public DTHistoryOperatorActionsDB DTHistoryOperatorActions
		{
			get { return DTHistoryOperatorActionsDB.Instance; }
		}

		public DTPatrolDataDB DTPatrolData
		{
			get { return DTPatrolDataDB.Instance; }
		}

		public DTPatrollingPlanDB DTPatrollingPlan
		{
			get { return DTPatrollingPlanDB.Instance; }
		}

		public DTUserDB DTUser
		{
			get { return DTUserDB.Instance; }
		}

		public DTRouteDB DTRoute
		{
			get { return DTRouteDB.Instance; }
		}

		public DTTagDB DTTag
		{
			get { return DTTagDB.Instance; }
		}

		public DTWalletDB DTWallet
		{
			get { return DTWalletDB.Instance; }
		}

		public DTEventCombinationsDB DTEventCombinations
		{
			get { return DTEventCombinationsDB.Instance; }
		}

		public DTEventHistoryDB DTEventHistory
		{
			get { return DTEventHistoryDB.Instance; }
		}

		public DTReportDB DTReport
		{
			get { return DTReportDB.Instance; }
		}

		public DTTrackDB DTTrack
		{
			get { return DTTrackDB.Instance; }
		}

		public DTTrackTagDB DTTrackTag
		{
			get { return DTTrackTagDB.Instance; }
		}

		public DTPatrolDB DTPatrol
		{
			get { return DTPatrolDB.Instance; }
		}

		public DTNetworksDB DTNetworks
		{
			get { return DTNetworksDB.Instance; }
		}

		public InterlockGroupDB InterlockGroup
		{
			get { return InterlockGroupDB.Instance; }
		}

		public InterlockGroupDoorDB InterlockGroupDoor
		{
			get { return InterlockGroupDoorDB.Instance; }
		}

		#endregion
	}
}
