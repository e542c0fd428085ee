/*
 * Manages the panel's event download and outgoing commands. During a full upload it steps the
 * panel's event-buffer position, checks event indices that arrive as 2- or 3-byte big-endian
 * values, and sends frames and then waits on a shared answer signal. It also turns queued
 * DownloadInfo records into protocol messages, using the server database to fill them in.
 * SendWithRetry reads areAnswer, bPassed and bReceiveFault, which it does not set itself except
 * for clearing bReceiveFault. Most methods catch and log exceptions, then return a fallback value:
 * true, -1, false or null.
 */
using System;
using System.Net.Sockets;
using System.Linq;
using System.Text;
using AccessControlNetworks;
using Cards2;
using Employees;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;

namespace PanelProtocol
{
    sealed partial class Ac215PanelMessageReceiver : PanelNetworkBase<BaseAcProtocolMessage, NetworkInfo, Panel, PanelInfo, ByteBuffer>
    {
        /// <summary>
        /// Returns false once it has stepped an active full upload (iFullUploadNum &gt; 0). It
        /// returns true when no full upload is running, or when an exception is thrown before res
        /// is cleared. It calls CompletePanelFullUpload when the position comes back to the
        /// starting point.
        /// </summary>
        private bool AdvanceFullUpload(Panel panel)
        {
            bool res = true;
            try
            {
                if (panel.Info.iFullUploadNum > 0)
                {
                    //--Next event in the ciruclar buffer
                    panel.Info.iEventNum = panel.Info.ValidEventNum(panel.Info.iEventNum + 1);

                    // For example, with iFullUploadNum = 50 the upload completes when iEventNum
                    // reaches 50 or reaches the wrapped value of 51 for this panel type. The
                    // second test covers a position that steps one past the start.
                    if ((panel.Info.iEventNum == panel.Info.iFullUploadNum) || (panel.Info.iEventNum == PanelInfo.ValidEventNum(panel.Info.iFullUploadNum + 1, panel.Info.wACType))) //--Upload done
                    {
                        CompletePanelFullUpload(panel);
                    }
                    // Cleared whether or not the upload just completed, so the caller can only
                    // tell that a step happened, not that it finished. The event-number change is
                    // still raised after completion.
                    res=false;
                    RaiseEventNumChanged(panel, panel.Info.iEventNum, panel.Info.iFullUploadNum);
                }
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception);
            }
            return res;
        }

        /// <summary>
        /// Accepts the panel's reported index when it is 4 or less, which restarts the upload, or
        /// when it is exactly one or two past the stored iEventNum. Any other index is logged and
        /// rejected.
        /// </summary>
        private bool ValidateEventNumber(byte[] data, PanelInfo info, bool immediate)
        {
            var i = ParseEventNumber((byte[])data.Clone());
            var addition = immediate ? 0 : 1;
            // For example, with iEventNum = 10, a non-immediate reply must carry 12 and an
            // immediate one must carry 11.
            var requiredIndex = info.iEventNum + addition + 1;
            var c215EventBufferSize = 4;

            // ParseEventNumber returns -1 on failure, and -1 also falls in this range, so it is
            // accepted.
            if (i <= c215EventBufferSize)//!!! 4 or less means to start upload
                return true;

            if (i > c215EventBufferSize && i == requiredIndex)
                return true;

            RILCommonDebug.DBG(info.tDesc + @" (" + info.IdNetwork + @"-" + info.IdHardware + @") event buffer index error " + i + @" should be" + requiredIndex);
            return false;
        }

