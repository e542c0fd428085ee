/*
 * Reacts to panel events and state changes by updating database records, writing log and message
 * entries, and sending commands through networkEventHandler. Each method is wrapped in a
 * CryptoHelper.IsEnabled check with its own number: some run when it returns true, others when it
 * returns false. All but RefreshCarParkingState catch and log any exception instead of letting it
 * reach the caller. The shared state is the accAreas collection: UpdateCarParkingCounters changes
 * its parking counters and RefreshCarParkingState sends them back out to panels. A network's
 * configuration mode is switched on when a panel comes online or reports a missing SD card, and
 * off on communication failure events.
 */
using System;
using System.Data;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Resources;
using Ac825Panels;

namespace PanelEvents
{
	internal sealed partial class PanelEventHandler
	{
		/// <summary>
		/// Brings a panel that has come online back into sync. It clears the save request, flags
		/// pending messages if a stop was requested, puts the network into configuration mode, then
		/// downloads the panel and each PanelExt825Info panel enabled on it. The casts assume
		/// sender is an Ac825PanelController; any other type throws InvalidCastException, which the
		/// catch logs, and the remaining steps are skipped.
		/// </summary>
		private void OnPanelOnline(IPanel sender)
		{
			if (CryptoHelper.IsEnabled(672))
			{
				try
				{
					((Ac825PanelController)sender).SetSaveRequested(false);
					if (GetStopRequested())
					{
						((Ac825PanelController)sender).SetMessagesPending(true);
					}
					networkEventHandler.SetConfigurationMode(sender.BaseNetInfo.ID, true);
					RILCommonDebug.DBG(string.Format(EventStrings.strrCtrlAdded, sender.BaseNetInfo.ID, sender.BaseNetInfo.tDesc, sender.BaseInfo.tDesc), false, m_oCallerFileName, GetCurrentMethod(), 509);
					BasePanelInfo currPanel = sender.BaseInfo;
					ServerDatabase.Instance.DownloadPanel(currPanel);
					// The query returns panels enabled on this panel's ID and keeps only
					// PanelExt825Info entries. ToArray fills the list before any download starts.
					foreach (var bpInfo in ServerDatabase.Instance.GetPanelsEnabledByNet(currPanel.ID, true).Where(p => p is PanelExt825Info).ToArray())
					{
						ServerDatabase.Instance.DownloadPanel(bpInfo);
						RILCommonDebug.DBG("connected onboard " + bpInfo.tDesc, false, m_oCallerFileName, GetCurrentMethod(), 517);
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, m_oCallerFileName, GetCurrentMethod(), 523);
				}
			}
		}

