/*
 * Turns queued download records into protocol messages for panels on this network, and records
 * panel online state. CreateDownloadMessage resolves the record's panel to a hardware ID, using
 * the in-memory controller map first and the database second. It then finds the live controller,
 * switches on the command and loads the rows that command needs from ServerDatabase to build the
 * message. It returns null when the panel can't be resolved, the command has no case, a case
 * declines, or anything throws. SetPanelOnlineStatus writes status into the shared controller map
 * and the database, and queues a firmware download when a panel comes online. GetRetries and
 * GetConfigModeTimeout supply retry counts and a timeout value for outgoing messages.
 */
using System;
using System.Linq;
using System.Reflection;
using AccessControlNetworks;
using App.Access.Bitmask;
using App.Access.Cards;
using App.Access.Checksum;
using App.Access.Employees;
using App.Access.Groups;
using App.Access.InOut;
using App.Access.Licensing;
using App.Access.Links;
using App.Access.Passthrough;
using App.Access.Schedules;
using App.Access.Status;
using Cards2;
using Employees;
using Resources;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Server.Properties;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Ac825Panels
{
    sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
    {
        /// <summary>
        /// Values written to Info.wStatus by SetPanelOnlineStatus: 3 when the panel is alive, 2
        /// when it is not.
        /// </summary>
        private const byte PanelStatusActive = 3;
        private const byte PanelStatusNonActive = 2;

        /// <summary>
        /// Updates the controller stored in GetPanelsById under conn.Info.IdHardware and persists
        /// conn.Info. It does nothing at all unless CryptoHelper.IsEnabled(96) returns true.
        /// </summary>
        private void SetPanelOnlineStatus(Ac825PanelController conn ,bool isAlive)
        {
            if (!CryptoHelper.IsEnabled(96))
            {
                return;
            }
            // Only panels with a positive database ID are touched; an ID of 0 or below leaves both
            // the map and the database unchanged.
            if (conn.Info.ID > 0)
            {
                //Change panel state
                GetPanelsById()[conn.Info.IdHardware].Info.wStatus = (isAlive ? PanelStatusActive : PanelStatusNonActive);
                // When the panel comes online, it is re-enabled and flagged to skip, then its
                // status is persisted before the firmware download is queued. When it goes
                // offline, only the status change is persisted.
                if (isAlive == true)
                {
                    GetPanelsById()[conn.Info.IdHardware].Info.bEnabled = true;

                    //prevent sending download after firmware update
                    GetPanelsById()[conn.Info.IdHardware].SetSkipAfterFirmwareUpdate();

                    ServerDatabase.Instance.UpdatePanelStatus(conn.Info);

                    QueueFirmwareDownload(GetPanelsById()[conn.Info.IdHardware]);

                }

                else
                {
                    ServerDatabase.Instance.UpdatePanelStatus(conn.Info);
                }
            }
        }

        /// <summary>
        /// Returns 3 retries for an OpenDoor message, for an UnlockTime message while FastCommand
        /// is set, and for any message aimed at BroadcastAddress. Every other message gets 10. For
        /// example, a DOOR message to one panel makes all three inner conditions true, the negation
        /// false, and so yields 10.
        /// </summary>
        protected override int GetRetries(BaseAc825ProtocolMessage message)
        {
            return !((message.Command != AC215Commands.OpenDoor) &&
                (message.Command != AC215Commands.UnlockTime || !FastCommand) &&
                (message.GetTargetAddress() != BroadcastAddress)) ? 3 : 10;
        }

        /// <summary>
        /// Builds the message for one queued download record, or returns null when no message
        /// should be sent. Most cases read info.IdPanel, info.IdRecord and info.iTemp1 with
        /// per-command meanings and address the result to the controller's IdHardware.
        /// </summary>
        private BaseAc825ProtocolMessage CreateDownloadMessage(DownloadInfo info)
        {
            try
            {
                // The in-memory match needs both IdPanel and IdNetwork to agree; when nothing
                // matches, the database is asked for the hardware ID by IdPanel alone.
                var pInfo = GetPanelsById().Values.FirstOrDefault(p => p.Info.IdPanel == info.IdPanel &&
                    p.Info.IdNetwork == info.IdNetwork);
                int idHardware = 0;
                if (pInfo == null)
                {
                    idHardware = ServerDatabase.Instance.GetPanelsById(info.IdPanel).IdHardware;
                }
                else
                {
                    idHardware = pInfo.Info.IdHardware;
                }
                // panelInfo stays null until the controller is found, and every case below
                // dereferences it, so the two early returns guard those cases.
                BasePanelInfo panelInfo = null;

                if (idHardware == 0)
                {
                    //Probably panel was removed or disabled
                    return null;
                }

                Ac825PanelController conn;

                // panelInfo comes from the live controller rather than a database row, so fields
                // such as bDoublePanel reflect the in-memory settings.
                if (GetPanelsById().TryGetValue(idHardware, out conn))
                    panelInfo = conn.Info;
                else
                {
                    return null;
                }

                switch (info.eCommand)
                {
                    #region Unlock

                    case AC215Commands.UnlockTime:
                        // Only Ac825PanelInfo controllers get an unlock message; any other
                        // BasePanelInfo type yields null.
                        if (panelInfo is Ac825PanelInfo)
                        {
                            return new Ac825ControlMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, true, false, true, false, false);
                        }
                        else
                            return null;

                    #endregion Unlock

                    #region Panel IP

                    case AC215Commands.UPDATE_PANEL_IP:
                        return new PanelStatusMessage(info.ID, info.IdNetwork, panelInfo.IdHardware);

                    #endregion Panel IP

                    case AC215Commands.PANEL_UPDATE:
                        // A double panel is addressed on ChannelMode.Both, and any other panel on
                        // ChannelMode.Main only.
                        return new DoublePanelMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, true,
                            panelInfo.bDoublePanel ? ChannelMode.Both : ChannelMode.Main, panelInfo);

                    case AC215Commands.FirmwareDownload:
                        return new FirmwareDownloadMessage(info.ID, info.IdNetwork, panelInfo.IdHardware);

                    #region Door

                    case AC215Commands.DOOR:
                        return new DoorMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, ServerDatabase.Instance.GetDoorById(info.IdRecord));
                    #endregion Door

                    #region Filter

                    case AC215Commands.FilterSending:
                        // The filter is looked up by the controller's database ID (panelInfo.ID),
                        // while most other cases use info.IdPanel from the record.
                        return new BitMaskMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, ServerDatabase.Instance.GetFilterByIdPanel(panelInfo.ID));

                    #endregion Filter

                    #region Reader

                    case AC215Commands.READER:
                        return new PassthroughMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, ServerDatabase.Instance.GetReadersForCommand(info.IdPanel));

                    #endregion Reader

                    #region Holidays

                    case AC215Commands.HolidaysAct:
                        return new LicensedMessage(info.ID, info.IdNetwork, ServerDatabase.Instance.GetHolidaysEnabled(), panelInfo.IdHardware);

                    #endregion Holidays

                    #region Delete Owner

                    case AC215Commands.DeleteOwner:
                        // The stored card row for this record and panel decides which CardEntry
                        // form is used below.
                        CardInfo cardInfo = ServerDatabase.Instance.GetCardDeleteOwnerInfo(info.IdRecord, info.IdPanel);

                        // If either slot is 0, IdCardSlot is replaced by info.iTemp1 and the
                        // boolean CardEntry form is used. For example, IdCardSlot 0 with iTemp1 42
                        // gives an entry for slot 42. Otherwise the entry carries the reader
                        // format for the card's type.
                        if (cardInfo.IdCardSlot == 0 || cardInfo.IdUserSlot == 0)
                        {
                            cardInfo.IdCardSlot = info.iTemp1;
                            return new CardAccessMessage(info.ID, info.IdNetwork, new CardEntry(cardInfo, true), panelInfo.IdHardware);
                        }
                        else
                        {
                            // GetReaderFormats is indexed by the numeric card type, so a type
                            // outside that array throws, and the catch below turns that into null.
                            return new CardAccessMessage(info.ID, info.IdNetwork, new CardEntry(cardInfo, NetworkBase.GetReaderFormats()[(int)cardInfo.eCardType]), panelInfo.IdHardware);
                        }

                    #endregion Delete Owner

                    #region Delete Card

                    case AC215Commands.DeleteOwner_Ext:
                        // No database read happens here; the CardInfo is built directly from
                        // iTemp1 and the download ID.
                        return new CardAccessMessage(info.ID, info.IdNetwork, new CardEntry(new CardInfo(info.iTemp1, info.ID), true), panelInfo.IdHardware);

                    #endregion Delete Card

                    #region Input

                    case AC215Commands.INPUT:
                        return new InputsMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, ServerDatabase.Instance.GetInputsByPanel(info.IdPanel), panelInfo);

                    #endregion Input

                    #region Input For Command

                    // Inputs are selected by iTemp1, panel and record, and the panels they belong
                    // to are loaded by ID. The message goes to Ac825PanelInfo.IdHardware825 rather
                    // than to the resolved controller.
                    case AC215Commands.INPUT_FOR_COMMAND:
                        {
                            //get InputForCommand
                            InOutPanelInfo[] inputInfos = ServerDatabase.Instance.GetInputForCommand(info.iTemp1,
                                info.IdPanel, info.IdRecord);

                            // Get panels locations
                            var panelIds = inputInfos.Select(i => i.IdPanel);

                            //Change to dictionary for faster search
                            var panelDictionary = ServerDatabase.Instance.GetPanelsByIds(panelIds).ToDictionary(k => k.ID, v => v);

                            return new GroupFilterMessage(info.ID, info.IdNetwork, Ac825PanelInfo.IdHardware825,
                                inputInfos, panelDictionary, info.IdRecord);
                        }

                    #endregion Input For Command

                    #region Links Panel

                    // A positive IdRecord loads a link row. With no link row, iTemp1 supplies the
                    // source, and a negative IdRecord supplies the number. The message carries the
                    // count of links on this panel that match the chosen source and class.
                    case AC215Commands.LinkPanel:
                        {
                            // get link panel info 
                            LinksPanelInfo linkInfo = null;
                            if (info.IdRecord > 0)
                                linkInfo = ServerDatabase.Instance.GetLinksPanelById(info.IdRecord);
                            byte wSource;
                            byte wClass = 0;
                            byte wNumber = 0;
                            if (linkInfo != null)
                            {
                                // For an ILUNK source, an iTemp1 below 16 is moved up by 16; for
                                // example, 3 becomes 19 before it is sent as the message's source
                                // byte.
                                if (linkInfo.eSourceType == eLinkSorce.ILUNK)
                                {
                                    if (info.iTemp1 < 16)
                                        info.iTemp1 += (int)16;
                                }
                                wSource = linkInfo.wSource;
                                // check if interlock source type or fire or office or lockdown
                                if (linkInfo.eSourceType == eLinkSorce.InterlockGroup ||
                                    linkInfo.eSourceType == eLinkSorce.Fire ||
                                    linkInfo.eSourceType == eLinkSorce.Office ||
                                    linkInfo.eSourceType == eLinkSorce.Lockdown
                                    )
                                {
                                    wClass = (byte)linkInfo.eSourceType;
                                    info.iTemp1 = (byte)linkInfo.eSourceType;
                                    wNumber = linkInfo.wSource;
                                }
                            }
                            else
                            {
                                // iTemp1 is truncated to a byte. An IdRecord of -5 gives wNumber
                                // 5, and an IdRecord of 0 or a positive ID with no stored row
                                // leaves wNumber at 0.
                                wSource = (byte)info.iTemp1;
                                if (info.IdRecord < 0)
                                    wNumber = (byte)(-info.IdRecord);
                            }
                            return new LinksPanelMessage(info.ID, info.IdNetwork, panelInfo.IdHardware,
                                ServerDatabase.Instance.GetLinksPanelCountBySource(info.IdPanel, wSource, wClass),
                                (byte)info.iTemp1,
                                wNumber
                                );
                        }

                    #endregion Links Panel

                    #region Output For Command

                    // Mirrors the input case but with output rows and an InOutGroupMessage, again
                    // addressed to IdHardware825.
                    case AC215Commands.OUTPUT_FOR_COMMAND:
                        {
                            //get OutPutForCommand
                            InOutPanelInfo[] inputInfos = ServerDatabase.Instance.GetOutputForCommand(info.iTemp1, info.IdPanel, info.IdRecord);

                            // Get panels locations
                            var panelIds = inputInfos.Select(i => i.IdPanel);

                            //Change to dictionary for faster search
                            var panelDictionary = ServerDatabase.Instance.GetPanelsByIds(panelIds).ToDictionary(k => k.ID, v => v);

                            return new InOutGroupMessage(info.ID, info.IdNetwork, Ac825PanelInfo.IdHardware825,
                                inputInfos, panelDictionary, info.IdRecord);

                        }
                    #endregion Output For Command

                    #region General (Panel Settings)

                    // Loads every panel, door and output of the network, keyed by ID, so the
                    // message can resolve the references inside each interlock group.
                    case AC215Commands.InterlockGroup:

                        //Get all data required for the command
                        var lKeyValue = ServerDatabase.Instance.GetPanelsByNet(info.IdNetwork).ToDictionary(k => k.ID, v => v);
                        var lkeyValue2 = ServerDatabase.Instance.GetDoorsByNetwork(info.IdNetwork).ToDictionary(k => k.ID, v => v);
                        var lKeyValue3 = ServerDatabase.Instance.GetOutputsByNetwork(info.IdNetwork).ToDictionary(k => k.ID, v => v);

                        var interlockInfos = new InterlockGroupInfo[1];

                        // A non-broadcast iTemp1 sends one group, whose ID and NetworkGroupID are
                        // overwritten with IdRecord and iTemp1. A broadcast sends every group that
                        // the database returns for this network and record.
                        if (info.iTemp1 != BroadcastAddress)
                        {
                            interlockInfos[0] = ServerDatabase.Instance.GetInterlockGroupByID(info.IdRecord);
                            interlockInfos[0].ID = info.IdRecord;
                            interlockInfos[0].NetworkGroupID = info.iTemp1;
                        }
                        else
                        {
                            interlockInfos = ServerDatabase.Instance.GetInterlockGroupsForDownloadID(info.IdNetwork, info.IdRecord);

                        }

                        return new ScheduleMessage(info.ID, info.IdNetwork, Ac825PanelInfo.IdHardware825,
                            interlockInfos, lkeyValue2, lKeyValue, lKeyValue3);

                    // Packs door interlock flags into two bytes. Doors 0–7 set bits 0–7 of
                    // doorsBits, doors 8–9 set bits 0–1 of readersBits, and later doors are
                    // ignored. For example, interlocked doors 0, 2 and 9 give doorsBits 0x05 and
                    // readersBits 0x02.
                    case AC215Commands.GeneralSending:

                        byte doorsBits = 0x00;
                        byte readersBits = 0x00;

                        var doorInfos = ServerDatabase.Instance.GetDoorsByPanel(info.IdPanel);
                        for (int i = 0; i < 8 && i < doorInfos.Length; i++)
                        {
                            if (doorInfos[i].bInterlock == true)
                            {
                                doorsBits |= (byte)(0x1 << i);
                            }
                        }

                        for (int i = 8; i < 10 && i < doorInfos.Length; i++)
                        {
                            if (doorInfos[i].bInterlock == true)
                            {
                                readersBits |= (byte)(0x1 << (i - 8));
                            }
                        }

                        var readerInfos = ServerDatabase.Instance.GetReadersByPanel(info.IdPanel);
                        // Each reader gets one antipass entry that combines its own enable flag
                        // with the panel-wide soft flag and antipass timezone.
                        var antipassReaders = new AntipassEntry[readerInfos.Length];
                        // These panel settings come from the database row for panelInfo.ID, not
                        // from the controller's in-memory info.
                        var ppInfo = ServerDatabase.Instance.GetPanelsById(panelInfo.ID);
                        for (int i = 0; i < readerInfos.Length; i++)
                        {

                            antipassReaders[i] = new AntipassEntry(readerInfos[i].bAntipassEnabled,
                               ppInfo.bAntipassSoft, ppInfo.IdTimezoneAntipass);
                        }

                        // A targeted send uses the configured timeout, and a broadcast sends
                        // BroadcastAddress itself as the value; either way it is cast to a byte.
                        var wTimeFix = (info.iTemp1 != BroadcastAddress) ? GetConfigModeTimeout() : BroadcastAddress;

                        // Subtracting the default DateTime turns the stored timeout into a
                        // TimeSpan of its ticks, and any positive wEventFilter becomes true.
                        return new NibblePackedMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, doorsBits,
                            readersBits, ppInfo.wEventFilter > 0, antipassReaders,
                            ppInfo.wUSBAlarmRange, ppInfo.iTimeZoneLocation, ppInfo.bDayLight,
                            ppInfo.dtCommunicationTimeout - new DateTime(), (byte)wTimeFix);

                    #endregion General (Panel Settings)

                    #region ReaderFormat

                    case AC215Commands.ReaderFormat:
                        return new ReaderConfigMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, ServerDatabase.Instance.GetReaderById(info.IdRecord));

                    #endregion ReaderFormat

                    #region TimeZone

                    case AC215Commands.TimeZone:
                        var tInfo = ServerDatabase.Instance.GetTimezoneById(info.IdRecord);
                        // A timezone row with ID 0 is given the requested IdRecord, so the message
                        // still carries the ID that was asked for.
                        if (tInfo.ID == 0)
                        {
                            tInfo.ID = info.IdRecord;
                        }
                        return new StatusMessage(info.ID, info.IdNetwork, tInfo, info.iTemp1, panelInfo.IdHardware);

                    #endregion TimeZone

                    #region User

                    case AC215Commands.UserSending:
                        var userInfo = ServerDatabase.Instance.GetUserByPanel(info.IdRecord, info.IdPanel);
                        // A user with iEmpSlot 0 is sent as a bare entry built from iTemp1, the
                        // same form that USER_DELETE uses; otherwise the full user row is sent.
                        return new EmployeeMessage(info.ID, info.IdNetwork, userInfo.iEmpSlot == 0 ? new EmployeeEntry((ushort)info.iTemp1) : new EmployeeEntry(userInfo,
                            info.IdPanel), panelInfo.IdHardware);
                    case AC215Commands.USER_DELETE:
                        return new EmployeeMessage(info.ID, info.IdNetwork, new EmployeeEntry((ushort)info.iTemp1),
                            panelInfo.IdHardware);

                    // Employees are selected by this download's own ID (info.ID) together with the
                    // panel.
                    case AC215Commands.USER_MASS_SENDING:

                        //Get IDs from Db
                        var slotUsers = ServerDatabase.Instance.GetEmployeesByDownloadId(info.ID, info.IdPanel);
                        // Get only the slots users ids
                        var slotIds = slotUsers.Select(u => new EmployeeEntry(u)).ToList();

                        return new EmployeeMessage(info.ID, info.IdNetwork, slotIds, panelInfo.IdHardware);

                    case AC215Commands.USER_MASS_DELETE:
                        // The IDs come from the record's MassIds, with no database read, and each
                        // is cast to ushort.
                        var userIds = info.MassIds.Select(t => new EmployeeEntry((ushort)t)).ToList();
                        return new EmployeeMessage(info.ID, info.IdNetwork, userIds, panelInfo.IdHardware);


                    case AC215Commands.CardDeleteMass:
                        // Card rows are selected by the download ID and panel, and each one needs
                        // a reader format that is indexed by its card type.
                        var cardsInfo = ServerDatabase.Instance.GetEmployeesIndexesByPanelId(info.ID, info.IdPanel);
                        var cards = cardsInfo.Select(crd =>
                            new CardEntry(crd, NetworkBase.GetReaderFormats()[(int)crd.eCardType])).ToArray();
                        return new CardAccessMessage(info.ID, info.IdNetwork, cards, panelInfo.IdHardware);

                    case AC215Commands.CardDeleteMassMinimal:
                        // The minimal variant builds boolean-form entries straight from MassIds,
                        // without reading any card rows.
                        var crds = info.MassIds.Select(t => new CardEntry(t, true)).ToArray();
                        return new CardAccessMessage(info.ID, info.IdNetwork, crds, panelInfo.IdHardware);

                    #endregion User

                    #region Outputs All

                    case AC215Commands.AllOutputsOn:
                        // Every output and door of the panel is passed along, so the message
                        // covers the whole panel.
                        var outputs = ServerDatabase.Instance.GetOutputsByPanel(info.IdPanel);
                        var doors = ServerDatabase.Instance.GetDoorsByPanel(info.IdPanel);

                        return new PlainProtocolMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, outputs, doors);

                    #endregion Outputs All

                    #region OpenDoor

                    case AC215Commands.OpenDoorWithSlot:
                        // A slot user ID of 0 or below means no message is produced.
                        var slotUserId = ServerDatabase.Instance.GetSlotUserById(info.IdRecord, info.IdPanel);
                        return slotUserId > 0 ? new DownloadExemptMessage(info.ID, info.IdNetwork, new int[] { slotUserId }, true, panelInfo.IdHardware) : null;

                    #endregion OpenDoor

                    // default case
                    default:
                        // Callers get the same null here as for an unresolved panel or a thrown
                        // exception.
                        return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception while building a message is logged and turned into null instead of
                // propagating.
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, ToString(), 3068);
                return null;
            }
        }

        /// <summary>
        /// Reads ConfigModeTimeout from the application settings; if that read throws, it logs the
        /// error and returns 0x0f instead. It is used only for non-broadcast GeneralSending
        /// messages.
        /// </summary>
        private byte GetConfigModeTimeout()
        {
            try
            {
                return Settings.Default.ConfigModeTimeout;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod()?.Name, ToString(), 3081);
            }
            return 0x0f;
        }
    }
}
