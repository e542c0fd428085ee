/*
 * Builds an events request that names the next event number to fetch. For each distinct user slot,
 * it appends the blocked state reported at each antipassback reader.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Interface for tranfetr panel event request messages - requesting quantity and events
    /// </summary>
    internal sealed class RequestEventMessage : BaseAcProtocolMessage
    {
        public RequestEventMessage(int id, int netid, int pnlid, GlobalAntipUserSlotInfo[] antips, PanelInfo panelInfo)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eRequestEventsCommand;
            ExpectedResponse = AC215Commands.eGetEventsCommand;
            Infos = antips == null ? new BaseEntityInfo[0] : antips.Cast<BaseEntityInfo>().ToArray();
            byte[] arrBytes;
            Dictionary<int, byte[]> arrSlots = new Dictionary<int, byte[]>();
            // The request asks for the event after the last one recorded; if that number fails the
            // panel's validity check, numbering restarts at 1.
            int iEventNum = panelInfo.iEventNum + 1;
            if (!panelInfo.IsValidEventNumber(iEventNum))
                iEventNum = 1;
            if (antips != null && antips.Length > 0)
                foreach (GlobalAntipUserSlotInfo ginfo in antips)
                {
                    // Each distinct user slot gets one six-byte record: two big-endian slot bytes,
                    // then four bytes of reader nibbles; repeated slots OR into the same record.
                    if (!arrSlots.ContainsKey(ginfo.UserSlot))
                    {
                        arrBytes = BitConverter.GetBytes((short)ginfo.UserSlot);
                        if (BitConverter.IsLittleEndian) Array.Reverse(arrBytes);
                        arrSlots.Add(ginfo.UserSlot, new byte[] { arrBytes[0], arrBytes[1], 0, 0, 0, 0 });
                    }
                    // Two readers share each byte, with the odd reader in the low nibble; reader
                    // 3 goes to byte 3, low nibble, and reader 4 to the high nibble of the same
                    // byte.
                    arrSlots[ginfo.UserSlot][(ginfo.ReaderNum - 1 >> 1) + 2] |= (byte)(ginfo.Blocked << ((ginfo.ReaderNum & 1 ^ 1) << 2));
                }
            // The payload is two big-endian event-number bytes followed by six bytes per slot, in
            // the dictionary's enumeration order; with two slots it is 14 bytes, and with no
            // antipassback entries only the 2 event bytes.
            Data = new byte[2 + arrSlots.Count * 6];
            arrBytes = BitConverter.GetBytes((short)iEventNum);
            if (BitConverter.IsLittleEndian) Array.Reverse(arrBytes);
            Array.ConstrainedCopy(arrBytes, 0, Data, 0, 2);
            int sOfst = 2;
            foreach (byte[] bys in arrSlots.Values)
            {
                Array.Copy(bys, 0, Data, sOfst, bys.Length);
                sOfst += 6;
            }
        }
    }
}