		/// <summary>
		/// Subtype 2 is a failure report decoded from the raw bytes in data. Subtype 1 puts the
		/// network into configuration mode, requests a save and stores a fixed message. Any other
		/// subtype does nothing.
		/// </summary>
		private void HandleSdCardEvent(EventPanelInfo evnt_pnl, IPanel sender, byte[] data)
		{
			if (!CryptoHelper.IsEnabled(676))
			{
				try
				{
					if (evnt_pnl.iEventSubType == 2)
					{
						// Bytes 8 to 11 hold the failure code in big-endian order. Reversing them
						// on little-endian hosts lets BitConverter read it, e.g. 00 00 01 02 gives
						// 0x00000102. The cast to UInt32 keeps the bit pattern, so codes with the
						// top bit set print as unsigned hex.
						var dataBytes = new byte[4];
						Array.Copy(data, 8, dataBytes, 0, dataBytes.Length);
						if (BitConverter.IsLittleEndian)
						{
							Array.Reverse(dataBytes);
						}
						UInt32 num = (UInt32)BitConverter.ToInt32(dataBytes, 0);

						string strMessage = String.Format("{0} [0x{1:X8}]", ErrorMessagesStrings.strSD_failure, num);
						// desc is built from the English text and is what GetMessagesCountSDCard
						// counts existing messages by. strMessage carries the localized text.
						string desc = String.Format("{0} [0x{1:X8}]", ErrorMessagesStrings.GetEngByName("strSD_failure"), num);
						string additionalData = "";

						// Four entries follow, at offsets 12, 17, 22 and 27, each a big-endian
						// 4-byte page address plus one error ID byte. data must therefore be at
						// least 32 bytes long, or Array.Copy throws and the catch logs it. Entries
						// whose address and ID are both zero are left out. A line break is put
						// before every kept entry after the one at offset 12.
						for (int i = 12; i < 31; i += 5)
						{
							dataBytes = new byte[4];
							Array.Copy(data, i, dataBytes, 0, dataBytes.Length);
							if (BitConverter.IsLittleEndian)
							{
								Array.Reverse(dataBytes);
							}

							UInt32 address = (UInt32)BitConverter.ToInt32(dataBytes, 0);
							byte errorId = data[i + 4];
							if ((address > 0) || (errorId > 0))
							{
								if (i > 16)
								{
									additionalData += "\r\n";
								}
								additionalData += String.Format("{0} {1} {2}: {3}", EventStrings.strPage_address, address.ToString(), EventStrings.strErrorID, errorId);
							}
						}
						int existingMessages = ServerDatabase.Instance.GetMessagesCountSDCard(desc, sender.BaseInfo.ID);

						// With 2 earlier messages of the same desc for this panel, stored becomes
						// "(strError 3)"; with none it stays empty.
						string stored = (existingMessages > 0) ? String.Format("({0} {1})", Strings.strError, existingMessages + 1) : "";

						ServerDatabase.Instance.InsertMessageForm(strMessage, desc, "", "", stored, "", sender.BaseInfo.ID, "SDCard", 0, sender.BaseInfo.tDesc, additionalData, "");
						RILCommonDebug.DBG(string.Format("{0}:{1} ; {2}", sender.BaseNetInfo.ID, sender.BaseNetInfo.tDesc, sender.BaseInfo.tDesc), false, "SDCard", GetCurrentMethod(), 566);

					}
					else if (evnt_pnl.iEventSubType == 1)
					{
						networkEventHandler.SetConfigurationMode(sender.BaseNetInfo.ID, true);
						((Ac825PanelController)sender).SetSaveRequested(true);
						var msg = new MessageInfo()
						{
							dtDate = DateTime.Now,
							tLocation = sender.BaseInfo.tDesc,
							tEvent = Strings.strSD_Card_does_NOT_exist,
							tEventEng = Strings.GetEngByName("strSD_Card_does_NOT_exist"),
							IdPanel = sender.BaseInfo.ID
						};
						ServerDatabase.Instance.InsertMessage(msg);

						RILCommonDebug.DBG(string.Format("{0}:{1} ; {2}", sender.BaseNetInfo.ID, sender.BaseNetInfo.tDesc, sender.BaseInfo.tDesc), false, "SDCard", GetCurrentMethod(), 581);
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, "SDCard", GetCurrentMethod(), 586);
				}
			}
		}

		/// <summary>
		/// Returns without action when a stop is requested or sentSms is non-zero. Otherwise, for
		/// the three communication failure SMS categories only, it logs the network's SMS and email
		/// settings and takes the network out of configuration mode.
		/// </summary>
		private void ProcessPanelEventState(IPanel sender, EventPanelInfo evnt_pnl, int sentSms)
		{
			if (!CryptoHelper.IsEnabled(680))
			{
				try
				{
					if (GetStopRequested())
					{
						return;
					}
					if (sentSms != 0)
					{
						return;
					}
					var eventType = (eEventCategory)evnt_pnl.iEventType;
					switch (eventType)
					{
						case eEventCategory.Controller_Communication_Failure_SMS:
						case eEventCategory.Access_Network_Communication_Failure_SMS:
						case eEventCategory.Fence_Network_Communication_Failure_SMS:
							// sender may not implement INetwork; the null-conditional reads then
							// log empty values instead of throwing.
							var net = sender as INetwork;
							RILCommonDebug.DBG(String.Format("SENDING SMS NETWORK DISCONNECTED !!!!!!!!!!!!!!!!!!!!!!, panel: {0}, event: {1}, type {2}, SMS: {3}, email: {4}", evnt_pnl.PanelInfo.tDesc, evnt_pnl.tEventType, eventType, net?.NetSettingsHandler.SmsMsgDisconnect, net?.NetSettingsHandler.AlertEmail), false, "SendSMSControllerNotConnected", GetCurrentMethod(), 611);
							networkEventHandler.SetConfigurationMode(sender.BaseNetInfo.ID, false);
							break;
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, "SendSMSControllerNotConnected", GetCurrentMethod(), 618);
				}
			}
		}

