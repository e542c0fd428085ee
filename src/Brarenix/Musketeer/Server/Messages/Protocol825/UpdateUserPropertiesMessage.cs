/*
 * Packs up to four users into one update-user payload made of a leading byte plus 40 bytes per
 * user. Each record starts with the user's slot bytes. For an erased user, the rest of the record
 * is filled with 0xFF. Other users carry PIN, start and expiry stamps, output group, flags, time
 * zones, counter, parking and card-group values, duress PIN, antipassback immunity and
 * dual-authentication zones. Infos keeps the non-null info objects of the users sent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Class for updating user properties of one to four users
    /// </summary>
    internal sealed class UpdateUserPropertiesMessage : BaseAc825ProtocolMessage
    {
        #region Constructors

        /// <summary>
        /// Create message for updating user properties (up to 4)
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="usrs">User properties info</param>
        /// <param name="pnlid">The panel id</param>
        public UpdateUserPropertiesMessage(int id, int netid, List<UserInfo> usrs, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eUpdateUserCommand;
            ExpectedResponse = AC215Commands.eUpdateUserResponse;
            // Users past the fourth are dropped; an empty list gives a one-byte payload and writes
            // no record.
            if (usrs.Count > 4)
                usrs = new List<UserInfo>(usrs.Take(4));
            Data = new byte[usrs.Count * 40 + 1];
            Infos = usrs.Where(u => u.Info != null).Select(u => u.Info).Cast<BaseEntityInfo>().ToArray();
            // The loop runs five times, but the x < usrs.Count check writes at most four records.
            for (int x = 0; x < 5; x++)
            {
                // Record x is based at x*40: its slot bytes are copied from x*40+1 and its fields
                // sit at fixed offsets 4 to 39 from that base.
                int iOfst = x * 40;
                if (x < usrs.Count)
                {
                    byte[] iUsrNum = BaseAc825ProtocolMessage.SlotToArray(usrs[x].UserNum);
                    Array.ConstrainedCopy(iUsrNum, 0, Data, iOfst + 1, iUsrNum.Length);
                    if (!usrs[x].Erase)
                    {
                        // Zeros in the PIN become A, then the string is right-padded with '0' to
                        // eight characters and each character pair goes through ConvertToBCD. For
                        // example, 1203 becomes 12A30000 and fills four bytes. A pair that throws
                        // gives 0, and only the first eight characters are used.
                        if (!String.IsNullOrWhiteSpace(usrs[x].Pin))
                        {
                            string str = usrs[x].Pin.Replace("0", "A");
                            str = str.PadRight(8, '0');
                            for (int i = 0; i < 4; i++)
                            {
                                try
                                {
                                    Data[4 + i + iOfst] = BaseAcProtocolMessage.ConvertToBCD(str[i << 1], str[(i << 1) + 1]);
                                }
                                catch
                                {
                                    Data[4 + i + iOfst] = 0;
                                }
                            }
                        }
                        else
                        {
                            Array.ConstrainedCopy(BaseAcProtocolMessage.FF, 0, Data, 4 + iOfst, 4);
                        }
                        // The first date byte holds bits 4 to 6 of the two-digit year in its top
                        // three bits and the day in its low five. The second holds the month high
                        // and the year's low four bits. For 2023-07-15, year 23 is 0x17, giving
                        // 0x20|15 = 0x2F and 0x70|0x07 = 0x77.
                        byte bMonth;
                        bMonth = (byte)(usrs[x].StartDate.Year % 100);
                        Data[8 + iOfst] = (byte)(((bMonth & 0x70) << 1) | usrs[x].StartDate.Day);
                        Data[9 + iOfst] = (byte)((usrs[x].StartDate.Month << 4) | (bMonth & 0x0f));
                        Data[27 + iOfst] = (byte)usrs[x].StartDate.Hour;
                        Data[28 + iOfst] = (byte)usrs[x].StartDate.Minute;
                        // Without a valid expiration, the expiry date bytes get 0xFF and the
                        // expiry hour and minute stay 0.
                        if (usrs[x].ValidDate)
                        {
                            bMonth = (byte)(usrs[x].ExpirationDate.Year % 100);
                            Data[10 + iOfst] = (byte)(((bMonth & 0x70) << 1) | usrs[x].ExpirationDate.Day);
                            Data[11 + iOfst] = (byte)((usrs[x].ExpirationDate.Month << 4) | (bMonth & 0x0f));
                            Data[29 + iOfst] = (byte)usrs[x].ExpirationDate.Hour;
                            Data[30 + iOfst] = (byte)usrs[x].ExpirationDate.Minute;
                        }
                        else
                        {
                            Array.ConstrainedCopy(BaseAcProtocolMessage.FF, 0, Data, 10 + iOfst, 2);
                            Array.ConstrainedCopy(BaseAcProtocolMessage.FF, 0, Data, 23 + iOfst, 2);
                        }
                        // The output group's bytes are reversed on little-endian hosts and the
                        // first two are copied to offsets 12 and 13.
                        iUsrNum = BitConverter.GetBytes(usrs[x].OutGroup);
                        if (BitConverter.IsLittleEndian) Array.Reverse(iUsrNum);
                        Array.ConstrainedCopy(iUsrNum, 0, Data, 12 + iOfst, 2);
                        // Flags gain 0x04 when the user is immune to interlock groups; at most ten
                        // time zones fill offsets 15 to 24.
                        Data[14 + iOfst] = (byte)(usrs[x].Flags +
                            (usrs[x].InterlockGroupImmunity ? 0x04 : 0));// disable hold and stay
                        for (int i = 0; i < 10 && i < usrs[x].Timezones.Length; i++)
                            Data[15 + i + iOfst] = usrs[x].Timezones[i];
                        // The counter bytes are reversed the same way, and the top bit of the
                        // first copied byte carries NewCounter. A result of 00 01 is rewritten to
                        // 80 00.
                        iUsrNum = BitConverter.GetBytes(usrs[x].Counter);
                        if (BitConverter.IsLittleEndian) Array.Reverse(iUsrNum);
                        if (usrs[x].NewCounter) iUsrNum[0] |= 0x80; else iUsrNum[0] &= 0x7f; // operationMode
                        if (iUsrNum[0] == 0 && iUsrNum[1] == 1)
                        {
                            iUsrNum[0] = 0x80;
                            iUsrNum[1] = 0;
                        }
                        Array.ConstrainedCopy(iUsrNum, 0, Data, 25 + iOfst, 2);
                        Data[31 + iOfst] = usrs[x].ParkingSubGroup;
                        Data[32 + iOfst] = usrs[x].GroupCardAndCard;
                        if(!String.IsNullOrWhiteSpace(usrs[x].DuressPinCode))
                        {
                            string str = usrs[x].DuressPinCode.Replace("0", "A");
                            str = str.PadRight(8, '0');
                            for (int i = 0; i < 4; i++)
                            {
                                try
                                {
                                    Data[33 + i + iOfst] = BaseAcProtocolMessage.ConvertToBCD(str[i << 1], str[(i << 1) + 1]);
                                }
                                catch
                                {
                                    Data[33 + i + iOfst] = 0;
                                }
                            }
                        }
                        else
                            Array.ConstrainedCopy(BaseAcProtocolMessage.FF, 0, Data, 33 + iOfst, 4);
                        Data[37 + iOfst] = usrs[x].AntipImmunity;

                        // Dual-authentication time zones are stored zero-based, so zone 3 is sent
                        // as 2; when disabled, offsets 38 and 39 stay 0.
                        if (usrs[x].DualAuthenticationTimezoneIsEnabled)
                        {
                            Data[38 + iOfst] = (byte)(usrs[x].DualAuthenticationForceTimezone - 1);
                            Data[39 + iOfst] = (byte)(usrs[x].DualAuthenticationImmunityTimezone - 1);
                        }
                    }
                    else
                    {
                        // An erased user keeps only its slot bytes; offsets 4 to 39 of its record
                        // become 0xFF.
                        for (int i = 4; i < 40; i++)
                            Data[(x * 40) + i] = 0xff;
                    }
                }
            }
        }

        /// <summary>
        /// Create message for updating user properties of a single user
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="usr">User properties info</param>
        /// <param name="pnlid">The panel id</param>
        public UpdateUserPropertiesMessage(int id, int netid, UserInfo usr, int pnlid)
            : this(id, netid, new List<UserInfo> { usr }, pnlid) { }

        #endregion
    }
}
