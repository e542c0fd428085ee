/*
 * Wraps a client-side server operation, with the object and event arguments that raised it, as a
 * queued message whose scheduling fields are set once in the constructor. The constructor maps
 * each ServerOperation to a Priority tier: 0, 1, 10, 30, 40, 45, 50, 60 or 100. Shutdown,
 * maintenance, database and settings-change operations are also flagged Immediately. Operation,
 * sender and arguments are read-only after construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages;

namespace Brarenix.Musketeer.Server.Messages
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal sealed class BaseClientMessage : BaseMessage
	{	
		/// <summary>
		/// Sender and arguments are kept as the references the caller passed, so handlers see the
		/// same objects the event carried.
		/// </summary>
		private readonly object objSender;
		private readonly EventArgs evaArgs;
		private readonly ServerOperation oprOperation;
			
		public object Sender
		{ get {	return objSender ; }}
		
		public EventArgs Args
		{ get {	return evaArgs ; }}
		
		public ServerOperation Operation
		{ get {	return oprOperation ; }}
		
		
		public BaseClientMessage(object sender, EventArgs args, ServerOperation opr)
		{
			objSender = sender;
			evaArgs = args;
			oprOperation = opr;
			
			// Operations not named in any case leave Priority and Immediately at whatever values
			// the base class gave them.
			switch(oprOperation)
			{
			// FullStop is the only operation given Priority 0, and, like the group below it, it is
			// flagged Immediately.
			case ServerOperation.FullStop:
				Immediately = true;
				Priority = 0;
				break;
			
			case ServerOperation.BackupNow:
			case ServerOperation.ImportNow:
			case ServerOperation.ClearNow:
			case ServerOperation.RestartNow:
			case ServerOperation.ShrinkNow:
			case ServerOperation.ExportNow:
			case ServerOperation.CopyDB:
			case ServerOperation.ImportEarlierDBAS525:
			case ServerOperation.ImportEarlierDBAxTraxNG:
			case ServerOperation.LanguageChanged:
			case ServerOperation.IniSettingsChanged:
			case ServerOperation.DatabaseDisconnected:
				Immediately = true;
				Priority = 1;
				break;	
			// These three share Priority 1 with the group above but are not flagged Immediately.
			case ServerOperation.MassManualOperation:
			case ServerOperation.WatchdogMessage:
			case ServerOperation.TKRestartSyncronization:
				Priority = 1;
				break;
				
			case ServerOperation.PanelManualOperation:
				Priority = 10;
				break;
			
			case ServerOperation.FirmwareUpdate:
			case ServerOperation.ModemInitialize:
			case ServerOperation.ModemConnect:
			case ServerOperation.ModemDisconnect:
			case ServerOperation.HlxRequest:
			case ServerOperation.HlxUpdate:
			case ServerOperation.StartSearchHlx:
			case ServerOperation.StartReceiveEventsHlx:
			case ServerOperation.StartFirmwareUpgradeHlx:
			case ServerOperation.HlxSystemStatusUpdate:
			case ServerOperation.HlxCommand:
			case ServerOperation.HlxRemotePCActivation:
			case ServerOperation.HlxRestoreDefaultSettings:
			case ServerOperation.HikVisionCommand:
				Priority = 30;
				break;
				
			case ServerOperation.EntitiesChanged:
				Priority = 40;
				break;
				
			case ServerOperation.UpdateTimeDate:
			case ServerOperation.RequestTimeDate:
				Priority = 45;
				break;
				
			case ServerOperation.PanelTest:
			case ServerOperation.StartFindPanel:
			case ServerOperation.StopFindPanel:
			case ServerOperation.DoorsUpdated:
			case ServerOperation.InputsUpdated:
			case ServerOperation.ReadersUpdated:
			case ServerOperation.OutputsUpdated:
			case ServerOperation.CamerasUpdated:
			case ServerOperation.BackupUpdated:
			case ServerOperation.VitraxServerInserted:
			case ServerOperation.VitraxServerDeleted:
			case ServerOperation.VitraxServerUpdated:
			case ServerOperation.LinkChanged:
			case ServerOperation.HaspChanged:
				Priority = 50;
				break;
				
			case ServerOperation.RequestUserStatus:
			case ServerOperation.AlarmUpdated:
			case ServerOperation.AntipassUpdated:
			case ServerOperation.EventInserted:
			case ServerOperation.MessageInserted:
			case ServerOperation.ResetCounter:
			case ServerOperation.DebugCommand:
				Priority = 60;
				break;
			
			case ServerOperation.ClearEvents:
			case ServerOperation.DownloadInserted:
			case ServerOperation.StatusChanged:
			case ServerOperation.FullUploadInitialized:
			case ServerOperation.SnapshotAdded:
			case ServerOperation.TKStatusChanged:
			case ServerOperation.TerminalSnapshot:
				Priority = 100;
				break;
			}
		}
		
		/// <summary>
		/// Produces the type name and the operation name, for example "BaseClientMessage ClearNow".
		/// </summary>
		public override string ToString()
		{
			return GetType().Name + " " + Operation.ToString();
		}
	}
}