		/// <summary>
		/// Opens an employee's output group only when all four checks pass: an auto-open record
		/// exists with a positive OutputGroupID, the event's reader is in its reader list, its
		/// timezone is active now, and the event time is within AutoOpenWindow of now.
		/// </summary>
		private void TryAutoOpenOutputs(IPanel sender, EventPanelInfo evnt_pnl)
		{
			if (!CryptoHelper.IsEnabled(684))
			{
				try
				{
					AutoOpenInfo autoOpen = ServerDatabase.Instance.GetAutoOpenByEmployee(evnt_pnl.IdEmpNum);
					if (autoOpen == null
						|| autoOpen.OutputGroupID <= 0
						|| !autoOpen.Readers.Any(r => r == evnt_pnl.ReaderInfo.wReader)
						|| !DbCleanup.TimeZoneService.GetInstance().IsInTimezone(autoOpen.TimezoneID))
					{
						return;
					}

					// The gap is taken as an absolute value, so an event stamped 30 seconds ahead
					// of or behind the server clock gives 30 seconds either way. A gap exactly
					// equal to AutoOpenWindow is rejected.
					TimeSpan timeBetween = evnt_pnl.dtEventReal - DateTime.Now;
					if (timeBetween.TotalSeconds < 0)
					{
						timeBetween = timeBetween.Negate();
					}
					if (timeBetween >= AutoOpenWindow)
					{
						return;
					}

					InOutPanelInfo[] outs = ServerDatabase.Instance.GetOutputPanelByGroup(autoOpen.OutputGroupID);
					if (outs != null)
					{
						// Passes the record's dtTimer and the fixed argument 2. Nothing is sent
						// when the group lookup returns null.
						networkEventHandler.SendManualOperations(outs, autoOpen.dtTimer, 2);
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, m_oCallerFileName, GetCurrentMethod(), 655);
				}
			}
		}

		/// <summary>
		/// Builds a description of an event source chosen by the entity's runtime type. It reports
		/// it through NetworkBase as an EventSource upload problem, with eventCounter as the
		/// identifier.
		/// </summary>
		private void ReportUnsuitableEventSource(EventPanelInfo evnt_pnl, BasePanelInfo sender, BaseEntityInfo evEntity, byte eventCounter)
		{
			if (CryptoHelper.IsEnabled(688))
			{
				try
				{
					string desc = "Not Implemented" + Strings.strNotImplemented + ": ";
					if (evEntity is ReaderInfo)
					{
						// e.g. reader 3 gives the reader label, ": 3", then desc.
						evnt_pnl.tDesc = Strings.strReader + ": " + ((ReaderInfo)evEntity).wReader + desc;
					}
					else if (evEntity is DoorInfo)
					{
						evnt_pnl.tDesc = Strings.strDoor + ": " + ((DoorInfo)evEntity).wDoorNumber + desc;
					}
					else if (evEntity is InOutInfo)
					{
						evnt_pnl.tDesc = ((InOutInfo)evEntity).eTypeFunction == eInOutType.Input ? Strings.strInput : Strings.strOutput;
						evnt_pnl.tDesc = evnt_pnl.tDesc + ": " + ((InOutInfo)evEntity).IdInOut + desc;
					}
					else if (evEntity is EventPanelInfo)
					{
						evnt_pnl.tDesc = Strings.strLocation + ": " + eventCounter.ToString() + desc;
					}
					else
					{
						// Null or unmatched entities get the invalid data text with only the event
						// counter.
						evnt_pnl.tDesc = Strings.strInvalidData + ": " + eventCounter.ToString();
					}
					NetworkBase.ReceivingUnsuitablePanelInformationMessages(sender, NetworkBase.eWrongUploadDataType.EventSource, eventCounter.ToString(), evnt_pnl.tDesc, 0);
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, m_oCallerFileName, GetCurrentMethod(), 689);
					// If building the text throws, the exception message is reported in its place.
					NetworkBase.ReceivingUnsuitablePanelInformationMessages(sender, NetworkBase.eWrongUploadDataType.EventSource, eventCounter.ToString(), ex.Message, 0);
				}
				finally
				{
					// Runs on both paths, so once the method is enabled tDesc always ends up
					// prefixed with the sender's description and ": ".
					evnt_pnl.tDesc = sender.tDesc + ": " + evnt_pnl.tDesc;
				}
			}
		}

