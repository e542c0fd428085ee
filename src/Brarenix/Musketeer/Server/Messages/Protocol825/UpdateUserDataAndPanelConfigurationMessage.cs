/*
 * Builds the combined user-record command for one reader. GeneralData sets the command, an
 * expected reply of 0 and a 140-byte payload headed by the panel hardware id and the reader slot.
 * The full constructor then packs the employee's PIN, validity dates, flags and counter, the door
 * timing, the panel links and the reader's settings at fixed offsets. The short constructor sends
 * only that header. The employee's start and stop dates are written back to the object after
 * validation.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateUserDataAndPanelConfigurationMessage : BaseAc825ProtocolMessage
    {
        public UpdateUserDataAndPanelConfigurationMessage(int id, int netid, int pnlid,
            EmployeeInfo emp, ReaderInfo read, DoorInfo door, byte[] doorinterlock,
            BasePanelInfo panel, byte gapsh, bool carpark, LinksPanelInfo[] links, int CardSlot) :
            base(id, netid, pnlid)
        {
            // This must run first, since it allocates the Data array that every later write uses.
            GeneralData(id, netid, pnlid, panel.IdHardware, (byte)(read.wReader - 1));

            // The employee slot is copied from byte 3, and its length comes from SlotToArray.
            var slt = SlotToArray(emp.iEmpSlot);
            Array.ConstrainedCopy(slt, 0, Data, 3, slt.Length);
            if (!string.IsNullOrEmpty(emp.tCodePIN))
            {
                // Zeros become 'A' so they stay distinct from the '0' used to pad to eight
                // characters; 1203 becomes 12A30000. Each digit pair is then packed into one of
                // bytes 6 to 9, and a pair that fails to convert writes 0.
                string pin = emp.tCodePIN.Replace("0", "A").PadRight(8, '0');
                for (int i = 0; (i < 4); i++)
                    try { Data[6 + i] = BaseAcProtocolMessage.ConvertToBCD(pin[i << 1], pin[(i << 1) + 1]); }
                    catch { Data[6 + i] = 0x00; }
            }
            else
                Array.ConstrainedCopy(BaseAcProtocolMessage.FF, 0, Data, 6, 4);

            // A date is packed into two bytes. The first holds the day in its low five bits and
            // year bits 4 to 6 in its top three. The second holds the month in the high nibble and
            // the low nibble of the year. For example, year 0x13, day 9 and month 7 give 0x29 and
            // 0x73.
            emp.dtStartDate = UserMessageDateValidator.ValidDateUserSettings(emp.dtStartDate);
            byte wy = (byte)(emp.dtStartDate.Year % 100);
            Data[10] = (byte)(((wy & 0x70) << 1) | (byte)emp.dtStartDate.Day);
            Data[11] = (byte)((emp.dtStartDate.Month << 4) | (wy & 0xF));
            Data[20] = (byte)(emp.dtStartDate.Hour);
            Data[21] = (byte)(emp.dtStartDate.Minute);

            // Without a stop date, bytes 12, 13, 31 and 32 become 0xFF; bytes 31 and 32 are
            // overwritten below when dual-authentication timezones are enabled.
            if (emp.bValidDate)
            {
                emp.dtStopDate = UserMessageDateValidator.ValidDateUserSettings(emp.dtStopDate);
                wy = (byte)(emp.dtStopDate.Year % 100);
                Data[12] = (byte)(((wy & 0x70) << 1) | (byte)emp.dtStopDate.Day);
                Data[13] = (byte)((emp.dtStopDate.Month << 4) | (wy & 0xF));
                Data[22] = (byte)(emp.dtStopDate.Hour);
                Data[23] = (byte)(emp.dtStopDate.Minute);
            }
            else
            {
                Array.ConstrainedCopy(BaseAcProtocolMessage.FF, 0, Data, 12, 2);
                Array.ConstrainedCopy(BaseAcProtocolMessage.FF, 0, Data, 31, 2);
            }
            // The outputs group id goes into bytes 14 and 15 in big-endian order.
            var g = BitConverter.GetBytes((short)emp.IdOutputsGroup);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(g);
            Array.ConstrainedCopy(g, 0, Data, 14, 2);

            // The user flags are 0x02 extended, 0x04 interlock immunity, 0x08 handicap, 0x10
            // access denied, 0x20 has an outputs group, 0x40 master and 0x80 counting enabled.
            Data[16] = (byte)((emp.bExtended ? 0x02 : 00) + (emp.bHandicap ? 0x08 : 00) + (emp.bAccessDenied ? 0x10 : 00) +
                      (emp.IdOutputsGroup > 0 ? 0x20 : 00) + (emp.bMasterUser ? 0x40 : 00) + (emp.bEnabledCount ? 0x80 : 00) + (emp.bInterlockGroupImmunity?0x04:00));
            // This is the employee's timezone for this reader, indexed by the zero-based reader
            // number.
            Data[17] = emp.IdTZReader[read.wReader - 1];
            var c = BitConverter.GetBytes(emp.iCounter);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(c);
            // The first two bytes after reversal are sent with the top bit of the first byte
            // cleared, and the pair 0x00 0x01 is sent as 0x80 0x00 instead.
            c[0] &= (0x7F);
            if ((c[0] == 0) && (c[1] == 1))
            {
                c[0] = 0x80;
                c[1] = 0x00;
            }
            Array.ConstrainedCopy(c, 0, Data, 18, 2);
            Data[24] = (byte)emp.wParkingSubGroup;
            Data[25] = (byte)emp.wCardAndCardGroup;

            // The duress PIN uses the same encoding as the main PIN, in bytes 26 to 29.
            if (!string.IsNullOrEmpty(emp.tCodePINDuress))
            {
                string pin = emp.tCodePINDuress.Replace("0", "A").PadRight(8, '0');
                for (int i = 0; (i < 4); i++)
                    try { Data[26 + i] = BaseAcProtocolMessage.ConvertToBCD(pin[i << 1], pin[(i << 1) + 1]); }
                    catch { Data[26 + i] = 0x00; }
            }
            else
                Array.ConstrainedCopy(BaseAcProtocolMessage.FF, 0, Data, 26, 4);

            // Timezone ids are sent zero-based here and in bytes 31 and 32.
            Data[30] = (byte)(emp.iAntipassbackImmunity - 1);
            if (emp.DualAuthenticationTimezoneIsEnabled)
            {
                Data[31] = (byte)(emp.DualAuthenticationForceTimezone - 1);
                Data[32] = (byte)(emp.DualAuthenticationImmunityTimezone - 1);
            }
            // Door number d sets bit d-1, and the mask goes low byte first, so doors 1 and 3 give
            // 0x05 in byte 33 and 0x00 in byte 34.
            int io = 0;
            foreach (var d in doorinterlock)
                io += 1 << (d - 1);
            g = BitConverter.GetBytes((short)io);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(g);
            Data[33] = g[1];
            Data[34] = g[0];
            // Byte 35 is 1 when antipassback is enabled and 3 when the panel's antipassback is
            // also soft; otherwise it is 0.
            if (read.bAntipassEnabled)
            {
                Data[35] = 1;
                Data[35] = panel.bAntipassSoft ? (byte)(Data[35] + 2) : Data[35];
            }

            // The door byte is the auto-relock value plus 0x04 for first delay, 0x10 when REX is
            // off and 0x20 for polarity.
            Data[36] = (byte)(((int)door.wAutoRelock) + (door.bFirstDelay ? 0x04 : 0) + (!door.bRex ? 0x10 : 0) + (!door.bPolarity ? 0x00 : 0x20));
            // Only the minutes and seconds of the strike times are sent; hours are dropped.
            var relock = new TimeSpan(0, door.dtStrike.Minute, door.dtStrike.Second);
            Data[37] = (byte)relock.Minutes;
            Data[38] = (byte)relock.Seconds;
            var strikeExtended = new TimeSpan(0, door.dtStrikeExtended.Minute, door.dtStrikeExtended.Second);
            Data[39] = (byte)strikeExtended.Minutes;
            Data[40] = (byte)strikeExtended.Seconds;

            // Link entries start at byte 41, and the gap byte follows at 113.
            LinksPanelPerSource(links, 41);

            Data[113] = gapsh;
            Data[114] = (byte)read.eOperation; // Operation mode
            Data[115] = (byte)read.eOperationTZ; // Operation mode timezone
            // The key timezone uses the reader-message encoding, with 0x20 added in
            // ProprtyEnhanced mode. It is written only when dual authentication is enabled.
            if (read.DualAuthenticationIsEnabled)
                Data[116] = (byte)(read.eOperationTZ == eOperationMode.ProprtyEnhanced ? read.IdTimezone - 1 + (0x20) : read.IdTimezone - 1);

            // The reader property flags use the same bits as the reader-configuration message.
            Data[117] = (byte)((read.bReaderOut ? 0x02 : 0x01) + (read.bOpenDoor ? 0x4 : 0x00) + (read.bCounter ? 0x8 : 0x00));
            byte flags = 0;
            // Up to four site codes go into bytes 119 to 126 in big-endian order, each setting its
            // bit in the byte 118 mask. A null or empty list leaves the mask at 0.
            if (read.bCheckSite)
            {
                if ((read.SiteCodes != null) && (read.SiteCodes.Count > 0))
                {
                    var siteCodes = read.SiteCodes.ToArray();
                    for (int i = 0; (i < 4) && (i < siteCodes.Length); i++)
                    {
                        var x = BitConverter.GetBytes((ushort)siteCodes[i].IdSiteCode);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(x);
                        Array.ConstrainedCopy(x, 0, Data, (i << 1) + 119, 2);
                        flags = (byte)(flags | (1 << i));
                    }
                }
            }
            Data[118] = flags;
            Data[127] = (byte)read.eCardAndCardUser;
            // The antipassback options, timezone and delay follow the reader-message layout. The
            // delay is split into hundredths, seconds and minutes only when the timezone id is
            // above 1.
            Data[128] = (byte)((read.IdTimezoneAntipass > 1 ? 0x10 : 0) + (read.bAntipassSoft ? 0x20 : 0));
            Data[129] = (byte)(read.IdTimezoneAntipass - 1);
            if (read.IdTimezoneAntipass > 1)
            {
                Data[130] = (byte)((read.dTimeAntipDelay - Math.Floor(read.dTimeAntipDelay))*100);
                Data[131] = (byte)((read.dTimeAntipDelay) % 60);
                Data[132] = (byte)((read.dTimeAntipDelay) / 60);
            }
            if (read.DualAuthenticationIsEnabled)
            {
                Data[133] = read.DualAuthenticationSession;
                Data[134] = read.DualAuthenticationTimeout;
            }
            // Byte 135 is 0x00 for car park use and 0xFF otherwise.
            Data[135] = (byte)(!carpark ? 0xFF : 0x00);
            // A card slot is copied from byte 136 only when it is positive; otherwise those bytes
            // stay 0.
            if (CardSlot > 0)
            {
                var cardSlt = SlotToArray(CardSlot);
                Array.ConstrainedCopy(cardSlt, 0, Data, 136, cardSlt.Length);
            }
        }
        public UpdateUserDataAndPanelConfigurationMessage(int id, int netid, int pnlid, int sorHardId, byte readerslot) :
            base(id, netid, pnlid)
        {
            GeneralData(id, netid, pnlid, sorHardId, readerslot);
        }

        private void GeneralData(int id, int netid, int pnlid, int sorHardId, byte readerslot)
        {
            Command = AC215Commands.UPD_USERprt;
            ExpectedResponse = 0;
            Data = new byte[2 + 128 + 10];
            Data[0] = (byte)(sorHardId);
            Data[1] = readerslot;
        }
    }
}
