/*
 * Processes one reply from an AC215 panel. It checks the reply header in rec against the last
 * command sent (msgLastCommand) and records success or failure through SetReceiveFault. It then
 * branches on the response code byte to update the matching Panel's Info, write to ServerDatabase
 * and raise answer events. All parsing runs inside objMessageLock, so it is serialised with any
 * other code that takes the same lock. A handled reply ends by clearing rec and calling
 * ContinuePooling(true), and an exception ends with ContinuePooling(false). Header rejections
 * return early and skip both calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol.Messages;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BusinessLogic.Enums;
using Brarenix.Musketeer.Shared.Licensing;
using Brarenix.Musketeer.Shared.Metrics;
using AccessControlNetworks;
using PendingCommands;
using ProtocolMessages;
using FirmwareUpdate;

namespace PanelProtocol
{
sealed internal partial class Ac215PanelMessageReceiver : PanelNetworkBase<BaseAcProtocolMessage, NetworkInfo, Panel, PanelInfo, ByteBuffer>
{
    /// <summary>
    /// b is the raw chunk just received and rec is the receive buffer. Every header field is read
    /// at a fixed offset from iHeaderStart: +6 command, +7 panel hardware id, +9 payload length,
    /// +10 response code, with data starting at +11.
    /// </summary>
    override protected void Received(byte[] b, ByteBuffer rec)
    {
        // Any exception thrown while parsing, including a failed cast of msgLastCommand or an
        // index outside the buffer, goes to the catch at the end.
        try
        {
            // The raw byte dump is logged only when bLogAllMessages is set; the decoded command
            // line below is always logged.
            if (bLogAllMessages) { RILCommonDebug.DBG(ByteBuffer.ByteArrToString(b)); }
            RILCommonDebug.DBG(String.Format("Panel {0}: Note <-- {1}", Info.ID, RILCommonDebug.ConvertCommand(b)));

            lock (objMessageLock)
            {
                // A result of -1 means no header matching bytMsgNum was located. Any other value
                // is the base index for every header and data offset below.
                int iHeaderStart = rec.CheckAnswer(b, true, bytMsgNum);
                if (iHeaderStart == -1)
                {
                    // An all-zero chunk is ignored without raising a fault, while any other
                    // unmatched chunk sets one. Both cases return with rec left as it is.
                    if (!ByteBuffer.IsArrayUniform(b, 0))
                    {
                        SetReceiveFault(true, rec);
                    }
                    return;
                }

                // With no pending command there is nothing to match the reply against, so it is
                // dropped without setting a fault.
                if (msgLastCommand == null)
                {
                    if (bLogHeaderErrors) { RILCommonDebug.DBG("*** AC215: Unexpected message", true); }
                    return;
                }

                // Check that eyes match
                if (rec[iHeaderStart + 7] != msgLastCommand.GetPanelHardwareId())
                {
                    // Byte +7 must equal the hardware id of the panel the last command was
                    // addressed to.
                    if (bLogHeaderErrors) { RILCommonDebug.DBG("*** AC215: Eyes: " + rec[iHeaderStart + 7] + " != " + msgLastCommand.GetPanelHardwareId(), true); }
                    SetReceiveFault(true, rec);
                    return;
                }

                // Check that command match
                if (rec[iHeaderStart + 6] != (int)msgLastCommand.GetCommand())
                {
                    // Byte +6 must echo the command code of the last command.
                    if (bLogHeaderErrors) { RILCommonDebug.DBG("*** AC215: Command: " + rec[iHeaderStart + 6] + " != " + (int)msgLastCommand.GetCommand(), true); }
                    SetReceiveFault(true, rec);
                    return;
                }

                // Total length is the payload length byte plus the 11 header bytes. For example, a
                // payload length of 9 gives 20, one of the two short lengths tested in the
                // UPLOAD_MAIN_STATUS branch.
                int iMsgLength = rec[iHeaderStart + 9] + 11;
                int iDataStart = iHeaderStart + 11;
                if (bLogAllMessages) { RILCommonDebug.DBG("Accepting: " + rec.ToString(iHeaderStart, iMsgLength)); }
                
                // panel is null when the hardware id is not in GetPanels(), and each branch below
                // checks for that before touching panel.Info.
                Panel panel = (GetPanels().ContainsKey(msgLastCommand.GetPanelHardwareId())) ? GetPanels()[msgLastCommand.GetPanelHardwareId()] : null;

                // The response code must be the command's ExpectedResponse or its
                // AlternativeExpectedResponse; anything else ends processing here.
                AC215Commands eErr = (AC215Commands)rec[iHeaderStart + 10];
                if (eErr != msgLastCommand.ExpectedResponse && eErr != msgLastCommand.AlternativeExpectedResponse)
                {
                    // Unexpected return error
                    if (bLogHeaderErrors) { RILCommonDebug.DBG("*** AC215: Error: " + eErr + " msg = " + msgLastCommand.Command, true); }
                    // ERR_NACK is handled as a protocol fallback: a firmware request for the AC100
                    // type is queued for a known panel, and the fault flag is cleared rather than
                    // set. Every other unexpected code sets the fault.
                    if (eErr == AC215Commands.ERR_NACK)
                    {
                        RILCommonDebug.DBG("*** AC215: Decrease protocol to AC100");                        
                        if (panel != null)
                        {
                            AddFirmwareRequest(panel.Info.IdHardware, panel.Info.bDoublePanel, eACType.AccessControlNexusAC100);
                        }
                        SetReceiveFault(false, rec);
                    }
                    else
                    {
                        SetReceiveFault(true, rec);
                    }
                    return;
                }

                // From here on the reply is accepted, so the fault flag is cleared before any
                // branch runs.
                SetReceiveFault(false, rec);

                RILCommonDebug.DBG(String.Format("Status of panel {0} set to {1} for answer {2}", Info.ID, eErr, ByteBuffer.ByteArrToString(b)));
             
                switch (eErr)
                {
                    // For ACK, the status change depends on which command was acknowledged.
                    case AC215Commands.ACK:
                        if (panel != null)
                        {
                            switch (msgLastCommand.Command)
                            {
                                case AC215Commands.UPLOAD_PANEL_STATE:
                                    // The panel clock is computed as local time plus the stored
                                    // lTimespanTicks offset and then saved to the database.
                                    panel.Info.dtPanelClock = DateTime.Now + new TimeSpan(panel.Info.lTimespanTicks);
                                    ServerDatabase.Instance.UpdatePanelClock(panel.Info.ID, panel.Info.dtPanelClock);
                                    // Status goes back to idle only while no full upload is in
                                    // progress (iFullUploadNum 0). The same rule is repeated in
                                    // the other branches.
                                    if (panel.Info.iFullUploadNum == 0) { panel.Info.wStatus = (byte)eStatusPanel.STATUS_IDLE; }
                                    break;
                                case AC215Commands.SET_PANEL_STATE:
                                    // An acknowledged SET_PANEL_STATE leaves the panel disabled,
                                    // with its version flagged as not OK and its status set to bad
                                    // firmware.
                                    panel.Info.bVersionOK = false;
                                    panel.Info.bEnabled = false;
                                    panel.Info.wStatus = (byte)eStatusPanel.STATUS_BAD_FW;
                                    break;
                                case AC215Commands.SET_FW:
                                    panel.Info.wStatus = (byte)eStatusPanel.STATUS_UPDATING;
                                    break;
                                default:
                                    if (panel.Info.iFullUploadNum == 0)
                                    {
                                        panel.Info.wStatus = (byte)eStatusPanel.STATUS_IDLE;
                                    }
                                    break;
                            }
                            // The pending request is completed only when ACK is the command's
                            // primary expected response, not its alternative. A nonzero MessageId
                            // also deletes the stored download record.
                            if (msgLastCommand.ExpectedResponse == AC215Commands.ACK)
                            {
                                //Remove Ack Request
                                panel.OnAllCommandEvent(msgLastCommand);
                                if (msgLastCommand.MessageId != 0)
                                {
                                    ServerDatabase.Instance.DeleteDownload(msgLastCommand.MessageId);
                                }
                            }
                        }
                        // The ACK answer is raised even when panel is null.
                        RaiseAnswerAck80(panel, msgLastCommand);
                        break;
                    // The payload holds 8 records of 4 bytes each: a big-endian 16-bit slot number
                    // followed by a 16-bit counter field. Record i starts at iDataStart + i*4, so
                    // record 3 starts at iDataStart+12.
                    case AC215Commands.GET_BITMAP:
                        List<UserStatusInfo> collStatuses = new List<UserStatusInfo>();
                        byte[] iSlotNum = new byte[2];
                        for (int i = 0; i < 8; i++)
                        {
                            UserStatusInfo obj = new UserStatusInfo();
                            int pos = iDataStart + (i << 2);
                            rec.CopyTo(pos, iSlotNum);
                            // The bytes are reversed on little-endian hosts so that ToInt16 reads
                            // them in big-endian order. The same two-byte array is reused for the
                            // counter field.
                            if (BitConverter.IsLittleEndian) { Array.Reverse(iSlotNum); }
                            // PanelId 0 is used when the panel is unknown.
                            obj.PanelId = panel != null ? panel.Info.ID : 0;
                            obj.IdEmp = ServerDatabase.Instance.GetUserIdBySlot(BitConverter.ToInt16(iSlotNum, 0), obj.PanelId);

                            // Counter bytes of FF FF, or a slot that maps to no user (IdEmp not
                            // above 0), leave the counter unset. Otherwise the top bit of the
                            // first byte becomes bCounter and is masked off, leaving 15 bits:
                            // bytes 0x80 0x05 give bCounter true and iCounter 5.
                            if ((rec[pos + 2] != 0xFF || rec[pos + 3] != 0xFF) && obj.IdEmp > 0)
                            {
                                obj.bCounter = (rec[pos + 2] & 0x80) > 0;
                                rec.CopyTo(pos + 2, iSlotNum);
                                iSlotNum[0] &= 0x7F;
                                if (BitConverter.IsLittleEndian) { Array.Reverse(iSlotNum); }
                                obj.iCounter = BitConverter.ToInt16(iSlotNum, 0);
                            }

                            // Only records with a user id are collected, but
                            // ReportInvalidUserCounter runs for every record when the panel is
                            // known.
                            if (obj.IdEmp != 0)
                            {
                                collStatuses.Add(obj);
                            }
                            if (panel != null)
                            {
                                NetworkBase.ReportInvalidUserCounter(obj, panel.Info, obj.IdEmp);
                            }
                        }
                        // The cast requires msgLastCommand to implement IPendingCommand; if it
                        // does not, the cast fails and execution goes to the catch.
                        RaiseAnswerUsersStatus(panel, msgLastCommand, collStatuses.ToArray(), ((IPendingCommand)msgLastCommand).HasMoreUsers());
                        if (msgLastCommand.ExpectedResponse == AC215Commands.GET_BITMAP && panel != null)
                        {
                            //Remove Ack Request
                            panel.OnAllCommandEvent(msgLastCommand);

                        }
                        if (panel != null && panel.Info.iFullUploadNum == 0)
                        {
                            panel.Info.wStatus = (byte)eStatusPanel.STATUS_IDLE;
                        }
                        break;
                    // For STANDALONE_MODE, the reply payload is handed to ParsePanelClock,
                    // starting at iDataStart.
                    case AC215Commands.STANDALONE_MODE:
                        if (panel != null)
                        {
                            if (msgLastCommand.ExpectedResponse == AC215Commands.STANDALONE_MODE)
                            {
                                //Remove Ack Request
                                panel.OnAllCommandEvent(msgLastCommand);

                            }
                            ParsePanelClock(panel, msgLastCommand, iDataStart, rec);
                            if (panel.Info.iFullUploadNum == 0)
                            {
                                panel.Info.wStatus = (byte)eStatusPanel.STATUS_IDLE;
                            }
                        }
                        break;
                    // UPLOAD_MAIN_STATUS carries bootloader, firmware, event number and hardware
                    // data. Parsing works on a clone of panel.Info, or on a fresh PanelInfo when
                    // hanging up or the panel is unknown. panel.Info is replaced only in the save
                    // branches further down.
                    case AC215Commands.UPLOAD_MAIN_STATUS:
                        PanelInfo info;
                        if (GetIsHangingUp() || panel == null)
                        {
                            info = new PanelInfo();
                            info.IdHardware = msgLastCommand.GetPanelHardwareId();
                            info.IdNetwork = Info.ID;
                        }
                        else
                        {
                            info = (PanelInfo)panel.Info.Clone();
                        }

                        if (panel != null)
                        {
                            // A FirmwareRequestMessage at the head of the panel's queue is
                            // completed here, since this reply answers it.
                            BaseAcProtocolMessage pendingMessage = panel.PeekMessage();
                            if (pendingMessage != null && pendingMessage is FirmwareRequestMessage)
                            {
                                panel.OnAllCommandEvent(pendingMessage);
                            }
                        }

                        char[] tr = new char[1];
                        bool isBootloaderLegacy = false;
                        byte[] offset;
                        // Replies of total length 20 or 24 carry only 8 bootloader bytes, at the
                        // data start, and no firmware string. Longer replies carry 16 bootloader
                        // bytes at data+16.
                        if (iMsgLength == 20 || iMsgLength == 24)
                        {
                            offset = new byte[8];
                            rec.CopyTo(iDataStart, offset);
                        }
                        else
                        {
                            offset = new byte[16];
                            rec.CopyTo(iDataStart + 16, offset);
                        }

                        // The bootloader is resolved in three ways: the legacy check on the
                        // extracted bytes; fixed values at data+17 and data+18 together with
                        // data+9 below 0x0F; or an ASCII decode followed by validation.
                        if(FWConfigurationSettings.BootloaderValidationAC215OLD(offset))
                        {
                            info.tBootloader = FWConfigurationSettings.BootloaderAC215OLD;
                            info.bVersionOK = true;
                            isBootloaderLegacy = true;
                        }
                        else if (rec[iDataStart + 17] == 0x30 && rec[iDataStart + 18] == 0x34 && rec[iDataStart + 9] < 0x0F)
                        {
                            info.tBootloader = FWConfigurationSettings.BootloaderAC215OLD;
                            info.bVersionOK = true;
                            isBootloaderLegacy = true;
                        }
                        else
                        {
                            // tr holds a single default char, so Trim(tr) strips NUL padding from
                            // both ends.
                            info.tBootloader = System.Text.Encoding.ASCII.GetString(offset).Trim(tr);
                            // While polling is paused, the bootloader is accepted without
                            // validation. When polling is active and validation fails, the reply
                            // is reported, rec is cleared and polling resumes, with nothing saved
                            // or raised.
                            if (!IsPollingPaused)
                            {
                                info.bVersionOK = FWConfigurationSettings.BootloadersValidationACLegacy(info.tBootloader);
                                if (!info.bVersionOK)
                                {
                                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(info, NetworkBase.eWrongUploadDataType.Bootloader, info.tBootloader, "", 0);
                                    rec.ClearBuffer();
                                    ContinuePooling(true);
                                    return;
                                }
                            }
                            else
                            {
                                info.bVersionOK = true;
                            }
                        }

                        // A short reply carries no firmware, so it is always marked as wrong
                        // firmware with the version not OK.
                        bool bWrongFirmware = false;
                        if (iMsgLength == 20 || iMsgLength == 24)
                        {
                            info.tFirmware = "";
                            info.bVersionOK = false;
                            bWrongFirmware = true;
                            NetworkBase.ReceivingUnsuitablePanelInformationMessages(info, NetworkBase.eWrongUploadDataType.FirmwareNone, "", "", 0);
                        }
                        else
                        {
                            // With a legacy bootloader, only 6 characters are read first. The full
                            // 16-character string replaces them if it passes the firmware check.
                            info.tFirmware = rec.GetString(iDataStart, (isBootloaderLegacy) ? 6 : 16).Trim(tr);
                            if (isBootloaderLegacy)
                            {
                                string f = rec.GetString(iDataStart, 16).Trim(tr);
                                if (FWConfigurationSettings.FirmwaresValidationACLegacy(f))
                                {
                                    info.tFirmware = f;
                                }
                            }

                            if (!FWConfigurationSettings.FirmwaresValidationACLegacy(info.tFirmware))
                            {
                                info.bVersionOK = false;
                                bWrongFirmware = true;
                                NetworkBase.ReceivingUnsuitablePanelInformationMessages(info, NetworkBase.eWrongUploadDataType.FirmwareInvalid, info.tFirmware, "", 0);
                            }
                            else
                            {
                                // Valid firmware clears isBootloaderLegacy, so the legacy save
                                // branch below applies only when the firmware is invalid.
                                isBootloaderLegacy = false;
                            }

                            // The event number is a big-endian 16-bit value at data+32. If
                            // IsValidEventNumber rejects it, iEventNum falls back to 1 and the
                            // value is reported.
                            byte[] eventOffset = new byte[2];
                            rec.CopyTo(iDataStart + 32, eventOffset);
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(eventOffset);
                            }
                            int iEventNum = BitConverter.ToInt16(eventOffset, 0);
                            if (info.IsValidEventNumber(iEventNum))
                            {
                                info.iEventNum = iEventNum;
                            }
                            else
                            {
                                info.iEventNum = 1;
                                NetworkBase.ReceivingUnsuitablePanelInformationMessages(info, NetworkBase.eWrongUploadDataType.EventNumber, iEventNum.ToString(), "", 0);
                            }

                            // If the cloned info shows a full upload in progress, the live panel
                            // is set to idle and a full-upload status of true is raised. The
                            // counter in info is then reset to 0.
                            if (info.iFullUploadNum > 0 && panel != null)
                            {
                                panel.Info.wStatus = (byte)eStatusPanel.STATUS_IDLE;
                                RaiseFullUploadStatus(panel.Info, true);
                            }

                            info.iFullUploadNum = 0;

                            // This cast requires msgLastCommand to be a FirmwareRequestMessage.
                            // Hardware validation receives byte data+34 and the top three bits of
                            // data+35 (mask 0xE0).
                            if (!((FirmwareRequestMessage)msgLastCommand).ValidUploadDataHardware(
                                rec[iDataStart + 34], (rec[iDataStart + 35] & 0xE0), info))
                            {
                                NetworkBase.ReceivingUnsuitablePanelInformationMessages(info, NetworkBase.eWrongUploadDataType.PanelHardware,
                                    rec[iDataStart + 34].ToString("0.#") + ":" + (rec[iDataStart + 35] & 0xE0).ToString("0.#"), "", 0);
                            }
                        }

                        // bDoublePanel is taken from the command byte at header +6: any value
                        // other than 0x02 makes the panel double.
                        info.dtLastDate = DateTime.Now;
                        info.wStatus = bWrongFirmware ? (byte)eStatusPanel.STATUS_BAD_FW : GetPanelStatus(info, false);
                        info.bDoublePanel = rec[6 + iHeaderStart] != 0x02;

                        // For an unknown panel, or while hanging up, the parsed info is raised as
                        // a detected panel and not saved.
                        if (GetIsHangingUp() || panel == null)
                        {
                            RaisePanelDetected(info);
                        }
                        else
                        {
                            // A legacy bootloader with invalid firmware is saved as disabled, with
                            // bad-firmware status and an empty firmware string, and it replaces
                            // panel.Info.
                            if (isBootloaderLegacy)
                            {
                                info.bEnabled = false;
                                info.wStatus = (byte)eStatusPanel.STATUS_BAD_FW;
                                info.tFirmware = "";
                                ServerDatabase.Instance.UpdatePanel(info, false, true);
                                panel.Info = info;
                            }
                            else if (((FirmwareRequestMessage)msgLastCommand).FullUploadScheduled() || (info.bEnabled && (bWrongFirmware || !info.bVersionOK)))
                            {
                                // This branch saves when a full upload is scheduled or an enabled
                                // panel has a bad version. bEnabled survives only if the version
                                // is OK. Example: an enabled panel with valid firmware but
                                // bVersionOK false ends up disabled with DISABLE status.
                                info.bEnabled &= info.bVersionOK;
                                info.wStatus = (bWrongFirmware) ? (byte)eStatusPanel.STATUS_BAD_FW
                                    : (info.bEnabled ? panel.Info.wStatus : (byte)eStatusPanel.STATUS_DISABLE);

                                info.tFirmware = info.bVersionOK ? info.tFirmware : "";
                                
                                ServerDatabase.Instance.UpdatePanel(info, false, true);
                                panel.Info = info;
                            }
                            // The event and full-upload numbers come from panel.Info, so they
                            // reflect the parsed values only when one of the branches above
                            // replaced it.
                            RaiseAnswerFirmVer(panel, msgLastCommand, info, ((FirmwareRequestMessage)msgLastCommand).FullUploadScheduled(),
                                panel.Info.iEventNum, panel.Info.iFullUploadNum);
                        }
                        break;
                    // The first data byte is cast to eFirmwareAck. The cast of msgLastCommand to
                    // IFirmwareAckHandler must succeed, or execution goes to the catch.
                    case AC215Commands.FIRMWARE_ACK:
                        ((IFirmwareAckHandler)msgLastCommand).FirmwareAckReceived((eFirmwareAck)rec[iDataStart]);
                        if (panel != null)
                        {
                            panel.Info.wStatus = (byte)eStatusPanel.STATUS_UPDATING;
                        }

                        // Values not defined in eFirmwareAck are still passed to the handler and
                        // the event, and are reported afterwards.
                        RaiseAnswerFirmware(panel, msgLastCommand, (eFirmwareAck)rec[iDataStart]);
                        //Conversion check
                        if (panel != null && !Enum.IsDefined(typeof(eFirmwareAck), rec[iDataStart]))
                        {
                            NetworkBase.ReceivingUnsuitablePanelInformationMessages(panel.BaseInfo, NetworkBase.eWrongUploadDataType.AnswerFirmwareAck, rec[iDataStart].ToString(), "", 0);
                        }
                        break;
                    case AC215Commands.OPEN_SESSION:
                        if (panel != null)
                        {
                            // The password is read from offset 13 relative to iHeaderStart,
                            // with '?' padding trimmed. A mismatch disables the
                            // panel.
                            string receivedPassword = rec.GetString(iHeaderStart + 13, 8).Trim(new Char[] { '?' });
                            // OnOpenSession is still called with the received password after a
                            // mismatch.
                            if (receivedPassword != itInfo.tPassword)
                            {
                                panel.Info.bEnabled = false;
                                RILCommonDebug.DBG("*** AC215 - Wrong Password, Shutting down the panel");
                            }
                            if (panel.Info.iFullUploadNum == 0)
                            {
                                panel.Info.wStatus = (byte)eStatusPanel.STATUS_IDLE;
                            }
                            OnOpenSession(panel, msgLastCommand, receivedPassword);
                        }
                        break;
                    // The payload is laid out as an 18-byte block (eiyer) at the data start, then
                    // two 16-byte event records at data+18 and data+34, then two 2-byte event
                    // numbers at data+50 and data+52. For i=1, the record is at iDataStart+34 and
                    // its number at iDataStart+52.
                    case AC215Commands.GET_ALL_EVENTS:
                        {
                            byte[][] allResponses = new byte[2][];
                            byte[] eiyer = new byte[18];
                            rec.CopyTo(iDataStart, eiyer);
                            byte[][] seop = new byte[2][];
                            int validEventsReceived = 0;

                            for (int i = 0; i < 2; i++)
                            {
                                seop[i] = new byte[2];
                                rec.CopyTo(iDataStart + 18 + 32 + (i << 1), seop[i]);
                                byte[] responsePart = new byte[16];
                                rec.CopyTo(iDataStart + 18 + (i << 4), responsePart);
                                // Records that are all 0xFF or all 0xDD are skipped. An all-zero
                                // record ends the loop, so a zero first record leaves the second
                                // unread.
                                if (ByteBuffer.IsArrayUniform(responsePart, 0xFF) ||
                                    ByteBuffer.IsArrayUniform(responsePart, 0xDD))
                                {
                                    continue;
                                }
                                else if (ByteBuffer.IsArrayUniform(responsePart, 0))
                                {
                                    break;
                                }
                                else
                                {
                                    // A record is kept only when ValidateEventNumber accepts its
                                    // number; true is passed for the first record only.
                                    if (panel != null && ValidateEventNumber(seop[i], panel.Info, (i == 0)))
                                    {
                                        allResponses[i] = responsePart;
                                        validEventsReceived++;
                                    }
                                }
                            }
                            if (panel != null)
                            {
                                if (panel.Info.iFullUploadNum == 0)
                                {
                                    panel.Info.wStatus = (byte)eStatusPanel.STATUS_IDLE;
                                }

                                // Events are processed when at least one record is valid or
                                // SaveStatus is set. Otherwise NoEvents is set from
                                // AddTokenoToPanel.
                                if (validEventsReceived > 0 || panel.SaveStatus)
                                {
                                    // The event number from before advancing is kept, because it
                                    // is the one passed to RaiseAnswerEvents.
                                    int iCurrentEventNumber = panel.Info.iEventNum;

                                    if (validEventsReceived > 0)
                                    {
                                        // The event number advances by the count of valid records,
                                        // through ValidEventNum. A full upload completes when the
                                        // new number equals iFullUploadNum or the number after it.
                                        panel.Info.iEventNum = panel.Info.ValidEventNum(panel.Info.iEventNum + validEventsReceived);

                                        if ((panel.Info.iFullUploadNum != 0) && 
                                            (
                                            (panel.Info.iEventNum == panel.Info.iFullUploadNum) || 
                                            (panel.Info.iEventNum == PanelInfo.ValidEventNum(panel.Info.iFullUploadNum + 1, panel.Info.wACType))
                                            ))
                                        {
                                            CompletePanelFullUpload(panel);
                                        }
                                    }
                                    else
                                    {
                                        // With no valid events and iFullUploadNum at -1, the
                                        // current number becomes the full-upload target and the
                                        // event number moves ahead by 2, without ValidEventNum.
                                        // Example: iEventNum 100 gives iFullUploadNum 100 and
                                        // iEventNum 102.
                                        if (panel.Info.iFullUploadNum == -1)
                                        {
                                            panel.Info.iFullUploadNum = panel.Info.iEventNum;
                                            panel.Info.iEventNum += 2;
                                            RILCommonDebug.DBG("*** Event upload with iFullUploadNum == -1 - " + panel.Info.tDesc);
                                            panel.Info.wStatus = (byte)eStatusPanel.STATUS_SYNCHRONIZING_TIME;

                                            RaiseFullUploadStatus(panel.Info, false);
                                            RaiseEventNumChanged(panel, panel.Info.iEventNum, panel.Info.iFullUploadNum);
                                        }
                                    }

                                    // When any record was kept, it is raised and eiyer is stored
                                    // as the panel's firmware data.
                                    if (allResponses[0] != null || allResponses[1] != null)
                                    {
                                        RaiseAnswerEvents(panel, eiyer, allResponses, iCurrentEventNumber, seop, -1, null);
                                        panel.StoreFirmwareData(eiyer);

                                    }
                                    else
                                    {
                                        // With no records, eiyer is raised only when SaveStatus is
                                        // set and the block differs from the stored copy, or no
                                        // copy is stored yet.
                                        if (panel.SaveStatus && (panel.GetFirmwareData() == null || !ByteBuffer.CompareArrays(panel.GetFirmwareData(), eiyer)))
                                        {
                                            RaiseAnswerEvents(panel, eiyer, allResponses, iCurrentEventNumber, seop, -1, null);
                                            panel.StoreFirmwareData(eiyer);
                                        }
                                        // NoEvents is true unless a full upload is in progress.
                                        // During a full upload, the event number advances by one.
                                        panel.NoEvents = panel.Info.iFullUploadNum <= 0;
                                        if (panel.Info.iFullUploadNum > 0)
                                        {
                                            panel.Info.iEventNum = panel.Info.ValidEventNum(panel.Info.iEventNum + 1);
                                            RaiseEventNumChanged(panel, panel.Info.iEventNum, panel.Info.iFullUploadNum);
                                        }
                                    }
                                }
                                else
                                {
                                    panel.NoEvents = AddTokenoToPanel(panel);
                                }
                            }
                            break;
                        }                        
                }

                // Every accepted reply ends here, except the invalid-bootloader case, which clears
                // rec and resumes polling on its own before returning.
                rec.ClearBuffer();
                ContinuePooling(true);
            }
        }
        catch (Exception ex)
        {
            // After an exception the error is logged and polling resumes with false instead of
            // true.
            RILCommonDebug.ErrorLog(ex, true);
            ContinuePooling(false);
        }
    }
}
}
