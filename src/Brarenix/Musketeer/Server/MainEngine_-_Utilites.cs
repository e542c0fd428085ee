/*
 * Turns one raw panel event record into a stored, enriched EventPanelInfo and spreads it to
 * metrics, access-control side effects and connected listeners. SendEvent first builds and
 * normalizes the event, then a switch on the event category resolves the user, card, door, camera
 * flags and car-parking text. After that the event is written to the database, the panel's event
 * counter and clock may be updated, TK sync may get a copy, and the event is published through
 * ServerRemoting or the alarm handler. The user, card and camera/recording flags set in the first
 * switch are only read after insertion, so that switch must run first. Any exception is logged and
 * turns into a null result, the same as an event that could not be transformed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Metrics;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        #region Properties

        /// <summary>
        /// HLX networks keyed by HLX id; SendEvent checks ContainsKey before indexing, so ids with
        /// no entry are skipped rather than failing.
        /// </summary>
        private Dictionary<int, HlxNetwork> dctHlxNetworks { get; set; }

        /// <summary>
        /// Gates the TK copy of access events: nothing is sent to TK while IsReadyToSync is false.
        /// </summary>
        private TimeKeeperSync tksSync { get; set; }

        /// <summary>
        /// Publishes each stored event through FireAccessEvent or FirePoolingEvent, chosen by event
        /// type ranges near the end of SendEvent.
        /// </summary>
        internal RemotingServer ServerRemoting { get; }

        #endregion

        /// <summary>
        /// Inserts event and fires TK synchronization and access control engine
        /// </summary>
        /// <param name="pnl"></param>
        /// <param name="evnt"></param> 
        /// <param name="count"></param>
        /// <param name="pnlevntnum"></param>
        /// <param name="evntNum"></param>
        /// <param name="configurationMode"></param>
        /// <returns>Real event that was inserted</returns>
        private EventPanelInfo SendEvent(IPanel pnl, byte[] evnt, int count, int pnlevntnum, byte[] evntNum, int configurationMode = -1, EventPanelInfo predef_evnt = null)
        {
            // Everything is inside one try, so a failure at any step (lookup, insert, push) logs
            // the error and returns null. A partly processed event may already have had side
            // effects, such as metrics or messages queued.
            try
            {
                // A predefined event, when given, is passed to the transform. A null result means
                // the bytes could not be mapped, and nothing is recorded or counted.
                var eventArgs = TransformToEventPanelInfo(pnl, evnt, predef_evnt);
                if (eventArgs == null)
                    return null;

                // Normalization runs before the event number is set, so the number decoded from
                // evntNum is the final value and is not replaced by normalization.
                eventArgs = NormalizeEventArgsByEventCategory(pnl, evnt, eventArgs);
                eventArgs.iEventNum = EventNumber(evntNum);

                // configurationMode defaults to -1 when the caller gives none.
                ConfigurationModeEventsCheck(pnl, eventArgs, configurationMode);
                // An empty or whitespace monitor type skips metrics entirely. Otherwise the
                // category name is marked on the per-monitor meter, and also on "Total" unless the
                // event type is 160 while MetricsIncludeSDCardType is set.
                var monitorType = MonitorType(pnl, eventArgs);
                if (!string.IsNullOrWhiteSpace(monitorType))
                {
                    if (eventArgs.iEventType != 160 || !NetworkBase.MetricsIncludeSDCardType)
                        EventsContext.Meter("Total", Unit.Events).Mark(((eEventCategory)eventArgs.iEventType).ToString());
                    EventsContext.Meter(monitorType, Unit.Events).Mark(((eEventCategory)eventArgs.iEventType).ToString());
                }

                // These locals are filled by the category switch below and consumed only after the
                // event is inserted (TK insert, credential type, snapshot/recording, SaveEvents).
                EmployeeInfo user = null;
                
                bool openLiveView = false, popupWindow = false, startRecord = false;
                CardInfo cardFromPanel = null;

                // First pass over the category: enriches the event before it is stored and may
                // rewrite its type or subtype.
                switch ((eEventCategory)eventArgs.iEventType)
                {
                    case eEventCategory.EC_CREDENTIAL_GRANTED:
                    case eEventCategory.EC_REQUEST_POINT_GRANTED:
                    case eEventCategory.EC_CARPARKING_GRANTED:
                        
                        // Subtype 5 skips user lookup, the counter update and global antipassback.
                        // The subtype 7 remote activation below still runs.
                        if (eventArgs.iEventSubType != 5)
                        {
                            // EventUser updates eventArgs in place and may set cardFromPanel,
                            // which is later used for the credential type and the TK insert.
                            user = EventUser(ref eventArgs, evnt, pnl.BaseInfo, ref cardFromPanel);
                            
                            // The output group auto-open runs only for a resolved employee with a
                            // positive ID.
                            if (user != null && user.ID > 0)
                            {
                                EmployeeAutoOpenOutputGroupByEmployee(pnl, eventArgs);
                            }
                            var readerInfo = DB.Instance.GetReaderById(eventArgs.IdReader);

                            #region Counter

                            // The short-circuit means readerInfo.bCounter is read only when a user
                            // was found with counting enabled. The user status request is then
                            // queued only if the panel's network is registered.
                            if (user != null && user.bEnabledCount && readerInfo.bCounter)
                            {
                                if (NetworksManager.Instance.IsNetworkExist(pnl.BaseInfo.IdNetwork))
                                {
                                    NetworksManager.Instance.GetNetwork(pnl.BaseInfo.IdNetwork).AddRequestUserStatus(pnl.BaseInfo.IdHardware, new[] { DB.Instance.GetSlotUserById(user.ID, pnl.BaseInfo.ID) }, true);
                                }
                            }

                            #endregion

                            // The event time is shifted back by the panel's stored tick offset
                            // before comparing with UP_TIME. For example, with a 2-hour offset an
                            // event at 10:00 is compared as 08:00, and only events later than
                            // UP_TIME propagate global antipassback.
                            if (eventArgs.dtEventReal - new TimeSpan(pnl.BaseInfo.lTimespanTicks) > UP_TIME)
                            {
                                var globalAntip = DB.Instance.CheckGlobalAnitpassback(eventArgs.IdReader, eventArgs.IdEmpNum);
                                // Each antipassback entry whose network exists is forwarded to
                                // that network. In the debug line, Blocked == 2 is logged as
                                // "enter" and any other value as "exit".
                                foreach (var info in globalAntip.Where(info => NetworksManager.Instance.IsNetworkExist(info.NetworkId)))
                                {
                                    RILCommonDebug.DBG("GlobalAntipass " + info.NetworkId + "-" + info.PanelIdHardware + " " + eventArgs.tDesc + " " + (info.Blocked == 2 ? "enter" : "exit"));
                                    NetworksManager.Instance.GetNetwork(info.NetworkId).AddGlobalAntipass(info);
                                }
                            }

                           
                        }

                        // For subtype 7, the reader's door is looked up and each HLX network
                        // linked to that door gets a remote PC activation message carrying that
                        // network's auth code.
                        if (eventArgs.iEventSubType == 7)
                        {
                            var doorSlot = DB.Instance.GetReaderById(eventArgs.IdReader).IdDoor;
                            var hlxRemoteActivations = DB.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(doorSlot);
                            foreach (var remoteActivation in hlxRemoteActivations.Where(info => dctHlxNetworks.ContainsKey(info.HLXId)))
                            {
                                var net = dctHlxNetworks[remoteActivation.HLXId];
                                var message = new SystemStatusRemotePcActivationMessage(remoteActivation.HLXId, net.Info.AuthCode.ToArray(), remoteActivation.eRemoteActivation);
                                // If the network refuses the message, the timeout handler is
                                // invoked immediately with that message instead of waiting for a
                                // real timeout.
                                if (!net.AddMessage(message))
                                {
                                    OnHlxTimeoutNow(net, new TimeOutNowEventArgs(message));
                                }
                            }
                        }
                        // Camera flags and the car-parking status are updated for every granted
                        // category, including subtype 5.
                        CameraGranted(eventArgs, ref openLiveView, ref popupWindow);
                        SendCarParkingStatus(eventArgs, user);
                        break;
                    case eEventCategory.EC_ACCESS_DENIED:
                    case eEventCategory.EC_REQUEST_POINT_DENIED:
                    case eEventCategory.EC_CARPARKING_DENIED:
                        // Subtypes of 128 and above carry a car-parking subgroup. On a Panel it is
                        // the excess over 128 (131 gives subgroup 3); on an Ac825Panel it is byte
                        // 8 of the raw event. In every case the subtype is then collapsed to 128.
                        if (eventArgs.iEventSubType >= 128)
                        {
                            if (pnl is Panel)
                            {
                                eventArgs.wCarParkingSubGroup = (byte)(eventArgs.iEventSubType - 128);
                            }
                            else if (pnl is Ac825Panel)
                            {
                                eventArgs.wCarParkingSubGroup = evnt[8];
                            }
                            eventArgs.iEventSubType = 128;
                            // Falls back to the panel's description when the event has none.
                            if (String.IsNullOrEmpty(eventArgs.tDesc))
                            {
                                eventArgs.tDesc = pnl.BaseInfo.tDesc;
                            }
                        }
                        // The detailed denied-reason handling needs the reader; without it the
                        // event keeps only what normalization produced.
                        if (eventArgs.ReaderInfo != null)
                        {
                            switch ((eEventDetailsAccessDenied)eventArgs.iEventSubType)
                            {
                                case eEventDetailsAccessDenied.CARD_PASSBACK:
                                case eEventDetailsAccessDenied.NO_ACCESS:
                                case eEventDetailsAccessDenied.REGISTERED_TO_WRONG_DIRECTION:
                                    switch ((eEventCategory)eventArgs.iEventType)
                                    {
                                        case eEventCategory.EC_ACCESS_DENIED:
                                        case eEventCategory.EC_REQUEST_POINT_DENIED:
                                            // When the subtype equals CARD_WITH_PASS, duress comes
                                            // from byte 9 of the raw event being 0; for any other
                                            // subtype it is true only for NO_ACCESS.
                                            bool isDuress = (eventArgs.iEventSubType == (byte)eEventDetailsAccessDenied.CARD_WITH_PASS) ? (evnt[9] == 0) : (eventArgs.iEventSubType == (byte)eEventDetailsAccessDenied.NO_ACCESS);
                                            user = UserIDByCard(ref eventArgs, evnt, pnl.BaseInfo, isDuress, ref cardFromPanel);
                                            // A card linked to an employee gets the unknown-user
                                            // handling, the bio terminal adjustment and a suffix,
                                            // e.g. "Name (credential description)".
                                            if (cardFromPanel != null && cardFromPanel.IdEmpNum > 0)
                                            {
                                                EventUserUnknown(ref eventArgs, cardFromPanel, user);
                                                BioTerminalEvent(cardFromPanel.CredentialType, ref eventArgs);
                                                var accessDescription = GetAccessDescriptionByCredentialType(cardFromPanel);
                                                eventArgs.tFullName = eventArgs.tFullName + " (" + accessDescription + ")";
                                            }
                                            else
                                            {
                                                // With no employee card, the card code is tried as a
                                                // license plate for this reader. On success the name
                                                // becomes the description of credential type entry 5
                                                // followed by the plate.
                                                var licensePlate = WiegandToLicensePlateConverter.ConvertWiegandToLicensePlate(eventArgs.IdReader, (long)eventArgs.iCardCode);
                                                if (!string.IsNullOrEmpty(licensePlate))
                                                {
                                                    var cardType = NetworkBase.CredentialTypes[5].tDesc;
                                                    eventArgs.tFullName = cardType + " " + licensePlate;
                                                }
                                            }
                                            break;
                                        case eEventCategory.EC_CARPARKING_DENIED:
                                            // Car-parking denials identify the person by the PIN
                                            // carried in the event rather than by card.
                                            var pinCode = PINCode(evnt, pnl.BaseInfo);
                                            if (!String.IsNullOrEmpty(pinCode))
                                            {
                                                user = GetEmployeeByPINOrDuress(pinCode);
                                                // The lookup result is dereferenced directly, and an
                                                // ID of 0 or less counts as no match.
                                                if (user.ID > 0)
                                                {
                                                    eventArgs.IdEmpNum = user.ID;
                                                    eventArgs.tFullName = user.tDesc + " (" + Strings.strPINCode + ")";
                                                    // A user whose access group ID is 1000000 has the
                                                    // event rewritten to type and subtype 25. That type
                                                    // also changes the camera check below and falls
                                                    // outside every range of the publishing dispatch, so
                                                    // the event goes to FirePoolingEvent.
                                                    if (user.UserAccGrp.ID == 1000000)
                                                    {
                                                        eventArgs.iEventType = 25;
                                                        eventArgs.iEventSubType = 25;
                                                    }
                                                    else if (eventArgs.iEventSubType != (byte)eEventDetailsAccessDenied.PIN_WITH_PASS)
                                                    {
                                                        // Any other matched PIN is marked with subtype 254
                                                        // unless the denial was already PIN_WITH_PASS.
                                                        eventArgs.iEventSubType = 254;
                                                    }
                                                }
                                                else
                                                {
                                                    // An unmatched PIN is shown in clear in the event
                                                    // name.
                                                    eventArgs.tFullName = Strings.strPINCode + " :  " + pinCode;
                                                }
                                            }
                                            else
                                            {
                                                eventArgs.tFullName = Strings.strPINCode + " (" + Strings.strUnknown + ")";
                                            }
                                            break;
                                    }
                                    break;
                                case eEventDetailsAccessDenied.ANTIPASSBACK_TIMEOUT:
                                case eEventDetailsAccessDenied.ANTIPASSBACK_NO_EXIT:
                                case eEventDetailsAccessDenied.ANTIPASSBACK_NO_ENTRY:
                                case eEventDetailsAccessDenied.CASINO_JETON:
                                case eEventDetailsAccessDenied.ACL_NO_ACCESS:
                                case eEventDetailsAccessDenied.ACCEPTED_BY_ACL_AND_NO_PASSBACK:
                                case eEventDetailsAccessDenied.ACCEPTED_BY_ACL_AND_CASINO_JETON:
                                case eEventDetailsAccessDenied.INCORRECT_DESTINATION:
                                case eEventDetailsAccessDenied.LIMP_MODE:
                                case eEventDetailsAccessDenied.BMS_ANTIPASSBACK:
                                case eEventDetailsAccessDenied.CARPARKING_SUB_GROUP:
                                    // These antipassback, ACL and parking reasons resolve the user
                                    // from the card and then append the area/parking description.
                                    user = EventUser(ref eventArgs, evnt, pnl.BaseInfo, ref cardFromPanel);
                                    FullAreaParkingDescription(ref eventArgs);
                                    break;
                                case eEventDetailsAccessDenied.ACCEPT_WITH_DELAY:
                                case eEventDetailsAccessDenied.ACCEPT_WITHOUT_DELAY:
                                    // Duplicate-card reasons rebuild the card from the raw event,
                                    // with the delay flag true only for ACCEPT_WITH_DELAY. The
                                    // card and site codes and the card text are copied onto the
                                    // event.
                                    var duplicationCard = CardInfoFromPanelEvent(evnt, eventArgs.ReaderInfo, true, eventArgs.iEventSubType == (byte)eEventDetailsAccessDenied.ACCEPT_WITH_DELAY, eventArgs.dtEventReal, pnl.BaseInfo);
                                    eventArgs.iCardCode = duplicationCard.iCardCode;
                                    eventArgs.iSiteCode = duplicationCard.iSiteCode;
                                    eventArgs.tFullName = Strings.strCard + ": " + duplicationCard.tDesc;
                                    break;
                            }
                        }

                        // Camera action needs a reader with a camera. Type 25 (possibly set by the
                        // PIN rewrite above) uses the recorded flag, and other types use the
                        // denied flag. Option 1 opens live view, option 2 a popup, and any other
                        // option nothing.
                        if (eventArgs.ReaderInfo != null && eventArgs.ReaderInfo.iCamera != 0)
                        {
                            if ((eventArgs.iEventType == 25 && eventArgs.ReaderInfo.bCameraRecorded) ||
                                (eventArgs.iEventType != 25 && eventArgs.ReaderInfo.bCameraDenied))
                            {
                                switch (eventArgs.ReaderInfo.iCameraOption)
                                {
                                    case 1: openLiveView = true; break;
                                    case 2: popupWindow = true; break;
                                }
                            }
                        }

                        break;

                    case eEventCategory.EC_INPUT:

                        if (eventArgs.iEventSubType == 2 /* Door opened */ || eventArgs.iEventSubType == 4 /* Input activated */)
                        {
                            // The door slot is the low nibble of the event source, so a source of
                            // 0x23 maps to door slot 3 on this panel.
                            eventArgs.Door = DB.Instance.GetDoorBySlot((byte)(eventArgs.iEventSource & 0x0F), pnl.BaseInfo.ID);
                            eventArgs.DoorWarnings = DB.Instance.GetDoorWarningByDoor(eventArgs.Door.ID);

                            // Camera option 1 opens live view only if at least one of the door's
                            // warnings has popups enabled; option 2 always opens the popup.
                            switch (eventArgs.Door.iCameraOption)
                            {
                                case 1:
                                    if (eventArgs.DoorWarnings.Any(info => info.bPopupEnabled))
                                    {
                                        openLiveView = true;
                                    }
                                    break;
                                case 2:
                                    popupWindow = true;
                                    break;
                            }
                        }

                        // Source 0 refers to the panel itself, so its description is used.
                        if (eventArgs.iEventSource == 0)
                        {
                            eventArgs.tDesc = pnl.BaseInfo.tDesc;
                        }

                        // Every input event requests a save, whatever its subtype.
                        startRecord = true;
                        break;

                    case eEventCategory.EC_CARPARKING_FULL:
                    case eEventCategory.EC_CARPARKING_SPACES:
                        // A nonzero subtype is used as a car-parking user group id, and that
                        // group's description is appended.
                        if (eventArgs.iEventSubType != 0)
                        {
                            eventArgs.tDesc = eventArgs.tDesc + " " + DB.Instance.GetUserGroupCarParkingById(eventArgs.iEventSubType).tDesc;
                        }
                        else
                        {
                            eventArgs.tDesc = eventArgs.tDesc + pnl.BaseInfo.tDesc + " " + eventArgs?.tDesc;
                        }
                        break;

                    case eEventCategory.EC_CARPARKING_GRANTED_FULL:
                    case eEventCategory.EC_CARPARKING_DENIED_FULL:
                    case eEventCategory.EC_CARPARKING_INCORRECT_PASSAGE:
                        // The user is resolved from the event first. When a card slot is known,
                        // the card is then reloaded from the database by panel and slot, replacing
                        // any card EventUser returned.
                        user = EventUser(ref eventArgs, evnt, pnl.BaseInfo, ref cardFromPanel);
                        if (eventArgs.IdCardSlot > 0)
                        {
                            cardFromPanel = DB.Instance.GetCardByPanelAndSlot(eventArgs.IdCardSlot, eventArgs.IdPanel);
                        }
                        // These car-parking events use the camera's logged flag rather than the
                        // granted/denied flags.
                        if (eventArgs.ReaderInfo != null && eventArgs.ReaderInfo.iCamera != 0 && eventArgs.ReaderInfo.bCameraLogged)
                        {
                            switch (eventArgs.ReaderInfo.iCameraOption)
                            {
                                case 1: openLiveView = true; break;
                                case 2: popupWindow = true; break;
                            }
                        }
                        break;

                    case eEventCategory.EC_DOOR_RELAY_OFF:
                    case eEventCategory.EC_AUX_RELAY_OFF:
                        // The input slot is derived from byte 7 of the raw event. The status
                        // becomes 1 only for event type 51, otherwise 0, and is raised on a clone
                        // so the panel's own input object is not modified here.
                        int inpnum = EventPanelInfo.InputSlotByEventSource(evnt[7]);
                        if (pnl.Inputs.Any(i => i.IdInOut == inpnum))
                        {
                            var IO = ((InOutInfo)pnl.Inputs.First(i => i.IdInOut == inpnum).Clone());
                            var InputChanged = ((InOutInfo)IO.Clone());
                            InputChanged.wStatus = (byte)(eventArgs.iEventType == 51 ? 1 : 0);
                            OnInputStatusChanged(pnl, InputChanged);  // don't want to wait till monitor completes check status.
                        }
                        break;

                    case eEventCategory.EC_DOOR_RELAY_ON:
                    case eEventCategory.EC_AUX_RELAY_ON:
                        // The output slot is derived from byte 7 of the raw event, the same way as
                        // the input slot above.
                        int outnum = EventPanelInfo.OutputSlotByEventSource(evnt[7]);

                        if (pnl.Outputs.Any(o => o.IdInOut == outnum))
                        {
                            var OutputChanged = ((InOutInfo)pnl.Outputs.First(o => o.IdInOut == outnum).Clone());
                            OutputChanged.wStatus = (byte)(eventArgs.iEventType == 49 ? 1 : 0);
                        }
                        break;

                    case eEventCategory.EC_ALARM:
                        // Panel links for this alarm are attached before the subtype is examined.
                        eventArgs.LinksInfo = DB.Instance.GetLinkPanelByAlarmEvent(eventArgs);

                        switch (eventArgs.iEventSubType)
                        {
                            case (byte)eLinkEventCarparking.INPUT_CARPARKING_FULL_STATUS_CHANGED:
                            case (byte)eLinkEventCarparking.INPUT_CARPARKING_SPACES_STATUS_CHANGED:
                            case (byte)eLinkEventCarparking.INPUT_CARPARKING_INCORRECT_PASSAGE_STATUS_CHANGED:

                                // For car-parking status alarms with a positive source, the source
                                // is used as the car-parking group id in the description, e.g.
                                // "Panel - Group".
                                if (eventArgs.iEventSource > 0)
                                {
                                    eventArgs.tDesc = pnl.BaseInfo.tDesc + " - " + DB.Instance.GetUserGroupCarParkingById(eventArgs.iEventSource).tDesc;
                                }
                                break;
                        }

                        startRecord = true;
                        break;

                    case eEventCategory.EC_AUTHENTICATE_PENDING:
                    case eEventCategory.EC_AUTHENTICATE_SUCCESS:
                    case eEventCategory.EC_AUTHENTICATE_FAILURE:
                        // Authentication events only resolve the user and card; they set no camera
                        // or save flags.
                        user = EventUser(ref eventArgs, evnt, pnl.BaseInfo, ref cardFromPanel);
                        break;
                    case eEventCategory.EC_POWER_ON:
                    case eEventCategory.EC_POWER_OFF:
                    case eEventCategory.EC_BATTERY_ON:
                    case eEventCategory.EC_BATTERY_OFF:
                    case eEventCategory.EC_ENCLOSURE_OPEN:
                        startRecord = true;
                        break;
                    // These categories need no enrichment; the shared steps below still store and
                    // publish them.
                    case eEventCategory.EC_SYSTEM_START:
                    case eEventCategory.EC_INTERNET_PING_FAILURE:
                        break;
                    case eEventCategory.EC_DESFIRE_DIVERSIFIED_KEY_STATUS:
                         break;

                    case eEventCategory.EC_SD_CARD_VOLUME_ALERT:
                    {
                        // The SD card alert handler gets the raw bytes as well as the event, and
                        // the event requests a save.
                        SDCardAlertHandle(eventArgs, pnl, evnt);
                        startRecord = true;
                        break;
                    }
                    case eEventCategory.EC_DB_EMPTY:
                        // An empty panel database triggers a download of data to that panel; the
                        // event is still stored as usual.
                        DownloadDataOnPanelDBEmpty(pnl);
                        break;
                }

                // A type outside the category enum is reported as unsuitable panel data with the
                // type in two-digit hex (200 becomes "C8") plus the event date and time. The event
                // is still inserted.
                if (!Enum.IsDefined(typeof(eEventCategory), eventArgs.iEventType))
                {
                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(pnl.BaseInfo, NetworkBase.eWrongUploadDataType.EventType, eventArgs.iEventType.ToString("X2"), eventArgs.dtEventReal.ToShortDateString() + @" " + eventArgs.dtEventReal.ToShortTimeString());
                }

                RILCommonDebug.DBG($" {EventPanelInfo.SetEventDescription(eventArgs.iEventType, eventArgs.iEventSubType, eventArgs.iEventSource)} -  {eventArgs.tDesc}");
                RILCommonDebug.DBG("osdpinert event");

                // Only in certain events
                EventAccessCardCredentialType(eventArgs, cardFromPanel, user);

                // The location is filled from byte 7 of the raw event only when empty, and falls
                // back to the "unknown" string so nothing is stored without a description.
                if (string.IsNullOrWhiteSpace(eventArgs.tDesc))
                {
                    DB.Instance.EventLocation(evnt[7], pnl.BaseInfo, ref eventArgs);
                    if (string.IsNullOrWhiteSpace(eventArgs.tDesc))
                    {
                        eventArgs.tDesc = Strings.strUnknown;
                    }
                }

                // The returned object replaces eventArgs, so everything after this point (ID,
                // logging, TK, publishing) uses the stored record.
                eventArgs = DB.Instance.InsertEvent(eventArgs);

                // Only Panel devices persist the event number, passed through ValidEventNum; other
                // IPanel types skip this.
                if (pnl is Panel)
                {
                    DB.Instance.UpdateEventNum(pnl.BaseInfo.ID, pnl.BaseInfo.ValidEventNum(eventArgs.iEventNum), 0);
                }

                // An event dated before 2010 triggers a clock push, but only to an enabled panel
                // whose status is 1.
                if (eventArgs.dtEventReal.Year < 2010)
                {

                    var networksDaylightInfo = DB.Instance.GetNetworksDaylightById(eventArgs.IdNetwork);
                    // With no daylight info for the network, the DST adjustment is zero and only
                    // the panel's own offset is sent.
                    var timespanDst = networksDaylightInfo?.GetTimespan() ?? new TimeSpan();

                    if (pnl is Panel panel)
                    {
                        if (panel.Info.bEnabled && panel.Info.wStatus == 1)
                        {
                            panel?.Push(new UpdateTimeDateMessage(0, eventArgs.IdNetwork, panel.Info.IdHardware, new TimeSpan(panel.Info.lTimespanTicks).Add(timespanDst), true));
                        }
                    }
                    else if (pnl is Ac825Panel)
                    {
                        if (pnl.BaseInfo.bEnabled && pnl.BaseInfo.wStatus == 1)
                        {
                            var net = NetworksManager.Instance.GetNetwork(pnl.BaseInfo.IdNetwork);
                            // Ac825 panels get the time update through their network queue rather
                            // than a direct message.
                            net.AddUpdateTime(Ac825PanelInfo.IdHardware825, true);
                        }
                    }
                }

                var EventFullDescription = EventPanelInfo.SetEventDescription(eventArgs.iEventType, eventArgs.iEventSubType, eventArgs.iEventSource);
                RILCommonDebug.DBG($"Event ID: {eventArgs.ID}, Event Date Time: {eventArgs.dtEventReal}, Event Location: {eventArgs.tDesc}, Event Category: {EventFullDescription}, {(eEventCategory)eventArgs.iEventType}, Event Description: {eventArgs.tFullName}, Network ID {eventArgs.IdNetwork}, Panel ID {eventArgs.IdPanel}");

