/*
 * Declares a full-download message that holds a block count, an active flag and an array of data
 * words. It also declares two frame types: an idle frame that adds nothing to its base, and a
 * status request (0x48, expecting 0xC9, empty payload).
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace FullDownload
{
    internal sealed class FullDownloadMessage : LinkedMessage, IFullDownloadHEXfileAC825Extensions, IMessage
    {
        private readonly int _blockCount;
        private bool _isActive;
        private int[] _dataWords;

        internal int GetBlockCount()
        {
            return _blockCount;
        }

        /// <summary>
        /// Returns the stored array itself, so changes made by a caller show up in this message.
        /// </summary>
        internal int[] GetDataWords() => _dataWords;

        private void SetDataWords(int[] value) => _dataWords = value;
    }
}

namespace IdleCommands
{
    internal sealed class IdleProtocolMessage : BaseAc825ProtocolMessage
    {
    }
}

namespace RequestCommands
{
    internal sealed class StatusRequestMessage : BaseAc825ProtocolMessage
    {
        public StatusRequestMessage(int address, int ticket, int frameType)
            : base(address, ticket, frameType)
        {
            Command = (AC215Commands)0x48;
            ExpectedResponse = (AC215Commands)0xC9;
            Data = new byte[0];
        }


    }
}
