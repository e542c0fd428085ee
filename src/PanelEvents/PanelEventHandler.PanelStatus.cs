/*
 * Turns raw panel reply bytes into card records and into status updates for a panel's inputs,
 * doors, outputs and readers. createCardInfo decodes a card number from a buffer according to the
 * reader's Wiegand format, logs values over the format's limits as info messages, and can store a
 * card it has not seen before. The three status methods read fixed offsets of a system-status
 * reply. They compare each decoded bit field with the value already cached on the panel's Inputs,
 * Doors, Outputs or Readers arrays, and overwrite that cache in place. Only when a value changes
 * do they write to ServerDatabase, add a debug line and fire an event through GetEventHub. Each
 * status method does nothing when Common.IS_OEM_HONEYWELL is set and sends any exception to the
 * error log instead of throwing.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Net.Sockets;
using System.Data.OleDb;
using System.Resources;
using System.Globalization;

using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.Metrics;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Shared.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.HikVision;
using Brarenix.Musketeer.Shared.DahuaCamera;
using System.Runtime.InteropServices;






namespace PanelEvents
{
    internal sealed partial class PanelEventHandler
    {
        #region Auxiliar Functions
        /// <summary>
        /// Returns a CardInfo in every case, never null. A card type of FMT_NONE, or any exception
        /// outside the inner parse blocks, gives a card with FMT_NONE and the Unknown text. When
        /// isAbsolute is true, a card that is not yet in the database is also inserted before it is
        /// returned.
        /// </summary>
        private static CardInfo createCardInfo(byte[] panelRecvBuff, ReaderInfo reader, bool isAbsolute, bool isPlAbsolute, DateTime TimeStamp, BasePanelInfo aPanel)
        {

            try
            {
                // 825-family frames carry 8 more bytes before the card data, so every card offset
                // below moves by that amount. For example, the SecureCom issue number's high byte
                // is read at index 16 instead of 8.
                int numberOfExtraBytes = (aPanel is Ac825PanelInfo || aPanel is PanelExt825Info) ? 8 : 0;
                // Is Wiegand rule relevant. 
                bool isRuleType = reader.IsRuleType && reader.ReaderFormats.SelectMany(rf => rf.Formats).Any(p => p.tDesc.Contains("BCD"));

                // isPlAbsolute picks which of the reader's two format slots describes this card:
                // eReader when true, eReader2 otherwise.
                byte eCardType = isPlAbsolute ? reader.eReader : reader.eReader2;

                // Returns early without reading the buffer or touching the database.
                if (eCardType == (byte)eWiegandFormatType.FMT_NONE)
                    return new CardInfo { eCardType = (byte)eWiegandFormatType.FMT_NONE, tDesc = Resources.Strings.strUnknown };

                CardInfo aCard = new CardInfo
                {
                    eCardType = eCardType
                };

                // The format table is indexed by the card type value. A type beyond the table's
                // length throws and lands in the outer catch, which reports the card as unknown.
                ReaderFormatInfo cardFormat = NetworkBase.GetReaderFormats()[(int)aCard.eCardType];


                // SecureCom cards carry four 16-bit fields, each stored high byte first: issue
                // number, second facility, site code and card code.
                if (aCard.eCardType == (byte)eWiegandFormatType.FMT_SECURECOM)
                {
                    string aCardString;

                    // if configuration is Faclity Code, too much values can be exceeded
                    try
                    {
                        // Each field is high byte shifted left 8 plus low byte. For example, bytes
                        // 0x12 and 0x34 give 4608 + 52 = 4660. In rule mode each byte goes through
                        // FromBcd before it is combined.
                        aCard.iIssueNumber = isRuleType ? (BaseEntityInfo.FromBcd(panelRecvBuff[8 + numberOfExtraBytes]) << 8) + BaseEntityInfo.FromBcd(panelRecvBuff[9 + numberOfExtraBytes]) : (panelRecvBuff[8 + numberOfExtraBytes] << 8) + panelRecvBuff[9 + numberOfExtraBytes];
                        aCard.iFacilityCodeSecond = isRuleType ? (BaseEntityInfo.FromBcd(panelRecvBuff[10 + numberOfExtraBytes]) << 8) + BaseEntityInfo.FromBcd(panelRecvBuff[11 + numberOfExtraBytes]) : (panelRecvBuff[10 + numberOfExtraBytes] << 8) + panelRecvBuff[11 + numberOfExtraBytes];
                        aCard.iSiteCode = isRuleType ? (BaseEntityInfo.FromBcd(panelRecvBuff[12 + numberOfExtraBytes]) << 8) + BaseEntityInfo.FromBcd(panelRecvBuff[13 + numberOfExtraBytes]) : (panelRecvBuff[12 + numberOfExtraBytes] << 8) + panelRecvBuff[13 + numberOfExtraBytes];
                        aCard.iCardCode = (UInt64)(isRuleType ? (BaseEntityInfo.FromBcd(panelRecvBuff[14 + numberOfExtraBytes]) << 8) + BaseEntityInfo.FromBcd(panelRecvBuff[15 + numberOfExtraBytes]) : (panelRecvBuff[14 + numberOfExtraBytes] << 8) + panelRecvBuff[15 + numberOfExtraBytes]);


                        aCardString = aCard.iCardCode.ToString(CultureInfo.InvariantCulture);


                        // if there is something wronge with iSiteCode or iCardCode - it would be handled in case of setting of this values as tDesc


                        if (aCard.iSiteCode > cardFormat.iMaxFasility
                            || aCard.iCardCode > cardFormat.iMaxCardID
                            || aCard.iFacilityCodeSecond > cardFormat.iMaxFacilitySecond
                            || aCard.iIssueNumber > cardFormat.iMaxIssueNumber)
                        {
                            // Going over a limit only logs an info message that shows all four
                            // fields. The decoded values are still kept and used in tDesc.
                            MessageInfo tMessage = new MessageInfo(Resources.Strings.strWrongConfiguration + " type: " + cardFormat.tDesc,
                                                                        Resources.Strings.GetEngByName("Card"),
                                                                        Resources.Strings.strCard, Resources.Strings.GetEngByName("Card"),
                                                                        aCard.iIssueNumber + "-" + aCard.iFacilityCodeSecond + "-" + aCard.iSiteCode + "-" + aCardString,
                                                                        "",
                                                                        0,
                                                                        (byte)eMessageCategory.MC_INFO,
                                                                        0,
                                                                        ServerRoot.CompanySolution.tSoftwareName);

                            ServerDatabase.Instance.InsertMessage(tMessage);
                        }
                    }
                    catch
                    {
                        // A failure here resets the issue number, card code and second facility,
                        // but leaves iSiteCode at whatever it held when the failure happened.
                        aCard.iIssueNumber = 0;
                        aCard.iCardCode = 0;
                        aCard.iFacilityCodeSecond = 0;

                        aCardString = aCard.iCardCode.ToString(CultureInfo.InvariantCulture);
                    }

                    // Gives issue-facility2-site-card with the card code padded to 10 digits. For
                    // example, 1, 2, 3 and 4660 give "1-2-3-0000004660".
                    aCard.tDesc = aCard.iIssueNumber + "-" + aCard.iFacilityCodeSecond + "-" + aCard.iSiteCode + "-" + aCardString.PadLeft(10, '0');

                }
                else if (cardFormat.bFasility)
                {
                    string aCardString;

                    try
                    {
                        // The site code is read by ReadPanelUserNumber, and the card digits come
                        // from BuildCardNumberString with its flag set to false. The facility and
                        // card code are then checked against the format's limits separately.
                        aCard.iSiteCode = ReadPanelUserNumber(panelRecvBuff, isRuleType, numberOfExtraBytes);
                        // In rule mode the digit string is read as decimal, otherwise as hex. For
                        // example, a string "1234" becomes 1234 in rule mode and 4660 otherwise. A
                        // parse failure goes to the catch below.
                        aCard.iCardCode = UInt64.Parse(BuildCardNumberString(panelRecvBuff, false, numberOfExtraBytes), isRuleType ? NumberStyles.Number : NumberStyles.HexNumber);  //NumberStyles Added to parse BCD number as decimal

                        aCardString = aCard.iCardCode.ToString(CultureInfo.InvariantCulture);


                        // if there is something wronge with iSiteCode or iCardCode - it would be handled in case of setting of this values as tDesc

                        if (aCard.iSiteCode > cardFormat.iMaxFasility)
                        {
                            // Only the site code is checked here. Each limit that is exceeded logs
                            // its own message, so one card can produce two messages.
                            MessageInfo tMessage = new MessageInfo(Resources.Strings.strWrongCode + " type: " + cardFormat.tDesc,
                                                                         Resources.Strings.GetEngByName("Card Facility"),
                                                                            Resources.Strings.strCard, Resources.Strings.GetEngByName("Card Facility"),
                                                                            aCard.iSiteCode + "-" + aCard.iCardCode,
                                                                            aCard.iSiteCode + "-" + aCard.iCardCode,
                                                                            0,
                                                                            (byte)eMessageCategory.MC_INFO,
                                                                            0,
                                                                            ServerRoot.CompanySolution.tSoftwareName);
                            ServerDatabase.Instance.InsertMessage(tMessage);
                        }

                        // The card code is checked separately from the site code and gets its own
                        // message.
                        if (aCard.iCardCode > cardFormat.iMaxCardID)
                        {
                            MessageInfo tMessage = new MessageInfo(Resources.Strings.strWrongCode + " type: " + cardFormat.tDesc,
                                                                        Resources.Strings.GetEngByName("Card Id"),
                                                                            Resources.Strings.strCard, Resources.Strings.GetEngByName("Card Id"),
                                                                            aCardString,
                                                                            aCardString,
                                                                            0,
                                                                            (byte)eMessageCategory.MC_INFO,
                                                                            0,
                                                                            ServerRoot.CompanySolution.tSoftwareName);

                            ServerDatabase.Instance.InsertMessage(tMessage);
                        }
                    }
                    catch
                    {
                        // Only the card code is reset. A site code already read stays in place, so
                        // tDesc can still show a facility with a zero card.
                        aCard.iCardCode = 0;
                        aCardString = aCard.iCardCode.ToString(CultureInfo.InvariantCulture);

                    }
                    // Site code, a dash, then the card code padded to 15 digits. For example, 12
                    // and 4660 give "12-000000000004660".
                    aCard.tDesc = aCard.iSiteCode + "-" + aCardString.PadLeft(15, '0');



                }
                else
                {
                    try
                    {
                        // Without a facility the whole number is built with the flag set to true.
                        // The same rule applies: decimal in rule mode, hex otherwise.
                        aCard.iCardCode = UInt64.Parse(BuildCardNumberString(panelRecvBuff, true, numberOfExtraBytes), isRuleType ? NumberStyles.Number : NumberStyles.HexNumber);  //NumberStyles Added to parse BCD number as decimal
                    }
                    catch
                    {
                        aCard.iCardCode = 0;
                    }

                    // Padded to 20 digits. For example, a card code of 4660 gives
                    // "00000000000000004660".
                    aCard.tDesc = aCard.iCardCode.ToString(CultureInfo.InvariantCulture).PadLeft(20, '0');

                    // A site code of -1 marks a card with no facility. CardExist and InsertCard
                    // below receive this value as the site code.
                    aCard.iSiteCode = -1;

                }

                // verify if not exist
                if (isAbsolute && !ServerDatabase.Instance.CardExist(aCard.iCardCode, aCard.iSiteCode))
                {
                    // dtSaved and ID are set only on a card inserted here. An existing card is
                    // returned with the ID left unset by this method.
                    aCard.dtSaved = DateTime.Now;
                    aCard.ID = ServerDatabase.Instance.InsertCard(aCard);
                }


                return aCard;
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true);
                // Reports the failure for this panel as a card-code upload problem, stamped with
                // the event time as a short date and short time.
                NetworkBase.ReceivingUnsuitablePanelInformationMessages(aPanel,
                                                                        NetworkBase.eWrongUploadDataType.CardCode,
                                                                        "",
                                                                        TimeStamp.ToShortDateString() + " " + TimeStamp.ToShortTimeString(),
                                                                        0
                                                                       );

                return new CardInfo { eCardType = (byte)eWiegandFormatType.FMT_NONE, tDesc = Resources.Strings.strUnknown };
            }
        }

        /// <summary>
        /// Reads three groups of the status reply, each covering up to 12 inputs. Bytes 5 to 7 hold
        /// the 2-bit line state, bytes 8 and 9 the armed flags, and bytes 10 and 11 the manual
        /// flags. Each group is compared separately, so one input that changes in two groups causes
        /// two database updates and two events.
        /// </summary>
        private void UpdateInputStatuses(Panel aPanel, Byte[] panelRecvBuff)
        {


            // Under the Honeywell OEM flag the cached input state is left untouched.
            if (!Common.IS_OEM_HONEYWELL)
            {
                try
                {

                    Byte InputStatusByte, InputStatusByteManual;
                    Int16 InputsStatus;
                    Byte[] bytesStatus = new Byte[2];

                    #region Get old status and New status (stable status - not DI, manual, READER armed)
                    // Each of bytes 5, 6 and 7 packs four inputs, two bits each, lowest bits
                    // first. Input index = idx * 4 + i, so byte 6 bits 2-3 belong to input 5.
                    for (int idx = 0; idx < 3; idx++)
                    {
                        InputsStatus = panelRecvBuff[idx + 5];

                        for (int i = 0; (i < 4) && ((idx << 2) + i < aPanel.Inputs.Length); i++)
                        {
                            InOutInfo iInput = aPanel.Inputs[(idx << 2) + i];
                            InputStatusByte = iInput.wStatus;

                            // For example, a byte of 0x24 decodes as input 0 = 00 closed, input 1
                            // = 01 open, input 2 = 10 short, input 3 = 00 closed. A code of 3
                            // matches no case and leaves the previous status in place.
                            switch (InputsStatus & 0x03)
                            {
                                case 0:
                                    iInput.wStatus = (Byte)(eInOutStatus.IOS_CLOSED);
                                    break;
                                case 1:
                                    iInput.wStatus = (Byte)(eInOutStatus.IOS_OPEN);
                                    break;
                                case 2:
                                    iInput.wStatus = (Byte)(eInOutStatus.IOS_SHORT);
                                    break;
                            }

                            // A database write and an event happen only when the decoded value
                            // differs from the cached one. A status that repeats in every poll
                            // stays silent.
                            if (iInput.wStatus != InputStatusByte)
                            {
                                // active channged -> set changes to DB & Fire event
                                ServerDatabase.Instance.UpdateInputStatus(iInput);
                                RILCommonDebug.DBG("Inp_status_change_" + aPanel.BaseInfo.IdNetwork + "_" + aPanel.BaseInfo.IdHardware + "_" + iInput.tDesc + "_" + (eInOutStatus)iInput.wStatus);

                                // The door link is looked up again before each event, so listeners
                                // receive the input's current door.
                                iInput.DoorId = ServerDatabase.Instance.GetDoorID(iInput.ID);
                                GetEventHub().FireInputStatusEvent(AC215Commands.CMD_215_GET_SYS_STATUS, iInput);

                                // if there any input alarm - event signal + call procedure if needed (for input entity - by input entityID)
                                if (iInput.wStatus == (Byte)(eInOutStatus.IOS_SHORT))
                                {
                                    // Links are applied only on a change into the short state, not
                                    // on every poll that reports a short.
                                    ApplyLinksToInput(aPanel, iInput);
                                }
                            }

                            // Moves the next input's two bits down into the low positions for the
                            // next pass.
                            InputsStatus = (Int16)(InputsStatus >> 2);
                        }
                    }

                    // Bytes 8 and 9 are read as a little-endian 16-bit mask, with bit i being
                    // input i's armed flag. On big-endian hosts the reversal keeps byte 8 as the
                    // low byte.
                    Array.Copy(panelRecvBuff, 8, bytesStatus, 0, 2);
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(bytesStatus);
                    InputsStatus = BitConverter.ToInt16(bytesStatus, 0);

                    // Only the low bit is used, and at most 12 shifts are made, so the sign of the
                    // Int16 never reaches a bit that is read.
                    for (int i = 0; (i < 12) && (i < aPanel.Inputs.Length); i++)
                    {
                        InOutInfo iInput = aPanel.Inputs[i];
                        InputStatusByte = iInput.wInputArmed;
                        iInput.wInputArmed = (Byte)(InputsStatus & 0x01);

                        if (InputStatusByte != iInput.wInputArmed)
                        {
                            // active channged -> set changes to DB & Fire event
                            ServerDatabase.Instance.UpdateInputStatus(iInput);
                            RILCommonDebug.DBG("Inp_ArmStatus_change_" + aPanel.BaseInfo.IdNetwork + "_" + aPanel.BaseInfo.IdHardware + "_" + iInput.tDesc + "_" + (eInOutStatus)iInput.wStatus);

                            iInput.DoorId = ServerDatabase.Instance.GetDoorID(iInput.ID);
                            GetEventHub().FireInputStatusEvent(AC215Commands.CMD_215_GET_SYS_STATUS, iInput);
                        }

                        InputsStatus = (Int16)(InputsStatus >> 1);
                    }

                    // Bytes 10 and 11 hold the manual flags, packed the same way as the armed
                    // mask.
                    Array.Copy(panelRecvBuff, 10, bytesStatus, 0, 2);
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(bytesStatus);
                    InputsStatus = BitConverter.ToInt16(bytesStatus, 0);

                    #endregion

                    // The manual flag is compared to wStatusManual on its own. The line state
                    // decoded above is not checked again here.
                    for (int i = 0; (i < 12) && (i < aPanel.Inputs.Length); i++)
                    {
                        InOutInfo iInput = aPanel.Inputs[i];
                        InputStatusByteManual = iInput.wStatusManual;
                        iInput.wStatusManual = (Byte)(InputsStatus & 0x01);

                        if (InputStatusByteManual != iInput.wStatusManual)
                        {
                            // active channged -> set changes to DB & Fire event
                            ServerDatabase.Instance.UpdateInputStatus(iInput);
                            RILCommonDebug.DBG("Inp_Manual_change_" + aPanel.BaseInfo.IdNetwork + "_" + aPanel.BaseInfo.IdHardware + "_" + iInput.tDesc + "_" + (eInOutStatus)iInput.wStatus);

                            iInput.DoorId = ServerDatabase.Instance.GetDoorID(iInput.ID);
                            GetEventHub().FireInputStatusEvent(AC215Commands.CMD_215_GET_SYS_STATUS, iInput);
                        }

                        InputsStatus = (Int16)(InputsStatus >> 1);
                    }

                }
                catch (Exception e)
                {
                    RILCommonDebug.ErrorLog(e, true);
                }
            }
        }

        /// <summary>
        /// Offsets 0 and 2 are relative to the list passed in. Byte 0 holds the active bits and
        /// byte 2 the manual bits, with bit i standing for output number i + 1, for up to 8
        /// outputs.
        /// </summary>
        private void UpdateDoorAndOutputStatuses(Panel aPanel, IList<byte> panelRecvBuff)
        {
            // Under the Honeywell OEM flag nothing is read and nothing is cached.
            if (Common.IS_OEM_HONEYWELL) return;

            try
            {
                byte activeOutputs = panelRecvBuff[0];
                byte activeOutputsManual = panelRecvBuff[2];

                byte byteTemp, byteTempMan;

                // Each bit goes to a door whose IdOutput equals its number, or else to the next
                // plain output. Doors and outputs are consumed in array order.
                for (int i = 0, idoor = 0, iout = 0; i < 0x8 && (i < (aPanel.Doors.Length + aPanel.Outputs.Length)); i++)
                {
                    // Only the next unmatched door is checked, so Doors must be ordered by
                    // IdOutput. For example, doors on outputs 1 and 3 plus outputs A and B map bit
                    // 0 to door 1, bit 1 to A, bit 2 to door 3 and bit 3 to B.
                    if (idoor < aPanel.Doors.Length && aPanel.Doors[idoor].IdOutput == (i + 1))
                    {
                        DoorInfo aDoor = aPanel.Doors[idoor];

                        // closed or open
                        byteTemp = aDoor.wStatus;
                        aDoor.wStatus = (Byte)(activeOutputs & 0x01);

                        byteTempMan = aDoor.wStatusManual;
                        aDoor.wStatusManual = (Byte)(activeOutputsManual & 0x01);

                        if ((byteTemp != aDoor.wStatus) || (byteTempMan != aDoor.wStatusManual))
                        {
                            ServerDatabase.Instance.UpdateDoorStatus(aDoor);
                            RILCommonDebug.DBG("Dor_change_" + aPanel.BaseInfo.IdNetwork + "_" + aPanel.BaseInfo.IdHardware + "_" + aDoor.tDesc + "_" + aDoor.wStatus);
                            GetEventHub().FireDoorStatusEvent(AC215Commands.CMD_215_GET_SYS_STATUS, aDoor);
                        }

                        idoor++;

                    }
                    else if (iout < aPanel.Outputs.Length)
                    {
                        // A bit that is not claimed by a door goes to the next output in order.
                        InOutInfo aOutput = aPanel.Outputs[iout];

                        // open or closed
                        byteTemp = aOutput.wStatus;
                        aOutput.wStatus = (Byte)(activeOutputs & 0x01);

                        byteTempMan = aOutput.wStatusManual;
                        aOutput.wStatusManual = (Byte)(activeOutputsManual & 0x01);

                        if ((byteTemp != aOutput.wStatus) || (byteTempMan != aOutput.wStatusManual))
                        {
                            ServerDatabase.Instance.UpdateOutputStatus(aOutput);
                            RILCommonDebug.DBG("Out_change_" + aPanel.BaseInfo.IdNetwork + "_" + aPanel.BaseInfo.IdHardware + "_" + aOutput.tDesc + "_" + (eInOutStatus)aOutput.wStatus);
                            GetEventHub().FireOutputStatusEvent(AC215Commands.CMD_215_GET_SYS_STATUS, aOutput);
                        }

                        iout++;

                    }

                    // Both masks shift after every bit, even when the bit went to no door and no
                    // output, so the positions stay aligned with output numbers.
                    activeOutputs = (Byte)(activeOutputs >> 1);
                    activeOutputsManual = (Byte)(activeOutputsManual >> 1);
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true);
            }

        }

        /// <summary>
        /// Bytes 12 to 15 hold a 4-bit mode slot per reader, reader 0 in the lowest nibble. Byte 16
        /// holds the manual flags. The database, debug line and event are touched only when the
        /// mode or the manual flag changes.
        /// </summary>
        private void ParseReadersStatus(Panel aPanel, Byte[] panelRecvBuff)
        {

            if (Common.IS_OEM_HONEYWELL) return;

            try
            {
                // Byte 16 holds the readers' manual-mode flags, one bit per reader, reader 0 lowest.
                byte manualMode = panelRecvBuff[16];

                // Five bytes are copied, but ToInt32 reads only the first four, bytes 12 to 15, as
                // the mode word.
                Byte[] byteReaders = new Byte[5];
                Array.Copy(panelRecvBuff, 12, byteReaders, 0, byteReaders.Length);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(byteReaders);


                Int32 mode = BitConverter.ToInt32(byteReaders, 0);

                // Each pass moves to the next reader's nibble and the next manual bit.
                for (int i = 0; (i < 10) && (i < (Int32)aPanel.Readers.Length); i++, mode >>= 4, manualMode >>= 1)
                {
                    ReaderInfo aReader = aPanel.Readers[i];
                    // Only the low three bits of each nibble are kept. For example, byte 12 = 0x21
                    // gives reader 0 mode 1 and reader 1 mode 2.
                    Byte byteVal = (Byte)(mode & 0x07);
                    Byte manualValue = (Byte)(manualMode & 0x01);

                    // The change check is made before the new values overwrite the cache, which is
                    // why both comparisons come first.
                    bool bChange = (aReader.wStatus != byteVal) || (aReader.wStatusManual != manualValue);

                    aReader.wStatus = byteVal;
                    aReader.wStatusManual = manualValue;

                    if (bChange)
                    {
                        // The mode and the manual flag are saved together, with one event for
                        // either change.
                        ServerDatabase.Instance.UpdateReaderStatus(aReader);
                        RILCommonDebug.DBG("Rdr_change_" + aPanel.BaseInfo.IdNetwork + "_" + aPanel.BaseInfo.IdHardware + "_" + aReader.tDesc + "_" +
                            (eOperationMode)aReader.wStatus + "_" + aReader.wStatusManual);

                        GetEventHub().FireReaderStatusEvent(AC215Commands.CMD_215_GET_SYS_STATUS, aReader);
                    }
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true);
            }

        }

        #endregion
    }
}
