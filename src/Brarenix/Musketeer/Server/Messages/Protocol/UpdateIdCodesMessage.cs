/*
 * Builds a card slot update for up to eight cards. Each Code turns a card record into a slot
 * address, a user number and an eight-byte big-endian card code; the card type chooses how the
 * code is packed, and a delete code carries all 0xFF instead. The message writes 12 bytes per
 * code: address and user number as big-endian 16-bit values, then the card code.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateIdCodesMessage : BaseAcProtocolMessage
    {
        public UpdateIdCodesMessage(int id, int netid, int pnlid, Code[] codes)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_idcode;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            // Codes past the eighth are dropped, and the payload is sized to what remains, so an
            // empty array gives an empty payload.
            if (codes.Length > 8)
                codes = codes.Take(8).ToArray();

            Infos = codes.Where(c => c.Info != null).Select(c => c.Info).Cast<BaseEntityInfo>().ToArray();

            Data = new byte[codes.Length * 12];

            for (int i = 0, k = 0; i < 8 && i < codes.Length; i++, k += 12)
            {
                // A site code outside 1–65535 is reset to 0 on the card record itself.
                if (codes[i].Info.iSiteCode <= 0 || codes[i].Info.iSiteCode > 0xFFFF)
                    codes[i].Info.iSiteCode = 0;

                byte[] b = BitConverter.GetBytes((ushort)codes[i].CodeAddress);

                // Reversing on little-endian hosts makes the value big-endian: slot 258 is sent as
                // 0x01, 0x02.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(b);

                Array.ConstrainedCopy(b, 0, Data, k, 2);

                b = BitConverter.GetBytes((ushort)codes[i].UserNumber);

                if (BitConverter.IsLittleEndian)
                    Array.Reverse(b);

                Array.ConstrainedCopy(b, 0, Data, k + 2, 2);

                // With no code, or a user number of 0 or less, ten bytes of FF overwrite the user
                // number and the code, leaving only the slot address.
                if (codes[i].UniqueCode != null && codes[i].UserNumber > 0)
                    Array.ConstrainedCopy(codes[i].UniqueCode, 0, Data, k + 4, 8);
                else
                    Array.ConstrainedCopy(FF, 0, Data, k + 2, 10);
            }
        }

        public UpdateIdCodesMessage(int id, int netid, int pnlid, Code code)
            : this(id, netid, pnlid, new[] { code })
        { }
    }

    /// <summary>
    /// Holds one card's slot, user number and encoded code, fixed at construction and read by
    /// UpdateIdCodesMessage.
    /// </summary>
    sealed class Code
    {
        internal readonly int CodeAddress;
        internal readonly int UserNumber;

        internal readonly byte[] UniqueCode;

        internal readonly CardInfo Info;

        /// <summary>
        /// For a delete, the code is eight 0xFF bytes. Otherwise the card type picks the encoding,
        /// and formatInfo is used only for types other than Causal, Wiegand26 and Wiegand37.
        /// </summary>
        internal Code(CardInfo info, bool delete, ReaderFormatInfo formatInfo = null)
        {
            Info = info;

            CodeAddress = info.IdCardSlot;
            UserNumber = info.IdUserSlot;

            if (!delete)
            {
                ulong cd = 0;

                switch ((eCardType)info.eCardType)
                {
                    case eCardType.Causal:
                    case eCardType.Wiegand26:
                        cd = (ulong)info.iCardCode;
                        break;
                    case eCardType.Wiegand37:
                        // Packs the fields at bit 0 (card), bit 16 (site), bit 23 (second
                        // facility) and bit 33 (issue); the site multiply is done in ulong.
                        cd = info.iCardCode + (ulong)info.iSiteCode * 65536 + (ulong)info.iFacilityCodeSecond * 8388608 + (ulong)info.iIssueNumber * 8589934592;
                        break;
                    default:
                        Rule siteR = new Rule(formatInfo, Rule.DATA_CHARS);
                        Rule facR = new Rule(formatInfo, Rule.FACILITY_CHARS);

                        // Both segments are shifted relative to the lower of the two rule shifts,
                        // so the lower-placed field lands at bit 0.
                        int minShift = Math.Min(siteR.Shift, facR.Shift);

                        bool bcd = siteR.CharType == 'B';

                        // The site code is placed with the FACILITY_CHARS rule and the card code
                        // with the DATA_CHARS rule. When there is no facility field, the card code
                        // starts at bit 0.
                        if (facR.Length > 0)
                            cd = GetDataSegment((ulong)info.iSiteCode, facR.Mask, facR.Shift - minShift, bcd);
                        else minShift = siteR.Shift;

                        cd = cd + GetDataSegment((ulong)info.iCardCode, siteR.Mask, siteR.Shift - minShift, bcd);
                        break;
                }

                UniqueCode = BitConverter.GetBytes(cd);

                if (BitConverter.IsLittleEndian)
                    Array.Reverse(UniqueCode);
            }
            else UniqueCode = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        }

        /// <summary>
        /// Optionally rewrites the decimal digits as BCD nibbles, then masks and shifts: code 123
        /// with BCD, mask 0xFFF and shift 4 becomes 0x123, then 0x1230.
        /// </summary>
        static ulong GetDataSegment(ulong code, ulong mask, int shift, bool bcd)
        {
            ulong res;

            if (bcd)
            {
                res = 0;

                ulong tmp = code;
                int k = 0;

                while (tmp != 0)
                {
                    res += (tmp % 10) << k;
                    k += 4;

                    tmp /= 10;
                }
            }
            else res = code;

            return (res & mask) << shift;
        }

        public Code(CardInfo info, ReaderFormatInfo formatInfo)
            : this(info, false, formatInfo)
        { }

        /// <summary>
        /// An emptied slot: the card's slot is sent with no user and an all 0xFF code.
        /// </summary>
        public Code(CardInfo info)
            : this(info, true, null)
        { }
    }
}
