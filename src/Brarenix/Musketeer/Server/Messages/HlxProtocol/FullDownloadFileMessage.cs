/*
 * Splits a file into a queued download sequence: a start message with the block size, block count
 * and file number, one data block message per slice, then an end message. A caller drains the
 * queue through the base class, and uses ReturnMessage or RepeatMessage to put a message back at
 * the front for resending.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class FullDownloadFileMessage : HlxLinkedMessage
    {
        /// <summary>
        /// Keeps the block messages in send order, so index 0 is block 1. This list is not drained
        /// when messages are popped, so blocks stay available for RepeatMessage.
        /// </summary>
        private readonly List<BaseHlxMessage> lstFirmwareMessages;
        
        /// <summary>
        /// blocklen must be above zero, because the block count divides by it.
        /// </summary>
        public FullDownloadFileMessage(int netid, byte[] authcode, byte[] file, byte blocklen, byte filenum) : base(netid, authcode)
        {
            Command = eHlxCommands.MSG_HLX_DOWN_FILES;
            Data = new byte[0];
            // The block count is Length/blocklen rounded up, so it matches the blocks sent. For
            // example, 512 bytes at 128 per block announce 4 blocks and send 4.
            AddMessage(new StartDownloadFileMessage(netid, authcode, blocklen, (file.Length + blocklen - 1) / blocklen, filenum));
            lstFirmwareMessages = new List<BaseHlxMessage>();
            // i is the byte offset into the file and j is the 1-based block number. Take returns a
            // shorter last slice when the file does not divide evenly.
            for (int i = 0, j = 1; i < file.Length; i += blocklen, j++)
            {
                var msg = new DownloadBlockFileMessage(netid, authcode, new HlxDownloadBlockInfo
                {
                    iBlockNumber = j,
                    fwdata = file.Skip(i).Take(blocklen).ToArray(),
                });
                AddMessage(msg);
                lstFirmwareMessages.Add(msg);
            }
            AddMessage(new EndDownloadFileMessage(netid, authcode));
        }

        /// <summary>
        /// Puts a message back at the front of the queue so that the next pop returns it again.
        /// </summary>
        public void ReturnMessage(BaseHlxMessage msg)
        {
            lstLinkedMessages.Insert(0, msg);
        }
        /// <summary>
        /// num is a zero-based index into the block list, so 0 re-queues block 1. Values outside
        /// the list are ignored.
        /// </summary>
        public void RepeatMessage(int num)
        {
            if (num >= 0 && num < lstFirmwareMessages.Count)
            {
                lstLinkedMessages.Insert(0, lstFirmwareMessages[num]);
            }
        }

    }
}
