/*
 * Turns one raw event record uploaded by an access-control panel into a stored EventPanelInfo and
 * starts the follow-up actions it calls for. It fills common fields from fixed byte offsets of
 * data (5 type, 6 subtype, 7 source) and decodes the big-endian event number. It then branches on
 * the event type to resolve the employee or card, send HLX remote activations, apply global
 * antipassback, pick camera options and update output or input status. After that it checks the
 * type, inserts the record, queues a clock update for panels whose event year is before 2010,
 * writes time-keeping data and fires access, alarm or pooling events. Any exception is logged and
 * reported to the panel-information channel, and the method returns null.
 */
using System;
using System.Collections.Generic;
using Server_State;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Server.PpkFileTransferControl;
using Brarenix.Musketeer.Server.VitraxInterface;
using Brarenix.Musketeer.Server.ApbKeys;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.WcfShared;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.HlxDriver;
using Brarenix.Musketeer.Server.NetworkComManage;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.HLXEntities;
using Brarenix.Musketeer.Shared.ReceivedData;
using Brarenix.Musketeer.Shared.Tlkd;
using Brarenix.Musketeer.Server.VitraxInterface.Device;
using Brarenix.Musketeer.Shared.VitraxEntities;
using Brarenix.Musketeer.Server.Messages.AC215Protocol;
using Brarenix.Musketeer.Server.SystemRulesManagment;
using Brarenix.Musketeer.Server.VitraxInterface.VitraxDB;
using Brarenix.Musketeer.Shared.ACEntities.MusketeerServerCommonData;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Server.CCTV;
using Brarenix.Musketeer.Server.FileTransferControl;
using Brarenix.Musketeer.Server.HlxDriver.Commands;
using Brarenix.Musketeer.Server.NetworkComManage.NetComManageProtocol;
using Brarenix.Musketeer.Server.WebServerHeartBeat;
using Brarenix.Musketeer.Server.WebServiceControl;
using Brarenix.Musketeer.Shared;
using System.Linq;
using Metrics;
using Microsoft.VisualBasic.CompilerServices;
using Ac825Panels;
using App.Access.TimeSync;
using ldOhFxPFSYEErDu1jZE;
using Resources;
using SharedStrings = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings;
namespace PanelEvents
{
    internal sealed partial class PanelEventHandler
    {
        /// <summary>
        /// data must hold at least bytes 5 to 7, and byte 8 or 9 for some car-parking and
        /// exit-denied cases; eventNumber holds two or three bytes, most significant first. A
        /// pendingEvent is used only for types 193 to 195. Returns the record as InsertEvent gave
        /// it back, or null when any step throws.
        /// </summary>
        private EventPanelInfo ProcessPanelEvent(IPanel iPanel, byte[] data, int dataLength, int dataIndex, byte[] eventNumber, int eventState = -1, EventPanelInfo pendingEvent = null)
		{
			EventPanelInfo result;
			try
			{
				EventPanelInfo eventPanelInfo;
				// A pending event of type 193 to 195 is reused, so its earlier type, real time and
				// location stay; a pending event of any other type is ignored and a fresh record
				// is built.
				if (pendingEvent != null && (pendingEvent.iEventType == 194 || pendingEvent.iEventType == 193 || pendingEvent.iEventType == 195))
				{
					eventPanelInfo = pendingEvent;
				}
				else
				{
					eventPanelInfo = new EventPanelInfo();
					// EventLocation fills the record's location fields through the ref argument,
					// keyed on the source byte data[7].
					BaseEntityInfo eventLocation = ServerDatabase.Instance.EventLocation(data[7], iPanel.BaseInfo, ref eventPanelInfo);
					eventPanelInfo.iEventType = data[5];
					eventPanelInfo.dtEventReal = this.ReadEventTime(data, iPanel.BaseInfo);
				}
				eventPanelInfo.IdPanel = ((BaseEntityInfo)iPanel.BaseInfo).ID;
				eventPanelInfo.IdNetwork = iPanel.BaseInfo.IdNetwork;
				eventPanelInfo.iEventSubType = data[6];
				eventPanelInfo.iEventSource = data[7];
				eventPanelInfo.dtEventUpload = DateTime.Now;
				// Pads the number to four bytes for ToInt32: a two-byte number gets two leading
				// zeros and any other length gets one. Example: {0x01,0x2C} becomes
				// {0,0,0x01,0x2C}. A one-byte input gives only two bytes, and ToInt32 then throws,
				// so the catch returns null.
				eventNumber = ((eventNumber.Length == 2) ? new byte[2].Concat(eventNumber).ToArray<byte>() : new byte[1].Concat(eventNumber).ToArray<byte>());
				// The bytes arrive most significant first. Reversing them on little-endian hosts
				// makes ToInt32 read them that way, so {0,0,0x01,0x2C} gives 300.
				if (BitConverter.IsLittleEndian)
				{
					Array.Reverse(eventNumber);
				}
				eventPanelInfo.iEventNum = BitConverter.ToInt32(eventNumber, 0);
				// An out-of-range number is only reported, with the event date and time; the event
				// is still processed and stored.
				if (!iPanel.BaseInfo.IsValidEventNumber(eventPanelInfo.iEventNum))
				{
					NetworkBase.ReceivingUnsuitablePanelInformationMessages(iPanel.BaseInfo, NetworkBase.eWrongUploadDataType.EventNumber, eventPanelInfo.iEventNum.ToString(), eventPanelInfo.dtEventReal.ToShortDateString() + CryptoHelper.LookupString(3388) + eventPanelInfo.dtEventReal.ToShortTimeString(), 0);
				}
				// flag and flag2 ask for camera handling under option 1 and option 2, and are
				// passed to AttachCameraSnapshot in that order. flag3 carries the employee's HLX
				// arm setting. flag4 requests a database status-change notification at the end.
				bool flag = false;
				bool flag2 = false;
				bool flag3 = false;
				bool flag4 = false;
				CardInfo cardInfo = null;
				EmployeeInfo employeeInfo = null;
                    this.ProcessPanelEventState(iPanel, eventPanelInfo, eventState);
					// Two meters count events per category name: one under a fixed name and one
					// under the panel description, with an empty name when the description is
					// null.
					this.GetMetricsContext().Meter(CryptoHelper.LookupString(75222), Unit.Events, Metrics.TimeUnit.Seconds, default(MetricTags)).Mark(((eEventCategory)eventPanelInfo.iEventType).ToString());
					this.GetMetricsContext().Meter(((BaseEntityInfo)iPanel.BaseInfo).tDesc ?? "", Unit.Events, Metrics.TimeUnit.Seconds, default(MetricTags)).Mark(((eEventCategory)eventPanelInfo.iEventType).ToString());
					switch (eventPanelInfo.iEventType)
					{
					case 17:
					case 18:
					case 19:
						// Subtype 5 skips employee resolution, output auto-open, user counting and
						// global antipassback.
						if ((int)eventPanelInfo.iEventSubType != 5)
						{
							employeeInfo = this.ResolveEmployeeFromPanel(ref eventPanelInfo, data, iPanel.BaseInfo);
							if (employeeInfo != null && ((BaseEntityInfo)employeeInfo).ID > 0)
							{
								this.TryAutoOpenOutputs(iPanel, eventPanelInfo);
								// HLX reader activations further down happen only when the
								// resolved employee has a positive ID and bHLXArm set.
								flag3 = employeeInfo.bHLXArm;
							}
							ReaderInfo readerById = ServerDatabase.Instance.GetReaderById(eventPanelInfo.IdReader);
							// A user status refresh is requested for the employee's slot on this
							// panel only when the employee, the panel and the reader all have
							// counting enabled and the network is active.
							if (employeeInfo != null && employeeInfo.bEnabledCount && iPanel.BaseInfo.bCurrentUserCount && readerById.bCounter && NetworksManager.Instance.IsNetworkActive(iPanel.BaseInfo.IdNetwork))
							{
								NetworksManager.Instance.FindConnection(iPanel.BaseInfo.IdNetwork).AddRequestUserStatus(iPanel.BaseInfo.IdHardware, new int[]
								{
									ServerDatabase.Instance.GetSlotUserById(((BaseEntityInfo)employeeInfo).ID, ((BaseEntityInfo)iPanel.BaseInfo).ID)
								}, true);
							}
							// Global antipassback applies only when the event time, minus the
							// panel's time offset, is later than AntipassbackThreshold. Events at
							// or before it skip blocking.
							if (eventPanelInfo.dtEventReal - new TimeSpan(iPanel.BaseInfo.lTimespanTicks) > AntipassbackThreshold)
							{
								// Each matching slot whose network is active gets an
								// AddGlobalAntipass request on that network's connection. A
								// Blocked value of 2 is logged as Initiated and any other value as
								// Done.
								IEnumerable<GlobalAntipUserSlotInfo> enumerable = ServerDatabase.Instance.CheckGlobalAnitpassback(eventPanelInfo.IdReader, eventPanelInfo.IdEmpNum);
								using (IEnumerator<GlobalAntipUserSlotInfo> enumerator = (from info in enumerable
								where NetworksManager.Instance.IsNetworkActive(info.NetworkId)
								select info).GetEnumerator())
								{
									while (enumerator.MoveNext())
									{
										GlobalAntipUserSlotInfo current = enumerator.Current;
										RILCommonDebug.DBG("Global Hard Antipassback Block User " + Conversions.ToString(current.NetworkId) + CryptoHelper.LookupString(4044) + current.PanelIdHardware.ToString() + CryptoHelper.LookupString(3388) + ((BaseEntityInfo)eventPanelInfo).tDesc + CryptoHelper.LookupString(3388) + ((current.Blocked == 2) ? "Initiated" : "Done"), false, "EventsManager.cs", "OnPanelEvent", 104);
										NetworksManager.Instance.FindConnection(current.NetworkId).AddGlobalAntipass(current);
									}
								}
							}
						}
						// Subtype 7 triggers remote activations on every known HLX link of the
						// reader's door. This runs whether or not an employee was resolved.
						if ((int)eventPanelInfo.iEventSubType == 7)
						{
							// The checked cast throws OverflowException if the door ID does not
							// fit in int, and the catch then returns null.
							int slotDoor = checked((int)ServerDatabase.Instance.GetReaderById(eventPanelInfo.IdReader).IdDoor);
							HLXDoorRemoteActivationInfo[] hlxdoorRemoteActivationInfoLinkByDoor = ServerDatabase.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(slotDoor);
							foreach (HLXDoorRemoteActivationInfo info in hlxdoorRemoteActivationInfoLinkByDoor.Where(new Func<HLXDoorRemoteActivationInfo, bool>(this.IsHlxDoorActivationKnown)))
							{
								// hlxNetworks is indexed by the link's HLX ID.
								// IsHlxDoorActivationKnown filters the links before they reach
								// this lookup.
								HlxNetwork hlxNetwork = this.hlxNetworks[info.HLXId];
								SystemStatusRemotePcActivationMessage systemStatusRemotePcActivationMessage = new SystemStatusRemotePcActivationMessage(info.HLXId, hlxNetwork.Info.AuthCode.ToArray<byte>(), info.eRemoteActivation, 0);
								// When AddMessage refuses the message, the timeout handler runs at
								// once with that message.
								if (!hlxNetwork.AddMessage(systemStatusRemotePcActivationMessage))
								{
									this.OnHlxTimeOutNow(hlxNetwork, new TimeOutNowEventArgs(systemStatusRemotePcActivationMessage));
								}
							}
						}
						if (flag3)
						{
							HLXReaderRemoteActivationInfo[] hlxreaderRemoteActivationInfoLinkByReader = ServerDatabase.Instance.GetHLXReaderRemoteActivationInfoLinkByReader(eventPanelInfo.IdReader);
							foreach (HLXReaderRemoteActivationInfo info2 in hlxreaderRemoteActivationInfoLinkByReader.Where(new Func<HLXReaderRemoteActivationInfo, bool>(this.IsHlxReaderActivationKnown)))
							{
								HlxNetwork hlxNetwork2 = this.hlxNetworks[info2.HLXId];
								SystemStatusRemotePcActivationMessage systemStatusRemotePcActivationMessage2 = new SystemStatusRemotePcActivationMessage(info2.HLXId, hlxNetwork2.Info.AuthCode.ToArray<byte>(), info2.eRemoteActivation, 0);
								if (!hlxNetwork2.AddMessage(systemStatusRemotePcActivationMessage2))
								{
									this.OnHlxTimeOutNow(hlxNetwork2, new TimeOutNowEventArgs(systemStatusRemotePcActivationMessage2));
								}
							}
						}
						// ResolveCameraOptions sets flag and flag2 through ref. The card loaded
						// next is kept for the time-keeping insert further down.
						this.ResolveCameraOptions(eventPanelInfo, ref flag, ref flag2);
						cardInfo = this.LoadCardForEvent(ref eventPanelInfo);
						this.UpdateCarParkingCounters(eventPanelInfo, employeeInfo);
						break;
					case 33:
					case 34:
					case 35:
						// A subtype of 128 or more carries a car-parking subgroup. For a Panel it
						// is the subtype minus 128 (131 gives 3); for an Ac825 controller it is
						// data[8]. The subtype is then set to 128 so the inner switch reaches its
						// 128 case.
						if (eventPanelInfo.iEventSubType >= 128)
						{
							if (iPanel is Panel)
							{
								eventPanelInfo.wCarParkingSubGroup = (byte)(eventPanelInfo.iEventSubType - 128);
							}
							else if (iPanel is Ac825PanelController)
							{
								eventPanelInfo.wCarParkingSubGroup = data[8];
							}
							eventPanelInfo.iEventSubType = 128;
							// CompareString treats null and the empty string as equal, so either
							// one is replaced by the panel description.
							if (Operators.CompareString(((BaseEntityInfo)eventPanelInfo).tDesc, null, false) == 0)
							{
								((BaseEntityInfo)eventPanelInfo).tDesc = ((BaseEntityInfo)iPanel.BaseInfo).tDesc;
							}
						}
						// Employee and card resolution below runs only when a reader was resolved
						// for the event.
						if (eventPanelInfo.ReaderInfo != null)
						{
							switch (eventPanelInfo.iEventSubType)
							{
							case 1:
							case 3:
							case 60:
							{
								eEventCategory iEventType = (eEventCategory)eventPanelInfo.iEventType;
								// Among types that are not the two exit-denied categories, only
								// AccessDeniedUnknown gets PIN handling; the others pass through
								// unchanged.
								if (iEventType != eEventCategory.AccessDeniedExitReader && iEventType != eEventCategory.AccessDeniedExitCarPark)
								{
									if (iEventType == eEventCategory.AccessDeniedUnknown)
									{
										string text = this.DecodePinCode(data, iPanel.BaseInfo);
										if (!string.IsNullOrEmpty(text))
										{
											// The decoded PIN is looked up as a duress PIN, and
											// the name field first shows the PIN itself.
											employeeInfo = ServerDatabase.Instance.GetEmployeeByPINDuress(text);
											eventPanelInfo.tFullName = SharedStrings.strPINCode + CryptoHelper.LookupString(75440) + text;
											if (((BaseEntityInfo)employeeInfo).ID > 0)
											{
												eventPanelInfo.IdEmpNum = ((BaseEntityInfo)employeeInfo).ID;
												eventPanelInfo.tFullName = employeeInfo.tLastName + ", " + employeeInfo.tFirstName + CryptoHelper.LookupString(75464) + eventPanelInfo.tFullName;
												// An employee whose access group ID is 1000000
												// changes the event to type 25 and subtype 25. Any
												// other match keeps subtype 60 and sets every other
												// subtype to 254.
												if (((BaseEntityInfo)employeeInfo.UserAccGrp).ID == 1000000)
												{
													eventPanelInfo.iEventType = 25;
													eventPanelInfo.iEventSubType = 25;
												}
												else if (eventPanelInfo.iEventSubType != 60)
												{
													eventPanelInfo.iEventSubType = 254;
												}
											}
										}
										else
										{
											eventPanelInfo.tFullName = SharedStrings.strPINCode + CryptoHelper.LookupString(75472) + SharedStrings.strUnknown + "]";
										}
									}
								}
								else
								{
									// For subtype 60 the reader flag comes from data[9] being 0.
									// Otherwise it is true only for subtype 1, so subtype 3 gives
									// false.
									bool IsReader = (eventPanelInfo.iEventSubType == 60) ? (data[9] == 0) : (eventPanelInfo.iEventSubType == 1);
									employeeInfo = this.ResolveEmployeeByCard(ref eventPanelInfo, data, iPanel.BaseInfo, IsReader, ref cardInfo);
									if (cardInfo != null && cardInfo.IdEmpNum > 0)
									{
										// The card status is applied only when the card belongs to
										// an employee with a positive ID.
										this.SetEventFromCardStatus(ref eventPanelInfo, cardInfo, employeeInfo);
									}
								}
								break;
							}
							case 17:
							case 18:
							case 19:
							case 33:
							case 34:
							case 49:
							case 50:
							case 51:
							case 52:
							case 65:
							// 128 is reached through the subgroup normalisation above.
							case 128:
								employeeInfo = this.ResolveEmployeeFromPanel(ref eventPanelInfo, data, iPanel.BaseInfo);
                                this.AppendCarParkingDescription(ref eventPanelInfo);
								this.LoadCardForEvent(ref eventPanelInfo);
								break;
							case 38:
							{
								// Subtypes 38 and 39 differ only in the fourth argument to
								// ReadCardInfo, true for 38 and false for 39. In both, the name
								// field shows the card description.
								CardInfo cardInfo2 = this.ReadCardInfo(data, eventPanelInfo.ReaderInfo, true, true, eventPanelInfo.dtEventReal, iPanel.BaseInfo);
								eventPanelInfo.iCardCode = cardInfo2.iCardCode;
								eventPanelInfo.iSiteCode = cardInfo2.iSiteCode;
								eventPanelInfo.tFullName = SharedStrings.strCard + ": " + ((BaseEntityInfo)cardInfo2).tDesc;
								break;
							}
							case 39:
							{
								CardInfo cardInfo3 = this.ReadCardInfo(data, eventPanelInfo.ReaderInfo, true, false, eventPanelInfo.dtEventReal, iPanel.BaseInfo);
								eventPanelInfo.iCardCode = cardInfo3.iCardCode;
								eventPanelInfo.iSiteCode = cardInfo3.iSiteCode;
								eventPanelInfo.tFullName = SharedStrings.strCard + ": " + ((BaseEntityInfo)cardInfo3).tDesc;
								break;
							}
							}
						}
						// Camera handling needs a camera on the reader. A type 25 event needs
						// bCameraRecorded, and any other type needs bCameraDenied; option 1 sets
						// flag and option 2 sets flag2.
						if (eventPanelInfo.ReaderInfo != null && eventPanelInfo.ReaderInfo.iCamera != 0 && (((int)eventPanelInfo.iEventType == 25 && eventPanelInfo.ReaderInfo.bCameraRecorded) || ((int)eventPanelInfo.iEventType != 25 && eventPanelInfo.ReaderInfo.bCameraDenied)))
						{
							switch (eventPanelInfo.ReaderInfo.iCameraOption)
							{
							case 1:
								flag = true;
								break;
							case 2:
								flag2 = true;
								break;
							}
						}
						break;
					case 97:
						if (eventPanelInfo.iEventSubType == 2 || eventPanelInfo.iEventSubType == 4)
						{
							// The door slot is the low four bits of the source byte, so source
							// 0x23 gives slot 3.
							eventPanelInfo.Door = ServerDatabase.Instance.GetDoorBySlot((byte)((ulong)eventPanelInfo.iEventSource & 15UL), ((BaseEntityInfo)iPanel.BaseInfo).ID);
							eventPanelInfo.DoorWarnings = ServerDatabase.Instance.GetDoorWarningByDoor(((BaseEntityInfo)eventPanelInfo.Door).ID);
							int iCameraOption = (int)eventPanelInfo.Door.iCameraOption;
							// Option 1 sets flag only when at least one door warning has popups
							// enabled, and option 2 always sets flag2.
							if (iCameraOption != 1)
							{
								if (iCameraOption == 2)
								{
									flag2 = true;
								}
							}
							else if (eventPanelInfo.DoorWarnings.Any(new Func<DoorWarningInfo, bool>(info => info.bPopupEnabled)))
							{
								flag = true;
							}
						}
						// A source of 0 takes the description from the panel itself.
						if ((int)eventPanelInfo.iEventSource == 0)
						{
							((BaseEntityInfo)eventPanelInfo).tDesc = ((BaseEntityInfo)iPanel.BaseInfo).tDesc;
						}
						flag4 = true;
						break;
					case 176:
					case 177:
						// A non-zero subtype is the car-parking user group ID, and that group's
						// description is appended.
						if ((int)eventPanelInfo.iEventSubType != 0)
						{
							EventPanelInfo eventPanelInfo2 = eventPanelInfo;
							((BaseEntityInfo)eventPanelInfo2).tDesc = ((BaseEntityInfo)eventPanelInfo2).tDesc + CryptoHelper.LookupString(3388) + ((BaseEntityInfo)ServerDatabase.Instance.GetUserGroupCarParkingById(eventPanelInfo.iEventSubType)).tDesc;
						}
						else
						{
							EventPanelInfo eventPanelInfo3 = eventPanelInfo;
							((BaseEntityInfo)eventPanelInfo3).tDesc = ((BaseEntityInfo)eventPanelInfo3).tDesc + ((BaseEntityInfo)iPanel.BaseInfo).tDesc + CryptoHelper.LookupString(3388) + ((eventPanelInfo != null) ? ((BaseEntityInfo)eventPanelInfo).tDesc : null);
						}
						break;
					case 145:
					case 146:
					case 147:
						employeeInfo = this.ResolveEmployeeFromPanel(ref eventPanelInfo, data, iPanel.BaseInfo);
						// For these types the camera is used only when the reader has
						// bCameraLogged set.
						if (eventPanelInfo.ReaderInfo != null && eventPanelInfo.ReaderInfo.iCamera != 0 && eventPanelInfo.ReaderInfo.bCameraLogged)
						{
							switch (eventPanelInfo.ReaderInfo.iCameraOption)
							{
							case 1:
								flag = true;
								break;
							case 2:
								flag2 = true;
								break;
							}
						}
						break;
					case 49:
					case 50:
					{
						// InOutMatcher holds the slot number read by its match predicates. The
						// status is set on a clone, so the panel's Outputs entry itself is not
						// changed.
						PanelEventHandler.InOutMatcher matcher = new PanelEventHandler.InOutMatcher();
						matcher.outnum = EventPanelInfo.OutputSlotByEventSource((int)data[7]);
						if (iPanel.Outputs.Any(new Func<InOutInfo, bool>(matcher.IsOutputMatch)))
						{
							InOutInfo inOutInfo = (InOutInfo)iPanel.Outputs.First(new Func<InOutInfo, bool>(matcher.IsOutputMatchAlt)).Clone();
							((BaseEntityInfo)inOutInfo).wStatus = (byte)((eventPanelInfo.iEventType == 49) ? 1 : 0);
						}
						break;
					}
					case 51:
					case 52:
					{
						PanelEventHandler.InOutMatcher matcher = new PanelEventHandler.InOutMatcher();
						matcher.InputNumber = EventPanelInfo.InputSlotByEventSource((int)data[7]);
						if (iPanel.Inputs.Any(new Func<InOutInfo, bool>(matcher.IsInputMatch)))
						{
							// The matched input is cloned twice. Only the second clone gets the
							// new status (1 for type 51, 0 for 52) and goes to ApplyLinksToInput.
							InOutInfo inOutInfo2 = (InOutInfo)iPanel.Inputs.First(new Func<InOutInfo, bool>(matcher.IsInputMatchAlt)).Clone();
							InOutInfo inOutInfo3 = (InOutInfo)inOutInfo2.Clone();
							((BaseEntityInfo)inOutInfo3).wStatus = (byte)((eventPanelInfo.iEventType == 51) ? 1 : 0);
							this.ApplyLinksToInput(iPanel, inOutInfo3);
						}
						break;
					}
					case 99:
						// Alarm links are loaded for every alarm event before the subtype is
						// checked.
						eventPanelInfo.LinksInfo = ServerDatabase.Instance.GetLinkPanelByAlarmEvent(eventPanelInfo);
						switch (eventPanelInfo.iEventSubType)
						{
						case 145:
						case 146:
						case 147:
							// For subtypes 145 to 147, a positive source is a car-parking group ID
							// whose description is appended to the panel's.
							if (eventPanelInfo.iEventSource > 0)
							{
								((BaseEntityInfo)eventPanelInfo).tDesc = ((BaseEntityInfo)iPanel.BaseInfo).tDesc + CryptoHelper.LookupString(54630) + ((BaseEntityInfo)ServerDatabase.Instance.GetUserGroupCarParkingById(eventPanelInfo.iEventSource)).tDesc;
							}
							break;
						}
						flag4 = true;
						break;
					case 160:
						this.HandleSdCardEvent(eventPanelInfo, iPanel, data);
						flag4 = true;
						break;
					// Types 193 to 195 need no extra work here; pending records of these types
					// keep their earlier data.
					case 193:
					case 194:
					case 195:
						break;
					case 198:
						this.OnPanelOnline(iPanel);
						break;
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
						flag4 = true;
						break;
					}
					eEventCategory eventCategory = (eEventCategory)eventPanelInfo.iEventType;
					// The checked conversion throws for a type above 255, which leads to a null
					// result. An undefined type within range is only reported, and the event is
					// still stored.
					if (!Enum.IsDefined(typeof(eEventCategory), checked((byte)eventPanelInfo.iEventType)))
					{
						NetworkBase.ReceivingUnsuitablePanelInformationMessages(iPanel.BaseInfo, NetworkBase.eWrongUploadDataType.EventType, eventPanelInfo.iEventType.ToString(CryptoHelper.LookupString(7630)), eventPanelInfo.dtEventReal.ToShortDateString() + CryptoHelper.LookupString(3388) + eventPanelInfo.dtEventReal.ToShortTimeString(), 0);
					}
					RILCommonDebug.DBG(CryptoHelper.LookupString(3388) + EventPanelInfo.SetEventDescription((int)eventPanelInfo.iEventType, (int)eventPanelInfo.iEventSubType, (int)eventPanelInfo.iEventSource) + CryptoHelper.LookupString(75482) + ((BaseEntityInfo)eventPanelInfo).tDesc, false, "EventsManager.cs", "OnPanelEvent", 401);
					RILCommonDebug.DBG(CryptoHelper.LookupString(75494), false, "EventsManager.cs", "OnPanelEvent", 402);
					// InsertEvent's returned record replaces the local one, so every later step
					// and the return value use it.
					eventPanelInfo = ServerDatabase.Instance.InsertEvent(eventPanelInfo);
					if (iPanel is Panel)
					{
						// Only Panel instances record the last event number here; Ac825
						// controllers do not.
						ServerDatabase.Instance.UpdateEventNum(((BaseEntityInfo)iPanel.BaseInfo).ID, eventPanelInfo.iEventNum, 0);
					}
					// An event year before 2010 queues a time and date update, but only for an
					// enabled panel with status 1. The time sent is the panel's offset plus the
					// network's daylight offset, or zero when the network has none.
					if (eventPanelInfo.dtEventReal.Year < 2010)
					{
						NetworksDaylightInfo networksDaylightById = ServerDatabase.Instance.GetNetworksDaylightById(eventPanelInfo.IdNetwork);
						TimeSpan timeSpan = (networksDaylightById == null) ? default(TimeSpan) : networksDaylightById.GetTimespan();
						if (iPanel is Panel)
						{
							Panel panel = (Panel)iPanel;
							if (((BaseEntityInfo)panel.Info).bEnabled && ((BaseEntityInfo)panel.Info).wStatus == 1)
							{
								panel.Push(new PanelQueueItem(0, eventPanelInfo.IdNetwork, ((BasePanelInfo)panel.Info).IdHardware, new TimeSpan(((BasePanelInfo)panel.Info).lTimespanTicks).Add(timeSpan), true));
							}
						}
						else if (iPanel is Ac825PanelController)
						{
							Ac825PanelController ac825Panel = (Ac825PanelController)iPanel;
							if (((BaseEntityInfo)ac825Panel.Info).bEnabled && ((BaseEntityInfo)ac825Panel.Info).wStatus == 1)
							{
								ac825Panel.Push(new UpdateTimeDateMessage(0, eventPanelInfo.IdNetwork, Ac825PanelInfo.IdHardware825, new TimeSpan(ac825Panel.Info.lTimespanTicks).Add(timeSpan), true));
							}
						}
					}
					eEventCategory eEventCategory2 = (eEventCategory)eventPanelInfo.iEventType;
					// Time-keeping records are written only for the two three-value runs of
					// categories starting at AccessGranted and at AccessDeniedExitReader, and only
					// when the time keeper is ready to sync.
					if ((eEventCategory2 - eEventCategory.AccessGranted <= 2 || eEventCategory2 - eEventCategory.AccessDeniedExitReader <= 2) && this.timeKeeper.IsReadyToSync)
					{
						if (employeeInfo != null && ((BaseEntityInfo)employeeInfo).ID > 0)
						{
							// The card is loaded again when no card with a non-zero ID was kept
							// from the branches above.
							if (cardInfo == null || ((BaseEntityInfo)cardInfo).ID == 0)
							{
								cardInfo = this.LoadCardForEvent(ref eventPanelInfo);
							}
							ServerDatabase.Instance.TKInsertEvent(eventPanelInfo, employeeInfo, cardInfo);
						}
					}
					if (flag || flag2)
					{
						this.AttachCameraSnapshot(eventPanelInfo, flag, flag2);
					}
					// Types 145 to 147 and 17 to 47 fire an access event. Type 99 goes to alarm
					// processing, and all other types fire a pooling event. Types 33 to 35 fall
					// within 17 to 47.
					if ((int)eventPanelInfo.iEventType >= 145 && (int)eventPanelInfo.iEventType <= 147)
					{
						this.GetEventHub().FireAccessEvent(AC215Commands.LogAccess, eventPanelInfo);
					}
					else if ((int)eventPanelInfo.iEventType >= 17 && (int)eventPanelInfo.iEventType <= 47)
					{
						this.GetEventHub().FireAccessEvent(AC215Commands.LogAccess, eventPanelInfo);
						// These subtypes of access events also request the status-change
						// notification below.
						switch (eventPanelInfo.iEventSubType)
						{
						case 2:
						case 3:
						case 4:
						case 6:
						case 49:
						case 50:
						case 51:
						case 58:
							flag4 = true;
							break;
						}
					}
					else if ((int)eventPanelInfo.iEventType == 99)
					{
						this.ProcessPanelAlarm(iPanel, eventPanelInfo);
					}
					else
					{
						this.GetEventHub().FirePoolingEvent(AC215Commands.LogAccess, eventPanelInfo);
					}
					// The notification is sent only when the database connection has been created.
					if (flag4 && ServerDatabase.Instance.GetConnectionCreated())
					{
						ServerDatabase.Instance.NotifyStatusChanged();
					}
					result = eventPanelInfo;
			}
			catch (Exception ex)
			{
				// A failure at any step, including parsing, lookups and dispatch, is logged and
				// reported as wrong event data with the exception message, and the result is null.
				RILCommonDebug.ErrorLog(ex, true, "EventsManager.cs", "OnPanelEvent", 492);
				NetworkBase.ReceivingUnsuitablePanelInformationMessages(iPanel.BaseInfo, NetworkBase.eWrongUploadDataType.EventWrongData, "", ex.Message, 0);
				result = null;
			}
			return result;
		}
    }
}
