/*
 * Routes each queued engine message to a handler by testing its runtime type against four message
 * families: client, network, video and Hlx network. It then switches on that family's operation
 * enum. Each case casts the message's Args to the event-argument type its handler expects and
 * calls the handler with the message's Sender. Whoever builds a message must therefore pair each
 * operation with exactly the argument type cast here. Operations with no case are dropped without
 * notice, and any exception raised by a cast or a handler is logged through
 * RILCommonDebug.ErrorLog and not rethrown.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks.Dataflow;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.DahuaCamera;
using System.Data.SqlClient;

namespace Brarenix.Musketeer.Server
{
	internal sealed partial class MainEngine
	{
        // ************************************* Process                          
        #region Process

        /// <summary>
        /// The main method that processes the messages
        /// </summary>
        /// <param name="msg">the posted base message</param>
        private void ProcessMessage(BaseMessage msg)
        {
            // The try spans all four branches, so an InvalidCastException from a mismatched Args,
            // or any exception thrown inside a handler, ends the work for this one message only.
            // It is logged by the catch below and ProcessMessage returns normally.
            try
            {
                // The families are tested in this order and only the first matching branch runs. A
                // null msg matches none of the is tests and falls through with no effect. If one
                // message type derived from a type tested earlier, the earlier branch would take
                // it.
                if (msg is BaseClientMessage)
                {
                    // The cast follows a successful is test on the same object, so it cannot fail.
                    var m = (BaseClientMessage)msg;

                    // The operation name goes to EngineMessages.Mark before the switch, so it is
                    // recorded even for operations with no case below and even when the handler
                    // later throws.
                    EngineMessages.Mark(m.Operation.ToString());
                    // The switch has no default branch, so an operation value without a case is
                    // marked and then silently ignored.
                    switch (m.Operation)
                    {
                        case ServerOperation.DoorsUpdated:
                            // Most client cases use a direct cast. If Args holds another type, the
                            // cast throws, the handler is skipped and the catch logs the error.
                            // For a class type, a null Args casts to null and reaches the handler
                            // as null.
                            OnDoorsUpdated(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.DownloadInserted:
                            OnDownloadInserted(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.InputsUpdated:
                            OnInputsUpdated(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.OutputsUpdated:
                            OnOutputsUpdated(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.CamerasUpdated:
                            OnCamerasUpdated(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.PanelManualOperation:
                            // PanelManualOperation here and MassManualOperation below both take
                            // EntityEventArgs but are handled by separate methods.
                            OnPanelManualOperat(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.PanelTest:
                            OnPanelTest(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.ReadersUpdated:
                            OnReadersUpdated(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.StartFindPanel:
                            OnStartedFindPanel(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.SearchExtensionManual:
                            OnSearchExtensionManual(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.StopFindPanel:
                            OnStoppedFindPanel(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.UpdateTimeDate:
                            // UpdateTimeDate needs UpdateTimeDateEventArgs, while the
                            // RequestTimeDate case below only needs EntityEventArgs.
                            OnUpdateTimeDate(m.Sender, (UpdateTimeDateEventArgs)m.Args);
                            break;
                        case ServerOperation.RequestUserStatus:
                            OnRequestUserStatus(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.RequestTimeDate:
                            OnRequestTimeDate(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.MassManualOperation:
                            OnMassManualOperation(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.FirmwareUpdate:
                            // Firmware update, backup, export and import each require their own
                            // argument type. Sending a generic EntityEventArgs with any of these
                            // operations fails at the cast.
                            OnFirmwareUpdate(m.Sender, (FirmwareUpdateEventArgs)m.Args);
                            break;
                        case ServerOperation.BackupNow:
                            OnBackup(m.Sender, (BackupEventArgs)m.Args);
                            break;
                        case ServerOperation.ExportNow:
                            OnExport(m.Sender, (ExportEventArgs)m.Args);
                            break;
                        case ServerOperation.ImportNow:
                            OnImport(m.Sender, (ImportEventArgs)m.Args);
                            break;
                        case ServerOperation.ImportEarlierDBAS525:
                            // Both earlier-database import operations cast to BackupEventArgs, the
                            // same type used by BackupNow, yet each goes to its own handler.
                            OnImportOld(m.Sender, (BackupEventArgs)m.Args);
                            break;
                        case ServerOperation.ImportEarlierDBAxTraxNG:
                            OnImportEarlier(m.Sender, (BackupEventArgs)m.Args);
                            break;
                        case ServerOperation.ClearNow:
                            OnClear(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.RestartNow:
                            // RestartNow, and ShrinkNow below, forward Args without a cast, so
                            // these cases cannot throw a cast error whatever Args holds.
                            OnRestart(m.Sender, m.Args);
                            break;
                        case ServerOperation.ShrinkNow:
                            OnShrink(m.Sender, m.Args);
                            break;
                        case ServerOperation.CopyDB:
                            // CopyDB is the only client case that expects CopyDBEventArgs.
                            OnCopyDB(m.Sender, (CopyDBEventArgs)m.Args);
                            break;
                        case ServerOperation.BackupUpdated:
                            OnBackupUpdated(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.ClearEvents:
                            // ClearEvents needs ClearEventsEventArgs, unlike ClearNow above, which
                            // takes EntityEventArgs.
                            OnClearEvents(m.Sender, (ClearEventsEventArgs)m.Args);
                            break;
                        case ServerOperation.ModemInitialize:
                            // The three modem operations share EntityEventArgs and differ only in
                            // the handler called.
                            OnModemInitialize(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.ModemConnect:
                            OnModemConnect(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.ModemDisconnect:
                            OnModemDisconnect(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.FullStop:
                            OnFullStop(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.AlarmUpdated:
                            OnAlarmUpdated(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.AntipassUpdated:
                            OnAntipassUpdated(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.VitraxServerUpdated:
                            // The three video-server update, delete and insert operations all cast
                            // to EntityEventArgs.
                            OnVitraxServerUpdated(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.VitraxServerDeleted:
                            OnVitraxServerDeleted(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.VitraxServerInserted:
                            OnVitraxServerInserted(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.EntitiesChanged:
                            // EntitiesChanged casts to EntitiesChangedEventArgs, not to the
                            // single-entity EntityEventArgs used by the update cases above.
                            OnEntitiesChanged(m.Sender, (EntitiesChangedEventArgs)m.Args);
                            break;
                        case ServerOperation.EventInserted:
                            OnEventInserted(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.StatusChanged:
                            OnStatusChanged(m.Sender, (ServerStatusChangedEventArgs)m.Args);
                            break;
                        case ServerOperation.LanguageChanged:
                            OnLanguageChanged(m.Sender, (LanguageChangedEventArgs)m.Args);
                            break;
                        case ServerOperation.MessageInserted:
                            // MessageInserted is the client case that casts to SystemEventArgs.
                            OnMessageInserted(m.Sender, (SystemEventArgs)m.Args);
                            break;
                        case ServerOperation.LinkChanged:
                            OnLinkChanged(m.Sender, (LinkChangedEventArgs)m.Args);
                            break;
						case ServerOperation.FullUploadInitialized:
							// FullUploadInitialized uses FullUploadEventArgs, the same type the
							// network branch's FullUploadStatus case expects.
							OnFullUploadInitialized(m.Sender, (FullUploadEventArgs)m.Args);
							break;
						case ServerOperation.HlxRequest:
							OnHlxRequest(m.Sender, (HlxRequestEventArgs)m.Args);
							break;
                        case ServerOperation.HlxUpdate:
                            OnHlxUpdate(m.Sender, (HlxUpdateEventArgs)m.Args);
                            break;
						case ServerOperation.StartSearchHlx:
							// StartSearchHlx and StartReceiveEventsHlx share DeviceIdEventArgs.
							// The other Hlx client requests around them each expect a dedicated
							// argument type.
							OnStartSearchHlx(m.Sender, (DeviceIdEventArgs)m.Args);
							break;
						case ServerOperation.StartReceiveEventsHlx:
							OnStartReceiveEventsHlx(m.Sender, (DeviceIdEventArgs)m.Args);
							break;
                        case ServerOperation.StartFirmwareUpgradeHlx:
                            OnStartFirmwareUpgradeHlx(m.Sender, (HlxFirmwareUpgradeEventArgs)m.Args);
                            break;
						case ServerOperation.HlxSystemStatusUpdate:
							OnHlxSystemStatusUpdate(m.Sender, (HlxSystemStatusEventArgs)m.Args);
							break;
						case ServerOperation.HlxCommand:
							OnHlxCommand(m.Sender, (HlxCommandEventArgs)m.Args);
							break;
						case ServerOperation.HlxRemotePCActivation:
							OnHlxRemotePCActivation(m.Sender, (HlxRemotePCActivationEventArgs)m.Args);
							break;
                        case ServerOperation.WatchdogMessage:
                            OnWatchdogMessage(m.Sender, (WatchdogMessageEventArgs)m.Args);
                            break;
                        case ServerOperation.IniSettingsChanged:
                            // IniSettingsChanged forwards Args uncast, so any argument object,
                            // including null, reaches the handler unchanged.
                            OnIniSettingsChanged(m.Sender, m.Args);
                            break;
                        case ServerOperation.ResetCounter:
                            OnResetCounter(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case ServerOperation.SnapshotAdded:
                            OnSnapshotAdded(m.Sender, (EntityEventArgs)m.Args);
                            break;
						case ServerOperation.HlxRestoreDefaultSettings:
							OnHlxRestoreDefaultSettings(m.Sender, (HlxRestoreDefaultSettingsEventArgs)m.Args);
							break;
						case ServerOperation.HikVisionRecording:
							OnHikVisionRecording(m.Sender, (EntityEventArgs)m.Args);
							break;
						case ServerOperation.TKStatusChanged:
							OnTKStatusChanged(m.Sender, (TKStatusChangedEventArgs)m.Args);
							break;
						case ServerOperation.TKRestartSyncronization:
							// TKRestartSyncronization forwards Args uncast, while TKStatusChanged
							// above requires TKStatusChangedEventArgs.
							OnTKRestartSyncronization(m.Sender, m.Args);
							break;
						case ServerOperation.HikVisionCommand:
							OnHikVisionCommand(m.Sender, (HikVisionCommandEventArgs)m.Args);
							break;
						case ServerOperation.DahuaRecording:
							OnDahuaRecording(m.Sender, (EntityEventArgs)m.Args);
							break;
						case ServerOperation.DahuaCommand:
							OnDahuaCommand(m.Sender, (DahuaCommandEventArgs)m.Args);
							break;
						case ServerOperation.HaspChanged:
							OnHaspChanged(m.Sender, (HaspStatusEventArgs)m.Args);
							break;
                        case ServerOperation.DebugCommand:
                            OnDebugCommand(m.Sender, (DebugCommandEventArgs)m.Args);
                            break;
						case ServerOperation.DatabaseDisconnected:
							// DatabaseDisconnected forwards Args uncast.
							OnDatabaseDisconnected(m.Sender, m.Args);
							break;
                        case ServerOperation.TerminalSnapshot:
                            // This is the only case that uses as instead of a direct cast. If Args
                            // is not a TerminalSnapshotEventArgs, the handler receives null rather
                            // than the catch logging a cast error.
                            OnTerminalSnapshot(m.Sender, m.Args as TerminalSnapshotEventArgs);
                            break;
					}
                }

                else if (msg is BaseNetworkMessage)
                {
                    // The cast follows a successful is test, so it cannot fail.
                    var m = (BaseNetworkMessage)msg;
                    // Network operations are recorded through EngineMessages.Mark before dispatch,
                    // the same way client operations are.
                    EngineMessages.Mark(m.Operation.ToString());
                    switch (m.Operation)
                    {
                        case NetworkOperation.PanelFailed:
                            OnPanelFailed(m.Sender, (PanelFailedEventArgs)m.Args);
                            break;
                        case NetworkOperation.PanelFailCanceled:
                            OnPanelFailCanceled(m.Sender, (EntityEventArgs)m.Args);
                            break;
                        case NetworkOperation.NetworkFailed:
                            // NetworkFailed forwards Args uncast.
                            OnNetworkFailed(m.Sender, m.Args);
                            break;
                        case NetworkOperation.ManualOperationState:
                            OnManualOperationState(m.Sender, (ManualOperationStateEventArgs)m.Args);
                            break;
                        case NetworkOperation.EventNumChanged:
                            OnEventNumChanged(m.Sender, (EventNumChangedEventArgs)m.Args);
                            break;
                        case NetworkOperation.PanelStatusChanged:
                            // PanelStatusChanged and NetworkStatusChanged share
                            // StatusChangedEventArgs, the same type the Hlx branch's StatusChanged
                            // case casts to.
                            OnPanelStatusChanged(m.Sender, (StatusChangedEventArgs)m.Args);
                            break;
                        case NetworkOperation.NetworkStatusChanged:
                            OnNetworkStatusChanged(m.Sender, (StatusChangedEventArgs)m.Args);
                            break;
                        case NetworkOperation.TransportState:
                            OnTransportState(m.Sender, (TransportStateEventArgs)m.Args);
                            break;
                        case NetworkOperation.TimeOutNow:
                            // TimeOutNowEventArgs is also the type cast by the Hlx branch's
                            // TimeoutNow case.
                            OnTimeOutNow(m.Sender, (TimeOutNowEventArgs)m.Args);
                            break;
                        case NetworkOperation.AnswerFirmVer:
                            // Each Answer operation below carries its own argument type, so a
                            // reply delivered with the wrong Args type is logged as a cast error
                            // and not handled.
                            OnAnswerFirmVer(m.Sender, (AnswerFirmVerEventArgs)m.Args);
                            break;
                        case NetworkOperation.AnswerUsersStatus:
                            OnAnswerUsersStatus(m.Sender, (AnswerUsersStatusEventArgs)m.Args);
                            break;
                        case NetworkOperation.AnswerTime:
                            OnAnswerTime(m.Sender, (AnswerTimeEventArgs)m.Args);
                            break;
                        case NetworkOperation.AnswerFirmware:
                            OnAnswerFirmware(m.Sender, (AnswerFirmwareEventArgs)m.Args);
                            break;
                        case NetworkOperation.AnswerEvents:
                            OnAnswerEvents(m.Sender, (AnswerEventsEventArgs)m.Args);
                            break;
                        case NetworkOperation.PanelPassword:
                            OnPanelPassword(m.Sender, (PanelPasswordEventArgs)m.Args);
                            break;
                        case NetworkOperation.AnswerAck80:
                            OnAnswerAck80(m.Sender, (AnswerAck80EventArgs)m.Args);
                            break;
                        case NetworkOperation.PanelDetected:
                            OnPanelDetected(m.Sender, (PanelDetectedEventArgs)m.Args);
                            break;
                        case NetworkOperation.LinkedMessageFinished:
                            OnLinkedMessageFinished(m.Sender, (LinkedMessageFinishedEventArgs)m.Args);
                            break;
                        case NetworkOperation.ModemCommandEvent:
                            OnModemCommandEvent(m.Sender, (ModemCommandEventArgs)m.Args);
                            break;
                        // This explicit empty case behaves the same as having no case, because the
                        // switch has no default. The operation is still recorded by the Mark call
                        // above.
                        case NetworkOperation.DownloadStatusChanged:
                            //Nothing to do
                            break;
						case NetworkOperation.FirmwareProgrammingStatus:
							OnFirmwareProgrammingStatus(m.Sender, (FirmwareProgrammingEventArgs)m.Args);
							break;
						case NetworkOperation.FullUploadStatus:
							OnFullUploadStatus(m.Sender, (FullUploadEventArgs)m.Args);
							break;
						case NetworkOperation.PanelsUpdated:
							// PanelsUpdated forwards Args uncast.
							OnPanelsUpdated(m.Sender, m.Args);
							break;
						case NetworkOperation.FirmwareProgrammAC825ExtensionsState:
							// The extensions firmware-state case reuses
							// ManualOperationStateEventArgs, the same type as the
							// ManualOperationState case above.
							OnFirmwareProgrammAC825ExtensionsState(m.Sender, (ManualOperationStateEventArgs)m.Args);
							break;
                    }
                }

				else if (msg is BaseVideoMessage)
				{
					// The cast follows a successful is test, so it cannot fail.
					var m = (BaseVideoMessage)msg;
					// Video operations are also recorded through EngineMessages.Mark before
					// dispatch.
					EngineMessages.Mark(m.Operation.ToString());
					switch (m.Operation)
					{
						case VideoOperation.VitraxServerConnected:
							// Connected, disconnected and connection-failed notifications forward
							// Args uncast. Only the motion and record status cases in this group
							// cast.
							OnServerConnected(m.Sender, m.Args);
							break;
						case VideoOperation.VitraxServerDisconnected:
							OnServerDisconnected(m.Sender, m.Args);
							break;
						case VideoOperation.VitraxMotionStatus:
							OnMotionStatus(m.Sender, (MotionStatusEventArgs)m.Args);
							break;
						case VideoOperation.VitraxConnectionFailed:
							OnConnectionFailed(m.Sender, m.Args);
							break;
						case VideoOperation.VitraxRecordStatus:
							OnRecordStatus(m.Sender, (RecordStatusEventArgs)m.Args);
							break;


						case VideoOperation.HikVisionServerConnected:
							// This camera group follows the same pattern: connect, disconnect and
							// motion start and stop pass Args uncast, and only the record-status
							// change casts to its own argument type.
							OnHikVisionConnected(m.Sender, m.Args);
							break;
						case VideoOperation.HikVisionServerDisconnected:
							OnHikVisionDisconnected(m.Sender, m.Args);
							break;
						case VideoOperation.HikVisionMotionStart:
							OnHikVisionMotionStart(m.Sender, m.Args);
							break;
						case VideoOperation.HikVisionMotionStop:
							OnHikVisionMotionStop(m.Sender, m.Args);
							break;
						case VideoOperation.HikVisionRecordStatusChanged:
							OnHikVisionRecordStatusChanged(m.Sender, (HikVisionRecordStatusEventArgs)m.Args);
							break;
						case VideoOperation.DahuaServerConnected:
							// This group repeats that pattern, with the record-status case casting
							// to DhuaRecordStatusEventArgs.
							OnDahuaConnected(m.Sender, m.Args);
							break;
						case VideoOperation.DahuaServerDisconnected:
							OnDahuaDisconnected(m.Sender, m.Args);
							break;
						case VideoOperation.DahuaMotionStart:
							OnDahuaMotionStart(m.Sender, m.Args);
							break;
						case VideoOperation.DahuaMotionStop:
							OnDahuaMotionStop(m.Sender, m.Args);
							break;
						case VideoOperation.DahuaRecordStatusChanged:
							OnDahuaRecordStatusChanged(m.Sender, (DhuaRecordStatusEventArgs)m.Args);
							break;

						case VideoOperation.LuxriotPlateDetected:
						    // Plate detection goes to the lprManager field rather than a
						    // MainEngine handler, and it also receives this.ServerRemoting. If
						    // lprManager is null, the call throws and the catch logs it.
						    this.lprManager.OnPlateDetected(m.Sender, m.Args, this.ServerRemoting);
						    
							break;
					}
				}

				else if (msg is BaseHlxNetworkMessage)
				{
					// The cast follows a successful is test, so it cannot fail. Unlike the other
					// three branches, this one calls no EngineMessages.Mark, so Hlx network
					// operations are not recorded there.
					var m = (BaseHlxNetworkMessage)msg;
					switch (m.Operation)
					{
						case HlxNetworkOperation.AcknowledgeReceived:
							// AcknowledgeReceived casts to HlxCommandResponseEventArgs. Most of
							// the device-report cases that follow share HLXDeviceEventArgs.
							OnAcknowledgeReceived(m.Sender, (HlxCommandResponseEventArgs)m.Args);
							break;
						case HlxNetworkOperation.AutomationConfigurationReceived:
							// The configuration and setting replies from here down to
							// CommunicationNumbersAndCodesReceived all cast to HLXDeviceEventArgs,
							// so a sender can use one argument type for all of them.
							OnAutomationConfigurationReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.AutomationKeyOptionReceived:
							OnAutomationKeyOptionReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.EnrollingReceived:
							OnEnrollingReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.EraseEndedReceived:
							OnEraseEndedReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.GlobalCommunicationSettingsReceived:
							OnGlobalCommunicationSettingsReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.GPRSSettingsReceived:
							OnGPRSSettingsReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.InstallerCodeReceived:
							OnInstallerCodeReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.MessagesConfigurationReceived:
							OnMessagesConfigurationReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.PanelInformationReceived:
							OnPanelInformationReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.RSSIReceived:
							OnRSSIReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.SystemStatusReceived:
							OnSystemStatusReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.WrongBlockReceived:
							// WrongBlockReceived needs HlxWrongNumberEventArgs, while
							// WrongDateReceived just below takes the shared HLXDeviceEventArgs.
							OnWrongBlockReceived(m.Sender, (HlxWrongNumberEventArgs)m.Args);
							break;
						case HlxNetworkOperation.WrongDateReceived:
							OnWrongDateReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.ZoneInformationReceived:
							OnZoneInformationReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.SecurityConfigurationReceived:
							OnSecurityConfigurationReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.CommunicationNumbersAndCodesReceived:
							OnCommunicationNumbersAndCodesReceived(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.SearchStatusChanged:
							// SearchStatusChanged casts to HlxSearchStatusEventArgs.
							OnSearchStatusChanged(m.Sender, (HlxSearchStatusEventArgs)m.Args);
							break;
						case HlxNetworkOperation.StatusChanged:
							// This is routed to OnHlxStatusChanged, separate from the client
							// branch's OnStatusChanged, although its argument type matches the
							// network branch's status cases.
							OnHlxStatusChanged(m.Sender, (StatusChangedEventArgs)m.Args);
							break;
						case HlxNetworkOperation.TimeoutNow:
							OnHlxTimeoutNow(m.Sender, (TimeOutNowEventArgs)m.Args);
							break;
						case HlxNetworkOperation.LinkedMessageFinished:
							// The Hlx linked-message case casts to
							// HlxLinkedMessageFinishedEventArgs, not to the network branch's
							// LinkedMessageFinishedEventArgs.
							OnHlxLinkedMessageFinished(m.Sender, (HlxLinkedMessageFinishedEventArgs)m.Args);
							break;
						case HlxNetworkOperation.EventsReceived:
							OnHlxEventsReceived(m.Sender, (HlxEventsReceivedEventArgs)m.Args);
							break;
						// Like the network branch's empty case, this explicit case does nothing,
						// which matches the behaviour of an operation with no case.
						case HlxNetworkOperation.DownloadStatusChanged:
							//Nothing to do
							break;
						case HlxNetworkOperation.WrongTypeDetected:
							OnWrongTypeDetected(m.Sender, (HLXDeviceEventArgs)m.Args);
							break;
						case HlxNetworkOperation.KeepAliveStatusReceived:
							// The keep-alive and bypass status cases each cast to their own
							// argument type.
							OnHlxKeepAliveStatusReceived(m.Sender, (HlxKeepAliveStatusReceivedEventArgs)m.Args);
							break;
						case HlxNetworkOperation.SystemBypassStatusReceived:
							OnHlxSystemBypassStatusReceived(m.Sender, (HlxSystemBypassStatusReceivedEventArgs)m.Args);
							break;
					}
				}
            }
            catch (Exception ex)
            {
                // After logging, the method returns and the message is not retried or rethrown, so
                // the failed message's effect is lost.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion Process
    }
}
