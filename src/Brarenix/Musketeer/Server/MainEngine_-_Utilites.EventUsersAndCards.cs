/*
 * Resolves who or what triggered a panel access event and enriches the event record passed by ref
 * with names, card codes, colours and refined sub-types. EventUser is the entry point: it picks a
 * slot-based lookup for PanelInfo panels or a card/PIN lookup for AC825-type panels, which goes
 * through EventUserAC825, UserIDByCard and CardInfoFromPanelEvent. CardInfoFromPanelEvent decodes
 * card fields from the raw event bytes, using GetFacility and GetCodeId at offsets moved 8 bytes
 * further for AC825-type panels. For employees that are found, VisitorHandle may disable a
 * visitor's access. Most methods log exceptions and return a neutral value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Text;

using Brarenix.Musketeer.Shared.ACEntities;

using Brarenix.Musketeer.Shared.RILShared;
using uint32_t = System.UInt32;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using System.Globalization;
using uint16_t = System.UInt16;
using System.Collections;
using System.Xml.Serialization;

using System.ServiceModel;
using System.Data.Common;
using System.Net.NetworkInformation;

using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32;
using System.Xml.Serialization.Configuration;
using System.Threading.Tasks.Dataflow;

namespace Brarenix.Musketeer.Server
{
    sealed partial class MainEngine
    {
        #region Parking        

        /// <summary>
        /// Appends a car-park name to the event description, but only for CarParkMessage sub-types.
        /// Each appended name is prefixed with "-", and a localized invalid-data text is used when
        /// the name is empty.
        /// </summary>
        private void FullAreaParkingDescription(ref EventPanelInfo evnt_pnl)
        {
            try
            {
                if (evnt_pnl.iEventSubType == (byte)eEventAttribute.CarParkMessage)
                {
                    if (evnt_pnl.wCarParkingSubGroup > 0)
                    {
                        // A positive parking sub-group takes priority, and its description comes
                        // from the database instead of the in-memory area list.
                        string tDesc = DB.Instance.GetUserGroupCarParkingById(evnt_pnl.wCarParkingSubGroup).tDesc;
                        if (!string.IsNullOrEmpty(tDesc))
                            evnt_pnl.tDesc += "-" + tDesc;
                        else
                            evnt_pnl.tDesc += "-" + Strings.strCarParking + " " + Strings.strInvalidData;
                    }
                    else
                    {
                        int iReader = evnt_pnl.IdReader;
                        // One segment is appended for every car-parking area whose readers include
                        // the event's reader. Two matching areas give two "-" segments, and no
                        // match appends nothing.
                        foreach (AccAreaInfo areaInfo in dctCarParkings.Values.Where(acc => acc.AreaReaders.Any(r => r.IdReader == iReader)))
                        {
                            if (!string.IsNullOrEmpty(areaInfo.tDescCarParking))
                                evnt_pnl.tDesc += "-" + areaInfo.tDescCarParking;
                            else
                                evnt_pnl.tDesc += "-" + Strings.strCarParking + " " + Strings.strInvalidData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #endregion Parking

        #region AC event handling, event attribute 

        /// <summary>
        /// Finds card object info within datbase by event card info  
        /// </summary>
        /// <param name="evnt_pnl">event</param>
        /// <param name="evnts">event raw date from panel</param>
        /// <returns>struck card info</returns>
        internal static EmployeeInfo UserIDByCard(ref EventPanelInfo evnt_pnl, byte[] evnts, BasePanelInfo pnl, bool bPrimary,ref CardInfo card)
         {
            EmployeeInfo emp = null;
            try
            {
                // The reader slot is chosen by the caller; EventUserAC825 passes true (primary)
                // when raw byte 9 is zero.
                card = CardInfoFromPanelEvent(evnts, evnt_pnl.ReaderInfo, false, bPrimary, evnt_pnl.dtEventReal, pnl);

                // iCardCode is unsigned, so this rejects only a zero code paired with a site code
                // of zero or below, such as the -1 that non-facility formats produce. The event is
                // then left without card data or a name.
                if (card.iCardCode <= 0 && card.iSiteCode <= 0)
                {
                    RILCommonDebug.DBG("osdpexist saveEvent due illegal card");
                    return null;
                }
                evnt_pnl.iCardCode = card.iCardCode;
                evnt_pnl.iSiteCode = card.iSiteCode;
                evnt_pnl.tFullName = Strings.strCard + " :  " + card.tDesc;

                // The decoded card is replaced by the database record matching all codes, and the
                // caller sees that replacement through the ref parameter. The null check below
                // covers the case where no record is returned.
                card = DB.Instance.GetCardByCodes(card.iCardCode, card.iSiteCode, (byte)card.eCardType, card.iFacilityCodeSecond, card.iIssueNumber);
                if (card != null && card.IdEmpNum > 0)
                {
                    // Only a card that is assigned to an employee (IdEmpNum > 0) overrides the
                    // card-code text in tFullName with the employee's name.
                    evnt_pnl.IdEmpNum = card.IdEmpNum;
                    emp = DB.Instance.GetEmployeeByNumber(evnt_pnl.IdEmpNum);
                    evnt_pnl.tFullName = emp.tDesc;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
            return emp;
        }

        /// <summary>
        /// Finds user object info within datbase by event info 
        /// </summary>
        /// <param name="evnt_pnl">event</param>
        /// <param name="evnts">event raw date from panel</param>
        /// <returns>struck emploee info</returns>
        private static EmployeeInfo EventUserAC825(ref EventPanelInfo evnt_pnl, byte[] evnts, BasePanelInfo pnl, ref CardInfo card)
        {
            EmployeeInfo emp = null;
            try
            {
                // Card-based categories go through the card decoder, and PIN-based categories go
                // through the PIN lookup. Any other category returns null and leaves the event
                // unchanged.
                switch ((eEventCategory)evnt_pnl.iEventType)
                {
                    case eEventCategory.AccessAuthorized:
                    case eEventCategory.AccessUnauthorized:
                    case eEventCategory.AccessArmingFailed1:
                    case eEventCategory.AccessArmingFailed2:
                    case eEventCategory.AccessAuthorizedWithoutCard:
                    case eEventCategory.AccessTheftAlarm:
                    case eEventCategory.ThreatLevel1:
                    case eEventCategory.ThreatLevel2:
                        // Raw byte 9 selects the reader: zero means the primary reader (eReader),
                        // anything else the secondary one (eReader2).
                        emp = UserIDByCard(ref evnt_pnl, evnts, pnl, (evnts[9] == 0),ref card );
                        break;
                    case eEventCategory.PINUnAuthorized:
                    case eEventCategory.AccessPINAuthorized:
                    case eEventCategory.ThreatLevel3:
                    case eEventCategory.ThreatLevel4:
                        string pinCode = PINCode(evnts, pnl);
                        if (!string.IsNullOrEmpty(pinCode))
                        {
                            // A PIN can match either a normal or a duress code. When it matches
                            // nobody, the raw PIN is shown in place of a name.
                            emp = GetEmployeeByPINOrDuress(pinCode);
                            if (emp == null || emp.ID == 0)
                                evnt_pnl.tFullName = Strings.strPINCode + " :  " + pinCode;
                            else
                            {
                                evnt_pnl.IdEmpNum = emp.ID;
                                evnt_pnl.tFullName = emp.tDesc + " (" + Strings.strPINCode + ")";
                            }
                        }
                        else
                            evnt_pnl.tFullName = Strings.strPINCode + "  (" + Strings.strUnknown + ")";
                        break;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

            }
            return emp;
        }

        /// <summary>
        /// Finds user object info within datbase by event info 
        /// </summary>
        /// <param name="evnt_pnl">event</param>
        /// <param name="evnts">event raw date from panel</param>
        /// <returns>struck emploee info</returns>
        private static EmployeeInfo EventUser(ref EventPanelInfo evnt_pnl, byte[] evnts, BasePanelInfo pnl, ref CardInfo card)
        {
            try
            {
                EmployeeInfo emp = null;
                // Plain PanelInfo events carry panel-local slot numbers, which must be mapped to
                // database IDs. AC825-type panels carry card or PIN data that is resolved instead.
                if (pnl is PanelInfo)
                {
                    // get user slot in the panel
                    byte[] bb = new byte[2];
                    // Bytes 12-13 hold the user slot in big-endian order, and they are reversed on
                    // little-endian hosts before conversion. For example, 0x00 0x05 gives slot 5.
                    Array.Copy(evnts, 12, bb, 0, 2);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(bb);
                    evnt_pnl.IdEmpSlot = BitConverter.ToInt16(bb, 0); // slot


                    // convert panel user code to database user number
                    evnt_pnl.IdEmpNum = DB.Instance.GetUserIdBySlot(evnt_pnl.IdEmpSlot, pnl.ID);

                    // get user object info
                    emp = DB.Instance.GetEmployeeByNumber(evnt_pnl.IdEmpNum);

                    switch ((eEventCategory)evnt_pnl.iEventType)
                    {
                        case eEventCategory.AccessAuthorized:
                        case eEventCategory.AccessUnauthorized:
                        case eEventCategory.AccessArmingFailed1:
                        case eEventCategory.AccessArmingFailed2:
                        case eEventCategory.AccessAuthorizedWithoutCard:
                        case eEventCategory.AccessTheftAlarm:
                        case eEventCategory.ThreatLevel1:
                        case eEventCategory.ThreatLevel2:
                            // get card type and card data to build card info object            
                            Array.Copy(evnts, 14, bb, 0, 2);
                            if (BitConverter.IsLittleEndian)
                                Array.Reverse(bb);

                            evnt_pnl.IdCardSlot = BitConverter.ToInt16(bb, 0); // slot
                            card = CardNumber(ref evnt_pnl);

                            break;
                        case eEventCategory.PINUnAuthorized:
                        case eEventCategory.AccessPINAuthorized:
                        case eEventCategory.ThreatLevel3:
                        case eEventCategory.ThreatLevel4:
                            // PIN events on slot-based panels label the event with the employee
                            // name and a PIN marker; emp comes from the slot lookup above.
                            evnt_pnl.tFullName = emp.tDesc + " (" + Strings.strPINCode + ")";
                            
                            break;
                    }
                }
                else if (pnl is Ac825PanelInfo || pnl is PanelExt825Info)
                {
		    emp = EventUserAC825(ref evnt_pnl, evnts, pnl, ref card);
                }

                // A user number is known but no matching employee exists, so the panel's data is
                // reported as out of step with the database. The message carries the number and
                // the event time.
                if (evnt_pnl.IdEmpNum > 0 && (emp == null || emp.ID == 0))
                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(pnl, NetworkBase.eWrongUploadDataType.UserIDUnknownInDatabase,
                        evnt_pnl.IdEmpNum.ToString(), evnt_pnl.tDesc + " " + evnt_pnl.dtEventReal.ToShortDateString() + " " + evnt_pnl.dtEventReal.ToShortTimeString(), 0);

                // A generic NoAccess denial for a known employee is refined. When the reader
                // lookup for the employee's access group returns 0, the sub-type becomes
                // NoAccessDueReaderTimeZone; otherwise it stays NoAccess.
                if (evnt_pnl.IsAccessDeniedEvent() && evnt_pnl.iEventSubType == (byte)eEventSubType.NoAccess && emp != null && emp.ID > 0)
                {
                    evnt_pnl.iEventSubType = DB.Instance.GetReadresTZNumByAccessGroupReader(emp.UserAccGrp.ID, evnt_pnl.IdReader) == 0 ? (byte)eEventSubType.NoAccessDueReaderTimeZone : (byte)eEventSubType.NoAccess;
                }

                // Only resolved employees (ID > 0) pass their display colour to the event and go
                // through visitor handling.
                if (emp != null && emp.ID > 0)
                {
                    evnt_pnl.cColor = emp.cColor;
                    VisitorHandle(emp, evnt_pnl);
                }
                return emp;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Takes the disable action configured for a visitor when an access event occurs on an exit
        /// reader of the visitor's enabled area. Changes are written straight to the database.
        /// </summary>
        private static void VisitorHandle(EmployeeInfo emp, EventPanelInfo evnt_pnl)
        {
            try
            {
                switch ((eEventCategory)evnt_pnl.iEventType)
                {
                    case eEventCategory.AccessAuthorized:
                    case eEventCategory.AccessUnauthorized:
                    case eEventCategory.PINUnAuthorized:
                    case eEventCategory.ThreatLevel1:
                    case eEventCategory.ThreatLevel2:
                    case eEventCategory.ThreatLevel4:
                        // Runs only for employees in department ID 10000 who have an enabled area
                        // set.
                        if ((emp.UserDepartment.ID == 10000) && (emp.iVisitorEnableArea > 0))
                        {
                            // The employee is reloaded by the event's user number before the area
                            // and disable action are read. The emp parameter only decides whether
                            // this branch runs.
                            emp = DB.Instance.GetEmployeeByNumber(evnt_pnl.IdEmpNum);
                            AccAreaInfo area = DB.Instance.GetAccessAreaByID(emp.iVisitorEnableArea);

                            int iReader = evnt_pnl.IdReader;
                            // The reader must be an exit reader of that same area; readers used
                            // for entry do nothing here.
                            if (area.AreaReaders.Any(r => r.bExit && r.IdReader == iReader && r.IdAccessArea == emp.iVisitorEnableArea))
                            {
                                switch (emp.eVisitorDisable)
                                {
                                    case eVisitorDisable.AccessGroup:
                                        // Group 1000000 is the group that EventUserUnknown checks
                                        // to turn later events into CanvasCardAccessDenied.
                                        emp.UserAccGrp = DB.Instance.GetAccessGrpById(1000000); // set special group
                                        DB.Instance.UpdateEmployee(emp);
                                        break;
                                    case eVisitorDisable.BlockCard:
                                        foreach (CardInfo card in emp.UserCards)
                                        {
                                            card.wStatus = (byte)eCardStatus.Blocked;
                                            DB.Instance.UpdateCard(card);
                                        }
                                        break;
                                    case eVisitorDisable.DeleteCard:
                                        // Every card of the visitor is detached (IdEmpNum = 0) and
                                        // set back to Active, so it is no longer linked to this
                                        // visitor.
                                        foreach (CardInfo card in emp.UserCards)
                                        {
                                            card.wStatus = (byte)eCardStatus.Active;
                                            card.IdEmpNum = 0;
                                            DB.Instance.UpdateCard(card);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        // for unknown user - only by card
        private static void EventUserUnknown(ref EventPanelInfo evnt_pnl, BaseEntityInfo card, EmployeeInfo emp)
        {
            try
            {
                if (emp.UserAccGrp.ID == 1000000)
                {
                    evnt_pnl.iEventType = (byte)eEventCategory.CanvasCardAccessDenied;
                    switch ((eCardStatus)(card.wStatus))
                    {
                        case eCardStatus.Disable:
                            evnt_pnl.iEventSubType = (byte)eEventAttribute.CanvasCardDisabled;
                            break;
                        case eCardStatus.Unassigned:
                            evnt_pnl.iEventSubType = (byte)eEventAttribute.CanvasCardNotAssign;
                            break;
                        case eCardStatus.Blocked:
                            evnt_pnl.iEventSubType = (byte)eEventAttribute.CanvasCardBlock;
                            break;
                    }

                }

                else
                {
                    // Outside the special group, a disabled card sets RTEConcurrentMode unless the
                    // event is already a duress grant. A blocked card gets the card-block
                    // attribute, and other statuses leave the event unchanged.
                    switch ((eCardStatus)(card.wStatus))
                    {
                        case eCardStatus.Disable:
                            if (evnt_pnl.iEventSubType != (byte)eEventSubType.DuressModeAccessGranted) evnt_pnl.iEventSubType = (byte)eEventSubType.RTEConcurrentMode;
                            break;
                        case eCardStatus.Blocked:
                            evnt_pnl.iEventSubType = (byte)eEventAttribute.CanvasCardBlock;
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

        }

        /// <summary>
        /// Builds a hex string from the card-number bytes of the event. With shiftFacil 0, allbytes
        /// reads bytes 8-15 (16 hex digits) and otherwise bytes 10-15 (12 digits). With shiftFacil
        /// 8, the loop covers bytes 16-31 or 18-31, and only the last 16 hex digits are kept.
        /// </summary>
        private static string GetCodeId(IList<byte> evnts, bool allbytes, int shiftFacil)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = (allbytes ? 0 : 2); i < 8 + shiftFacil; i++)
                    sb.Append(evnts[8 + i + shiftFacil].ToString("X2"));

                string str = sb.Length == 0 ? "0" : sb.ToString();
                // Keeping at most 16 hex digits holds the value within 64 bits so that the ulong
                // parse in CardInfoFromPanelEvent can succeed.
                if (str.Length > 16) str = str.Substring(str.Length - 16, 16);
                return str;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                return "0";
            }
        }

        /// <summary>
        /// Combines two bytes at offset 8 (plus shiftFacil) into a big-endian 16-bit facility code.
        /// For example, 0x01 0x2C gives 300. In BCD mode each byte first passes through FromBcd.
        /// </summary>
        private static int GetFacility(byte[] evnts, bool bcd, int shiftFacil)
        {
            try
            {
                return bcd ?
                       (BaseEntityInfo.FromBcd(evnts[8 + shiftFacil]) << 8) + BaseEntityInfo.FromBcd(evnts[9 + shiftFacil]) :
                       (evnts[8 + shiftFacil] << 8) + evnts[9 + shiftFacil];
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                return 0;
            }
        }

        /// <summary>
        /// Build card info struct by event raw data
        /// </summary>
        /// <param name="evnts">event raw data from panel</param>
        /// <param name="rdr">reader info object</param>
        /// <returns>struck card info</returns>
        private static CardInfo CardInfoFromPanelEvent(byte[] evnts, ReaderInfo rdr, bool savecard, bool primary, DateTime dtEventReal, BasePanelInfo panel)
        {
            try
            {
                // AC825-type panels place card data 8 bytes further into the event, and every
                // offset below adds this shift.
                int shiftFacil = (panel is Ac825PanelInfo || panel is PanelExt825Info) ? 8 : 0;
                // BCD decoding applies only to rule-type readers that have at least one format
                // whose description contains "B".
                bool bcd = rdr.IsRuleType && rdr.ReaderFormats.SelectMany(rf => rf.Formats).Any(f => f.tDesc.Contains("B"));
                byte iReader = primary ? rdr.eReader : rdr.eReader2;
                // A reader type of 0 means no reader is configured for that slot. An unknown
                // placeholder card is returned, which UserIDByCard then rejects because its codes
                // are zero.
                if (iReader == 0)
                    return new CardInfo() { eCardType = 0, tDesc = Strings.strUnknown };

                CardInfo card = new CardInfo() { eCardType = iReader };
                // The reader format for this card type supplies the limits and flags checked
                // below; the decoder branches on Wiegand4OEM and on bFasility.
                ReaderFormatInfo RDR_FRMT = NetworkBase.ReaderFormats[card.eCardType];

                if (card.eCardType == (byte)eRuleType.Wiegand4OEM)
                {
                    try
                    {
                        // Wiegand4OEM packs four big-endian 16-bit fields in order: issue number,
                        // second facility code, site code and card code.
                        card.iIssueNumber = bcd ? (BaseEntityInfo.FromBcd(evnts[8 + shiftFacil]) << 8) + BaseEntityInfo.FromBcd(evnts[9 + shiftFacil]) :
                                                    (evnts[8 + shiftFacil] << 8) + evnts[9 + shiftFacil];

                        card.iFacilityCodeSecond = bcd ? (BaseEntityInfo.FromBcd(evnts[10 + shiftFacil]) << 8) + BaseEntityInfo.FromBcd(evnts[11 + shiftFacil]) :
                                                            (evnts[10 + shiftFacil] << 8) + evnts[11 + shiftFacil];

                        card.iSiteCode = bcd ? (BaseEntityInfo.FromBcd(evnts[12 + shiftFacil]) << 8) + BaseEntityInfo.FromBcd(evnts[13 + shiftFacil]) :
                                                    (evnts[12 + shiftFacil] << 8) + evnts[13 + shiftFacil];

                        card.iCardCode = (ulong)(bcd ? (BaseEntityInfo.FromBcd(evnts[14 + shiftFacil]) << 8) + BaseEntityInfo.FromBcd(evnts[15 + shiftFacil]) :
                                                        (evnts[14 + shiftFacil] << 8) + evnts[15 + shiftFacil]);

                        string card_code = card.iCardCode.ToString(System.Globalization.CultureInfo.InvariantCulture);


                        // Values over a format's limits do not reject the card. A
                        // wrong-configuration message listing all four values is stored, and
                        // decoding continues.
                        if (!((card.iSiteCode <= RDR_FRMT.iMaxFasility) && (card.iCardCode <= RDR_FRMT.iMaxCardID) && (card.iFacilityCodeSecond <= RDR_FRMT.iMaxFacilitySecond)) || card.iIssueNumber > RDR_FRMT.iMaxIssueNumber)
                        {
                            MessageInfo im = new MessageInfo(Strings.strWrongConfiguration + " - " + RDR_FRMT.tDesc, Strings.GetEngByName("strWrongConfiguration"), Strings.strCard, Strings.GetEngByName("strCard"),
                                                              string.Format("{0}, {1}, {2}, {3}", card.iIssueNumber, card.iFacilityCodeSecond, card.iSiteCode, card_code), "", 0, "Server", 0, ServerRoot.CompanySolution.tSoftwareName);
                            DB.Instance.InsertMessage(im);
                        }
                    }
                    catch
                    {
                        // If decoding fails, the issue number, card code and second facility code
                        // are reset to 0, while any site code already read is kept.
                        card.iIssueNumber = 0;
                        card.iCardCode = 0;
                        card.iFacilityCodeSecond = 0;
                    }
                    card.tDesc = string.Format("{0}, {1}, {2}, {3}", card.iIssueNumber, card.iFacilityCodeSecond, card.iSiteCode, card.iCardCode.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10, '0'));
                }
                else if (RDR_FRMT.bFasility)
                {
                    try
                    {
                        // Facility formats read the site from bytes 8-9 and the card code from the
                        // hex of bytes 10-15. For example, 00 64 then 00 00 00 00 30 39 gives site
                        // 100 and code 12345, described as "100, 000000000012345".
                        card.iSiteCode = GetFacility(evnts, bcd, shiftFacil);
                        // In BCD mode the hex digits are parsed as decimal digits, so a nibble
                        // above 9 makes the parse throw, and the catch sets the code to 0.
                        card.iCardCode = ulong.Parse(GetCodeId(evnts, false, shiftFacil), (bcd ? NumberStyles.Number : (NumberStyles.AllowHexSpecifier | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite)));
                        string card_code = card.iCardCode.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        // Out-of-range site and card codes each store their own wrong-code
                        // message, but the decoded values are still returned.
                        if (card.iSiteCode > RDR_FRMT.iMaxFasility)
                        {
                            MessageInfo im = new MessageInfo(Strings.strWrongCode + " - " + RDR_FRMT.tDesc, Strings.GetEngByName("strWrongCode"), Strings.strCard, Strings.GetEngByName("strCard"), card.iSiteCode.ToString() + ", " + card.iCardCode.ToString(), card.iSiteCode.ToString() + ", " + card.iCardCode.ToString(), 0, "Server", 0, ServerRoot.CompanySolution.tSoftwareName);
                            DB.Instance.InsertMessage(im);
                        }
                        if (card.iCardCode > RDR_FRMT.iMaxCardID)
                        {
                            MessageInfo im = new MessageInfo(Strings.strWrongCode + " - " + RDR_FRMT.tDesc, Strings.GetEngByName("strWrongCode"), Strings.strCard, Strings.GetEngByName("strCard"), card_code, card_code, 0, "Server", 0, ServerRoot.CompanySolution.tSoftwareName);
                            DB.Instance.InsertMessage(im);
                        }
                    }
                    catch
                    {
                        card.iCardCode = 0;
                    }
                    card.tDesc = string.Format("{0}, {1}", card.iSiteCode, card.iCardCode.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(15, '0'));
                }
                else
                {
                    try
                    {
                        // Formats without a facility code treat all eight card bytes as one
                        // number. The site code is set to -1 to mark that no facility applies.
                        card.iCardCode = ulong.Parse(GetCodeId(evnts, true, shiftFacil), (bcd ? NumberStyles.Number : (NumberStyles.AllowHexSpecifier | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite)));
                    }
                    catch
                    {
                        card.iCardCode = 0;
                    }
                    card.tDesc = card.iCardCode.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(20, '0');
                    card.iSiteCode = -1;
                }

                // When asked to, an unseen card is saved with the current time, and the card takes
                // the new database ID. Cards already present by code and site are not saved again.
                if (savecard && !DB.Instance.CardExist(card.iCardCode, card.iSiteCode))
                {
                    card.dtSaved = DateTime.Now;
                    card.ID = DB.Instance.InsertCard(card);
                }

                return card;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                // Any decoding failure outside the inner catches is reported as a bad card-code
                // upload from this panel, and an unknown placeholder card is returned.
                NetworkBase.ReceivingUnsuitablePanelInformationMessages(panel, NetworkBase.eWrongUploadDataType.CardCode, "", dtEventReal.ToShortDateString() + " " + dtEventReal.ToShortTimeString(), 0);
                return new CardInfo() { eCardType = 0, tDesc = Strings.strUnknown };
            }

        }

        /// <summary>
        /// Return access description by Credential type
        /// </summary>
        /// <param name="cardInfo">CardInfo object</param>
        /// <returns>AccessDescription</returns>
        private static string GetAccessDescriptionByCredentialType(CardInfo cardInfo)
        {
            // The base text is the registered name of the credential type. Fingerprints add their
            // stored type, Prox cards add the card description, and LPStd credentials add the
            // linked credential's description when one exists.
            string AccessDescription = NetworkBase.CredentialTypes[cardInfo.CredentialType].tDesc;
            if (cardInfo.CredentialType == (byte)eCardType.Fingerprint)
            {
                string type = DB.Instance.GetFingerprintTypeByCardID(cardInfo.ID);
                if (type?.Length > 0)
                    AccessDescription += " " + type;
            }
            else if (cardInfo.CredentialType == (byte)eCardType.Prox)
                AccessDescription += " " + cardInfo.tDesc;
            else if (cardInfo.CredentialType == (byte)eCardType.LPStd)
            {
                LPCredentialInfo LPCI = DB.Instance.LPCredentialDBService.GetLPCredentialInfoByACCardID(cardInfo.ID);
                if (LPCI != null)
                    AccessDescription += " " + LPCI.tDesc;
            }
            return AccessDescription;
        }

        #endregion AC event handling, event attribute

    }
}
