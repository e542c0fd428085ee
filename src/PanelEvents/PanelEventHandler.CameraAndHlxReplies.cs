/*
 * Handlers on the partial PanelEventHandler class take notifications from cameras and panel
 * network connections and write a debug trace for each. After the trace, a handler does nothing
 * more, passes a camera's recording state to a motion-notification helper, stores an event row
 * through ServerDatabase.Instance, or raises the same arguments again on the hub returned by
 * GetEventHub. Most handlers catch every exception and pass it to RILCommonDebug.ErrorLog, so a
 * failure stays inside the handler. Some handlers run only when CryptoHelper.IsEnabled returns the
 * needed result for their key. Many handlers cast the sender to a concrete type, so each must be
 * attached only to sources of that type.
 */
namespace PanelEvents {
	internal sealed partial class PanelEventHandler {
		/// <summary>
		/// Only writes a trace; the same looked-up text is passed both as the message and as the
		/// third argument, and the ErrorLog path reuses it so both entries carry the same label.
		/// </summary>
		private void OnSimpleEventLogged(object sender,System.EventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67384),false,Resources.CryptoHelper.LookupString(67384),Resources.CryptoHelper.LookupString(60434),3574);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(67384),Resources.CryptoHelper.LookupString(60434),3581);
			}
		}
		/// <summary>
		/// Same trace-only pattern as the handler above, with its own looked-up label.
		/// </summary>
		private void OnGeneralEventLogged(object sender,System.EventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67428),false,Resources.CryptoHelper.LookupString(67428),Resources.CryptoHelper.LookupString(60434),3589);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(67428),Resources.CryptoHelper.LookupString(60434),3596);
			}
		}
		/// <summary>
		/// Casts the sender to the camera object and passes its Info with true. If the sender is
		/// some other type, the InvalidCastException is caught and logged, and no motion
		/// notification goes out.
		/// </summary>
		private void OnHikVisionRecordingStarted(object sender,System.EventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67478),false,Resources.CryptoHelper.LookupString(67478),Resources.CryptoHelper.LookupString(60434),3604);
				// The trace is written before the cast, so it appears even when the cast then
				// fails.
				NotifyHikVisionMotion(((Brarenix.Musketeer.Shared.HikVisionLib.HikVisionCameraObject)sender).Info,true);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(67478),Resources.CryptoHelper.LookupString(60434),3612);
			}
		}
		/// <summary>
		/// Mirror of the recording-started handler, except that it passes false to
		/// NotifyHikVisionMotion so the helper can tell the two transitions apart.
		/// </summary>
		private void OnHikVisionRecordingStopped(object sender,System.EventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67526),false,Resources.CryptoHelper.LookupString(67526),Resources.CryptoHelper.LookupString(60434),3620);
				NotifyHikVisionMotion(((Brarenix.Musketeer.Shared.HikVisionLib.HikVisionCameraObject)sender).Info,false);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(67526),Resources.CryptoHelper.LookupString(60434),3628);
			}
		}
		/// <summary>
		/// The status arguments are not read here; the handler only records that the event arrived.
		/// </summary>
		private void OnHikVisionRecordStatusChanged(object sender,Brarenix.Musketeer.Shared.HikVisionLib.HikVisionRecordStatusEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67572),false,Resources.CryptoHelper.LookupString(67572),Resources.CryptoHelper.LookupString(60434),3636);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(67572),Resources.CryptoHelper.LookupString(60434),3640);
			}
		}
		/// <summary>
		/// There is no try/catch here, so an exception thrown while writing the trace reaches
		/// whatever raised the event.
		/// </summary>
		private void OnPassiveEventLogged(object sender,System.EventArgs args) {
			Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67636),false,Resources.CryptoHelper.LookupString(67636),Resources.CryptoHelper.LookupString(60434),3648);
		}
		/// <summary>
		/// Like the handler above, this has no exception guard.
		/// </summary>
		private void OnTraceEventLogged(object sender,System.EventArgs args) {
			Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67672),false,Resources.CryptoHelper.LookupString(67672),Resources.CryptoHelper.LookupString(60434),3653);
		}
		/// <summary>
		/// Here the sender itself is cast to DahuaCameraInfo and passed on directly. The other
		/// camera family's handlers pass the sender's Info property instead.
		/// </summary>
		private void OnDahuaCameraRecordingStarted(object sender,System.EventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67714),false,Resources.CryptoHelper.LookupString(67714),Resources.CryptoHelper.LookupString(60434),3660);
				NotifyDahuaMotion((Brarenix.Musketeer.Shared.ACEntities.DahuaCameraInfo)sender,true);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(67714),Resources.CryptoHelper.LookupString(60434),3665);
			}
		}
		/// <summary>
		/// Stopped counterpart of the handler above, passing false to NotifyDahuaMotion.
		/// </summary>
		private void OnDahuaCameraRecordingStopped(object sender,System.EventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67754),false,Resources.CryptoHelper.LookupString(67754),Resources.CryptoHelper.LookupString(60434),3673);
				NotifyDahuaMotion((Brarenix.Musketeer.Shared.ACEntities.DahuaCameraInfo)sender,false);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(67754),Resources.CryptoHelper.LookupString(60434),3678);
			}
		}
		/// <summary>
		/// Does nothing unless IsEnabled(628) is true. The body has no try/catch, so a failed cast
		/// or a database error reaches the event raiser.
		/// </summary>
		private void OnDahuaRecordStatusChanged(object sender,Brarenix.Musketeer.Shared.DahuaCamera.DhuaRecordStatusEventArgs args) {
			if(Resources.CryptoHelper.IsEnabled(628)) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67792),false,Resources.CryptoHelper.LookupString(67792),Resources.CryptoHelper.LookupString(60434),3684);
				Brarenix.Musketeer.Shared.DahuaCamera.DahuaCameraObject camera=(Brarenix.Musketeer.Shared.DahuaCamera.DahuaCameraObject)sender;
				Brarenix.Musketeer.Shared.ACEntities.EventPanelInfo eventInfo;
				Brarenix.Musketeer.Shared.ACEntities.EventPanelInfo newEvent=new Brarenix.Musketeer.Shared.ACEntities.EventPanelInfo();
				// The event type comes from the camera's current Recording property, not from the
				// event arguments. For example, Recording false gives type 2, and true gives type
				// 1.
				newEvent.iEventType=camera.Recording?(byte)1:(byte)2;
				// The camera ID comes from the sender's Info, but the description on the next line
				// is built from args.Camera. It joins that camera's tDesc, the software name and
				// the server string, with looked-up separator text between each pair.
				newEvent.CameraId=((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)camera.Info).ID;
				((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)newEvent).tDesc=((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)args.Camera).tDesc+Resources.CryptoHelper.LookupString(3388)+Brarenix.Musketeer.Server.ServerRoot.CompanySolution.tSoftwareName+Resources.CryptoHelper.LookupString(3388)+Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strServer;
				// Every row written by this handler carries the same event-source constant.
				newEvent.iEventSource=(byte)229;
				// The two timestamps come from different clocks. The upload time is read from the
				// device through GetDateTime, and the real time is the server's local
				// DateTime.Now, so the two can differ by any clock skew.
				newEvent.dtEventUpload=camera.GetDateTime();
				newEvent.dtEventReal=System.DateTime.Now;
				eventInfo=newEvent;
				// Saves the row through the camera repository. eventInfo refers to the same object
				// as newEvent.
				Brarenix.Musketeer.Server.ServerDatabase.Instance.DahuaCamera.InsertEventDahuaRecording(eventInfo);
			}
		}
		/// <summary>
		/// Runs only when IsEnabled(632) is true. It then writes version changes to the database
		/// before passing the event on.
		/// </summary>
		private void OnHlxPanelInformationReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			if(Resources.CryptoHelper.IsEnabled(632)) {
				try {
					Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67848)+args.Entity.tDesc,false,Resources.CryptoHelper.LookupString(67906),Resources.CryptoHelper.LookupString(60434),3729);
					// The database is updated only when the DB version or the firmware text
					// differs between Entity and PreviousState. For example, the same fDBVersion
					// with a changed tFWVersion still triggers the update. If PreviousState is
					// null, reading its fields throws; the catch logs this, and the hub is never
					// fired.
					if(((Brarenix.Musketeer.Shared.ACEntities.AbstractHlxPanelInfo)(object)args.Entity).fDBVersion!=((Brarenix.Musketeer.Shared.ACEntities.AbstractHlxPanelInfo)(object)args.PreviousState).fDBVersion||((Brarenix.Musketeer.Shared.ACEntities.AbstractHlxPanelInfo)(object)args.Entity).tFWVersion!=((Brarenix.Musketeer.Shared.ACEntities.AbstractHlxPanelInfo)(object)args.PreviousState).tFWVersion) {
						Brarenix.Musketeer.Server.ServerDatabase.Instance.UpdateHlxPanelInfoVersion((Brarenix.Musketeer.Shared.ACEntities.AbstractHlxPanelInfo)(object)args.Entity);
					}
					// This runs after any version update, so subscribers are notified only once
					// the new version has been written.
					GetEventHub().FireHlxPanelInformationReceived(args);
				}
				catch (System.Exception ex) {
					Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(67906),Resources.CryptoHelper.LookupString(60434),3738);
				}
			}
		}
		/// <summary>
		/// Runs only when IsEnabled(636) is true. The trace records the panel description, the
		/// command and the raw acknowledge value.
		/// </summary>
		private void OnHlxCommandAcknowledged(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxCommandResponseEventArgs args) {
			if(Resources.CryptoHelper.IsEnabled(636)) {
				try {
					Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(67962)+((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)((Brarenix.Musketeer.Server.HlxNetwork)sender).Info).tDesc+Resources.CryptoHelper.LookupString(3388)+args.Command+Resources.CryptoHelper.LookupString(3388)+args.Acknowledge,false,Resources.CryptoHelper.LookupString(68010),Resources.CryptoHelper.LookupString(60434),3746);
					// Any nonzero acknowledge counts as a failure. A message is stored with a
					// download-failed title and with text produced by HlxAcknowledgeResponse from
					// the same code. The sender's Info is cloned and cast to the panel type only
					// to turn that code into text.
					if(args.Acknowledge!=0) {
						Brarenix.Musketeer.Shared.ACEntities.AbstractHlxPanelInfo panel=(Brarenix.Musketeer.Shared.ACEntities.AbstractHlxPanelInfo)(object)((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)((Brarenix.Musketeer.Server.HlxNetwork)sender).Info).Clone();
						Brarenix.Musketeer.Server.ServerDatabase.Instance.InsertMessage(new Brarenix.Musketeer.Shared.ACEntities.MessageInfo(Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strDownload+Resources.CryptoHelper.LookupString(3388)+Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strFailed,Resources.CryptoHelper.LookupString(68056),0,false,panel.HlxAcknowledgeResponse(args.Acknowledge),Resources.CryptoHelper.LookupString(68090),((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)((Brarenix.Musketeer.Server.HlxNetwork)sender).Info).tDesc,Brarenix.Musketeer.Server.ServerRoot.CompanySolution.tSoftwareName+Resources.CryptoHelper.LookupString(3388)+Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strServer));
					}
					// The hub is fired for every acknowledgement, success or failure, after any
					// failure message has been stored.
					GetEventHub().FireHlxAcknowledgeReceived(args);
					// The installer code is updated only when the installer-code command succeeds
					// with acknowledge 0. For example, InstallerCode with acknowledge 3 stores a
					// failure message and fires the hub, but leaves the installer code unchanged.
					if(args.Command==eHlxCommands.InstallerCode && args.Acknowledge==0) {
						Brarenix.Musketeer.Server.ServerDatabase.Instance.UpdateHlxPanelInfoInstallerCodeOld(((Brarenix.Musketeer.Server.HlxNetwork)sender).Info);
					}
				}
				catch (System.Exception ex) {
					Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(68010),Resources.CryptoHelper.LookupString(60434),3762);
				}
			}
		}
		/// <summary>
		/// Unlike the gated handlers above, this one returns at once when IsEnabled(640) is true
		/// and goes on only when it is false.
		/// </summary>
		private void OnHlxWrongBlockReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxWrongNumberEventArgs args) {
			if (Resources.CryptoHelper.IsEnabled(640)) return;
			try {
				// The trace joins the panel description, the command and the reported block
				// number, using the looked-up separator text between them.
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(68112)+((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)((Brarenix.Musketeer.Server.HlxNetwork)sender).Info).tDesc+Resources.CryptoHelper.LookupString(3388)+args.Command+Resources.CryptoHelper.LookupString(3388)+args.BlockNumber,false,Resources.CryptoHelper.LookupString(68158),Resources.CryptoHelper.LookupString(60434),3770);
				GetEventHub().FireHlxWrongBlockReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(68158),Resources.CryptoHelper.LookupString(60434),3775);
			}
		}
		/// <summary>
		/// Writes a trace, then hands the unchanged arguments to the hub. If the hub's subscribers
		/// throw, the catch here logs the exception and stops it from reaching the panel
		/// connection.
		/// </summary>
		private void OnHlxAutomationConfigurationReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(68202)+args.Entity.tDesc,false,Resources.CryptoHelper.LookupString(68274),Resources.CryptoHelper.LookupString(60434),3783);
				GetEventHub().FireHlxAutomationConfigurationReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(68274),Resources.CryptoHelper.LookupString(60434),3788);
			}
		}
		/// <summary>
		/// Same trace-then-forward pattern, for automation key options.
		/// </summary>
		private void OnHlxAutomationKeyOptionReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(68344)+args.Entity.tDesc,false,Resources.CryptoHelper.LookupString(68408),Resources.CryptoHelper.LookupString(60434),3796);
				GetEventHub().FireHlxAutomationKeyOptionReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(68408),Resources.CryptoHelper.LookupString(60434),3801);
			}
		}
		/// <summary>
		/// Same trace-then-forward pattern, for enrolling data.
		/// </summary>
		private void OnHlxEnrollingReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(68470)+args.Entity.tDesc,false,Resources.CryptoHelper.LookupString(68514),Resources.CryptoHelper.LookupString(60434),3809);
				GetEventHub().FireHlxEnrollingReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(68514),Resources.CryptoHelper.LookupString(60434),3814);
			}
		}
		/// <summary>
		/// Same pattern; the arguments are passed to the hub exactly as they arrived.
		/// </summary>
		private void OnHlxGlobalCommunicationSettingsReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(68556)+args.Entity.tDesc,false,Resources.CryptoHelper.LookupString(68636),Resources.CryptoHelper.LookupString(60434),3822);
				GetEventHub().FireHlxGlobalCommunicationSettingsReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(68636),Resources.CryptoHelper.LookupString(60434),3827);
			}
		}
		/// <summary>
		/// Same pattern, forwarded to FireHlxGPRSSettingsReceived.
		/// </summary>
		private void OnHlxGprsSettingsReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(68714)+args.Entity.tDesc,false,Resources.CryptoHelper.LookupString(68764),Resources.CryptoHelper.LookupString(60434),3835);
				GetEventHub().FireHlxGPRSSettingsReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(68764),Resources.CryptoHelper.LookupString(60434),3840);
			}
		}
		/// <summary>
		/// The trace takes the description from the sender's Info rather than from args.Entity. The
		/// sender must therefore be an HlxNetwork; otherwise the cast throws, the catch logs it,
		/// and the event is not forwarded.
		/// </summary>
		private void OnHlxInstallerCodeReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(68812)+((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)((Brarenix.Musketeer.Server.HlxNetwork)sender).Info).tDesc,false,Resources.CryptoHelper.LookupString(68864),Resources.CryptoHelper.LookupString(60434),3848);
				GetEventHub().FireHlxInstallerCodeReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(68864),Resources.CryptoHelper.LookupString(60434),3853);
			}
		}
		/// <summary>
		/// Like the installer-code handler, this reads the description from the sender, so it
		/// depends on an HlxNetwork sender.
		/// </summary>
		private void OnHlxMessagesConfigurationReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(68914)+((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)((Brarenix.Musketeer.Server.HlxNetwork)sender).Info).tDesc,false,Resources.CryptoHelper.LookupString(68982),Resources.CryptoHelper.LookupString(60434),3861);
				GetEventHub().FireHlxMessagesConfigurationReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(68982),Resources.CryptoHelper.LookupString(60434),3866);
			}
		}
		/// <summary>
		/// Takes the description from args.Entity, so it does not depend on the sender's type.
		/// </summary>
		private void OnHlxZoneInformationReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(69048)+args.Entity.tDesc,false,Resources.CryptoHelper.LookupString(69104),Resources.CryptoHelper.LookupString(60434),3874);
				GetEventHub().FireHlxZoneInformationReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(69104),Resources.CryptoHelper.LookupString(60434),3879);
			}
		}
		/// <summary>
		/// Same trace-then-forward pattern, for security configuration.
		/// </summary>
		private void OnHlxSecurityConfigurationReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(69158)+args.Entity.tDesc,false,Resources.CryptoHelper.LookupString(69226),Resources.CryptoHelper.LookupString(60434),3887);
				GetEventHub().FireHlxSecurityConfigurationReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(69226),Resources.CryptoHelper.LookupString(60434),3892);
			}
		}
		/// <summary>
		/// Same trace-then-forward pattern, for communication numbers and codes.
		/// </summary>
		private void OnHlxCommunicationNumbersAndCodesReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(69292)+args.Entity.tDesc,false,Resources.CryptoHelper.LookupString(69374),Resources.CryptoHelper.LookupString(60434),3900);
				GetEventHub().FireHlxCommunicationNumbersAndCodesReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(69374),Resources.CryptoHelper.LookupString(60434),3905);
			}
		}
		/// <summary>
		/// Takes the description from the sender's Info, so a sender other than HlxNetwork stops
		/// the status from reaching the hub.
		/// </summary>
		private void OnHlxSystemStatusReceived(object sender,Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs args) {
			try {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(69454)+((Brarenix.Musketeer.Shared.ACEntities.BaseEntityInfo)((Brarenix.Musketeer.Server.HlxNetwork)sender).Info).tDesc,false,Resources.CryptoHelper.LookupString(69504),Resources.CryptoHelper.LookupString(60434),3913);
				GetEventHub().FireHlxSystemStatusReceived(args);
			}
			catch (System.Exception ex) {
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex,true,Resources.CryptoHelper.LookupString(69504),Resources.CryptoHelper.LookupString(60434),3918);
			}
		}
	}
}
