/*
 * Handles each frame received on an AC-825 network. Under objMessageLock it locates the answer in
 * the buffer, checks its command byte against the last command sent (msgLastCommand), and then
 * branches on that command to update panel state, the database and event listeners. Offsets are
 * counted from pos, the start index found by CheckAnswer: the message number is at pos+9, the
 * command at pos+10 and the payload at pos+11. Each of these moves 6 bytes further when the buffer
 * is an event buffer. Handled answers usually remove their command from the panel queue with
 * Delete. The buffer is then cleared, and polling resumes for the main buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol_825;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	internal sealed partial class Ac825Network : AcNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825Panel, BasePanelInfo, Ac825ByteBuffer>
	{
		/// <summary>
		/// Returns early, without clearing the buffer or resuming polling, when no answer is found,
		/// when there is no last command, or when the answer fails validation. An unknown command
		/// byte also returns early, but the main buffer resumes polling first. Every other path
		/// runs through the switch and the shared cleanup at its end.
		/// </summary>
		protected override void Received(byte[] data, Ac825ByteBuffer buff)
		{
			try
			{
				RILCommonDebug.DBG($"Received: Network {Info.ID} - {ByteBuffer.ByteArrToString(data)}");

				// All parsing and state changes for one received frame happen under
				// objMessageLock. Concurrent calls therefore see msgLastCommand, arrRunTicket and
				// the panel dictionary change one frame at a time.
				lock (objMessageLock)
				{
					// CheckAnswer receives the inverse of AnswerRequired, the expected message
					// number and a run ticket. The ticket is null when this is the main buffer and
					// the last command is a base-ticket message; otherwise it is arrRunTicket.
					// CheckAnswer returns the start index of the answer, or -1 when none matches.
					int pos = buff.CheckAnswer(data, !buff.AnswerRequired, bytMsgNum, buff.IsMainBuffer && msgLastCommand?.BaseTicket == true ? null : arrRunTicket, Info.ID);
					RILCommonDebug.DBG("osdp"+$"position is : {pos}");

					// A frame made only of zero bytes is dropped silently. Any other frame that
					// does not match sets the receive fault for this buffer.
					if (pos == -1)
					{
						if (!ByteBuffer.IsArrayUniform(data, 0))
						{
							RILCommonDebug.DBG("Received failed - not IsArrayUniform");
							SetReceiveFault(true, buff);
						}
						RILCommonDebug.DBG("osdpexit received, ");

						return;
					}
					// Without a last command there is nothing to match the answer against, so the
					// frame is left unprocessed.
					if (msgLastCommand == null)
					{
						if (bLogHeaderErrors) RILCommonDebug.DBG(@"Last command is null", true);
						RILCommonDebug.DBG("osdpexit revived , last message is empty");
						return;
					}
					int error = 0;

					// p stays null when the last command's panel id is not in dctPanels, so
					// several branches below check p before using it.
					Ac825Panel p = null;
					if (dctPanels.ContainsKey(msgLastCommand.PanelId))
					{
						p = dctPanels[msgLastCommand.PanelId];
					}

					// The command byte is at pos+10, shifted by 6 for event buffers. For example,
					// pos 3 in an event buffer reads index 19.
					var cmd = (AC215Commands)buff[pos + 10 + (buff.bEventByffer ? 6 : 0)];
					if (cmd == AC215Commands.None)
					{
						RILCommonDebug.DBG("osdpreceived command = message unknown");

						if (buff.IsMainBuffer)
						{
							ContinuePooling(true);
						}
						return;
					}
					// An undefined command value is only logged here. It still passes through the
					// switch below and lands in the default case.
					if (!Enum.IsDefined(typeof(AC215Commands), cmd))
					{
						RILCommonDebug.DBG("osdp" + "Undefined Command" + cmd.ToString());
					}
					// The byte before the command is the message number. It is shown here as two
					// hex digits, and the Ack and KeepAlive replies below echo the same byte.
					string hexNum = buff[pos + 9 + (buff.bEventByffer ? 6 : 0)].ToString("X2");
					RILCommonDebug.DBG($"Received: Network {Info.ID}, [{hexNum}] CMD {cmd}");


					// A Nack is always accepted. When no answer is required, any other command
					// must equal ExpectedResponse or AlternativeExpectedResponse. When
					// AnswerRequired is set, the answer is accepted whatever its command.
					if (cmd == AC215Commands.Nack)
					{
						RILCommonDebug.DBG(@"get Nack respond", true);
					}
					else if (!buff.AnswerRequired && (!(cmd == msgLastCommand.ExpectedResponse || cmd == msgLastCommand.AlternativeExpectedResponse) || cmd == AC215Commands.None))
					{
						RILCommonDebug.DBG("osdpInvalid response");

						if (bLogHeaderErrors)
						{
							RILCommonDebug.DBG("Invalid response " + cmd.ToString() + " to command " + msgLastCommand.Command.ToString(), true);
						}

						// A bootloader-only acknowledgement queues a firmware request built from
						// the hardware 825 panel's id, double-panel flag and type. It clears the
						// receive fault instead of setting it, but the frame still counts as an
						// error and the method returns.
						if (cmd == AC215Commands.ExtFirmwareWithSerialNoFirmware)
						{
							RILCommonDebug.DBG("No firmware, bootloader acknowledge received");
							AddFirmwareRequest(dctPanels[Ac825PanelInfo.IdHardware825].Info.IdHardware, dctPanels[Ac825PanelInfo.IdHardware825].Info.bDoublePanel, dctPanels[Ac825PanelInfo.IdHardware825].Info.wACType);
							SetReceiveFault(false, buff);
						}
						else
						{
							SetReceiveFault(true, buff);
						}

						RILCommonDebug.DBG("osdpinvalid response");
						error++;
					}
					// On a mismatch the buffer is left as it is and the method returns without
					// resuming polling.
					if (error > 0)
					{
						if (error > 1)
						{
							RILCommonDebug.DBG("Perhaps invalid run key");
							arrRunTicket = null;
							bAbortSending = true;
						}
						RILCommonDebug.DBG("osdpexit received validation error = " + error);
						return;
					}

					// The length byte at pos+4 plus 11 gives the total frame size. For example, a
					// length byte of 9 gives 20, the size that selects the short bootloader layout
					// below. j is the payload start: pos+11, or pos+17 for an event buffer.
					int sizeBytes = buff[pos + 4] + 11;
					int j = pos + 11 + (buff.bEventByffer ? 6 : 0);

					if (bLogAllMessages)
					{
						RILCommonDebug.DBG("Received after check: " + buff.ToString(pos, 4));
					}
					// The fault flag is cleared once the answer is validated. A Nack increases the
					// command's NackCount. Any other answer resets both the command's and the
					// panel's counters, except log, severity and keep-alive answers to commands
					// aimed at panels other than the hardware 825 panel.
					SetReceiveFault(false, buff);
					if (cmd == AC215Commands.Nack)
					{
						msgLastCommand.NackCount++;
					}
					else
					{
						if ((msgLastCommand.PanelId == Ac825PanelInfo.IdHardware825) || !(cmd == AC215Commands.LogMessageFromPanel || cmd == AC215Commands.GetTheLOGSeverity || cmd == AC215Commands.KeepAlive))
						{
							msgLastCommand.NackCount = 0;
							dctPanels[msgLastCommand.PanelId].NackCount = 0;
						}
					}

					switch (cmd)
					{
						// changeConfigMode starts as true. It turns false only through the Reset
						// case, and it decides whether RaiseAnswerAck80 runs.
						case AC215Commands.Ack:
							RILCommonDebug.DBG($"Network {this.Info.ID}, [{hexNum}] Answer80: {msgLastCommand.Command}");
							bool changeConfigMode = true;

							if (p != null)
							{
								switch (msgLastCommand.Command)
								{
									case AC215Commands.SetTime:
										// The panel clock is the local time plus the stored offset
										// in lTimespanTicks. It is saved to the database right
										// away.
										p.Info.dtPanelClock = DateTime.Now + new TimeSpan(p.Info.lTimespanTicks);
										DB.Instance.UpdatePanelClock(p.Info.ID, p.Info.dtPanelClock);
										break;

									// After a software reset the panel is marked as not
									// version-checked, disabled and in upload-error status.
									case AC215Commands.SoftwareReset:
										p.Info.bVersionOK = false;
										p.Info.bEnabled = false;
										p.Info.wStatus = (byte)Panel_Status.Panel_Upload_Error;
										break;

									case AC215Commands.StartProgram:
										p.SetSkipAfterEnterBoot();
										break;

									case AC215Commands.ConfigurationMode:
									case AC215Commands.ConnectivityParameters:
									case AC215Commands.ProgramAck:
										// Only a panel still in Started status is promoted to
										// Running and saved. Other statuses are left untouched.
										if (p.Info.wStatus == (byte)Panel_Status.Started)
										{
											p.Info.wStatus = (byte)Panel_Status.Running;
											DB.Instance.UpdatePanelStatus(p.Info);
										}
										break;

									case AC215Commands.Reset:
										// When the last command is not a
										// SendSpecialRequestsMessage, the null-conditional yields
										// false, so no Ack80 event is raised.
										SendSpecialRequestsMessage specialRequest = msgLastCommand as SendSpecialRequestsMessage;
										changeConfigMode = specialRequest?.PanelReset ?? false;
										break;

									case AC215Commands.ConfigurationModeAC825:
										// The cast throws when the last command is of another
										// type; the outer catch handles that. The requested start
										// mode is copied onto the hardware 825 panel.
										bool tmpIsConfigMode = ((ConfigurationModeAC825Message)msgLastCommand).StartMode;
										dctPanels[Ac825PanelInfo.IdHardware825].ConfigurationMode = tmpIsConfigMode;

										RILCommonDebug.DBG($@"Network #{Info.ID} Received answer of Configuration mode: {tmpIsConfigMode}");
										break;
									case AC215Commands.ChangeTheLOGSeverity:
										RILCommonDebug.DBG("osdpSeverity changed successfully");
										break;
								}
							}

							// The command is removed from the panel queue only when Ack was its
							// expected response. Its download record is deleted only when it
							// carries a nonzero MessageId.
							if (msgLastCommand.ExpectedResponse == AC215Commands.Ack)
							{

								p?.Delete(msgLastCommand);
								if (msgLastCommand.MessageId != 0)
								{
									DB.Instance.DeleteDownload(msgLastCommand.MessageId);
								}
							}

							if (changeConfigMode)
							{
								RaiseAnswerAck80(p, msgLastCommand);
							}
							break;

						// The payload holds eight 5-byte user records starting at j. Each record
						// has a 3-byte big-endian slot number and a 2-byte counter. A record whose
						// slot bytes are all zero is skipped entirely.
						case AC215Commands.Status:
							List<UserStatusInfo> lstUsersStatus = new List<UserStatusInfo>();
							for (int i = 0; i < 8; i++)
							{
								UserStatusInfo oUserStatus = new UserStatusInfo();
								int next = j + (i * 5);

								if (buff[next] != 0 || buff[next + 1] != 0 || buff[next + 2] != 0)
								{
									// The three slot bytes fill positions 1 to 3 behind a zero
									// byte. The array is reversed on little-endian machines so
									// that ToInt32 reads it as big-endian. For example, bytes 00
									// 01 02 give slot 258.
									byte[] arrSlot = new byte[4];
									for (int t = 0; t < 3; t++)
									{
										arrSlot[t + 1] = buff[next + t];
									}
									// PanelId is 0 when the answering panel is unknown, and the
									// slot lookup below uses that id.
									oUserStatus.PanelId = p != null ? p.Info.ID : 0;
									if (BitConverter.IsLittleEndian)
									{
										Array.Reverse(arrSlot);
									}
									oUserStatus.IdEmp = DB.Instance.GetUserIdBySlot(BitConverter.ToInt32(arrSlot, 0), oUserStatus.PanelId);

									if (oUserStatus.IdEmp > 0)
									{
										// A record whose two counter bytes are both 0xFF (the
										// value CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD holds)
										// is not added to the reported list.
										if (!(buff[next + 3] == CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD && buff[next + 4] == CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD))
										{
											// The top bit of the first counter byte is the flag,
											// and the remaining 15 bits form the count. For
											// example, bytes 0x81 0x05 give bCounter true and
											// iCounter 0x0105, which is 261.
											oUserStatus.bCounter = (buff[next + 3] & 128) > 0;
											arrSlot = new byte[4];
											arrSlot[2] = (byte)(buff[next + 3] & 0x7f);
											arrSlot[3] = buff[next + 4];
											if (BitConverter.IsLittleEndian)
											{
												Array.Reverse(arrSlot);
											}

											oUserStatus.iCounter = BitConverter.ToInt32(arrSlot, 0);
											lstUsersStatus.Add(oUserStatus);
										}
									}

									// UserCounterCheck runs for every nonzero slot when p is
									// known, even if no user was found or the record was left out
									// of the list.
									if (p != null) NetworkBase.UserCounterCheck(oUserStatus, p.Info, oUserStatus.IdEmp);
								}
							}

							// The cast to RequestUsersStatusMessage throws for any other last
							// command, and the outer catch handles that.
							RaiseAnswerUsersStatus(p, msgLastCommand, lstUsersStatus.ToArray(), ((RequestUsersStatusMessage)msgLastCommand).SaveToDB);

							if (msgLastCommand.ExpectedResponse == AC215Commands.Status)
							{
								p?.Delete(msgLastCommand);
							}
							break;

						// A time answer is handled only for a known panel. The command is dropped
						// from the queue when Time was expected, and then the clock is parsed from
						// the payload at j.
						case AC215Commands.Time:
							if (p != null)
							{
								RILCommonDebug.DBG("osdpanser time panel is empty");

								if (msgLastCommand.ExpectedResponse == AC215Commands.Time)
								{
									p.Delete(msgLastCommand);
								}
								RealTimeClockReceived(p, msgLastCommand, j, buff);
							}
							break;
						case AC215Commands.ExtFirmwareWithSerial:
							Ac825PanelInfo cln;
							bool counter = false;
							bool ini = false;
							// counter and ini stay false unless the last command is a
							// RequestFirmwareMessage. Both feed the decision below on whether to
							// write the panel to the database.
							if (msgLastCommand is RequestFirmwareMessage)
							{
								counter = ((RequestFirmwareMessage)msgLastCommand).SaveCounter;
								ini = ((RequestFirmwareMessage)msgLastCommand).NewPanelInitilize;
							}

							// When the answering panel is unknown or does not hold Ac825PanelInfo,
							// the hardware 825 panel is used instead. All changes go to the clone
							// cln, which replaces p.Info only near the end of this case, so an
							// early return leaves p.Info unchanged.
							if (p == null || !(p.Info is Ac825PanelInfo))
							{
								p = dctPanels[Ac825PanelInfo.IdHardware825];
								cln = (Ac825PanelInfo)(dctPanels[Ac825PanelInfo.IdHardware825].Info).Clone();
							}
							else
							{
								cln = (Ac825PanelInfo)(p.Info).Clone();
							}

							// A RequestFirmwareMessage still at the head of the panel queue is
							// removed, because this answer satisfies it.
							BaseAc825ProtocolMessage i800request = p.Top();
							if (i800request != null && i800request is RequestFirmwareMessage)
								p.Delete(i800request);

							RILCommonDebug.DBG("osdpanswer FW , info is " + cln.GetType().ToString());
							cln.IdHardware = msgLastCommand.PanelId;
							cln.IdNetwork = Info.ID;
							char[] delim = new char[] { (char)0x00 };

							cln.dtLastDate = DateTime.Now;
							byte[] arrTemp;
							// When the request came from a connect and the next queued item is a
							// firmware programming message with pending messages, that message is
							// stored as the deferred linked message. The buffer is then cleared
							// and, after a one-second pause, polling resumes without reading the
							// firmware data.
							if (msgLastCommand is RequestFirmwareMessage
								&& ((RequestFirmwareMessage)msgLastCommand).OnConnect)
							{
								var iLinkedMessage = p.Top();
								if (iLinkedMessage is FirmwareProgrammingMessage iFWMessage && iFWMessage.HasMessages)
								{
									buff.ClearBuffer();
									p.DeferredLinkedMessage = iLinkedMessage;
                                    System.Threading.Thread.Sleep(1000);
                                    ContinuePooling(true);
									return; // don't check firmware at current time
								}
							}
							p.DeferredLinkedMessage = null;
							RILCommonDebug.DBG("osdpanswer fw , size is " + sizeBytes + ". disable boot check = " + bDisableBootCheck);

							// The bootloader text location depends on the frame size. A 20-byte
							// frame holds it in the first 8 payload bytes; otherwise it is the 16
							// bytes at j+16. Trailing NUL characters are trimmed.
							if (sizeBytes == 20)
							{
								arrTemp = new byte[8];
								buff.CopyTo(j, arrTemp);
							}
							else
							{
								arrTemp = new byte[16];
								buff.CopyTo(j + 16, arrTemp);
							}
							cln.tBootloader = System.Text.Encoding.ASCII.GetString(arrTemp).Trim(delim);
							// A bootloader that fails validation disables the clone and clears the
							// hardware 825 panel's queue. The clone becomes that panel's info and
							// is saved, the problem is reported, all its extensions are disabled
							// in the database, and polling resumes.
							if (!bDisableBootCheck)
							{
								if (!FWConfigurationSettings.BootloadersValidationAC825(cln.tBootloader))
								{
									cln.bEnabled = false;
									cln.bVersionOK = false;
									cln.wStatus = (byte)Panel_Status.Disabled;
									cln.tFirmware = "";
									dctPanels[Ac825PanelInfo.IdHardware825].Clear(true);
									dctPanels[Ac825PanelInfo.IdHardware825].Info = cln;
									DB.Instance.UpdatePanelOnly(cln);
									NetworkBase.ReceivingUnsuitablePanelInformationMessages(cln, NetworkBase.eWrongUploadDataType.Bootloader, cln.tBootloader);
									DB.Instance.DisablePanelsExtensionsBy825(dctPanels[Ac825PanelInfo.IdHardware825].BaseInfo);
									buff.ClearBuffer();
									ContinuePooling(true);
									RILCommonDebug.DBG("osdppanel bootloader version is wrong -" + cln.tBootloader);
									return;
								}

								cln.bVersionOK = true;
							}
							else
							{
								cln.bVersionOK = true;
							}

							// The length byte classifies the reply. Equal to
							// numOfBytesBootloaderOnly means no firmware. A value from
							// numOfBytesOldFirmware up to, but not including,
							// numOfBytesWithFirmware means old firmware. Both of these cases mark
							// the panel boot-only and drop the run ticket.
							bool bootOnly = false;
							if (buff[pos + 4] == RequestFirmwareMessage.numOfBytesBootloaderOnly)
							{
								cln.tFirmware = "";
								cln.bVersionOK = false;
								bootOnly = true;
								arrRunTicket = null;
								p.BootOnly = true;
								NetworkBase.ReceivingUnsuitablePanelInformationMessages(cln, NetworkBase.eWrongUploadDataType.FirmwareNone, "", "");
								RILCommonDebug.DBG("osdpno firmware");
							}
							else if (buff[pos + 4] >= RequestFirmwareMessage.numOfBytesOldFirmware && buff[pos + 4] < RequestFirmwareMessage.numOfBytesWithFirmware)
							{
								cln.bVersionOK = false;
								bootOnly = true;
								arrRunTicket = null;
								p.BootOnly = true;
								cln.tFirmware = buff.GetString(j, 16).Trim(delim);
								NetworkBase.ReceivingUnsuitablePanelInformationMessages(cln, NetworkBase.eWrongUploadDataType.FirmwareOld, cln.tFirmware, "");
								RILCommonDebug.DBG("osdpold firmware");
							}
							else
							{
								// The 16-byte firmware name at j is trimmed of NUL characters and
								// whitespace. An empty name marks the panel as boot-only.
								cln.tFirmware = buff.GetString(j, 16).Trim(delim);
								cln.tFirmware = cln.tFirmware.TrimEnd(null as Char[]);
								p.BootOnly = string.IsNullOrEmpty(cln.tFirmware);
								if (!p.BootOnly)
								{
									// bDoublePanel is set to true whenever the type byte at pos+7
									// differs from Panel_825XL. The MCU type derived from the byte
									// at j+32 is saved to the database straight away.
									cln.bDoublePanel = !(buff[7 + pos] == (byte)AC825Panel_Type.Panel_825XL);
									MCU_Type_AC825 mcuType = AC825_MCU_Type(cln, buff[32 + j]);
									DB.Instance.UpdatePanelAC825MCUOnly(cln.ID, mcuType);
								}
								// An invalid firmware name makes the reply boot-only. Extensions
								// are disabled in the database even though p.BootOnly may still be
								// false.
								if (!FWConfigurationSettings.FirmwaresValidationAC825(cln.tFirmware))
								{
									cln.bVersionOK = false;
									bootOnly = true;
									DB.Instance.DisablePanelsExtensionsBy825(dctPanels[Ac825PanelInfo.IdHardware825].BaseInfo);
									NetworkBase.ReceivingUnsuitablePanelInformationMessages(cln, NetworkBase.eWrongUploadDataType.FirmwareInvalid, cln.tFirmware, "");
								}
								if (!bootOnly && !p.BootOnly)
								{
									// The main panel's hardware code is the low three bits of the
									// byte at j+35. An invalid code is reported, and break leaves
									// the switch, skipping the status update and
									// RaiseAnswerFirmVer; the buffer is still cleared and polling
									// resumes afterwards.
									if (!msgLastCommand.ValidUploadDataHardware(buff[j + 35] & 0x07, 0, cln))
									{
										NetworkBase.ReceivingUnsuitablePanelInformationMessages(cln, NetworkBase.eWrongUploadDataType.PanelHardware, (buff[j + 35] & 0x07).ToString("X2"), "");
										break;
									}
									// A type or IO-board mismatch between the stored info and the
									// clone disables the panel and clears its queue. A
									// configuration-mismatch message is stored, and the rest of
									// this case is skipped.
									if (p.Info.wACType != cln.wACType || !(p.Info.wIODOBoardExist == cln.wIODOBoardExist))
									{
										p.Info.bEnabled = false;
										p.Info.wStatus = (byte)Panel_Status.Disabled;
										DB.Instance.UpdatePanelStatus(p.Info);
										DB.Instance.DisablePanelsExtensionsBy825(p.Info);
										p.Clear(true);

										ACDAL.MessagesDB.Instance.InsertMessageForm(Shared.SharedResources.Resources.ErrorMessagesStrings.strPanel_configuration_does_not_match_the_database_configuration, Shared.SharedResources.Resources.ErrorMessagesStrings.GetEngByName("strPanel_configuration_does_not_match_the_database_configuration"), Shared.SharedResources.Resources.Strings.strPanel, Shared.SharedResources.Resources.Strings.GetEngByName("strPanel"), p.Info.tDesc, p.Info.tDesc, p.Info.ID, "", 0, "", Shared.SharedResources.Resources.Strings.strPanelDisabled, Shared.SharedResources.Resources.Strings.GetEngByName("strPanelDisabled"));
										break;
									}
									// The event counter is the 3 bytes at j+32, read as big-endian
									// behind a zero byte. For example, 00 01 2C gives 300. A value
									// the panel rejects is replaced by 1 and reported.
									arrTemp = new byte[3];
									buff.CopyTo(j + 32, arrTemp);
									byte[] headByteArray = { 0x00 };
									arrTemp = headByteArray.Concat(arrTemp).ToArray();
									if (BitConverter.IsLittleEndian)
									{
										Array.Reverse(arrTemp);
									}
									int iEventCounter = BitConverter.ToInt32(arrTemp, 0);

									if (cln.IsValidEventNumber(iEventCounter))
									{
										cln.iEventNum = iEventCounter;
									}
									else
									{
										cln.iEventNum = 1;
										NetworkBase.ReceivingUnsuitablePanelInformationMessages(cln, NetworkBase.eWrongUploadDataType.EventNumber, iEventCounter.ToString());
									}

									// A nonzero iFullUploadNum means a full upload was pending.
									// The panel is set to Running and the UI is told, and then the
									// number is reset to 0.
									if (cln.iFullUploadNum > 0 && p != null)
									{
										p.Info.wStatus = (byte)Panel_Status.Running;
										RaiseFullUploadStatus(p.Info, true); // update UI
									}
									cln.iFullUploadNum = 0;
									RILCommonDebug.DBG("osdpac type = " + (buff[j + 35] & 0x07));
									RILCommonDebug.DBG("osdp info is 825 panel");

									Dictionary<int, PanelExt825Info> dicExts = new Dictionary<int, PanelExt825Info>();
									int iPanleIden = 1;
									if (cln.tBootloader.Length > 0 && cln.tFirmware.Length > 0 && !bootOnly && !p.BootOnly)
									{
										if (cln.bEnabled)
										{
											p.Info.wStatus = (byte)Panel_Status.Running;
										}
										// The extension table has 16 records of 6 bytes from j+36,
										// for hardware ids 2 to 17. A first byte of 0 means the
										// slot is empty. Its low nibble gives the type and a high
										// nibble of 3 marks a double panel, and the next 5 bytes
										// are the ASCII firmware.
										for (int i = 0; i < 96; i += 6)
										{
											iPanleIden++;

											if (buff[j + 36 + i] > 0)
											{
												PanelExt825Info cln2 = new PanelExt825Info();
												Ac825Panel panel = null;
												dctPanels.TryGetValue(iPanleIden, out panel);
												if (panel != null)
												{
													RILCommonDebug.DBG($@"Existing AC825 Extension {panel.Info.IdHardware}, bVersionOK:{panel.Info.bVersionOK}, old firmware{panel.Info.tFirmware}");
													cln2.tDesc = panel.Info.tDesc;
												}
												else
												{
													RILCommonDebug.DBG($@"AC825 extension with hardware id {iPanleIden} does not exist in network {cln.IdNetwork}");
												}

												cln2.IdHardware = iPanleIden;
												cln2.IdNetwork = cln.IdNetwork;
												// Extensions with an invalid hardware code are
												// reported and left out of dicExts. Panels missing
												// from dicExts are later marked FWNeedUpgrade by the
												// loop below.
												if (!msgLastCommand.ValidUploadDataHardware(buff[j + 36 + i] & 0x0F, 0, cln2))
												{
													NetworkBase.ReceivingUnsuitablePanelInformationMessages(cln2, NetworkBase.eWrongUploadDataType.PanelHardware, (buff[j + 36 + i] & 0x0F).ToString("X2"), "");
													continue;
												}
												cln2.wACType = Ext825ACTypebyPanelTypeAC825(buff[j + 36 + i] & 0x0F);
												cln2.bDoublePanel = ((buff[j + 36 + i] & 0xF0) >> 4) == 3;
												cln2.tBootloader = cln.tBootloader;
												arrTemp = new byte[5];
												buff.CopyTo(j + 37 + i, arrTemp, 5);
												cln2.tFirmware = System.Text.Encoding.ASCII.GetString(arrTemp);
												bool bFWValid = FWConfigurationSettings.FirmwaresValidationAC805(cln2.tFirmware);
												if (!bFWValid)
												{
													NetworkBase.ReceivingUnsuitablePanelInformationMessages(cln2, NetworkBase.eWrongUploadDataType.FirmwareInvalid, cln2.tFirmware.Substring(0, 5), "");
												}
												// An extension's version is OK only if both the main
												// firmware and its own firmware are valid. It is
												// enabled only if the main panel is enabled and its
												// own version is OK.
												cln2.bVersionOK = cln.bVersionOK && bFWValid;
												cln2.bEnabled = cln.bEnabled && cln2.bVersionOK;
												dicExts.Add(cln2.IdHardware, cln2);
												if (panel != null)
												{
													RILCommonDebug.DBG($@"AC825 Extension {cln2.IdHardware}, bVersionOK:{cln2.bVersionOK}, old firmware{panel.Info.tFirmware}, curr firmware:{cln2.tFirmware}");
													// A matching database record gets the new firmware,
													// bootloader and version flag. With a bad version, a
													// non-empty queue is cleared with a failure message,
													// and the record and in-memory panel go to upload
													// error. Otherwise the status becomes Disabled,
													// Running or FWNeedUpgrade.
													var ext805 = DB.Instance.GetPanelByHardware(dctPanels[Ac825PanelInfo.IdHardware825].Info.IdNetwork,cln2.IdHardware);
													if ((ext805?.ID ?? 0) > 0)
													{
														ext805.tFirmware = cln2.tFirmware;
														ext805.tBootloader = cln.tBootloader;
														ext805.bVersionOK = cln2.bVersionOK;
														if (!cln2.bVersionOK)
														{
															if (dctPanels[cln2.IdHardware].Count() > 0)
															{
																dctPanels[cln2.IdHardware].Clear(true);
																DB.Instance.InsertMessageForm(Shared.SharedResources.Resources.Strings.strDownloading, Shared.SharedResources.Resources.Strings.GetEngByName("strDownloading"), Shared.SharedResources.Resources.Strings.GetEngByName("strPanel"), Shared.SharedResources.Resources.Strings.strPanel, dctPanels[cln2.IdHardware].Info.tDesc, dctPanels[cln2.IdHardware].Info.tDesc, 0, "", 0, "", Shared.SharedResources.Resources.Strings.strFailed, Shared.SharedResources.Resources.Strings.GetEngByName("strFailed"));
															}
															ext805.wStatus = (byte)Panel_Status.Panel_Upload_Error;
															ext805.bEnabled = false;
															dctPanels[ext805.IdHardware].Info.wStatus = (byte)Panel_Status.Panel_Upload_Error;
															dctPanels[ext805.IdHardware].Info.bEnabled = false;
														}
														else if (!ext805.bEnabled)
														{
															ext805.wStatus = (byte)Panel_Status.Disabled;
														}
														else if (ext805.bEnabled && cln.bVersionOK && !string.IsNullOrEmpty(cln2.tFirmware))
														{
															ext805.wStatus = (byte)Panel_Status.Running;
														}
														else
														{
															ext805.wStatus = (byte)Panel_Status.FWNeedUpgrade;
														}
														RILCommonDebug.DBG($@"Update DB Extension Network:{ext805.IdNetwork} Panel:{ext805.IdHardware} Status:{ext805.wStatus} VersionOK:{ext805.bVersionOK}");
														DB.Instance.UpdatePanelOnly(ext805);
													}
												}
												RILCommonDebug.DBG($@"AC825 Extension {cln2.IdHardware} wACType:{cln2.wACType}, bVersionOK:{cln2.bVersionOK}, firmware{cln2.tFirmware} enabled:{cln2.bEnabled}");
											}
										}

										//update panels which are include on db enable but without item in panel
										foreach (var panelExt in dctPanels.Values.Where(x => x.Info.bEnabled && !x.Info.Is825))
										{
											PanelExt825Info panelExt825;
											dicExts.TryGetValue(panelExt.Info.IdHardware, out panelExt825);
											if (panelExt825 == null)
											{
												panelExt.Info.wStatus = (byte)Panel_Status.FWNeedUpgrade;
												DB.Instance.UpdatePanelStatus(panelExt.Info);
											}
										}

									}

									// The extension list is assigned even when empty, replacing
									// whatever the clone carried.
									cln.ExtensionanelExt825 = dicExts.Values.ToArray();
								}


								// This block rereads the same payload fields only to write
								// protocol trace lines. Exceptions inside it are traced and
								// swallowed, so the firmware handling continues.
								try
								{
									RILCommonDebug.ProtocolTracing(@"ProtTracNoDateNetwork " + Info.ID.ToString() + ", Panel AC-825 Type " + cln.wACType.ToString() + "(" + buff[j + 35].ToString("X2") + ")", "Received");
									arrTemp = new byte[16];
									buff.CopyTo(j, arrTemp);
									RILCommonDebug.ProtocolTracing(@"ProtTracNoDateFirmware " + cln.tFirmware + "(" + ByteBuffer.ByteArrToString(arrTemp) + ")", "Received");
									if (sizeBytes == 20)
									{
										arrTemp = new byte[8];
										buff.CopyTo(j, arrTemp);
									}
									else
									{
										arrTemp = new byte[16];
										buff.CopyTo(j + 16, arrTemp);
									}
									RILCommonDebug.ProtocolTracing(@"ProtTracNoDateBootloader " + cln.tBootloader + "(" + ByteBuffer.ByteArrToString(arrTemp) + ")", "Received");
									RILCommonDebug.ProtocolTracing(@"ProtTracNoDateDouble Panel " + (cln.bDoublePanel).ToString() + "(" + buff[7 + pos].ToString("X2") + ")", "Received");
									arrTemp = new byte[3];
									buff.CopyTo(j + 32, arrTemp);
									RILCommonDebug.ProtocolTracing(@"ProtTracNoDateEvent Counter " + cln.iEventNum + "(" + ByteBuffer.ByteArrToString(arrTemp) + ")", "Received");
									int iPanleIden = 1;
									if (cln.tFirmware.Length > 0 && !bootOnly && !p.BootOnly)
									{
										for (int i = 0; i < 96; i += 6)
										{
											iPanleIden++;
											if (buff[j + 36 + i] > 0)
											{
												PanelExt825Info cln2 = new PanelExt825Info { IdHardware = iPanleIden };
												RILCommonDebug.ProtocolTracing("ProtTracNoDateExtension Hardware " + iPanleIden, "Received");
												cln2.wACType = Ext825ACTypebyPanelTypeAC825(buff[j + 36 + i] & 7);
												RILCommonDebug.ProtocolTracing("ProtTracNoDateType " + cln2.wACType.ToString() + "(" + buff[j + 36 + i].ToString("X2") + ")", "Received");
												cln2.bDoublePanel = ((buff[j + 36 + i] & 0xF0) >> 4) == 3;
												RILCommonDebug.ProtocolTracing(@"ProtTracNoDateDouble Panel " + (cln2.bDoublePanel).ToString() + "(" + buff[j + 36 + i].ToString("X2") + ")", "Received");
												arrTemp = new byte[6];
												buff.CopyTo(j + 37 + i, arrTemp, 5);
												cln2.tFirmware = System.Text.Encoding.ASCII.GetString(arrTemp);
												cln2.tFirmware = cln2.tFirmware.Substring(0, (cln2.tFirmware.Length - 1));
												RILCommonDebug.ProtocolTracing(@"ProtTracNoDateFirmware " + cln2.tFirmware + "(" + ByteBuffer.ByteArrToString(arrTemp) + ")", "Received");
											}
										}
									}
								}
								catch (Exception f)
								{
									RILCommonDebug.ProtocolTracing(@"ProtTracNoDate Deciphering the structure of the panel fails ," + f.Message + "*****************************", "Received");
								}
								// The run ticket is cleared first. For a full firmware reply it is
								// then read from the 16 bytes at j+133. An all-zero ticket is
								// stored as null, so the next CheckAnswer call receives no ticket.
								arrRunTicket = null;
								if (buff[pos + 4] == RequestFirmwareMessage.numOfBytesWithFirmware)
								{
									byte[] ticket = buff.GetArray(j + 133, 16);
									arrRunTicket = !ByteBuffer.IsArrayUniform(ticket, 0) ? ticket : null;
								}
								else if (buff[pos + 4] == RequestFirmwareMessage.numOfBytesBootloaderOnly && p.BootOnly)
								{
									byte[] ticket = buff.GetArray(j + 36, 16);
									arrRunTicket = !ByteBuffer.IsArrayUniform(ticket, 0) ? ticket : null;
								}
							}

							// A panel initialisation waiting at the head of the queue fails at
							// once when the panel is boot-only. Polling resumes without storing
							// the new info.
							BaseAc825ProtocolMessage topMessage = p.Top();
							if (topMessage is InitPanelMessage)
							{
								if (p.BootOnly || bootOnly)
								{
									RaiseLinkedMessageFinished(false, (LinkedMessage)topMessage, p);
									buff.ClearBuffer();
									ContinuePooling(true);
									RILCommonDebug.DBG("osdpbootloader only, initialization failed");
									return;
								}
							}

							// The enabled flag is captured before it is gated by the version
							// check. Comparing against it below shows whether this reply changed
							// it.
							bool bOldEnabledStatus = cln.bEnabled;

							// A panel in security-violation status keeps its stored status and
							// skips the database write. Otherwise the enabled flag is combined
							// with the version flag, and the firmware text is emptied when the
							// version is bad or the panel is boot-only.
							if (cln.wStatus != (byte)Panel_Status.Panel_Security_Violation)
							{
								cln.wStatus = bootOnly ? (byte)Panel_Status.Panel_Upload_Error : GetPanelStatus(cln);
								cln.bEnabled &= cln.bVersionOK;
								if (!cln.bVersionOK || bootOnly)
								{
									cln.tFirmware = "";
								}

								var oldPanel = DB.Instance.GetPanelsById(cln.ID);
								// The condition reduces to: write when counter, ini or a change in
								// the enabled flag is set, or the stored panel is enabled, or its
								// stored status is Running. The status written comes from the
								// previous p.Info, because p.Info has not been replaced yet.
								if (!(!(counter || bOldEnabledStatus != cln.bEnabled || ini) && !oldPanel.bEnabled) || oldPanel.wStatus == (int)Panel_Status.Running)
								{

									cln.wStatus = bootOnly ? (byte)Panel_Status.Panel_Upload_Error : cln.bEnabled ? p.Info.wStatus : (byte)Panel_Status.Disabled;
									DB.Instance.UpdatePanel(cln);
								}
							}

							p.Info = cln;

							// When the firmware reports SD card status and the byte at j+132 is
							// zero, the hardware 825 panel is flagged for SD configuration mode. A
							// ConfigurationMode download carrying the timeout constant in iTemp1
							// is queued, and configuration mode is requested.
							if (FWConfigurationSettings.SDCardStatusFWValidationAC825(cln.tFirmware) && buff.GetArray(j + 131 + 1, 1)[0] == 0)
							{
								dctPanels[Ac825PanelInfo.IdHardware825].ConfigurationModeSD = true;
								DownloadInfo mdConfigMode = new DownloadInfo()
								{
									eCommand = AC215Commands.ConfigurationMode,
									IdPanel = cln.ID,
									IdNetwork = this.Info.ID,
									IdRecord = cln.ID,
									iTemp1 = CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD
								};
								AddMessage(mdConfigMode);
								AddConfigurationModeAC825(true);
								RILCommonDebug.DBG($"Network {Info.ID} - {cln.tDesc} NO SD CARD status on panel  {cln.tDesc}");
							}

							// The event number and full upload number come from the new info, so
							// iFullUploadNum is 0 after a full firmware reply.
							RaiseAnswerFirmVer(p, msgLastCommand, cln, counter, p.Info.iEventNum, p.Info.iFullUploadNum);
							break;
						case AC215Commands.ExtFirmware:
							// The first payload byte is stored as the ack on the
							// DownloadDataBlockMessage and raised before it is checked. An
							// undefined code is still passed on and then reported.
							eFirmwareAck fAck = (eFirmwareAck)buff[j];
							((DownloadDataBlockMessage)msgLastCommand).Acknowlege = fAck;

							RILCommonDebug.DBG("osdpanswer FW programm  ack " + fAck.ToString());
							RaiseAnswerFirmwareAck(p, msgLastCommand, fAck);

							if (!Enum.IsDefined(typeof(eFirmwareAck), buff[j]))
							{
								NetworkBase.ReceivingUnsuitablePanelInformationMessages(p.BaseInfo, NetworkBase.eWrongUploadDataType.AnswerFirmwareAck, buff[j].ToString());
							}

							break;
						case AC215Commands.DownloadHEXfileAC825Extensions:
							((DownloadHEXfileAC825Extensions)(msgLastCommand)).Acknowlege = (eFirmwareAck)buff[j];
							if (!Enum.IsDefined(typeof(eFirmwareAck), buff[j]))
							{
								NetworkBase.ReceivingUnsuitablePanelInformationMessages(p.BaseInfo, NetworkBase.eWrongUploadDataType.DownloadHEXfileAC825Extensions, buff[j].ToString());
							}

							if (msgLastCommand.ExpectedResponse == AC215Commands.ExtFirmwareStart)
							{
								p.Delete(msgLastCommand);
							}
							dctPanels[Ac825PanelInfo.IdHardware825].ResetPanelStatusMessageTimer();
							break;
						case AC215Commands.ExtFirmwareSecond:
							// The payload gives the extension's hardware id first and its result
							// code second.
							int iPanelId = buff[j];
							eProgramAC825Extensions fwResults = (eProgramAC825Extensions)buff[j + 1];
							int questionMessage = 0;

							Ac825Panel pext = null;
							dctPanels.TryGetValue(iPanelId, out pext);

                            // An unknown or unregistered extension gets a temporary panel with a
                            // default description. It is used only for the message text and the
                            // raised event, while ExtensionStatus runs only for registered panels.
                            if (pext == null || pext.Info == null || pext.Info.ID == 0)
                            {
                                PanelExt825Info extInfo = new PanelExt825Info { IdHardware = iPanelId, IdNetwork = Info.ID };
                                extInfo.SetDefaultDescription();
                                pext = new Ac825Panel(extInfo, () => (Ac825NetworkInfo)Info);
                            }

							string title = "", resultMsg = "";

							switch (buff[j + 1])
							{
								case (byte)eProgramAC825Extensions.Success:
									title = Shared.SharedResources.Resources.Strings.strSucceed;
									break;
								case (byte)eProgramAC825Extensions.Failed:
								case (byte)eProgramAC825Extensions.Warning:
									title = Shared.SharedResources.Resources.Strings.strFailed;
									resultMsg = buff[j + 1] == (byte)eProgramAC825Extensions.Warning ? Shared.SharedResources.Resources.Strings.strTry_again : Shared.SharedResources.Resources.Strings.strYou_must_to_turn_off_before_the_pressing_of_theOKand_turn_on_after_the_pressing;
									break;
								default:
									NetworkBase.ReceivingUnsuitablePanelInformationMessages(p.BaseInfo, NetworkBase.eWrongUploadDataType.AnswerFirmwareAck, buff[j + 1].ToString());
									break;
							}

							DB.Instance.InsertMessageForm($"{Shared.SharedResources.Resources.Strings.strUpgradeFirmware} {title}", $"{Shared.SharedResources.Resources.Strings.strUpgradeFirmware} {title}", pext.Info.tDesc, pext.Info.tDesc, resultMsg, resultMsg, questionMessage);
							RaiseFirmwareProgrammAC825Extensions(pext, buff[j + 1], msgLastCommand);

							if (pext != null && pext.Info != null && pext.Info.ID > 0)
							{
								// The extension is reported as successful only when the result
								// byte is zero.
								ExtensionStatus(dctPanels[iPanelId], buff[j + 1] == 0);
							}

							// Once an extension has been programmed, the 825 panel is marked as
							// having events again and its status reporting is re-enabled at once.
							dctPanels[Ac825PanelInfo.IdHardware825].NoEvents = false;
							dctPanels[Ac825PanelInfo.IdHardware825].StatusImmediatelyEnable();

							if (msgLastCommand.ExpectedResponse == AC215Commands.ExtFirmwareSecond)
							{
								p.Delete(msgLastCommand);
							}
							break;
						case AC215Commands.GetEvent:
							bool bOK = true;
							BaseAc825ProtocolMessage final = null;
							try
							{
								byte[][] EventNum = new byte[4][];
								byte[][] EventData = new byte[4][];
								// The first 322 payload bytes are the status block for all panels.
								// From offset 323 come four 36-byte records, each a 3-byte event
								// number followed by 32 bytes of event data.
								int start = 323;
								int len = 322;
								byte[] buffEvents = new byte[len];
								buff.CopyTo(j, buffEvents);
								int iEventsInBuffer = 0;
								EventPanelInfo eventInfo = null;
								RILCommonDebug.DBG("osdpanswerEvent , statuses = " + RILCommonDebug.ConvertCommand(buffEvents));
								foreach (var panel in dctPanels.Values.Where(x => x.Info.bEnabled))
								{
									// Each enabled panel extracts its own status from the shared
									// status block.
									byte[] PanelStatus = panel.GetPanelStatusFromComanLine(buffEvents);
									// This check applies only to enabled extensions with both
									// bootloader and firmware, in FWNeedUpgrade or Running status,
									// while the 825 panel is Running. Status byte 17 holds the
									// extension's hardware code: 0 or an invalid code marks it
									// FWNeedUpgrade, and an invalid code also flags a type
									// conflict.
									if (!panel.Info.Is825 && panel.Info.bEnabled && panel.Info.tBootloader.Length > 0 && panel.Info.tFirmware.Length > 0 && (panel.Info.wStatus == (int)Panel_Status.FWNeedUpgrade || panel.Info.wStatus == (int)Panel_Status.Running) && dctPanels[Ac825PanelInfo.IdHardware825].Info.wStatus == (int)Panel_Status.Running)
									{
										if (PanelStatus[17] == 0)
										{
											panel.Info.wStatus = (int)Panel_Status.FWNeedUpgrade;
											DB.Instance.UpdatePanelStatus(panel.Info);
										}
										else if (!msgLastCommand.ValidUploadDataHardware(PanelStatus[17], 0, panel.Info))
										{
											panel.Info.wStatus = (int)Panel_Status.FWNeedUpgrade;
											DB.Instance.UpdatePanelStatus(panel.Info);
											panel.PanelTypeConflict = true;
											NetworkBase.ReceivingUnsuitablePanelInformationMessages(panel.Info, NetworkBase.eWrongUploadDataType.PanelHardware, PanelStatus[17].ToString("X2"));
										}
										else
										{
											eACType acType = panel.Info.wACType;
											if (acType != panel.Info.wACType && panel.Info.wStatus == (int)Panel_Status.Running)
											{


												if (!panel.PanelTypeConflict)
												{
													panel.PanelTypeConflict = true;
													var xmlType = new Shared.SharedResources.XmlEnumerator("xmleACType");
													var strText = Shared.SharedResources.Resources.Strings.strPanel_type_is + " " + xmlType.ValueByEnum((int)panel.Info.wACType);
													DB.Instance.InsertMessageForm(Shared.SharedResources.Resources.Strings.strWrongConfiguration, Shared.SharedResources.Resources.Strings.GetEngByName("strWrongConfiguration"), strText, Shared.SharedResources.Resources.Strings.GetEngByName("strNotResponding"), panel.Info.tDesc, panel.Info.tDesc, panel.Info.ID);
												}

												panel.Info.wStatus = (int)Panel_Status.FWNeedUpgrade;
												DB.Instance.UpdatePanelStatus(panel.Info);
											}
											else if (acType == panel.Info.wACType && panel.Info.wStatus == (int)Panel_Status.FWNeedUpgrade)
											{
												panel.Info.wStatus = (int)Panel_Status.Running;
												DB.Instance.UpdatePanelStatus(panel.Info);
												panel.PanelTypeConflict = false;
											}
										}
									}

									// An event is raised only when NeedSaveStatus reports that the
									// status should be saved, but StatusSaving stores the status
									// on every pass.
									if (panel.NeedSaveStatus(PanelStatus))
									{
										RaiseAnswerEvents(panel, PanelStatus, new byte[0][], 0, new byte[0][], -1);
									}
									panel.StatusSaving(PanelStatus);

								}

								for (int i = 0; i < 4; i++)
								{
									int next = start + (i * 36);
									if (next + 36 > 472)
									{
										RILCommonDebug.DBG("osdp" + $"to big buffer. bigger then {10}. j = {next + 36}. pos = {pos}");
										bOK = false;
										break;
									}
									byte[] arrEvent = new byte[3];
									buff.CopyTo(j + next, arrEvent);
									// An all-zero event number marks an empty slot, and scanning
									// continues. Data made of a single fill value counts as a slot
									// with no data, so EventData stays null. All-zero data stops
									// the scan.
									if (ByteBuffer.IsArrayUniform(arrEvent, 0))
									{
										RILCommonDebug.DBG("osdpNo number of event");
										bOK = false;
									}
									else
									{
										EventNum[i] = arrEvent;
										RILCommonDebug.DBG("osdp" + $"event number is {RILCommonDebug.ConvertCommand(arrEvent)} ");

										arrEvent = new byte[32];
										buff.CopyTo(j + next + 3, arrEvent);
										if (!ByteBuffer.IsArrayUniform(arrEvent, CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD) && !ByteBuffer.IsArrayUniform(arrEvent, 0xDD))
										{
											if (ByteBuffer.IsArrayUniform(arrEvent, 0))
											{
												RILCommonDebug.DBG("osdparray is uniform with zero. no event");
												bOK = false;
												break;
											}
											EventData[i] = arrEvent;
											RILCommonDebug.DBG("osdp" + $"event {i} is {RILCommonDebug.ConvertCommand(arrEvent)} ");
										}
										else
										{
											RILCommonDebug.DBG("osdparray is uniform and no event");
										}
										iEventsInBuffer++;
									}
								}

								// Events are delivered only for a known answering panel. Slots are
								// walked from the last to the first.
								if (p != null && iEventsInBuffer > 0)
								{
									if (EventData.Any(ev => ev != null))
									{
										hasDownloadMessage = false;
										if (MainEngine.Instance.ConfigurationModeEnable)
										{
											hasDownloadMessage = DB.Instance.GetDownloadsExistsByNetwork(this.Info.ID);
										}
										for (int i = EventData.Length - 1; i >= 0; i--)
										{
											if (EventData[i] != null)
											{

												byte[] headByteArray = { 0x00 };
												// The 3-byte event number is placed behind a zero
												// byte and reversed on little-endian machines, so it
												// reads as a big-endian counter.
												byte[] copy = headByteArray.Concat(EventNum[i]).ToArray();
												RILCommonDebug.DBG("osdp" + $"event number in section {i} is {RILCommonDebug.ConvertCommand(copy)}");
												if (BitConverter.IsLittleEndian)
												{
													Array.Reverse(copy);
												}
												// The source panel's hardware id is packed into data
												// bytes 2 to 4. Their top two, two and three bits
												// become id bits 6-5, 4-3 and 2-0. For example, byte
												// 2 = 0x40, byte 3 = 0x00 and byte 4 = 0x20 give 32
												// + 1 = 33.
												var id = ((EventData[i][2] & 0xC0) >> 1) | ((EventData[i][3] & 0xC0) >> 3) | ((EventData[i][4] & 0xE0) >> 5);
												RILCommonDebug.DBG("osdp" + $"Event from panel {id} has been received");
												if (id == 0)
												{
													RILCommonDebug.DBG("osdpRecieved ID hardware is zero");
													bOK = false;
												}
												else
												{
													Ac825Panel panelById;
													if (dctPanels.TryGetValue(id, out panelById))
													{
														// Events from an unknown panel, a disabled panel or
														// one with a type conflict are dropped without a
														// report.
														if (panelById != null && !panelById.PanelTypeConflict && panelById.Info.bEnabled)
														{
															var bpi = panelById.Info;
															byte[][] tmpEventNum = new byte[1][];
															byte[][] tmpEventData = new byte[1][];
															tmpEventNum[0] = EventNum[i];
															tmpEventData[0] = EventData[i];
															int iEventCounter = BitConverter.ToInt32(copy, 0);

															// Only the first slot can carry a configuration
															// access. It matches when the counter equals
															// EventNumConfigMode or data byte 5 is a
															// configuration-mode event, and its special
															// acknowledgement replaces the default one sent
															// below.
															if (i == 0 && (iEventCounter == Ac825PanelInfo.EventNumConfigMode || EventPanelInfo.IsConfigurationModeEvent((int)tmpEventData[0][5])))
															{
																final = EventAcknowledgeMessage(panelById, EventData[i], buff, pos, ref eventInfo);
																RILCommonDebug.DBG($@"Ac825 Network ID #{Info.ID} Configuration Access received, network {this.Info.tDesc} message #{final.MessageId}");
															}
															// hasDownloadMessage is passed as 1 or 0. It can be
															// true only when configuration mode is enabled and
															// the network has pending downloads.
															RaiseAnswerEvents(panelById, null, tmpEventData, iEventCounter, tmpEventNum, hasDownloadMessage ? 1 : 0, eventInfo);
															// The panel's Info is reassigned to the object it
															// held before the event was raised.
															panelById.Info = bpi;
															dctPanels[Ac825PanelInfo.IdHardware825].NoEvents = false;
															
														}
													}
												}
											}
										}
									}
									else
									{
										bOK = false;
										RILCommonDebug.DBG("osdpno event");
										// NoEvents is set on the 825 panel when no event data
										// arrived. Receiving an event or programming an extension
										// clears it again.
										dctPanels[Ac825PanelInfo.IdHardware825].NoEvents = true;
									}
								}
								else
								{
									bOK = false;
									RILCommonDebug.DBG("osdpno event");
									dctPanels[Ac825PanelInfo.IdHardware825].NoEvents = true;
								}
							}
							catch (Exception ex)
							{
								bOK = false;
								RILCommonDebug.DBG($"osdpexception in Event Receive Command Handling");
								RILCommonDebug.ErrorLog(ex);
							}
							finally
							{
								if (!bOK)
								{
									RILCommonDebug.DBG("osdpevent quality is problematic");
								}
								// The answering panel is forced to Running unless it is in upload
								// error, security violation, firmware replaced or
								// extension-upgrade status.
								if (p != null && p.Info.wStatus != (int)Panel_Status.Panel_Upload_Error && p.Info.wStatus != (int)Panel_Status.Panel_Security_Violation && p.Info.wStatus != (int)Panel_Status.FW_wasReplaced && p.Info.wStatus != (int)Panel_Status.AC825ExtensionNeedUpgrade)
								{
									p.Info.wStatus = (int)Panel_Status.Running;
								}
								// When the panel expects a reply, the handler waits 100 ms and
								// then sends either the configuration acknowledgement or a short
								// acknowledgement. The short one echoes the message number, and
								// its panel type follows the 825 panel's double-panel flag.
								if (buff.AnswerRequired)
								{
									System.Threading.Thread.Sleep(100);
									if (final == null)
									{
										final = new AcknowledgeMessage(buff[pos + 9 + (buff.bEventByffer ? 6 : 0)], (int)TAccessNetworkStatuses.SHORT, Ac825PanelInfo.IdHardware825);
									}

									final.PanelType = dctPanels[Ac825PanelInfo.IdHardware825].Info.bDoublePanel ? Server.Messages.Protocol.PanelType.PanelType_825XL : Server.Messages.Protocol.PanelType.PanelType_825;
									final.PanelTypeAC825 = Server.Messages.Protocol.PanelTypeAC825.AC825;
									SendAnswer(final);
								}
							}
							break;
						case AC215Commands.FirmwareOptions:
							int iExtensionsNumber = 0;
							// The extension count is three big-endian payload bytes. For example,
							// 00 01 02 gives 258.
							for (int i = 0; i < 3; i++)
							{
								iExtensionsNumber <<= 8;
								iExtensionsNumber += buff[j + i];
							}
							AddStartFullUpload(iExtensionsNumber);
							break;
						case AC215Commands.FirmwareFinish:
							break;
						case AC215Commands.GetHEXfileVersionsAC825Extensions:
							// Six payload bytes hold the extension HEX file versions. The cast to
							// RequestVersionOfHEXFile805Extension throws for any other last
							// command.
							byte[] hexfileversion = new byte[6];
							buff.CopyTo(j, hexfileversion);
							((RequestVersionOfHEXFile805Extension)msgLastCommand).HEXFileVersionsCompare(hexfileversion);

							dctPanels[Ac825PanelInfo.IdHardware825].ResetPanelStatusMessageTimer();
							break;
						case AC215Commands.KeepAlive:
							// A keep-alive is answered unless an extension programming result is
							// awaited. The reply's panel type is the low nibble of the byte at
							// pos+7, and bit 4 of that byte gives the AC825 type.
							if (msgLastCommand.ExpectedResponse != AC215Commands.ExtFirmwareSecond)
							{
								SendAnswer(new KeepAliveAckMessage(buff[pos + 9 + (buff.bEventByffer ? 6 : 0)], (int)TAccessNetworkStatuses.SHORT, Ac825PanelInfo.IdHardware825) { PanelType = (Messages.Protocol.PanelType)(buff[pos + 7] & 0x0F), PanelTypeAC825 = (Messages.Protocol.PanelTypeAC825)(buff[pos + 7] & 0x10) });
							}
							if (buff.IsMainBuffer && msgLastCommand.ExpectedResponse == AC215Commands.KeepAlive)
								p?.Delete(msgLastCommand);
							break;
						case AC215Commands.Nack:
							string resp = null;
							// The first payload byte is the Nack code, and the second is the code
							// of the command the panel reports as failed.
							byte nack = Convert.ToByte(buff[j]);
							byte failedCode = 0;
							bool programExt805 = false;

							try
							{
								failedCode = Convert.ToByte(buff[j + 1]);
								switch (nack)
								{
									case (int)NackCodes.CMD_PARSING_FALED:
										resp = "Parsing failed";
										break;

									case (int)NackCodes.CMD_NOT_SUPPORTED:
										resp = "Invalid command";
										break;

									case (int)NackCodes.WIZNET_DEVICE_PROB:
										resp = "Wiznet device problem";
										break;

									case (int)NackCodes.MEMORY_OVERWRITE:
										resp = "Memory overwrite";
										break;

									case (int)NackCodes.GENERAL_PROBLEM:
										resp = "General problem";
										break;

									case (int)NackCodes.ADDRRESS_NOT_EXIST:
										resp = "Address that is written in the packet does not exist in the 825 DB or packet type does not match to the real (in 825 DB) panel type";
										// The panel's own NackCount is increased for each such
										// Nack. Once it exceeds NACK_COUNT_DISABLED, the panel is
										// reloaded from the database, disabled, saved, cleared and
										// reset to zero, and a disconnect message is stored.
										if (dctPanels[msgLastCommand.PanelId].NackCount > NACK_COUNT_DISABLED)
										{
											BasePanelInfo panelInfo = DB.Instance.GetPanelsById(dctPanels[msgLastCommand.PanelId].Info.ID);
											panelInfo.wStatus = (int)Panel_Status.Disabled;
											panelInfo.bEnabled = false;
											dctPanels[msgLastCommand.PanelId].Clear(true);
											dctPanels[msgLastCommand.PanelId].Info = panelInfo;
											DB.Instance.UpdatePanelOnly(panelInfo);
											dctPanels[msgLastCommand.PanelId].NackCount = 0;
											DB.Instance.InsertMessageForm(Shared.SharedResources.Resources.Strings.strPanelDisabled,
												Shared.SharedResources.Resources.Strings.GetEngByName("strPanelDisabled"),
												Shared.SharedResources.Resources.Strings.GetEngByName("strPanel"),
												Shared.SharedResources.Resources.Strings.strPanel,
												panelInfo.tDesc,
												panelInfo.tDesc,
												panelInfo.ID, "", 0, "",
												Shared.SharedResources.Resources.Strings.strDisconnect,
												Shared.SharedResources.Resources.Strings.GetEngByName("strDisconnect"));
										}
										else
										{
											dctPanels[msgLastCommand.PanelId].NackCount++;
										}
										break;

									case (int)NackCodes.WIZNET_PROBLEM:
										resp = "WIZNET problem";
										break;

									case (int)NackCodes.OVERWRITE_READER_MODE:
										resp = "Overwrite of reader mode";
										break;
									case (int)NackCodes.REPLACE_EXT_805_UPLOAD_NOT_COMPLETED:
										// This Nack for StartProgramAC825Extensions is treated as
										// acceptance. The counters are reset and the command is
										// removed when its programming result was expected, and
										// resp stays null for this code.
										programExt805 = failedCode == (byte)AC215Commands.StartProgramAC825Extensions;
										break;
									default:
										resp = $"Not defined Nack, received value is : {nack}";
										break;
								}

								if (programExt805)
								{
									RILCommonDebug.DBG($"Start Program x805 Extensions command received by AC825 panel #{msgLastCommand.PanelId.ToString()}");
									msgLastCommand.NackCount = 0;
									dctPanels[msgLastCommand.PanelId].NackCount = 0;
									if (msgLastCommand.ExpectedResponse == AC215Commands.ExtFirmwareSecond)
									{
										p.Delete(msgLastCommand);
									}
								}
								else
								{
									RILCommonDebug.ErrorLog(new Exception("Nack for NG command " + msgLastCommand.Command.ToString() +
																		  " with error type " + resp +
																		  ", panel #" + msgLastCommand.PanelId +
																		  ", last know message is: " + failedCode.ToString("X2")), true);
								}

							}
							catch (Exception)
							{
								RILCommonDebug.ErrorLog(new Exception("Fail to parse Nack " + resp + ",panel #" + msgLastCommand.PanelId + ",last know message is: " + failedCode.ToString("X2")), true);
							}
							finally
							{
								// && binds tighter than ||, so this fires when the command has
								// more than two Nacks, or when the panel has more than two and is
								// Running. The panel is then set to FWNeedUpgrade and its queue
								// cleared with Clear(false).
								if (msgLastCommand.NackCount > 2 || dctPanels[msgLastCommand.PanelId].NackCount > 2 && dctPanels[msgLastCommand.PanelId].Info.wStatus == (int)Panel_Status.Running)
								{
									p.Info.wStatus = (int)Panel_Status.FWNeedUpgrade;
									p.Clear(false);
								}
							}
							break;

						case AC215Commands.LogMessageFromPanel:
							// The payload length passed on equals the frame's length byte.
							SendLogMessageFromPanelHandling(buff, j, sizeBytes - 11);
							break;
						case AC215Commands.GetTheLOGSeverity:
							byte reportedSeverity = buff[j];
							if (msgLastCommand.ExpectedResponse == AC215Commands.GetTheLOGSeverity)
							{
								p.Delete(msgLastCommand);
							}
							// A severity byte outside the enum falls back to Info before it is
							// published.
							eEmbeddedLogSeverity Emb_severity = eEmbeddedLogSeverity.Info;
							if (Enum.IsDefined(typeof(eEmbeddedLogSeverity), reportedSeverity))
							{
								Emb_severity = (eEmbeddedLogSeverity)reportedSeverity;
							}
							RILCommonDebug.DBG($"{"osdp"} Log Severity = {Emb_severity} (#{reportedSeverity})");
							LogSeverity.Instance.PublishSeverity(Emb_severity);
							break;

						case AC215Commands.TimeExtended:
							break;
						default:
							break;
					}
					// Every case that reaches the end of the switch, including those that break
					// out early, clears the buffer. On the main buffer, polling resumes with true.
					buff.ClearBuffer();
					if (buff.IsMainBuffer)
					{
						ContinuePooling(true);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged and traced. On the main buffer polling resumes with
				// false, and the buffer is not cleared on this path.
				RILCommonDebug.ErrorLog(ex);
				if (buff.IsMainBuffer)
				{
					ContinuePooling(false);
				}
				RILCommonDebug.ProtocolTracing(ePROTOCOL_TRACING.AC215.ToString() + " Network " + Info.ID.ToString() + ", Event decription error: , " + ex.Message, "Received");
			}
		}
	}
}
