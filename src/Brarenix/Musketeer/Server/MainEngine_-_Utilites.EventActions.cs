/*
 * Handles panel events for MainEngine. When a panel reports an empty database, it puts the panel's
 * network into configuration mode and downloads the panel and its extensions. It also records SD
 * card alerts, clears configuration mode when access events arrive, and triggers auto-open
 * outputs. Other duties are building location text for bad event sources, taking camera snapshots
 * and recordings, keeping car parking counters with full-area broadcasts, and decoding PIN, card
 * and date fields from raw event bytes. State shared across these methods includes the
 * configuration-mode entries kept by _networkManagment, the ConfigurationMode and
 * ConfigurationModeSD flags on Ac825Panel, and the counters in dctCarParkings. Most methods catch
 * every exception and pass it to RILCommonDebug.ErrorLog, so one bad event never reaches the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server
{
    using Resources = Brarenix.Musketeer.Shared.SharedResources.Resources;
    sealed partial class MainEngine
    {
        #region Configuration mode

        /// <summary>
        /// Sends db to panel if it was found empty and starting configuration mode
        /// </summary>
        private void DownloadDataOnPanelDBEmpty(IPanel pnl)
        {
            // The cast to Ac825Panel throws for any other panel type; the catch below logs it, and
            // in that case nothing is downloaded.
            try
            {
                ((Ac825Panel)pnl).ConfigurationModeSD = false;
                // ConfigurationModeSD, which SDCardAlertHandle sets for the missing or badly
                // formatted card subtype, is always cleared here, while ConfigurationMode is only
                // raised when the feature is enabled.
                if (ConfigurationModeEnable)
                {
                    ((Ac825Panel)pnl).ConfigurationMode = true;
                }

                // Marks the network as being in configuration mode; ConfigurationModeEventsCheck
                // later calls the same method with false once the panel reports mode off and sends
                // access events.
                this._networkManagment.AddConfigurationMode(pnl.BaseNetInfo.ID, true);

                RILCommonDebug.DBG($"Network #{pnl.BaseNetInfo.ID} - {pnl.BaseNetInfo.tDesc} Panel's DB isempty, Download to  {pnl.BaseInfo.tDesc}");
                // The main panel's info supplies IdNetwork, which the loop below uses to find the
                // extension panels that share its network.
                BasePanelInfo others = pnl.BaseInfo;

                // download panel
                DB.Instance.DownloadPanel(others);

                // download all extension panels in the same network

                foreach (PanelExt825Info others825 in DB.Instance.GetPanelsEnabledByNet(others.IdNetwork, true).Where(p => p is PanelExt825Info).ToArray())
                {
                    // Each enabled PanelExt825Info in that network gets its own download, always
                    // after the main panel's download.
                    DB.Instance.DownloadPanel(others825);
                    RILCommonDebug.DBG("Download to " + others825.tDesc);
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        #endregion

        #region SD Card

        /// <summary>
        /// Handles SD card alerts by inserting the matching message into the database.
        /// </summary>
        private void SDCardAlertHandle(EventPanelInfo evnt_pnl, IPanel pnl, byte[] evnt)
        {
            // Only these two subtypes are handled; any other subtype leaves the method without
            // effect.
            const UInt16 SubTypeSDCardFailure = 2;
            const UInt16 SubTypeNoSDCardOrBadFormat = 1;

            try
            {
                if (evnt_pnl.iEventSubType == SubTypeSDCardFailure)
                {
                    byte[] sd_failureSN = new byte[4];
                    // Bytes 8 to 11 of the event hold the card serial in big-endian order, so they
                    // are reversed on little-endian hosts; for example 00 00 01 02 becomes S/N
                    // 258.
                    Array.Copy(evnt, 8, sd_failureSN, 0, sd_failureSN.Length);

                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(sd_failureSN);
                    }

                    UInt32 sn = (UInt32)BitConverter.ToInt32(sd_failureSN, 0);
                    String snStr = sn.ToString();
                    String msgEvt = String.Format("{0}: S/N# {1}", Resources.ErrorMessagesStrings.strSD_failure, sn);
                    String msgEvtEng = String.Format("{0}: S/N# {1}", Resources.ErrorMessagesStrings.GetEngByName("strSD_failure"), sn);
                    String msgPAddr = "";

                    // Reads four 5-byte page records at offsets 12, 17, 22 and 27, each a 4-byte
                    // big-endian address followed by a 1-byte error code, so the event must be at
                    // least 32 bytes long or the copy throws into the catch.
                    for (int i = 12; i < 12 + 4 * 5; i += 5)
                    {
                        byte[] PageAddress = new byte[4];
                        Array.Copy(evnt, i, PageAddress, 0, PageAddress.Length);
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(PageAddress);
                        }

                        UInt32 addr = (UInt32)BitConverter.ToInt32(PageAddress, 0);
                        Byte err = evnt[i + 4];
                        // A record whose address and error code are both zero is left out of the
                        // text.
                        if (addr > 0 || err > 0)
                        {
                            // Records at offset 17 or later get a leading separator, whether or
                            // not an earlier record was written.
                            if (i > 16)
                            {
                                msgPAddr += ", ";
                            }
                            // The X2 format gives at least two hex digits, so address 0x1A2B
                            // prints as 0x1A2B and address 5 prints as 0x05.
                            msgPAddr += String.Format("{0} 0x{1}; {2} {3}", Resources.EventStrings.strPage_address, addr.ToString("X2"), Resources.EventStrings.strErrorID, err);
                        }

                    }

                    // Counts earlier messages for this panel that have the same English text; if
                    // two already exist, addFld becomes ", <Error> 3" so repeats can be told
                    // apart.
                    int msg_cnt = DB.Instance.GetMessagesCountSDCard(msgEvtEng, pnl.BaseInfo.ID);

                    String addFld = msg_cnt > 0 ? String.Format(", {0} {1}", Resources.Strings.strError, msg_cnt + 1) : "";
                    DB.Instance.InsertMessageForm(msgEvt, msgEvtEng, "", "", addFld, "", pnl.BaseInfo.ID, "AxTraxNG", 0, pnl.BaseInfo.tDesc, msgPAddr, "");
                    RILCommonDebug.DBG(String.Format("Network #{0} - {1} SD Card failed on  {2}", pnl.BaseNetInfo.ID, pnl.BaseNetInfo.tDesc, pnl.BaseInfo.tDesc));
                }
                else if (evnt_pnl.iEventSubType == SubTypeNoSDCardOrBadFormat)
                {
                    // The missing or badly formatted card subtype puts the network into
                    // configuration mode before the cast, so for a non-825 panel the network entry
                    // is still added even though the cast then throws.
                    _networkManagment.AddConfigurationMode(pnl.BaseNetInfo.ID, true);
                    ((Ac825Panel)pnl).ConfigurationModeSD = true;

                    MessageInfo msg = new MessageInfo();
                    msg.dtDate = DateTime.Now;
                    msg.tEvent = Resources.Strings.strSD_Card_does_NOT_exist;
                    msg.tEventEng = Resources.Strings.GetEngByName("strSD_Card_does_NOT_exist");
                    msg.tDetails = pnl.BaseInfo.tDesc;
                    msg.IdPanel = pnl.BaseInfo.ID;
                    DB.Instance.InsertMessage(msg);

                    RILCommonDebug.DBG(String.Format("Network #{0} - {1} SD Card does NOT exist on {2}", pnl.BaseNetInfo.ID, pnl.BaseNetInfo.tDesc, pnl.BaseInfo.tDesc));
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        #endregion

        #region ConfigurationModeEventsCheck

        private void ConfigurationModeEventsCheck(IPanel pnl, EventPanelInfo evnt_pnl, int configurationMode)
        {
            try
            {
                // Nothing happens unless the feature is enabled and the panel reports
                // configurationMode 0.
                if (!ConfigurationModeEnable)
                {
                    return;
                }

                if (configurationMode != 0)
                    return;

                // The category is converted only so it can be named in the log line below.
                eEventCategory peCategory = (eEventCategory)evnt_pnl.iEventType;

                switch ((UInt16)evnt_pnl.iEventType)
                {
                    // A card, door or PC access event while the panel reports mode off sets the
                    // network's configuration-mode entry to false; pnl825 is null for other panel
                    // types, so the log shows empty values there.
                    case (UInt16)PanelEvent.CardEventCategory:
                    case (UInt16)PanelEvent.DoorEventCategory:
                    case (UInt16)PanelEvent.PCAccessEventCategory:
                        Ac825Panel pnl825 = pnl as Ac825Panel;
                        RILCommonDebug.DBG(string.Format("{0}, {1} - Event category {2} received during configuration mode OFF, NG:{3}, Panel:{4}", pnl.BaseNetInfo.tDesc, pnl.BaseInfo.tDesc,
                            peCategory, pnl825?.ConfigurationMode, pnl825?.ConfigurationModePanelStatus));
                        _networkManagment.AddConfigurationMode(pnl.BaseNetInfo.ID, false);
                        break;
                }
            }

            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion

        #region Auto open

        private void EmployeeAutoOpenOutputGroupByEmployee(IPanel pnl, EventPanelInfo evnt_pnl)
        {
            try
            {
                // The rule is looked up by employee and acts only when it has a positive output
                // group, lists the event's reader, and its timezone is active now.
                AutoOpenInfo autoOpen = DB.Instance.GetAutoOpenByEmployee(evnt_pnl.IdEmpNum);
                if (autoOpen != null && autoOpen.OutputGroupID > 0 &&
                    autoOpen.Readers.Any(r => r == evnt_pnl.IdReader) &&
                    TimezoneChecker.Instance.IsTimezoneNow(autoOpen.TimezoneID))
                {
                    // Takes the absolute gap between the event time and now, so an event 10
                    // seconds in the past or the future both give 10 seconds; events further away
                    // than PAUSE_PERIOD open nothing.
                    TimeSpan delay = evnt_pnl.dtEventReal - DateTime.Now;
                    if (delay.TotalSeconds < 0)
                        delay = delay.Negate();

                    if (delay < PAUSE_PERIOD)
                    {
                        InOutPanelInfo[] outputs = DB.Instance.GetOutputPanelByGroup(autoOpen.OutputGroupID);
                        if (outputs != null)
                            _networkManagment.OpenOutputs(outputs, autoOpen.dtTimer, 2);
                    }
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        #endregion

        #region Location validation
        /// <summary>
        /// Gets textual event location 
        /// </summary>
        private void EventLocationValidation(EventPanelInfo evnt_pnl, BasePanelInfo panel,
            BaseEntityInfo EventLocationEntity, byte evnt7)
        {
            // The outer finally always puts the panel description in front of tDesc, even when the
            // inner catch reports an exception instead of the built text.
            try
            {
                try
                {
                    string m_strNotImplemented = " (" + Resources.Strings.strNotImplemented + ")";
                    // The text is chosen by the entity's runtime type, and all branches except the
                    // last end with the not-implemented note; the last branch reports invalid data
                    // with evnt7 in hex.
                    if (EventLocationEntity is ReaderInfo)
                        evnt_pnl.tDesc = Resources.Strings.strReader + " " +
                            ((ReaderInfo)EventLocationEntity).wReader.ToString() + m_strNotImplemented;
                    else if (EventLocationEntity is DoorInfo)
                        evnt_pnl.tDesc = Resources.Strings.strDoor + " " +
                            ((DoorInfo)EventLocationEntity).wDoorNumber.ToString() + m_strNotImplemented;
                    else if (EventLocationEntity is InOutInfo)
                    {
                        evnt_pnl.tDesc = ((((InOutInfo)EventLocationEntity).eTypeFunction == eInOutType.Input) ?
                            Resources.Strings.strInput : Resources.Strings.strOutput);
                        evnt_pnl.tDesc = evnt_pnl.tDesc + " " + ((InOutInfo)EventLocationEntity).IdInOut.ToString()
                            + m_strNotImplemented;
                    }
                    else if (EventLocationEntity is EventPanelInfo)
                        evnt_pnl.tDesc = Resources.Strings.strLocation + " " + evnt7.ToString("X2") +
                            m_strNotImplemented;
                    else
                        evnt_pnl.tDesc = Resources.Strings.strInvalidData + " " + evnt7.ToString("X2");
                    // Reports the unsuitable event source with evnt7 in hex and the text just
                    // built; the catch reports the exception message instead.
                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(panel,
                        NetworkBase.eWrongUploadDataType.EventSource, evnt7.ToString("X2"), evnt_pnl.tDesc, 0);
                }
                catch (Exception exp)
                {
                    RILCommonDebug.ErrorLog(exp);
                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(panel,
                        NetworkBase.eWrongUploadDataType.EventSource, evnt7.ToString("X2"), exp.Message, 0);
                }
            }
            finally
            {
                // For example, panel "Main" and tDesc "Reader 2 (…)" give "Main Reader 2 (…)"; if
                // an exception came before tDesc was set, the earlier tDesc is kept and prefixed.
                evnt_pnl.tDesc = panel.tDesc + " " + evnt_pnl.tDesc;
            }
        }
        #endregion

        #region Camera functionality

        private void CreatesnapOrStartRecord(EventPanelInfo evnt_pnl, bool createsnap, bool startrecord)
        {
            try
            {
                // Without a matching event code, cameraInfo stays null and recTime keeps its
                // default, so nothing below runs.
                BaseEntityInfo cameraInfo = null;
                DateTime recTime = new DateTime();

                // The two access code ranges use the reader's camera and recording time, and a
                // disconnected door sensor uses the door's; every other code gets no camera.
                if ((evnt_pnl.iEventType >= (UInt16)PanelEvent.EventCodeAccessGrantedCardOrPinPlusReader &&
                    evnt_pnl.iEventType <= (UInt16)PanelEvent.EventCodeMaskedCardDeniedNoAccess) ||
                    (evnt_pnl.iEventType >= (UInt16)PanelEvent.EventCodeEnterPinOnKeypad &&
                    evnt_pnl.iEventType <= (UInt16)PanelEvent.EventCodeDuress))
                {
                    cameraInfo = DB.Instance.GetCameraByTypeAndID(evnt_pnl.ReaderInfo.eCameraType, evnt_pnl.ReaderInfo.iCamera);
                    recTime = evnt_pnl.ReaderInfo.dtVitraxRecording;
                }
                else if (evnt_pnl.iEventType == (UInt16)PanelEvent.EventCodeDoorSensorDisconnected)
                {
                    cameraInfo = DB.Instance.GetCameraByTypeAndID(evnt_pnl.Door.eCameraType, evnt_pnl.Door.iCamera);
                    recTime = evnt_pnl.Door.dtVitraxRecording;
                }

                if (cameraInfo != null)
                {
                    if (createsnap)
                    {
                        // CameraId is only set when a snapshot came back, so a failed snapshot
                        // leaves both fields unset.
                        evnt_pnl.CameraSnapshot = CreateSnapshot(evnt_pnl, cameraInfo);
                        if (evnt_pnl.CameraSnapshot != null)
                        {
                            evnt_pnl.CameraId = cameraInfo.ID;
                        }
                    }

                    if (startrecord)
                    {
                        // Recording starts whether or not the snapshot succeeded.
                        StartRecording(cameraInfo, recTime);
                    }
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        #endregion

        #region Car parking

        private void SendCarParkingStatus(EventPanelInfo evnt_pnl, EmployeeInfo emp)
        {
            try
            {
                // Events without a reader are ignored, and a reader that belongs to several car
                // parking areas updates each of them in turn.
                if (evnt_pnl.ReaderInfo != null)
                {
                    var evntPnlInfo = evnt_pnl;
                    foreach (var acc in dctCarParkings.Values)
                    {
                        var reader = acc.AreaReaders.FirstOrDefault(r => r.IdReader == evntPnlInfo.ReaderInfo.ID);
                        if (reader != null)
                        {
                            byte UserGroupID = 0;
                            bool isFull = false;
                            // In area-wide mode, an exit lowers the counter to no less than 0 and
                            // an entry raises it to no more than the maximum; with max 50 and
                            // count 50, an entry keeps 50 and isFull is true.
                            if (!acc.bCarParkingByGroup)
                            {
                                if (reader.bExit)
                                {
                                    acc.iCarParkingCurrCounter--;
                                    if (acc.iCarParkingCurrCounter < 0)
                                        acc.iCarParkingCurrCounter = 0;
                                }
                                else
                                {
                                    acc.iCarParkingCurrCounter++;
                                    if (acc.iCarParkingCurrCounter > acc.iCarParkingMaxCounter)
                                        acc.iCarParkingCurrCounter = acc.iCarParkingMaxCounter;
                                }
                                isFull = (acc.iCarParkingCurrCounter >= acc.iCarParkingMaxCounter);

                                RILCommonDebug.DBG("SendCarParkingStatus " + acc.tDescCarParking + " " + acc.iCarParkingCurrCounter.ToString() + "/" + acc.iCarParkingMaxCounter.ToString());
                                // The new count is saved and sent to clients before the full-area
                                // message goes to the panels.
                                DB.Instance.UpdateAccessAreaCounter(acc, true);
                                ServerRemoting.FireEntitiesChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { acc },
                                    EntityType.AccessArea, EntityAction.Update, false, false));
                            }
                            else if (emp != null)
                            {
                                // In grouped mode the group comes from the employee's
                                // wParkingSubGroup; with a null emp no count changes, and the
                                // message below is sent with group 0 and isFull false.
                                var group = acc.UserGroupCarParkings.FirstOrDefault(g => g.ID == emp.wParkingSubGroup);
                                if (group != null)
                                {
                                    if (reader.bExit)
                                    {
                                        group.iCarParkingCurrCount--;
                                        if (group.iCarParkingCurrCount < 0)
                                            group.iCarParkingCurrCount = 0;
                                    }
                                    else
                                    {
                                        group.iCarParkingCurrCount++;
                                        if (group.iCarParkingCurrCount > group.iCarParkingMaxCount)
                                            group.iCarParkingCurrCount = group.iCarParkingMaxCount;
                                    }
                                    isFull = (group.iCarParkingCurrCount >= group.iCarParkingMaxCount);

                                    RILCommonDebug.DBG("SendCarParkingStatus " + group.tDesc + " " + group.iCarParkingCurrCount.ToString() + "/" + group.iCarParkingMaxCount.ToString());
                                    DB.Instance.UpdateUserGroupCarParkingCounter(group, true);
                                    ServerRemoting.FireEntitiesChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { group },
                                      EntityType.CarParkingUserGroup, EntityAction.Update, false, false));
                                    // The group ID is cut to a byte for the panel message, so IDs
                                    // above 255 wrap.
                                    UserGroupID = (byte)group.ID;
                                }
                                else
                                {
                                    RILCommonDebug.DBG("Employee " + emp.tFirstName + " " + emp.tLastName + " doesn't have valid user group for access area " +
                                        acc.tDesc);
                                    // With no matching group, continue skips the full-area message
                                    // for this area and moves to the next one.
                                    continue;
                                }
                            }

                            // Send AA message to all panels

                            _networkManagment.SendFullAreaMessage(acc, UserGroupID, isFull);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        /// <summary>
        /// Resends an area's state from its dctCarParkings entry; this method has no try, so a
        /// missing key throws KeyNotFoundException to the caller.
        /// </summary>
        private void SendFullAreaStatus(AccAreaInfo acc)
        {
            if (acc.bCarParkingByGroup)
            {
                // Grouped areas first send an area-level message with group 0 and not full, then
                // one message per group, marked full when its count equals its maximum and
                // acc.IsParking is set.
                _networkManagment.SendFullAreaMessage(dctCarParkings[acc.ID], 0, false);
                foreach (var group in acc.UserGroupCarParkings)
                {
                    _networkManagment.SendFullAreaMessage(dctCarParkings[acc.ID], (byte)group.ID, (group.iCarParkingCurrCount == group.iCarParkingMaxCount && acc.IsParking));
                }
            }
            else
            {
                // Uses equality with the maximum, not the greater-or-equal test in
                // SendCarParkingStatus, and also requires acc.IsParking.
                _networkManagment.SendFullAreaMessage(dctCarParkings[acc.ID], 0, (dctCarParkings[acc.ID].iCarParkingCurrCounter == dctCarParkings[acc.ID].iCarParkingMaxCounter && acc.IsParking));
            }
        }

        #endregion

        /// <summary>
        /// Fetches PIN from packe byte string into string format
        /// </summary>
        /// <param name="evnt">Event bytes</param>
        /// <param name="pnl">PanelInfo object</param>
        internal static string PINCode(byte[] evnt, BasePanelInfo pnl)
        {
            // The PIN starts at byte 8, or at byte 16 for 825 panels and their extensions.
            int indEvntBegin = ((pnl is Ac825PanelInfo || pnl is PanelExt825Info) ? 8 : 0) +
                8;
            StringBuilder strPIN = new StringBuilder();
            try
            {
                // A zero byte ends the PIN; a byte with low nibble 0 adds only its high digit, so
                // 0x30 gives "3" and any other byte adds two hex digits, so 0x12 gives "12".
                for (int i = indEvntBegin; i < evnt.Length; i++)
                {
                    if (evnt[i] == 0)
                        break;
                    if ((evnt[i] & 0x0f) == 0x0)
                        strPIN.Append((evnt[i] >> 4).ToString("X"));
                    else
                        strPIN.Append(evnt[i].ToString("X"));
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
            // Each A becomes 0, so bytes 12 3A 50 00 give "123A5" and then "12305".
            return strPIN.Replace("A", "0").ToString();
        }

        private static CardInfo CardNumber(ref EventPanelInfo evnt_pnl)
        {
            CardInfo info = null;
            try
            {
                // A slot of 0 or less skips the lookup and returns null; when a card is found, its
                // card and site codes are written back into the caller's event through the ref
                // parameter.
                if (evnt_pnl.IdCardSlot > 0)
                {
                    info = DB.Instance.GetCardByPanelAndSlot(evnt_pnl.IdCardSlot, evnt_pnl.IdPanel);
                    if (info != null)
                    {
                        evnt_pnl.iCardCode = info.iCardCode;
                        evnt_pnl.iSiteCode = info.iSiteCode;
                    }
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
            return info;
        }

        /// <summary>
        /// Parses date from 6-bytes array
        /// </summary>
        /// <param name="evnts">List of EventPanelInfo entities's bytesw</param>
        internal static DateTime EventDate(IList<byte> evnts, BasePanelInfo pan)
        {
            try
            {
                // Year is (bits 7-5 of byte 0, shifted right by one) plus the low nibble of byte 1
                // plus 2000, giving 2000 to 2127; month is the high nibble of byte 1, day the low
                // 5 bits of byte 0, and hour, minute and second come from bytes 4, 3 and 2. For
                // example 2F 38 1E 2D 0C gives 2024-03-15 12:45:30.
                return new DateTime(((evnts[0] & 0xe0) >> 1) + (evnts[1] & 0xf) + 2000, (evnts[1] & 0xf0) >> 4,
                    evnts[0] & 0x1f, evnts[4] & 0x1f, evnts[3] & 0x3f, evnts[2] & 0x3f);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                // Invalid fields such as month 0 or hour 25 make the constructor throw, so the raw
                // decoded values are logged, reported as an unsuitable date, and replaced with
                // UNKNOWN_DATE.
                string dateBytesStr = (((evnts[0] & 0xe0) >> 1) + (evnts[1] & 0xf) + 2000).ToString() + "." + ((evnts[1] & 0xf0) >> 4).ToString() + "." +
                    (evnts[0] & 0x1f).ToString() + " " + (evnts[4] & 0x1f).ToString() + ":" + (evnts[3] & 0x3f).ToString() + ":" + (evnts[2] & 0x3f).ToString();
                RILCommonDebug.ErrorLog(new Exception(dateBytesStr));
                NetworkBase.ReceivingUnsuitablePanelInformationMessages(pan,
                    NetworkBase.eWrongUploadDataType.EventDateTime, dateBytesStr, "", 0);
                return EventPanelInfo.UNKNOWN_DATE;
            }
        }
    } // class MainEngine
} // namespace Brarenix.Musketeer.Server