		/// <summary>
		/// Looks up the camera linked to the event's reader (event types 17 to 47 and 145 to 147)
		/// or door (type 97). It then optionally takes a snapshot and starts recording. Other event
		/// types find no camera and nothing happens.
		/// </summary>
		private void AttachCameraSnapshot(EventPanelInfo evnt_pnl, bool downloadSnapshot, bool downloadVideo)
		{
			if (CryptoHelper.IsEnabled(692))
			{
				try
				{
					BaseEntityInfo cameraInfo = null;
					var recordingTime = new DateTime();
					if ((((evnt_pnl.iEventType >= 17) && (evnt_pnl.iEventType <= 47))) || (evnt_pnl.iEventType >= 145) && (evnt_pnl.iEventType <= 147))
					{
						cameraInfo = ServerDatabase.Instance.GetCameraByTypeAndID(evnt_pnl.ReaderInfo.eCameraType, evnt_pnl.ReaderInfo.iCamera);
						recordingTime = evnt_pnl.ReaderInfo.dtVitraxRecording;
					}
					else if (evnt_pnl.iEventType == 97)
					{
						cameraInfo = ServerDatabase.Instance.GetCameraByTypeAndID(evnt_pnl.Door.eCameraType, evnt_pnl.Door.iCamera);
						recordingTime = evnt_pnl.Door.dtVitraxRecording;
					}
					if (cameraInfo != null)
					{
						if (downloadSnapshot)
						{
							evnt_pnl.CameraSnapshot = TakeCameraSnapshot(evnt_pnl, cameraInfo);
							// CameraId is set only when a snapshot came back; a null snapshot
							// leaves CameraId unchanged.
							if (evnt_pnl.CameraSnapshot != null)
							{
								evnt_pnl.CameraId = cameraInfo.ID;
							}
						}
						if (downloadVideo)
						{
							StartCameraRecording(cameraInfo, recordingTime);
						}
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, m_oCallerFileName, GetCurrentMethod(), 732);
				}
			}
		}