#pragma warning disable 618
                // Second pass over the category, now after any rewrite to type 25. Access events
                // are copied to TK only when sync is ready and a user with a positive ID was
                // resolved.
                switch ((eEventCategory)eventArgs.iEventType)
#pragma warning restore 618
                {
                    case eEventCategory.EC_CREDENTIAL_GRANTED:
                    case eEventCategory.EC_REQUEST_POINT_GRANTED:
                    case eEventCategory.EC_CARPARKING_GRANTED:
                    case eEventCategory.EC_ACCESS_DENIED:
                    case eEventCategory.EC_REQUEST_POINT_DENIED:
                    case eEventCategory.EC_CARPARKING_DENIED:
                        if (tksSync.IsReadyToSync)
                        {
                            if (user?.ID > 0)
                            {
                                DB.Instance.TKInsertEvent(eventArgs, user, cardFromPanel);
                            }
                        }
                        break;
                }
    
                // Snapshot or recording is requested only if some branch set a camera flag.
                if (openLiveView || popupWindow)
                {
                    CreatesnapOrStartRecord(eventArgs, openLiveView, popupWindow);
                }
                // Publishing is chosen by type range: 145–147 and 17–47 go out as access events,
                // alarms go to AlarmEventHandle with no remoting fire here, and all others go out
                // as pooling events. For example, type 146 goes out as an access event.
                if (eventArgs.iEventType >= 145 && eventArgs.iEventType <= 147) // carparking
                {
                    ServerRemoting.FireAccessEvent(AC215Commands.EventsUpdate, eventArgs);
                }
                else if (eventArgs.iEventType >= 17 && eventArgs.iEventType <= 47) // access control
                {
                    ServerRemoting.FireAccessEvent(AC215Commands.EventsUpdate, eventArgs);

                    // Within the access range, these subtypes also request a save, in addition to
                    // any flag set earlier.
                    switch (eventArgs.iEventSubType)
                    {
                        case 2: // E_DOOR_OPENED
                        case 3: // E_DOOR_CLOSED
                        case 4: // E_ENTRY_SENSOR_ON
                        case 6: // E_EXIT_SENSOR_ON
                        case 49:
                        case 50:
                        case 51:
                        case 58:
                            startRecord = true;
                            break;
                    }
                }
                else if (eventArgs.iEventType == (byte)eEventCategory.EC_ALARM) // alarms
                {
                    AlarmEventHandle(pnl, eventArgs);
                }
                else
                {
                    ServerRemoting.FirePoolingEvent(AC215Commands.EventsUpdate, eventArgs);
                }
                
                // Saving happens only when some step requested it and the database connection has
                // been created.
                if (startRecord && (DB.Instance.GetConnectionCreated()))
                {
                    DB.Instance.SaveEvents();
                }

                return eventArgs;
            }
            catch (Exception ex)
            {
                // Errors are always logged. The wrong-data report with the exception message is
                // sent only while a debugger is attached, and the caller always gets null.
                RILCommonDebug.ErrorLog(ex, true);
                if (Debugger.IsAttached)
                {
                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(pnl.BaseInfo, NetworkBase.eWrongUploadDataType.EventWrongData, "", ex.Message);
                }
                return null;
            }
        }
    }
}
