/*
 * Splits a firmware image into a queued upgrade sequence. First comes a start message with the
 * block size, block count and a 16-bit checksum of the whole image. Then come the numbered data
 * blocks, an end message and a final panel information request. The caller pops messages through
 * the base class. ReturnMessage and RepeatMessage put a popped message or a given block back at
 * the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class FullFirmwareUpgradeMessage : HlxLinkedMessage
    {
        /// <summary>
        /// Holds the block messages in order, with index 0 as block 1. It is not drained by
        /// popping, so RepeatMessage can re-queue any block.
        /// </summary>
        private readonly List<BaseHlxMessage> lstFirmwareMessages;

        /// <summary>
        /// Set once in the constructor to the full queue length: start, blocks, end and information
        /// request. It does not change as the queue drains or when messages are re-queued.
        /// </summary>
        public int TotalMessageCount { get; private set; }

        /// <summary>
        /// blocklen must be above zero, because the block count divides by it.
        /// </summary>
        public FullFirmwareUpgradeMessage(int netid, byte[] authcode, byte[] firmware, byte blocklen) : base(netid, authcode)
        {
            Command = eHlxCommands.MSG_HLXUPGRADEFIRMWARE;
            Data = new byte[0];
            // The block count is the number of blocks actually sent, rounding a partial last block up.
            AddMessage(new StartFirmwareUpgradeMessage(netid, authcode, blocklen, (firmware.Length + blocklen - 1)/blocklen, GetDataCRC(firmware)));
            lstFirmwareMessages = new List<BaseHlxMessage>();
            for (int i = 0, j = 1; i < firmware.Length; i += blocklen, j++)
            {
                var msg = new DownloadBlockFirmwareMessage(netid, authcode, new HlxDownloadBlockInfo
                {
                    iBlockNumber = j,
                    fwdata = firmware.Skip(i).Take(blocklen).ToArray(),
                });
                AddMessage(msg);
                lstFirmwareMessages.Add(msg);
            }
            AddMessage(new EndFirmwareUpdateMessage(netid, authcode));
            // Queued last, so panel information is read again once the upgrade ends.
            AddMessage(new PanelInformationRequestMessage(netid, authcode));
            TotalMessageCount = this.lstLinkedMessages.Count;
        }

        /// <summary>
        /// Inserts at index 0, so the next pop returns this message.
        /// </summary>
        public void ReturnMessage(BaseHlxMessage msg)
        {
            lstLinkedMessages.Insert(0, msg);
        }
        /// <summary>
        /// num is zero-based, so 0 re-queues block 1. Indices outside the block list are ignored.
        /// </summary>
        public void RepeatMessage(int num)
        {
            if (num >= 0 && num < lstFirmwareMessages.Count)
            {
                lstLinkedMessages.Insert(0, lstFirmwareMessages[num]);
            }
        }

        /// <summary>
        /// Computes a 16-bit checksum one byte at a time. crc starts at 0, so an empty image gives
        /// 0.
        /// </summary>
        private static ushort GetDataCRC(IEnumerable<byte> firmware)
        {
            ushort crc = 0;
            int[] crcValues =
            {
                0, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 1, 0
            };

            foreach (var theByte in firmware)
            {
                // Mixes the incoming byte with the low byte of the running value.
                ushort indexed = (ushort) ((theByte ^ crc) & 0xFF);

                // The low byte has already been folded into indexed, so the remaining high byte
                // moves down.
                crc >>= 8;

                // The low and high nibbles of indexed each select a table entry. When the two
                // entries differ, 0xC001 is XORed in.
                if ((crcValues[indexed & 0xF] ^ crcValues[indexed >> 4]) != 0)
                {
                    crc ^= 0xC001;
                }

                // indexed is at most 255, so indexed shifted left by 6 and then by 7 both fit in
                // 16 bits. Both are XORed into crc.
                indexed <<= 6;
                crc ^= indexed;

                indexed = (ushort) (indexed << 1);
                crc ^= indexed;
            }
            return crc;
        }
    }
}
