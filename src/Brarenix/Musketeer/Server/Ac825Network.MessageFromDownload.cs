/*
 * Builds the outgoing 825-protocol message for one queued download entry. CreateMessage resolves
 * the entry's panel to a hardware id through the in-memory dctPanels map, falling back to the
 * database, and requires that panel to be present in dctPanels. It then switches on the command,
 * loads the needed records from DB.Instance and wraps them in a message addressed to that panel
 * or, for group and interlock commands, to the 825 hardware id. DownloadInfo fields such as
 * iTemp1, IdRecord and MassIds carry command-specific values, and some branches rewrite iTemp1
 * before use. Exceptions and unhandled commands both yield null, and ConfigrationModeTimeout
 * supplies the timeout for the panel configuration message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using FullUpdateReaderMessage = Brarenix.Musketeer.Server.Messages.Protocol825.FullUpdateReaderMessage;
using InitPanelMessage = Brarenix.Musketeer.Server.Messages.Protocol825.InitPanelMessage;
using RequestFirmwareMessage = Brarenix.Musketeer.Server.Messages.Protocol825.RequestFirmwareMessage;
using RequestTimeDateMessage = Brarenix.Musketeer.Server.Messages.Protocol825.RequestTimeDateMessage;
using RequestUsersStatusMessage = Brarenix.Musketeer.Server.Messages.Protocol825.RequestUsersStatusMessage;
using StartBootloaderProgramMessage = Brarenix.Musketeer.Server.Messages.Protocol825.StartBootloaderProgramMessage;
using UpdateEventFilterMessage = Brarenix.Musketeer.Server.Messages.Protocol825.UpdateEventFilterMessage;
using UpdateGlobalAntipassbackMessage = Brarenix.Musketeer.Server.Messages.Protocol825.UpdateGlobalAntipassbackMessage;
using UpdateHolidaysMessage = Brarenix.Musketeer.Server.Messages.Protocol825.UpdateHolidaysMessage;
using UpdateIdCodesMessage = Brarenix.Musketeer.Server.Messages.Protocol825.UpdateIdCodesMessage;
using UpdateInputsGroupsMessage = Brarenix.Musketeer.Server.Messages.Protocol825.UpdateInputsGroupsMessage;
using UpdateOutputsGroupsMessage = Brarenix.Musketeer.Server.Messages.Protocol825.UpdateOutputsGroupsMessage;
using UpdateTimezonesMessage = Brarenix.Musketeer.Server.Messages.Protocol825.UpdateTimezonesMessage;
using UpdateUserPropertiesMessage = Brarenix.Musketeer.Server.Messages.Protocol825.UpdateUserPropertiesMessage;
using Brarenix.Musketeer.Shared.ACEntities;
using AC825Commands = Brarenix.Musketeer.Shared.ACEntities.AC215Commands;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
	/// Ac825 network class
	/// </summary>
    internal sealed partial class Ac825Network : AcNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825Panel, BasePanelInfo, Ac825ByteBuffer>
    {
        /// <summary>
        /// Returns the protocol message for one download entry, or null when the panel cannot be
        /// resolved, the command has no branch, a branch declines (firmware for a non-825 info,
        /// status with no slot) or anything throws; callers cannot tell these cases apart.
        /// </summary>
        private BaseAc825ProtocolMessage CreateMessage(DownloadInfo info)
        {
            // The outer try turns any lookup or construction failure in the branches below, such
            // as a missing dictionary key or an out-of-range ReaderFormats index, into a logged
            // error and a null result.
            try
            {
                BasePanelInfo panelInfo = null;
                int intIdHardware = 0;
                try
                {
                    // If no cached panel has this ID, FirstOrDefault returns null and reading
                    // .Info throws, so control drops to the catch and the hardware id is read from
                    // the database instead.
                    intIdHardware = dctPanels.Values.FirstOrDefault(panel => panel.Info.ID == info.IdPanel).Info.IdHardware;
                }
                catch
                {
                    intIdHardware = DB.Instance.GetPanelsById(info.IdPanel).IdHardware;
                }
                // A hardware id of 0 means neither source gave a usable panel, so no message is
                // built.
                if (intIdHardware == 0)
                {
                    return null;
                }
                Ac825Panel panel;
                // Even when the id came from the database, the panel must also be live in
                // dctPanels; otherwise there is no panel info to address the message and the
                // result is null.
                bool bGetPanel = dctPanels.TryGetValue(intIdHardware, out panel);
                if (bGetPanel)
                {
                    panelInfo = panel.Info;
                }
                else
                {
                    return null;
                }

                switch (info.eCommand)
                {
                    case AC825Commands.CMD_GET_PANEL_FIRMWARE:
                        // Only panel info of the Ac825PanelInfo type gets a firmware request; any
                        // other info type returns null.
                        if (panelInfo is Ac825PanelInfo)
                            return new RequestFirmwareMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, false, false);
                        return null;
                    case AC825Commands.CMD_GET_PANEL_TIME_DATE:
                        return new RequestTimeDateMessage(info.ID, info.IdNetwork, panelInfo.IdHardware);
                    case AC825Commands.CMD_INITIALIZE_PANEL:
                        // The panel type sent to the hardware follows bDoublePanel: true selects
                        // the 825 type, false the 815 type.
                        InitPanelMessage initPanelMessage = new InitPanelMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, true, panelInfo.bDoublePanel ? PanelType.IS_825PANEL : PanelType.IS_815PANEL, panelInfo);
                        // When initializing a panel other than the 825 hardware id, a firmware
                        // request is also registered for the 825 panel, using its double-panel
                        // flag and AC type from dctPanels; if that panel is not in the map, the
                        // indexer throws and the outer catch returns null.
                        if (panelInfo.IdHardware != Ac825PanelInfo.IdHardware825)
                        {
                            RequestFirmwareMessage firmwareRequestMessage = new RequestFirmwareMessage(0, info.IdNetwork, Ac825PanelInfo.IdHardware825, false, false)
                                                                                {
                                                                                    Priority = (short)(initPanelMessage.Priority + 1),

                                                                                };
                            AddFirmwareRequest(Ac825PanelInfo.IdHardware825, dctPanels[Ac825PanelInfo.IdHardware825].Info.bDoublePanel, dctPanels[Ac825PanelInfo.IdHardware825].Info.wACType);
                        }
                        return initPanelMessage;
                    case AC825Commands.CMD_START_BOOTLOADER_PROGRAM:
                        return new StartBootloaderProgramMessage(info.ID, info.IdNetwork, panelInfo.IdHardware);
                    case AC825Commands.CMD_UPDATE_DOORS:
                        return new Update825DoorConfigurationsMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, DB.Instance.GetDoorById(info.IdRecord));
                    case AC825Commands.CMD_EVENT_FILTER:
                        return new UpdateEventFilterMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, DB.Instance.GetFilterByIdPanel(panelInfo.ID));
                    case AC825Commands.CMD_UPDATE_GLOBAL_ANTIPASSBACK:
                        return new UpdateGlobalAntipassbackMessage(info.ID, info.IdNetwork, panelInfo.IdHardware,
                                                                DB.Instance.GetReadersForCommand(info.IdPanel));
                    case AC825Commands.CMD_UPDATE_HOLIDAYS:
                        return new UpdateHolidaysMessage(info.ID, info.IdNetwork, DB.Instance.GetHolidaysEnabled(),
                                                       panelInfo.IdHardware);
                    case AC825Commands.CMD_UPDATE_PERSON_ID:
                        CardInfo cardInfo = DB.Instance.GetCardByPanel(info.IdRecord, info.IdPanel);
                        // A card with no card slot or no user slot is sent through the true-flag
                        // Code constructor, with iTemp1 supplying the card slot; otherwise the
                        // code is encoded with the reader format indexed by the card type.
                        if (cardInfo.IdCardSlot == 0 || cardInfo.IdUserSlot == 0)
                        {
                            cardInfo.IdCardSlot = info.iTemp1;
                            return new UpdateIdCodesMessage(info.ID, info.IdNetwork, new Code(cardInfo, true), panelInfo.IdHardware);
                        }
                        return new UpdateIdCodesMessage(info.ID, info.IdNetwork, new Code(cardInfo, ReaderFormats[(int)cardInfo.eCardType]), panelInfo.IdHardware);
                    case AC825Commands.CMD_DELETE_SLOT_ID_When_USER_HAS_ID:
                        // Builds a Code for slot iTemp1 with the true flag, the same constructor
                        // used for slot-less cards above.
                        return new UpdateIdCodesMessage(info.ID, info.IdNetwork, new Code(new CardInfo(info.iTemp1, info.ID), true), panelInfo.IdHardware);
                    case AC825Commands.CMD_UPDATE_INPUTS:
                        return new FullUpdateInputsConfigurationsMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, DB.Instance.GetInputsByPanel(info.IdPanel), panelInfo);
                    case AC825Commands.CMD_UPDATE_INPUTS_GROUPS:
                        {
                            // Group updates are addressed to the 825 hardware id rather than to
                            // the requested panel, and each input's owning panel is loaded so the
                            // message can look it up by panel ID.
                            InOutPanelInfo[] inputs = DB.Instance.GetInputForCommand(info.iTemp1, info.IdPanel, info.IdRecord);
                            var panelIds = inputs.Select(i => i.IdPanel);
                            var panels = DB.Instance.GetPanelsByIds(panelIds).ToDictionary(k => k.ID, v => v);
                            return new UpdateInputsGroupsMessage(info.ID, info.IdNetwork, Ac825PanelInfo.IdHardware825, inputs, panels, info.IdRecord);
                        }
                    case AC825Commands.CMD_UPDATE_LINKS_DEFINITIONS:
                        // A positive IdRecord selects a stored link; zero or negative means no
                        // link record, and a negative value then carries the first-link index.
                        LinksPanelInfo linkPanelInfo = info.IdRecord > 0 ? DB.Instance.GetLinksPanelById(info.IdRecord) : null;
                        byte inputOutput;
                        byte links = 0;
                        byte firstLink = 0;
                        if (linkPanelInfo != null)
                        {
                            // For a READER1 source, an iTemp1 below 16 is shifted into the upper
                            // range, for example 3 becomes 19; values of 16 or more are left as
                            // they are.
                            if (linkPanelInfo.eSourceType == eLinkSorce.READER1 && info.iTemp1 < 16)
                            {
                                info.iTemp1 += 16;
                            }
                            inputOutput = linkPanelInfo.wSource;
                            // The double negation reduces to: the source is ACCEPT_LINK,
                            // MESSAGE_LINK, TIMEZONE_LINK or ANTIPASSBACK_LINK. For these, the
                            // source type itself replaces both the link kind and iTemp1, and
                            // wSource becomes the first link.
                            if (!(linkPanelInfo.eSourceType != eLinkSorce.ACCEPT_LINK &&
                                linkPanelInfo.eSourceType != eLinkSorce.MESSAGE_LINK &&
                                linkPanelInfo.eSourceType != eLinkSorce.TIMEZONE_LINK) ||
                                linkPanelInfo.eSourceType == eLinkSorce.ANTIPASSBACK_LINK)
                            {
                                links = (byte)linkPanelInfo.eSourceType;
                                info.iTemp1 = (byte)linkPanelInfo.eSourceType;
                                firstLink = linkPanelInfo.wSource;
                            }
                        }
                        else
                        {
                            // Without a link record, iTemp1 names the input or output, and a
                            // negative IdRecord is negated into the first link, so -5 gives
                            // firstLink 5.
                            inputOutput = (byte)info.iTemp1;
                            if (info.IdRecord < 0)
                            {
                                firstLink = (byte)-info.IdRecord;
                            }
                        }

                        // The link count comes from the database for this panel, source and link
                        // kind, and iTemp1 is truncated to a byte here.
                        return new Update825LinksConfigurationsMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, DB.Instance.GetLinksPanelCountBySource(info.IdPanel, inputOutput, links), (byte)info.iTemp1, firstLink);
                    case AC825Commands.CMD_UPDATE_OUTPUTS:
                        {
                            InOutPanelInfo[] outputs = DB.Instance.GetOutputForCommand(info.iTemp1, info.IdPanel, info.IdRecord);
                            var panelIds = outputs.Select(i => i.IdPanel);
                            var panels = DB.Instance.GetPanelsByIds(panelIds).ToDictionary(k => k.ID, v => v);
                            return new UpdateOutputsGroupsMessage(info.ID, info.IdNetwork, Ac825PanelInfo.IdHardware825, outputs, panels, info.IdRecord);
                        }
                    case AC825Commands.CMD_UPDATE_INTERLOCK_GROUP:
                        {
                            // Panels, doors and outputs for the whole network are keyed by ID so
                            // the interlock message can resolve the references in each group.
                            var panels = DB.Instance.GetPanelsByNet(info.IdNetwork).ToDictionary(k => k.ID, v => v);
                            var doorsS = DB.Instance.GetDoorsByNetwork(info.IdNetwork).ToDictionary(k => k.ID, v => v);
                            var outputs = DB.Instance.GetOutputsByNetwork(info.IdNetwork).ToDictionary(k => k.ID, v => v);
                            InterlockGroupInfo[] interlockGroupInfo = new InterlockGroupInfo[1];
                            // iTemp1 is compared with CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD.
                            // Any other value sends the single group IdRecord, with its ID and
                            // NetworkGroupID overwritten from the entry; a match replaces the
                            // one-slot array with every group the database returns for this
                            // network and record.
                            if (info.iTemp1 != CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD)
                            {
                                InterlockGroupInfo iGroup = DB.Instance.GetInterlockGroupByID(info.IdRecord);
                                iGroup.ID = info.IdRecord;
                                iGroup.NetworkGroupID = info.iTemp1;
                                interlockGroupInfo[0] = iGroup;
                            }
                            else
                            {
                                interlockGroupInfo = DB.Instance.GetInterlockGroupsForDownloadID(info.IdNetwork, info.IdRecord);                                
                            }
                            return new UpdateInterlockGroupMessage(info.ID, info.IdNetwork, Ac825PanelInfo.IdHardware825,
                                                                   interlockGroupInfo,
                                                                   doorsS, panels, outputs
                                                                   );
                        }
                    case AC825Commands.CMD_UPDATE_SP:
                        {
                            DoorInfo[] doors = DB.Instance.GetDoorsByPanel(info.IdPanel);
                            byte interlockMode1 = 0;
                            byte interlockMode2 = 0;
                            // Doors 0 to 7 map to bits 0 to 7 of interlockMode1 and doors 8 and 9
                            // to bits 0 and 1 of interlockMode2. For example, interlocked doors 0,
                            // 2 and 9 give mode1 = 5 and mode2 = 2; doors past index 9 are
                            // ignored.
                            for (int i = 0; i < 8 && i < doors.Length; i++)
                            {
                                if (doors[i].bInterlock)
                                    interlockMode1 |= (byte)(1 << i);
                            }
                            for (int i = 8; i < 10 && i < doors.Length; i++)
                            {
                                if (doors[i].bInterlock)
                                    interlockMode2 |= (byte)(1 << (i - 8));
                            }
                            ReaderInfo[] readers = DB.Instance.GetReadersByPanel(info.IdPanel);
                            DoorAntip[] antips = new DoorAntip[readers.Length];
                            // panelInfo is replaced by a fresh database copy, so the antipassback
                            // settings and every panel field passed to the message below come from
                            // the database rather than the cached panel.
                            panelInfo = DB.Instance.GetPanelsById(panelInfo.ID);
                            for (int i = 0; i < readers.Length; i++)
                            {
                                antips[i] = new DoorAntip(readers[i].bAntipassEnabled,
                                                          panelInfo.bAntipassSoft,
                                                          panelInfo.IdTimezoneAntipass);
                            }
                            // The configured timeout is overridden with the no-SD-card constant
                            // when configuration mode is enabled and either iTemp1 carries that
                            // constant or the 825 panel reports ConfigurationModeSD. The dctPanels
                            // lookup for the 825 panel is only reached when configuration mode is
                            // enabled and iTemp1 does not match.
                            byte configrationModeTimeout = ConfigrationModeTimeout();
                            if (MainEngine.Instance.ConfigurationModeEnable && (info.iTemp1 == CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD || dctPanels[Ac825PanelInfo.IdHardware825].ConfigurationModeSD))
                                configrationModeTimeout = CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD;
                            // Subtracting new DateTime(0) turns the stored communication timeout
                            // into a TimeSpan, so a value 30 seconds after DateTime.MinValue
                            // becomes 30 seconds.
                            return new Update825PanelConfigurationsMessage(info.ID,
                                                                         info.IdNetwork,
                                                                         panelInfo.IdHardware,
                                                                         interlockMode1,
                                                                         interlockMode2,
                                                                         panelInfo.wEventFilter > 0,
                                                                         antips,
                                                                         panelInfo.wUSBAlarmRange, panelInfo.iTimeZoneLocation, panelInfo.bDayLight, panelInfo.dtCommunicationTimeout - new DateTime(0), configrationModeTimeout
                                );
                        }
                    case AC825Commands.CMD_SEND_READ_CONF:
                        return new FullUpdateReaderMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, DB.Instance.GetReaderById(info.IdRecord));
                    case AC825Commands.CMD_UPDATE_TIMEZONE:
                        TimezoneInfo timezone = DB.Instance.GetTimezoneById(info.IdRecord);
                        // When the loaded timezone has ID 0, it is stamped with the requested
                        // IdRecord so the message still identifies that timezone.
                        if (timezone.ID == 0)
                        {
                            timezone.ID = info.IdRecord;
                        }
                        return new UpdateTimezonesMessage(info.ID, info.IdNetwork, timezone, info.iTemp1,
                                                        panelInfo.IdHardware);
                    case AC825Commands.CMD_UPDATE_EMPLOYEE:
                        EmployeeInfo employeeInfo = DB.Instance.GetUserByPanel(info.IdRecord, info.IdPanel);
                        // An employee without a slot on this panel is sent as a UserInfo built
                        // only from slot iTemp1, the same construction as the delete-slot command
                        // below; otherwise the record is sent with its download counter.
                        if (employeeInfo.iEmpSlot == 0)
                        {
                            return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, new UserInfo((ushort)info.iTemp1),
                                                            panelInfo.IdHardware);
                        }
                        employeeInfo.iCounter = DB.Instance.GetUserCounterForDownload(info.IdPanel, info.IdRecord);
                        return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, new UserInfo(employeeInfo, info.IdPanel),
                                                        panelInfo.IdHardware);
                    case AC825Commands.CMD_DELETE_SLOT_USER_AND_ID:
                        return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, new UserInfo((ushort)info.iTemp1), panelInfo.IdHardware);
                    case AC825Commands.CMD_UPDATE_EMPLOYEE_MASS:
                        IEnumerable<EmployeeInfo> employees = DB.Instance.GetEmployeesByDownloadId(info.ID, info.IdPanel);
                        // Each employee receives the counter for IdRecord, so in a mass update
                        // every user carries the same counter value.
                        foreach (EmployeeInfo employee in employees)
                        {
                            employee.iCounter = DB.Instance.GetUserCounterForDownload(info.IdPanel, info.IdRecord);
                        }
                        List<UserInfo> users = employees.Select(t => new UserInfo(t, info.IdPanel)).ToList();
                        return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, users, panelInfo.IdHardware);
                    case AC825Commands.CMD_DELETE_USER_AND_ID_MASS:
                        // Each mass id is cast to ushort, so ids above 65535 wrap around.
                        List<UserInfo> usersForDelete = info.MassIds.Select(t => new UserInfo((ushort)t)).ToList();
                        return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, usersForDelete, panelInfo.IdHardware);
                    case AC825Commands.CMD_UPDATE_PERSON_ID_MASS:
                        CardInfo[] cardsInfo = DB.Instance.GetCardsByDownloadId(info.ID, info.IdPanel);
                        Code[] codes = cardsInfo.Select(crd => new Code(crd, ReaderFormats[(int)crd.eCardType])).ToArray();
                        return new UpdateIdCodesMessage(info.ID, info.IdNetwork, codes, panelInfo.IdHardware);
                    case AC825Commands.CMD_DELETE_ONLY_SLOT_ID_Mass:
                        // Each mass id becomes a true-flag Code built from a CardInfo with that id
                        // and the download ID, mirroring the single-slot delete case.
                        Code[] emptyCodes = info.MassIds.Select(crd => new Code(new CardInfo(crd, info.ID), true)).ToArray();
                        return new UpdateIdCodesMessage(info.ID, info.IdNetwork, emptyCodes, panelInfo.IdHardware);
                    case AC825Commands.CMD_UPDATE_OUTPUTS_DEFINITIONS:
                        InOutInfo[] outputCf = DB.Instance.GetOutputsByPanel(info.IdPanel);
                        DoorInfo[] doorCf = DB.Instance.GetDoorsByPanel(info.IdPanel);
                        return new UpdateOutputsDefinitionsMessage(info.ID, info.IdNetwork, panelInfo.IdHardware, outputCf, doorCf);
                    case AC825Commands.CMD_UPDATE_STATUS:
                        // The status request is built only when the user has a positive slot on
                        // this panel; otherwise null is returned.
                        int statusId = DB.Instance.GetSlotUserById(info.IdRecord, info.IdPanel);
                        return statusId > 0
                               ? new RequestUsersStatusMessage(info.ID, info.IdNetwork, new[] { statusId }, true, panelInfo.IdHardware) : null;
                    default:
                        return null;
                }
            }
            catch (Exception exception)
            {
                // The error is logged and null returned, the same result as an unhandled command.
                Shared.RILShared.RILCommonDebug.ErrorLog(exception, true);
                return null;
            }
        }

        /// <summary>
        /// Reads the configuration-mode timeout from application settings; if reading the setting
        /// throws, the error is logged and 15 is returned instead.
        /// </summary>
        private byte ConfigrationModeTimeout()
        {
            try
            {
                return Properties.Settings.Default.ConfigModeTimeout;
            }
            catch (Exception ex)
            {
                Shared.RILShared.RILCommonDebug.ErrorLog(ex, true);
            }
            return 15;
        }
    }
}
