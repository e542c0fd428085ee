/*
 * Decodes a panel's raw status bytes into sounder, input, door, output and reader states, and
 * reacts to input changes through configured links. Each Update method reads fixed byte offsets
 * and bit fields from the status buffer and writes the new values onto the controller's in-memory
 * entities. Only when a value differs from the stored one does it persist the entity, log it and
 * raise a hub event. A changed input whose new status is 2 then goes through ApplyLinksToInput,
 * which maps its links to output-group commands. The remaining members handle PIN lookup and a
 * system-wide status tally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACDeviceSDK;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;

namespace PanelEvents
{
	internal sealed partial class PanelEventHandler
	{
		/// <summary>
		/// Command code passed with every input, door, output and reader status event raised in
		/// this file.
		/// </summary>
		private const AC215Commands StatusEventCommand = (AC215Commands)193;

		private void UpdateSounderStatus(Panel panel, IList<byte> status)
		{
			if (Resources.CryptoHelper.IsEnabled(728))
			{
				try
				{
					// The low three bits of byte 17 are the sounder value (0–7), and bit 7 is kept
					// unshifted, so the manual flag is 0 or 128; for example, 0x85 gives sounder 5
					// and manual 128.
					byte sounder = (byte)(status[17] & 7);
					byte sounderManual = (byte)(status[17] & 128);
					// Compares against panel.Info but writes panel.BaseInfo, then persists
					// panel.Info, so the database is touched only when one of the two values
					// differs.
					if (panel.Info.wSounder!=sounder||!(panel.Info.wSounderManual==sounderManual) )
					{
                        panel.BaseInfo.wSounder = sounder;
						panel.BaseInfo.wSounderManual = sounderManual;
						ServerDatabase.Instance.UpdatePanelStatus(panel.Info);
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex,true, Resources.CryptoHelper.LookupString(77588), Resources.CryptoHelper.LookupString(75318), 1499);
				}
			}
		}
		private void UpdateInputStatuses(Ac825Panels.Ac825PanelController controller, byte[] status)
		{
			if (Resources.CryptoHelper.IsEnabled(732))
			{
				try
				{
					for (int index = 0; index < controller.Inputs.Length; index++)
					{
						InOutInfo input = controller.Inputs[index];
						byte oldStatus = input.wStatus;
						// Each input has two status bits, with four inputs per byte starting at
						// byte 9; input 5 reads byte 10 shifted by 2. A value of 3 matches no case
						// and leaves wStatus unchanged.
						switch (status[9 + (index >> 2)] >> (index << 1 & 7) & 3)
						{
							case 0:
								input.wStatus = (byte)0;
								break;
							case 1:
								 input.wStatus = (byte)1;
								 break;
							case 2:
									input.wStatus = (byte)2;
									break;
						}
						byte oldArmed = input.wInputArmed;
						// Armed flags are one bit per input from byte 17, so input 10 reads bit 2
						// of byte 18; manual flags below use the same layout from byte 21.
						input.wInputArmed = (byte)(status[17 + (index >> 3)] >> (index & 7) & 1);
						byte oldManual = input.wStatusManual;
						input.wStatusManual = (byte)(status[21 + (index >> 3)] >> (index & 7) & 1);
						// Persists and notifies when any of status, armed or manual has changed.
						if (!(input.wStatus==oldStatus&&input.wInputArmed ==oldArmed )||!(input.wStatusManual == oldManual))
						{
							ServerDatabase.Instance.UpdateInputStatus(input);
							RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(77276)+ controller.BaseInfo.IdNetwork + Resources.CryptoHelper.LookupString(4044)+ controller.BaseInfo.IdHardware + Resources.CryptoHelper.LookupString(3388)+ input.tDesc + Resources.CryptoHelper.LookupString(3388)+ (eInOutStatus)input.wStatus,false, Resources.CryptoHelper.LookupString(77318), Resources.CryptoHelper.LookupString(75318), 1536);
							// DoorId is refreshed before the event fires so that listeners see the
							// door linked to this input.
							input.DoorId = ServerDatabase.Instance.GetDoorID(input.ID);
							GetEventHub().FireInputStatusEvent(StatusEventCommand, input);
							if (input.wStatus==2)
							{
								// Links are evaluated only after a change to status 2, so an input
								// that stays at 2 does not re-trigger them.
								ApplyLinksToInput(controller, input);
							}
						}
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex,true, Resources.CryptoHelper.LookupString(77318), Resources.CryptoHelper.LookupString(75318), 1548);
				}
			}
		}
		private void UpdateDoorAndOutputStatuses(Ac825Panels.Ac825PanelController controller, IList<byte> status)
		{
			if (Resources.CryptoHelper.IsEnabled(736))
			{
				return;
			}
			try
			{
				// Doors and outputs share one bit sequence: state bits start at byte 0 and manual
				// bits at byte 4, one bit per position. Positions are assigned in order, and the
				// door cursor only advances on a match, so Doors must be sorted by IdOutput.
				for (int index = 0, doorIndex = 0, outputIndex = 0; index < controller.Doors.Length + controller.Outputs.Length; index++)
				{
					byte oldStatus,oldManual ;
					byte newStatus = (byte)(status[index>> 3] >> (index & 7) & 1);
					byte newManual = (byte)(status[(index >> 3) + 4] >> (index & 7) & 1);
					// A door claims the position whose 1-based number equals its IdOutput;
					// otherwise the next output takes it. With doors on IdOutput 1 and 3,
					// positions 0 and 2 go to doors and positions 1 and 3 go to outputs.
					if (doorIndex<controller.Doors.Length&&controller.Doors[doorIndex].IdOutput == index+1)
					{
						DoorInfo door = controller.Doors[doorIndex];
						oldStatus = door.wStatus;
						door.wStatus = newStatus;
						oldManual = door.wStatusManual;
						door.wStatusManual = newManual;
						if (!((oldManual==door.wStatusManual&&oldStatus== door.wStatus)))
						{
							ServerDatabase.Instance.UpdateDoorStatus(door);
							RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(77364)+ controller.BaseInfo.IdNetwork + Resources.CryptoHelper.LookupString(4044)+ controller.BaseInfo.IdHardware + Resources.CryptoHelper.LookupString(3388)+ door.tDesc + Resources.CryptoHelper.LookupString(3388)+ door.wStatus, false, Resources.CryptoHelper.LookupString(77404), Resources.CryptoHelper.LookupString(75318), 1571);
							GetEventHub().FireDoorStatusEvent(StatusEventCommand, door);
						}
						doorIndex++;
					}
					else if (outputIndex<controller.Outputs.Length)
					{
						InOutInfo output = controller.Outputs[outputIndex];
						oldStatus = output.wStatus;
						output.wStatus = newStatus;
						oldManual = output.wStatusManual;
						output.wStatusManual = newManual;
						if (!(oldManual ==output.wStatusManual &&oldStatus== output.wStatus))
						{
							ServerDatabase.Instance.UpdateOutputStatus(output);
							RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(77452)+ controller.BaseInfo.IdNetwork + Resources.CryptoHelper.LookupString(4044)+ controller.BaseInfo.IdHardware + Resources.CryptoHelper.LookupString(3388)+ output.tDesc + Resources.CryptoHelper.LookupString(3388)+ (eInOutStatus)output.wStatus, false, Resources.CryptoHelper.LookupString(77404), Resources.CryptoHelper.LookupString(75318), 1586);
							GetEventHub().FireOutputStatusEvent(StatusEventCommand, output);
						}
						outputIndex++;
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex,true, Resources.CryptoHelper.LookupString(77404), Resources.CryptoHelper.LookupString(75318), 1595);
			}
		}
		private void UpdateReaderStatuses(Ac825Panels.Ac825PanelController controller, byte[] status)
		{
			if (Resources.CryptoHelper.IsEnabled(740))
			{
				return;
			}
			try
			{
				for (int index = 0; index < controller.Readers.Length; index++)
				{
					ReaderInfo reader = controller.Readers[index];
					byte oldStatus = reader.wStatus ;
					// Readers use three status bits each, two readers per byte from byte 25 at
					// shift 0 or 4; reader 3 reads the upper half of byte 26.
					reader.wStatus = (byte)(status[25 + (index >> 1)] >> ((index & 1) << 2) & 7);
					byte oldManual = reader.wStatusManual;
					// Manual flags are one bit per reader starting at byte 29.
					reader.wStatusManual = (byte)(status[29 + (index >> 3)] >> (index & 7) & 1);
					if (!(reader.wStatus ==oldStatus&& reader.wStatusManual ==oldManual))
					{
						ServerDatabase.Instance.UpdateReaderStatus(reader);
					RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(77496)+ controller.BaseInfo.IdNetwork + Resources.CryptoHelper.LookupString(4044)+ controller.BaseInfo.IdHardware + Resources.CryptoHelper.LookupString(3388)+ reader.tDesc + Resources.CryptoHelper.LookupString(3388)+ (eOperationMode)reader.wStatus + Resources.CryptoHelper.LookupString(3388)+ reader.wStatusManual, false, Resources.CryptoHelper.LookupString(77540), Resources.CryptoHelper.LookupString(75318), 1615);
						GetEventHub().FireReaderStatusEvent(StatusEventCommand, reader);
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex,true, Resources.CryptoHelper.LookupString(77540), Resources.CryptoHelper.LookupString(75318), 1622);
			}
		}
		private void ProcessFireInputLink(IPanel panel, LinksPanelInfo link, eOperationLink operation)
		{
			if (Resources.CryptoHelper.IsEnabled(744))
			{
				return;
			}
			try
			{
				// Nothing happens unless the link is still registered on the panel.
				if (panel.GlobalLinks.ContainsKey(link.ID))
				{
					IEnumerable<InOutPanelInfo> outputs = ServerDatabase.Instance.GetOutputPanelByGroup(link.wDestination);
					if (operation ==eOperationLink.eopl_Export_Trouble_Close)
					{
						// A close operation sends command 3 to the destination group and clears
						// the manual-closed flag in the database if it was set.
						networkEventHandler.SendManualOperations(outputs,link.dtTime, 3);
						if (link.bGlobalOutputManualClosed)
						{
							link.bGlobalOutputManualClosed = false;
							ServerDatabase.Instance.UpdateLinksPanel(link);
						}
					}
					else
					{
						if (operation == eOperationLink.eopl_Export_Trouble_Pulse)
						{
							// A pulse operation sends command 2; any other operation sends
							// nothing, but the message below is still stored.
							networkEventHandler.SendManualOperations(outputs,link.dtTime, 2);
						}
					}
					MessageInfo message = new MessageInfo(Strings.strFireInputAlarm, Strings.GetEngByName(Resources.CryptoHelper.LookupString(77622)), panel.BaseInfo.ID, true, Strings.strOpen_all_Outputs_of_selected_Output_group, Strings.GetEngByName(Resources.CryptoHelper.LookupString(77660)), Resources.CryptoHelper.LookupString(61470), ServerRoot.CompanySolution.tSoftwareName);
					ServerDatabase.Instance.InsertMessage(message);
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex,true, Resources.CryptoHelper.LookupString(77752), Resources.CryptoHelper.LookupString(75318), 1683);
			}
		}
		internal void ApplyLinksToInput(IPanel panel, InOutInfo input)
		{
			if (Resources.CryptoHelper.IsEnabled(748))
			{
				// Only links whose origin is this input are considered, and each one computes its
				// own command.
				foreach (LinksPanelInfo link in panel.GlobalLinks.Values.Where((s) => s.wOrigin == input.ID))
				{
					// Command 0 means no action, and it stays 0 for any state or operation not
					// handled below; 1 and 3 are sent for opposite outcomes of the fire links.
					int command = 0;
					// The default DateTime is passed as the operation time for every command sent
					// from here.
					DateTime time = default(DateTime);
					switch (link.eOperation)
					{
						case eOperationLink.eopl_Fire_Input_Fire_Close_Output_Open:
							switch ((eInOutStatus)input.wStatus)
							{
								case eInOutStatus.eiost_Normal:
									command = 1;
									break;
								case eInOutStatus.eiost_Active:
									command = 3;
									break;
							}
							break;
						case eOperationLink.eopl_Fire_Input_Fire_Open_Output_Close:
							switch ((eInOutStatus)input.wStatus)
							{
								case eInOutStatus.eiost_Normal:
									command = 3;
									break;
								case eInOutStatus.eiost_Active:
									command = 1;
									break;
							}
							break;
						case eOperationLink.eopl_Export_Trouble_Open:
							if (IsEventMatchingState(input, link))
							{
								command = 1;
							}
							break;
						case eOperationLink.eopl_Export_Trouble_Close:
							if (IsEventMatchingState(input, link))
							{
								command = 3;
							}
							break;
						case eOperationLink.toggle:
							if ((eInOutStatus)input.wStatus ==eInOutStatus.eiost_Normal && link.eEvent== eEventType.eevt_InOutStateNormal || (eInOutStatus)input.wStatus==eInOutStatus.eiost_Active && link.eEvent ==eEventType.eevt_InOutStateActive||(eInOutStatus)input.wStatus==eInOutStatus.eiost_short&& link.eEvent==eEventType.eevt_InOutStateObstruction)
							{
								// Each matching event alternates between 1 and 3. The flag flips
								// only on the in-memory link and is not saved by this method.
								command = link.ToggleClose ? 1 : 3;
								link.ToggleClose = !link.ToggleClose;
							}
							break;
					}
					if (command != 0)
					{
						IEnumerable<InOutPanelInfo> outputs = ServerDatabase.Instance.GetOutputPanelByGroup(link.wDestination);
						networkEventHandler.SendManualOperations(outputs,time, command);
					}
				}
			}
		}
		internal static EmployeeInfo FindEmployeeByPin(string pin)
		{
			EmployeeInfo employee = null;
			try
			{
				employee = ServerDatabase.Instance.GetEmployeeByPIN(pin);
				// When the plain PIN lookup returns an employee with ID 0, the duress PIN is
				// tried. A null result skips that step, because the null-conditional comparison is
				// false.
				if (employee?.ID==0)
				{
					employee = ServerDatabase.Instance.GetEmployeeByPINDuress(pin);
				}
			}
			catch (Exception ex)
			{
				// On an exception, whatever was assigned before the failure is returned, which may
				// be null.
				RILCommonDebug.ErrorLog(ex,true, Resources.CryptoHelper.LookupString(77784), Resources.CryptoHelper.LookupString(75318), 1766);
			}
			return employee;
		}
		private static bool IsEventMatchingState(BaseEntityInfo entity, LinksPanelInfo link)
		{
			switch (link.eEvent)
			{
				case eEventType.eevt_InOutStateActive:
					// Every handled event type also requires the entity to be an InOutInfo; all
					// other event types never match.
					return entity is InOutInfo &&(eInOutStatus)entity.wStatus ==eInOutStatus.eiost_Active;
				case eEventType.eevt_InOutStateNormal:
					return entity is InOutInfo &&(eInOutStatus)entity.wStatus==eInOutStatus.eiost_Normal;
				case eEventType.eevt_InOutStateObstruction:
					return entity is InOutInfo &&(eInOutStatus)entity.wStatus==eInOutStatus.eiost_short;
				default:
					return false;
			}
		}
		public void RefreshSystemStatus()
		{
            if (Resources.CryptoHelper.IsEnabled(752))
			{
				try
				{

					// Each counter array has one slot per value of its status enum, and entity
					// statuses are used directly as indexes. An out-of-range status throws, and
					// the catch below logs it.
					int[] networkCounts = new int[Enum.GetValues(Type.GetTypeFromHandle(Licensing2.TypeHandleResolver.ResolveTypeHandle(16777293))).Length];
					int[] panelCounts = new int[Enum.GetValues(Type.GetTypeFromHandle(Licensing2.TypeHandleResolver.ResolveTypeHandle(16777294))).Length];
					int[] hlxCounts = new int[Enum.GetValues(Type.GetTypeFromHandle(Licensing2.TypeHandleResolver.ResolveTypeHandle(16777837))).Length];
					IList<ModemSupport.IPanelNetwork> networks = NetworksManager.Instance.GetConnectionList();
					// Panels are counted only inside this block, so a null connection list leaves
					// both network and panel counts at zero.
					if (networks != null && networkCounts.Count() > 0)
					{
						foreach (ModemSupport.IPanelNetwork network in networks)
						{
							networkCounts[network.Info.wStatus]++;
							foreach (IPanel panel in network.Panels)
							{
								panelCounts[panel.BaseInfo.wStatus]++;
							}
						}
					}
					// HLX networks are counted even when the connection list is null.
					foreach (HlxNetwork hlxNetwork in hlxNetworks.Values)
					{
						hlxCounts[hlxNetwork.Info.wStatus]++;
					}
					GetEventHub().FireSystemStatus(ServerDatabase.Instance.GetDownloadsNumber(Resources.CryptoHelper.LookupString(183)),networkCounts, panelCounts, hlxCounts);
					RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(77836)+ networkCounts.Sum() + Resources.CryptoHelper.LookupString(77884)+ panelCounts.Sum() + Resources.CryptoHelper.LookupString(77900)+ hlxCounts.Sum(), false, Resources.CryptoHelper.LookupString(77916), Resources.CryptoHelper.LookupString(75318), 1813);
					// Recorded only after the event has fired, so a failed refresh leaves the
					// previous time in place.
					lastRefreshTime = DateTime.Now;
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex,true, Resources.CryptoHelper.LookupString(77916), Resources.CryptoHelper.LookupString(75318), 1818);
				}
			}
		}
	}
}
