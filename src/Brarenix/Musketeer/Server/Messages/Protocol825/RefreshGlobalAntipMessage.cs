using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	internal sealed class RefreshGlobalAntipMessage : BaseAc825ProtocolMessage
	{	
		/// <summary>
		/// Builds one 9-byte record per distinct user slot: the byte 0x47, three slot bytes, then
		/// five nibble-packed reader bytes.
		/// </summary>
		public RefreshGlobalAntipMessage(int id, int netid, int pnlid, GlobalAntipUserSlotInfo[] antips) : base(id, netid, pnlid)
		{
            Command = AC215Commands.UPDATE_GLOBAL_ANTPBK;
			ExpectedResponse = AC215Commands.ACK;
			Infos = antips.Cast<BaseEntityInfo>().ToArray();

            var arrUserBytes = new Dictionary<int, byte[]>();

            foreach (GlobalAntipUserSlotInfo ai in antips)
            {
                if (!arrUserBytes.ContainsKey(ai.UserSlot))
                {
                    var bytes = SlotToArray(ai.UserSlot);
                    arrUserBytes.Add(ai.UserSlot, new byte[] { 0x47, bytes[0], bytes[1], bytes[2], 0, 0, 0, 0, 0 });
                }
                // First (ai.ReaderNum & 0x1) calculates the reader number. If it is odd, it will aleays be 1, so it does not matter.
                // If it is even, the byte arrUserBytes[ai.UserSlot][4+(ai.ReaderNum & 0x1)] is already operated with shift left.
                arrUserBytes[ai.UserSlot][((ai.ReaderNum - 1) >> 1) + 4] |= (byte)(ai.Blocked << ((1 ^ (ai.ReaderNum & 0x1)) << 2));
            }
            // Records follow dictionary enumeration order. An empty input gives an empty payload.
            Data = new byte[arrUserBytes.Count * 9];
            var arrIdx = 0;
            foreach (var bytes in arrUserBytes.Values)
            {
                Array.Copy(bytes, 0, Data, arrIdx, bytes.Length);
                arrIdx += 9;
            }
		}
	}
}