        /// <summary>
        /// Reads the 2 or 3 received bytes as an unsigned big-endian number. It left-pads them with
        /// zeros to 4 bytes and reverses them on little-endian hosts so that BitConverter reads the
        /// most significant byte first.
        /// </summary>
        int ParseEventNumber(byte[] data)
        {
            try
            {
                var bytes = (byte[])data.Clone();
                // For example, {0x01, 0x02} becomes {0,0,1,2}, which is 258, and {0x01, 0x02,
                // 0x03} becomes {0,1,2,3}, which is 66051. Input of 0 or 1 bytes is padded to
                // fewer than 4 bytes, so ToInt32 throws and the method returns -1.
                bytes = bytes.Length == 2 ? new byte[2].Concat(bytes).ToArray() : new byte[1].Concat(bytes).ToArray();
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                return BitConverter.ToInt32(bytes, 0);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception);
            }
            return -1;
        }

        /// <summary>
        /// Handles text arriving from the serial link. It decodes bufIn into a trimmed string, and
        /// when the string contains any of the expectedResponses it empties bufIn and resumes
        /// polling. When nothing matches, it only logs the text.
        /// </summary>
        private void OnDataRead3(object sender, DataReadEventArgs e)
        {
            try
            {
                ReceivedText received = new ReceivedText();
                bufIn.CopyFrom(e.Data);
                received.str = bufIn.GetString().Trim();
                RILCommonDebug.DBG(@"SerialPortReceived " + received.str);
                if (expectedResponses.Any(received.ContainsText))
                {
                    bufIn.ClearBuffer(0);
                    ContinuePooling(true);
                }
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception);
            }
        }
        /// <summary>
        /// Sends one frame and blocks for up to timeout milliseconds (40 s by default) waiting for
        /// areAnswer. It succeeds only if the signal arrives and bPassed is true. A timeout without
        /// a receive fault ends the loop, so the frame is resent only after an invalid header.
        /// </summary>
        private bool SendWithRetry(byte[] data, int timeout = 40000)
        {
            try
            {
                // Reset before the first send so that a signal left over from an earlier exchange
                // is not taken as this frame's answer.
                areAnswer.Reset();
                var attempts = 1;
                while (attempts > 0)
                {
                    if (!conConnection.Connected)
                    {
                        HandleNetworkFailure();
                        return false;
                    }
                    attempts--;
                    // Cleared before each send so that a fault seen here belongs to this attempt.
                    bReceiveFault = false;
                    conConnection.SendData(data, data.Length);

                    // A signalled answer with bPassed false, and no receive fault, returns false
                    // on the next loop check.
                    if (areAnswer.WaitOne(timeout) && bPassed)
                    { return true; }

                    if (bReceiveFault)
                    {
                        if (bLogHeaderErrors)
                            RILCommonDebug.DBG(@"Invalid header received");
                        // Puts back the attempt just used, so an invalid header causes another
                        // send of the same frame.
                        attempts += 1;
                    }
                }
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception);
            }
            return false;
        }

        protected override int GetRetries(BaseAcProtocolMessage message)
        {
            // Status requests, fast firmware requests and messages whose GetPanelId value is 255
            // get a single try. Everything else gets 3.
            return message.Command != AC215Commands.ACG_STATUS && !(message.Command == AC215Commands.P_GET_NETWORK && FastCommand) && message.GetPanelId() != 255 ? 3 : 1;
        }

        private void RaisePanelPassword(Panel panel, BaseAcProtocolMessage message, string s)
        {
            // Copied to a local first so that an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke. The panel, not this receiver, is the sender.
            EventHandler<PanelPasswordEventArgs> handler = panelPasswordHandler;
            if (handler != null)
            {
                handler(panel, new PanelPasswordEventArgs(message, s));
            }
        }

        private void RaiseModemCommand(eModemStatus status)
        {
            var handler = modemCommandHandler;
            if (handler != null)
            {
                handler(this, new ModemCommandEventArgs(status));
            }
        }

        #region Create Command From Download OBJ

        /// <summary>
        /// Builds the message for one queued download. The constructor is chosen by info.eCommand
        /// and filled with records read from ServerDatabase. It returns null when no panel matches,
        /// when the command has no case, when D_SAVE_POSITION finds no slot, or when any step
        /// throws.
        /// </summary>
        BaseAcProtocolMessage CreateCommandMessage(DownloadInfo info, Panel panel = null)
        {
            try
            {
                // Without an explicit panel, the first panel whose wAcNumber equals info.IdPanel
                // is used. Panels are matched by panel number, not by the database ID.
                if (panel == null)
                    panel = GetPanels().Values.FirstOrDefault(xObject => xObject.Info.wAcNumber == info.IdPanel);

                if (panel == null)
                    return null;

                var PanelInfo = panel.Info;


                switch (info.eCommand)
                {
                    #region Configuration

                    case AC215Commands.P_GET_NETWORK:
                        return new FirmwareRequestMessage(info.ID, info.IdNetwork, PanelInfo.IdHardware, true, false);

                    case AC215Commands.D_LED:
                        return new PanelTimeCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware);

                    case AC215Commands.D_SET_UTC_SUMMER_SW:
                        return new PanelStatusCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware);

                    case AC215Commands.D_SET_PANEL_CONFIGURATION:
                        return new PanelPollMessage(info.ID, info.IdNetwork, PanelInfo.IdHardware, true);

                    #endregion

                    #region Doors

                    case AC215Commands.D_DOOR_CONTROL:
                        return new DoorCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware);

                    case AC215Commands.D_SET_DOOR:
                        return new DoorSettingsCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ServerDatabase.Instance.GetDoorById(info.IdRecord));

                    #endregion

                    #region Filters

                    case AC215Commands.D_FILTER_CONFIGURATION:
                        return new FilterCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ServerDatabase.Instance.GetFilterByIdPanel(PanelInfo.ID));

                    #endregion

                    case AC215Commands.D_SET_READER:
                        return new ReaderCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ServerDatabase.Instance.GetReadersForCommand(info.IdPanel));

                    #region Special Day

                    case AC215Commands.D_SET_SPECIAL_DAY:
                        return new HolidayCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ServerDatabase.Instance.GetHolidaysEnabled());
                    #endregion

                    #region Card config
                    case AC215Commands.D_USER_BY_CARD_CONFIGURATION:
                        var card = ServerDatabase.Instance.GetCardByPanel(info.IdRecord, info.IdPanel);
                        // If either slot is zero, iTemp1 overwrites the card slot, even when a
                        // card slot is already stored. The entry is then built with the
                        // three-argument constructor instead of a reader format.
                        if (card.IdCardSlot == 0 || card.IdUserSlot == 0)
                        {
                            card.IdCardSlot = info.iTemp1;
                            return new CardUploadCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware,
                                new CardEntry(card, true, null));
                        }

                        // The reader format is picked by using eCardType as an index. A type
                        // outside the format array throws, and the catch turns that into a null
                        // message.
                        return new CardUploadCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, new CardEntry(card, NetworkBase.GetReaderFormats()[(int)card.eCardType]));

                    case AC215Commands.NDG_SET_CARD_BATCH_CONF:
                        return new CardUploadCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware,
                            new CardEntry(new CardInfo(info.iTemp1, info.ID), true));
                    #endregion

                    case AC215Commands.D_INPUT:
                        return new InputCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ServerDatabase.Instance.GetInputsByPanel(info.IdPanel), PanelInfo);

                    case AC215Commands.D_INPUT_CONFIGURATION:
                        return new InputConfigCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ServerDatabase.Instance.GetInputForCommand(info.iTemp1, info.IdPanel, info.IdRecord), info.iTemp1);

                    #region Links && Booleans && To trigger

                    case AC215Commands.D_LINK_CONFIGURATION:
                        // A positive IdRecord names a stored link. Zero or a negative value means
                        // the source comes straight from iTemp1.
                        var link = info.IdRecord > 0 ? ServerDatabase.Instance.GetLinksPanelById(info.IdRecord) : null;
                        byte sourceId;
                        byte sourceType = 0;
                        byte extraData = 0;
                        if (link != null)
                        {
                            // Expander inputs are offset by 16 above the panel's own inputs. For
                            // example, iTemp1 = 3 becomes 19, and values of 16 or more are left as
                            // they are.
                            if (link.eSourceType == eLinkSorce.INPUT_EXPANDER && info.iTemp1 < 16)
                                info.iTemp1 += 16;
                            sourceId = (byte)link.wSource;
                            // Only filter sources set sourceType. For filters, iTemp1 is replaced
                            // by the source type and the filter number goes into extraData. Other
                            // sources keep sourceType 0 for the count lookup.
                            if (eLinkSorce.FILTER == link.eSourceType)
                            {
                                sourceType = (byte)link.eSourceType;
                                info.iTemp1 = (int)(byte)link.eSourceType;
                                extraData = (byte)link.wSource;
                            }

                        }
                        else
                        {
                            sourceId = (byte)info.iTemp1;
                            // A negative IdRecord carries extra data as its magnitude. For
                            // example, IdRecord = -5 gives extraData 5.
                            if (info.IdRecord < 0)
                                extraData = (byte)-info.IdRecord;
                        }
                        // The link count is taken for this panel's source id and type. iTemp1, as
                        // adjusted above, is passed as the byte argument.
                        return new LinkCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ServerDatabase.Instance.GetLinksPanelCountBySource(info.IdPanel, sourceId, sourceType), (byte)info.iTemp1, extraData);

                    case AC215Commands.D_OUTPUT_CONFIGURATION:
                        return new OutputCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ServerDatabase.Instance.GetOutputForCommand(info.iTemp1, info.IdPanel, info.IdRecord), info.iTemp1);
                    #endregion

                    case AC215Commands.D_DOORS_CONFIGURATION:
                        var doors = ServerDatabase.Instance.GetDoorsByPanel(info.IdPanel);
                        byte interlockBits = 0;

                        // Only the first eight doors fit in the byte. For example, if doors 0 and
                        // 2 are interlocked, interlockBits is 0b101, which is 5.
                        for (int Indx = 0; Indx < 8 && Indx < doors.Length; Indx++)
                        {
                            if (doors[Indx].bInterlock)
                                interlockBits |= (byte)(1 << Indx);
                        }

                        var readersByPanel = ServerDatabase.Instance.GetReadersByPanel(info.IdPanel);
                        var InitInfo = new AntipassEntry[readersByPanel.Length];
                        var pinf = ServerDatabase.Instance.GetPanelsById(PanelInfo.ID);
                        // One entry is built per reader on the panel. Each takes the reader's own
                        // antipass flag and shares the panel-level soft flag and antipass
                        // timezone.
                        for (int Indx = 0; Indx < readersByPanel.Length; Indx++)
                        {
                            InitInfo[Indx] = new AntipassEntry(readersByPanel[Indx].bAntipassEnabled, pinf.bAntipassSoft, pinf.IdTimezoneAntipass);
                        }
                        // Subtracting new DateTime(0), which is DateTime.MinValue, turns the
                        // stored DateTime into a TimeSpan of its ticks. For example, 00:00:30 on
                        // the first day becomes 30 seconds. The PTZ presets come from the runtime
                        // PanelInfo, not from pinf.
                        return new PanelConfigCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, interlockBits, pinf.wEventFilter > 0,
                            InitInfo, pinf.wUSBAlarmRange, pinf.iTimeZoneLocation, pinf.bDayLight, PanelInfo.bPTZpresetCamera1, PanelInfo.bPTZpresetCamera2, pinf.dtCommunicationTimeout - new DateTime(0));

                    case AC215Commands.D_READER_CONFIGURATION:
                        return new ReaderConfigCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ServerDatabase.Instance.GetReaderById(info.IdRecord));

                    case AC215Commands.D_TIMEZONE_VALUE_SECTION:
                        var ztimezone = ServerDatabase.Instance.GetTimezoneById(info.IdRecord);
                        // A lookup that returns an empty timezone (ID 0) still carries the
                        // requested id in the command.
                        if (ztimezone.ID == 0) { ztimezone.ID = info.IdRecord; }

                        var is215 = PanelInfo.Is215((int)PanelInfo.wACType);
                        return new TimezoneCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, ztimezone, info.iTemp1, is215);

                    case AC215Commands.D_USER_CONFIGURATION:
                        var user = ServerDatabase.Instance.GetUserByPanel(info.IdRecord, info.IdPanel);
                        // A user with no employee slot gets a slot-only entry built from iTemp1.
                        // Otherwise the full user record for this panel is sent.
                        return new EmployeeCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, user.iEmpSlot == 0 ? new EmployeeEntry((ushort)info.iTemp1) : new EmployeeEntry(user, info.IdPanel));

                    case AC215Commands.NDG_DEL_EMPLOYEE_DATA:
                        return new EmployeeCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, new EmployeeEntry((ushort)info.iTemp1));
                    case AC215Commands.D_CLEAR_USER:
                        // Collects the employees tied to this download id and panel, and builds
                        // every entry with the false/true flag pair.
                        var employees = ServerDatabase.Instance.GetEmployeesByDownloadId(info.ID, info.IdPanel).Select(p =>
                         {
                             return new EmployeeEntry(p, info.IdPanel, false, true);
                         }).ToList();
                        return new EmployeeCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, employees);

                    case AC215Commands.NDG_EMPLOYEE_BATCH_DEL:
                        var u_ = info.MassIds.Select(t => new EmployeeEntry((ushort)t)).ToList();
                        return new EmployeeCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, u_);

                    case AC215Commands.NDG_DELETE_ALL_CARD:
                        var download = ServerDatabase.Instance.GetCardsByDownloadId(info.ID, info.IdPanel);
                        var users = download.Select(crd => new CardEntry(crd, NetworkBase.GetReaderFormats()[(int)crd.eCardType])).ToArray();
                        return new CardUploadCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, users);
                    case AC215Commands.NDG_CARD_BATCH_DEL:
                        var uzinfo = info.MassIds.Select(t => new CardEntry(t)).ToArray();
                        return new CardUploadCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, uzinfo);
                    case AC215Commands.D_SAVE_POSITION:
                        var userSlot = ServerDatabase.Instance.GetSlotUserById(info.IdRecord, info.IdPanel);
                        // With no slot (0 or less) no message is built. The method returns null
                        // and nothing is sent.
                        return userSlot > 0 ? new IPendingCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, new[] { userSlot }, true) : null;

                    case AC215Commands.D_SET_PANEL_PASSWORD:
                        // The password is taken from the itInfo field, not from the DownloadInfo
                        // being processed.
                        return new PasswordCommand(info.ID, info.IdNetwork, PanelInfo.IdHardware, itInfo.tPassword);

                    default:
                        return null;
                }
            }
            catch (Exception exception)
            {
                // Errors from database lookups or constructors end up here. The caller receives
                // null, just as it does for an unknown command.
                RILCommonDebug.ErrorLog(exception);
                return null;
            }
        }

        #endregion
    }
}
