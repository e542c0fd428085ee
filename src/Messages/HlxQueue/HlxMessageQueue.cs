/*
 * Extends HlxMessageBase with ways to put a message at the front of the inherited
 * lstLinkedMessages list. The message is either passed in directly or taken by index from
 * _messageHistory. The class also keeps a pending count, readable through PendingCount, and has a
 * byte-wise CRC-16 routine.
 */
using System.Collections.Generic;
using System.ComponentModel;
using rxdfgoDlwrAbbTaFcPJ;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using adRiJK5GPiGP4n8FGu2;

namespace Messages.HlxQueue
{
    [LicenseProvider(typeof (LicenseKeyProvider))]
    internal sealed class HlxMessageQueue : HlxMessageBase
    {
        private readonly List<BaseHlxMessage> _messageHistory;

        public int PendingCount() => _pendingCount;
        private void SetPendingCount(int count) => _pendingCount = count;

        private int _pendingCount;

        /// <summary>
        /// Places the message ahead of everything already in lstLinkedMessages.
        /// </summary>
        public void PrependMessage(BaseHlxMessage message)
        {
            lstLinkedMessages.Insert(0, message);
        }

        public void PrependMessageAt(int index)
        {
            // An index outside 0 to Count-1 leaves the list unchanged.
            if (index >= 0 && index < _messageHistory.Count)
            {
                lstLinkedMessages.Insert(0, _messageHistory[index]);
            }
        }

        private static ushort ComputeCrc16(IEnumerable<byte> data)
        {
            // Starts from 0, so empty input returns 0.
            ushort crc = 0;
            // Parity of each 4-bit value 0 to 15; XOR of the two nibble entries gives the parity
            // of the whole byte.
            var oddParity = new[]
            {
                0,
                1,
                1,
                0,
                1,
                0,
                0,
                1,
                1,
                0,
                0,
                1,
                0,
                1,
                1,
                0
            };
            foreach (var value in data)
            {
                var temp = (ushort)((value ^ crc) & 255);
                crc >>= 8;
                // 49153 is 0xC001. Example for the single byte 0x01: temp=1, crc becomes 0xC001,
                // then XOR with 0x40 and 0x80 gives 0xC0C1.
                if ((oddParity[temp & 15] ^ oddParity[temp >> 4]) != 0)
                {
                    crc ^= 49153;
                }

                // The shifts by 6 and then 1 XOR temp<<6 and temp<<7 into crc, and the ushort
                // casts drop bits above 15.
                temp = (ushort)(temp << 6);
                crc ^= temp;
                temp = (ushort)(temp << 1);
                crc ^= temp;
            }

            return crc;
        }
    }
}
