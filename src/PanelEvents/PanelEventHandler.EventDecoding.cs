/*
 * Decodes the raw byte buffer of a panel event into readable fields, resolves the matching card
 * and employee from ServerDatabase, and adjusts the event's type, subtype, name and description
 * through the `ref EventPanelInfo` that each caller passes in. ResolveEmployeeFromPanel picks the
 * path by panel class: PanelInfo buffers carry the employee and card slots directly, while
 * Ac825PanelInfo and PanelExt825Info events go through ResolveEmployeeByEventType, which uses
 * either the card path (ResolveEmployeeByCard) or the PIN path (DecodePinCode). On the 825 panel
 * classes the data fields sit 8 bytes further into the buffer. Most methods catch their own
 * exceptions, log them through RILCommonDebug.ErrorLog and return null, an empty string, 0 or
 * EventPanelInfo.UNKNOWN_DATE instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server;


namespace PanelEvents
{
    internal sealed partial class PanelEventHandler

    {

        /// <summary>
        /// Builds the PIN as a string of decimal digits read from the event buffer, starting at
        /// index 8, or 16 on the 825 panel classes, and running up to the first zero byte or the
        /// end of the buffer.
        /// </summary>
        internal static string DecodePinCode(byte[] buf, BasePanelInfo panelInfo)
        {
            int nShift = 0;
		    // Only the 825 panel classes get the extra 8-byte offset; any other BasePanelInfo
		    // subtype is read from index 8.
		    if (panelInfo is Ac825PanelInfo || panelInfo is PanelExt825Info)
            {
                nShift = 8;
            }
            System.Text.StringBuilder strb = new System.Text.StringBuilder();
            try
            {
                for (int i = 8 + nShift; i < buf.Length; i++)
                {
                    // A zero byte ends the PIN, so a buffer whose first PIN byte is 0 gives an
                    // empty string.
                    if (buf[i] == 0)
                    {
                        break;
                    }
                    // A byte with a zero low nibble adds only its high nibble, so 0x30 adds "3".
                    if ((buf[i] & 0x0F) == 0)
                    {
                        strb.Append((buf[i] >> 4).ToString());
                    }
                    else
                    {
                        // Any other byte adds its whole decimal value, so 0x25 adds "37" and one
                        // byte can add two or three characters.
                        strb.Append(buf[i].ToString());
                    }
                }
            }
            catch (Exception Exp)
            {
                RILCommonDebug.ErrorLog(Exp, true, "GetPINCode(byte[] buf)", "NetworkBase.cs", 859);
            }
            // If an exception is raised, it is logged and the digits collected before it are still
            // returned.
            return strb.Replace("\0", "").ToString();
        }       

        /// <summary>
        /// Get card information by event data + update event.
        /// </summary>
        /// <param name="objEventInfo">Event data</param>
        private static CardInfo LoadCardForEvent(ref EventPanelInfo objEventInfo)
        {
            // Stays null when the event has no card slot or the lookup finds nothing, so callers
            // must check for null.
            CardInfo objCard = null;

		    try
            {
                // A slot of 0 or less means the event names no card slot, so the database is not
                // queried.
                if (objEventInfo.IdCardSlot > 0)
                {
                    objCard = ServerDatabase.Instance.do_GetCardBySlot(objEventInfo.IdCardSlot, objEventInfo.IdPanel);
                    if (objCard != null)

                    {
                        // Copies the card and site codes onto the event only when the slot lookup
                        // found a card; otherwise the event keeps its earlier codes.
                        objEventInfo.iCardCode = objCard.iCardCode;
                        objEventInfo.iSiteCode = objCard.iSiteCode;
                    }      
                }
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep, true, "GetCardBySlot(ref EventPanelInfo objEventInfo)", "NetworkBase.cs", 881);                
            }
            return objCard;
        }

        /// <summary>
        /// Unpacks a date and time from the first five bytes of the event buffer; byte 0 is shared
        /// between the year and the day.
        /// </summary>
        internal static DateTime GetAbsoluteEventTime(IList<byte> eventBuffer, BasePanelInfo panelInfo)
        {
            try
            {
                // Year = 2000 + (top 3 bits of byte 0 shifted right 1, giving a multiple of 16) +
                // low nibble of byte 1; month = high nibble of byte 1; day = low 5 bits of byte 0;
                // hour, minute and second come from bytes 4, 3 and 2. Example: bytes 2F 35 1E 2D
                // 0A give 16+5+2000 = 2021, month 3, day 15, and a time of 10:45:30.
                return new DateTime(((eventBuffer[0] & 0xE0) >> 1) + (eventBuffer[1] & 0x0F) + 0x7D0, (eventBuffer[1] & 0xF0) >> 4, eventBuffer[0] & 0x1F, eventBuffer[4] & 0x1F, eventBuffer[3] & 0x3F, eventBuffer[2] & 0x3F);
            }
            catch (Exception Exp)
            {
                RILCommonDebug.ErrorLog(Exp, true, "GetAbsoluteEventTime(IList<byte> eventBuffer, BasePanelInfo panelInfo)", "NetworkBase.cs", 894);
                // A field outside the DateTime ranges, such as month 0 or minute 60 to 63, makes
                // the constructor throw; the same fields are then rebuilt as text for the log.
                string sErrMsg = (((eventBuffer[0] & 0xE0) >> 1) + (eventBuffer[1] & 0x0F) + 0x7D0) + "/" + ((eventBuffer[1] & 0xF0) >> 4) + "/" + (eventBuffer[0] & 0x1F) + "  " + (eventBuffer[4] & 0x1F) + ":" + (eventBuffer[3] & 0x3F) + ":" + (eventBuffer[2] & 0x3F);
                RILCommonDebug.ErrorLog(new Exception(sErrMsg), true, "GetAbsoluteEventTime(IList<byte> eventBuffer, BasePanelInfo panelInfo)", "NetworkBase.cs", 896);
                // Reports the bad date against the panel as an EventDateTime upload error; the
                // caller then gets UNKNOWN_DATE instead of an exception.
                NetworkBase.ReceivingUnsuitablePanelInformationMessages(panelInfo, NetworkBase.eWrongUploadDataType.EventDateTime, sErrMsg, "", 0);
                return EventPanelInfo.UNKNOWN_DATE;
            }
        }
        /// <summary>
        /// Adding car parking description up to event description
        /// </summary>
        /// <param name="objEventInfo"></param>
        private void AppendCarParkingDescription(ref EventPanelInfo objEventInfo)
        {
            // The whole method does nothing unless the CryptoHelper check for 704 passes.
            if (Resources.CryptoHelper.IsEnabled(704))
            {
            try
            {
                // Only events whose subtype is User get a parking suffix.
                if (objEventInfo.iEventSubType == (byte)eOpenSubTypes.User)
                {
                    // A car parking subgroup on the event takes precedence over the reader's
                    // access areas.
                    if (objEventInfo.wCarParkingSubGroup > 0)
                    {
                        string tDesc = ServerDatabase.Instance.GetUserGroupCarParkingById(objEventInfo.wCarParkingSubGroup).tDesc;
                        if (!String.IsNullOrEmpty(tDesc))
                        {
                            objEventInfo.tDesc += " --- " + tDesc;
                        }
                        else
                        {
                            // When the subgroup has no description, a "car parking: invalid data"
                            // marker is appended instead, so the suffix is never silently dropped.
                            objEventInfo.tDesc += " --- " + Strings.strCarParking + ":" + Strings.strInvalidData;
                        }
                    }
                    else                    
                    {
                        int idReader = objEventInfo.IdReader;
                        // Walks every access area in this instance's accAreas whose entry list
                        // contains the event's reader; each matching area appends its own " --- "
                        // segment, and when no area matches nothing is appended.
                        foreach (AccAreaInfo accArea in this.accAreas.Values.Where(o => o.tEntries.Contains(idReader)))
                        {
                            if (!String.IsNullOrEmpty(accArea.tDescCarParking))
                            {
                                objEventInfo.tDesc += " --- " + accArea.tDescCarParking;
                            }
                            else
                            {
                                objEventInfo.tDesc += " --- " + Strings.strCarParking + ":" + Strings.strInvalidData;
                            }
                        }
                    }
                } 
            }
            catch (Exception Exp)
            {
                RILCommonDebug.ErrorLog(Exp, true, "lblLastEvent2_DoubleClick(object sender, EventArgs e)", "NetworkBase.cs", 939);
            }
            }
        }

        /// <summary>
        /// Decodes the card from the event buffer, records its codes on the event, then looks up
        /// the stored card and its owner. optionalCardInfo returns the database card, which can be
        /// null, and the method returns the employee or null.
        /// </summary>
        internal static EmployeeInfo ResolveEmployeeByCard(ref EventPanelInfo objEventInfo, byte[] eventBuffer, BasePanelInfo panelInfo, bool bPhysicalCardNumber, ref CardInfo optionalCardInfo)
        {
            EmployeeInfo objEmp = null;
            try
            {
                // bPhysicalCardNumber is passed through to GetCard, which does the actual decoding
                // of the card bytes.
                optionalCardInfo = GetCard(eventBuffer, objEventInfo.ReaderInfo, false, bPhysicalCardNumber, objEventInfo.dtEventReal, panelInfo);
                // When both the card code and the site code are 0 or less, the method stops before
                // any database lookup, leaving the event's codes and name as they were.
                if (optionalCardInfo.iCardCode <= 0 && optionalCardInfo.iSiteCode <= 0)
                {
                    RILCommonDebug.DBG("No Card code was obtained from the received data stream. Thus employee ID/Code will not be retrieved either from the card code currently received or from the card slot.", false, "EvalEmployee", "NetworkBase.cs", 951);
                    return null;
                }
                objEventInfo.iCardCode = optionalCardInfo.iCardCode;
                objEventInfo.iSiteCode = optionalCardInfo.iSiteCode;                
                objEventInfo.tFullName = Strings.strCard + " : " + optionalCardInfo.tDesc;
                // Replaces the decoded card with the stored one, matched on the card code, site
                // code, card type, second facility code and issue number.
                optionalCardInfo = ServerDatabase.Instance.GetCardByCodes(optionalCardInfo.iCardCode, optionalCardInfo.iSiteCode, optionalCardInfo.eCardType, optionalCardInfo.iFacilityCodeSecond, optionalCardInfo.iIssueNumber);
                if ((optionalCardInfo != null) && (optionalCardInfo.IdEmpNum > 0))
                {
                    objEventInfo.IdEmpNum = optionalCardInfo.IdEmpNum;
                    objEmp = ServerDatabase.Instance.GetEmployeeByNumber(objEventInfo.IdEmpNum, false);
                    // The employee's name overwrites the card-based name set above only when the
                    // stored card has an owner with IdEmpNum above 0.
                    objEventInfo.tFullName = objEmp.tDesc;
                }
                 
            }
            catch (Exception Exp)
            {
                RILCommonDebug.ErrorLog(Exp, true, "ReceivingCardNumber(ref EventPanelInfo objEventInfo, byte[] eventBuffer, BasePanelInfo panelInfo, bool bPhysicalCardNumber, ref CardInfo optionalCardInfo)", "NetworkBase.cs", 967);
            }
            return objEmp;
        }

        /// <summary>
        /// Get emp information from card or PIN code when we are in panel extend mode.
        /// </summary>
        /// <returns>Employee info if we found someone, or null.</returns>
        private static EmployeeInfo ResolveEmployeeByEventType(ref EventPanelInfo objEventInfo, byte[] eventBuffer, BasePanelInfo panelInfo)
        {
            EmployeeInfo em = null;
            try
            {
                // Only access and PIN categories are handled; any other event type leaves the
                // event unchanged and returns null.
                switch ((eEventCategory)objEventInfo.iEventType)
                {
                case eEventCategory.ECAccess:
                case eEventCategory.ECAccess_WithOutVideoRecord:

                case eEventCategory.ECAccess_Recorded:
                case eEventCategory.ECGuestOpenPermanently:
                case eEventCategory.ECDoNotCloseDoor_AdminSchedule:
                case eEventCategory.ECUseLastBC_UserAndAdmin:
                    
                        CardInfo objOptionalCardInfo = null;
                        // A zero at buffer index 9 selects the physical card number reading in
                        // GetCard; any other value selects the other reading.
                        em = ResolveEmployeeByCard(ref objEventInfo, eventBuffer, panelInfo, (eventBuffer[9] == 0) ? true : false, ref objOptionalCardInfo);
                        break;

                case eEventCategory.ECPinAccessWithoutSlot:
                case eEventCategory.ECPinAccess:
                case eEventCategory.ECPinAccessWithoutSlotGAndFReq:

                    // The PIN decoding offset depends on the panel class, as in DecodePinCode.
                    string card = DecodePinCode(eventBuffer, panelInfo);
                    if (!String.IsNullOrEmpty(card))
                    {
                        // A PIN that matches no employee, or an employee with ID 0, still produces
                        // a readable name with the raw PIN rather than failing the event.
                        em = FindEmployeeByPin(card);
                        // this is a special case where panel respond with a pin not in the panel DB so we wont fail..
                        if ((em == null) || (em.ID == 0))
                        {
                            objEventInfo.tFullName = Strings.strPINCode + " : " + card;
                        }
                        else
                        {
                            objEventInfo.IdEmpNum = em.ID;
                            objEventInfo.tFullName = em.tDesc;
                        }
                    }
                    else
                    {
                        objEventInfo.tFullName = Strings.strPINCode + " : " + Strings.strUnknown + ".";
                    }
                    break;
                }
                
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep, true, "GetEmployee(ref EventInfo objEventInfo, byte[] eventBuffer, BasePanelInfo panelInfo)", "NetworkBase.cs", 1013);
            }
            return em;
        }

        /// <summary>
        /// Get emp information when we are in normal panel mode.
        /// </summary>
        /// <returns>Emp if we found someone, Null in any other case.</returns>
        private static EmployeeInfo ResolveEmployeeFromPanel(ref EventPanelInfo objEventInfo, byte[] eventBuffer, BasePanelInfo panelInfo)
        {
            try
            {
                EmployeeInfo em = null;
                // For PanelInfo panels the employee and card slots are read as 16-bit values from
                // buffer bytes 12–13 and 14–15; the other BasePanelInfo classes have no slot
                // fields here.
                if (panelInfo is PanelInfo)
                {
                    byte[] short4Buff = new byte[2];
                    Array.Copy(eventBuffer, 12, short4Buff, 0, 2);
                    // The slot bytes are big-endian, so they are reversed on little-endian hosts
                    // before BitConverter reads them; bytes 01 02 give slot 258.
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(short4Buff);
                    objEventInfo.IdEmpSlot = BitConverter.ToInt16(short4Buff, 0);
                    Array.Copy(eventBuffer, 14, short4Buff, 0, 2);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(short4Buff);
                    objEventInfo.IdCardSlot = BitConverter.ToInt16(short4Buff, 0);


                    // Maps the panel-local employee slot to a database employee number for this
                    // panel.
                    objEventInfo.IdEmpNum = ServerDatabase.Instance.GetUserIdBySlot(objEventInfo.IdEmpSlot, panelInfo.ID);
                    em = ServerDatabase.Instance.GetEmployeeByNumber(objEventInfo.IdEmpNum, false);
                    if ((em != null) && (em.ID > 0))
                    {
                        objEventInfo.tFullName = em.tDesc;
                    }
                }
                else if (panelInfo is Ac825PanelInfo || panelInfo is PanelExt825Info)
                {
                    em = ResolveEmployeeByEventType(ref objEventInfo, eventBuffer, panelInfo);
                }
                // A nonzero employee number with no matching employee is reported as
                // UserIDUnknownInDatabase, with the event description and time as context.
                if ((objEventInfo.IdEmpNum > 0) && ((em == null) || (em.ID == 0)))
                {
                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(panelInfo, NetworkBase.eWrongUploadDataType.UserIDUnknownInDatabase, objEventInfo.IdEmpNum.ToString(), objEventInfo.tDesc + " " + objEventInfo.dtEventReal.ToShortDateString() + " " + objEventInfo.dtEventReal.ToShortTimeString(), 0);
                }
                // A UserAccess subtype is downgraded to NoReaderTimeZone when the employee's
                // access group has time zone number 0 on this reader.
                if ((objEventInfo.iEventSubType == (byte)eOpenSubTypes.UserAccess) && (em != null) && (em.ID > 0))
                {
                    objEventInfo.iEventSubType = (ServerDatabase.Instance.GetReadresTZNumByAccessGroupReader(em.UserAccGrp.ID, objEventInfo.IdReader) == 0) ? (byte)eOpenSubTypes.NoReaderTimeZone : (byte)eOpenSubTypes.UserAccess;
                }
                // The color copy and the visitor policy run only for a real employee with an ID
                // above 0.
                if ((em != null) && (em.ID > 0))
                {
                    objEventInfo.cColor = em.cColor;
                    ApplyVisitorAreaPolicy(em, objEventInfo);                    
                }
                return em;
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep, true, "GetEmployee(ref EventInfo objEventInfo, byte[] eventBuffer, BasePanelInfo panelInfo)", "NetworkBase.cs", 1070);
                return null;
            }
        }

        /// <summary>
        /// When a visitor passes a reader of the visitor's enable area, apply the visitor disable policy.
        /// </summary>
        /// <param name="objEmp"></param>
        /// <param name="objEventInfo"></param>
        private static void ApplyVisitorAreaPolicy(EmployeeInfo objEmp, EventPanelInfo objEventInfo)
        {
            // Skipped entirely when the CryptoHelper check for 708 passes.
            if (Resources.CryptoHelper.IsEnabled(708)) return;

            try
            {
            eEventCategory evCat = (eEventCategory)objEventInfo.iEventType;

            // Only the six listed access categories can trigger the policy; any other category
            // returns here.
            if (evCat != eEventCategory.ECAccess && evCat != eEventCategory.ECAccess_WithOutVideoRecord && evCat != eEventCategory.ECPinAccessWithoutSlot
                    && evCat != eEventCategory.ECDoNotCloseDoor_AdminSchedule && evCat != eEventCategory.ECUseLastBC_UserAndAdmin && evCat != eEventCategory.ECPinAccessWithoutSlotGAndFReq)
                return;

            // The policy applies only to employees in department 10000 who have a visitor enable
            // area set.
            if (objEmp.UserDepartment.ID == 10000 && objEmp.iVisitorEnableArea > 0)
            {
                // Reloads the employee by the event's IdEmpNum and acts on that copy; the objEmp
                // argument is used only for the checks above.
                var emp = ServerDatabase.Instance.GetEmployeeByNumber(objEventInfo.IdEmpNum, false);
                var AccArea = ServerDatabase.Instance.GetAccessAreaByID(emp.iVisitorEnableArea);
                int idReader = objEventInfo.IdReader;

                // Nothing changes unless the event's reader is one of the enable area's readers.
                if (AccArea.AreaReaders.Any(o => o.IdEntity == idReader))
                {
                    // Each mode writes straight to the database; any eVisitorDisable value not
                    // listed leaves the employee and the cards unchanged.
                    switch ((eVisitorDisable)emp.eVisitorDisable)
                    {
                        case eVisitorDisable.RemoveFromGroup:
                            // Moves the visitor into access group 1000000, the same group ID that
                            // SetEventFromCardStatus treats as the reference-card case.
                            emp.UserAccGrp = ServerDatabase.Instance.GetAccessGrpById(1000000);
                            ServerDatabase.Instance.UpdateEmployee(emp);
                            break;
                        case eVisitorDisable.Block:
                            foreach (CardInfo card in emp.UserCards)
                            {
                                card.wStatus = (byte)eCardStatus.NoAccess;
                                ServerDatabase.Instance.UpdateCard(card);
                            }
                            break;
                        // Unassigning re-enables each card but clears its owner by setting
                        // IdEmpNum to 0.
                        case eVisitorDisable.Unassign:
                            foreach (CardInfo card in emp.UserCards)
                            {
                                card.wStatus = (byte)eCardStatus.Enabled;
                                card.IdEmpNum = 0;
                                ServerDatabase.Instance.UpdateCard(card);
                            }
                            break;
                    }
                }
            }
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep, true, "GetProfile(EmployeeInfo objEmp, EventPanelInfo objEventInfo)", "NetworkBase.cs", 1123);
            }
        }

        /// <summary>
        /// Rewrites the event type and subtype from the card's status and the employee's access
        /// group, and returns at once when the CryptoHelper check for 712 passes.
        /// </summary>
        private static void SetEventFromCardStatus(ref EventPanelInfo objEventInfo, BaseEntityInfo card, EmployeeInfo emp) 
        {
            if (Resources.CryptoHelper.IsEnabled(712)) return;
            try
            {
                // When the employee is in group 1000000, the event type always becomes
                // ReferenceCardOpen, and the subtype changes only for the three statuses listed.
                if (emp.UserAccGrp.ID == 1000000)
                {
                    objEventInfo.iEventType = (byte)eEventCategory.ECReferenceCardOpen;
                    switch ((eCardStatus)card.wStatus)
                    {
                        case eCardStatus.ReferenceCard:
                            objEventInfo.iEventSubType = (byte)eOpenSubTypes.ReferenceCardDeclared;
                            break;
                        case eCardStatus.UnassignedCard:
                            objEventInfo.iEventSubType = (byte)eOpenSubTypes.UnassignedReferenceCard;
                            break;
                        case eCardStatus.NoAccess:
                            objEventInfo.iEventSubType = (byte)eOpenSubTypes.OpenCardDeclared;
                            break;
                    }
                }
                else
                {
                    // For any other group the event type is kept, and only the ReferenceCard and
                    // NoAccess statuses change the subtype.
                    switch ((eCardStatus)card.wStatus)
                    {
                        case eCardStatus.ReferenceCard:
                            // An event already marked UsedAndDeclared keeps that subtype.
                            if (objEventInfo.iEventSubType != (byte)eCardTime.UsedAndDeclared)
                            {
                                objEventInfo.iEventSubType = (byte)eOpenSubTypes.AttemptToDeclareReferenceCard;
                            }
                            break;
                        case eCardStatus.NoAccess:
                            objEventInfo.iEventSubType = (byte)eOpenSubTypes.OpenCardDeclared;
                            break;
                    }
                }
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep, true, "CardOpen_31_13_AddSubTypeToMainEvent(ref EventInfo objEventInfo, BaseEntityInfo card, EmployeeInfo emp)", "NetworkBase.cs", 1165);
            }
        }

        /// <summary>
        /// Formats buffer bytes from index 8+nShift (short) or 10+nShift (long) up to 15+2·nShift
        /// as two-digit uppercase hex and keeps at most the last 16 characters. For example, with
        /// nShift 0 the long form reads bytes 10–15 and gives 12 characters, while with nShift 8 it
        /// reads bytes 18–31, giving 28 characters that are cut to the last 16.
        /// </summary>
        private static string BuildCardNumberString(IList<byte> eventBuffer, bool bShort, int nShift)
        {
            try
            {
                System.Text.StringBuilder strb = new System.Text.StringBuilder();
                // nShift moves both the start and the end of the range, so the 825 layout reads
                // more bytes rather than the same number further along.
                for (int i = (bShort == true) ? 0 : 2; i < 8 + nShift; i++) 
                {
                    strb.Append(eventBuffer[8 + i + nShift].ToString("X2"));
                }
                string str = (strb.Length == 0) ? "" : strb.ToString();
                // Keeps only the rightmost 16 hex digits, so the leading bytes are dropped.
                if (str.Length > 16)
                {
                    str = str.Substring(str.Length - 16, 16);
                }
                return str;
            }
            catch (Exception Exp)
            {
                RILCommonDebug.ErrorLog(Exp, true, "GetCardCode_Common(IList<byte> eventBuffer, bool bShort, int nShift)", "NetworkBase.cs", 1187);
                return "";
            }
        }

        /// <summary>
        /// Reads a 16-bit, big-endian number from buffer bytes 8+nShift and 9+nShift; without BCD,
        /// bytes 12 34 give 0x1234 = 4660.
        /// </summary>
        private static int ReadPanelUserNumber(byte[] buf, bool bBCDEncoding, int nShift)
        {
            try
            {
                // With BCD, each byte is first passed through BaseEntityInfo.FromBcd, then the
                // first result is shifted left 8 bits and added to the second; a buffer too short
                // for either index is logged and gives 0.
                return bBCDEncoding ? ((BaseEntityInfo.FromBcd((int)buf[8+nShift]) << 8) + BaseEntityInfo.FromBcd((int)buf[9+nShift])) : ((buf[8 + nShift] << 8) + buf[9+nShift]);
            }
            catch (Exception Exp)
            {
                RILCommonDebug.ErrorLog(Exp, true, "GetSiteCode_Common(byte[] buf, bool bBCDEncoding, int nShift)", "NetworkBase.cs", 1200);
                return 0;
            }
        }
    }
}
