/*
 * Decodes raw status packets from access-control panels into the panel's input, door, output,
 * reader and sounder objects, and enriches access events with employee, credential and terminal
 * details. There are two packet layouts: one for Panel and one, with fixed byte offsets per field,
 * for Ac825Panel. Every status method follows the same cycle. It captures the current value,
 * writes the decoded one, and when they differ it persists through DB.Instance, writes a debug
 * line and fires a ServerRemoting status-change event. Each method catches and logs its own
 * exceptions, so a short packet stops only the rest of that method.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// Fills in tFullName, and possibly IdTerminal, on an access event. For most categories the
        /// name becomes the employee's tDesc. When a card is known, its credential description is
        /// appended in parentheses.
        /// </summary>
        internal static void EventAccessCardCredentialType(EventPanelInfo evnt_pnl, CardInfo cardInfo, EmployeeInfo employeeInfo)
        {
            try
            {
                switch ((eEventCategory)evnt_pnl.iEventType)
                {
                    // Events in these four categories carry no card holder to describe, so they
                    // leave the event unchanged.
                    case eEventCategory.EVENT_CATEGORY_KEYPAD_COMMAND:
                    case eEventCategory.EVENT_CATEGORY_REQUEST_TO_EXIT:
                    case eEventCategory.EVENT_CATEGORY_DENIED_NO_REPLY:
                    case eEventCategory.EVENT_CATEGORY_DENIED_NO_REPLY_DURESS:
                        {
                            return;
                        }

                    default:
                        {
                            if (employeeInfo is null)
                            {
                                return;
                            }

                            if (employeeInfo.ID == 0)
                            {
                                return;
                            }

                            // The name is set before the card checks, so an event with a valid
                            // employee but no card still gets the plain name.
                            evnt_pnl.tFullName = employeeInfo.tDesc;
                            if (cardInfo is null)
                            {
                                return;
                            }

                            if (cardInfo.ID == 0)
                            {
                                return;
                            }

                            // The terminal lookup runs before the description is appended. It sees
                            // the event with only the employee name set.
                            BioTerminalEvent(cardInfo.CredentialType, ref evnt_pnl);
                            string description = GetAccessDescriptionByCredentialType(cardInfo);
                            // For example, an employee "Smith" with a card whose description is
                            // "Card" becomes "Smith (Card)".
                            evnt_pnl.tFullName = evnt_pnl.tFullName + " (" + description + ")";
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the event keeps whatever fields were
                // already assigned.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Links a credential-type event to a bio terminal by matching the event's reader against
        /// each terminal's reader.
        /// </summary>
        private static void BioTerminalEvent(int credentialType, ref EventPanelInfo evnt_pnl)
        {
            try
            {
                // Only credential types 7 and 8 go on to the terminal lookup.
                if (credentialType != 7 && !credentialType.Equals(8))
                {
                    return;
                }

                int readerID = evnt_pnl.IdReader;
                // The first terminal whose reader ID equals the event's reader is taken. When
                // nothing matches, IdTerminal stays as it was.
                TerminalInfo device = DB.Instance.BioServiceDB.GetTerminals().Where((TerminalInfo t) => t.ACReaderInfo.ReaderID == readerID).FirstOrDefault();
                if (device != null)
                {
                    evnt_pnl.IdTerminal = device.ID;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Decodes three sections of a Panel status packet. Bytes 5–7 give the circuit state per
        /// input, bytes 8–9 give the armed flags, and two bytes at offset Queue_Diffrential_Limit
        /// give the manual flags. Up to twelve inputs are covered.
        /// </summary>
        private void SavePanelInputsStatus(Panel pnl, byte[] status)
        {
            try
            {
                byte input_status = 0;
                short input_state = 0;
                byte[] temp = new byte[2];
                int i;
                var loopTo = 2;
                // Each of bytes 5, 6 and 7 packs four inputs at two bits each, lowest bits first.
                // Input 4i+j is read from byte 5+i. For example, 0x09 makes input 0 closed (01),
                // input 1 opened (10) and inputs 2–3 non-active (00).
                for (i = 0; i <= loopTo; i++)
                {
                    input_state = status[i + 5];
                    int j;
                    var loopTo1 = 3;
                    for (j = 0; j <= loopTo1; j++)
                    {
                        // This leaves only the inner loop. Later outer passes compute even larger
                        // indexes and break at once.
                        if ((i << 2) + j >= pnl.Inputs.Length)
                            break;
                        var input = pnl.Inputs[(i << 2) + j];
                        input_status = input.wStatus;
                        // A two-bit value of 3 has no case, so the input keeps its current wStatus
                        // and no change is reported.
                        switch (input_state & 3)
                        {
                            case 0:
                                {
                                    input.wStatus = (byte)eInOutStatus.STATUS_INPUT_NON_ACTIVE;
                                    break;
                                }

                            case 1:
                                {
                                    input.wStatus = (byte)eInOutStatus.STATUS_INPUT_CLOSED_CIRCUIT;
                                    break;
                                }

                            case 2:
                                {
                                    input.wStatus = (byte)eInOutStatus.STATUS_INPUT_OPENED_CIRCUIT;
                                    break;
                                }
                        }

                        if (input.wStatus != input_status)
                        {
                            DB.Instance.UpdateInputStatus(input);
                            RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + input.tDesc + " " + ((eInOutStatus)input.wStatus).ToString());
                            // DoorId is refreshed before the event is fired, so listeners receive
                            // the door linked to this input.
                            input.DoorId = DB.Instance.GetDoorID(input.ID);
                            ServerRemoting.FireInputStatusEvent(AC215Commands.hSTATUS_CHANGE, input);
                            // The extra handler runs only when wStatus has just changed and its
                            // new value equals 2.
                            if (input.wStatus == 2)
                            {
                                OnInputStatusChanged(pnl, input);
                            }
                        }

                        // Moves the next input's two bits into the low position.
                        input_state >>= 2;
                    }
                }

                // Bytes 8–9 hold one armed bit per input, input i in bit i of the 16-bit value.
                Array.Copy(status, 8, temp, 0, 2);
                // BitConverter follows host byte order, so the copy is reversed on big-endian
                // hosts to read the bytes as little-endian.
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(temp);
                input_state = BitConverter.ToInt16(temp, 0);
                var loopTo2 = 11;
                for (i = 0; i <= loopTo2; i++)
                {
                    if (i >= pnl.Inputs.Length)
                        break;
                    InOutInfo input = pnl.Inputs[i];
                    input_status = input.wInputArmed;
                    // For example, bytes 0x05, 0x00 give 5, which arms inputs 0 and 2 and disarms
                    // the rest.
                    input.wInputArmed = (byte)(input_state & 1);
                    if (input_status != input.wInputArmed)
                    {
                        DB.Instance.UpdateInputStatus(input);
                        RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + input.tDesc + " " + ((eInOutStatus)input.wStatus).ToString());
                        input.DoorId = DB.Instance.GetDoorID(input.ID);
                        ServerRemoting.FireInputStatusEvent(AC215Commands.hSTATUS_CHANGE, input);
                    }

                    input_state >>= 1;
                }

                // The manual flags use the same bit layout as the armed flags, starting at offset
                // Queue_Diffrential_Limit.
                Array.Copy(status, Queue_Diffrential_Limit, temp, 0, 2);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(temp);
                input_state = BitConverter.ToInt16(temp, 0);
                var loopTo3 = 11;
                for (i = 0; i <= loopTo3; i++)
                {
                    if (i >= pnl.Inputs.Length)
                        break;
                    InOutInfo input = pnl.Inputs[i];
                    input_status = input.wStatusManual;
                    input.wStatusManual = (byte)(input_state & 1);
                    if (input_status != input.wStatusManual)
                    {
                        DB.Instance.UpdateInputStatus(input);
                        RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + input.tDesc + " " + ((eInOutStatus)input.wStatus).ToString());
                        input.DoorId = DB.Instance.GetDoorID(input.ID);
                        ServerRemoting.FireInputStatusEvent(AC215Commands.hSTATUS_CHANGE, input);
                    }

                    input_state >>= 1;
                }

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Spreads the Panel output bits across the panel's doors and plain outputs. Byte 0 holds
        /// the on/off state and byte 2 holds the static-mode flag, one bit per output position,
        /// lowest bit first.
        /// </summary>
        private void SavePanelOutputsStatus(Panel pnl, IList<byte> status)
        {
            try
            {
                byte output_status = status[0];
                byte output_static_status_mode = status[2];
                int i, doorIndex, outputIndex;
                var loopTo = 7;
                for (i = doorIndex = outputIndex = 0; i <= loopTo; i++)
                {
                    // At most eight positions are read, and never more than the doors and outputs
                    // together.
                    if (i >= pnl.Doors.Length + pnl.Outputs.Length)
                        break;
                    byte old_status;
                    byte old_static_status_mode;
                    // Position i is output number i+1. It goes to the next door when that door's
                    // IdOutput is i+1, otherwise to the next plain output. Doors must be ordered
                    // by IdOutput for this to pair correctly. Example: doors on outputs 1 and 3
                    // give positions door, output, door, output.
                    if (doorIndex < pnl.Doors.Length && pnl.Doors[doorIndex].IdOutput == i + 1)
                    {
                        var door = pnl.Doors[doorIndex];
                        old_status = door.wStatus;
                        door.wStatus = (byte)(output_status & 1);
                        old_static_status_mode = door.wStatusManual;
                        door.wStatusManual = (byte)(output_static_status_mode & 1);
                        if (old_status != door.wStatus || old_static_status_mode != door.wStatusManual)
                        {
                            DB.Instance.UpdateDoorStatus(door);
                            RILCommonDebug.DBG("DoorStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + door.tDesc + " " + door.wStatus);
                            ServerRemoting.FireDoorStatusEvent(AC215Commands.hSTATUS_CHANGE, door);
                        }

                        doorIndex += 1;
                    }
                    else if (outputIndex < pnl.Outputs.Length)
                    {
                        var output = pnl.Outputs[outputIndex];
                        old_status = output.wStatus;
                        output.wStatus = (byte)(output_status & 1);
                        old_static_status_mode = output.wStatusManual;
                        output.wStatusManual = (byte)(output_static_status_mode & 1);
                        if (old_status != output.wStatus || old_static_status_mode != output.wStatusManual)
                        {
                            DB.Instance.UpdateOutputStatus(output);
                            RILCommonDebug.DBG("OutputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + output.tDesc + " " + ((eInOutStatus)output.wStatus).ToString());
                            ServerRemoting.FireOutputStatusEvent(AC215Commands.hSTATUS_CHANGE, output);
                        }

                        outputIndex += 1;
                    }

                    // Both bytes shift on every pass, so bit i always belongs to position i
                    // whichever branch ran.
                    output_status >>= 1;
                    output_static_status_mode >>= 1;
                }

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Decodes Panel reader modes from bytes 12–15, four bits per reader, and static-mode flags
        /// from byte 16.
        /// </summary>
        private void SavePanelReadersStatus(Panel pnl, byte[] status)
        {
            try
            {
                byte reader_static_status_mode = status[16];
                var temp = new byte[5];
                // Five bytes are copied, but ToInt32 reads only the first four of temp.
                Array.Copy(status, 12, temp, 0, temp.Length);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(temp);
                var reader_status = BitConverter.ToInt32(temp, 0);
                int i;
                var loopTo = Queue_Diffrential_Limit - 1;
                // After each reader the mode value shifts by four bits and the static-mode byte by
                // one.
                for (i = 0; i <= loopTo; i++, reader_status >>= 4, reader_static_status_mode >>= 1)
                {
                    if (i >= pnl.Readers.Length)
                        break;
                    var reader = pnl.Readers[i];
                    // Despite its name, this holds the mode just decoded: the low three bits of
                    // the reader's nibble. For example, byte 12 = 0x21 gives reader 0 mode 1 and
                    // reader 1 mode 2.
                    var old_status = (byte)(reader_status & 7);
                    // Static mode flags are one bit per reader in byte 16, reader i in bit i; the
                    // byte is shifted once per pass.
                    var old_static_status_mode = (byte)(reader_static_status_mode & 1);
                    // The change is computed before the reader's fields are overwritten. A change
                    // in either mode or static flag triggers one update and one event.
                    bool reader_status_changed = reader.wStatus != old_status || reader.wStatusManual != old_static_status_mode;
                    reader.wStatus = old_status;
                    reader.wStatusManual = old_static_status_mode;
                    if (reader_status_changed)
                    {
                        DB.Instance.UpdateReaderStatus(reader);
                        RILCommonDebug.DBG("ReaderStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + reader.tDesc + " " + ((eOperationMode)reader.wStatus).ToString() + " " + reader.wStatusManual.ToString());
                        ServerRemoting.FireReaderStatusEvent(AC215Commands.hSTATUS_CHANGE, reader);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Reads the sounder state from byte 17 and saves the panel when it differs from the stored
        /// values.
        /// </summary>
        private void SavePanelStatus(Panel pnl, IList<byte> status)
        {
            try
            {
                var sounder_status = (byte)(status[17] & 7);
                // The static flag is kept as the raw bit value, 0 or 128, not as 0 or 1. For
                // example, 0x83 gives status 3 and flag 128.
                var sounder_static_status_mode = (byte)(status[17] & 128);
                // The comparison reads pnl.Info, while the new values go into pnl.BaseInfo and
                // pnl.Info is what gets persisted.
                if (pnl.Info.wSounder != sounder_status || pnl.Info.wSounderManual != sounder_static_status_mode)
                {
                    pnl.BaseInfo.wSounder = sounder_status;
                    pnl.BaseInfo.wSounderManual = sounder_static_status_mode;
                    DB.Instance.UpdatePanelStatus(pnl.Info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Looks an employee up by normal PIN and falls back to the duress PIN when the first
        /// lookup returns an employee with ID 0.
        /// </summary>
        internal static EmployeeInfo GetEmployeeByPINOrDuress(string pin)
        {
            EmployeeInfo employee = null;
            try
            {
                employee = DB.Instance.GetEmployeeByPIN(pin);
                // If the first lookup returns null, employee?.ID is null, which does not match 0,
                // so no duress lookup happens and null is returned.
                if (employee?.ID is 0)
                {
                    employee = DB.Instance.GetEmployeeByPINDuress(pin);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            // After a logged exception, this returns whatever was assigned before the failure,
            // possibly null.
            return employee;
        }

        /// <summary>
        /// Decodes Ac825Panel inputs from fixed offsets. Bytes 9+ hold the circuit state at two
        /// bits each, bytes 17+ the armed flags, and bytes 21+ the manual flags at one bit each.
        /// </summary>
        private void SavePanelInputsStatus(Ac825Panel pnl, byte[] status)
        {
            try
            {
                int i;
                var loopTo = pnl.Inputs.Length - 1;
                for (i = 0; i <= loopTo; i++)
                {
                    var input = pnl.Inputs[i];

                    // Input status
                    var input_status = input.wStatus;
                    // Input i uses byte 9 + i/4, shifted right by 2*(i%4). For example, input 5
                    // reads bits 2–3 of byte 10.
                    switch (status[9 + (i >> 2)] >> (i << 1 & 7) & 3)
                    {
                        case 0:
                            {
                                input.wStatus = (byte)eInOutStatus.STATUS_INPUT_NON_ACTIVE;
                                break;
                            }

                        case 1:
                            {
                                input.wStatus = (byte)eInOutStatus.STATUS_INPUT_CLOSED_CIRCUIT;
                                break;
                            }

                        case 2:
                            {
                                input.wStatus = (byte)eInOutStatus.STATUS_INPUT_OPENED_CIRCUIT;
                                break;
                            }
                    }

                    // Input armed
                    var input_armed = input.wInputArmed;
                    // Input i's armed flag is bit i%8 of byte 17 + i/8. For example, input 9 uses
                    // bit 1 of byte 18.
                    input.wInputArmed = (byte)(status[17 + (i >> 3)] >> (i & 7) & 1);

                    // Input manual status
                    var input_static_status_mode = input.wStatusManual;
                    input.wStatusManual = (byte)(status[21 + (i >> 3)] >> (i & 7) & 1);
                    // Unlike the Panel overload, all three fields share one check. An armed or
                    // manual change alone also fires the extra handler whenever wStatus is 2.
                    if (input.wStatus != input_status || input.wInputArmed != input_armed || input.wStatusManual != input_static_status_mode)
                    {
                        DB.Instance.UpdateInputStatus(input);
                        RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + input.tDesc + " " + ((eInOutStatus)input.wStatus).ToString());
                        input.DoorId = DB.Instance.GetDoorID(input.ID);
                        ServerRemoting.FireInputStatusEvent(AC215Commands.hSTATUS_CHANGE, input);
                        if (input.wStatus == 2)
                        {
                            OnInputStatusChanged(pnl, input);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Ac825Panel variant of the door/output mapping. It covers every door and output, not a
        /// fixed eight positions.
        /// </summary>
        private void SavePanelOutputsStatus(Ac825Panel pnl, IList<byte> status)
        {
            try
            {
                int i, doorIndex, outputIndex;
                var loopTo = pnl.Doors.Length + pnl.Outputs.Length - 1;
                for (i = doorIndex = outputIndex = 0; i <= loopTo; i++)
                {
                    // Position i's state is bit i%8 of byte i/8 (bytes 0–3), and its static flag
                    // is the same bit four bytes later. For example, position 10 uses bit 2 of
                    // bytes 1 and 5.
                    byte output_status = (byte)(status[i >> 3] >> (i & 7) & 1);
                    byte output_static_status_mode = (byte)(status[(i >> 3) + 4] >> (i & 7) & 1);
                    byte old_status;
                    byte old_static_status_mode;
                    // Uses the same pairing as the Panel overload, so doors must be ordered by
                    // IdOutput.
                    if (doorIndex < pnl.Doors.Length && pnl.Doors[doorIndex].IdOutput == i + 1)
                    {
                        var door = pnl.Doors[doorIndex];
                        old_status = door.wStatus;
                        door.wStatus = output_status;
                        old_static_status_mode = door.wStatusManual;
                        door.wStatusManual = output_static_status_mode;
                        if (old_status != door.wStatus || old_static_status_mode != door.wStatusManual)
                        {
                            DB.Instance.UpdateDoorStatus(door);
                            RILCommonDebug.DBG("DoorStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + door.tDesc + " " + door.wStatus);
                            ServerRemoting.FireDoorStatusEvent(AC215Commands.hSTATUS_CHANGE, door);
                        }

                        doorIndex += 1;
                    }
                    else if (outputIndex < pnl.Outputs.Length)
                    {
                        var output = pnl.Outputs[outputIndex];
                        old_status = output.wStatus;
                        output.wStatus = output_status;
                        old_static_status_mode = output.wStatusManual;
                        output.wStatusManual = output_static_status_mode;
                        if (old_status != output.wStatus || old_static_status_mode != output.wStatusManual)
                        {
                            DB.Instance.UpdateOutputStatus(output);
                            RILCommonDebug.DBG("OutputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + output.tDesc + " " + ((eInOutStatus)output.wStatus).ToString());
                            ServerRemoting.FireOutputStatusEvent(AC215Commands.hSTATUS_CHANGE, output);
                        }

                        outputIndex += 1;
                    }
                }

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Decodes Ac825Panel reader modes from bytes 25+ at two readers per byte, and static flags
        /// from bytes 29+ at eight per byte.
        /// </summary>
        private void SavePanelReadersStatus(Ac825Panel pnl, byte[] status)
        {
            try
            {
                int i;
                var loopTo = pnl.Readers.Length - 1;
                for (i = 0; i <= loopTo; i++)
                {
                    var reader = pnl.Readers[i];
                    var old_status = reader.wStatus;
                    // Even readers take the low nibble and odd readers the high nibble, masked to
                    // three bits. For example, reader 3 reads bits 4–6 of byte 26.
                    reader.wStatus = (byte)(status[25 + (i >> 1)] >> ((i & 1) << 2) & 7);
                    var old_static_status_mode = reader.wStatusManual;
                    reader.wStatusManual = (byte)(status[29 + (i >> 3)] >> (i & 7) & 1);
                    if (reader.wStatus != old_status || reader.wStatusManual != old_static_status_mode)
                    {
                        DB.Instance.UpdateReaderStatus(reader);
                        RILCommonDebug.DBG("ReaderStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + reader.tDesc + " " + ((eOperationMode)reader.wStatus).ToString() + " " + reader.wStatusManual.ToString());
                        ServerRemoting.FireReaderStatusEvent(AC215Commands.hSTATUS_CHANGE, reader);
                    }
                }

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Opens the outputs of the link's destination group for a global alarm and records a
        /// server message.
        /// </summary>
        private void SendGlobalLink(IPanel pnl, LinksPanelInfo link, eOperationLink eOperLink)
        {
            try
            {
                // Links not registered in this panel's GlobalLinks are ignored entirely.
                if (pnl.GlobalLinks.ContainsKey(link.ID))
                {
                    var panels = DB.Instance.GetOutputPanelByGroup(link.wDestination);
                    // A fire alarm opens the outputs with mode 3 and a plain alarm with mode 2.
                    // Any other operation opens nothing but still records the message.
                    if (eOperLink == eOperationLink.LNK_OPER_LINK_GLOBAL_FIRE_ALARM)
                    {
                        _networkManagment.OpenOutputs(panels, link.dtTime, 3);
                        if (link.bGlobalOutputManualClosed)
                        {
                            // The manual-closed flag is reset and saved only when it was set,
                            // which avoids a needless database write.
                            link.bGlobalOutputManualClosed = false;
                            DB.Instance.UpdateLinksPanel(link);
                        }
                    }
                    else if (eOperLink == eOperationLink.LNK_OPER_LINK_GLOBAL_ALARM)
                    {
                        _networkManagment.OpenOutputs(panels, link.dtTime, 2);
                    }

                    // The same fire-input-alarm message, in local and English text, is inserted
                    // whichever branch ran above.
                    var message = new MessageInfo(Strings.strFireInputAlarm, Strings.GetEngByName("strFireInputAlarm"), pnl.BaseInfo.ID, true, Strings.strOpen_all_Outputs_of_selected_Output_group, Strings.GetEngByName("strOpen_all_Outputs_of_selected_Output_group"), "Server", ServerRoot.CompanySolution.tSoftwareName);
                    DB.Instance.InsertMessage(message);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
