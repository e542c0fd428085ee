/*
 * Handles one answer arriving from an AC825 network over a serial port or modem. Under
 * objMessageLock it finds the packet in the receive buffer and matches it against msgLastCommand,
 * the command last sent. It then reads the answer's command byte and dispatches on it. Each branch
 * parses the body at fixed offsets from the packet start and updates panel controllers from
 * GetPanelsById(), the ServerDatabase and the Raise* notifications. It removes the finished
 * message from the panel's queue and may change the shared fields ticket, StopOnFault and
 * configurationModeActive. After a handled answer the buffer is cleared and, for the main buffer,
 * polling continues. Any exception is logged and the main buffer resumes polling with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Shared.ACEntities;
using RILShared = Brarenix.Musketeer.Shared.RILShared;
using AccessControlNetworks;
using PanelEvents;
using StatusQueries;
using FlagCommands;
using ResetCommands;
using CIinwknPRYlo7OwREOI;
using H3LgOLchX7KCjFXxZTJ;
using Mpav0Ncv03ErDC9YxoZ;
using phPj2YczFGiwAGM3pY4;
using dDGFaAnIXkiVShY5gOe;
using fHw7dDKlAt7F0ZpMsH;
using Brarenix.Musketeer.Server.Messages.Common;
using T5S3IpnLQEaBqmUu7Si;
using EchoTest;

namespace Ac825Panels
{
    /// <summary>
    /// Implementation of a 825 AC protocol via a serial port / modem
    /// </summary>
    internal sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
    {
        /// <summary>
        /// b holds the bytes just read and c is the buffer the packet is parsed from; every body
        /// offset below is relative to the index CheckAnswer returns. The early returns for a
        /// missing packet, a null last command and a header error leave c uncleared and do not call
        /// ContinuePooling.
        /// </summary>
        protected override void Received(byte[] b, Ac825ByteBuffer c)
        {
            // Any exception escapes to the catch at the end of the method. Examples are an index
            // past the buffer end, a missing dictionary key or a cast of msgLastCommand to the
            // wrong message type. The error is logged there and the main buffer resumes polling
            // with false.
            try
            {
                // The full hex dump is extra; the formatted answer on the next line is always
                // logged.
                if (bLogAllMessages)
                {
                    RILShared.RILCommonDebug.DBG(ByteBuffer.ByteArrToString(b));
                }
                RILShared.RILCommonDebug.DBG(string.Format("Device {0} Answer: {1}", Info.ID, RILShared.RILCommonDebug.ConvertCommand(b)));
                // Everything after this runs under the same lock as any other code that takes
                // objMessageLock. This keeps the reads and writes of msgLastCommand, ticket and
                // the panel queues in step with the sending side.
                lock (objMessageLock)
                {
                    // CheckAnswer gets the raw bytes, the inverse of c.AnswerRequired, the current
                    // message number and a ticket. The ticket is null when this is the main buffer
                    // and the last command has BaseTicket set; otherwise it is the stored ticket.
                    // The result is the start index of the packet inside c, and -1 means no packet
                    // was located.
                    int iMessageIndex = c.CheckAnswer(b, !c.AnswerRequired, bytMsgNum, c.IsMainBuffer && msgLastCommand != null && msgLastCommand.BaseTicket ? null : ticket, Info.ID);
                    RILShared.RILCommonDebug.DBG("Communication host: packet length: " + String.Format("{0}", iMessageIndex));
                    // With no packet located, a receive fault is flagged only if b holds a
                    // non-zero byte, so an all-zero read is dropped quietly.
                    if (iMessageIndex == -1)
                    {
                        if (!ByteBuffer.IsArrayUniform(b, 0))
                        {
                            RILShared.RILCommonDebug.DBG("PE3");
                            SetReceiveFault(true, c);
                        }
                        RILShared.RILCommonDebug.DBG("PersPE not found in message.");
                        return;
                    }
                    // An answer that cannot be paired with a sent command is only logged; nothing
                    // is parsed or cleared.
                    if (msgLastCommand == null)
                    {
                        if (bLogHeaderErrors) RILShared.RILCommonDebug.DBG("Recieve answer but last message is null.", true);
                        RILShared.RILCommonDebug.DBG("Message command is null");
                        return;
                    }

                    // At most one header error can be counted per call, because only the mismatch
                    // branch below increments it.
                    int iHeaderErrors = 0;
                    // panel stays null when the last command's panel id has no controller; several
                    // branches test for null, others index GetPanelsById() directly.
                    Ac825PanelController panel = null;
                    if (GetPanelsById().ContainsKey(msgLastCommand.GetPanelId()))
                    {
                        panel = GetPanelsById()[msgLastCommand.GetPanelId()];
                    }
                    // The command byte sits 10 bytes after the packet start, or 16 when c is the
                    // event buffer (bEventByffer adds 6). For example, a packet found at index 3
                    // in the event buffer gives command byte c[19].
                    AC215Commands command = (AC215Commands)c[iMessageIndex + 10 + (c.bEventByffer ? 6 : 0)];
                    // A zero command byte is treated as a malformed packet; the main buffer keeps
                    // polling and the method returns without clearing c.
                    if (command == 0)
                    {
                        RILShared.RILCommonDebug.DBG("Packet format error in response message");
                        if (c.IsMainBuffer) { ContinuePooling(true); }
                        return;
                    }
                    // Undefined command values are only logged. They still pass through the checks
                    // below, match no switch case and reach the clear-and-continue at the end.
                    if (!Enum.IsDefined(typeof(AC215Commands), command))
                    {
                        RILShared.RILCommonDebug.DBG("Wrong answer command: " + command.ToString());
                    }
                    RILShared.RILCommonDebug.DBG(String.Format("Receive from Network {0} :Answer: {1} in message {2}", Info.ID, command, ByteBuffer.ByteArrToString(b)));

                    // A NACK is never counted as a header error here; its error code is decoded in
                    // the NACK case of the switch.
                    if (command == AC215Commands.NACK)
                    {
                        RILShared.RILCommonDebug.DBG("NACK", true);
                    }
                    else if (!c.AnswerRequired && (!(command == msgLastCommand.ExpectedResponse || command == msgLastCommand.AlternativeExpectedResponse) || command == 0))
                    {
                        RILShared.RILCommonDebug.DBG("NOTCORRECTUDCOMMAND");
                        if (bLogHeaderErrors) RILShared.RILCommonDebug.DBG("Bad Answer " + command + " for command: " + msgLastCommand.Command, true);

                        // A NAK in place of the expected reply queues a firmware request for the
                        // main 825 board, using its hardware id, double-panel flag and AC type,
                        // and clears the receive fault. Every other mismatch sets the fault.
                        if (command == AC215Commands.NAK)
                        {
                            RILShared.RILCommonDebug.DBG("NACK NonFilteredEvents");
                            AddFirmwareRequest(GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info.IdHardware,
                                GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info.bDoublePanel,
                                GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info.wACType);
                            SetReceiveFault(false, c);
                        }
                        else
                        {
                            SetReceiveFault(true, c);
                        }
                        RILShared.RILCommonDebug.DBG("PE1");
                        iHeaderErrors++;
                    }

                    // A header error ends handling: c is not cleared and polling is not continued
                    // from here.
                    if (iHeaderErrors > 0)
                    {
                        // This block runs only when more than one header error is counted. It
                        // clears the ticket and sets StopOnFault.
                        if (iHeaderErrors > 1)
                        {
                            RILShared.RILCommonDebug.DBG("If more that one occurency, decrement counter...");
                            ticket = null;
                            StopOnFault = true;
                        }
                        RILShared.RILCommonDebug.DBG("HEADER ERROR: occurences number: " + iHeaderErrors.ToString());
                        return;
                    }

                    // The body length is the length byte at offset 4 plus 11; a length byte of 9
                    // gives 20, the case the configuration reply tests for the short bootloader
                    // field. The body starts 11 bytes after the packet, or 17 in the event buffer.
                    // For a packet at index 0 in the main buffer the body therefore starts at
                    // c[11].
                    int iBodyLength = c[iMessageIndex + 4] + 11;
                    int iBodyIndex = iMessageIndex + 11 + (c.bEventByffer ? 6 : 0);
                    if (bLogAllMessages)
                    {
                        RILShared.RILCommonDebug.DBG("Receive: " + c.ToString(iMessageIndex, 4));
                    }
                    // From here on the packet is accepted, so any earlier receive fault for this
                    // buffer is cleared.
                    SetReceiveFault(false, c);

                    // NackCount counts consecutive NACKs for the same command and drops to 0 on
                    // any other answer. For example, the third NACK in a row makes it 3, and the
                    // NACK case then marks the panel ERRORINDATA and resets it.
                    msgLastCommand.NackCount = (command == AC215Commands.NACK) ? msgLastCommand.NackCount + 1 : 0;
                    // This flag decides whether RaiseAnswerAck80 is called at the end of the ACK
                    // case.
                    bool bNeedToCheckUploadConfigModeEvents = false;

                    switch (command)
                    {
                        // An ACK is matched to what it acknowledges by msgLastCommand.Command, and
                        // the side effects below apply only when the panel controller is known.
                        case AC215Commands.ACK:
                            bNeedToCheckUploadConfigModeEvents = true;
                            if (panel != null)
                            {
                                switch (msgLastCommand.Command)
                                {
                                    case AC215Commands.SETPANELTIME:
                                        // The panel clock is taken as local time plus the panel's
                                        // stored offset in lTimespanTicks and is written to the
                                        // database.
                                        panel.Info.dtPanelClock = DateTime.Now + new TimeSpan(panel.Info.lTimespanTicks);
                                        ServerDatabase.Instance.UpdatePanelClock(panel.Info.ID, panel.Info.dtPanelClock);
                                        break;
                                    // After a firmware upload is accepted the panel is disabled
                                    // and its version flag is cleared. Its in-memory status
                                    // becomes firmware-in-progress, and nothing is written to the
                                    // database here.
                                    case AC215Commands.SETNEWPANELFIRMWARE:
                                        panel.Info.bVersionOK = false;
                                        panel.Info.bEnabled = false;
                                        panel.Info.wStatus = (int)NetworkStatuses.FIREMWAREINPROGRESS;
                                        break;
                                    case AC215Commands.ACTIVATEPANELFIRMWARE:
                                        // Activating firmware only calls ApplySkipWhenIdle on the
                                        // controller; the outcome comes later in an
                                        // ACTIVATEFIRMWARELACK answer.
                                        panel.ApplySkipWhenIdle();
                                        break;
                                    case AC215Commands.SETUSER:
                                    case AC215Commands.SETUSERRIGHTS:
                                    case AC215Commands.CLEARUSER:
                                        // A successful user write clears the ERRORINUSERDATA
                                        // status back to OK and saves it; any other status is left
                                        // alone.
                                        if (panel.Info.wStatus == (int)NetworkStatuses.ERRORINUSERDATA)
                                        {
                                            panel.Info.wStatus = (int)NetworkStatuses.OK;
                                            ServerDatabase.Instance.UpdatePanelStatus(panel.Info);
                                        }
                                        break;
                                    case AC215Commands.SETPANELLCOMPARAM:
                                        // For communication parameters the ACK notification is
                                        // raised only when the command is a GatedMessage whose
                                        // GetPanelReset() is true. Every other ACK keeps the true
                                        // value set above.
                                        bNeedToCheckUploadConfigModeEvents = msgLastCommand is GatedMessage && ((GatedMessage)msgLastCommand).GetPanelReset();
                                        break;
                                    case AC215Commands.SETCONFIGURATION:
                                        // SETCONFIGURATION must have been sent as a
                                        // SetFlagMessage; its flag value is passed to the main
                                        // board's SetMessagesPending.
                                        Boolean bExtension = ((SetFlagMessage)msgLastCommand).GetFlagValue();
                                        GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].SetMessagesPending(bExtension);
                                        RILShared.RILCommonDebug.DBG(String.Format("Network {0}, Boards: {1}", Info.ID, bExtension));
                                        break;
                                }
                            }

                            // Only when ACK is the final expected answer is the message removed
                            // from the panel queue. Its download record is deleted from the
                            // database too, unless MessageId is 0.
                            if (msgLastCommand.ExpectedResponse == AC215Commands.ACK)
                            {
                                if (panel != null) panel.Delete(msgLastCommand);
                                if (msgLastCommand.MessageId != 0)
                                {
                                    ServerDatabase.Instance.DeleteDownload(msgLastCommand.MessageId);
                                }
                            }

                            // The notification is raised after the queue and database cleanup, so
                            // handlers see the message already removed.
                            if (bNeedToCheckUploadConfigModeEvents) RaiseAnswerAck80(panel, msgLastCommand);
                            break;

                        // The body carries 8 user slots of 5 bytes each: 3 bytes of slot number,
                        // then 2 bytes of counter. Slot u starts at iBodyIndex + 5u, so slot 2
                        // starts 10 bytes into the body.
                        case AC215Commands.CURRENTPANELUSERS:
                            List<UserStatusInfo> users = new List<UserStatusInfo>();

                            // All 8 slots are read on every answer; empty slots are skipped one by
                            // one rather than ending the loop.
                            for (int u = 0; u < 8; u++)
                            {
                                UserStatusInfo mes = new UserStatusInfo();
                                int iUserIndex = iBodyIndex + u * 5;

                                // 'EMPTY' user slot
                                if (c[iUserIndex] == 0 && c[iUserIndex + 1] == 0 && c[iUserIndex + 2] == 0) continue;

                                // The 3 slot bytes go into the last three bytes of a 4-byte array,
                                // leaving the first as zero. The array is reversed on
                                // little-endian machines so ToInt32 reads it big-endian. For
                                // example, bytes 00 01 2C give slot 300.
                                byte[] slotData = new byte[4];
                                for (int i = 0; i < 3; i++)
                                {
                                    slotData[i + 1] = c[iUserIndex + i];
                                }

                                // With an unknown controller the lookup uses panel id 0.
                                mes.PanelId = panel != null ? panel.Info.ID : 0;

                                if (BitConverter.IsLittleEndian) { Array.Reverse(slotData); }
                                // The slot number is mapped to an employee id through the database
                                // for this panel; a result of 0 or less leaves the user out of the
                                // list.
                                mes.IdEmp = ServerDatabase.Instance.GetUserIdBySlot(BitConverter.ToInt32(slotData, 0), mes.PanelId);

                                if (mes.IdEmp > 0)
                                {
                                    // A counter is present unless both counter bytes equal
                                    // BroadcastAddress. The top bit of the first byte is the
                                    // bCounter flag and the other 15 bits are the value, so 0x81
                                    // 0x02 gives bCounter true and iCounter 0x0102 = 258.
                                    if (c[iUserIndex + 3] != BroadcastAddress || c[iUserIndex + 4] != BroadcastAddress)
                                    {
                                        //Read counter
                                        mes.bCounter = (c[iUserIndex + 3] & 0x80) > 0;

                                        // The masked high byte and the low byte are again padded
                                        // to 4 bytes and read big-endian.
                                        slotData = new byte[] { 0, 0, (byte)(c[iUserIndex + 3] & 0x7F), c[iUserIndex + 4] };
                                        if (BitConverter.IsLittleEndian) { Array.Reverse(slotData); }
                                        mes.iCounter = BitConverter.ToInt32(slotData, 0);
                                        // Only known users with a counter are added, so the list
                                        // can be empty.
                                        users.Add(mes);
                                    }
                                }

                                // Called for every non-empty slot of a known controller, including unknown users with
                                // IdEmp 0 and slots with no counter.
                                if (panel != null) NetworkBase.ReportInvalidUserCounter(mes, panel.Info, mes.IdEmp);
                            }
                            // The last command must be a DownloadExemptMessage, which supplies the
                            // save-to-database flag. The event is raised even when the list is
                            // empty or the panel is null.
                            RaiseAnswerUsersStatus(panel, msgLastCommand, users.ToArray(), ((DownloadExemptMessage)msgLastCommand).GetSaveToDb());
                            // The request leaves the queue only when this list was its final
                            // expected answer.
                            if (msgLastCommand.ExpectedResponse == AC215Commands.CURRENTPANELUSERS && panel != null)
                            {
                                panel.Delete(msgLastCommand);
                            }

                            break;

                        // The TIMEZONELIST reply is ignored when the panel is unknown; otherwise
                        // the request is dequeued if this was its expected answer, and the body is
                        // handed to ParsePanelClock.
                        case AC215Commands.TIMEZONELIST:
                            if (panel != null)
                            {
                                RILShared.RILCommonDebug.DBG("Received: TIMEZONELIST");
                                if (msgLastCommand.ExpectedResponse == AC215Commands.TIMEZONELIST)
                                {
                                    panel.Delete(msgLastCommand);
                                }
                                ParsePanelClock(panel, msgLastCommand, iBodyIndex, c);
                            }
                            break;

                    // The configuration reply describes the main board: bootloader, firmware,
                    // event number, hardware code and up to 16 extension boards. It is parsed into
                    // a clone of the panel info, which replaces panel.Info only near the end; the
                    // early returns leave the old info in place.
                    case AC215Commands.CURRENTPANELCONFIG:

                        BasePanelInfo ldpLastUploadedPanelInfo;
                        bool bCheckConfigMode = false;
                        bool bUpdateRequired = false;
                        // Only an Ac825ControlMessage carries the config-mode and new-panel flags;
                        // for any other command both stay false.
                        if (msgLastCommand is Ac825ControlMessage)
                        {
                            bCheckConfigMode = ((Ac825ControlMessage)msgLastCommand).GetSaveCounter();
                            bUpdateRequired = ((Ac825ControlMessage)msgLastCommand).GetNewPanelInitialize();
                        }

                        // When the panel is unknown or not an Ac825PanelInfo, the reply is applied
                        // to the main 825 controller instead. From then on panel is never null in
                        // this case.
                        if (panel == null || !(panel.Info is Ac825PanelInfo))
                        {
                            panel = GetPanelsById()[(int)Ac825PanelInfo.IdHardware825];
                            ldpLastUploadedPanelInfo = (Ac825PanelInfo)GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info.Clone();
                        }
                        else
                        {
                            ldpLastUploadedPanelInfo = (Ac825PanelInfo)panel.Info.Clone();
                        }


                        // A pending Ac825ControlMessage at the head of the queue is removed, since
                        // this reply answers it.
                        BaseAc825ProtocolMessage lastMessage = panel.PeekMessage();
                        if (lastMessage != null && lastMessage is Ac825ControlMessage)
                        {
                            panel.Delete(lastMessage);
                        }

                        RILShared.RILCommonDebug.DBG("ldpLastUploadedPanelInfo: " + ldpLastUploadedPanelInfo.GetType().ToString());

                        // Identity comes from the command and this network, not from the packet,
                        // and the upload time is set to now.
                        ldpLastUploadedPanelInfo.IdHardware = msgLastCommand.GetPanelId();
                        ldpLastUploadedPanelInfo.IdNetwork = Info.ID;
                        // Only trailing or leading NUL characters are trimmed from the ASCII
                        // fields read below.
                        char[] trimChars = { '\0' };
                        ldpLastUploadedPanelInfo.dtLastDate = DateTime.Now;

                        byte[] data;
                        bool bResetEvent = false;
                        // On a connect query whose queue head is a FirmwareStartMessage with
                        // messages, the reply is discarded. That message becomes current, and
                        // polling continues after one second. The sleep runs while objMessageLock
                        // is held.
                        if (msgLastCommand is Ac825ControlMessage && ((Ac825ControlMessage)msgLastCommand).GetOnConnect())
                        {
                            BaseAc825ProtocolMessage lastAc825message = panel.PeekMessage();
                            if (lastAc825message is FirmwareStartMessage && ((FirmwareStartMessage)lastAc825message).HasMessages)
                            {
                                c.ClearBuffer();
                                panel.SetCurrentMessage(lastAc825message);
                                Thread.Sleep(1000);
                                ContinuePooling(true);
                                return;
                            }
                        }
                        // In every other case the controller has no current message while the
                        // reply is applied.
                        panel.SetCurrentMessage(null);

                        RILShared.RILCommonDebug.DBG("iBodySize: " + iBodyLength.ToString() + " iBodyIndex: " + IsPollingPaused.ToString());

                        //Boot loader
                        if (iBodyLength == 20)
                        {
                            //Boot (8 bytes) sample 5200 52D0
                            data = new byte[8];
                            c.CopyTo(iBodyIndex, data);
                        }
                        else
                        {
                            //Boot (8 bytes) sample 0ADE 00D3
                            data = new byte[16];
                            c.CopyTo(iBodyIndex + 16, data);
                        }
                        ldpLastUploadedPanelInfo.tBootloader = Encoding.ASCII.GetString(data).Trim(trimChars);
                        // The bootloader is checked only while polling is not paused. A paused
                        // network accepts it and marks the version OK without validation.
                        if (!IsPollingPaused)
                        {
                            // An invalid bootloader is reported, every extension of the main board
                            // is disabled in the database and the reply is dropped. The panel info
                            // is left unchanged.
                            if (!FWConfigurationSettings.BootloadersValidationAC825(ldpLastUploadedPanelInfo.tBootloader))
                            {
                                NetworkBase.ReceivingUnsuitablePanelInformationMessages(ldpLastUploadedPanelInfo,
                              NetworkBase.eWrongUploadDataType.Bootloader, ldpLastUploadedPanelInfo.tBootloader, "", 0);
                                ServerDatabase.Instance.DisablePanelsExtensionsBy825(GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].BaseInfo);
                                c.ClearBuffer();
                                ContinuePooling(true);
                                RILShared.RILCommonDebug.DBG("It is expected only one message CURRENTPANELCONFIG");
                                return;
                            }
                            else
                            {
                                ldpLastUploadedPanelInfo.bVersionOK = true;
                            }
                        }
                        else
                        {
                            ldpLastUploadedPanelInfo.bVersionOK = true;
                        }

                        //Firmware
                        bool bFirmwareError = false;
                        // The length byte at offset 4 selects the firmware case. If it equals
                        // ReplyLengthBootloaderOnly there is no firmware; a value from
                        // ReplyLengthOldFirmware up to but not including ReplyLengthWithFirmware
                        // means old firmware; any other value is a full reply.
                        if (c[iMessageIndex + 4] == Ac825ControlMessage.ReplyLengthBootloaderOnly)
                        {
                            // With no firmware the version is marked bad, the ticket is dropped
                            // and an upload is requested from the panel.
                            ldpLastUploadedPanelInfo.tFirmware = "";
                            ldpLastUploadedPanelInfo.bVersionOK = false;
                            bFirmwareError = true;
                            ticket = null;

                            panel.SetUploadRequested(true);

                            NetworkBase.ReceivingUnsuitablePanelInformationMessages(ldpLastUploadedPanelInfo,
                                NetworkBase.eWrongUploadDataType.FirmwareNone, "", "", 0);

                            RILShared.RILCommonDebug.DBG("Received FIRMWARE_NONE");
                        }
                        else if (c[iMessageIndex + 4] >= Ac825ControlMessage.ReplyLengthOldFirmware &&
                            c[iMessageIndex + 4] < Ac825ControlMessage.ReplyLengthWithFirmware)
                        {
                            ldpLastUploadedPanelInfo.bVersionOK = false;
                            bFirmwareError = true;
                            // Old firmware takes the same path as missing firmware, except that
                            // its 16-byte name is still read for the report.
                            ticket = null;
                            panel.SetUploadRequested(true);

                            //get Firmware
                            ldpLastUploadedPanelInfo.tFirmware = c.GetString(iBodyIndex, 16).Trim(trimChars);

                            NetworkBase.ReceivingUnsuitablePanelInformationMessages(ldpLastUploadedPanelInfo,
                                NetworkBase.eWrongUploadDataType.FirmwareOld, ldpLastUploadedPanelInfo.tFirmware, "", 0);

                            RILShared.RILCommonDebug.DBG("eData = Rs815ProtocolMessage.FIRMWARE_UNPROGRAMMED or Rs815ProtocolMessage.FIRMWARE_INVALID");
                        }
                        else
                        {
                            // The firmware name is the first 16 body bytes. TrimEnd with an empty
                            // array removes trailing white space, and an empty name means an
                            // upload is requested.
                            ldpLastUploadedPanelInfo.tFirmware = c.GetString(iBodyIndex, 16).Trim(trimChars);
                            ldpLastUploadedPanelInfo.tFirmware = ldpLastUploadedPanelInfo.tFirmware.TrimEnd(new char[0]);
                            panel.SetUploadRequested(String.IsNullOrEmpty(ldpLastUploadedPanelInfo.tFirmware));

                            if (!panel.IsUploadRequested())
                            {
                                // The double-panel flag comes from the byte 7 after the packet
                                // start, where any value other than 2 means double, and is read
                                // only when no upload is requested.
                                ldpLastUploadedPanelInfo.bDoublePanel = (c[7 + iMessageIndex] != 2);
                            }

                            // Invalid firmware disables the main board's extensions in the
                            // database and is reported. Parsing still continues so the status is
                            // recorded below.
                            if (!FWConfigurationSettings.FirmwaresValidationAC825(ldpLastUploadedPanelInfo.tFirmware))
                            {
                                ldpLastUploadedPanelInfo.bVersionOK = false;
                                bFirmwareError = true;
                                ServerDatabase.Instance.DisablePanelsExtensionsBy825(GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].BaseInfo);
                                NetworkBase.ReceivingUnsuitablePanelInformationMessages(ldpLastUploadedPanelInfo,
                                                            NetworkBase.eWrongUploadDataType.FirmwareInvalid, ldpLastUploadedPanelInfo.tFirmware, "", 0);
                            }
                            // Event number, extensions and hardware code are parsed only for valid
                            // firmware with no upload requested.
                            if (!bFirmwareError && !panel.IsUploadRequested())
                            {
                                //Configuration
                                data = new byte[3];
                                c.CopyTo(iBodyIndex + 32, data);
                                byte[] data1 = new byte[1];
                                data = (data1).Concat(data).ToArray();
                                if (BitConverter.IsLittleEndian) { Array.Reverse(data); }

                                int eventNum = BitConverter.ToInt32(data, 0);
                                // An event number the panel info rejects is replaced by 1 and
                                // reported.
                                if (ldpLastUploadedPanelInfo.IsValidEventNumber(eventNum))
                                {
                                    ldpLastUploadedPanelInfo.iEventNum = eventNum;
                                }
                                else
                                {
                                    ldpLastUploadedPanelInfo.iEventNum = 1;
                                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(ldpLastUploadedPanelInfo,
                                        NetworkBase.eWrongUploadDataType.EventNumber, eventNum.ToString(), "", 0);
                                }

                                // A non-zero full-upload counter means a full upload has finished.
                                // The panel is set OK, the completion is raised, and the counter
                                // is reset to 0.
                                if (ldpLastUploadedPanelInfo.iFullUploadNum > 0 && panel != null)
                                {
                                    panel.Info.wStatus = (int)NetworkStatuses.OK;
                                    RaiseFullUploadStatus(panel.Info, true);
                                }
                                ldpLastUploadedPanelInfo.iFullUploadNum = 0;
                                RILShared.RILCommonDebug.DBG("Rs815 DIP Switches: " + (c[iBodyIndex + 35] & 7).ToString());
                                RILShared.RILCommonDebug.DBG("Rs815 Extention Boards");
                                // The extension list is rebuilt from this reply only, so boards
                                // that are no longer reported drop out.
                                GetExtPanelInfos().Clear();
                                int newPanelId = 1;
                                // Extensions are read only when bootloader and firmware are both
                                // non-empty and no error or upload is pending.
                                if (!String.IsNullOrEmpty(ldpLastUploadedPanelInfo.tBootloader) && !String.IsNullOrEmpty(ldpLastUploadedPanelInfo.tFirmware) && !bFirmwareError && !panel.IsUploadRequested())
                                {
                                    // If the main board is enabled its controller status becomes
                                    // OK before the extensions are checked.
                                    if (ldpLastUploadedPanelInfo.bEnabled)
                                        panel.Info.wStatus = (int)NetworkStatuses.OK;

                                    // The extension table is 16 entries of 6 bytes starting at
                                    // body + 36. Each entry has a type byte and 5 ASCII firmware
                                    // bytes. The hardware id starts at 2 and rises for every
                                    // entry, empty ones included, so the entry at i = 12 is id 4.
                                    for (int i = 0; i < 16 * 6; i += 6)
                                    {

                                        newPanelId++;
                                        // A zero type byte marks an empty position.
                                        if (c[iBodyIndex + 36 + i] > 0)
                                        {
                                            PanelExt825Info exInfo = new PanelExt825Info();

                                            Ac825PanelController rs815Panel = null;
                                            GetPanelsById().TryGetValue(newPanelId, out rs815Panel);
                                            // The description of an existing controller is kept
                                            // for the rebuilt entry.
                                            if (rs815Panel != null) exInfo.tDesc = rs815Panel.Info.tDesc;

                                            exInfo.IdHardware = newPanelId;
                                            exInfo.IdNetwork = ldpLastUploadedPanelInfo.IdNetwork;
                                            // The low nibble of the type byte is the hardware
                                            // code. An invalid code is reported and the entry is
                                            // left out of the list.
                                            if (!msgLastCommand.ValidUploadDataHardware((int)(c[iBodyIndex + 36 + i] & 0x0F), 0, exInfo))
                                            {
                                                NetworkBase.ReceivingUnsuitablePanelInformationMessages(exInfo,
                                                    NetworkBase.eWrongUploadDataType.PanelHardware, (c[iBodyIndex + 36 + i] & 0x0F).ToString(), "", 0);
                                                continue;
                                            }

                                            exInfo.wACType = ToAcType(c[iBodyIndex + 36 + i] & 0x0F);
                                            // A high nibble of 3 marks a double panel.
                                            exInfo.bDoublePanel = (((c[iBodyIndex + 36 + i] & 0xF0) >> 4) == 3);
                                            exInfo.tBootloader = ldpLastUploadedPanelInfo.tBootloader;
                                            data = new byte[5];
                                            c.CopyTo(iBodyIndex + 37 + i, data, 5);
                                            exInfo.tFirmware = Encoding.ASCII.GetString(data);

                                            // Extension firmware is checked with the AC805 rules.
                                            // A failed check is reported, but the board is still
                                            // listed with bVersionOK false.
                                            bool bFirmwareValidationResult = FWConfigurationSettings.FirmwaresValidationAC805(exInfo.tFirmware);
                                            if (!bFirmwareValidationResult)
                                            {
                                                NetworkBase.ReceivingUnsuitablePanelInformationMessages(exInfo,
                                                    NetworkBase.eWrongUploadDataType.FirmwareInvalid,
                                                    exInfo.tFirmware.Substring(0, 5), "", 0);
                                            }

                                            exInfo.bVersionOK = ldpLastUploadedPanelInfo.bVersionOK && bFirmwareValidationResult;
                                            // An extension counts as enabled only if the main
                                            // board is enabled and both firmware checks passed.
                                            exInfo.bEnabled = ldpLastUploadedPanelInfo.bEnabled && exInfo.bVersionOK;

                                            GetExtPanelInfos().Add(exInfo.IdHardware, exInfo);

                                            // The database row is rewritten only for a known
                                            // controller whose stored firmware differs. Its status
                                            // is NONE when disabled, OK when enabled with valid
                                            // main firmware and a non-empty name, and ERRORINDATA
                                            // otherwise.
                                            if (rs815Panel != null && rs815Panel.Info.tFirmware != exInfo.tFirmware)
                                            {
                                                BasePanelInfo db = ServerDatabase.Instance.GetPanelByHardware(GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info.IdNetwork, exInfo.IdHardware);
                                                if (db != null && db.ID > 0)
                                                {
                                                    db.tFirmware = exInfo.tFirmware;
                                                    db.tBootloader = ldpLastUploadedPanelInfo.tBootloader;
                                                    if (!db.bEnabled) db.wStatus = (int)NetworkStatuses.NONE;
                                                    else if (db.bEnabled && ldpLastUploadedPanelInfo.bVersionOK &&
                                                        !String.IsNullOrEmpty(exInfo.tFirmware))
                                                    {
                                                        db.wStatus = (int)NetworkStatuses.OK;
                                                    }
                                                    else
                                                    {
                                                        db.wStatus = (int)NetworkStatuses.ERRORINDATA;
                                                    }
                                                    ServerDatabase.Instance.UpdatePanelOnly(db, true);
                                                }
                                            }


                                            RILShared.RILCommonDebug.DBG(" - Panel: " + exInfo.wACType.ToString() + " - " + exInfo.IdHardware.ToString());
                                            RILShared.RILCommonDebug.DBG(string.Format("{0}{1}", "Added panel: ", string.Format("IdEx{0}_wACType{1}_",
                                                        exInfo.IdHardware, exInfo.wACType.ToString())));

                                        }
                                    }

                                    // An enabled extension controller missing from this reply is
                                    // marked ERRORINDATA and saved.
                                    foreach (var ex in GetPanelsById().Values.Where(p => p.Info.bEnabled && p.Info.Is825 == false))
                                    {
                                        PanelExt825Info inf = null;
                                        GetExtPanelInfos().TryGetValue(ex.Info.IdHardware, out inf);
                                        if (inf == null)
                                        {
                                            ex.Info.wStatus = (int)NetworkStatuses.ERRORINDATA;
                                            ServerDatabase.Instance.UpdatePanelStatus(ex.Info);
                                        }
                                    }
                                }

                                ((Ac825PanelInfo)ldpLastUploadedPanelInfo).ExtensionanelExt825 = GetExtPanelInfos().Values.ToArray();

                                // The main board's hardware code is the low 3 bits of body + 35.
                                // If it is invalid, a reset event is flagged when the AC type or
                                // IO board flag differs from the current info.
                                if (!msgLastCommand.ValidUploadDataHardware((int)(c[iBodyIndex + 35] & 0x7), 0, ldpLastUploadedPanelInfo))
                                {
                                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(ldpLastUploadedPanelInfo,
                                        NetworkBase.eWrongUploadDataType.PanelHardware, (c[iBodyIndex + 35] & 0x07).ToString(), "", 0);
                                    //Reset report
                                    bResetEvent = panel.Info.wACType != ldpLastUploadedPanelInfo.wACType ||
                                        panel.Info.wIODOBoardExist != ldpLastUploadedPanelInfo.wIODOBoardExist;
                                }
                            }
                            // This block only writes protocol traces. Its exceptions are caught
                            // and traced, so a trace failure cannot stop the reply from being
                            // applied.
                            try
                            {
                                RILShared.RILCommonDebug.ProtocolTracing("Panel: " + Info.ID + " Parameters: " + ldpLastUploadedPanelInfo.wACType.ToString() +
                                    " (" + c[iBodyIndex + 35].ToString() + ") ");
                                data = new byte[16];
                                c.CopyTo(iBodyIndex, data);
                                RILShared.RILCommonDebug.ProtocolTracing("Panel Firmware: " + ldpLastUploadedPanelInfo.tFirmware +
                                    " (" + ByteBuffer.ByteArrToString(data) + ") ");
                                // The bootloader bytes are re-read with the same length rule as
                                // above, so the trace shows the raw field next to the parsed text.
                                if (iBodyLength == 20)
                                {
                                    //Boot (8 bytes) sample 5200 52D0
                                    data = new byte[8];
                                    c.CopyTo(iBodyIndex, data);

                                }
                                else
                                {
                                    //Boot (8 bytes) sample 0ADE 00D3
                                    data = new byte[16];
                                    c.CopyTo(iBodyIndex + 16, data);
                                }
                                RILShared.RILCommonDebug.ProtocolTracing("Panel Boot Loader: " + ldpLastUploadedPanelInfo.tBootloader +
                                    " (" + ByteBuffer.ByteArrToString(data) + ") ");

                                RILShared.RILCommonDebug.ProtocolTracing("DoublePanel: " + ldpLastUploadedPanelInfo.bDoublePanel +
                                    " (" + c[7 + iMessageIndex].ToString() + ") ");

                                data = new byte[3];
                                c.CopyTo(iBodyIndex + 32, data);
                                RILShared.RILCommonDebug.ProtocolTracing("Event Number: " + ldpLastUploadedPanelInfo.iEventNum +
                                    " (" + ByteBuffer.ByteArrToString(data) + ") ");

                                // The extension walk is repeated for tracing with its own id
                                // counter, using the same start at 2 and step of one per entry.
                                int newPanelId = 1;
                                if (ldpLastUploadedPanelInfo.tFirmware.Length > 0 && !bFirmwareError && !panel.IsUploadRequested())
                                {
                                    for (int i = 0; i < 16 * 6; i += 6)
                                    {
                                        newPanelId++;
                                        if (c[iBodyIndex + 36 + i] > 0)
                                        {
                                            PanelExt825Info exInfo = new PanelExt825Info();
                                            exInfo.IdHardware = newPanelId;
                                            RILShared.RILCommonDebug.ProtocolTracing("" + newPanelId);
                                            exInfo.wACType = ToAcType(c[iBodyIndex + 36 + i] & 0x07);
                                            RILShared.RILCommonDebug.ProtocolTracing("Extend. Panel Type: " + exInfo.wACType.ToString() +
                                                " (" + c[iBodyIndex + 36 + i].ToString() + ") ");
                                            exInfo.bDoublePanel = (((c[iBodyIndex + 36 + i] & 0xF0) >> 4) == 3);
                                            RILShared.RILCommonDebug.ProtocolTracing("DoublePanel: " + exInfo.bDoublePanel.ToString() +
                                                " (" + c[iBodyIndex + 36 + i].ToString() + ") ");
                                            data = new byte[6];
                                            c.CopyTo(iBodyIndex + 37 + i, data, 5);
                                            exInfo.tFirmware = Encoding.ASCII.GetString(data);
                                            exInfo.tFirmware = exInfo.tFirmware.Substring(0, exInfo.tFirmware.Length - 1);//del DOS format (0D)
                                            RILShared.RILCommonDebug.ProtocolTracing("Panel Firmware: " + exInfo.tFirmware +
                                                    " (" + ByteBuffer.ByteArrToString(data) + ") ");
                                        }

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                RILShared.RILCommonDebug.ProtocolTracing("Error: " + ex.Message + " - log in Errorlog.txt ");
                            }

                            byte[] dataFirmwareAc825All = null;
                            // The ticket is always reset here and is set again only from a
                            // non-zero 16-byte field.
                            ticket = null;
                            // A full reply takes the 16 bytes at body + 133 as the ticket. A
                            // bootloader-only reply with an upload requested takes them from body
                            // + 36 instead. An all-zero field leaves the ticket null.
                            if (c[iMessageIndex + 4] == Ac825ControlMessage.ReplyLengthWithFirmware)
                            {
                                dataFirmwareAc825All = c.GetArray(iBodyIndex + 133, 16);
                                ticket = ByteBuffer.IsArrayUniform(dataFirmwareAc825All, 0) ? null : dataFirmwareAc825All;
                            }
                            else if (c[iMessageIndex + 4] == Ac825ControlMessage.ReplyLengthBootloaderOnly && panel.IsUploadRequested())
                            {
                                dataFirmwareAc825All = c.GetArray(iBodyIndex + 36, 16);
                                ticket = ByteBuffer.IsArrayUniform(dataFirmwareAc825All, 0) ? null : dataFirmwareAc825All;
                            }
                        }

                        // When an upload is needed or firmware failed and a DoublePanelMessage
                        // heads the queue, that linked message is finished as failed. The reply is
                        // dropped before the panel info is replaced.
                        if (panel.IsUploadRequested() | bFirmwareError)
                        {
                            BaseAc825ProtocolMessage lastFirmwareMessage = panel.PeekMessage();
                            if (lastFirmwareMessage is DoublePanelMessage)
                            {
                                HandleLinkedMessageFinished(false, (LinkedMessage)lastFirmwareMessage, panel);
                                c.ClearBuffer();
                                ContinuePooling(true);
                                RILShared.RILCommonDebug.DBG("It is expected only one message CURRENTPANELCONFIG");
                                return;
                            }
                        }

                        //Update information

                        Boolean bEn8xx = ldpLastUploadedPanelInfo.bEnabled;
                        // A panel already in firmware-in-progress keeps its status and database
                        // row. Otherwise the status is recomputed: firmware-in-progress on a
                        // firmware error, else GetPanelStatus.
                        if (ldpLastUploadedPanelInfo.wStatus != (int)NetworkStatuses.FIREMWAREINPROGRESS)
                        {
                            ldpLastUploadedPanelInfo.wStatus = bFirmwareError ? (byte)NetworkStatuses.FIREMWAREINPROGRESS : GetPanelStatus(ldpLastUploadedPanelInfo, false);
                            // The enabled flag survives only with a valid version; a bad version
                            // also blanks the stored firmware name.
                            ldpLastUploadedPanelInfo.bEnabled = ldpLastUploadedPanelInfo.bEnabled && ldpLastUploadedPanelInfo.bVersionOK;

                            if (!ldpLastUploadedPanelInfo.bVersionOK || bFirmwareError)
                            {
                                ldpLastUploadedPanelInfo.tFirmware = "";
                            }

                            // The row is rewritten when any listed condition holds. These are
                            // config-mode saving, a change of the enabled flag, a new-panel
                            // initialise, a reset event, or a database row that is enabled or OK.
                            BasePanelInfo bpi = ServerDatabase.Instance.GetPanelsById(ldpLastUploadedPanelInfo.ID);
                            if ((bCheckConfigMode || bEn8xx != ldpLastUploadedPanelInfo.bEnabled) || bUpdateRequired || bResetEvent
                                || bpi.bEnabled || bpi.wStatus == (int)NetworkStatuses.OK)
                            {
                                // The written status is firmware-in-progress on error, the
                                // controller's current status when enabled, and NONE when
                                // disabled.
                                ldpLastUploadedPanelInfo.wStatus = bFirmwareError ? (byte)NetworkStatuses.FIREMWAREINPROGRESS :
                                    (ldpLastUploadedPanelInfo.bEnabled ? panel.Info.wStatus : (byte)NetworkStatuses.NONE);
                                ServerDatabase.Instance.UpdatePanel(ldpLastUploadedPanelInfo, true, true);
                            }

                        }
                        // From here the controller works with the freshly parsed info, including
                        // its extension list and event number.
                        panel.Info = ldpLastUploadedPanelInfo;

                        // A zero byte at body + 132 queues a broadcast SETUSER download for the
                        // panel, marks the main board for saving and switches to configuration
                        // mode. The log records that a DIP change is needed.
                        if (c.GetArray(iBodyIndex + 132, 1)[0] == 0)
                        {
                            DownloadInfo message = new DownloadInfo();

                            message.eCommand = AC215Commands.SETUSER;
                            message.IdPanel = ldpLastUploadedPanelInfo.ID;
                            message.IdNetwork = Info.ID;
                            message.IdRecord = ldpLastUploadedPanelInfo.ID;
                            message.iTemp1 = BroadcastAddress;

                            AddMessage(message);

                            GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].SetSaveRequested(true);
                            AddConfigurationModeAC825(true);

                            RILShared.RILCommonDebug.DBG(String.Format(
                           "Needs to change DIP: Device {0}, Panel {1}", Info.ID, ldpLastUploadedPanelInfo.tDesc));
                        }

                        // The event number and full-upload count passed on are read from the info
                        // that was just assigned.
                        RaiseAnswerFirmVer(panel, msgLastCommand,
                            ldpLastUploadedPanelInfo, bCheckConfigMode,
                            panel.Info.iEventNum, panel.Info.iFullUploadNum);

                        break;

                    case AC215Commands.ANSWERFIRMWAREACK:

                        // The first body byte is stored on the last command as its firmware-ack
                        // state, and the notification is raised before the value is checked. An
                        // undefined value is still raised and then reported.
                        eFirmwareAck ack = (eFirmwareAck)c[iBodyIndex];
                        ((PF6kPXcd3YDFsUMp4Lc.FirmwareAckMessage)msgLastCommand).SetAckState(ack);
                        RILShared.RILCommonDebug.DBG("Read firmware ack : " + ack.ToString());
                        RaiseAnswerFirmware(panel, msgLastCommand, ack);

                        if (!Enum.IsDefined(typeof(eFirmwareAck), c[iBodyIndex]))
                        {
                            NetworkBase.ReceivingUnsuitablePanelInformationMessages(panel.BaseInfo,
                                NetworkBase.eWrongUploadDataType.AnswerFirmwareAck, c[iBodyIndex].ToString(), "", 0);
                        }
                        break;

                    // The hex-file answer stores the ack state the same way. The request is
                    // dequeued only when ANSWERHEXFILEEXT was its expected answer, and the main
                    // board's status save is deferred.
                    case AC215Commands.DOWNLOADHEXFILEEXT:
                        ((FirmwareCommands.FirmwareAckMessage)msgLastCommand).SetAckState((eFirmwareAck)c[iBodyIndex]);
                        if (!Enum.IsDefined(typeof(eFirmwareAck), c[iBodyIndex]))
                        {
                            NetworkBase.ReceivingUnsuitablePanelInformationMessages(panel.BaseInfo,
                                NetworkBase.eWrongUploadDataType.DownloadHEXfileAC825Extensions, c[iBodyIndex].ToString(), "", 0);
                        }

                        if (msgLastCommand.ExpectedResponse == AC215Commands.ANSWERHEXFILEEXT)
                        {
                            panel.Delete(msgLastCommand);
                        }

                        GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].DeferStatusSave();
                        break;

                    case AC215Commands.ACTIVATEFIRMWARELACK:

                        // The body gives the extension's hardware id, then the result code.
                        int exid = c[iBodyIndex];
                        eProgramAC825Extensions exp = (eProgramAC825Extensions)c[iBodyIndex + 1];

                        int iDevice;
                        String sRes = "";

                        iDevice = 0;
                        Ac825PanelController extPanel = null;
                        GetPanelsById().TryGetValue(exid, out extPanel);
                        // For an unknown extension a temporary controller with a default
                        // description is built so the result can be reported. It is not added to
                        // GetPanelsById().
                        if (extPanel == null || extPanel.Info == null || extPanel.Info.ID == 0)
                        {
                            PanelExt825Info extInfo = new PanelExt825Info();
                            extInfo.IdHardware = exid;
                            extInfo.IdNetwork = Info.ID;
                            extInfo.SetDefaultDescription();
                            extPanel = new Ac825PanelController(extInfo, new NetworkInfoGetter<Ac825NetworkInfo>(GetNetworkInfo2));
                        }

                        String sEpilog = String.Empty;

                        // UPDATE_SUCCESS and the two failure codes get result text, and
                        // UPDATE_ERROR adds the retry hint. Any other code is reported and leaves
                        // the result text empty.
                        switch (exp)
                        {
                            case eProgramAC825Extensions.UPDATE_SUCCESS:
                                sRes = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strSucceed;
                                break;
                            case eProgramAC825Extensions.UPDATE_FAIL:
                            case eProgramAC825Extensions.UPDATE_ERROR:
                                {
                                    sRes = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strFailed;
                                    sEpilog = (c[iBodyIndex + 1] == (int)eProgramAC825Extensions.UPDATE_ERROR ?
                                        Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strTry_again : Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strYou_must_to_turn_off_before_the_pressing_of_theOKand_turn_on_after_the_pressing);
                                }
                                break;
                            default:
                                NetworkBase.ReceivingUnsuitablePanelInformationMessages(panel.BaseInfo, NetworkBase.eWrongUploadDataType.AnswerFirmwareAck, c[iBodyIndex + 1].ToString(), "", 0);
                                break;
                        }
                        // The form entry uses the extension's description for both text columns
                        // and device 0.
                        ServerDatabase.Instance.InsertMessageForm(Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strUpgradeFirmware + " - " + sRes,
                            Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strUpgradeFirmware + " - " + sRes,
                            extPanel.Info.tDesc, extPanel.Info.tDesc, sEpilog, sEpilog, iDevice);
                        RaiseFirmwareAc825ExtensionsState(extPanel, c[iBodyIndex + 1], msgLastCommand);

                        // Online status is set only for a controller with a database id, and is
                        // online only on UPDATE_SUCCESS.
                        if (extPanel != null && extPanel.Info != null && extPanel.Info.ID > 0)
                        {
                            SetPanelOnlineStatus(GetPanelsById()[exid], (c[iBodyIndex + 1] == (Byte)eProgramAC825Extensions.UPDATE_SUCCESS));
                        }

                        // Events and immediate status polling are switched back on for the main
                        // board after any activation result.
                        GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].NoEvents = false;
                        GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].StatusImmediatelyEnable();

                        if (msgLastCommand.ExpectedResponse == AC215Commands.ACTIVATEFIRMWARELACK)
                        {
                            panel.Delete(msgLastCommand);
                        }
                        break;

                    // The events reply carries panel status data followed by up to four event
                    // records. Config-mode refresh is assumed until a check clears it, and dlMes
                    // holds any reply built from a configuration-mode event.
                    case AC215Commands.NONFILTEREDEVENTS:

                        bool bRefreshConfigMode = true;
                        BaseAc825ProtocolMessage dlMes = null;

                        try
                        {
                            byte[][] rxEventNums = new byte[4][];
                            byte[][] rxDataCRCs = new byte[4][];

                            // The status area is the first 322 body bytes. Event record i starts
                            // at body offset 323 + 36i with a 3-byte number and a 32-byte hash, so
                            // i = 3 starts at 431 and ends by 467.
                            int LocalEvents = 323;
                            int iEventsBufferLength = 322;
                            byte[] arrReceivedEventsBuffer = new byte[iEventsBufferLength];
                            c.CopyTo(iBodyIndex, arrReceivedEventsBuffer);
                            int iEventsPacketsCount = 0;
                            EventPanelInfo eventPanelInfo = null;
                            RILShared.RILCommonDebug.DBG("Message:\n" + RILShared.RILCommonDebug.ConvertCommand(arrReceivedEventsBuffer));

                            // Each enabled controller takes its own slice of the status area; byte
                            // 17 of that slice is checked as a hardware code.
                            foreach (Ac825PanelController item in GetPanelsById().Values.Where(p => p.Info.bEnabled))
                            {
                                byte[] received = item.ExtractPanelStatus(arrReceivedEventsBuffer);

                                // Hardware checks apply only to enabled extensions with bootloader
                                // and firmware known, status OK or ERRORINDATA, and the main board
                                // OK.
                                if (!item.Info.Is825 && item.Info.bEnabled && item.Info.tBootloader.Length > 0 && item.Info.tFirmware.Length > 0 &&
                                    (item.Info.wStatus == (int)NetworkStatuses.ERRORINDATA || item.Info.wStatus == (int)NetworkStatuses.OK) &&
                                    GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info.wStatus == (int)NetworkStatuses.OK)
                                {
                                    // A zero hardware code marks the extension ERRORINDATA. An
                                    // invalid code does the same, sets its firmware-update flag
                                    // and is reported.
                                    if (received[17] == 0)
                                    {
                                        item.Info.wStatus = (int)NetworkStatuses.ERRORINDATA;
                                        ServerDatabase.Instance.UpdatePanelStatus(item.Info);
                                    }
                                    else if (!msgLastCommand.ValidUploadDataHardware((int)received[17], 0, item.Info))
                                    {
                                        item.Info.wStatus = (int)NetworkStatuses.ERRORINDATA;
                                        ServerDatabase.Instance.UpdatePanelStatus(item.Info);
                                        item.SetFirmwareUpdateDone(true);
                                        NetworkBase.ReceivingUnsuitablePanelInformationMessages(item.Info,
                                            NetworkBase.eWrongUploadDataType.PanelHardware, received[17].ToString(), "", 0);
                                    }
                                    else
                                    {
                                        // Got the Expected Panel family: recover if needed after Type mismatch indication.
                                        eACType wActual = item.Info.wACType;
                                        if (wActual != item.Info.wACType && item.Info.wStatus == (int)NetworkStatuses.OK)
                                        {
                                            if (!item.IsFirmwareUpdateDone())
                                            {
                                                item.SetFirmwareUpdateDone(true);
                                                var e = new XmlEnumerator("ePanelSystemType");

                                                string wActualvalue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strPanel_type_is
                                                    + " - " + e.ValueByEnum((int)item.Info.wACType);
                                                ServerDatabase.Instance.InsertMessageForm(
                                                    Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strWrongConfiguration,
                                                    Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.GetEngByName(
                                                    "strConfigurationOfTheExtensionBoardIsNotCompatibleWithTheMainBoardTheCorrespondingConfigurationWillBeUploadedFromScratch"
                                                    ),
                                                    wActualvalue,
                                                        Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.GetEngByName(
                                                        "strTheReadingWillBeExecutedFromScratchTryAfterAWhile"
                                                    ),
                                                    item.Info.tDesc, item.Info.tDesc, item.Info.ID);
                                            }
                                            item.Info.wStatus = (int)NetworkStatuses.ERRORINDATA;
                                            ServerDatabase.Instance.UpdatePanelStatus(item.Info);
                                        }
                                        else if (wActual == item.Info.wACType && item.Info.wStatus == (int)NetworkStatuses.ERRORINDATA)
                                        {
                                            item.Info.wStatus = (int)NetworkStatuses.OK;
                                            ServerDatabase.Instance.UpdatePanelStatus(item.Info);
                                            item.SetFirmwareUpdateDone(false);
                                        }
                                    }
                                }
                                // Status events are raised only on a change, and the new data is
                                // stored afterwards so the next reply is compared with this one.
                                if (item.IsStatusChanged(received))
                                {
                                    RaiseAnswerEvents(item, received, new byte[0][], 0, new byte[0][], -1, null);
                                }
                                item.StoreFirmwareData(received);
                            }

                            // List all valid events received:

                            for (int i = 0; i < 4; i++)
                            {

                                // The bound test stops the scan if a record would pass offset 472.
                                int iNextEventLocalIndex = LocalEvents + i * 36;

                                if (iNextEventLocalIndex + 36 > 472)
                                {
                                    RILShared.RILCommonDebug.DBG(String.Format("Length {0} vs {1} from {2}",
                                        10, iNextEventLocalIndex + 36, iMessageIndex));
                                    bRefreshConfigMode = false;
                                    break;
                                }
                                byte[] tempEventNum = new byte[3];
                                c.CopyTo(iBodyIndex + iNextEventLocalIndex, tempEventNum);

                                // An all-zero event number marks an empty record. It is skipped
                                // and config mode is not refreshed.
                                if (ByteBuffer.IsArrayUniform(tempEventNum, 0))
                                {
                                    RILShared.RILCommonDebug.DBG("EventNum is zero");
                                    bRefreshConfigMode = false;
                                    continue;
                                }
                                rxEventNums[i] = tempEventNum;

                                RILShared.RILCommonDebug.DBG(String.Format("EventNumber {0}",
                                    RILShared.RILCommonDebug.ConvertCommand(tempEventNum)));


                                byte[] tempSessionHash = new byte[32];
                                c.CopyTo(iBodyIndex + iNextEventLocalIndex + 3, tempSessionHash);

                                // A hash that is all BroadcastAddress or all 0xDD is logged as
                                // erased. Its number is kept but its hash is not, so that record
                                // raises no event later.
                                if (ByteBuffer.IsArrayUniform(tempSessionHash, BroadcastAddress) ||
                                    ByteBuffer.IsArrayUniform(tempSessionHash, 0xDD))
                                {
                                    RILShared.RILCommonDebug.DBG("Session Hash is ERASED");
                                }
                                else if (ByteBuffer.IsArrayUniform(tempSessionHash, 0))
                                {
                                    RILShared.RILCommonDebug.DBG("EM is Battery empty. Event cannot store.");
                                    bRefreshConfigMode = false;
                                    break;
                                }

                                else
                                {
                                    rxDataCRCs[i] = tempSessionHash;
                                    RILShared.RILCommonDebug.DBG("SessionHash[" + i.ToString() + "]: " +
                                        RILShared.RILCommonDebug.ConvertCommand(tempSessionHash));
                                }
                                // The count includes records whose hash was erased, since only a
                                // valid number is needed to be counted.
                                ++iEventsPacketsCount;
                            }

                            // Events are handled only for a known panel with at least one counted
                            // record and at least one stored hash. Otherwise the main board is
                            // flagged as having no events.
                            if (panel != null && iEventsPacketsCount > 0)
                            {
                                if (rxDataCRCs.Any(ev => ev != null))
                                {
                                    // configurationModeActive is false unless the event handler
                                    // has a stop requested; in that case it is true when downloads
                                    // exist for this network.
                                    configurationModeActive = false;
                                    if (PanelEventHandler.GetInstance().GetStopRequested())
                                    {
                                        configurationModeActive = ServerDatabase.Instance.GetDownloadsExistsByNetwork(Info.ID);
                                    }
                                    // Records are handled from the last to the first, so record 0
                                    // is processed last.
                                    for (int i = rxEventNums.Length - 1; i >= 0; i--)
                                    {
                                        if (rxEventNums[i] != null)
                                        {
                                            // A zero byte is put in front of the 3 event-number
                                            // bytes and read big-endian.
                                            byte[] tmpForEventNum = new byte[] { 0 };
                                            byte[] b4EventNumI = tmpForEventNum.Concat(rxEventNums[i]).ToArray();
                                            RILShared.RILCommonDebug.DBG(String.Format("EventNum[{0}] {1}", i, RILShared.RILCommonDebug.ConvertCommand(b4EventNumI)));
                                            if (BitConverter.IsLittleEndian) { Array.Reverse(b4EventNumI); }
                                            // The hardware id packs bits 7–6 of hash byte 2 into
                                            // bits 6–5, bits 7–6 of byte 3 into bits 4–3, and bits
                                            // 7–5 of byte 4 into bits 2–0. For example, bytes
                                            // 0x40, 0x80 and 0x60 give 0x20 | 0x10 | 0x03 = 51.
                                            int IdHard = (rxDataCRCs[i][2] & 0xC0) >> 1 | (rxDataCRCs[i][3] & 0xC0) >> 3 | (rxDataCRCs[i][4] & 0xE0) >> 5;
                                            RILShared.RILCommonDebug.DBG(String.Format("IdHardware [{0}]", IdHard));
                                            // Id 0 has no controller, so the record is skipped and
                                            // config mode is not refreshed.
                                            if (IdHard == 0)
                                            {
                                                RILShared.RILCommonDebug.DBG("Error, event with disabled Door found");
                                                bRefreshConfigMode = false;
                                                continue;
                                            }
                                            Ac825PanelController sa = null;
                                            if (GetPanelsById().TryGetValue(IdHard, out sa))
                                            {
                                                // Events are raised only for an enabled controller
                                                // whose firmware-update flag is clear.
                                                if (sa != null && !sa.IsFirmwareUpdateDone() && sa.Info.bEnabled)
                                                {
                                                    BasePanelInfo rs = sa.Info;

                                                    byte[][] rxDataCRC = new byte[1][];
                                                    byte[][] rxEvent = new byte[1][];
                                                    rxDataCRC[0] = rxDataCRCs[i];
                                                    rxEvent[0] = rxEventNums[i];
                                                    int iEventNum = BitConverter.ToInt32(b4EventNumI, 0);
                                                    // Only record 0 can be a configuration-mode event,
                                                    // by the config-mode event number or by hash byte 5.
                                                    // ParseEvent then builds dlMes, which is sent in
                                                    // finally, and fills eventPanelInfo.
                                                    if (i == 0 && (iEventNum == Ac825PanelInfo.EventNumConfigMode || EventPanelInfo.IsConfigurationModeEvent(rxDataCRC[0][5])))
                                                    {
                                                        dlMes = ParseEvent(sa, rxDataCRCs[i], c, iMessageIndex, ref eventPanelInfo);
                                                        RILShared.RILCommonDebug.DBG(String.Format("Network {0} {1} Ac825RequestDownload IdMessage {2}", Info.ID, Info.tDesc, dlMes.MessageId));
                                                    }
                                                    // Each event is raised separately with a one-element
                                                    // array. Since record 0 is last, eventPanelInfo is
                                                    // still null for any records raised before it.
                                                    RaiseAnswerEvents(sa, null, rxDataCRC, iEventNum, rxEvent, configurationModeActive ? 1 : 0, eventPanelInfo);
                                                    // The controller's info is set back to the object it
                                                    // held before RaiseAnswerEvents.
                                                    sa.Info = rs;
                                                    GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].NoEvents = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    bRefreshConfigMode = false;
                                    RILShared.RILCommonDebug.DBG("No events!");
                                    GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].NoEvents = true;
                                }
                            }
                            else
                            {
                                bRefreshConfigMode = false;
                                RILShared.RILCommonDebug.DBG("No events!");
                                GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].NoEvents = true;
                            }

                        }
                        catch (Exception e)
                        {
                            // A failed parse is logged and stops the config-mode refresh; the
                            // finally block still replies.
                            bRefreshConfigMode = false;
                            RILShared.RILCommonDebug.DBG("Error: something wrong with (Ac825NonFilteredEventsMessage)msg; AC215Commands.NONFILTEREDEVENTS in CP");
                            RILShared.RILCommonDebug.ErrorLog(e, true);
                        }
                        finally
                        {
                            if (!bRefreshConfigMode)
                            {
                                RILShared.RILCommonDebug.DBG("Panel.Info.wStatus=(int)NetworkStatuses.NONE");
                            }
                            // The panel becomes OK after any events reply unless it is in a
                            // firmware-in-progress, no-licenses or locked-by-user status.
                            if (panel != null && panel.Info.wStatus != (int)NetworkStatuses.FIREMWAREINPROGRESS
                                && panel.Info.wStatus != (int)NetworkStatuses.FIRMWAREINPROGRESS
                                && panel.Info.wStatus != (int)NetworkStatuses.NOLICENSES
                                && panel.Info.wStatus != (int)NetworkStatuses.LOCKEDBYUSER)
                            {
                                panel.Info.wStatus = (int)NetworkStatuses.OK;
                            }
                            // When the panel expects an answer, a reply is sent after 100 ms. It
                            // is dlMes from a configuration-mode event, or else a ResetMessage
                            // built from the packet's message-number byte. Its kind is the low
                            // nibble of byte 7 and its flags are bit 0x10 of byte 7.
                            if (c.AnswerRequired)
                            {
                                Thread.Sleep(100);
                                if (dlMes == null) dlMes = new ResetMessage(c[iMessageIndex + 9 + (c.bEventByffer ? 6 : 0)], 1, Ac825PanelInfo.IdHardware825);
                                dlMes.SetKind((ChannelMode)(c[iMessageIndex + 7] & 0x0F));
                                dlMes.SetFlags((AcTypeCode)(c[iMessageIndex + 7] & 0x10));
                                SendProtocolMessage(dlMes);
                            }
                        }
                        break;

                    // The device number is 3 body bytes, big-endian. For example, 01 02 03 gives
                    // 66051, which is passed to RequestFullUpload.
                    case AC215Commands.ACTIVATEBUSOUTLINE:
                        int iDeviceNumber = 0;
                        for (int i = 0; i < 3; i++)
                        {
                            iDeviceNumber = iDeviceNumber << 8;
                            iDeviceNumber += c[iBodyIndex + i];
                        }
                        RequestFullUpload(iDeviceNumber);
                        break;

                    case AC215Commands.CURRENV14BUSCONFIGURATION:
                        break;

                    // The 6 key bytes are handed to the last command's CheckResponse, and the main
                    // board's status save is deferred.
                    case AC215Commands.ANSWERFIRMWAREKEY:
                        byte[] arrKey = new byte[6];
                        c.CopyTo(iBodyIndex, arrKey);
                        ((PyeAdKcUledHbtoWvpB)msgLastCommand).CheckResponse(arrKey);
                        GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].DeferStatusSave();
                        break;

                    // Unless a firmware activation result is awaited, the log-removed notice is
                    // answered with a status query. The query carries the packet's message number
                    // and channel bits and is sent with SendMessage.
                    case AC215Commands.NFE_LOGREMOVED:
                        if (msgLastCommand.ExpectedResponse != AC215Commands.ACTIVATEFIRMWARELACK)
                        {
                            PanelStatusQueryMessage msgACK = new PanelStatusQueryMessage(c[iMessageIndex + 9 + (c.bEventByffer ? 6 : 0)], 1, Ac825PanelInfo.IdHardware825);
                            msgACK.SetKind((ChannelMode)(c[iMessageIndex + 7] & 0x0F));
                            msgACK.SetFlags((AcTypeCode)(c[iMessageIndex + 7] & 0x10));
                            SendMessage(msgACK);
                        }
                        break;

                    case AC215Commands.NACK: //ERROR IN DELIVERY

                        string tryRebootValue = null;
                        // The first body byte is the error number, mapped below to resource text.
                        // The second byte is read inside the try and logged with it.
                        int iErrorNumber = Convert.ToInt32(c[iBodyIndex]);
                        int itErrorPanel = 0;
                        bool bErrorOK = false;
                        try
                        {
                            itErrorPanel = Convert.ToInt32(c[iBodyIndex + 1]);

                            switch (iErrorNumber)
                            {
                                case 1:
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strUnknownCommandError;
                                    break;
                                case 2:
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strWrongInputParameters;
                                    break;
                                case 3:
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strGeneralSystemMalfunction;
                                    break;
                                case 4:
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strFileOpenError;
                                    break;
                                case 5:
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strRefusedConnection;
                                    break;
                                case 8:
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strNoExternalConnection;
                                    break;
                                case 12:
                                    // Error 12 with a second byte of 18 is the only NACK accepted.
                                    bErrorOK = itErrorPanel == 18;
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strFutureErrorWithoutDescription + iErrorNumber;
                                    break;
                                case 13:
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strNotProgrammedDefaultMode;
                                    break;
                                case 14:
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strExecutionSystemError;
                                    break;

                                default:
                                    tryRebootValue = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strFutureErrorWithoutDescription + iErrorNumber;
                                    break;
                            }

                            // An accepted NACK resets NackCount, and the activation request is
                            // dequeued if that was what was awaited. Any other NACK is written to
                            // the error log with the command name.
                            if (bErrorOK)
                            {
                                RILShared.RILCommonDebug.DBG("NACK accepted");
                                msgLastCommand.NackCount = 0;
                                if (msgLastCommand.ExpectedResponse == AC215Commands.ACTIVATEFIRMWARELACK)
                                {
                                    panel.Delete(msgLastCommand);
                                }
                            }
                            else
                            {
                                RILShared.RILCommonDebug.ErrorLog(new Exception(
                                    Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strExecutionSystemProblemWithHardware +
                                    String.Format(" {0}: {1} ({2})", msgLastCommand.Command.ToString(), tryRebootValue, itErrorPanel)), true);
                            }

                        }
                        catch (Exception)
                        {
                            RILShared.RILCommonDebug.ErrorLog(new Exception(
                                Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strUnknownError2 + String.Format(" {0}", tryRebootValue)), true);
                        }
                        finally
                        {
                            // More than two consecutive NACKs mark the panel ERRORINDATA and reset
                            // its state. An accepted NACK has already reset the count to 0.
                            if (msgLastCommand.NackCount > 2)
                            {
                                panel.Info.wStatus = (int)NetworkStatuses.ERRORINDATA;
                                panel.ResetPanelState(false);
                            }
                        }

                        break;

                    case AC215Commands.LOGPROTOCOLMESSAGE:
                        // Logging receives the packet and body positions with the computed body
                        // length.
                        LogProtocolMessage(c, iBodyIndex, iBodyLength, iMessageIndex);
                        break;
                    }

                    // Every command that passed the header checks ends here, including undefined
                    // ones. The buffer is cleared and the main buffer keeps polling.
                    c.ClearBuffer();
                    if (c.IsMainBuffer) { ContinuePooling(true); }

                }
            }
            catch (Exception e)
            {
                // On any exception the buffer is not cleared. The main buffer resumes polling with
                // false and the error is traced with the network id.
                RILShared.RILCommonDebug.ErrorLog(e, true);
                if (c.IsMainBuffer) { ContinuePooling(false); }
                RILShared.RILCommonDebug.ProtocolTracing(ePROTOCOL_TRACING.ERROR.ToString() + ". Panel:" + Info.ID + " Message: " + e.Message);

            }

        }
    }
}
