/*
 * Handles events raised by panels, networks and modems. Most handlers write a debug line, update
 * the shared DB singleton (queued downloads, message log, panel and network status) and forward a
 * device event through ServerRemoting. Several then call SendSystemStatus to push the combined
 * status. Every handler catches all exceptions and sends them to the error log, so a failure never
 * reaches the component that raised the event. The last three handlers take requests from the
 * panel configuration form and queue them on the panel's network through NetworksManager. They
 * drop the request when that network is not registered. Queued downloads are added on some status
 * transitions and deleted by MessageId when an answer or linked message completes.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using SendSpecialRequestsMessage = Brarenix.Musketeer.Server.Messages.Protocol825.SendSpecialRequestsMessage;
using System;
using System.Collections.Generic;
using System.Linq;
using static Brarenix.Musketeer.Server.Server_State.SystemState;

namespace Brarenix.Musketeer.Server
{
    using Resources = Brarenix.Musketeer.Shared.SharedResources.Resources;
	internal sealed partial class MainEngine : IDisposable
	{
		#region Event Handlers

		/// <summary>
		/// Removes the queued download that this answer acknowledges, then tells clients a password
		/// was received for this panel. The received flag is always true here.
		/// </summary>
		private void OnPanelPassword(object sender, AnswerAck80EventArgs args)
		{
			try
			{
				// The sender must be an IPanel. Any other sender throws, the catch logs it, and no
				// download is deleted and no event fires.
				IPanel panel = (IPanel)sender;
				RILCommonDebug.DBG("OnPanelPassword " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);

				// Delete from downloads
				if (args.Message.MessageId != 0)
				{
					DB.Instance.DeleteDownload(args.Message.MessageId);
				}

				// Fire event
				ServerRemoting.FireDeviceEvent(AC215Commands.PasswordRecieved, new BaseEntityInfo[1] { panel.BaseInfo }, true);
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		/// <summary>
		/// Dispatches on the message command. For input, output and reader messages, position i of
		/// the Operations array refers to the panel's i-th entity. Each changed position writes a
		/// localized and an English manual-operation record to the DB, and all changed entities go
		/// out in one event. That event fires even when its list is empty.
		/// </summary>
		private void OnManualOperationState(object sender, ManualOperationStateEventArgs args)
		{
			try
			{
				IPanel panel = (IPanel)sender;
				RILCommonDebug.DBG("OnManualOperationState " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);

				switch (args.Message.Command)
				{
					// Input Manual
					case AC215Commands.InputManual:
						IInputManualMessage inputManualMessage = (IInputManualMessage)args.Message;
						List<InOutInfo> arrInputManual = new List<InOutInfo>();

						// The loop stops at the shorter of the two arrays, so extra operations or
						// extra inputs are ignored. For example, 8 operations against 4 inputs
						// checks only positions 0 to 3.
						for (int i = 0; i < inputManualMessage.Operations.Length && i < panel.Inputs.Length; i++)
						{
							// Positions marked NoChange are skipped: no DB record is written and
							// the input is not included in the event.
							if ((eManualOperationType)inputManualMessage.Operations[i] != eManualOperationType.NoChange)
							{
								InOutInfo info = panel.Inputs[i];
								arrInputManual.Add(info);

								// Insert to db
								DB.Instance.InsertMessageDownload(args.Received, Resources.Strings.strManualOperation + " " + info.tDesc,
										Resources.Strings.GetEngByName("strManualOperation") + " " + info.tDesc, panel.BaseInfo.tDesc,
										info.IdPanel);
							}
						}

						// Fire event
						ServerRemoting.FireDeviceEvent(inputManualMessage.Command, arrInputManual.Cast<BaseEntityInfo>().ToArray(), args.Received);
						break;

					// Output Manual
					case AC215Commands.OutputManual:
						IOutputManualMessage outputManualMessage = (IOutputManualMessage)args.Message;
						List<InOutInfo> arrOutputManual = new List<InOutInfo>();
						// Outputs and doors are merged into one array, so an operation index can
						// point at either one. Which index is which depends on the order
						// PanelOutputsAndDoorArrray builds.
						InOutInfo[] arrPanelOutputsDoors = panel.BaseInfo.PanelOutputsAndDoorArrray(panel.Outputs, panel.Doors);

						for (int i = 0; i < outputManualMessage.Operations.Length && i < arrPanelOutputsDoors.Length; i++)
						{
							if ((eManualOperationType)outputManualMessage.Operations[i].OpType != eManualOperationType.NoChange)
							{
								InOutInfo info = arrPanelOutputsDoors[i];
								arrOutputManual.Add(info);

								// Insert to db
								DB.Instance.InsertMessageDownload(args.Received, Resources.Strings.strManualOperation + " " + info.tDesc,
										Resources.Strings.GetEngByName("strManualOperation") + " " + info.tDesc, panel.BaseInfo.tDesc,
										panel.BaseInfo.ID);
							}
						}
						// Fire event
						ServerRemoting.FireDeviceEvent(outputManualMessage.Command, arrOutputManual.Cast<BaseEntityInfo>().ToArray(), args.Received);
						break;

					// Reader Manual
					case AC215Commands.ReaderManual:
						IReaderManualMessage readerManualMessage = (IReaderManualMessage)args.Message;
						List<ReaderInfo> arrReaderManual = new List<ReaderInfo>();

						for (int i = 0; i < readerManualMessage.Operations.Length && i < panel.Readers.Length; i++)
						{
							// Reader operations use their own enum, and NormalActivity plays the
							// role of "no change".
							if ((eReaderOperationType)readerManualMessage.Operations[i] != eReaderOperationType.NormalActivity)
							{
								ReaderInfo info = panel.Readers[i];
								arrReaderManual.Add(info);

								// Insert to db
								DB.Instance.InsertMessageDownload(args.Received, Resources.Strings.strManualOperation + " " + info.tDesc,
										Resources.Strings.GetEngByName("strManualOperation") + " " + info.tDesc, panel.BaseInfo.tDesc,
										info.IdPanel);
							}
						}

						// Fire event
						ServerRemoting.FireDeviceEvent(readerManualMessage.Command, arrReaderManual.Cast<BaseEntityInfo>().ToArray(), args.Received);
						break;
					
					// BaseManual
					case AC215Commands.BaseManual:
						ServerRemoting.FireDeviceEvent(args.Message.Command, new BaseEntityInfo[1] { panel.BaseInfo }, args.Received);
						break;

					// Post231Complete
					case AC215Commands.Post231Complete:
						// The command alone is not enough. The event fires only when the message
						// is the Protocol825 SendSpecialRequestsMessage with PanelReset set. Any
						// other Post231Complete message produces nothing.
						if (args.Message is SendSpecialRequestsMessage &&
							((SendSpecialRequestsMessage)args.Message).PanelReset)
						{
							ServerRemoting.FireDeviceEvent(args.Message.Command, new BaseEntityInfo[1] { panel.BaseInfo }, args.Received);
						}
						break;

					case AC215Commands.ForgiveAntipassback:
						// The message carries slot numbers, not IDs. The reader and user are
						// resolved against this panel's ID, and the user number is then resolved
						// to an employee.
						IForgiveAntipassbackMessage forgiveAntipassbackMessage = (IForgiveAntipassbackMessage)args.Message;

						// Get reader and output info, and build the event message
						ReaderInfo reader = DB.Instance.GetReaderBySlot(forgiveAntipassbackMessage.Reader, panel.BaseInfo.ID);
						int userId = DB.Instance.GetUserIdBySlot(forgiveAntipassbackMessage.UserSelection, panel.BaseInfo.ID);
						// If either lookup yields null, the later dereference throws and is
						// logged, so neither the DB record nor the event is produced.
						EmployeeInfo emp = DB.Instance.GetEmployeeInfoByNumber(userId);

						// Insert to db
						DB.Instance.InsertMessageDownload(args.Received, Resources.Strings.strAntipassbackForgiveManually + " " + reader.tDesc,
								Resources.Strings.GetEngByName("strAntipassbackForgiveManually") + " " + reader.tDesc, emp.tDesc, reader.IdPanel);

						// Fire event
						ServerRemoting.FireDeviceEvent(forgiveAntipassbackMessage.Command, new BaseEntityInfo[] { reader, emp }, args.Received);
						break;
				}
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		/// <summary>
		/// A null PanelInfo is logged as "stop". The AutoDetection event still fires, with an array
		/// holding that null.
		/// </summary>
		private void OnPanelDetected(object sender, PanelDetectedEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnPanelDetected " + (!ReferenceEquals(args.PanelInfo, null) ? args.PanelInfo.IdNetwork + "-" + args.PanelInfo.IdHardware : "stop"));

				// fire event
				ServerRemoting.FireDeviceEvent(AC215Commands.AutoDetection, new BaseEntityInfo[1] { args.PanelInfo }, true);
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		/// <summary>
		/// The order is fixed: a status-specific DB action, then the persisted status, then the
		/// re-raise to this engine's own subscribers, then the client notification, and finally the
		/// system status push. Subscribers and clients therefore see a status that is already
		/// stored.
		/// </summary>
		private void OnPanelStatusChanged(object sender, StatusChangedEventArgs args)
		{
			try
			{
				BasePanelInfo panel = (BasePanelInfo)args.Info;
				RILCommonDebug.DBG(string.Format("OnPanelStatusChanged {0}-{1} from {2} to {3}", panel.IdNetwork, panel.IdHardware, (ePanelStatus)args.PrevStatus, (ePanelStatus)panel.wStatus));

				switch ((ePanelStatus)panel.wStatus)
				{
					case ePanelStatus.Unknown:
						// A panel that falls back to Unknown has every queued download for its
						// hardware ID discarded.
						DB.Instance.DeleteDownloadByPanel(panel.IdHardware);
						break;

					// The schedule download is queued only when a Replaced panel is detected again
					// on a modem network. Other transitions into Detected queue nothing.
					case ePanelStatus.Detected:
						// Change started - Force schedule change
						if (args.PrevStatus == (int)ePanelStatus.Replaced)
						{
							IAcNetwork network = sender as IAcNetwork;
							// Because of the `as` cast, a sender that is not an IAcNetwork is null
							// here, and the `is Network` test then rejects it.
							if (network is Network && ((Network)network).IsModemNetwork) //if network !=null and modem=true
							{
								// Add download
								DB.Instance.InsertDownload(new DownloadInfo(network.Info.ID, panel.ID, AC215Commands.SendAcrSchedule, 0, 0, 0));
							}
						}
						break;

					// These statuses need no extra DB action. They are still saved and broadcast
					// below.
					case ePanelStatus.ChangeStarted:
						break;

					case ePanelStatus.ChangePending:
						break;

					case ePanelStatus.FactoryReset:
						break;

					case ePanelStatus.Disconnected:
						break;
				}

				// Save new status in DB
				DB.Instance.UpdatePanelStatus(panel);

				// Fire event
				Fire(new StatusChangedEventArgs(panel, args.PrevStatus));

				// Clients receive the panel object with its new wStatus. The previous status goes
				// only to the internal Fire call above.
				ServerRemoting.FirePanelStatusEvent(AC215Commands.DeviceStatusChanged, panel);

				SendSystemStatus();
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		/// <summary>
		/// Modem networks track their connection time and queue work on connect. Every network has
		/// its status stored and broadcast.
		/// </summary>
		private void OnNetworkStatusChanged(object sender, StatusChangedEventArgs args)
		{
			try
			{
				BaseNetworkInfo info = (BaseNetworkInfo)args.Info;
				RILCommonDebug.DBG(string.Format("OnNetworkStatusChanged network #{0}-{1} status changed from {2} to {3}", info.ID, info.tDesc, (eNetworkStatus)args.PrevStatus, (eNetworkStatus)info.wStatus));
				// A disabled network is forced to NetworkDisabled before the switch. That forced
				// value is what gets handled, stored and broadcast, whatever status was reported.
				if (info.bEnabled == false)
					info.wStatus = (int)eNetworkStatus.NetworkDisabled;
				switch ((eNetworkStatus)info.wStatus)
				{
					case eNetworkStatus.ConnectionNotOpen:
					case eNetworkStatus.ErrorOpeningSocket:
					case eNetworkStatus.PORT_ALREADY_IN_USE:
					case eNetworkStatus.NetworkDisabled:
					case eNetworkStatus.PORT_ALREADY_IN_USE_BY_OTHER_DEVICE:
						// Disconnected
						if (info is NetworkInfo && ((NetworkInfo)info).IsModemNetwork)
						{
							info.dtConnected = BaseNetworkInfo.NOT_CONNECTED;
							// UpdateNetwork returns the entity that is kept. Later steps,
							// including the stored status, use that returned object.
							info = DB.Instance.UpdateNetwork(info);
							SendSystemStatus();
						}
						break;

					case eNetworkStatus.ConnectionOpened:
						// Connected
						if (info is NetworkInfo && ((NetworkInfo)info).IsModemNetwork)
						{
							info.dtConnected = DateTime.Now;
							info = DB.Instance.UpdateNetwork(info);
							SendSystemStatus();

							// panels connected, schedule new download
							BasePanelInfo[] panels = DB.Instance.GetPanelsEnabledByNet(info.ID, true);
							// Each enabled panel on the network that has just connected gets a
							// SendSoftwareVersion download queued, so one connect on a network
							// with 3 panels adds 3 rows.
							foreach (BasePanelInfo panel in panels)
							{
								// Add download
								DB.Instance.InsertDownload(new DownloadInfo(info.ID, panel.ID, AC215Commands.SendSoftwareVersion, 0, 0, 0));
							}
						}
						break;
				}
				DB.Instance.UpdateNetworkStatus(info.ID, (eNetworkStatus)info.wStatus);

				// The server status is recomputed and broadcast only while the server is in one of
				// these unknown or failed states. Otherwise the network change leaves the server
				// status event alone.
				if (Server.Server_State.SystemState.ServerStatus ==  eServerStatus.UnknownStatus ||
					Server.Server_State.SystemState.ServerStatus == eServerStatus.OpenConnectionFailed ||
					Server.Server_State.SystemState.ServerStatus == eServerStatus.ErrorOccurred ||
					Server.Server_State.SystemState.ServerStatus == eServerStatus.PortAlreadyInUse)
				{
					ServerRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(CheckServerStatus()));
				}

				ServerRemoting.FireNetworkStatusEvent(AC215Commands.DeviceStatusChanged, info);

				// For modem networks SendSystemStatus may already have run in the switch, so it
				// can be sent twice for one change.
				SendSystemStatus();
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		/// <summary>
		/// The queued download is deleted whether args.Success is true or false. Messages with
		/// MessageId 0 were never stored, so there is nothing to delete.
		/// </summary>
		private void OnLinkedMessageFinished(object sender, LinkedMessageFinishedEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnLinkedMessageFinished " + args.Message.NetworkId + "-" + args.Message.PanelId + " " +
									args.Message.GetType().Name + " " + args.Success);

				// Delete from downloads if the message has an ID (was picked up from the DB)
				if (args.Message != null && args.Message.MessageId != 0)
				{
					DB.Instance.DeleteDownload(args.Message.MessageId);
				}

			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		private void OnModemCommandEvent(object sender, ModemCommandEventArgs args)
		{
			try
			{
				IAcNetwork network = (IAcNetwork)sender;
				RILCommonDebug.DBG("OnModemCommandFinished " + network.Info.ID + " " + args.Command);
				// Clients are told about every modem command before the phone-network check below.
				ServerRemoting.FireModemCommandStatus(args.Command, network.Info.ID);

				switch (args.Command)
				{
					case eModemStatus.Hangup:
					case eModemStatus.ResetModem:
						// Only the phone network is removed from NetworksManager after a hangup or
						// modem reset. Other networks stay registered.
						if (network.Info.ID == NetworkInfo.PHONE_NETWORK)
							NetworksManager.Instance.Remove(NetworkInfo.PHONE_NETWORK);
						break;
				}

				SendSystemStatus();
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		/// <summary>
		/// Turns a firmware programming status into a localized and an English status text and
		/// writes a firmware-update record. The problem text is filled only on failure.
		/// </summary>
		private void OnFirmwareProgrammingStatus(object sender, FirmwareProgrammingEventArgs args)
		{
			try
			{
				IPanel panel = (IPanel)sender;
				RILCommonDebug.DBG("OnFirmwareProgrammingStatus " + panel.BaseInfo.IdNetwork + "-" + panel.BaseInfo.IdHardware + " " + args.GetStatus() + " " + args.GetProblem());

				string status = "";
				string englishStatus = "";
				string problem = "";
				bool addToDB = true;

				// A status not listed here leaves both texts empty while addToDB stays true, so a
				// record with an empty status is still written.
				switch (args.GetStatus())
				{
					case eDownloadFirmwareStatus.Start:
						status = Resources.Strings.strStarted;
						englishStatus = Resources.Strings.GetEngByName("strStarted");
						break;

					case eDownloadFirmwareStatus.Finished:
						status = Resources.Strings.strComplete;
						englishStatus = Resources.Strings.GetEngByName("strComplete");
						break;

					case eDownloadFirmwareStatus.FailedFinish:
						status = Resources.Strings.strFailed;
						englishStatus = Resources.Strings.GetEngByName("strFailed");
						problem = args.GetProblem();
						// A failure is recorded only when the panel's info is a PanelInfo. For any
						// other panel type the failure is logged to debug only.
						addToDB = (panel.BaseInfo is PanelInfo);
						break;
				}

				if (addToDB)
				{
					// Insert message to DB
					DB.Instance.InsertMessageForm(status, englishStatus, Resources.Strings.strFirmware_update, Resources.Strings.GetEngByName("strFirmware_update"),
							panel.BaseInfo.tDesc, panel.BaseInfo.tDesc, panel.BaseInfo.ID, ServerRoot.CompanySolution.tSoftwareName, (int)eIsPhoto.NoPhoto,
							"", problem, Resources.Strings.GetEngByName("problem"));
				}
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		private void OnFullUploadStatus(object sender, FullUploadEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnFullUploadStatus " + args.Panel.tDesc + " " + args.Finished);

				// Duplicate events are cleared only once the full re-upload has finished, before
				// the finish record is written.
				if (args.Finished)
				{
					DB.Instance.ClearDuplicateEvents();
				}

				string status, englishStatus;
				if (args.Finished)
				{
					status = Resources.Strings.strFinish;
					englishStatus = Resources.Strings.GetEngByName("strFinish");
				}
				else
				{
					status = Resources.Strings.strStart;
					englishStatus = Resources.Strings.GetEngByName("strStart");
				}

				// Insert message to DB
				DB.Instance.InsertMessageForm(Resources.Strings.strReupload_all_events_from_panel_memory, Resources.Strings.GetEngByName("strReupload_all_events_from_panel_memory"), status, englishStatus,
						args.Panel.tDesc, args.Panel.tDesc, args.Panel.ID, ServerRoot.CompanySolution.tSoftwareName, (int)eIsPhoto.NoPhoto,
						"", "", "");

			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		private void OnPanelsUpdated(object sender, EventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnPanelsUpdated");
				SendSystemStatus();
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		/// <summary>
		/// Message for Define>> Panels (Form_PanelConfigDefault), for manual operations
		/// </summary>
		private void OnPanelManualOperat(object sender, EntityEventArgs args)
		{
			try
			{
				// The form sends the panel at index 0 and the operation at index 1. A wrong type
				// becomes null through `as` and the request is dropped silently. An array shorter
				// than two throws and is logged.
				BasePanelInfo panelInfo = args.entArr[0] as BasePanelInfo;
				ManualOperaionInfo manual = args.entArr[1] as ManualOperaionInfo;
				if (panelInfo != null && manual != null)
				{
					RILCommonDebug.DBG("OnPanelManualOperat " + panelInfo.IdNetwork + "-" + panelInfo.IdHardware + " " + manual.ManualType);

					// The request is queued only on a registered network. Otherwise it is
					// discarded with no error.
					if (NetworksManager.Instance.IsNetworkExist(panelInfo.IdNetwork))
					{
						NetworksManager.Instance.GetNetwork(panelInfo.IdNetwork).AddManualOperation(manual, panelInfo.IdHardware);
					}
				}
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		/// <summary>
		/// Message for Define>> Panels (Form_PanelConfigDefault), for test firmware
		/// </summary>
		private void OnPanelTest(object sender, EntityEventArgs args)
		{
			try
			{
				BasePanelInfo panelInfo = args.ent as BasePanelInfo;
				// A network ID of 0 means the panel is not on a network, so no firmware request is
				// made.
				if (panelInfo != null && panelInfo.IdNetwork != 0)
				{
					RILCommonDebug.DBG("OnPanelTest " + panelInfo.IdNetwork + "-" + panelInfo.IdHardware);

					if (NetworksManager.Instance.IsNetworkExist(panelInfo.IdNetwork))
					{
						// The double-panel flag and AC type are forwarded so the network can build
						// the request for this panel kind.
						NetworksManager.Instance.GetNetwork(panelInfo.IdNetwork).AddFirmwareRequest(panelInfo.IdHardware, panelInfo.bDoublePanel, panelInfo.wACType);
					}
				}
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		/// <summary>
		/// Message for Define>> Panels (Form_PanelConfigDefault), for SearchExtension
		/// </summary>
		private void OnSearchExtensionManual(object sender, EntityEventArgs args)
		{
			try
			{
				BasePanelInfo panelInfo = args.ent as BasePanelInfo;
				// As with the firmware test, a missing panel or a network ID of 0 ends the handler
				// without any request being queued.
				if (panelInfo != null && panelInfo.IdNetwork != 0)
				{
					RILCommonDebug.DBG("OnSearchExtensionManual " + panelInfo.IdNetwork + "-" + panelInfo.IdHardware);

					if (NetworksManager.Instance.IsNetworkExist(panelInfo.IdNetwork)) // Add manual only if network exists
					{
						NetworksManager.Instance.GetNetwork(panelInfo.IdNetwork).AddSearchExtensionManualRequset(panelInfo.IdHardware);
					}
				}
			}
			catch (Exception exception)
			{
				RILCommonDebug.ErrorLog(exception);
			}
		}


		#endregion // Event Handlers
	}
}