		/// <summary>
		/// Adjusts parking counts for every access area whose reader list contains the event's
		/// reader, then sends that area's state to the panels. Entry readers add one and exit
		/// readers subtract one, clamped between 0 and the maximum.
		/// </summary>
		private void UpdateCarParkingCounters(EventPanelInfo evnt_pnl, EmployeeInfo emp)
		{
			if (!CryptoHelper.IsEnabled(696))
			{
				try
				{
					if (evnt_pnl.ReaderInfo == null)
					{
						return;
					}
					foreach (AccAreaInfo accArea in accAreas.Values)
					{
						AccAreaReaderInfo accAreaReader = accArea.AreaReaders.FirstOrDefault(r => r.iPanelID == evnt_pnl.ReaderInfo.idPanel && r.iReaderID == evnt_pnl.ReaderInfo.idReader);
						if (accAreaReader == null)
						{
							continue;
						}
						byte includeGroupOnOutput = 0;
						var sendToPanel = false;
						// Area-wide counting: with max 10 and count 10, an entry gives 11, is
						// clamped back to 10, and sendToPanel becomes true. An exit at 0 stays at
						// 0, and sendToPanel is then false unless max is 0.
						if (!accArea.bCarParkingByGroup)
						{
							if (accAreaReader.bExit)
							{
								accArea.iCarParkingCurrCounter--;
								if (accArea.iCarParkingCurrCounter < 0)
								{
									accArea.iCarParkingCurrCounter = 0;
								}
							}
							else
							{
								accArea.iCarParkingCurrCounter++;
								if (accArea.iCarParkingCurrCounter > accArea.iCarParkingMaxCounter)
								{
									accArea.iCarParkingCurrCounter = accArea.iCarParkingMaxCounter;
								}
							}
							sendToPanel = accArea.iCarParkingCurrCounter >= accArea.iCarParkingMaxCounter;
							RILCommonDebug.DBG("Car Parking" + accArea.tDescCarParking + " " + accArea.iCarParkingCurrCounter + " (" + accArea.iCarParkingMaxCounter + ")", false, m_oCallerFileName, GetCurrentMethod(), 769);

							ServerDatabase.Instance.AreaDefinitionUpdate(accArea, true);
							GetEventHub().FireEntitiesChanged(new EntitiesChangedEventArgs(new[] { accArea }, EntityType.CarParkingInfo, EntityAction.Updated));
						}
						else
						{
							// Per-group counting needs the employee. With emp null no counter
							// changes, but the area message is still sent with group 0 and
							// sendToPanel false.
							if (emp != null)
							{
								UserGroupCarParkingInfo userGroupCP = accArea.UserGroupCarParkings.FirstOrDefault(ugCPInfo => ugCPInfo.iUserGroupID == emp.iUserGroup);
								if (userGroupCP != null)
								{
									if (accAreaReader.bExit)
									{
										userGroupCP.iCarParkingCurrCount--;
										if (userGroupCP.iCarParkingCurrCount < 0)
										{
											userGroupCP.iCarParkingCurrCount = 0;
										}
									}
									else
									{
										userGroupCP.iCarParkingCurrCount++;
										if (userGroupCP.iCarParkingCurrCount > userGroupCP.iCarParkingMaxCount)
										{
											userGroupCP.iCarParkingCurrCount = userGroupCP.iCarParkingMaxCount;
										}
									}

									sendToPanel = userGroupCP.iCarParkingCurrCount >= userGroupCP.iCarParkingMaxCount;
									RILCommonDebug.DBG("Car Parking" + userGroupCP.tDesc + " " + userGroupCP.iCarParkingCurrCount + " (" + userGroupCP.iCarParkingMaxCount + ")", false, m_oCallerFileName, GetCurrentMethod(), 795);

									ServerDatabase.Instance.UpdateUserCPGroup(userGroupCP, true);
									GetEventHub().FireEntitiesChanged(new EntitiesChangedEventArgs(new[] { userGroupCP }, EntityType.UserGroup_CarParkig, EntityAction.Updated));
									// The byte cast keeps only the low 8 bits of the group ID.
									includeGroupOnOutput = (byte)userGroupCP.ID;
								}
								else
								{
									RILCommonDebug.DBG("Car Parking Error: cannot find car parking group for " + emp.tFirstName + " " + emp.tLastName + ", car parking: " + accArea.tDesc, false, m_oCallerFileName, GetCurrentMethod(), 802);
									// Skips the area message for this area when the employee's
									// user group has no parking entry.
									continue;
								}
							}
						}
						// includeGroupOnOutput is 0 in area-wide mode and the group ID in
						// per-group mode.
						networkEventHandler.SendAreaMessage(accArea, includeGroupOnOutput, sendToPanel);
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, m_oCallerFileName, GetCurrentMethod(), 813);
				}
			}
		}

		/// <summary>
		/// Resends one area's current parking state to the panels without changing any count, and
		/// only when IsEnabled(700) returns true. It has no try/catch, so exceptions reach the
		/// caller. The messages carry the accAreas entry for car_prk.ID, while group counts and
		/// IsParking come from car_prk itself.
		/// </summary>
		private void RefreshCarParkingState(AccAreaInfo car_prk)
		{
			if (CryptoHelper.IsEnabled(700))
			{
				if (car_prk.bCarParkingByGroup == true)
				{
					// In per-group mode a message for group 0 with sendToPanel false goes first.
					// Then one message per group follows, marked full only when its count equals
					// its maximum exactly and the area IsParking.
					networkEventHandler.SendAreaMessage(accAreas[car_prk.ID], (byte)0, false);
					foreach (UserGroupCarParkingInfo userCP in car_prk.UserGroupCarParkings)
						networkEventHandler.SendAreaMessage(accAreas[car_prk.ID], (byte)userCP.ID, ((userCP.iCarParkingCurrCount == userCP.iCarParkingMaxCount) && (car_prk.IsParking)));
				}
				else
				{
					// Area-wide mode sends a single group 0 message using the same exact-equality
					// and IsParking test on the cached counters.
					networkEventHandler.SendAreaMessage(accAreas[car_prk.ID], (byte)0, ((accAreas[car_prk.ID].iCarParkingCurrCounter == accAreas[car_prk.ID].iCarParkingMaxCounter) && (car_prk.IsParking)));
				}
			}
		}
	}
}
